/*
 * WPF multi-binding converter that returns true only when the first bound value reads as true and
 * the second does not, and the current session is in the TW area.
 */
using LANTAVO.Desktop.Core.Session;
using System;
using System.Globalization;
using System.Windows.Data;

namespace LANTAVO.Desktop.Client.IssueView
{
    public class UpdateAuthFileSource01DataConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            bool IsExpanded = false;
            // bool.TryParse accepts "True" or "true" but leaves false for anything else, so "1"
            // counts as false.
            bool.TryParse(value[0].ToString(), out IsExpanded);

            bool result = false;
            bool.TryParse(value[1].ToString(), out result);

            return IsExpanded && !result && UserSession.Current.IsTWArea;
        }

        /// <summary>
        /// Throws, so the binding must be one-way.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
