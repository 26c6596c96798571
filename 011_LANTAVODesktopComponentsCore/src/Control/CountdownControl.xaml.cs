/*
 * Counts down five minutes inside its host window and, on reaching zero, closes that window by
 * setting its DialogResult to false. On Loaded a BackgroundWorker ticks once a second off the UI
 * thread, sends each formatted remaining time to CountdownTime, and returns "1" only at zero. The
 * host's Closed event sets _isClosed, which stops the loop, keeps the completion handler and
 * CloseWindow from acting, and raises ParentWindowClosed.
 */
using System;
using System.Linq;
using System.Windows;
using LANTAVO.Desktop.Components.Core.Control;
using System.Windows.Controls;
using System.ComponentModel;
using System.Text;
using System.Threading;

namespace LANTAVO.Desktop.Components.Core.Control
{
    public partial class CountdownControl : UserControl
    {
        #region fields

        /// <summary>
        /// Written by the Closed handler on the UI thread and read by the worker loop.
        /// </summary>
        private bool _isClosed = false;

        #endregion

        #region constructors

        public CountdownControl()
        {
            InitializeComponent();
        }

        #endregion

        #region public method

        public void CloseWindow()
        {
            Window parentWindow = Window.GetWindow(this);
            if (parentWindow == null)
            {
                return;
            }

            if (_isClosed)
            {
                return;
            }

            parentWindow.Close();
        }

        #endregion

        #region event

        /// <summary>
        /// Raised with the window's own sender and arguments after it closes.
        /// </summary>
        public event EventHandler ParentWindowClosed;

        #endregion

        #region private event handlers

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Window parentWindow = Window.GetWindow(this);
            if (parentWindow == null)
            {
                return;
            }

            parentWindow.Closed += (ss, ee) =>
                {
                    _isClosed = true;

                    if (ParentWindowClosed != null)
                    {
                        ParentWindowClosed(ss, ee);
                    }
                };
            // Looked up once on the UI thread before the worker starts, then captured by the loop.
            string minuteUnit = this.TryFindResource("CountdownMsg2") as string;
            string secondUnit = this.TryFindResource("CountdownMsg3") as string;
            using (BackgroundWorker worker = new BackgroundWorker() { WorkerReportsProgress = true })
            {
                worker.DoWork += new DoWorkEventHandler((ss, ee) =>
                {
                    TimeSpan timer = new TimeSpan(0, 5, 0);
                    TimeSpan timeMinus = new TimeSpan(0, 0, 1);
                    StringBuilder strb = new StringBuilder();
                    // Starting at 300 seconds, this reports 301 values, down to and including
                    // zero.
                    while (timer.TotalSeconds >= 0)
                    {
                        if (_isClosed)
                        {
                            break;
                        }

                        // Not zero-padded: 4 minutes 5 seconds gives "4", the minute unit, "5",
                        // the second unit.
                        strb.Append(timer.Minutes);
                        strb.Append(minuteUnit);
                        strb.Append(timer.Seconds);
                        strb.Append(secondUnit);
                        worker.ReportProgress(10, strb.ToString());
                        strb.Clear();
                        // Only reaching zero sets Result; leaving because the window closed leaves
                        // it null.
                        if (timer.TotalSeconds == 0)
                        {
                            ee.Result = "1";
                            break;
                        }
                        Thread.Sleep(1000);
                        timer = timer.Subtract(timeMinus);
                    }
                });

                // Runs on the thread that called RunWorkerAsync, here the UI thread, so updating
                // CountdownTime is allowed.
                worker.ProgressChanged += new ProgressChangedEventHandler((ss, ee) =>
                {
                    object countTimeObj = ee.UserState;
                    if (countTimeObj == null)
                    {
                        return;
                    }
                    CountdownTime.Text = countTimeObj.ToString();
                });

                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((ss, ee) =>
                {
                    try
                    {
                        if (_isClosed)
                        {
                            return;
                        }

                        object closeWindowObj = ee.Result;
                        if (closeWindowObj == null)
                            return;

                        if (closeWindowObj.ToString() == "1" && parentWindow != null)
                        {
                            // On a window shown with ShowDialog this closes it with a false
                            // result.
                            parentWindow.DialogResult = false;
                        }
                    }
                    finally
                    {
                        worker.Dispose();
                    }
                });

                worker.RunWorkerAsync();
            }
        }

        #endregion

    }
}
