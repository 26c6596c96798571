/*
 * Reads two values of local agent configuration from disk. The first is the bind_host value from
 * aiopskit.conf, which sits beside the aiopskit Windows service executable. The second is the
 * device_id from a fixed JSON basic config file under ProgramData. Both methods follow the Try
 * pattern: they return false when a file is missing, a key is absent or null, or reading or JSON
 * parsing throws. Exceptions are logged with the path and the raw text read so far.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LANTAVO.Common;

namespace LANTAVO.Desktop.Core.Aiopskit
{
    public static class AiopskitHelper
    {
        private const string LOG_NAME = "AiopskitHelper";
        private const string BASIC_CONFIG_FULL_NAME = @"C:\ProgramData\zentelix\aiopskit\basicConfig\basicConfig.conf";
        private const string DEVICE_ID = "device_id";
        private const string AIOPSKIT_CONFIG_NAME = "aiopskit.conf";
        private const string BIND_HOST = "bind_host";
        internal const string DEFAULT_BIND_HOST = ":7513";
        public const string AIOPSKIT = "aiopskit";

        /// <summary>
        /// Finds the service executable through WindowsServiceHelper, then parses the sibling
        /// config as a flat string-to-object dictionary. The output is bindHost.ToString(), so a
        /// JSON value ":7513" comes back as ":7513" with the colon, not as a bare port number.
        /// </summary>
        public static bool TryGetLocalAiopskitPort(out string portStr)
        {
            string aiopskitPath;
            if (!WindowsServiceHelper.TryGetWinServiceExecutePath(AIOPSKIT, out aiopskitPath,true))
            {
                portStr = string.Empty;
                return false;
            }

            var fileInfo = new FileInfo(aiopskitPath);
            var confPath = Path.Combine(fileInfo.Directory.FullName, AIOPSKIT_CONFIG_NAME);
            if (!File.Exists(confPath))
            {
                portStr = string.Empty;
                return false;
            }

            var text = string.Empty;
            try
            {
                using (var fs = new StreamReader(confPath))
                {
                    text = fs.ReadToEnd();
                    var confDic = JsonHelper.DeserializeJsonToObject<Dictionary<string, object>>(text,false);
                    object bindHost;
                    if (!confDic.TryGetValue(BIND_HOST, out bindHost))
                    {
                        portStr = string.Empty;
                        return false;
                    }

                    if (bindHost == null)
                    {
                        portStr = string.Empty;
                        return false;
                    }

                    portStr = bindHost.ToString();
                    return true;
                }
            }
            catch (Exception ex)
            {
                // text is still empty if the failure happened while reading, so the log shows
                // whether parsing was ever reached.
                LogHelper.ExceptionLog(LOG_NAME, $"TryGetLocalAiopskitPort read:{confPath} or deserialize:{text} to dic error:", ex);
                portStr = string.Empty;
                return false;
            }
            
        }

        public static bool TryGetAiopskitDeviceIdByConfig(out string deviceId)
        {
            var path = BASIC_CONFIG_FULL_NAME;
            if (!File.Exists(@path))
            {
                deviceId = string.Empty;
                return false;
            }
            var text = string.Empty;
            try
            {
                using (var fs = new StreamReader(@path))
                {
                    text = fs.ReadToEnd();
                    // Only the DeviceInfo member of the parsed BasicConfig is used; when
                    // DeviceInfo is absent it is null and the method returns false.
                    var confDic = JsonHelper.DeserializeJsonToObject<BasicConfig>(text,false).DeviceInfo;
                    if (confDic == null)
                    {
                        deviceId = string.Empty;
                        return false;
                    }
                    if (!confDic.TryGetValue(DEVICE_ID, out deviceId))
                    {
                        // Dictionary.TryGetValue sets deviceId to null on a missing key, so this
                        // false path hands back null, not string.Empty.
                        return false;
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, $"TryGetAiopskitDeviceIdByConfig read:{path} or deserialize:{text} to dic error:", ex);
                deviceId = string.Empty;
                return false;
            }

            

        }
    }

    public class BasicConfig
    {
        public Dictionary<string, string> DeviceInfo { get; set; }
    }
}
