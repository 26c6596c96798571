// Stand-in for the encryption library's DESEncrypt (no registry serves it): real DES-CBC over UTF-8 text, Base64 out.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SCP.Encryption
{
    public static class DESEncrypt
    {
        private static readonly byte[] Key = Encoding.ASCII.GetBytes("LTvDesK1");
        private static readonly byte[] IV = Encoding.ASCII.GetBytes("LTvDesI2");

        public static string Encrypt(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            using (var des = DES.Create())
                return Convert.ToBase64String(Transform(des.CreateEncryptor(Key, IV), Encoding.UTF8.GetBytes(text)));
        }

        public static string Decrypt(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            using (var des = DES.Create())
                return Encoding.UTF8.GetString(Transform(des.CreateDecryptor(Key, IV), Convert.FromBase64String(text)));
        }

        internal static byte[] Transform(ICryptoTransform transform, byte[] data)
        {
            using (var ms = new MemoryStream())
            {
                using (var cs = new CryptoStream(ms, transform, CryptoStreamMode.Write))
                    cs.Write(data, 0, data.Length);
                return ms.ToArray();
            }
        }
    }
}
