namespace LANTAVO.Desktop.Client.IM
{
    using LANTAVO.Common;
    using LANTAVO.Common.Command;
    using LANTAVO.Common.NativeMethods;
    using LANTAVO.Desktop.Components.Core;
    using LANTAVO.Desktop.Components.Core.Control;
    using LANTAVO.Desktop.Components.IM;
    using LANTAVO.Desktop.Components.IM.Utils;
    using LANTAVO.Desktop.Components.Notify;
    using LANTAVO.Desktop.Core;
    using LANTAVO.Desktop.Core.Session;
    using LANTAVO.Desktop.Domain.Model;
    using LANTAVO.Desktop.MessageCenter;
    using LANTAVO.Desktop.RestfulService;
    using LANTAVO.Desktop.RestfulService.Account;
    using LANTAVO.Desktop.WPF.Utility;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Threading;

    /// <summary>
    /// ChatMainWindow: start (command line, language, session values), service status and chat
    /// server login, the notices of unread chats, the shell's messages and closing.
    /// </summary>
    public partial class ChatMainWindow : WindowBase
    {
        #region 启动参数

        /// <summary>
        /// The language the shell is set to: the Zentelix shell's config for its session
        /// (scp_session_zentelix), otherwise the shell's. sessionKey, or else the command line's
        /// -sessionKey, names the session.
        /// </summary>
        private string GetConfigLanguage(CommandArgs args, string sessionKey)
        {
            string key = sessionKey;
            if (string.IsNullOrEmpty(key) && args != null)
            {
                args.ArgPairs.TryGetValue("sessionKey", out key);
            }
            if ("scp_session_zentelix".Equals(key))
            {
                return ZentelixShellConfigSrv.Read().Language;
            }
            return new LANTAVO.Desktop.Core.Configuration.ShellConfigService().Read().Language;
        }

        /// <summary>
        /// What the launcher asked for (App.My_CommandArg): -sessionKey names the shared-memory
        /// session (SessionKey), -isShowRobot True/False the robot; -chat, -isOwner,
        /// -isContactClient, -applyId, -productCode, -isAudio, -roomId, -audioId,
        /// -questionDescription, -fileName, -md5, -length, -imSource, -dmpPlanId and
        /// -dmpPlanProductCode fill the ParamsContext. Null when the program got no arguments.
        /// </summary>
        private ParamsContext GetArgs()
        {
            var args = _args = App.My_CommandArg;
            if (args == null)
            {
                return null;
            }
            var pairs = args.ArgPairs;
            string value;
            if (pairs.TryGetValue("sessionKey", out value))
            {
                SessionKey = value;
            }
            if (pairs.TryGetValue("isShowRobot", out value))
            {
                ChatConst.IsShowRobot = "true".Equals(value, StringComparison.OrdinalIgnoreCase);
            }
            var context = new ParamsContext
            {
                SelectUserId = GetArg(pairs, "chat"),
                IsOwner = IsTrue(pairs, "isOwner"),
                IsContactClient = IsTrue(pairs, "isContactClient"),
                IsAudio = IsTrue(pairs, "isAudio"),
                RoomId = GetArg(pairs, "roomId"),
                AudioId = GetArg(pairs, "audioId"),
                ApplyId = GetArg(pairs, "applyId"),
                ProductCode = GetArg(pairs, "productCode"),
                QuestionDescription = GetArg(pairs, "questionDescription"),
                FileName = GetArg(pairs, "fileName"),
                MD5 = GetArg(pairs, "md5"),
                ImSource = GetArg(pairs, "imSource"),
                DmpPlanId = GetArg(pairs, "dmpPlanId"),
                DmpPlanProductCode = GetArg(pairs, "dmpPlanProductCode")
            };
            long length;
            if (long.TryParse(GetArg(pairs, "length"), out length))
            {
                context.Length = length;
            }
            return context;
        }

        private static string GetArg(Dictionary<string, string> pairs, string key)
        {
            string value;
            return pairs.TryGetValue(key, out value) ? value : null;
        }

        /// <summary>
        /// A switch given alone parses to "true"; "-isShowRobot False" gives false.
        /// </summary>
        private static bool IsTrue(Dictionary<string, string> pairs, string key)
        {
            return "true".Equals(GetArg(pairs, key), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The program runs in its own process: what the rest of it reads from ApplicationContext
        /// (token, region, language, ids) is taken over from the session the shell wrote.
        /// </summary>
        private void SetProductValue()
        {
            var session = ChatConst.CurrentUser;
            var appContext = ApplicationContext.Current;
            appContext.AccessToken = session.AccessToken;
            appContext.Language = session.Language;
            appContext.ConnectArea = session.ConnectArea;
            appContext.ServiceRegion = session.ServiceRegion;
            appContext.Eid = session.Eid;
            appContext.Sid = session.Sid;
            appContext.Token = session.Token;
            appContext.UserSid = session.UserSid;
            appContext.LastLoginUserId = session.LastLoginUserId;
        }

        /// <summary>
        /// The user as the knowledge search gets it (as TextServiceChatControl builds it).
        /// </summary>
        private void SetUserInfoParameter(out UserInfoParameter userInfoParameter)
        {
            var user = ChatConst.CurrentUser;
            userInfoParameter = new UserInfoParameter();
            userInfoParameter.userId = user.UserId;
            userInfoParameter.accessToken = user.AccessToken;
            userInfoParameter.userName = user.UserName;
            userInfoParameter.userNickName = user.UserNickName;
            userInfoParameter.isServiceProviderStaff = ChatConst.CurrentUserIsStaff;
            userInfoParameter.sid = user.Sid.ToString();
            userInfoParameter.eid = user.Eid.ToString();
            userInfoParameter.serviceCode = user.ServiceCode;
            userInfoParameter.language = user.Language;
            userInfoParameter.connectArea = user.ConnectArea;
            userInfoParameter.serviceRegion = user.ServiceRegion;
            userInfoParameter.machineRegion = user.MachineRegion;

            var productInfo = new ProductInfo();
            productInfo.ProductCode = user.CustomerBasicInfo.ProductInfo.ProductCode;
            productInfo.ProductCategory = user.CustomerBasicInfo.ProductInfo.ProductCategory;
            userInfoParameter.currentProductInfo = productInfo;

            var customerBasicInfo = new CustomerBasicInfo();
            customerBasicInfo.CustomerServiceCode = user.CustomerBasicInfo.CustomerServiceCode;
            customerBasicInfo.ServiceStaffWorkNo = user.CustomerBasicInfo.ServiceStaffWorkNo;
            customerBasicInfo.ServiceStaffName = user.CustomerBasicInfo.ServiceStaffName;
            customerBasicInfo.ServiceStaffId = user.CustomerBasicInfo.ServiceStaffId;
            customerBasicInfo.ExprityDate = user.CustomerBasicInfo.ExprityDate;
            customerBasicInfo.ContractState = user.CustomerBasicInfo.ContractState;
            userInfoParameter.customerBasicInfo = customerBasicInfo;

            var userBasicInfo = new UserBasicInfo();
            userBasicInfo.NickName = user.UserNickName;
            userBasicInfo.UserId = user.UserId;
            userBasicInfo.UserName = user.UserName;
            userBasicInfo.Cellphone = user.UserCellPhone;
            userBasicInfo.Mail = user.UserMail;
            userInfoParameter.userBasicInfo = userBasicInfo;
        }

        #endregion

        #region 服务状态

        /// <summary>
        /// The staff member starts or stops taking chats: told to the text service and shown on
        /// the status button (orange while the chat server is not reached yet); stopping also
        /// leaves the chat server.
        /// </summary>
        private void SetServiceStatus(bool isService)
        {
            IsService = isService;
            var user = ChatConst.CurrentUser;
            new AsyncRequestExecuter<SimpleResponse>()
                .ConfigureRequest(isService ? TextCustomerSrv.ApplyStartService(user.UserId, user.AccessToken) : TextCustomerSrv.ApplyStopService(user.UserId, user.AccessToken))
                .Error(response => LogHelper.ExceptionLog(LOG_NAME, (isService ? "apply start service" : "apply stop service") + " error.", response.ErrorException))
                .Execute();
            if (!isService)
            {
                MessageCenterService.DisConnect();
            }
            onlineText.Text = TryFindResource(isService ? "StopService" : "StartService") as string;
            onlineBor.Background = !isService ? _stopServiceBackground : (MessageCenterService.IsOnline ? _startServiceBackground : _connectOpenfireStatusBackground);
        }

        private void onlineBor_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CurrentServiceStatus = !CurrentServiceStatus;
        }

        /// <summary>
        /// Signs the user in at the chat server (asynchronously, StatusOnLine follows) unless the
        /// message centre is online already (the CN area connects at start); applyId ties the
        /// login to the chat request. From then on the shell's session is watched: a logout there
        /// closes the window.
        /// </summary>
        private void LoginOpenfire(UserSession currentUser, string applyId)
        {
            var selectedMC = this.MessageCenterService;
            if (!selectedMC.IsOnline)
            {
                this.ConnectOpenfireCore(currentUser, selectedMC, applyId, true);
            }
            this.CheckIsOnline();
        }

        private void MessageCenterService_StatusOnLine(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(() =>
            {
                if (CurrentServiceStatus)
                {
                    onlineBor.Background = _startServiceBackground;
                }
            });
        }

        private void MessageCenterService_StatusOffLine(object sender, EventArgs e)
        {
            // While in service the message centre reconnects by itself.
            this.Dispatcher.BeginInvoke(() =>
            {
                onlineBor.Background = CurrentServiceStatus ? _connectOpenfireStatusBackground : _stopServiceBackground;
            });
        }

        /// <summary>
        /// The chat server could not be reached in all the reconnect attempts: the service stops;
        /// the status button starts it again.
        /// </summary>
        private void MessageCenterService_ConnectionLimit(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(() =>
            {
                CurrentServiceStatus = false;
                ScpMessageBox.Show(this, TryFindResource("ConnectionLimit") as string, MessageBoxImage.Warning);
            });
        }

        /// <summary>
        /// The notices are numbered per day, each list on its own count (_webNotifyNumberCount,
        /// _teamNotifyNumberCount, _exclusiveNotifyNumberCount): the first check on a new day
        /// starts them at zero again.
        /// </summary>
        private void CheckReleaseNumberCore(object state)
        {
            DateTime today = DateTime.Today;
            if (today == _toDayValue)
            {
                return;
            }
            _toDayValue = today;
            _webNotifyNumberCount = 0;
            _teamNotifyNumberCount = 0;
            _exclusiveNotifyNumberCount = 0;
        }

        /// <summary>
        /// The service groups' prompt settings (waiting-time warnings of the text chats) for
        /// every product, kept in ChatConst.serviceGroupPromptSetting.
        /// </summary>
        private void GetChatTextPromptSetting()
        {
            if (_isGetChatTextPromptSetting)
            {
                return;
            }
            _isGetChatTextPromptSetting = true;
            var user = ChatConst.CurrentUser;
            new AsyncRequestExecuter<PromptSettingGetResponse>()
                .ConfigureRequest(UserSrv.GetPromptSetting(string.Empty, user.AccessToken, user.UserId, "customerService"))
                .UseResponseHander(res =>
                {
                    if (res == null || res.Code != "0")
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get chat text prompt setting fail, code is " + (res == null ? "empty" : res.Code), res == null ? string.Empty : res.ErrMsg);
                        return;
                    }
                    ChatConst.serviceGroupPromptSetting = res.serviceGroupPromptSetting;
                })
                .Error(response => LogHelper.ExceptionLog(LOG_NAME, "get chat text prompt setting error.", response.ErrorException))
                .SetFinallyHandler(() => _isGetChatTextPromptSetting = false)
                .Execute();
        }

        #endregion

        #region 未读消息提醒

        /// <summary>
        /// The list shown in the window.
        /// </summary>
        private UserControl GetCurrentChatCtrl()
        {
            return chatPanel.Children.Count == 0 ? null : chatPanel.Children[0] as UserControl;
        }

        private void FlashTabHandler(object sender, EventArgs e)
        {
            var flashBorder = (Border)((DispatcherTimer)sender).Tag;
            flashBorder.Background = flashBorder.Background == _highlightBackground ? _generalBackground : _highlightBackground;
        }

        /// <summary>
        /// The tab flashes until it is selected (SelectPage); one timer per tab.
        /// </summary>
        private void FlashTab(Border flashBorder)
        {
            var flashTimer = new DispatcherTimer(TimeSpan.FromSeconds(0.5), DispatcherPriority.Normal, new EventHandler(FlashTabHandler), this.Dispatcher)
            {
                Tag = flashBorder,
                IsEnabled = false
            };
            if (_flashTab.TryAdd(flashBorder, flashTimer))
            {
                flashTimer.Start();
            }
        }

        /// <summary>
        /// A chat got a message: unless the user looks at that list in the active window, the
        /// taskbar button flashes and a notice of the chat pops up, one per list and receiver (a
        /// newer one replaces it); its button opens the chat through showChatClicked and closes
        /// the notice.
        /// </summary>
        private void UnreadMessageCore(UserChatRecord chatRecord, ChatNotifyWindowType type, EventHandler showChatClicked, int number)
        {
            if (chatRecord == null)
            {
                return;
            }
            UserControl list = type == ChatNotifyWindowType.InBound ? _chatListControl
                : type == ChatNotifyWindowType.TextService ? _textServiceListControl : _webServiceListControl;
            if (this.IsActive && GetCurrentChatCtrl() == list)
            {
                return;
            }
            WindowFlashUtil.FlashTaskBar(m_Hwnd);

            string key = $"{type}-{chatRecord.ToUserId}";
            ChatTextNotifyWindow notifyWindow;
            if (_popMessageDic.TryRemove(key, out notifyWindow))
            {
                notifyWindow.Close();
            }
            notifyWindow = new ChatTextNotifyWindow(chatRecord, number);
            notifyWindow.ShowChatClicked += showChatClicked;
            notifyWindow.ShowChatClicked += (s, e) => ((Window)s).Close();
            notifyWindow.Closed += (s, e) =>
            {
                ChatTextNotifyWindow shown;
                if (_popMessageDic.TryGetValue(key, out shown) && shown == s)
                {
                    _popMessageDic.TryRemove(key, out shown);
                }
            };
            _popMessageDic[key] = notifyWindow;
            notifyWindow.Show();
        }

        private void _chatListControl_UnreadMessage(object sender, WaitingTakeOverArgs e)
        {
            try
            {
                this.Dispatcher.Invoke(() =>
                {
                    if (GetCurrentChatCtrl() != _chatListControl)
                    {
                        FlashTab(chatBor);
                    }
                    UnreadMessageCore(e.ChatRecord, ChatNotifyWindowType.InBound, new EventHandler(ChatTextNotifyWindow_ShowChatClicked), _exclusiveNotifyNumberCount++);
                });
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, ex.Message, ex);
            }
        }

        /// <summary>
        /// Text service: a customer waiting for the team (staff only) goes into the take-over
        /// queue once; a message in a chat in service gets a notice.
        /// </summary>
        private void _textServiceListControl_UnreadMessage(object sender, WaitingTakeOverArgs e)
        {
            try
            {
                this.Dispatcher.Invoke(() =>
                {
                    if (GetCurrentChatCtrl() != _textServiceListControl)
                    {
                        FlashTab(textChatBor);
                    }

                    var chatRecord = e.ChatRecord as TextChatRecord;
                    if (chatRecord == null)
                    {
                        return;
                    }
                    if (ChatConst.CurrentUserIsStaff && chatRecord.ChatStatus == TextServiceStatus.Waiting)
                    {
                        if (!_waitTakeOverList.Exists(i => i.userId == chatRecord.ToUserId))
                        {
                            _waitTakeOverList.Add(new TeamChatNotifyInfo { userId = chatRecord.ToUserId, ApplyId = chatRecord.ApplyId, waitTime = chatRecord.WaitTime });
                        }
                        ShowTeamChatTextNotifyWindow();
                        return;
                    }
                    if (chatRecord.ChatStatus != TextServiceStatus.Takeover)
                    {
                        return;
                    }
                    UnreadMessageCore(chatRecord, ChatNotifyWindowType.TextService, new EventHandler(TextChatTextNotifyWindow_ShowChatClicked), _teamNotifyNumberCount++);
                });
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, ex.Message, ex);
            }
        }

        /// <summary>
        /// A text chat was transferred to this staff member.
        /// </summary>
        private void _textServiceListControl_GotTransfer(object sender, WaitingTakeOverArgs e)
        {
            try
            {
                this.Dispatcher.Invoke(() =>
                {
                    if (GetCurrentChatCtrl() != _textServiceListControl)
                    {
                        FlashTab(textChatBor);
                    }
                    UnreadMessageCore(e.ChatRecord, ChatNotifyWindowType.TextService, new EventHandler(TextChatTextNotifyWindow_ShowChatClicked), _teamNotifyNumberCount++);
                });
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, ex.Message, ex);
            }
        }

        /// <summary>
        /// A chat was opened or ended in a list: its notices close and its customer leaves the
        /// take-over queue.
        /// </summary>
        private void CloseNotifyWindowHandler(object sender, WaitingTakeOverArgs e)
        {
            var chatRecord = e.ChatRecord;
            if (chatRecord == null)
            {
                return;
            }
            this.Dispatcher.Invoke(() =>
            {
                foreach (ChatNotifyWindowType type in Enum.GetValues(typeof(ChatNotifyWindowType)))
                {
                    ChatTextNotifyWindow notifyWindow;
                    if (_popMessageDic.TryRemove($"{type}-{chatRecord.ToUserId}", out notifyWindow))
                    {
                        notifyWindow.Close();
                    }
                }
                if (_waitTakeOverList.RemoveAll(i => i.userId == chatRecord.ToUserId) > 0)
                {
                    ShowTeamChatTextNotifyWindow();
                }
            });
        }

        /// <summary>
        /// Shows the take-over queue in the team notice, or closes the notice when the queue is
        /// empty.
        /// </summary>
        private void ShowTeamChatTextNotifyWindow()
        {
            if (_teamChatTextNotifyWin == null)
            {
                if (_waitTakeOverList.Count == 0)
                {
                    return;
                }
                _teamChatTextNotifyWin = new TeamChatTextNotifyWindow(this);
                _teamChatTextNotifyWin.TakeOverClicked += new EventHandler(TeamChatTextNotifyWin_TakeOverClicked);
                _teamChatTextNotifyWin.Closed += new EventHandler(_teamChatTextNotifyWin_Closed);
            }
            _teamChatTextNotifyWin.ShowTeamChatTextNotifyWindow(_waitTakeOverList);
            if (_teamChatTextNotifyWin.isShow)
            {
                _teamChatTextNotifyWin.Show();
                _teamChatTextNotifyWin.Topmost = true;
                _teamChatTextNotifyWin.Topmost = false;
            }
            else
            {
                _teamChatTextNotifyWin.Close();
            }
        }

        /// <summary>
        /// A closed window cannot be shown again: the next queued customer builds a new one.
        /// </summary>
        private void _teamChatTextNotifyWin_Closed(object sender, EventArgs e)
        {
            _teamChatTextNotifyWin = null;
        }

        private void ChatTextNotifyWindow_ShowChatClicked(object sender, EventArgs e)
        {
            var notifyWindow = (ChatTextNotifyWindow)sender;
            chatBor_MouseLeftButtonDown(chatBor, new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left));
            _chatListControl.TrySelectedChat(notifyWindow.ToUserId);
            this.WindowState = WindowState.Normal;
            this.Topmost = true;
            this.Topmost = false;
        }

        private void TextChatTextNotifyWindow_ShowChatClicked(object sender, EventArgs e)
        {
            var notifyWindow = (ChatTextNotifyWindow)sender;
            textChatBor_MouseLeftButtonDown(textChatBor, new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left));
            _textServiceListControl.TrySelectedChat(notifyWindow.ToUserId);
            this.WindowState = WindowState.Normal;
            this.Topmost = true;
            this.Topmost = false;
        }

        #endregion

        #region 菜单

        private void miSetting_Click(object sender, RoutedEventArgs e)
        {
            new SettingWindow(_maxConnection, _modifiable) { Owner = this }.ShowDialog();
        }

        private void miAbout_Click(object sender, RoutedEventArgs e)
        {
            new AboutWindow { Owner = this }.ShowDialog();
        }

        #endregion

        #region 外壳消息与关闭

        /// <summary>
        /// The shell (ShellMessageManager) finds this window by its title and hands messages over
        /// with WM_COPYDATA.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            m_Hwnd = new WindowInteropHelper(this).Handle;
            HwndSource.FromHwnd(m_Hwnd).AddHook(WndProc);
        }

        /// <summary>
        /// WM_COPYDATA: a chat message as JSON (ShowMessage), or a command line: "-s CRM ..." for
        /// the issue list, "-s WEB -m Search ..." for the knowledge search.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg != User32.WM_COPYDATA)
            {
                return IntPtr.Zero;
            }
            handled = true;
            try
            {
                var cds = (User32.CopyDataStruc)Marshal.PtrToStructure(lParam, typeof(User32.CopyDataStruc));
                string data = cds.lpData;
                if (string.IsNullOrWhiteSpace(data))
                {
                    return IntPtr.Zero;
                }
                if (data.TrimStart().StartsWith("{"))
                {
                    ShowMessage(data);
                    return IntPtr.Zero;
                }
                string source;
                if (CommandLine.Parse(data.Split(' ')).ArgPairs.TryGetValue("s", out source) && "CRM".Equals(source))
                {
                    CallIssueListWindows(data);
                }
                else
                {
                    CallKbWindows(data);
                }
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, "handle shell message error.", ex);
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Staff are shown what closing ends (file transfers, remote sessions) and may stay; their
        /// chats are then ended. Once closing, the timers, handlers, notices and the remote
        /// window go.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (!_isClosing && ChatConst.CurrentUserIsStaff)
            {
                string tip = GetCloseWindowTipMessage(string.Empty);
                if (!string.IsNullOrWhiteSpace(tip)
                    && ScpMessageBox.Show(this, tip + (TryFindResource("CloseChatWarning") as string), TryFindResource("Warning") as string, ScpMessageButtonType.OkCancel, MessageBoxImage.Question) != MessageBoxResult.OK)
                {
                    e.Cancel = true;
                    return;
                }
                CloseChat();
            }
            base.OnClosing(e);
            if (e.Cancel)
            {
                return;
            }
            _isClosing = true;
            DisposeTimer();
            DisposeEventHandler();
            foreach (var notifyWindow in _popMessageDic.Values)
            {
                notifyWindow.Close();
            }
            _popMessageDic.Clear();
            if (_remoteVNC != null)
            {
                _remoteVNC.ForceClose();
            }
        }

        #endregion
    }
}
