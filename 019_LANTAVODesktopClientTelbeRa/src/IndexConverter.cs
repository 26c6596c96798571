/*
 * Turns a zero-based integer into a one-based number for display, so 0 shows as 1. Converting back
 * is not supported.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace LANTAVO.Desktop.Client.TelbeRa
{
    class IndexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed int, or the cast throws.
            return (int)value + 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
