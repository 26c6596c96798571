using Microsoft.Win32;
using System;
using System.Linq;
using System.ServiceProcess;

namespace LANTAVO.Common
{
    /// <summary>
    /// Reads service state through ServiceController and the service's image path through the HKLM
    /// registry; names are passed as given, with no existence check.
    /// </summary>
    public static class WindowsServiceHelper
    {
        // ReSharper disable once InconsistentNaming
        // ReSharper disable once IdentifierTypo
        private const string REGISTRY_WIN_SERVICE_BASIC_PATH = @"SYSTEM\CurrentControlSet\Services\";
        // ReSharper disable once IdentifierTypo
        private const string IMAGE_PATH = @"ImagePath";

        /// <summary>
        /// 取得服務狀態
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        public static ServiceControllerStatus GetWinServiceStatus(string serviceName)
        {
            // A null or blank name is reported as Stopped, so callers cannot tell it apart from a
            // real stopped service.
            if (string.IsNullOrWhiteSpace(serviceName))
            {
                return ServiceControllerStatus.Stopped;
            }
            // ServiceController is disposable and holds a handle to the service manager, so it is
            // released right after the status is read.
            using (var serviceController = new ServiceController(serviceName))
            {
                return serviceController.Status;
            }
        }

        /// <summary>
        /// 取得服務狀態  (已經是string，無法辨別是找不到還是Stopped 的)
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        public static string GetWinServiceStatusString(string serviceName)
        {
            return GetWinServiceStatus(serviceName).ToString();
        }

        /// <summary>
        /// 取得服務Service Controller
        /// </summary>
        /// <param name="serviceName"></param>
        /// <param name="serviceController"></param>
        /// <returns></returns>
        public static bool TryGetWinService(string serviceName, out ServiceController serviceController)
        {
            // The match is exact and case-sensitive on ServiceName, so "MyService" will not find
            // "myservice"; display names are never matched.
            serviceController = ServiceController.GetServices()
                .FirstOrDefault(x => x.ServiceName == serviceName);
            return serviceController != null;
        }

        /// <summary>
        /// 取得服務安裝路徑
        /// </summary>
        /// <param name="serviceName"></param>
        /// <param name="executePath"></param>
        /// <param name="isPathOnly">純粹只是路徑  是的話不要含 參數</param>
        /// <returns></returns>
        public static bool TryGetWinServiceExecutePath(string serviceName, out string executePath, bool isPathOnly = true)
        {
            // ReSharper disable once IdentifierTypo
            var subKeyString = REGISTRY_WIN_SERVICE_BASIC_PATH + serviceName;
            object value;
            if (!RegistryReadWriteHelper.TryReadHKLMCurrentValue(IMAGE_PATH, out value, subKeyString))
            {
                executePath = string.Empty;
                return false;
            }

            // ImagePath may include arguments after the executable, e.g. "C:\svc\a.exe -k run".
            var path = value.ToString();
            if (isPathOnly)
            {
                path = path.Trim();
                // ReSharper disable once IdentifierTypo
                var idx = path.IndexOf(@" ");
                // Everything from the first space on is cut, so "C:\svc\a.exe -k run" gives
                // "C:\svc\a.exe"; an unquoted path that itself holds a space is cut there too,
                // while a quoted path is returned whole without its quotes.
                if (path.StartsWith("\"") && path.IndexOf('"', 1) > 0)
                {
                    executePath = path.Substring(1, path.IndexOf('"', 1) - 1);
                }
                else if (idx > 0)
                {
                    executePath = path.Substring(0, idx);
                }
                else
                {
                    executePath = path;
                }
            }
            else
            {
                executePath = path;
            }

            // True only when a non-blank path remains, so a key with a blank ImagePath still
            // returns false.
            return !string.IsNullOrWhiteSpace(executePath);
        }
    }
}
