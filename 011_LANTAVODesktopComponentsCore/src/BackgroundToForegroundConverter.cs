/*
 * Picks black or white text for a background brush: Convert reads a SolidColorBrush's color,
 * IdealTextColor weighs its channels into a brightness, and the chosen color comes back as a
 * frozen brush. Any other input yields white, and converting back is not supported.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Media;
using System.Windows;

namespace LANTAVO.Desktop.Components.Core
{
    public class BackgroundToForegroundConverter : IValueConverter
    {
        private Color IdealTextColor(Color bg)
        {
            int nThreshold = 105;
            // Weighted brightness, so white text goes on backgrounds up to 150; pure red (255,0,0)
            // gives 76, m = 179 ≥ 105, so white.
            int bgDelta = System.Convert.ToInt32((bg.R * 0.299) + (bg.G * 0.587) + (bg.B * 0.114));
            int m = (255 - bgDelta);
            if (m >= nThreshold)
            {
                return Colors.White;
            }
            else
            {
                return Colors.Black;
            }
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is SolidColorBrush)
            {
                var b = new SolidColorBrush(this.IdealTextColor(((SolidColorBrush)value).Color));
                b.Freeze();
                return b;

            }
            else
            {
                return Brushes.White;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
