/*
 * A progress window tied to an optional BackgroundWorker. Callers push values through
 * progressValue, and the window ends its dialog once the value reaches exactly 100 or the user
 * presses the button. The button asks a busy worker to cancel. The worker's Disposed event only
 * detaches this window's own handler.
 */
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using LANTAVO.Common;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.WPF.Utility;
using SCP.Encryption;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// Progress.xaml 的交互逻辑
    /// </summary>
    public partial class Progress : Window
    {
        BackgroundWorker _backgroundWorker;
        private double _progressValue = 0;
        public Progress(BackgroundWorker worker, string viewMessage)
        {
            InitializeComponent();
            labViewMessage.Content = viewMessage;
            this._backgroundWorker = worker;
            if (worker != null)
            {
                worker.Disposed += Worker_Disposed;
            }
        }
        private void Worker_Disposed(object sender, EventArgs e)
        {
            BackgroundWorker backgroundWorker = sender as BackgroundWorker;
            if (backgroundWorker != null)
            {
                backgroundWorker.Disposed -= Worker_Disposed;
            }
        }

        public double progressValue
        {
            get { return _progressValue; }
            set
            {
                _progressValue = value;
                progressBar.Value = _progressValue;
                // The comparison is exact, so a value of 99.9 followed by 100.5 never closes the
                // window. Setting DialogResult needs the window to have been opened with
                // ShowDialog.
                if (_progressValue == 100)
                {
                    DialogResult = true;
                }
            }
        }


        /// <summary>
        /// Without a worker the button does nothing, since btn_Click acts only when
        /// _backgroundWorker is set.
        /// </summary>
        public Progress()
        {
            InitializeComponent();
        }

        #region 取消事件
        private void btn_Click(object sender, RoutedEventArgs e)
        {
            if (_backgroundWorker != null)
            {
                if (_backgroundWorker.IsBusy)
                {
                    _backgroundWorker.CancelAsync();
                }
                DialogResult = true;
            }
        }
        #endregion

    }
}
