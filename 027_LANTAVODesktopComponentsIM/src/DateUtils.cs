using System;
using System.Globalization;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// Time labels of the chat views.
    /// </summary>
    public static class DateUtils
    {
        /// <summary>
        /// Messages closer than this to the last label share it.
        /// </summary>
        private static readonly TimeSpan DisplayInterval = TimeSpan.FromMinutes(5);

        /// <summary>
        /// Whether msgTime needs its own label after the label at lastTime (history read newest
        /// first compares the other way round, isDesc); timeToDisplay is the label's time.
        /// </summary>
        public static bool CheckIsDisplayTime(DateTime lastTime, DateTime msgTime, out DateTime timeToDisplay, bool isDesc = false)
        {
            timeToDisplay = msgTime;
            if (msgTime == DateTime.MaxValue || msgTime == DateTime.MinValue)
            {
                return false;
            }
            TimeSpan gap = isDesc ? lastTime - msgTime : msgTime - lastTime;
            return lastTime == default(DateTime) || gap >= DisplayInterval || gap < TimeSpan.Zero;
        }

        /// <summary>
        /// "HH:mm" today, "MM-dd HH:mm" this year, else "yyyy-MM-dd HH:mm".
        /// </summary>
        public static string GetTime(DateTime time)
        {
            DateTime now = DateTime.Now;
            if (time.Date == now.Date)
            {
                return time.ToString("HH:mm", CultureInfo.InvariantCulture);
            }
            if (time.Year == now.Year)
            {
                return time.ToString("MM-dd HH:mm", CultureInfo.InvariantCulture);
            }
            return time.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Full date and time of a history record.
        /// </summary>
        public static string GetHistoryTime(DateTime time)
        {
            return time.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Date and time of an issue's submission.
        /// </summary>
        public static string GetIssueTime(DateTime time)
        {
            return time.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
        }
    }
}
