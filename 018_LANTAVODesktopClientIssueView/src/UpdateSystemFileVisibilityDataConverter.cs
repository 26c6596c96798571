/*
 * WPF multi-binding converter that makes an element visible only when the first bound value reads
 * as true and the session is in the TW area.
 */
using LANTAVO.Desktop.Core.Session;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace LANTAVO.Desktop.Client.IssueView
{
    public class UpdateSystemFileVisibilityDataConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            bool result = false;
            bool.TryParse(value[0].ToString(), out result);

            // Any other input, including text that does not parse, gives Collapsed, which also
            // removes the element from layout.
            return result && UserSession.Current.IsTWArea ? Visibility.Visible : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
