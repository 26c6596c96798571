using System.Text.RegularExpressions;

namespace LANTAVO.Desktop.Client.Issue
{
    public static class TextUtils
    {
        /// <summary>
        /// The text without the characters that the knowledge search reads as operators or that
        /// break a query string (\ / : * ? " &lt; &gt; | ' % &amp; # + ; = [ ] { } ^ ~).
        /// </summary>
        public static string SpecialCharFilter(string text)
        {
            return string.IsNullOrEmpty(text) ? text : Regex.Replace(text, @"[\\/:*?""<>|'%&#+;=\[\]{}^~]", "");
        }
    }
}
