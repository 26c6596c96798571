/*
 * Draws a fixed 40-pixel ring in three layers: a gray full circle, a coloured arc and a centred
 * percentage text. Each assignment to Progress rebuilds the arc geometry and the text.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace LANTAVO.Desktop.Components.Core.Control
{
    /// <summary>
    /// A ring that fills clockwise with Progress (a percentage, kept within 0..100) and shows it
    /// in the middle.
    /// </summary>
    public class CircularProgressBar : UserControl
    {
        private const double Diameter = 40;
        private const double Thickness = 4;
        private readonly Path _arc = new Path { Stroke = new SolidColorBrush(Color.FromRgb(28, 92, 186)), StrokeThickness = Thickness };
        private readonly TextBlock _text = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, FontSize = 10 };
        private decimal _progress;

        public CircularProgressBar()
        {
            Width = Height = Diameter;
            var grid = new Grid();
            grid.Children.Add(new Ellipse { Stroke = Brushes.LightGray, StrokeThickness = Thickness, Margin = new System.Windows.Thickness(Thickness / 2) });
            grid.Children.Add(_arc);
            grid.Children.Add(_text);
            Content = grid;
            // Draws the initial 0% state, a zero-length arc.
            Progress = 0;
        }

        public decimal Progress
        {
            get { return _progress; }
            set
            {
                // For example, 150 becomes 100 and -5 becomes 0.
                _progress = Math.Max(0, Math.Min(100, value));
                // Decimal rounding goes to the even digit at a midpoint, so 12.5 shows "12%".
                _text.Text = Math.Round(_progress).ToString(CultureInfo.InvariantCulture) + "%";
                // The radius of 18 runs along the middle of the stroke, so the 4-pixel stroke
                // stays inside the 40-pixel box.
                double radius = (Diameter - Thickness) / 2;
                // Each percent is 3.6 degrees, so 25 gives 90.
                double angle = (double)_progress * 3.6;
                // At 100% the arc would start and end at the same point and draw nothing, so a
                // full ellipse is drawn instead.
                if (angle >= 360)
                {
                    _arc.Data = new EllipseGeometry(new Point(Diameter / 2, Diameter / 2), radius, radius);
                    return;
                }
                // The arc starts at the top centre, (20, 2).
                var start = new Point(Diameter / 2, Thickness / 2);
                double radians = angle * Math.PI / 180;
                // For 25%, 90 degrees gives an end point of (38, 20), the right-hand edge.
                var end = new Point(Diameter / 2 + radius * Math.Sin(radians), Diameter / 2 - radius * Math.Cos(radians));
                var figure = new PathFigure { StartPoint = start };
                // The large-arc flag is set beyond 180 degrees, for example 75% (270 degrees), so
                // the long way round is drawn.
                figure.Segments.Add(new ArcSegment(end, new Size(radius, radius), 0, angle > 180, SweepDirection.Clockwise, true));
                _arc.Data = new PathGeometry(new[] { figure });
            }
        }
    }
}
