/*
 * Shows a nullable DateTime as fixed "yyyy-MM-dd HH:mm:ss" text and parses edited text back; null
 * becomes an empty string one way, and null, blank or unparsable text becomes null the other way.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace LANTAVO.Desktop.Components.Core
{
    public class DateTimeInvertedToStringConverter : IValueConverter
    {
        private const String DATETIME_FORMAT = "yyyy-MM-dd HH:mm:ss";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value == null)
                return string.Empty;
            // A non-null value that is not a DateTime throws at this cast.
            return ((DateTime?)value).Value.ToString(DATETIME_FORMAT);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string tempText = null;
            if (value != null)
            {
                tempText = value.ToString();
                if (!string.IsNullOrWhiteSpace(tempText))
                {
                    DateTime dt;
                    // This TryParse overload uses the current thread culture, not the culture
                    // argument.
                    if (DateTime.TryParse(tempText, out dt))
                        return dt;
                }
            }
            return null;
        }
    }
}
