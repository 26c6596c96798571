/*
 * Multi-value WPF converter that shows an element only when the first bound string is exactly "A",
 * unless the second bound string equals the text form of IssueStatus.Y, which always hides it.
 */
using LANTAVO.Desktop.RestfulService.Issue;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace LANTAVO.Desktop.Components.IM
{
    public class AgreeVisibilityDataConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!string.IsNullOrEmpty((string)value[1]))
            {
                if ((string)value[1] == IssueStatus.Y.ToString())
                {
                    return Visibility.Collapsed;
                }
            }

            // Ordinal, case-sensitive match, so "a", null or any other code gives Collapsed.
            return "A" == (string)value[0] ? Visibility.Visible : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            // Only one-way use is supported; pushing a value back through this converter throws.
            throw new NotImplementedException();
        }
    }
}
