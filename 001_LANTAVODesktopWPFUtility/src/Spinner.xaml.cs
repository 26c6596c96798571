/*
 * A busy-indicator window with two modes: modeless over a disabled owner when IsOnlyShow is set,
 * or modal through ShowDialog. It is dismissed by a DispatcherTimer set via SetTimer, by a
 * CallBackTask completion, or by a CountdownEvent reaching zero. Each path re-enables the owner in
 * modeless mode and then closes, except that a reusable spinner only collapses when its task
 * completes, so it can be shown again. OnClosed sets IsClosed, and ShowCore reads it so that a
 * queued show after closing only restores the owner. In modal mode, ShowCore called on the UI
 * thread returns only after the window closes, so the dismissal signal must be set first.
 */
using LANTAVO.Desktop.Core;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using LANTAVO.Common;

namespace LANTAVO.Desktop.WPF.Utility
{
    public partial class Spinner : Window
    {
        /// <summary>
        /// Created by SetTimer, started only in CWindow_Loaded, and cleared on its first tick.
        /// </summary>
        private DispatcherTimer _timer;
        private const string LOG_NAME = "spinner";

        /// <summary>
        /// True selects a modeless Show with the owner disabled; false selects ShowDialog.
        /// </summary>
        public bool IsOnlyShow { get; private set; }

        /// <summary>
        /// A closed WPF window cannot be shown again, so ShowCore checks this before showing.
        /// </summary>
        public bool IsClosed { get; private set; }

        /// <summary>
        /// When true, task completion collapses the window instead of closing it, and the spinner
        /// closes together with its owner.
        /// </summary>
        public bool IsReusable { get; private set; }

        public Spinner()
        {
            InitializeComponent();
            // Stays hidden until CWindow_Loaded has centered it on the owner.
            this.Visibility = Visibility.Collapsed;
        }

        public Spinner(bool isOnlyShow, Window owner, bool isReusable = false)
            : this()
        {
            // Modeless mode disables the owner, so it needs one; modal mode accepts a null owner.
            if (isOnlyShow && owner == null)
            {
                throw new ArgumentNullException("owner");
            }
            IsOnlyShow = isOnlyShow;
            Owner = owner;
            IsReusable = isReusable;
            // Removed again in OnClosed.
            if (isReusable && owner != null)
            {
                owner.Closed += Owner_Closed;
            }
        }

        /// <summary>
        /// Copies the new visibility of the event's source element onto the spinner.
        /// </summary>
        private void OwnerElement_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                this.Visibility = Visibility.Visible;
                return;
            }
            this.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Hides the spinner while the sending window is minimized and shows it in any other state.
        /// </summary>
        private void ParentWindow_StateChanged(object sender, EventArgs e)
        {
            Window w = sender as Window;
            if (w == null)
            {
                return;
            }
            if (w.WindowState == WindowState.Minimized)
            {
                this.Visibility = Visibility.Collapsed;
                return;
            }
            this.Visibility = Visibility.Visible;
        }

        private void Owner_Closed(object sender, EventArgs e)
        {
            Close();
        }

        private void CWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Window owner = Owner;
            if (owner != null)
            {
                // Centers on the owner: owner Top 100, owner Height 600 and spinner Height 200
                // give Top = 100 + (600 - 200) / 2 = 300.
                Top = owner.Top + (owner.Height - this.Height) / 2d;
                Left = owner.Left + (owner.Width - this.Width) / 2d;
            }
            this.Visibility = Visibility.Visible;
            DispatcherTimer timer = _timer;
            if (timer != null)
            {
                // The interval counts from load, so a timer created by SetTimer after load is
                // never started.
                timer.Start();
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // Set first so queued ShowCore work and Closed handlers already see the window as
            // closed.
            IsClosed = true;
            base.OnClosed(e);
            Window owner = Owner;
            if (owner != null)
            {
                owner.Closed -= Owner_Closed;
            }
        }

        public void SetTimer(TimeSpan ts)
        {
            DispatcherTimer timer = _timer;
            if (timer == null)
            {
                timer = new DispatcherTimer();
                timer.Interval = ts;
                timer.Tick += _timer_Tick;
                _timer = timer;
                return;
            }
            timer.Interval = ts;
        }

        private void _timer_Tick(object sender, EventArgs e)
        {
            DispatcherTimer timer = _timer;
            if (timer != null)
            {
                // Stopped so the timer closes the window only once.
                _timer = null;
                timer.Stop();
            }
            if (IsOnlyShow)
            {
                SetOwnerEnable(true);
            }
            Close();
        }

        public void SetTaskCallBack(CallBackTask task)
        {
            // Removing first keeps at most one subscription when the same task is passed twice.
            task.TaskCompleted -= TaskCompleted;
            task.TaskCompleted += TaskCompleted;
        }

        private void TaskCompleted(object sender, TaskCallBackEventArgs e)
        {
            CallBackTask task = sender as CallBackTask;
            if (task != null)
            {
                task.TaskCompleted -= TaskCompleted;
            }
            // The task may finish on a worker thread, so UI work is marshalled to the window's
            // dispatcher; Invoke blocks that thread until it is done.
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (IsOnlyShow)
                {
                    SetOwnerEnable(true);
                }
                if (IsReusable)
                {
                    this.Visibility = Visibility.Collapsed;
                    return;
                }
                Close();
            }));
        }

        public void ShowCore()
        {
            if (IsClosed)
            {
                return;
            }
            // Already showing, for example a reusable spinner that has not yet been collapsed.
            if (this.IsVisible)
            {
                return;
            }
            if (IsOnlyShow)
            {
                // BeginInvoke only queues the show; the window may close before it runs, so
                // IsClosed is checked again and the owner is re-enabled instead.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        if (IsClosed)
                        {
                            SetOwnerEnable(true);
                            return;
                        }
                        SetOwnerEnable(false);
                        Show();
                    }
                    catch (Exception ex)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "show spinner exception", ex);
                    }
                }));
                return;
            }
            // Invoke with ShowDialog blocks the calling thread until the dialog closes.
            this.Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    if (IsClosed)
                    {
                        return;
                    }
                    ShowDialog();
                }
                catch (Exception ex)
                {
                    LogHelper.ExceptionLog(LOG_NAME, "show dialog spinner exception", ex);
                }
            }));
        }

        private void SetOwnerEnable(bool value)
        {
            Window owner = Owner;
            if (owner != null)
            {
                owner.IsEnabled = value;
            }
        }

        public void SetCountdownEventCallBack(CountdownEvent countdownEvent)
        {
            // Waits on a pool thread so the UI thread stays free, then closes on the window's
            // dispatcher once the count reaches zero.
            Task.Factory.StartNew(() =>
            {
                countdownEvent.Wait();
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (IsOnlyShow)
                    {
                        SetOwnerEnable(true);
                    }
                    Close();
                }));
            }).ContinueWith(t =>
            {
                t.Dispose();
            }, TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
