/*
 * Builds a NetworkOptions from the appSettings of a config file found in the process's current
 * working directory. GetNetworkOption opens that file and reads each key as a string through
 * ReadConfig. ConvertToInt turns the string into an int. A missing key, a non-numeric value and an
 * explicit 0 all end up as 0, and 0 is then replaced by a built-in default.
 */
using System;
using System.Configuration;
using System.IO;
using LANTAVO.Desktop.WPF.Utility;

namespace LANTAVO.Desktop.Document
{
    public class ConfigManager
    {
        public static NetworkOptions GetNetworkOption()
        {
            // The path is built from Environment.CurrentDirectory, so it depends on the working
            // directory at call time rather than on where the executable lives.
            var configFileMap = new ExeConfigurationFileMap
            {
                ExeConfigFilename = Path.Combine(Environment.CurrentDirectory, DocumentConst.ConfigName)
            };
            var networkOption = new NetworkOptions();
            var config = ConfigurationManager.OpenMappedExeConfiguration(configFileMap, ConfigurationUserLevel.None);
            var packageSize = ConvertToInt(ReadConfig("PackageSize", config));
            // The package size defaults to 522240 when the key is absent, unparsable or 0; a
            // negative value passes through unchanged.
            networkOption.PackageSize = packageSize == 0 ? 522240 : packageSize;
            var retryInterval = ConvertToInt(ReadConfig("RetryInterval", config));
            networkOption.RetryInterval = retryInterval == 0 ? 1 : retryInterval;
            var retryTimes = ConvertToInt(ReadConfig("RetryTimes", config));
            networkOption.RetryTimes = retryTimes == 0 ? 3 : retryTimes;
            var httpTimeout = ConvertToInt(ReadConfig("HttpTimeout", config));
            // HttpTimeout is stored as given; NetworkOptions.Http_Timeout returns it multiplied by
            // 1000, so the default 10 reads back as 10000.
            networkOption.Http_Timeout = httpTimeout == 0 ? 10 : httpTimeout;
            return networkOption;
        }

        private static int ConvertToInt(string value)
        {
            try
            {
                // ReadConfig returns string.Empty for an absent key, and Convert.ToInt32 throws
                // FormatException on it, which the catch turns into 0; numbers outside the int
                // range end the same way.
                return Convert.ToInt32(value);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        private static string ReadConfig(string key, Configuration config)
        {
            if (config.AppSettings.Settings[key] != null)
            {
                return config.AppSettings.Settings[key].Value;
            }
            return string.Empty;
        }
    }
}
