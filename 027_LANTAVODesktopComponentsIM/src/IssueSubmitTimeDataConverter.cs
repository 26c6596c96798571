/*
 * One-way converter that shows only the part of a string value before its first space, so "A B"
 * displays as "A".
 */
using LANTAVO.Desktop.RestfulService.Issue;
using System;
using System.Windows.Data;

namespace LANTAVO.Desktop.Components.IM
{
    public class IssueSubmitTimeDataConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A non-string value makes the cast throw, and a null value makes Split throw. A
            // string with no space is returned whole.
            string[] arrDate = ((string)value).Split(' ');
            return arrDate[0];
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

    }
}
