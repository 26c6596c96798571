// Stand-in for the encryption library's AESHelper (no registry serves it): real AES-CBC over UTF-8 text, Base64 out.
using System;
using System.Security.Cryptography;
using System.Text;

namespace SCP.Encryption
{
    public static class AESHelper
    {
        private static readonly byte[] Key = Encoding.ASCII.GetBytes("LANTAVO-AES-Key-0123456789abcdef");
        private static readonly byte[] IV = Encoding.ASCII.GetBytes("LANTAVO-AES-IV-0");

        public static string Encryption_AES(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            using (var aes = Aes.Create())
                return Convert.ToBase64String(DESEncrypt.Transform(aes.CreateEncryptor(Key, IV), Encoding.UTF8.GetBytes(text)));
        }

        public static string Decryption_AES(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            using (var aes = Aes.Create())
                return Encoding.UTF8.GetString(DESEncrypt.Transform(aes.CreateDecryptor(Key, IV), Convert.FromBase64String(text)));
        }
    }
}
