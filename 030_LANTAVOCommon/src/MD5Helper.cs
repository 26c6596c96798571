using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace LANTAVO.Common
{
    public class MD5Helper
    {
        /// <summary>
        /// One instance is created lazily per thread and shared by every call on that thread.
        /// </summary>
        [ThreadStatic]
        private static MD5 _md5CryptoServiceProvider;
        private static MD5 Md5CryptoServiceProvider
        {
            get
            {
                if (_md5CryptoServiceProvider == null)
                {
                    _md5CryptoServiceProvider = new MD5CryptoServiceProvider();
                }
                return _md5CryptoServiceProvider;
            }
        }

        /// <summary>
        /// get md5 hash result from a file's content
        /// </summary>
        /// <param name="fileName">string:myfilename.txt</param>
        /// <returns></returns>
        public static string GetMD5HashFromFile(string fileName)
        {
            return GetMD5HashFromFile(fileName, false);
        }

        /// <summary>
        /// Returns "" for a missing file. With ignoreException true, read errors also return "", so
        /// callers cannot tell a missing file from an unreadable one.
        /// </summary>
        public static string GetMD5HashFromFile(string fileName, bool ignoreException)
        {
            if (!File.Exists(fileName))
            {
                return "";
            }

            FileStream fs = null;
            try
            {
                // FileShare.Read lets other readers keep the file open while it is hashed.
                fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                var data = Md5CryptoServiceProvider.ComputeHash(fs);
                fs.Close();
                return BytesToString(data);
            }
            catch
            {
                if (!ignoreException)
                {
                    if (fs != null)
                    {
                        fs.Close();
                    }
                    throw;
                }
            }
            return "";
        }

        /// <summary>
        /// get md5 hash result from a string value
        /// </summary>
        /// <param name="stringValue">string:this is a sample</param>
        /// <returns></returns>
        public static string GetMD5HashFromString(string stringValue)
        {
            // Hashes the UTF-8 bytes; a null string throws from GetBytes.
            return BytesToString(Md5CryptoServiceProvider.ComputeHash(Encoding.UTF8.GetBytes(stringValue)));
        }

        /// <summary>
        /// get md5 string of bytes
        /// </summary>
        /// <param name="byteValue">bytes:(byte)0x03 or (byte)"a"</param>
        /// <returns></returns>
        private static string BytesToString(byte[] byteValue)
        {
            // Lowercase hex, two characters per byte: a 16-byte MD5 becomes 32 characters, and
            // byte 0x0A becomes "0a".
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < byteValue.Length; i++)
            {
                sb.Append(byteValue[i].ToString("x2"));
            }
            return sb.ToString();
        }
    }
}
