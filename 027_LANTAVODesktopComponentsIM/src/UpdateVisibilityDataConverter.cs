/*
 * Multi-value WPF converter that decides visibility from a code at index 0, an issue status at
 * index 1 and a type at index 2. A status equal to IssueStatus.Y always hides the element;
 * otherwise the type selects which code rule applies.
 */
using LANTAVO.Desktop.RestfulService.Issue;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace LANTAVO.Desktop.Components.IM
{
    public class UpdateVisibilityDataConverter : IMultiValueConverter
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

            // For the type "SFT_RE_AUTHINSTALL", matched ignoring case, only codes F and PASS show
            // the element.
            if (!string.IsNullOrEmpty((string)value[2]) && "SFT_RE_AUTHINSTALL".Equals((string)value[2], StringComparison.InvariantCultureIgnoreCase))
            {
                return ("F" == (string)value[0] || "PASS" == (string)value[0]) ? Visibility.Visible : Visibility.Collapsed;
            }

            // For any other type, including null or empty, codes S, R and A hide it and every
            // other code, null included, shows it.
            return ("S" == (string)value[0] || "R" == (string)value[0] || "A" == (string)value[0]) ? Visibility.Collapsed : Visibility.Visible;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
