/*
 * Sets up the chat window's list controls and decides which menus and tabs each user sees, based
 * on whether the user is staff and whether the user is in the CN area. Each list control is
 * created on first request and cached in a field, and its event handlers are attached only at that
 * moment. Incoming plan and announcement messages go through ordered filters before a manager
 * displays them. Two one-shot 30-minute timers re-arm themselves after each run. The hotkey
 * screenshot goes to whichever list control belongs to the current tab, and unread web-service
 * messages make the web tab flash.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.IM;
using LANTAVO.Desktop.Components.Notify;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.Domain.Model;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Announcement;
using LANTAVO.Desktop.RestfulService.Issue.Model;
using LANTAVO.Desktop.WPF.Utility;

namespace LANTAVO.Desktop.Client.IM
{
    using RestSharp;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class ChatMainWindow : WindowBase
    {
        #region 产品切换

        /// <summary>
        /// Prepares the window for a plan-driven session. It resets the shared ChatConst service
        /// flags, opens the text chat tab, and, unless the caller is a contact client, opens a
        /// waiting-apply chat with a placeholder receiver whose id is "noRobot".
        /// </summary>
        private void DmpPlan_InitLoaded(ParamsContext context, IMessageCenterService messageCenterService = null)
        {
            if (messageCenterService == null)
                messageCenterService = this.MessageCenterService;

            // These ChatConst members are static shared state, so this reset clears any robot or
            // turn-to-service settings left from an earlier session. It leaves text service as the
            // only enabled service.
            ChatConst.HasRobot = false;
            ChatConst.IsRobotWhitelist = false;
            ChatConst.isChatFileRobot = false;
            ChatConst.isIndepthAiRobot = false;
            ChatConst.isNewRobotService = false;
            ChatConst.turnChatServiceCount = -1;
            ChatConst.turnChatServiceKeyWords = null;
            ChatConst.IsShowRobot = false;
            ChatConst.HasOwnerService = false;
            ChatConst.HasTextService = true;

            var userSession = UserSession.GetCurrent(SessionKey);
            textChatBor.Visibility = Visibility.Visible;
            _currentSelectTab = textChatBor;
            textChatBor.Margin = new Thickness(0, 30, 0, 0);
            // isStaff is not passed, so event handlers are wired here only for CN-area users. If
            // the control already exists, the cached instance is returned unchanged.
            var textServiceListControl = GetTextServiceListControl(messageCenterService, this);
            ChangeCurrentControl(textServiceListControl);
            SelectPage(textChatBor, null);
            // Example: if the lookup finds category "Cloud", the name is "Cloud " followed by the
            // resource text. If no product matches, the category is empty and only the resource
            // text remains.
            var nnUser = new UserInfo { UserId = "noRobot", Name = this.GetProductCategory(context.DmpPlanProductCode.ToString()) + TryFindResource("ZentelixService") };
            var record = new TextChatRecord(userSession.UserId, nnUser.UserId, true)
            {
                ChatStatus = TextServiceStatus.WaitApply,
                ReceiverInfo = nnUser,
                ServiceRegion = userSession.ServiceRegion,
                MachineRegion = userSession.MachineRegion,
                ImSource = context.ImSource,
                DmpPlanProductCode = context.DmpPlanProductCode.ToString(),
                DmpPlanId = context.DmpPlanId
            };

            // The record is still built for contact clients but is never handed to the control.
            if (!context.IsContactClient)
            {
                textServiceListControl.CreateChatRecord(record, true);
            }
        }

        /// <summary>
        /// Looks up the display category for a product code across all product infos. The result
        /// carries a trailing space so it can be prefixed to other text.
        /// </summary>
        private string GetProductCategory(string prodictCode)
        {
            string productCategory = "";
            var service = new CustomerProductService();
            // productCategory is read after ExecuteSynch returns. The category therefore appears
            // only if the response handler has already run by then; otherwise the empty string is
            // returned.
            new AsyncRequestExecuter<List<ProductInfo>>().ConfigureRequest(service.GetAllProductInfos())
                .UseResponseHander((res) =>
                {
                    if (res == null)
                    {
                        return;
                    }

                    // Find returns the first product whose code equals the given code exactly,
                    // case included.
                    var productInfo = res.Find(o => o.ProductCode == prodictCode.ToString());
                    if (productInfo != null)
                    {
                        productCategory = productInfo.ProductCategory + " ";
                    }

                })
                .Error((response) => { }).ExecuteSynch(true);

            return productCategory;
        }

        private void AllProductInfosGetRequestErrorHandler(IRestResponse<List<ProductInfo>> response)
        {
            LoggerUtils.ExceptionLog("Shell", "获取用户产品列表信息失败", response.ErrorException);
        }

        /// <summary>
        /// Hands the first waiting take-over entry of the notify window to the text service
        /// control, then removes that entry from _waitTakeOverList. It then refreshes the notify
        /// window from the remaining list and either brings it forward or closes and clears it. Any
        /// exception is logged, including one from an empty waiting list or a sender of another
        /// type.
        /// </summary>
        private void TeamChatTextNotifyWin_TakeOverClicked(object sender, EventArgs e)
        {
            try
            {
                TeamChatNotifyInfo takeOverInfo = (sender as TeamChatTextNotifyWindow).waitTakeOverList[0];
                _textServiceListControl.waitingTakeOver(takeOverInfo.ApplyId, takeOverInfo.userId, takeOverInfo);
                _waitTakeOverList.Remove(takeOverInfo);
                _teamChatTextNotifyWin.ShowTeamChatTextNotifyWindow(_waitTakeOverList);
                this.Dispatcher.Invoke(() =>
                {
                    if (_teamChatTextNotifyWin.isShow)
                    {
                        _teamChatTextNotifyWin.Show();
                        // Setting Topmost to true and then to false raises the window above the
                        // others without leaving it pinned there.
                        _teamChatTextNotifyWin.Topmost = true;
                        _teamChatTextNotifyWin.Topmost = false;
                    }
                    else
                    {
                        _teamChatTextNotifyWin.Close();
                        _teamChatTextNotifyWin = null;
                    }
                });
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, "TakeOverClick Error", ex);
            }
        }

        /// <summary>
        /// Shows a plan message only when all of these hold: the message is a DmpPlanMessage, the
        /// user is logged in, the user is not staff, and the message was sent on the current
        /// server-side calendar day.
        /// </summary>
        private void MessageCenterService_DmpPlanMessageDisplayed(object sender, MessageDisplayedEventArgs e)
        {
            var message = e.Message;
            var dmpPlanMessage = message as DmpPlanMessage;

            // 过滤不处理的消息
            if (dmpPlanMessage == null)
            {
                return;
            }
            if (!UserSession.Current.IsLogin)
            {
                LogHelper.OperationLog("DmpPlan", "Filter DmpPlanMessage. reason is: not login.");
                return;
            }

            if (ChatConst.CurrentUserIsStaff)
            {
                return;
            }

            // Only the date parts are compared, as "yyyy-MM-dd" strings. A message sent at 23:59
            // and received at 00:01 the next day is therefore dropped.
            if (EsCloudDateTimeService.Instence().Now.ToString("yyyy-MM-dd").Equals(dmpPlanMessage.SendTime.ToString("yyyy-MM-dd")) == false)
            {
                return;
            }

            DmplanManager.Instance(this, ChatConst.SessionKey).ShowDmpPlan(dmpPlanMessage.planId, message.ToUserId);
        }

        /// <summary>
        /// Creates the chat list control once and caches it in _chatListControl. The unread and
        /// processed handlers are attached only on creation and only for staff or CN-area users, so
        /// isStaff matters only on the first call.
        /// </summary>
        private ChatListControl GetChatListControl(IMessageCenterService messageCenterSrv, Window parentWindow, ParamsContext context, bool isStaff = false)
        {
            var chatListControl = _chatListControl;
            if (chatListControl == null)
            {
                chatListControl = new ChatListControl(messageCenterSrv, this, context);

                if (isStaff || ChatConst.CurrentUser.IsCNArea)
                {
                    chatListControl.UnreadMessage += _chatListControl_UnreadMessage;
                    chatListControl.RequestProcessed += CloseNotifyWindowHandler;
                }

                _chatListControl = chatListControl;
            }
            return chatListControl;
        }

        /// <summary>
        /// Same lazy, cached creation as the chat list. For staff or CN-area users it also
        /// subscribes to transfer, issue-overtime and issue-agree-date events. Later calls return
        /// the cached control with whatever handlers it got on its first call.
        /// </summary>
        private TextServiceListControl GetTextServiceListControl(IMessageCenterService messageCenterSrv, Window parentWindow, bool isStaff = false)
        {
            var textServiceListControl = _textServiceListControl;
            if (textServiceListControl == null)
            {
                textServiceListControl = new TextServiceListControl(messageCenterSrv, parentWindow);
                if (isStaff || ChatConst.CurrentUser.IsCNArea)
                {
                    textServiceListControl.UnreadMessage += _textServiceListControl_UnreadMessage;
                    textServiceListControl.RequestProcessed += CloseNotifyWindowHandler;
                    textServiceListControl.GotTransfer += _textServiceListControl_GotTransfer;
                    textServiceListControl.IssueOverTime += TextServiceListCtrl_IssueOverTime;
                    textServiceListControl.IssueAgreeDate += TextServiceListCtrl_IssueAgreeDate;
                }
                _textServiceListControl = textServiceListControl;
            }
            return textServiceListControl;
        }

        /// <summary>
        /// Builds and shows the agree-date notification on the dispatcher thread. Invoke blocks
        /// until the lambda finishes, so exceptions raised inside it reach the catch below and are
        /// logged.
        /// </summary>
        private void TextServiceListCtrl_IssueAgreeDate(object sender, IssueLeaveMessageArgs e)
        {
            try
            {
                this.Dispatcher.Invoke(() =>
                {
                    IssueLeaveMessage issueLeaveMessage = e.issueLeaveMessage;
                    IssueAgreeDateNotificationWindow window = new IssueAgreeDateNotificationWindow();
                    window.initData(issueLeaveMessage);
                    window.Show();
                });
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, ex.Message, ex);
            }
        }

        /// <summary>
        /// Same dispatcher-thread pattern as the agree-date handler. One notification window
        /// receives the whole list of overdue issues.
        /// </summary>
        private void TextServiceListCtrl_IssueOverTime(object sender, IssueOverTimeArgs e)
        {
            try
            {
                this.Dispatcher.Invoke(() =>
                {
                    List<IssueOverTime> issueOverTimeList = e.issueOverTime;

                    IssueOverTimeNotificationWindow window = new IssueOverTimeNotificationWindow();
                    window.initData(issueOverTimeList);
                    window.Show();
                });
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, ex.Message, ex);
            }
        }

        /// <summary>
        /// Unlike the chat and text service lists, the web service list always gets its processed
        /// and unread handlers, whatever the user's role or region.
        /// </summary>
        private WebServiceListControl GetWebServiceListControl(IMessageCenterService messageCenterSrv, Window parentWindow)
        {
            var webServiceListControl = _webServiceListControl;
            if (webServiceListControl == null)
            {
                webServiceListControl = new WebServiceListControl(messageCenterSrv, parentWindow);
                webServiceListControl.RequestProcessed += CloseNotifyWindowHandler;
                webServiceListControl.UnreadMessage += _webServiceListControl_UnreadMessage;
                _webServiceListControl = webServiceListControl;
            }
            return webServiceListControl;
        }

        private UserListControl GetUserListControl()
        {
            var userListControl = _userListControl;
            if (userListControl == null)
            {
                userListControl = new UserListControl();
                userListControl.ChatAdded += UserListControl_ChatAdded;
                _userListControl = userListControl;
            }
            return userListControl;
        }

        /// <summary>
        /// The issue list shares the user list's ChatAdded handler and additionally reports chats
        /// added by staff.
        /// </summary>
        private IssueListControl GetIssueListControl()
        {
            var issueListControl = _issueListControl;
            if (issueListControl == null)
            {
                issueListControl = new IssueListControl();
                issueListControl.ChatAdded += UserListControl_ChatAdded;
                issueListControl.ChatAddedByStaff += ChatAddedByStaff;
                _issueListControl = issueListControl;
            }
            return issueListControl;
        }

        private RemoteConnectControl GetRemoteConnectControl()
        {
            var remoteConnectControl = _remoteConnectControl;
            if (remoteConnectControl == null)
            {
                // The remote connect control is always created in customer mode.
                remoteConnectControl = new RemoteConnectControl
                {
                    UseMode = VNCUseMode.Customer,
                };
                _remoteConnectControl = remoteConnectControl;
            }

            return remoteConnectControl;
        }

        /// <summary>
        /// 修改功能
        /// </summary>
        private void ChangeFunction(UserSession userSession = null, IMessageCenterService messageCenterSrv = null, bool isFirst = false)
        {
            // Rules applied by this method: for CN-area users it connects to IM when isFirst is
            // set, and for CN staff it shows the settings, text chat and user tabs, hides remote
            // and force-closes any open VNC session. For non-CN staff it creates the remote and
            // text service controls, with staff handlers attached. Non-staff users leave after
            // this region step. Staff then get the full menu set, and non-CN staff also get case
            // targets and the auto-run timer.
            if (userSession == null)
                userSession = ChatConst.CurrentUser;
            if (messageCenterSrv == null)
                messageCenterSrv = this.MessageCenterService;
            var isStaff = ChatConst.CurrentUserIsStaff;
            var isCNArea = userSession.IsCNArea;
            if (isCNArea)
            {
                if (isFirst)
                {
                    // isAsync is false here, so Connect blocks until it finishes, and its boolean
                    // result is discarded.
                    ConnectOpenfireCore(userSession, messageCenterSrv, null, false);
                }
                if (isStaff)
                {
                    GetUserListControl();

                    miSetting.Visibility = Visibility.Visible;
                    textChatBor.Visibility = Visibility.Visible;
                    usersBor.Visibility = Visibility.Visible;

                    remoteBor.Visibility = Visibility.Collapsed;
                    if (_remoteVNC != null)
                    {
                        _remoteVNC.ForceClose();
                    }
                }
            }
            //可以接聊天请求，有文字服务资格
            else if (isStaff)
            {
                GetRemoteConnectControl();
                GetTextServiceListControl(messageCenterSrv, this, isStaff);
                miSetting.Visibility = Visibility.Visible;
                textChatBor.Visibility = Visibility.Visible;
                usersBor.Visibility = Visibility.Collapsed;
                remoteBor.Visibility = Visibility.Collapsed;
            }

            //可以接聊天请求
            if (!isStaff)
                return;

            //在线功能菜单
            onlineBor.Visibility = Visibility.Visible;

            //文字服务菜单
            chatBor.Visibility = Visibility.Visible;

            //web服务菜单
            webChatBor.Visibility = Visibility.Visible;

            ////issue菜单
            issueBor.Visibility = Visibility.Visible;

            //立即咨询菜单
            searchBor.Visibility = Visibility.Visible;

            ////TM网盘
            driveBor.Visibility = Visibility.Visible;

            //鼠标悬浮显示具体菜单
            meMenuPart.Visibility = Visibility.Visible;

            //产品切换
            borderProductSwitch.Visibility = Visibility.Visible;

            //非国际和国内才走以下流程
            if (!isCNArea)
            {
                // These two calls run only for non-CN staff, because non-staff users have already
                // returned above.
                this.InitCaseTarget();
                this.TimerSwitch(this._autoRun);
            }
        }

        /// <summary>
        /// 连接IM服务器
        /// <returns>成功返回true，失败返回false</returns>
        /// </summary> 
        private bool ConnectOpenfireCore(UserSession userSession, IMessageCenterService messageCenterSrv = null, string applyId = null, bool isAsync = true)
        {
            // When isAsync is true, the method returns true as soon as the connect is started, so
            // the value says nothing about whether the connection succeeded. When isAsync is
            // false, it returns the result of Connect. IsCustomer is the inverse of the current
            // staff flag.
            if (messageCenterSrv == null)
                messageCenterSrv = this.MessageCenterService;
            if (userSession == null)
                userSession = ChatConst.CurrentUser;
            if (isAsync)
            {
                messageCenterSrv.AsyncConnect(userSession, "ChatWindow", 10, new ChatLogInfo() { ApplyId = applyId, UserId = userSession.UserId, IsCustomer = !ChatConst.CurrentUserIsStaff });
                return true;
            }
            else
                return messageCenterSrv.Connect(userSession, "ChatWindow", 10, new ChatLogInfo() { ApplyId = applyId, UserId = userSession.UserId, IsCustomer = !ChatConst.CurrentUserIsStaff });
        }

        /// <summary>
        /// _isScreenshot blocks a second hotkey press while a screenshot is in progress. Only the
        /// chat, text chat and web chat tabs take a screenshot; other tabs do nothing.
        /// </summary>
        private void OnHotKeyHandler(HotKey hotKey)
        {
            if (this._isScreenshot)
                return;
            this._isScreenshot = true;
            try
            {
                if (this._currentSelectTab == this.chatBor)
                {
                    if (this._chatListControl == null)
                        return;
                    this._chatListControl.PrintScreen();
                }

                else if (this._currentSelectTab == this.textChatBor)
                {
                    if (this._textServiceListControl == null)
                        return;
                    this._textServiceListControl.PrintScreen();
                }

                else if (this._currentSelectTab == this.webChatBor)
                {
                    if (this._webServiceListControl == null)
                        return;
                    this._webServiceListControl.PrintScreen();
                }
            }
            finally
            {
                // finally runs even on the early returns above, so the guard is always released.
                this._isScreenshot = false;
            }
        }

        /// <summary>
        /// Announcements that fail FilterAnnouncement are logged with their id, type, region and
        /// reason. All others are shown through AnnouncementManager.
        /// </summary>
        private void MessageCenterService_AnnouncementMessageDisplayed(object sender, MessageDisplayedEventArgs e)
        {
            var announcementMsg = e.Message as AnnouncementMessage;
            // 过滤不处理的消息
            if (announcementMsg == null)
            {
                return;
            }

            string filterMsg;
            if (FilterAnnouncement(announcementMsg, out filterMsg))
            {
                var sb = new StringBuilder("Filter announcement id:");
                sb.Append(announcementMsg.AnnId);
                sb.Append(" annMessageType:");
                sb.Append(announcementMsg.AnnMessageType.ToString());
                sb.Append(" ServiceRegion:");
                sb.Append(announcementMsg.ServiceRegion == null ? "" : announcementMsg.ServiceRegion.ToString());
                sb.Append(" reason is:");
                sb.Append(filterMsg);
                LogHelper.OperationLog("FilteredAnnouncement", sb.ToString());
                return;
            }

            this.AnnouncementMessageDisplayedCore(announcementMsg.AnnId.ToString(), e.Message.ToUserId);
        }

        /// <summary>
        /// Returns true when the announcement must be hidden, with the reason in filterMsg. Checks
        /// run in order and the first match wins: role against type, RobotGreeting, service region,
        /// expiry, then product code.
        /// </summary>
        private bool FilterAnnouncement(AnnouncementMessage announcementMsg, out string filterMsg)
        {
            var annMessageType = announcementMsg.AnnMessageType;
            var currentUser = UserSession.Current;
            // Staff only see Internal announcements, and customers see every other
            // type. These two branches split the message types between the two roles.
            if (ChatConst.CurrentUserIsStaff)
            {
                if (annMessageType != AnnMessageType.Internal)
                {
                    filterMsg = "staff filter customer annMessageType.";
                    return true;
                }
            }
            else
            {
                if (annMessageType == AnnMessageType.Internal)
                {
                    filterMsg = "customer filter staff annMessageType.";
                    return true;
                }
            }

            if (annMessageType == AnnMessageType.RobotGreeting)
            {
                filterMsg = "does not handle the RobotGreeting type.";
                return true;
            }

            // A message from another service region is kept when it is addressed directly to this
            // user. Example: region differs but ToUserId equals the user id, so it passes.
            if (currentUser.ServiceRegion != announcementMsg.ServiceRegion && currentUser.UserId != announcementMsg.ToUserId)
            {
                filterMsg = "not some serviceregion.";
                return true;
            }

            DateTime currentTime = _esCloudDateTimeSrv.Now;
            if (announcementMsg.LoseEffectTime.HasValue)
            {
                // The nullable value is converted through its string form. The comparison is
                // strictly greater, so at exactly loseEffectTime the announcement still shows.
                DateTime loseEffectTime = DateTime.Parse(announcementMsg.LoseEffectTime.ToString());
                if (currentTime > loseEffectTime)
                {
                    var sb = new StringBuilder("currentTime is:");
                    sb.Append(currentTime.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture));
                    sb.Append(" announcement loseEffectTime is:");
                    sb.Append(loseEffectTime.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture));
                    filterMsg = sb.ToString();
                    return true;
                }
            }

            // The product code is read for every message that reaches this point, although only
            // Product and Client types use it.
            string productcode = ChatConst.CurrentUser.CustomerBasicInfo.ProductInfo.ProductCode;
            if (annMessageType == AnnMessageType.Product ||
                annMessageType == AnnMessageType.Client)
            {
                string targetProductCode = announcementMsg.ProductCode;
                // "ALL" in any letter case matches every product. Example: a user on product "A"
                // sees announcements targeted at "all" or "A" but not at "B".
                if (!"ALL".Equals(targetProductCode, StringComparison.InvariantCultureIgnoreCase) &&
                    productcode != targetProductCode)
                {
                    var sb = new StringBuilder("current product code:");
                    sb.Append(productcode);
                    sb.Append(" announcement product code:");
                    sb.Append(targetProductCode);
                    filterMsg = sb.ToString();
                    return true;
                }
            }

            filterMsg = null;
            return false;
        }

        private void AnnouncementMessageDisplayedCore(string annId, string toUserId)
        {
            AnnouncementManager.Instance(this, ChatConst.SessionKey).ShowAnnouncement(annId, toUserId);
        }

        /// <summary>
        /// Skips the contract check while the window is minimized and runs it on any other state
        /// change.
        /// </summary>
        private void MainWindow_StateChanged(object sender, EventArgs e)
        {
            if (this.WindowState == WindowState.Minimized)
            {
                return;
            }

            CheckTextServiceContract();
        }

        /// <summary>
        /// Runs only for non-CN customers. 1800000 ms is 30 minutes. AutoReset is false, so the
        /// timer fires once, and the Elapsed handler starts it again. The single timer instance is
        /// reused.
        /// </summary>
        private void StartContractCheckTimer()
        {
            if (ChatConst.CurrentUser.IsCNArea) { return; }
            if (ChatConst.CurrentUserIsStaff) { return; }

            var timer = _contractCheckTimer;
            if (timer == null)
            {
                timer = new System.Timers.Timer(1800000) { AutoReset = false };
                timer.Elapsed += ContractCheckTimer_Elapsed;
                _contractCheckTimer = timer;
            }
            else
            {
                timer.Interval = 1800000;
            }

            timer.Start();
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread. Re-arming in finally keeps
        /// the 30-minute cycle going even when the check throws.
        /// </summary>
        private void ContractCheckTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                this.CheckTextServiceContract();
            }
            finally
            {
                StartContractCheckTimer();
            }
        }

        /// <summary>
        /// Mirror of the contract timer, but for non-CN staff, refreshing the chat text prompt
        /// settings every 30 minutes.
        /// </summary>
        private void StartChatTextPromptSettingTimer()
        {
            if (ChatConst.CurrentUser.IsCNArea) { return; }
            if (!ChatConst.CurrentUserIsStaff) { return; }

            var timer = _chatTextPromptSettingTimer;
            if (timer == null)
            {
                timer = new System.Timers.Timer(1800000) { AutoReset = false };
                timer.Elapsed += ChatTextPromptSettingTimer_Elapsed;
                _chatTextPromptSettingTimer = timer;
            }
            else
            {
                timer.Interval = 1800000;
            }

            timer.Start();
        }

        private void ChatTextPromptSettingTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                this.GetChatTextPromptSetting();
            }
            finally
            {
                StartChatTextPromptSettingTimer();
            }
        }

        /// <summary>
        /// Runs on the dispatcher thread. If the web list is not the current control, the web tab
        /// switches to its unread icon and gets a 0.5-second flash timer. A notification window
        /// then opens only for a TextChatRecord that is in Takeover status.
        /// </summary>
        private void _webServiceListControl_UnreadMessage(object sender, WaitingTakeOverArgs e)
        {
            try
            {
                this.Dispatcher.Invoke(() =>
                {
                    if (GetCurrentChatCtrl() != _webServiceListControl)
                    {
                        imgWebChatBor.Source = new BitmapImage(new Uri("pack://application:,,,/LANTAVO.Desktop.Client.IM;component/Resources/chat_web_Unread.png", UriKind.Absolute));
                        var flashBorder = webChatBor;
                        var flashTimer = new DispatcherTimer(TimeSpan.FromSeconds(0.5), DispatcherPriority.Normal, new EventHandler(FlashTabHandler), this.Dispatcher)
                        {
                            Tag = flashBorder,
                            IsEnabled = false
                        };
                        // TryAdd succeeds only when the tab is not already flashing. Otherwise the
                        // new timer is dropped without being started, so each tab has at most one
                        // flash timer.
                        if (_flashTab.TryAdd(flashBorder, flashTimer))
                        {
                            flashTimer.Start();
                        }
                    }

                    var chatRecord = e.ChatRecord as TextChatRecord;
                    if (chatRecord == null)
                    {
                        return;
                    }
                    if (chatRecord.ChatStatus != TextServiceStatus.Takeover)
                    {
                        return;
                    }

                    // The post-increment passes the current count and then advances it. Example:
                    // the first notification gets 0 and the next one gets 1.
                    UnreadMessageCore(chatRecord, ChatNotifyWindowType.WebService, new EventHandler(WebChatTextNotifyWindow_ShowChatClicked), _webNotifyNumberCount++);
                });
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, ex.Message, ex);
            }
        }

        /// <summary>
        /// Simulates a left click on the web tab, passing textChatBor as the sender. It then
        /// selects the chat belonging to the notification's user, restores the window and brings it
        /// to the front without pinning it.
        /// </summary>
        private void WebChatTextNotifyWindow_ShowChatClicked(object sender, EventArgs e)
        {
            var notifyWindow = (ChatTextNotifyWindow)sender;
            webChatBor_MouseLeftButtonDown(textChatBor, new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left));
            _webServiceListControl.TrySelectedChat(notifyWindow.ToUserId);
            this.WindowState = WindowState.Normal;
            this.Topmost = true;
            this.Topmost = false;
        }

    }
    #endregion
}
