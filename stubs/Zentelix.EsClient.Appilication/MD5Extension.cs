// Stand-in for the client-agent library's MD5Extension (no registry serves it): MD5 of the UTF-8
// text as 32 lower-case hex digits.
using System.Security.Cryptography;
using System.Text;

namespace Zentelix.EsClient.Encryption
{
    public static class MD5Extension
    {
        public static string GetHashString(string text)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
                var sb = new StringBuilder(hash.Length * 2);
                foreach (var b in hash)
                    sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }
    }
}
