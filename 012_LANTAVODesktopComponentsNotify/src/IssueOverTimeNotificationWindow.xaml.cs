/*
 * Shows a list of overdue cases that slides in above the taskbar and leaves on its own. initData
 * fills the list, and OnContentRendered starts the slide-in plus a background timer whose length
 * comes from GetShowLimitTime. When the timer runs out or the close button is pressed, SlideOut
 * plays the reverse slide and then closes the window. The shared _isLeaving flag, which OnClosed
 * also sets, lets SlideOut run at most once.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.RestfulService.Issue.Model;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Animation;

namespace LANTAVO.Desktop.Components.Notify
{
    /// <summary>
    /// 逾时服务需求提醒: lists the overdue cases (crmId and overdue time), slides in above the
    /// taskbar and slides out after the show limit time the announcement service gives.
    /// </summary>
    public partial class IssueOverTimeNotificationWindow : WindowBase
    {
        private const string LOG_NAME = "IssueOverTimeNotificationLog";

        private bool _isLeaving;

        public IssueOverTimeNotificationWindow()
        {
            LoadLanguageHelper.TryLoadCurrentLanguage(UserSession.Current.Language, new[] { "LANTAVO.Desktop.Components.Notify" });
            InitializeComponent();
            // The window starts just past the right edge of the work area. Top uses the design
            // Height here, because ActualHeight is only known after rendering.
            this.Left = SystemParameters.WorkArea.Right;
            this.Top = SystemParameters.WorkArea.Bottom - 10 - this.Height;
        }

        /// <summary>
        /// A null list adds nothing. Each call appends rows to the existing ones rather than
        /// replacing them.
        /// </summary>
        public void initData(List<IssueOverTime> issueOverTimeList)
        {
            if (issueOverTimeList == null)
            {
                return;
            }
            foreach (IssueOverTime issueOverTime in issueOverTimeList)
            {
                spIssueList.Children.Add(new IssueOverTimeListItemControl { CrmId = issueOverTime.crmId, OverTime = issueOverTime.overTime });
            }
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            System.Media.SystemSounds.Exclamation.Play();

            var right = SystemParameters.WorkArea.Right;
            // Top is recomputed with the rendered height to keep a 10 px gap above the bottom of
            // the work area.
            this.Top = SystemParameters.WorkArea.Bottom - 10 - this.ActualHeight;

            DoubleAnimation daLeft = new DoubleAnimation();
            daLeft.Duration = new Duration(TimeSpan.FromMilliseconds(500));
            daLeft.From = right;
            // For example, with right = 1920 and ActualWidth = 300, Left slides from 1920 to 1620
            // over 500 ms.
            daLeft.To = right - this.ActualWidth;
            this.BeginAnimation(LeftProperty, daLeft);

            //停留时限到后滑出
            Task.Factory.StartNew(() =>
            {
                // This runs on a pool thread, so the service wait of up to 5 seconds and the sleep
                // don't block the UI. The default of 0.5 minutes is 30 seconds.
                Thread.Sleep(TimeSpan.FromMinutes(this.GetShowLimitTime()));
                this.Dispatcher.Invoke(new Action(SlideOut));
            });
        }

        protected override void OnClosed(EventArgs e)
        {
            // Once the window is closed, the timer's later SlideOut call does nothing.
            _isLeaving = true;
            base.OnClosed(e);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            SlideOut();
        }

        /// <summary>
        /// 滑出后关闭
        /// </summary>
        private void SlideOut()
        {
            // The timer and the close button can both call SlideOut, so only the first call
            // animates.
            if (_isLeaving)
            {
                return;
            }
            _isLeaving = true;

            var right = SystemParameters.WorkArea.Right;
            DoubleAnimation daLeft = new DoubleAnimation();
            daLeft.Duration = new Duration(TimeSpan.FromMilliseconds(500));
            // Close runs only after the slide-out finishes.
            daLeft.Completed += (s, a) => this.Close();
            daLeft.From = right - this.ActualWidth;
            daLeft.To = right;
            this.BeginAnimation(LeftProperty, daLeft);
        }

        /// <summary>
        /// 取得顯示停留時間 (minutes, default 0.5)
        /// </summary>
        public double GetShowLimitTime()
        {
            double limitTime = 0.5;
            try
            {
                var limitTimeTask = new IssueService().GetIssueOverTimeShowLimitTime();
                // A request still running after 5 seconds keeps the default.
                if (limitTimeTask.Wait(5000) && limitTimeTask.Result != null && limitTimeTask.Result.Data != null)
                {
                    if ("0".Equals(limitTimeTask.Result.Data.Code))
                    {
                        limitTime = Convert.ToDouble(("0".Equals(limitTimeTask.Result.Data.Data.ToString()) ? "0.5" : limitTimeTask.Result.Data.Data.ToString()));
                    }
                    else
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get show limit time fail.", limitTimeTask.Result.Data.ErrMsg);
                    }
                }
                else
                {
                    // This branch covers a timeout, a null result and null Data.
                    LogHelper.ExceptionLog(LOG_NAME, "get show limit time fail.", "Error");
                }
            }
            catch (Exception e)
            {
                LogHelper.ExceptionLog(LOG_NAME, "get show limit time error.", e.Message);
            }
            return limitTime;
        }
    }
}
