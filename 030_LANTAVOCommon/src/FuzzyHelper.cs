/*
 * Masks e-mail addresses and phone numbers for display by keeping characters at one or both ends
 * and putting four asterisks between them.
 */
using System.Text;
using System.Text.RegularExpressions;

namespace LANTAVO.Common
{
    public class FuzzyHelper
    {
        public static string FuzzyMail(string email)
        {
            // Counts the characters from the '@' to the end, inclusive. For an 11-character string
            // with '@' at index 4 this is 7, so the first 3 and the last 7 characters are kept.
            var domain = email.Length - email.LastIndexOf('@');
            return HideSensitiveInfo1(email, 3, domain, false);
        }

        public static string FuzzyPhone(string phone)
        {
            // Every run of 11 digits keeps its first 3 and last 4, so 12345678901 becomes
            // 123****8901. Text without such a run is returned unchanged.
            return Regex.Replace(phone, @"(\d{3})\d{4}(\d{4})", "$1****$2");
        }

        public static string HideSensitiveInfo1(string info, int left, int right, bool basedOnLeft = true)
        {
            if (string.IsNullOrEmpty(info))
            {
                return "";
            }
            var b = new StringBuilder();

            // When both ends fit with at least one character between them, the output is left +
            // "****" + right. Otherwise only one side is kept, falling back to a single character
            // when the requested count is zero or too large. For example, "abc" with right 3 and
            // basedOnLeft false gives "****c".
            if (info.Length - left - right > 0)
            {
                var before = info.Substring(0, left);
                var after = info.Substring(info.Length - right);
                b.Append(before);
                b.Append("****");
                b.Append(after);
            }
            else
            {
                if (basedOnLeft)
                {
                    if (info.Length > left && left > 0)
                    {
                        b.Append(info.Substring(0, left) + "****");
                    }
                    else
                    {
                        b.Append(info.Substring(0, 1) + "****");
                    }

                }
                else
                {
                    if (info.Length > right && right > 0)
                    {
                        b.Append("****" + info.Substring(info.Length - right));
                    }
                    else
                    {
                        b.Append("****" + info.Substring(info.Length - 1));
                    }
                }
            }
            return b.ToString();
        }
    }
}
