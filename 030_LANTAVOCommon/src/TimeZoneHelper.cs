/*
 * Formats UTC offsets for display and converts date-time values between offsets. The conversion
 * overloads chain down to one core method. That method turns a string, DateTime or DateTimeOffset
 * input into a DateTimeOffset and re-expresses it at the target offset. The shorter overloads
 * assume a source offset of +8 hours, and the string overload formats the result. The two
 * IsContaint checks only inspect where separators sit in the text.
 */
using System;
using System.Globalization;
using System.Text;

namespace LANTAVO.Common
{
    public static class TimeZoneHelper
    {
        /// <summary>
        /// 转换为显示区域：UTC +8
        /// </summary>
        public static string GetGeneralDisplayValue(TimeSpan timeZone, bool isContaintUTC = true)
        {
            StringBuilder builder = new StringBuilder(isContaintUTC ? "UTC" : string.Empty);
            int hours = timeZone.Hours;
            if (hours >= 0)
            {
                builder.Append("+");
            }
            builder.Append(hours);
            int minutes = timeZone.Minutes;
            if (minutes != 0)
            {
                builder.Append(Math.Round(Math.Abs(minutes) / 60.0, 2).ToString(CultureInfo.InvariantCulture).Substring(1));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Only the Hours and Minutes components are compared; days, seconds and smaller parts are
        /// ignored.
        /// </summary>
        private static bool IsSameTimeZone(TimeSpan sourceTimeZone, TimeSpan targetTimeZone)
        {
            return sourceTimeZone.Hours == targetTimeZone.Hours && sourceTimeZone.Minutes == targetTimeZone.Minutes;
        }

        /// <summary>
        /// Returns true when the first '-' is at index 1 to 5; "yyyy-MM-dd" text has it at 4. A
        /// leading '-' at index 0, or a first '-' past index 5, gives false. dateTimeString must
        /// not be null.
        /// </summary>
        public static bool IsContaintDate(string dateTimeString)
        {
            int index = dateTimeString.IndexOf('-');
            
            return index > 0 && index <= 5;
        }

        /// <summary>
        /// Any '+' after the first character counts as an offset. Without a '+', the last '-'
        /// counts only if it starts a tail of 5 or 6 characters, such as "-0800" or "-08:00". The
        /// '-' of a date followed by a time part leaves a longer tail and is rejected.
        /// </summary>
        public static bool IsContaintTimeZone(string dateTimeString)
        {
            dateTimeString = dateTimeString.Trim();
            int index = dateTimeString.LastIndexOf('+');
            
            if (index == -1)
            {
                index = dateTimeString.LastIndexOf('-');
                int length = dateTimeString.Length - index;
                if (length < 5 || length > 6)
                {
                    index = -1;
                }
            }

            return index > 0;
        }

        /// <summary>
        /// Transfer the base TimeZone is current TimeZone.(base time zone:+8)
        /// </summary>
        public static bool TryTransferCurrentTimeZone(object sourceValue, TimeSpan targetTimeZone, out DateTime dateTime)
        {
            // Uses +8 hours as the source offset, so when targetTimeZone is also +8 the call
            // returns false.
            return TryTransferCurrentTimeZone(sourceValue, TimeSpan.FromHours(8), targetTimeZone,out dateTime);
        }

        /// <summary>
        /// Transfer the soruce time zone to target time zone.
        /// </summary>
        public static bool TryTransferCurrentTimeZone(object sourceValue, TimeSpan sourceTimeZone, TimeSpan targetTimeZone, out DateTime dateTime)
        {
            // Equal source and target offsets return false with default(DateTime), not the
            // unchanged value. Callers must therefore treat false as "nothing converted" as well
            // as "invalid input".
            if (sourceValue == null || IsSameTimeZone(sourceTimeZone, targetTimeZone))
            {
                dateTime = default(DateTime);
                return false;
            }

            if (sourceValue is string)
            {
                DateTime result;
                // Any offset in the string is applied by TryParse, which converts to local time;
                // that instant is kept, and only text without an offset is taken to be in sourceTimeZone.
                if (!DateTime.TryParse((string)sourceValue, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out result))
                {
                    dateTime = default(DateTime);
                    return false;
                }
                sourceValue = result;
            }
            if (sourceValue is DateTime?)
            {
                DateTime? dateTimeValue = (DateTime?)sourceValue;
                if (dateTimeValue.HasValue)
                {
                    sourceValue = dateTimeValue.Value;
                }
            }
            if (sourceValue is DateTime)
            {
                DateTime result = (DateTime)sourceValue;
                // Only a DateTime of Kind Unspecified is taken to be in sourceTimeZone; a Utc or Local
                // one keeps its own offset.
                sourceValue = result.Kind == DateTimeKind.Unspecified ? new DateTimeOffset(result, sourceTimeZone) : new DateTimeOffset(result);
            }

            if (sourceValue is DateTimeOffset?)
            {
                DateTimeOffset? dateTimeValue = (DateTimeOffset?)sourceValue;
                if (dateTimeValue.HasValue)
                {
                    sourceValue = dateTimeValue.Value;
                }
            }

            if (sourceValue is DateTimeOffset)
            {
                DateTimeOffset dateTimeOffset = (DateTimeOffset)sourceValue;
                // ToOffset keeps the same instant, and .DateTime gives the target's clock time
                // with Kind Unspecified. For example, 12:00 at +8 with a target of 0 gives 04:00.
                dateTime = dateTimeOffset.ToOffset(targetTimeZone).DateTime;
                return true;
            }
          
            dateTime = default(DateTime);
            return false;
        }


        /// <summary>
        /// Converts from the +8 source offset and formats with the invariant culture. On any false
        /// result, including equal offsets, dateTimeString is null.
        /// </summary>
        public static bool TryTransferCurrentTimeZone(object sourceValue, TimeSpan timeZone, out string dateTimeString, string stringFormat = "yyyy-MM-dd HH:mm:ss")
        {
            DateTime dateTime;
            if (TryTransferCurrentTimeZone(sourceValue, timeZone, out dateTime))
            {
                dateTimeString = dateTime.ToString(stringFormat, CultureInfo.InvariantCulture);
                return true;
            }

            dateTimeString = null;
            return false;
        }
    }
}
