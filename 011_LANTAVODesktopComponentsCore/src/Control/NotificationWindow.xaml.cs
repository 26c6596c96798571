/*
 * Shows a small notice window that slides in from the right edge of the work area and plays the
 * exclamation sound. After six seconds it slides back out and closes. All placement and timing
 * start in the Loaded handler, so TopFrom must be set before the window is shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Media;
using System.Windows.Media.Animation;
using System.Threading;
using System.Windows.Resources;
using LANTAVO.Desktop.Components.Core;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.Components.Core.Control
{
    /// <summary>
    /// NotificationWindow.xaml 的交互逻辑
    /// </summary>
    public partial class NotificationWindow : CWindow
    {

        /// <summary>
        /// The Y coordinate of the window's bottom edge. The Loaded handler sets Top to this value
        /// minus the window height, so if it is left at 0 the window sits above the screen.
        /// </summary>
        public double TopFrom
        {
            get;
            set;
        }

        public NotificationWindow()
        {
            InitializeComponent();
            this.Loaded +=new RoutedEventHandler(NotificationWindow_Loaded);
        }

        public NotificationWindow(string title, string msg)
        {
            InitializeComponent();
            this.tblTitle.Text = title;
            this.tblMsg.Text = msg;
            this.Loaded += new RoutedEventHandler(NotificationWindow_Loaded);
        }

        private void NotificationWindow_Loaded(object sender, RoutedEventArgs e)
        {
            NotificationWindow win = sender as NotificationWindow;

            if (win != null)
            {
                // Forces a layout pass so ActualWidth and ActualHeight hold real sizes before
                // placement uses them. For example, with a work-area right edge of 1920 and a
                // width of 300, Left animates from 1920 to 1620.
                this.UpdateLayout();
                SystemSounds.Exclamation.Play();
                double right = SystemParameters.WorkArea.Right;
                win.Top = win.TopFrom - win.ActualHeight;
                DoubleAnimation animation = new DoubleAnimation();
                animation.Duration = new Duration(TimeSpan.FromMilliseconds(500));
                animation.From = right;
                animation.To = right - win.ActualWidth;
                win.BeginAnimation(LeftProperty, animation);
                // The six-second wait runs on a pool thread so the UI stays responsive. The exit
                // animation reverses the entry, and the window closes only once that animation
                // completes.
                Task.Factory.StartNew(() =>
                {
                    Thread.Sleep(TimeSpan.FromSeconds(6));
                    Invoke(win, () =>
                    {
                        animation = new DoubleAnimation();
                        animation.Duration = new Duration(TimeSpan.FromMilliseconds(500));
                        animation.Completed += (s, a) => win.Close();
                        animation.From = right - win.ActualWidth;
                        animation.To = right;
                        win.BeginAnimation(LeftProperty, animation);
                    });
                });

            }
        }
        private static void Invoke(Window win, Action a)
        {
            win.Dispatcher.Invoke(a);
        }


    }
    
}
