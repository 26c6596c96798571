/*
 * Shows a window that starts collapsed, centers itself over its owner on load, becomes visible,
 * and closes when an optional timer ticks or a subscribed task reports completion. The Loaded
 * handler is the only place that starts the timer, so SetTimer must be called before the window
 * loads.
 */
using LANTAVO.Desktop.Core;
using System;
using System.Windows;
using System.Windows.Threading;

namespace LANTAVO.Desktop.Components.Core.Control
{
    /// <summary>
    /// Interaction logic for Spinner.xaml
    /// </summary>
    public partial class Spinner : CWindow
    {
        private DispatcherTimer _timer;

        public Spinner()
        {
            InitializeComponent();

            Visibility = Visibility.Collapsed;
        }

        private void CWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Window win = this.Owner;
            if (win != null)
            {
                // Centers on the owner's size; for example, an 800-high owner and a 100-high
                // spinner give Top = owner.Top + 350.
                this.Top = win.Top + (win.Height - this.Height) / 2;
                this.Left = win.Left + (win.Width - this.Width) / 2;
            }
            Visibility = Visibility.Visible;

            var tmp = _timer;
            if (tmp != null)
            {
                tmp.Start();
            }
        }

        public void SetTimer(TimeSpan ts)
        {
            if (_timer == null)
            {
                _timer = new DispatcherTimer();
                _timer.Interval = ts;
                _timer.Tick += _timer_Tick;
            }
            else
            {
                _timer.Interval = ts;
            }
        }

        private void _timer_Tick(object sender, EventArgs e)
        {
            if (_timer != null)
            {
                var tmp = _timer;
                // Clearing the field before stopping makes a later SetTimer build a fresh timer.
                _timer = null;
                tmp.Stop();
            }
            this.Close();
        }

        public void SetTaskCallBack(CallBackTask task)
        {
            // Removing first keeps repeated calls from subscribing twice.
            task.TaskCompleted -= TaskCompleted;
            task.TaskCompleted += TaskCompleted;
        }

        private void TaskCompleted(object sender, TaskCallBackEventArgs e)
        {
            // Invoke runs Close on the window's dispatcher thread, wherever the task raised the
            // event.
            this.Dispatcher.Invoke(new Action(() => { Close(); }));
        }
    }
}
