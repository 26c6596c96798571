/*
 * Fetches today's per-product service target counts for the current user and region from the issue
 * service. Each product becomes three localized lines (telephone, text service, unprocessed
 * issues), shown one at a time in a label that a storyboard slides into view. Each time the
 * storyboard completes, or the pointer leaves the area, the display moves to the next line. A
 * two-minute DispatcherTimer repeats the fetch, and it is switched off once request errors pass
 * three. The window is also brought forward on click, and a warranty-expiry notice is filled in
 * for CN-area users.
 */
namespace LANTAVO.Desktop.Client.IM {
    using LANTAVO.Common;
    using LANTAVO.Desktop.Components.Core;
    using LANTAVO.Desktop.Components.IM;
    using LANTAVO.Desktop.Core;
    using LANTAVO.Desktop.RestfulService;
    using LANTAVO.Desktop.RestfulService.Issue;
    using LANTAVO.Desktop.RestfulService.Issue.Model;
    using LANTAVO.Desktop.WPF.Utility;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Text;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;

    /// <summary>
    /// ChatMainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ChatMainWindow : WindowBase
    {
        #region 企业监控信息集合
        #region 获取企业监控信息集合
        /// <summary>
        ///  获取企业监控信息
        /// </summary>
        private void InitCaseTarget()
        {
            var users = ApplicationContext.Current;
            var srv = IssueSrv;
            // The request day comes from _esCloudDateTimeSrv, not the local clock, formatted as
            // eight digits (year, month, day).
            string day = _esCloudDateTimeSrv.Today.ToString("yyyyMMdd");
            var list = new List<ServiceProductCount>();
            ++getTargetCount;
            new AsyncRequestExecuter<ServiceProductCountGetResponse>()
                .ConfigureRequest(
                srv.GetServiceProductTarget(users.ServiceRegion, users.UserId, day, ApplicationContext.Current.AccessToken)
                ).UseResponseHander(res =>
               {
                   // A null response is logged with the current stack trace, and the displayed
                   // lines are left unchanged.
                   if (res == null)
                   {
                       LogHelper.ExceptionLog(LOG_NAME, "get service product count fail, response is empty", new StackTrace().ToString());
                       return;
                   }

                   var code = res.Code;
                   // Only the code "0" counts as success; any other code is logged together with
                   // ErrMsg.
                   if (code != "0")
                   {
                       LogHelper.ExceptionLog(LOG_NAME, "get service product count fail, code is " + code, res.ErrMsg);
                       return;
                   }
                   list = res.ServiceProductCount;
                   // count is used as a countdown through the loop, so the last product's issue
                   // line is appended to the tooltip without a trailing newline.
                   int count = list.Count;
                   if (count == 0)
                   {
                       LogHelper.OperationLog(LOG_NAME, "get service product count empty");
                       return;
                   }
                   // The list is cleared only after a successful, non-empty response, so a failed
                   // refresh keeps the previous lines on screen.
                   _caseTargetList.Clear();
                   StringBuilder sbAllToolTip = new StringBuilder();
                   foreach (var item in list)
                   {
                       count--;
                       string tel = string.Empty;
                       string topic = string.Empty;
                       string issue = string.Empty;
                       string telToolTip = "0";
                       string topicToolTip = "0";
                       // Rates are scaled to percent: 0.8567 becomes "85.67" and 0.5 becomes "50".
                       // A rate of zero or below is shown as "0".
                       telToolTip = item.TbAnswerRate > 0 ? (item.TbAnswerRate * 100).ToString("#.##") : "0";
                       topicToolTip = item.TxAnswerRate > 0 ? (item.TxAnswerRate * 100).ToString("#.##") : "0";

                       // Each resource string is a format string whose placeholders take, in
                       // order: category, call count, maximum wait minutes and rate. The issue
                       // string takes category and unprocessed count.
                       tel = string.Format(this.TryFindResource("TelphoneTargetShow") as String, item.ProductCategory, item.TbCallCount, item.TbMaxWaitMinute, telToolTip);
                       topic = string.Format(this.TryFindResource("TextServiceTargetShow") as String, item.ProductCategory, item.TxCallCount, item.TxMaxWaitMinute, topicToolTip);
                       issue = string.Format(this.TryFindResource("IssueTargetShow") as String, item.ProductCategory, item.IssueNoProcess);
                       // Three entries are added per product in a fixed order, so the list length
                       // is three times the product count.
                       _caseTargetList.Add(tel);
                       _caseTargetList.Add(topic);
                       _caseTargetList.Add(issue);
                       sbAllToolTip.AppendLine(tel);
                       sbAllToolTip.AppendLine(topic);
                       if (count == 0)
                       {
                           sbAllToolTip.Append(issue);
                       }
                       else
                       {
                           sbAllToolTip.AppendLine(issue);
                       }
                   }
                   if (_caseTargetList.Count == 0)
                   {
                       return;
                   }
                   // Control updates go through Dispatcher.Invoke so they run on the window's UI
                   // thread.
                   this.Dispatcher.Invoke(new Action(() =>
                   {
                       // Display restarts at the first line, while the tooltip shows every line at
                       // once.
                       n_index = 0;
                       labcanva1.Text = _caseTargetList[n_index];
                       canva1.ToolTip = sbAllToolTip.ToString();
                       labcanva1.Tag = _caseTargetList[n_index];
                       // Must run before Begin, because it adds the key frames and Completed
                       // handler that Begin plays.
                       InitScrollingTextControl();
                       _storyboard_imgs.Begin();
                       spCaseTarget.Visibility = System.Windows.Visibility.Visible;
                   }));
               })
                .Error(response =>
                {
                    var sb = new StringBuilder();
                    if (response.ErrorException != null)
                    {
                        sb.AppendLine(response.ErrorException.ToString());
                    }
                    sb.Append(response.Content);
                    LogHelper.ExceptionLog(LOG_NAME, "get service product count error.", sb.ToString());
                    getTargetErrorCount++;
                    // From the fourth failure on, the periodic refresh timer is stopped.
                    if (getTargetErrorCount > 3)
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            TimerSwitch(false);
                        }));
                    }
                })
                .Execute();
        }
        #endregion

        #region 初始化轮播信息滚动控件
        /// <summary>
        /// 初始化轮带动信息滚动控件
        /// </summary>
        private void InitScrollingTextControl()
        {
            // The flag makes sure key frames and the Completed handler are added only once.
            // Without it, every refresh would append duplicate frames to the same animation.
            if (this._initializedScrollingTextControl == true)
            {
                return;
            }
            // Height is captured once. The text starts at Canvas.Top equal to the height and
            // slides to 0 over 2 seconds. With a 10-second storyboard it then rests for 8 seconds
            // before Completed fires.
            n_height = canva1.Height;
            //动画控件
            //动画控件滚动距离
            //Top 设置为 height  结束时为 0
            Storyboard.SetTarget(_horseRaceLampAnimation, spcanva1);
            Storyboard.SetTargetProperty(_horseRaceLampAnimation, new PropertyPath("(Canvas.Top)"));
            //初始 lenth
            LinearDoubleKeyFrame keyFrame0 = new LinearDoubleKeyFrame(n_height, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(00)));
            //滚动到 0
            LinearDoubleKeyFrame keyFrame1 = new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(2)));

            _horseRaceLampAnimation.KeyFrames.Add(keyFrame0);
            _horseRaceLampAnimation.KeyFrames.Add(keyFrame1);
            _storyboard_imgs.Children.Add(_horseRaceLampAnimation);
            // HoldEnd keeps Canvas.Top at 0 after the slide until the next Begin.
            _storyboard_imgs.FillBehavior = FillBehavior.HoldEnd;
            //改变 滚动时间
            _storyboard_imgs.Duration = new TimeSpan(00, 00, 10);
            // 委托
            _storyboard_imgs.Completed -= new EventHandler(Storyboard_imgs_Completed);
            _storyboard_imgs.Completed += new EventHandler(Storyboard_imgs_Completed);

            canva1.Cursor = bdHorseRaceLamp.Cursor = Cursors.Arrow;
            _initializedScrollingTextControl = true;
        }
        
        /// <summary>
        /// 播放完毕时 绑定事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Storyboard_imgs_Completed(object sender, EventArgs e)
        {
            //编号从0开始
            if (_caseTargetList == null || _caseTargetList.Count == 0)
            {
                n_index = 0;
                return;
            }
            // Wraps after the last line. With 6 lines, index 5 goes to 0 and index 2 goes to 3.
            if (n_index == _caseTargetList.Count - 1)
            {
                n_index = 0;
            }
            else
            {
                n_index = (n_index + 1) % _caseTargetList.Count;
            }
            labcanva1.Text = _caseTargetList[n_index];
            labcanva1.Tag = _caseTargetList[n_index];
            //重新播放
            _storyboard_imgs.Begin();
        }
        #endregion

        #region 监控区域鼠标事件
        /// <summary>
        /// 监控区域鼠标MouseMove
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void canva1_MouseMove(object sender, MouseEventArgs e)
        {
            // Hovering highlights the line and stops the storyboard, so Completed no longer
            // advances the text.
            labcanva1.Foreground = new BrushConverter().ConvertFromString("#1574D6") as Brush;
            labcanva1.TextDecorations = TextDecorations.Underline;
            _storyboard_imgs.Stop();
        }

        /// <summary>
        /// 监控区域鼠标mouseLeave
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void canva1_MouseLeave(object sender, MouseEventArgs e)
        {
            labcanva1.Foreground = new BrushConverter().ConvertFromString("#6c7efb") as Brush;
            labcanva1.TextDecorations = null;
            if (_caseTargetList.Count == 0)
            {
                return;
            }
            // Leaving the area advances one line and restarts the slide. The work is queued back
            // onto the UI thread with BeginInvoke.
            Task.Factory.StartNew(() =>
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    n_index = n_index == _caseTargetList.Count - 1 ? 0 : n_index + 1;
                    // This second check resets the index if a refresh has shortened the list below
                    // the current index.
                    n_index = n_index >= _caseTargetList.Count ? 0 : n_index;
                    labcanva1.Text = _caseTargetList[n_index];
                    labcanva1.Tag = _caseTargetList[n_index];
                    _storyboard_imgs.Begin();
                }));
            });
        }
        #endregion

        #region 计时器
        private void TimerSwitch(bool run)
        {
            // Any existing timer is detached and stopped first, so repeated calls never leave two
            // timers running. Calling with false only stops the timer.
            var timer = _updateTimer;
            if (timer != null)
            {
                _updateTimer = null;
                timer.Tick -= this.UpdateTimer_Tick;
                timer.Stop();
            }
            if (!run) { return; }
            // A fresh timer refreshes the targets every two minutes.
            timer = new DispatcherTimer { Interval = TimeSpan.FromMinutes(2) };
            timer.Tick += this.UpdateTimer_Tick;
            _updateTimer = timer;
            timer.Start();
        }

        private void UpdateTimer_Tick(object sender, EventArgs e)
        {
            // The refresh is skipped while the pointer is over the window, so text stopped by
            // hovering isn't replaced underneath it.
            if (this.IsMouseOver) { return; }
            this.InitCaseTarget();
        }
        #endregion
        #endregion

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Setting Topmost true and then false brings the window to the front without leaving
            // it pinned above other windows.
            Topmost = true;
            Topmost = false;
            base.OnPreviewMouseLeftButtonDown(e);
        }

        /// <summary>
        /// 填充：过保信息
        /// </summary>
        private void OutOfDateInfo()
        {
            // Only CN-area users can see the notice; everyone else has it collapsed.
            if (ChatConst.CurrentUser.IsCNArea)
            {
                // ExprityDate is parsed from its string form. TimeSpan.Days truncates, so 30.9
                // days remaining gives 30 and shows the notice. An already-passed date gives a
                // negative value and also shows it.
                DateTime ExDate = Convert.ToDateTime(ApplicationContext.Current.CustomerBasicInfo.ExprityDate);
                DateTime now = _esCloudDateTimeSrv.Now;
                if ((ExDate - now).Days <= 30)
                {
                    // The salesperson name is trimmed and wrapped in parentheses when present, and
                    // omitted otherwise.
                    string str = string.IsNullOrWhiteSpace(ApplicationContext.Current.CustomerBasicInfo.Sale) ? "" : "(" + ApplicationContext.Current.CustomerBasicInfo.Sale.Trim() + ")";
                    // The message is built from three resource strings around the expiry date,
                    // formatted as yyyy-MM-dd.
                    labOutOfDate.Text = TryFindResource("OutOfDateSoon2") as String + ExDate.ToString("yyyy-MM-dd") + TryFindResource("OutOfDateSoon3") + str + TryFindResource("OutOfDateSoon4");
                    spOutOfDate.Visibility = Visibility.Visible;
                }
                else
                {
                    spOutOfDate.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                spOutOfDate.Visibility = Visibility.Collapsed;
            }
        }
    }
}
