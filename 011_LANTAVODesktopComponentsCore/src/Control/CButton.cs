/*
 * Subclasses the WPF Button only to add dependency properties that a control template can bind to.
 * These cover brushes for the pressed, mouse-over and selected states, an icon text with its size
 * and margin, an animation flag, corner radius, text decorations and content orientation. The
 * class has no behaviour of its own: how each value looks depends entirely on the style that WPF
 * resolves through the default style key set in the static constructor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LANTAVO.Desktop.Components.Core.Control
{
    public class CButton:Button
    {
        #region 按钮效果属性

        /// <summary>
        /// The default is the shared, frozen Brushes.DarkBlue instance, so set a new brush to
        /// change it rather than modifying the default.
        /// </summary>
        public static readonly DependencyProperty  PressedBackgroundProperty = DependencyProperty.Register("PressedBackground", typeof(Brush), typeof(CButton),new PropertyMetadata(Brushes.DarkBlue));
        public Brush PressedBackground
        {
            get { return (Brush)GetValue(PressedBackgroundProperty); }
            set {  SetValue(PressedBackgroundProperty,  value); }
        }

        public static readonly DependencyProperty PressedForegroundProperty = DependencyProperty.Register("PressedForeground", typeof(Brush), typeof(CButton), new PropertyMetadata(Brushes.White));
        public Brush PressedForeground
        {
            get { return (Brush)GetValue(PressedForegroundProperty); }
            set { SetValue(PressedForegroundProperty, value); }
        }
 
        /// <summary>
        /// Holds only a value; nothing in this class switches between normal and mouse-over
        /// brushes, so the effect depends on template triggers.
        /// </summary>
        public static readonly DependencyProperty MouseOverBackgroundProperty = DependencyProperty.Register("MouseOverBackground", typeof(Brush), typeof(CButton), new PropertyMetadata(Brushes.RoyalBlue));
        public Brush MouseOverBackground
        {
            get { return (Brush)GetValue(MouseOverBackgroundProperty); }
            set { SetValue(MouseOverBackgroundProperty, value); }
        }

        public static readonly DependencyProperty MouseOverForegroundProperty = DependencyProperty.Register("MouseOverForeground", typeof(Brush), typeof(CButton), new PropertyMetadata(Brushes.White));
        public Brush MouseOverForeground
        {
            get { return (Brush)GetValue(MouseOverForegroundProperty); }
            set { SetValue(MouseOverForegroundProperty, value); }
        }

        /// <summary>
        /// The icon is stored as text, not as an image. The default is a single escaped character,
        /// and any replacement string is shown however the template draws this text.
        /// </summary>
        public static readonly DependencyProperty CIconProperty = DependencyProperty.Register("CIcon", typeof(string), typeof(CButton), new PropertyMetadata("\ue604"));
        public string CIcon
        {
            get { return (string)GetValue(CIconProperty); }
            set { SetValue(CIconProperty, value); }
        }

        /// <summary>
        /// Typed int, so fractional sizes can't be stored here; the default is 20.
        /// </summary>
        public static readonly DependencyProperty CIconSizeProperty = DependencyProperty.Register("CIconSize", typeof(int), typeof(CButton), new PropertyMetadata(20));
        public int CIconSize
        {
            get { return (int)GetValue(CIconSizeProperty); }
            set{SetValue(CIconSizeProperty, value);}
        }

        /// <summary>
        /// Thickness(0, 1, 3, 1) means left 0, top 1, right 3 and bottom 1, which leaves a 3-unit
        /// gap after the icon.
        /// </summary>
        public static readonly DependencyProperty CIconMarginProperty = DependencyProperty.Register("CIconMargin", typeof(Thickness), typeof(CButton), new PropertyMetadata(new Thickness(0, 1, 3, 1)));
        public Thickness CIconMargin
        {
            get { return (Thickness)GetValue(CIconMarginProperty); }
            set { SetValue(CIconMarginProperty, value); }
        }

        #region 动画效果属性

        /// <summary>
        /// Defaults to true. This is only a flag, and no code in this class reads it.
        /// </summary>
        public static readonly DependencyProperty AllowsAnimationProperty = DependencyProperty.Register("AllowsAnimation", typeof(bool), typeof(CButton), new PropertyMetadata(true));
        public bool AllowsAnimation
        {
            get { return (bool)GetValue(AllowsAnimationProperty); }
            set { SetValue(AllowsAnimationProperty, value); }
        }

        #endregion

        #region 圆角效果

        /// <summary>
        /// CornerRadius(2) applies the same radius of 2 to all four corners.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(CButton), new PropertyMetadata(new CornerRadius(2)));
        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        #endregion

        /// <summary>
        /// A null default means no underline or other decoration unless a collection is assigned.
        /// </summary>
        public static readonly DependencyProperty ContentDecorationsProperty = DependencyProperty.Register("ContentDecorations", typeof(TextDecorationCollection), typeof(CButton), new PropertyMetadata(null));
        public TextDecorationCollection ContentDecorations
        {
            get { return (TextDecorationCollection)GetValue(ContentDecorationsProperty); }
            set { SetValue(ContentDecorationsProperty, value); }
        }

        public static readonly DependencyProperty ContentOrientationProperty = DependencyProperty.Register("ContentOrientation", typeof(Orientation), typeof(CButton), new PropertyMetadata(Orientation.Horizontal));
        public Orientation ContentOrientation
        {
            get { return (Orientation)GetValue(ContentOrientationProperty); }
            set { SetValue(ContentOrientationProperty, value); }
        }

        /// <summary>
        /// Button has no notion of selection, so this flag only changes when a caller sets it;
        /// clicking does not toggle it.
        /// </summary>
        public static DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(CButton), new PropertyMetadata(false));
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// Like the other three selected-state brushes, this defaults to Brushes.DarkBlue.
        /// </summary>
        public static readonly DependencyProperty SelectedMouseMoveBackgroundProperty = DependencyProperty.Register("SelectedMouseMoveBackground", typeof(Brush), typeof(CButton), new PropertyMetadata(Brushes.DarkBlue));
        public Brush SelectedMouseMoveBackground
        {
            get { return (Brush)GetValue(SelectedMouseMoveBackgroundProperty); }
            set { SetValue(SelectedMouseMoveBackgroundProperty, value); }
        }

        public static readonly DependencyProperty SelectedMouseMoveForegroundProperty = DependencyProperty.Register("SelectedMouseMoveForeground", typeof(Brush), typeof(CButton), new PropertyMetadata(Brushes.DarkBlue));
        public Brush SelectedMouseMoveForeground
        {
            get { return (Brush)GetValue(SelectedMouseMoveForegroundProperty); }
            set { SetValue(SelectedMouseMoveForegroundProperty, value); }
        }

        public static readonly DependencyProperty SelectedBackgroundProperty = DependencyProperty.Register("SelectedBackground", typeof(Brush), typeof(CButton), new PropertyMetadata(Brushes.DarkBlue));
        public Brush SelectedBackground
        {
            get { return (Brush)GetValue(SelectedBackgroundProperty); }
            set { SetValue(SelectedBackgroundProperty, value); }
        }

        public static readonly DependencyProperty SelectedForegroundProperty = DependencyProperty.Register("SelectedForeground", typeof(Brush), typeof(CButton), new PropertyMetadata(Brushes.DarkBlue));
        public Brush SelectedForeground
        {
            get { return (Brush)GetValue(SelectedForegroundProperty); }
            set { SetValue(SelectedForegroundProperty, value); }
        }
        #endregion

        /// <summary>
        /// Runs once, before the type is first used. Overriding the DefaultStyleKey metadata makes
        /// WPF look up a default style keyed by typeof(CButton) instead of Button's. Without it,
        /// the control would render with the plain Button style and none of the added properties
        /// would have any visual effect.
        /// </summary>
        static CButton()
        {
            DependencyProperty initializer = FrameworkElement.DefaultStyleKeyProperty;
            Type forType = typeof(CButton);
            FrameworkPropertyMetadata metadata = new FrameworkPropertyMetadata(typeof(CButton));
            initializer.OverrideMetadata(forType,  metadata);
        }
    }
}
