/*
 * Shows the password-change success page only briefly: once the page has loaded, a 1.5-second
 * dispatcher timer starts, and on its first tick it calls RefreshClicked with this page as the
 * sender.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using LANTAVO.Desktop.Components.Core.Control;

namespace LANTAVO.Desktop.Shell.Account.ForgotPassword
{
    public partial class ChangePasswordSuccess : CNavPage
    {
        public ChangePasswordSuccess()
        {
            InitializeComponent();
            Loaded += ChangePasswordSuccess_Loaded;
        }

        private void ChangePasswordSuccess_Loaded(object sender, RoutedEventArgs e)
        {
            CloseTimer();
        }


        private void CloseTimer()
        {
            var timer = new DispatcherTimer {Interval = TimeSpan.FromSeconds(1.5)};
            timer.Tick += TimerTick;
            timer.Start();
        }

        private void TimerTick(object sender, EventArgs e)
        {
            var timer = (DispatcherTimer) sender;
            // Stopping the timer and removing the handler makes it fire only once; otherwise
            // RefreshClicked would run again every 1.5 seconds.
            timer.Stop();
            timer.Tick -= TimerTick;
            RefreshClicked(this, new EventArgs());
        }
    }
}
