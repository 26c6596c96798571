/*
 * WPF binding converter that shows a value as a yyyy-MM-dd date: null becomes an empty string,
 * text that parses as a date is reformatted, anything else passes through unchanged, and
 * ConvertBack returns the input untouched.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace LANTAVO.Desktop.Components.Core
{
    public class DateOnlyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return "";
            }
            DateTime dt;
            // This TryParse overload and value.ToString() both use the current thread culture, not
            // the culture argument, so day/month order is read by the machine's locale.
            if (DateTime.TryParse(value.ToString(), out dt))
            {
                return dt.ToString("yyyy-MM-dd");
            }
            else {
                return value;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
