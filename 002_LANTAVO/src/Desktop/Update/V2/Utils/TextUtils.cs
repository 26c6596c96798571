using System;
using System.Text;

namespace LANTAVO.Desktop.Update.V2.Utils
{
    class TextUtils
    {
        /// <summary>
        /// Base64 encodes the string.
        /// </summary>
        /// <param name="text">The string.</param>
        /// <returns>the encoded string.</returns>
        public static string Base64Encode(string text)
        {
            // UTF-8 lets non-ASCII text round-trip through Base64Decode. For example, "ab" encodes
            // to "YWI=".
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// Base64 decodes the string.
        /// </summary>
        /// <param name="text">The string.</param>
        /// <returns>the decoded string.</returns>
        public static string Base64Decode(string text)
        {
            // Throws FormatException when the text is not valid Base64.
            byte[] bytes = Convert.FromBase64String(text);
            return Encoding.UTF8.GetString(bytes);
        }
    }
}
