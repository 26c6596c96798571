// Stand-in for FluidKit's PennerDoubleAnimation: a double animation from From to To whose
// progress follows one of Robert Penner's easing equations.
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace LANTAVO.Desktop.Components.FluidKit.Helpers.Animation
{
    /// <summary>
    /// This stub knows five equations. FluidKit's own Equations enum covers the fuller Penner set,
    /// including sine, cubic, elastic, bounce and more.
    /// </summary>
    public enum Equations
    {
        Linear,
        QuadraticEaseIn,
        QuadraticEaseOut,
        BackEaseIn,
        BackEaseOut
    }

    public class PennerDoubleAnimation : DoubleAnimationBase
    {
        public static readonly DependencyProperty EquationProperty =
            DependencyProperty.Register("Equation", typeof(Equations), typeof(PennerDoubleAnimation), new PropertyMetadata(Equations.Linear));

        public static readonly DependencyProperty FromProperty =
            DependencyProperty.Register("From", typeof(double?), typeof(PennerDoubleAnimation));

        public static readonly DependencyProperty ToProperty =
            DependencyProperty.Register("To", typeof(double?), typeof(PennerDoubleAnimation));

        public Equations Equation
        {
            get { return (Equations)GetValue(EquationProperty); }
            set { SetValue(EquationProperty, value); }
        }

        public double? From
        {
            get { return (double?)GetValue(FromProperty); }
            set { SetValue(FromProperty, value); }
        }

        public double? To
        {
            get { return (double?)GetValue(ToProperty); }
            set { SetValue(ToProperty, value); }
        }

        protected override double GetCurrentValueCore(double defaultOriginValue, double defaultDestinationValue, AnimationClock animationClock)
        {
            double from = From ?? defaultOriginValue;
            double change = (To ?? defaultDestinationValue) - from;
            double t = animationClock.CurrentProgress ?? 0;
            const double s = 1.70158;
            switch (Equation)
            {
                case Equations.QuadraticEaseIn:
                    return change * t * t + from;
                case Equations.QuadraticEaseOut:
                    return -change * t * (t - 2) + from;
                case Equations.BackEaseIn:
                    return change * t * t * ((s + 1) * t - s) + from;
                case Equations.BackEaseOut:
                    t = t - 1;
                    return change * (t * t * ((s + 1) * t + s) + 1) + from;
                default:
                    return change * t + from;
            }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new PennerDoubleAnimation();
        }
    }
}
