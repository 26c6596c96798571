/*
 * Shows a small popup at the bottom right of the primary screen that summarizes the signed-in
 * user's issue counts and login announcements, then closes itself after a fixed delay. On load it
 * records the login time and starts two REST requests. Their success and error callbacks both lead
 * into SetIssueCount and AddAnnouncement, which apply the results on the window's dispatcher. The
 * session's region flags decide which count panels appear and how the comment box is styled.
 * Clicks on panels and list items either open a modal announcement window or start a separate
 * issue or announcement executable, with arguments built from the current session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using RestSharp;
using LANTAVO.Desktop.Components.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Services;
using LANTAVO.Desktop.Core.Services.File;
using LANTAVO.Desktop.Core.Services.Process;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Announcement;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.RestfulService.Issue.Model;
using LANTAVO.Desktop.RestfulService.Record;
using LANTAVO.Desktop.WPF.Utility;

namespace LANTAVO.Desktop.Client.AnnTopPush
{
    public partial class TopPushWindow : WindowBase
    {
        /// <summary>
        /// Source name passed to the exception and operation log calls in this class.
        /// </summary>
        private const string LOG_NAME = "TopPushWindow";
        /// <summary>
        /// Executable names are combined with the application base directory by OpenIssueViewCore
        /// and bdViewAll_MouseLeftButtonDown.
        /// </summary>
        private const string ISSUE_VIEW_EXE = "LANTAVO.Desktop.Client.IssueView.exe";
        private const string ANNOUNCEMENT_EXE = "LANTAVO.Desktop.Client.Announcement.exe";
        /// <summary>
        /// Number of seconds the window stays open before the auto-close timer closes it; it
        /// becomes the interval through TimeSpan.FromSeconds.
        /// </summary>
        private const int AUTO_CLOSE_TIME = 20;

        /// <summary>
        /// StartAutoCloseTimer creates this on demand and StopAutoCloseTimer sets it back to null,
        /// so null means no timer is held.
        /// </summary>
        System.Windows.Threading.DispatcherTimer _autoClosedTimer = null;
        /// <summary>
        /// Set in OnClosed so that a timer tick arriving after the window has closed does not call
        /// Close again.
        /// </summary>
        private bool _isClosed = false;

        /// <summary>
        /// Filled from the loginId command-line pair when it is present; stays null otherwise.
        /// </summary>
        private string _loginId = null;

        private EsCloudDateTimeService _esCloudDateTimeSrv;
        private IIssueService _issueSrv;
        private IAnnouncementService _announcementSrv;
        private ILoginAnnService _loginAnnSrv;
        private ISubProcessService _subProcessSrv;
        private UserSession _currentUserSession;

        /// <summary>
        /// Creates the issue service on first access and returns the same instance on every later
        /// access.
        /// </summary>
        private IIssueService IssueSrv
        {
            get
            {
                if (_issueSrv == null)
                {
                    _issueSrv = new IssueService();
                }
                return _issueSrv;
            }
        }

        /// <summary>
        /// Same create-once pattern as IssueSrv, for the announcement service.
        /// </summary>
        private IAnnouncementService AnnouncementSrv
        {
            get
            {
                if (_announcementSrv == null)
                {
                    _announcementSrv = new AnnouncementService();
                }
                return _announcementSrv;
            }

        }

        /// <summary>
        /// The user id is taken from the cached session when the instance is built, so the stored
        /// service keeps that id.
        /// </summary>
        private ILoginAnnService LoginAnnSrv
        {
            get
            {
                if (_loginAnnSrv == null)
                {
                    _loginAnnSrv = new LoginAnnService(CurrentUserSession.UserId);
                }
                return _loginAnnSrv;
            }
        }

        /// <summary>
        /// Hands out the shared SubProcessService.Instance rather than building a new service.
        /// </summary>
        private ISubProcessService SubProcessSrv
        {
            get
            {
                if (_subProcessSrv == null)
                {
                    _subProcessSrv = SubProcessService.Instance;
                }
                return _subProcessSrv;
            }
        }

        /// <summary>
        /// Caches UserSession.Current on first access, so every later read in this window sees that
        /// same session object.
        /// </summary>
        private UserSession CurrentUserSession
        {
            get
            {
                if (_currentUserSession == null)
                {
                    _currentUserSession = UserSession.Current;
                }
                return _currentUserSession;
            }
        }

        /// <summary>
        /// The listed assemblies' language resources are loaded for the session's language before
        /// InitializeComponent, so they are already in place when the XAML elements are created.
        /// </summary>
        public TopPushWindow()
        {
            LoadLanguageHelper.TryLoadCurrentLanguage(CurrentUserSession.Language, "LANTAVO.Desktop.RestfulService", "LANTAVO.Desktop.WPF.Utility", "LANTAVO.Desktop.Core", "LANTAVO.Desktop.Components.Core", "LANTAVO.Desktop.Client.AnnTopPush");

            this.InitializeComponent();

            _esCloudDateTimeSrv = EsCloudDateTimeService.Instence();

            // A null App.My_CommandArg or a null ArgPairs both leave _loginId null.
            var arg = App.My_CommandArg;
            var dicCmdArg = arg == null ? null : arg.ArgPairs;
            if (dicCmdArg != null)
            {
                dicCmdArg.TryGetValue("loginId", out _loginId);
            }

            // Outside the CN area the extra row is 40 high and the leave-message panel shows, and
            // the two update panels show only in the TW area. In the CN area the row shrinks to 0
            // and all three panels collapse.
            if (!CurrentUserSession.IsCNArea)
            {
                this.gridrow.Height = new GridLength(40);

                if (CurrentUserSession.IsTWArea)
                {
                    this.stUpdateSystemFile.Visibility = System.Windows.Visibility.Visible;
                    this.stUpdateAuthFileCount.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    this.stUpdateSystemFile.Visibility = System.Windows.Visibility.Collapsed;
                    this.stUpdateAuthFileCount.Visibility = System.Windows.Visibility.Collapsed;
                }

                this.stUnReadLeaveMessage.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.gridrow.Height = new GridLength(0);

                this.stUnReadLeaveMessage.Visibility = System.Windows.Visibility.Collapsed;
                this.stUpdateSystemFile.Visibility = System.Windows.Visibility.Collapsed;
                this.stUpdateAuthFileCount.Visibility = System.Windows.Visibility.Collapsed;
            }

        }

        /// <summary>
        /// Handles the Loaded event, when layout has run, so the ActualWidth and ActualHeight used
        /// by SetWindowLocation are known.
        /// </summary>
        private void WindowBase_Loaded(object sender, RoutedEventArgs e)
        {
            //登陆了才请求问题数和公告
            var current = CurrentUserSession;
            if (current.IsLogin)
            {
                // The login time is written as local time in year/month/day hour:minute:second
                // text before either request starts.
                LoginAnnSrv.Write(new LoginAnnConfig { LastLoginTime = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") });

                // Both requests are started here. SetIssueCount and AddAnnouncement apply their
                // results later, from the callbacks.
                GetIssueCount(current);
                GetLoginAnnouncement(current);
            }
            else
            {
                // Without a login no request is sent: the counts are set to zero and the
                // announcement list shows its empty panel.
                SetIssueCount(null);
                AddAnnouncement(null);
            }

            // Positioning and the timer start right away and do not wait for the requests to
            // answer.
            SetWindowLocation();

            StartAutoCloseTimer();
        }

        /// <summary>
        /// Places the window at the bottom right of the primary screen's working area. WorkingArea
        /// is in device pixels, while Left and Top are in device-independent units, so each edge is
        /// divided by the DPI scale, with a non-positive scale treated as 1. Example: Right 1920 at
        /// scale 1.25 gives 1536, and with ActualWidth 320 Left becomes 1216.
        /// </summary>
        private void SetWindowLocation()
        {
            var mw = System.Windows.Application.Current.MainWindow;
            // M11 and M22 of the main window's device transform are its horizontal and vertical
            // scale factors.
            Matrix m = System.Windows.PresentationSource.FromVisual(mw).CompositionTarget.TransformToDevice;
            double dpiX = m.M11 <= 0 ? 1 : m.M11;
            double dpiY = m.M22 <= 0 ? 1 : m.M22;


            System.Drawing.Rectangle rect = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;

            this.Left = (rect.Right / dpiX) - this.ActualWidth;

            // Top is worked out the same way from the bottom edge. The Topmost toggle that follows
            // raises the window above others once without leaving it pinned on top.
            this.Top = (rect.Bottom) / dpiY - this.ActualHeight;
            //窗口置顶
            this.Topmost = true;
            //取消置顶
            this.Topmost = false;
        }

        /// <summary>
        /// Marks the window closed before the base handler runs, then stops and detaches the
        /// auto-close timer.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            _isClosed = true;
            base.OnClosed(e);

            StopAutoCloseTimer();
        }

        /// <summary>
        /// A null response is only logged and leaves the shown counts as they are. A non-zero Code
        /// is logged, but its IssueCount is still applied. A transport error logs the exception and
        /// response body and resets all counts to zero.
        /// </summary>
        private void GetIssueCount(UserSession current)
        {
            var getIssueCount = new AsyncRequestExecuter<IssueCountGetResponse>();
            getIssueCount.ConfigureRequest(this.IssueSrv.GetIssueCount(current.UserId, current.AccessToken, string.Empty, "P", string.Empty, current.ServiceCode, "", false))
                .UseResponseHander((IssueCountGetResponse res) =>
                {
                    if (res == null)
                    {
                        LANTAVO.Common.LogHelper.ExceptionLog(LOG_NAME, "get login issue count fail!", "response is empty.");
                        return;
                    }
                    if (res.Code != "0")
                    {
                        LANTAVO.Common.LogHelper.ExceptionLog(LOG_NAME, "get login issue count fail!", res.ErrMsg);
                    }
                    this.SetIssueCount(res.IssueCount);
                })
               //增加error代理
               .Error((IRestResponse<IssueCountGetResponse> response) =>
               {
                   
                   StringBuilder errorBuilder = new StringBuilder();
                   if (response.ErrorException != null)
                   {
                       errorBuilder.Append(response.ErrorException);
                   }
                   errorBuilder.Append(response.Content);
                   LANTAVO.Common.LogHelper.ExceptionLog(LOG_NAME, "get login issue count fail error", errorBuilder.ToString());
                   SetIssueCount(null);
               })
                .Execute();
        }

        /// <summary>
        /// Runs on the window's dispatcher so the request callbacks can call it. A null argument
        /// writes 0 to all six counters and leaves colors alone. Otherwise any value above 999 is
        /// shown as 999+ and the tooltip keeps the exact figure: 1234 displays 999+ with tooltip
        /// 1234.
        /// </summary>
        private void SetIssueCount(IssueCount issueCount)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (issueCount == null)
                {
                    this.txbCommentIssue.ToolTip = this.txbCommentIssue.Text = "0";
                    this.txbProcessingIssue.ToolTip = this.txbProcessingIssue.Text = "0";
                    this.txbSolvedIssue.ToolTip = this.txbSolvedIssue.Text = "0";
                    txbUnReadLeaveMessageCount.ToolTip = txbUnReadLeaveMessageCount.Text = "0";
                    this.txbUpdateSystemFileCount.ToolTip = this.txbUpdateSystemFileCount.Text = "0";
                    this.txbUpdateAuthFileCount.ToolTip = this.txbUpdateAuthFileCount.Text = "0";
                }
                else
                {
                    // In the CN area the comment box shows ClosedIssuesCount in white. Elsewhere
                    // it shows WaitingEvaluatedIssuesCount with a tinted background, hover
                    // handlers and the second comment box made visible.
                    if (CurrentUserSession.IsCNArea)//大陆 原来的逻辑不变
                    {
                        int count = issueCount.ClosedIssuesCount;
                        this.txbCommentIssue.Text = count > 999 ? "999+" : count.ToString();
                        this.txbCommentIssue.ToolTip = count;

                        this.txbCommentIssue.Foreground = Brushes.White;
                        this.txbCommentIssueTitle.Foreground = Brushes.White;
                    }
                    else//流程只显示评论
                    {
                        int count = issueCount.WaitingEvaluatedIssuesCount;
                        this.txbCommentIssue.Text = count > 999 ? "999+" : count.ToString();
                        this.txbCommentIssue.ToolTip = count;

                        this.bdComment.Background = (SolidColorBrush)new BrushConverter().ConvertFromString("#FFFFF5B3");
                        // The hover handlers switch the background between a hover color and the
                        // resting color set on the line above.
                        this.bdComment.MouseMove += BdComment_MouseMove;
                        this.bdComment.MouseLeave += BdComment_MouseLeave;

                        this.txbCommentIssue.Foreground = (SolidColorBrush)new BrushConverter().ConvertFromString("#FFDF8E1A");
                        this.txbCommentIssueTitle.Foreground = (SolidColorBrush)new BrushConverter().ConvertFromString("#FFDF8E1A");

                        this.bdComment2.Visibility = System.Windows.Visibility.Visible;
                    }

                    // The processing count adds three states together, so 2 approving, 3
                    // processing and 5 waiting display as 10.
                    int countProcess = issueCount.ApprovingIssuesCount + issueCount.ProcessingIssuesCount + issueCount.WaitingIssuesCount;

                    this.txbProcessingIssue.Text = countProcess > 999 ? "999+" : countProcess.ToString();
                    this.txbProcessingIssue.ToolTip = countProcess;

                    // Solved adds closed and evaluated issues, so in the CN area closed issues
                    // count both here and in the comment box.
                    int countSolved = issueCount.ClosedIssuesCount + issueCount.EvaluatedIssuesCount;
                    this.txbSolvedIssue.Text = countSolved > 999 ? "999+" : countSolved.ToString();
                    this.txbSolvedIssue.ToolTip = countSolved;

                    // These three counters are filled even when the region keeps their panels
                    // collapsed.
                    this.txbUnReadLeaveMessageCount.ToolTip = issueCount.ServicecontactCount.ToString();
                    this.txbUnReadLeaveMessageCount.Text = issueCount.ServicecontactCount > 999 ? "999+" : issueCount.ServicecontactCount.ToString();

                    this.txbUpdateSystemFileCount.ToolTip = issueCount.ProjectupdateCount.ToString();
                    this.txbUpdateSystemFileCount.Text = issueCount.ProjectupdateCount > 999 ? "999+" : issueCount.ProjectupdateCount.ToString();

                    this.txbUpdateAuthFileCount.ToolTip = issueCount.SerialnumberupdateCount.ToString();
                    this.txbUpdateAuthFileCount.Text = issueCount.SerialnumberupdateCount > 999 ? "999+" : issueCount.SerialnumberupdateCount.ToString();

                }
             
            }));
        }

        /// <summary>
        /// Restores the resting background when the pointer leaves, the same value SetIssueCount
        /// sets.
        /// </summary>
        private void BdComment_MouseLeave(object sender, MouseEventArgs e)
        {
            this.bdComment.Background = (SolidColorBrush)new BrushConverter().ConvertFromString("#FFFFF5B3");
        }

        /// <summary>
        /// MouseMove sets the hover background on every move over the box, not only on entry.
        /// </summary>
        private void BdComment_MouseMove(object sender, MouseEventArgs e)
        {
            this.bdComment.Background = (SolidColorBrush)new BrushConverter().ConvertFromString("#FF0090f3");
        }

        //读取登录用户的公告信息
        private void GetLoginAnnouncement(UserSession current)
        {
            // Follows the same callback rules as GetIssueCount: a null response is only logged, a
            // non-zero Code is logged but AnnInfo is still applied, and an error shows the empty
            // list. The request reads CustomerBasicInfo.ProductInfo.ProductCode, so that chain has
            // to be populated for a logged-in session.
            var getLoginAnnouncement = new AsyncRequestExecuter<AnnListResponse>();
            getLoginAnnouncement.ConfigureRequest(
                this.AnnouncementSrv.GetLoginAnnList(current.AccessToken,
                                                        current.UserId,
                                                        current.DeviceId,
                                                        current.CustomerBasicInfo.ProductInfo.ProductCode,
                                                        current.ServiceRegion,
                                                        current.ServiceCode
                                                        )
                                                    )
                .UseResponseHander((AnnListResponse res) =>
                {
                    if (res == null)
                    {
                        LANTAVO.Common.LogHelper.ExceptionLog(LOG_NAME, "get login announcement fail!", "response is empty.");
                        return;
                    }
                    if (res.Code != "0")
                    {
                        LANTAVO.Common.LogHelper.ExceptionLog(LOG_NAME, "get login announcement fail!", res.ErrMsg);
                    }
                    this.AddAnnouncement(res.AnnInfo);
                })
                //增加error代理
                .Error((IRestResponse<AnnListResponse> response) =>
                 {

                     StringBuilder errorBuilder = new StringBuilder();
                     if (response.ErrorException != null)
                     {
                         errorBuilder.Append(response.ErrorException);
                     }
                     errorBuilder.Append(response.Content);
                     LANTAVO.Common.LogHelper.ExceptionLog(LOG_NAME, "get login announcement fail error", errorBuilder.ToString());
                     AddAnnouncement(null);
                 })
                .Execute();
        }

        /// <summary>
        /// Rebuilds the announcement list on the dispatcher between BeginInit and EndInit. A null
        /// or empty input shows the empty panel at once. Only ProdInfo and Ann entries become
        /// items, and all other types are skipped.
        /// </summary>
        private void AddAnnouncement(List<AnnouncementInfo> annInfos)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.listAnn.BeginInit();
                var items = this.listAnn.Items;
                items.Clear();
                if (annInfos == null || annInfos.Count == 0)
                {
                    this.SetEmptyAnnouncemntList();
                    return;
                }

                try
                {
                    foreach (var ann in annInfos)
                    {
                        var annType = ann.AnnMessageType;
                        if (annType == AnnMessageType.ProdInfo || annType == AnnMessageType.Ann)
                        {
                            var coverUrl = ann.CoverUrl;
                            // A blank cover URL falls back to the default cover image packed into
                            // this assembly.
                            if (string.IsNullOrWhiteSpace(coverUrl))
                            {
                                coverUrl = "pack://application:,,,/LANTAVO.Desktop.Client.AnnTopPush;component/Resources/coverdefault.png";
                            }
                            var control = new NotificationListItemControl
                            {
                                Height = 78,
                                Width = 300,
                                Title = ann.Title,
                                Theme = ann.Theme,
                                CoverUrl = coverUrl,
                                FocusVisualStyle = null,
                                Tag = ann,
                                CoverImgHight = 70,
                                CoverImgWidth = 70,
                                ContentHeight = 40
                            };

                            // Each item keeps its AnnouncementInfo in Tag, so the click handler
                            // can read the id from it.
                            control.MouseLeftButtonDown += this.Control_MouseLeftButtonDown;

                            items.Add(control);
                        }
                    }
                }
                finally
                {
                    // Runs even if building an item throws. When every entry was filtered out, the
                    // empty panel shows, so a list holding only other types looks the same as no
                    // announcements.
                    if (items.Count == 0)
                    {
                        this.SetEmptyAnnouncemntList();
                    }
                    else
                    {
                        listAnn.Visibility = System.Windows.Visibility.Visible;
                        spNotAnnouncementCount.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    this.listAnn.EndInit();
                }
            }));
        }

        //个人公告
        private void Control_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Ignores the click if the sender is not a list item or its Tag holds no announcement.
            var control = sender as NotificationListItemControl;
            if (control == null)
            {
                return;
            }
            var ann = control.Tag as AnnouncementInfo;
            if (ann == null)
            {
                return;
            }
            this.OpenCurrentAnnouncement(ann.Id);
        }

        /// <summary>
        /// Hides the list and shows the no-announcement panel; the else branch in AddAnnouncement
        /// does the reverse.
        /// </summary>
        private void SetEmptyAnnouncemntList()
        {
            this.listAnn.Visibility = System.Windows.Visibility.Collapsed;
            spNotAnnouncementCount.Visibility = System.Windows.Visibility.Visible;
        }

        //定时关闭顶推窗口
        private void StartAutoCloseTimer()
        {
            // Reuses an existing timer by resetting its interval. Otherwise it creates one on this
            // window's dispatcher at Background priority, disabled until Start runs.
            var tmr = this._autoClosedTimer;
            if (tmr == null)
            {
                tmr = new System.Windows.Threading.DispatcherTimer(TimeSpan.FromSeconds(AUTO_CLOSE_TIME), System.Windows.Threading.DispatcherPriority.Background, this.Timer_Elapsed, this.Dispatcher)
                {
                    IsEnabled = false
                };
                this._autoClosedTimer = tmr;
            }
            else
            {
                tmr.Interval = TimeSpan.FromSeconds(AUTO_CLOSE_TIME);
            }
            tmr.Start();
        }

        /// <summary>
        /// Tick handler that closes the window once the interval has passed, unless OnClosed has
        /// already run.
        /// </summary>
        private void Timer_Elapsed(object sender, EventArgs e)
        {
            if (this._isClosed)
            {
                return;
            }
            this.Close();
        }

        /// <summary>
        /// Clears the field first, so a later StartAutoCloseTimer builds a new timer, then unhooks
        /// Tick and stops it. A null field means there is nothing to stop.
        /// </summary>
        private void StopAutoCloseTimer()
        {
            var tmr = this._autoClosedTimer;
            if (tmr == null)
            {
                return;
            }
            this._autoClosedTimer = null;
            tmr.Tick -= this.Timer_Elapsed;
            tmr.Stop();
        }

        //公告 
        private void bdViewAll_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Needs a login; otherwise it shows the NotLoginFail resource string and launches
            // nothing.
            var current = CurrentUserSession;
            if (!current.IsLogin)
            {
                ScpMessageBox.Show(this.TryFindResource("NotLoginFail") as string, MessageBoxImage.Error);
                return;
            }

            // Records the click in the operation log before the launch is tried.
            RecordLogWriteHelper.AddOperationLog("Announcement", OperateType.Click.ToString(), LOG_NAME);

            var baseDir = System.AppDomain.CurrentDomain.BaseDirectory;
            var exePath = System.IO.Path.Combine(baseDir, ANNOUNCEMENT_EXE);

            var product = current.CustomerBasicInfo.ProductInfo;
            // For user 42 with token abc, the argument string reads -u 42 -at abc -et A -ct Ann.
            var sbArg = new StringBuilder("-u ");
            sbArg.Append(current.UserId);
            sbArg.Append(" -at ");
            sbArg.Append(current.AccessToken);
            sbArg.Append(" -et A -ct ");
            sbArg.Append(AnnMessageType.Ann.ToString());

            string msg;
            // The executable starts with the base directory as its working folder. Failure comes
            // back through the return value, and msg is shown to the user.
            var isSucceed = this.SubProcessSrv.OpenWithParams(exePath, sbArg.ToString(), baseDir, out msg);
            if (!isSucceed)
            {
                ScpMessageBox.Show(msg, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Opens the viewer modally, so this call returns only after that window closes. Its
        /// success event is hooked to an empty handler.
        /// </summary>
        private void OpenCurrentAnnouncement(long id)
        {
            var win = new AnnouncementViewWindow
            {
                AnnId = id
            };
            win.AnnouncementViewSuccessEvent += this.Win_AnnouncementViewSuccessEvent;
            win.ShowDialog();
        }

        private void Win_AnnouncementViewSuccessEvent(object sender, EventArgs e)
        {
        }

        //个人问题（全部）
        private void btnIssueViewer_Click(object sender, RoutedEventArgs e)
        {
            // Each panel handler below passes its own switch string to OpenIssueViewCore and
            // differs only in that string.
            this.OpenIssueViewCore(" -st ");
        }

        //已回复
        private void bdComment_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Outside the CN area the click also adds an evaluation operation log for the current
            // user, after the launch.
            if (CurrentUserSession.IsCNArea)
                this.OpenIssueViewCore(" -st Y ");
            else
            {
                OpenIssueViewCore(" -st Y  -we Y ");

                LANTAVO.Desktop.RestfulService.Record.RecordLogWriteHelper.AddIssueEvaluationOperationLog(null, "LANTAVO_NewInfo", CurrentUserSession.UserId, true);
            }
        }
        //处理中
        private void bdProcessing_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.OpenIssueViewCore(" -st N ");
        }
        //已关闭
        private void bdSolved_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.OpenIssueViewCore(" -st Y ");
        }

        /// <summary>
        /// Shared issue-viewer launcher: it checks the login, logs the click, then starts the
        /// executable with user, token and type P followed by the caller's switches. otherParameter
        /// is appended as is, so callers pad it with spaces; " -st N " yields "... -ty P  -st N ".
        /// </summary>
        private void OpenIssueViewCore(string otherParameter)
        {
            var current = CurrentUserSession;
            if (!current.IsLogin)
            {
                ScpMessageBox.Show(this.TryFindResource("NotLoginFail") as string, MessageBoxImage.Error);
                return;
            }

            RecordLogWriteHelper.AddOperationLog("IssueView", OperateType.Click.ToString(), LOG_NAME);

            var baseDir = System.AppDomain.CurrentDomain.BaseDirectory;
            var exePath = System.IO.Path.Combine(baseDir, ISSUE_VIEW_EXE);

            var product = current.CustomerBasicInfo.ProductInfo;
            var sbArg = new StringBuilder("-u ");
            sbArg.Append(current.UserId);
            sbArg.Append(" -at ");
            sbArg.Append(current.AccessToken);
            sbArg.Append(" -ty P ");
            // The -ProductCategory pair is added only when the product's ProductCode is not blank.
            if (!string.IsNullOrWhiteSpace(product.ProductCode))
            {
                sbArg.Append(" -ProductCategory ");
                sbArg.Append(product.ProductCategory);
            }
            sbArg.Append(otherParameter);

            string msg;
            var isSucceed = this.SubProcessSrv.OpenWithParams(exePath, sbArg.ToString(), baseDir, out msg);
            if (!isSucceed)
            {
                ScpMessageBox.Show(msg, MessageBoxImage.Error);
            }
        }

        private void listAnn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Finds the clicked item through the DataContext of the element where the click
            // started. Any missing link in that chain ends the handler without action.
            var oriSender = e.OriginalSource as FrameworkElement;
            if (oriSender == null)
            {
                return;
            }

            var control = oriSender.DataContext as NotificationListItemControl;
            if (control == null)
            {
                return;
            }
            var ann = control.Tag as AnnouncementInfo;
            if (ann == null)
            {
                return;
            }
            this.OpenCurrentAnnouncement(ann.Id);
        }

        /// <summary>
        /// Opens the issue viewer with the leave-message switch; the doubled leading space is
        /// harmless in a space-separated argument string.
        /// </summary>
        private void stUnReadLeaveMessage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OpenIssueViewCore("  -lm Y ");
        }

        private void stUpdateSystemFile_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.OpenIssueViewCore(" -usf Y ");
        }

        private void stUpdateAuthFileCount_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The auth-file panel combines two switches in one string, each padded with spaces.
            this.OpenIssueViewCore(" -st N " + " -uaf Y ");
        }
    }
}
