using LANTAVO.Common;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shell;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace LANTAVO.Desktop.Components.Core
{
    /// <summary>
    /// Base of the suite's windows: the borderless CWindow with a drawn caption bar (title, the
    /// current product as subtitle, minimise/maximise/close buttons). Its template is in
    /// Themes/Generic.xaml; the parts textBlockSubTitle, imgProductSwitch and btnUserDetect are
    /// looked up by name from the template.
    /// </summary>
    public class WindowBase : CWindow
    {
        public static readonly DependencyProperty SubTitleProperty =
            DependencyProperty.Register("SubTitle", typeof(string), typeof(WindowBase), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty CloseButtonEnableProperty =
            DependencyProperty.Register("CloseButtonEnable", typeof(bool), typeof(WindowBase), new PropertyMetadata(true));

        public static readonly DependencyProperty CaptionForegroundProperty =
            DependencyProperty.Register("CaptionForeground", typeof(Brush), typeof(WindowBase), new PropertyMetadata(new SolidColorBrush(Color.FromRgb(51, 51, 51))));

        public static readonly DependencyProperty CaptionHeightProperty =
            DependencyProperty.Register("CaptionHeight", typeof(double), typeof(WindowBase), new PropertyMetadata(32d, OnCaptionHeightChanged));

        static WindowBase()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WindowBase), new FrameworkPropertyMetadata(typeof(WindowBase)));
        }

        public WindowBase()
        {
            CommandBindings.Add(new CommandBinding(SystemCommands.CloseWindowCommand, CloseCommand_Execute));
            CommandBindings.Add(new CommandBinding(SystemCommands.MinimizeWindowCommand, (s, e) => SystemCommands.MinimizeWindow(this)));
            CommandBindings.Add(new CommandBinding(SystemCommands.MaximizeWindowCommand, (s, e) => SystemCommands.MaximizeWindow(this)));
            CommandBindings.Add(new CommandBinding(SystemCommands.RestoreWindowCommand, (s, e) => SystemCommands.RestoreWindow(this)));
            // The caption bar drags the window like a system title bar.
            WindowChrome.GetWindowChrome(this).CaptionHeight = CaptionHeight;
            SetWindowProperty();
            Loaded += OnWindowBaseLoaded;
        }

        /// <summary>
        /// The self-check button of the caption shows on the application's main window only.
        /// </summary>
        private void OnWindowBaseLoaded(object sender, RoutedEventArgs e)
        {
            var btnUserDetect = Template == null ? null : Template.FindName("btnUserDetect", this) as UIElement;
            if (btnUserDetect != null && Application.Current != null && Application.Current.MainWindow == this)
            {
                btnUserDetect.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Text beside the title; by default the current product. Windows that show none clear it.
        /// </summary>
        public string SubTitle
        {
            get { return (string)GetValue(SubTitleProperty); }
            set { SetValue(SubTitleProperty, value); }
        }

        /// <summary>
        /// False disables the caption's close button.
        /// </summary>
        public bool CloseButtonEnable
        {
            get { return (bool)GetValue(CloseButtonEnableProperty); }
            set { SetValue(CloseButtonEnableProperty, value); }
        }

        /// <summary>
        /// Brush of the caption texts.
        /// </summary>
        public Brush CaptionForeground
        {
            get { return (Brush)GetValue(CaptionForegroundProperty); }
            set { SetValue(CaptionForegroundProperty, value); }
        }

        /// <summary>
        /// Height of the caption bar, which is also the window's drag area.
        /// </summary>
        public double CaptionHeight
        {
            get { return (double)GetValue(CaptionHeightProperty); }
            set { SetValue(CaptionHeightProperty, value); }
        }

        private static void OnCaptionHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var chrome = WindowChrome.GetWindowChrome((Window)d);
            if (chrome != null)
            {
                chrome.CaptionHeight = (double)e.NewValue;
            }
        }

        /// <summary>
        /// Shows the logged-in customer's current product as the subtitle; called again after the
        /// product changes.
        /// </summary>
        public void SetWindowProperty()
        {
            try
            {
                var context = LANTAVO.Desktop.Core.ApplicationContext.Current;
                var productInfo = context.IsLogin ? context.CustomerBasicInfo.ProductInfo : null;
                SubTitle = productInfo == null ? string.Empty : productInfo.DisplayText;
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog("WindowBase", "set window property error.", ex);
                SubTitle = string.Empty;
            }
        }

        /// <summary>
        /// Runs when the caption's close button is pressed; closes the window.
        /// </summary>
        protected virtual void CloseCommand_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            this.Close();
        }
    }
}
