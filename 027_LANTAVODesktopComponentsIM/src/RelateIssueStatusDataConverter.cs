/*
 * One-way converter that parses a string holding an IssueStatus member name and returns whatever
 * IssueUtils.GetIssueStatus gives for that value.
 */
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.Components.IM.Utils;
using System;
using System.Windows.Data;

namespace LANTAVO.Desktop.Components.IM
{
    public class RelateIssueStatusDataConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Enum.Parse is case-sensitive here and throws ArgumentException for an unknown name.
            // It also accepts numeric strings.
            return IssueUtils.GetIssueStatus((IssueStatus)Enum.Parse(typeof(IssueStatus), (string)value));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
