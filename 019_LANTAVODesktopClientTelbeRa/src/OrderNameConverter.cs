/*
 * Turns a bound Goods object into its GoodsName for display. The bound value must be a Goods, and
 * converting back is not supported and throws.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Mall;

namespace LANTAVO.Desktop.Client.TelbeRa
{
    class OrderNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (value as Goods).GoodsName;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
