using System.Text.RegularExpressions;

namespace LANTAVO.Common
{
    /// <summary>
    /// Input checks of the account, contact and verification forms.
    /// </summary>
    public static class RegexUtil
    {
        public static bool IsEmail(string input)
        {
            return IsMatch(input, @"^[\w.+-]+@[\w-]+(\.[\w-]+)+$");
        }

        /// <summary>
        /// A company mailbox: a well-formed address on the zentelix domain.
        /// </summary>
        public static bool IsZentelixEmail(string input)
        {
            return IsEmail(input) && IsMatch(input, @"@zentelix(\.[\w-]+)+$");
        }

        public static bool IsPhone(string input)
        {
            return IsMatch(input, @"^\+?[\d\-()# ]{6,20}$");
        }

        public static bool IsQQ(string input)
        {
            return IsMatch(input, @"^[1-9]\d{4,11}$");
        }

        public static bool IsInt(string input)
        {
            return IsMatch(input, @"^\d+$");
        }

        /// <summary>
        /// An account name: letters, digits, '_', '.', '-' and '@'.
        /// </summary>
        public static bool IsAccountLimit(string input)
        {
            return IsMatch(input, @"^[\w.@-]+$");
        }

        /// <summary>
        /// A password of 6 to 20 characters holding both letters and digits.
        /// </summary>
        public static bool IsPasswordLimit(string input)
        {
            return IsMatch(input, @"^(?=.*[A-Za-z])(?=.*\d)\S{6,20}$");
        }

        /// <summary>
        /// A server time as "yyyy-MM-dd HH:mm:ss".
        /// </summary>
        public static bool IsDateFormat(string input)
        {
            return IsMatch(input, @"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}$");
        }

        private static bool IsMatch(string input, string pattern)
        {
            return !string.IsNullOrEmpty(input) && Regex.IsMatch(input, pattern, RegexOptions.IgnoreCase);
        }
    }
}
