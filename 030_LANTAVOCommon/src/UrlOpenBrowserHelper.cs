/*
 * Searches the registry for an installed browser whose executable meets a minimum version.
 * TryGetOpenBrowser lists the HKLM StartMenuInternet subkeys, then tries each requested browser in
 * dictionary order. For each one, TryGetOpenBrowserCore matches a subkey by name prefix, reads its
 * shell\open\command and compares the executable's file version with BrowserInfo.Version. Two
 * private helpers read the Edge package version and the system's default HTTP handler from other
 * registry keys.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace LANTAVO.Common
{
    public static class UrlOpenBrowserHelper
    {
        private const string LOG_NAME = "UrlOpenBrowserHelper";
        private const string EXE_SUFFIX = ".exe";

        #region support browser name. Can expand with support browsers
        /// <summary>
        /// Each *_NAME value is a prefix matched case-insensitively against StartMenuInternet
        /// subkey names; each *_DISPLAYNAME value is a short label.
        /// </summary>
        public const string IEXPLORE_NAME = "IEXPLORE.EXE";
        public const string IE_DISPLAYNAME = "IE";
        public const string GOOGLE_CHROME_NAME = "Google Chrome";
        public const string GOOGLE_CHROME_DISPLAYNAME = "Chrome";
        public const string FIREFOX_NAME = "FIREFOX";
        public const string FIREFOX_DISPLAYNAME = "FireFox";
        public const string OPERA_NAME = "OperaStable";
        public const string OPERA_DISPLAYNAME = "Opera";
        public const string EDGE_NAME = "Microsoft Edge";
        public const string EDGE_DISPLAYNAME = "Edge";
        #endregion

        #region functions
        #region 0.get open browser.
        /// <summary>
        /// 获取指定浏览器的打开地址
        /// </summary>
        public static bool TryGetOpenBrowser(IDictionary<string, BrowserInfo> dicBrowsers, out string executeBrowserPath)
        {
            return TryGetOpenBrowser(dicBrowsers, false, out executeBrowserPath);
        }

        /// <summary>
        /// 获取指定浏览器的打开地址
        /// </summary>
        public static bool TryGetOpenBrowser(IDictionary<string, BrowserInfo> dicBrowsers, bool isForceUseDic, out string executeBrowserPath)
        {
            executeBrowserPath = null;

            string[] keyNames;
            // On 64-bit Windows the browser list is read from WOW6432Node, following the same rule
            // as RegistryReadWriteHelper's default path.
            string basePath = Environment.Is64BitOperatingSystem ? @"SOFTWARE\WOW6432Node\Clients\StartMenuInternet\" : @"SOFTWARE\Clients\StartMenuInternet\";
            if (!RegistryReadWriteHelper.TryReadHKLMSubKeyNames(out keyNames, basePath))
            {
                return false;
            }

            List<string> keyNameList = new List<string>();
            foreach (var item in keyNames)
            {
                keyNameList.Add(item);
            }

            // The first browser in enumeration order that passes the check wins, so the
            // dictionary's order sets the preference.
            foreach (var item in dicBrowsers)
            {
                if (TryGetOpenBrowserCore(keyNameList, basePath, item.Key, item.Value, out executeBrowserPath))
                {
                    return true;
                }
            }

            return false;
        }

        private static bool TryGetOpenBrowserCore(List<string> browserList, string path, string key, BrowserInfo info, out string executeBrowserPath)
        {
            object value;
            string executeName;

            // The matched subkey name replaces key; for example, "FIREFOX" matches a subkey named
            // "FIREFOX.EXE". When several subkeys start with the prefix, the first one listed is
            // used.
            key = executeName = browserList.FirstOrDefault(x => x.StartsWith(key, StringComparison.InvariantCultureIgnoreCase));
            if (string.IsNullOrWhiteSpace(executeName))
            {
                executeBrowserPath = null;
                return false;
            }

            // A null value name reads the command key's default value, which holds the path of the
            // executable.
            if (!RegistryReadWriteHelper.TryReadHKLMCurrentValue(null, out value, path + key + @"\shell\open\command"))
            {
                executeBrowserPath = null;
                return false;
            }
            var tempPath = value.ToString();
            // Quotes are trimmed from the command before reading the file version, and any text
            // after '(' in the version is cut off. A command that has arguments, or a file version
            // with no dotted number, is not accepted here.
            try
            {
                if (new Version(System.Diagnostics.FileVersionInfo.GetVersionInfo(tempPath.Trim('"')).FileVersion.Split('(')[0].Trim()) >= info.Version)
                {
                    executeBrowserPath = tempPath;
                    return true;
                }
            }
            catch (Exception ex)
            {
                // A missing file, an absent FileVersion or an unparsable version ends here, and
                // the browser counts as not found.
                LogHelper.ExceptionLog(LOG_NAME, "TryGetOpenBrowserCore error.", ex);
            }

            executeBrowserPath = null;
            return false;
        }

        /// <summary>
        /// 获取Edge的浏览器打开方式(Windows10)
        /// </summary>
        private static bool GetEdgeBrowser(Version browserVersion, out string executeName)
        {
            executeName = null;
            if (Environment.OSVersion.Version.Major < 6)
                return false;
            string[] names;
            if (!RegistryReadWriteHelper.TryReadHKLMSubKeyNames(out names, @"SOFTWARE\Classes\Local Settings\Software\Microsoft\Windows\CurrentVersion\AppModel\PackageRepository\Packages"))
                return false;

            object value;
            if (!RegistryReadWriteHelper.TryReadHKCUCurrentValue("PackageFullName", out value, @"SOFTWARE\Classes\Local Settings\Software\Microsoft\Windows\CurrentVersion\AppModel\SystemAppData\Microsoft.MicrosoftEdge_8wekyb3d8bbwe\Schemas"))
                return false;

            Match match = null;
            // The named group captures the four dotted numbers between the package name and its
            // suffix.
            match = Regex.Match(value.ToString(), @"(Microsoft.MicrosoftEdge_)(?<version>\d+\.\d+\.\d+\.\d+)(_neutral__8wekyb3d8bbwe)");

            if (match.Success)
            {
                if (new Version(match.Groups["version"].Value) >= browserVersion)
                {
                    executeName = @"shell:Appsfolder\Microsoft.MicrosoftEdge_8wekyb3d8bbwe!MicrosoftEdge";
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
                return false;
        }
        #endregion

        #region try get system default browser.
        /// <summary>
        /// Reads the HKEY_CLASSES_ROOT HTTP open command, lower-cases it and removes quotes, then
        /// cuts everything after the last ".exe". For example, a quoted C:\B\b.exe followed by --
        /// and a quoted %1 becomes c:\b\b.exe -- %1, then c:\b\b.exe. The result counts only if
        /// that file exists.
        /// </summary>
        private static bool TryGetSystemDefaultBrowser(out string defaultBrowserPath)
        {
            defaultBrowserPath = string.Empty;
            RegistryKey useRegistryKey = null;
            try
            {
                useRegistryKey = Registry.ClassesRoot.OpenSubKey(@"HTTP\shell\open\command", false);
                // If the command key is absent, OpenSubKey returns null and this call throws; the
                // catch logs the error and the method returns false.
                object obj = useRegistryKey.GetValue(null);
                if (obj == null)
                {
                    return false;
                }
                string value = obj.ToString();
                if (string.IsNullOrWhiteSpace(value))
                {
                    return false;
                }
                defaultBrowserPath = value.ToLower().Replace("\"", string.Empty);
                if (!defaultBrowserPath.EndsWith(EXE_SUFFIX))
                {
                    defaultBrowserPath = defaultBrowserPath.Substring(0, defaultBrowserPath.LastIndexOf(EXE_SUFFIX) + EXE_SUFFIX.Length);
                }
                if (string.IsNullOrWhiteSpace(defaultBrowserPath) || !File.Exists(defaultBrowserPath))
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, "TryGetSystemDefaultBrowser error.", ex);
            }
            finally
            {
                // Closing the key in finally releases it after early returns and exceptions alike.
                if (useRegistryKey != null)
                {
                    useRegistryKey.Close();
                }
            }
            return false;
        }
        #endregion
        #endregion
    }

    /// <summary>
    /// Pairs a minimum accepted Version with a display label; TryGetOpenBrowserCore compares only
    /// the Version.
    /// </summary>
    public class BrowserInfo
    {
        public BrowserInfo(Version version, string displayName)
        {
            Version = version;
            DisplayName = displayName;
        }

        public Version Version { get; set; }
        public string DisplayName { get; set; }
    }
}
