using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace LANTAVO.Desktop.Components.Core
{
    /// <summary>
    /// Maps true and false to two values of T, and a value equal to the true value back to true.
    /// Anything that is not a boolean true converts to the false value.
    /// </summary>
    public class BooleanConverter<T> : IValueConverter
    {
        public BooleanConverter(T trueValue, T falseValue)
        {
            True = trueValue;
            False = falseValue;
        }

        public T True { get; set; }

        public T False { get; set; }

        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool && (bool)value ? True : False;
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is T && EqualityComparer<T>.Default.Equals((T)value, True);
        }
    }
}
