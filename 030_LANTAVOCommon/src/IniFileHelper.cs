/*
 * Reads and writes key/value pairs in INI files through the Windows profile-string API. When the
 * OS is not Windows NT, reading switches to a managed line parser.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace LANTAVO.Common
{
    public static class IniFileHelper
    {
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal,
            int size, string filePath);
        public static void WriteIni(string filePath, string section, string key, string val)
        {
            // The API creates the file, section or key when absent.
            WritePrivateProfileString(section, key, val, filePath);
        }
        public static string ReadIni(string filePath, string section, string key)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return ReadIniManaged(filePath, section, key);
            }
            // The buffer holds 255 characters, so longer values come back cut to 254 plus the
            // terminator. A missing key gives the empty default.
            var stringBuilder = new StringBuilder(255);
            GetPrivateProfileString(section, key, string.Empty, stringBuilder, 255, filePath);
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Where kernel32 is absent (Mono on Linux): the same lookup over the file's lines, section
        /// and key ignoring case; "" when the file, the section or the key is missing.
        /// </summary>
        private static string ReadIniManaged(string filePath, string section, string key)
        {
            if (!File.Exists(filePath))
            {
                return string.Empty;
            }
            string current = null;
            foreach (var raw in File.ReadAllLines(filePath))
            {
                var line = raw.Trim();
                // A header changes the current section. Lines before any header leave it null, so
                // they never match.
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                // The first '=' splits key from value, so "a=b=c" yields "b=c". A line starting
                // with '=' has no key and is skipped. The first matching line in the section wins.
                var equals = line.IndexOf('=');
                if (equals > 0 && string.Equals(current, section, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(line.Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(equals + 1).Trim();
                }
            }
            return string.Empty;
        }
    }
}
