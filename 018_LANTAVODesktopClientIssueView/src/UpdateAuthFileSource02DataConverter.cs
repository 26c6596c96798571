/*
 * WPF multi-binding converter that returns true only when both bound values read as true and the
 * session is in the TW area. It pairs with UpdateAuthFileSource01DataConverter, which wants the
 * second value false.
 */
using LANTAVO.Desktop.Core.Session;
using System;
using System.Globalization;
using System.Windows.Data;

namespace LANTAVO.Desktop.Client.IssueView
{
    public class UpdateAuthFileSource02DataConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            bool IsExpanded = false;
            bool.TryParse(value[0].ToString(), out IsExpanded);

            bool result = false;
            // Text that is not "true" in any casing, such as "1" or an unset binding, leaves
            // result false.
            bool.TryParse(value[1].ToString(), out result);

            return IsExpanded && result && UserSession.Current.IsTWArea;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
