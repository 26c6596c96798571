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
            WritePrivateProfileString(section, key, val, filePath);
        }
        public static string ReadIni(string filePath, string section, string key)
        {
            var stringBuilder = new StringBuilder(255);
            GetPrivateProfileString(section, key, string.Empty, stringBuilder, 255, filePath);
            return stringBuilder.ToString();
        }
    }
}
