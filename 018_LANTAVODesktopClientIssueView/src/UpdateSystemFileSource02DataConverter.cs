/*
 * WPF multi-binding converter that yields true only when both bound values read as true and the
 * session is in the TW area. It is the opposite case of UpdateSystemFileSource01DataConverter.
 */
using LANTAVO.Desktop.Core.Session;
using System;
using System.Globalization;
using System.Windows.Data;

namespace LANTAVO.Desktop.Client.IssueView
{
    public class UpdateSystemFileSource02DataConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            bool IsExpanded = false;
            bool.TryParse(value[0].ToString(), out IsExpanded);

            bool result = false;
            // A bound value such as "1" fails TryParse and leaves result false.
            bool.TryParse(value[1].ToString(), out result);

            return IsExpanded && result && UserSession.Current.IsTWArea;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
