/*
 * Shows a message, an optional title and a progress bar for work run by a BackgroundWorker. The
 * caller sets progressValue as the work advances, and reaching exactly 100 sets DialogResult to
 * true, which closes a window opened with ShowDialog. The button cancels a busy worker and closes
 * the window, but does nothing when no worker was supplied. The window subscribes to the worker's
 * Disposed event and removes that subscription when the event fires.
 */
using System;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using LANTAVO.Common;
using LANTAVO.Desktop.Core.Session;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;

namespace LANTAVO.Desktop.Client.IssueView
{
    /// <summary>
    /// Progress.xaml 的交互逻辑
    /// </summary>
    public partial class Progress : Window
    {
        private BackgroundWorker _backgroundWorker;

        public Progress(BackgroundWorker worker, string viewMessage)
        {
            InitializeComponent();

            //绑定显示进度条状态的信息
            tbViewMessage.Text = viewMessage;
            _backgroundWorker = worker;
            // A null worker is accepted; the window then has no cancel behaviour.
            if (worker != null)
            {
                worker.Disposed += Worker_Disposed;
            }
        }

        public Progress(BackgroundWorker worker, string viewMessage, string viewTitle)
        {
            InitializeComponent();

            //绑定进度条的标题
            labView.Content = viewTitle;
            //绑定显示进度条状态的信息
            tbViewMessage.Text = viewMessage;
            _backgroundWorker = worker;
            if (worker != null)
            {
                worker.Disposed += Worker_Disposed;
            }
        }

        /// <summary>
        /// Detaches this window from the disposed worker, so the worker no longer refers to it
        /// through this handler.
        /// </summary>
        private void Worker_Disposed(object sender, EventArgs e)
        {
            var bkWorker = sender as BackgroundWorker;
            if (bkWorker == null)
            {
                return;
            }

            bkWorker.Disposed -= Worker_Disposed;
        }

        private double _progressValue;

        public double progressValue
        {
            get { return _progressValue; }
            set
            {
                _progressValue = value;
                progressBar.Value = _progressValue;
                // Only an exact 100 closes the window; values such as 99.9 or 101 only move the
                // bar. Setting DialogResult throws InvalidOperationException if the window was not
                // shown with ShowDialog.
                if (_progressValue == 100)
                {
                    //进度达到100时结束进度条的显示
                    DialogResult = true;
                }
            }
        }

        /// <summary>
        /// With this constructor there is no worker, so the button returns without closing the
        /// window.
        /// </summary>
        public Progress()
        {
            InitializeComponent();
        }

        private void btn_Click(object sender, RoutedEventArgs e)
        {
            BackgroundWorker worker = this._backgroundWorker;
            if (worker == null) return;

            // CancelAsync only requests cancellation; the worker's code must check
            // CancellationPending, and the call throws if the worker does not support
            // cancellation.
            if (worker.IsBusy)
                worker.CancelAsync();

            DialogResult = true;
        }
    }
}
