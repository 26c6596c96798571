/*
 * WPF multi-binding converter that shows an element only when the first bound value reads as true
 * and the session is in the TW area, and collapses it otherwise.
 */
using LANTAVO.Desktop.Core.Session;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace LANTAVO.Desktop.Client.IssueView
{
    public class UpdateAuthFileVisibilityDataConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            bool result = false;
            bool.TryParse(value[0].ToString(), out result);

            // Collapsed rather than Hidden, so the element also gives up its layout space.
            return result && UserSession.Current.IsTWArea ? Visibility.Visible : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
