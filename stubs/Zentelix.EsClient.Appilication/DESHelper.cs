// Stand-in for the client-agent library's DESHelper (no registry serves it): real DES-CBC over
// UTF-8 text, Base64 out, with the client agent's own key (not the desktop's DESEncrypt key).
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Zentelix.EsClient.Encryption
{
    public static class DESHelper
    {
        private static readonly byte[] Key = Encoding.ASCII.GetBytes("EsClK3y8");
        private static readonly byte[] IV = Encoding.ASCII.GetBytes("EsClIv08");

        public static string Encrypt(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            var data = Encoding.UTF8.GetBytes(text);
            using (var des = DES.Create())
            using (var ms = new MemoryStream())
            {
                using (var cs = new CryptoStream(ms, des.CreateEncryptor(Key, IV), CryptoStreamMode.Write))
                    cs.Write(data, 0, data.Length);
                return Convert.ToBase64String(ms.ToArray());
            }
        }
    }
}
