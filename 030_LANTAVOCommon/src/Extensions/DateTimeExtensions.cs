/*
 * Supplies a Java-style helper giving milliseconds elapsed since the Unix epoch.
 */
using System;

namespace LANTAVO.Common.Extensions
{
    public static class DateTimeExtensions
    {

        private static DateTime Jan1st1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// 當下時間
        /// </summary>
        /// <returns> 
        /// 13位（毫秒）
        /// </returns>
        public static long currentTimeMillis(this DateTime d)
        {
            // Reads DateTime.UtcNow rather than d, so every DateTime returns the same current
            // count.
            return (long)((DateTime.UtcNow - Jan1st1970).TotalMilliseconds);
        }

    }
}
