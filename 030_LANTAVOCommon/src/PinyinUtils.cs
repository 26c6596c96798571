using System.Text;

namespace LANTAVO.Common
{
    /// <summary>
    /// First pinyin letters of Chinese text (company names typed by their initials): a
    /// character's initial comes from its GB2312 code, whose first-level characters are ordered by
    /// pronunciation.
    /// </summary>
    public static class PinyinUtils
    {
        private static readonly int[] AreaStarts = { 45217, 45253, 45761, 46318, 46826, 47010, 47297, 47614, 48119, 49062, 49324, 49896, 50371, 50614, 50622, 50906, 51387, 51446, 52218, 52698, 52980, 53689, 54481, 55290 };
        private const string AreaLetters = "ABCDEFGHJKLMNOPQRSTWXYZ";

        /// <summary>
        /// One upper-case letter per character: a Chinese character gives its pinyin initial,
        /// any other character stays as it is (upper-cased).
        /// </summary>
        public static string GetFirstLetters(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            Encoding gb2312 = Encoding.GetEncoding(936);
            var sb = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                sb.Append(GetFirstLetter(c, gb2312));
            }
            return sb.ToString();
        }

        private static char GetFirstLetter(char c, Encoding gb2312)
        {
            if (c < 0x80)
            {
                return char.ToUpperInvariant(c);
            }
            byte[] bytes = gb2312.GetBytes(c.ToString());
            if (bytes.Length < 2)
            {
                return c;
            }
            int code = bytes[0] * 256 + bytes[1];
            for (int i = 0; i < AreaLetters.Length; i++)
            {
                if (code >= AreaStarts[i] && code < AreaStarts[i + 1])
                {
                    return AreaLetters[i];
                }
            }
            return c;
        }
    }
}
