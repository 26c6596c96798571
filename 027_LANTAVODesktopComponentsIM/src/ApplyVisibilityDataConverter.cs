/*
 * Multi-value WPF converter that decides visibility from three bound strings: a code at index 0,
 * an issue status at index 1 and a type at index 2. The status test comes first, then the type
 * test, then the code test.
 */
using LANTAVO.Desktop.RestfulService.Issue;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace LANTAVO.Desktop.Components.IM
{
    public class ApplyVisibilityDataConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or empty status skips this test; a status equal to the text of IssueStatus.Y
            // hides the element whatever the other values are.
            if (!string.IsNullOrEmpty((string)value[1]))
            {
                if ((string)value[1] == IssueStatus.Y.ToString())
                {
                    return Visibility.Collapsed;
                }
            }

            // Only the type "SFT_RE_AUTHINSTALL", matched ignoring case, can reach the code check;
            // for example "sft_re_authinstall" passes, while null, empty or any other type
            // collapses.
            if (string.IsNullOrEmpty((string)value[2]) || !"SFT_RE_AUTHINSTALL".Equals((string)value[2], StringComparison.InvariantCultureIgnoreCase))
            {
                return Visibility.Collapsed;
            }

            // Case-sensitive list of codes that hide the element; any other code, including null,
            // makes it visible.
            return ("S" == (string)value[0] || "F" == (string)value[0] || "R" == (string)value[0] || "A" == (string)value[0] || "PASS" == (string)value[0] || "CHECKING" == (string)value[0]) ? Visibility.Collapsed : Visibility.Visible;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
