/*
 * Converts strings to and from Base64 through a given text encoding, UTF-8 by default, and returns
 * the input unchanged when conversion throws.
 */
using System;
using System.Text;

namespace LANTAVO.Common
{
    public class Base64Helper
    {
        public static string EncodeBase64(string source)
        {
            return EncodeBase64(Encoding.UTF8, source);
        }

        public static string DecodeBase64(string result)
        {
            return DecodeBase64(Encoding.UTF8, result);
        }

        public static string EncodeBase64(Encoding encode, string source)
        {
            var rs = "";
            // Getting the bytes happens outside the try, so an exception here, such as from a null
            // source, reaches the caller.
            var bytes = encode.GetBytes(source);
            try
            {
                rs = Convert.ToBase64String(bytes);
            }
            catch
            {
                rs = source;
            }

            return rs;
        }

        public static string DecodeBase64(Encoding encode, string result)
        {
            string decode = "";
            try
            {
                var bytes = Convert.FromBase64String(result);
                decode = encode.GetString(bytes);
            }
            catch
            {
                // Input that isn't valid Base64, such as "abc" with a length that isn't a multiple
                // of four, comes back unchanged.
                decode = result;
            }

            return decode;
        }
    }
}
