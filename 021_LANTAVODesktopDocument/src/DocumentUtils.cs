/*
 * Formats transfer sizes for display and drops a cached drive token after a failure.
 */
using System;
using LANTAVO.Common;

namespace LANTAVO.Desktop.Document
{
    public class DocumentUtils
    {
        public static string GetSizeText(long bytes, long totalBytes)
        {
            // The unit is chosen by totalBytes. From 1048576 upward both values print in Mb, so
            // 524288 of 2097152 gives "0.50Mb". Below that, 1536 gives "1.50Kb". The decimal
            // separator follows the current culture.
            if (totalBytes / 1024 / 1024 > 0)
            {
                return (bytes / 1024.0 / 1024.0).ToString("f2") + "Mb";
            }
            if (bytes == 0)
            {
                return "0Kb";
            }
            return (bytes / 1024.0).ToString("f2") + "Kb";
        }

        /// <summary>
        /// 清除tokenprovider值
        /// </summary>
        public static void CheckException(Exception e, string key)
        {
            // The exception is not inspected; key is a user name as cached by TokenProvider, so
            // the next GetDriveToken call for that user logs in again.
            TokenProvider.GetInstance().RemoveToken(key);
        }
    }
}
