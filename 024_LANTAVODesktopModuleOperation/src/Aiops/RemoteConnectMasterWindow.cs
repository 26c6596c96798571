namespace LANTAVO.Desktop.Module.Operation.Aiops
{
    using LANTAVO.Desktop.Components.Core.Control;
    using LANTAVO.Desktop.Components.IM;
    using LANTAVO.Desktop.Core.Session;
    using LANTAVO.Desktop.MessageCenter;
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Threading;

    /// <summary>
    /// RemoteConnectMasterWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RemoteConnectMasterWindow
    {
        public static readonly DependencyProperty IsConnectingProperty = DependencyProperty.Register("IsConnecting", typeof(bool), typeof(RemoteConnectMasterWindow),
            new PropertyMetadata(false));

        public static readonly DependencyProperty RemoteSettingOpenProperty =
            DependencyProperty.Register(
                "RemoteSettingOpen", typeof(bool), typeof(RemoteConnectMasterWindow), new PropertyMetadata(false));

        public static readonly DependencyProperty IsNobodyProperty =
            DependencyProperty.Register("IsNobody", typeof(bool), typeof(RemoteConnectMasterWindow), new PropertyMetadata(false));

        #region Property

        public bool IsConnecting
        {
            get { return (bool)this.GetValue(IsConnectingProperty); }
            set { base.SetValue(IsConnectingProperty, value); }
        }

        public bool RemoteSettingOpen
        {
            get { return (bool)this.GetValue(RemoteSettingOpenProperty); }
            // The extra 175 pixels of width (515 against 340) make room for the settings column,
            // which is shown only while this is true.
            set
            {
                base.SetValue(RemoteSettingOpenProperty, value);

                if (value)
                {
                    this.Width = 515;
                }
                else
                {
                    this.Width = 340;
                }
            }
        }

        public bool IsNobody
        {
            get { return (bool)this.GetValue(IsNobodyProperty); }
            private set
            {
                base.SetValue(IsNobodyProperty, value);
                // Unattended devices get 60 extra pixels of height for the password box.
                this.Height = value ? 400 : 340;
            }
        }

        public string ControlledUserId { get; private set; }
        public string ControlledResourceKey { get; private set; }
        public UserChatRecord CurrentUserChatRecord { get; private set; }

        private IMessageCenterService MessageCenterSrv
        {
            get
            {
                if (this._messageCenterSrv == null)
                {
                    var proxy = ShellMessageManager.GetInstance(this, "scp_session")
                        .MessageCenterService;

                    // Removing before adding keeps exactly one subscription even if the proxy
                    // already held this handler, so each notice is handled once per window.
                    proxy.SpecialHandle -= MessageCenterSrv_SpecialHandle;
                    proxy.SpecialHandle += MessageCenterSrv_SpecialHandle;
                    this._messageCenterSrv = proxy;
                }

                return this._messageCenterSrv;
            }
        }
        #endregion

        #region Fields
        /// <summary>
        /// -1 means no countdown is running.
        /// </summary>
        private double _currentSecond = -1;
        private const double REMOTE_BUTTON_CONTROL_SECOND = 60;
        private DispatcherTimer _remoteButtonControlTimer;
        private IMessageCenterService _messageCenterSrv;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        private RemoteConnectMasterWindow()
        {
            this.InitializeComponent();
        }

        public RemoteConnectMasterWindow(
            string displayName, string userName, string lantavoAccount, string controlledUserId, string controlledResourceKey, bool isNobody)
            : this()
        {
            this.txtDeviceName.Text = displayName;
            this.txtLantavoAccount.Text = lantavoAccount;
            this.ControlledUserId = controlledUserId;
            this.ControlledResourceKey = controlledResourceKey;
            this.IsNobody = isNobody;

            var session = UserSession.Current;
            ChatConst.CurrentUser = session;
            // Record from this user and device to the controlled user and resource; the new
            // ApplyId gives this request its own identifier.
            var cr = new UserChatRecord(session.UserId, session.DeviceId, controlledUserId, controlledResourceKey,
                false, true, false);

            cr.ApplyId = Guid.NewGuid().ToString("N");
            cr.ReceiverInfo = new LANTAVO.Desktop.RestfulService.Account.UserInfo
            {
                UserName = userName,
                Name = userName
            };

            // The settings control and the window share one record, so a password or status set on
            // it is seen by both.
            this.rmcSetting.UserChatRecord
                = this.CurrentUserChatRecord
                = cr;
        }

        #region Events

        private void _this_Loaded(object sender, RoutedEventArgs e)
        {
            // The window shows no subtitle.
            base.SubTitle = string.Empty;
        }

        private void _this_Closing(object sender, CancelEventArgs e)
        {
            //在远程连接中关闭窗口，需用户确认
            if (this.IsConnecting
                && ScpMessageBox.Show2(this.TryFindResource("RemoteControlWindowCloseTip") as string,
                    this.TryFindResource("RemoteControlWindowCloseTipTitle") as string,
                    ScpMessageButtonType.OkCancel,
                    img: MessageBoxImage.Question) != MessageBoxResult.OK)
            {
                e.Cancel = true;
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // Closing while connected ends the remote session without a further prompt; the
            // Closing handler has already asked the user to confirm.
            if (this.IsConnecting)
            {
                this.IsConnecting = false;
                this.rmcSetting.CloseWithoutTip(true);
            }

            base.OnClosed(e);

            var timer = this._remoteButtonControlTimer;
            if (timer != null)
                timer.Stop();

            // The record is cleared before it is disposed so IsSelfMessage, which reads
            // CurrentUserChatRecord, sees null rather than a disposed record.
            var cr = this.CurrentUserChatRecord;
            if (cr != null)
            {
                this.CurrentUserChatRecord = null;
                cr.Dispose();
            }

            // Reading MessageCenterSrv here creates the proxy if it was never used, so this
            // unsubscribe always has a target; without it the proxy would keep the closed window
            // alive and keep calling into it.
            this.MessageCenterSrv.SpecialHandle -= MessageCenterSrv_SpecialHandle;
        }

        private void txbSettingConnectParams_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.RemoteSettingOpen = !this.RemoteSettingOpen;
        }

        private void btnStartRemoteConnect_Click(object sender, RoutedEventArgs e)
        {
            // The button is disabled first so a double click cannot send two requests; every
            // failure path below must call ResetButtonStatus to enable it again.
            this.btnStartRemoteConnect.IsEnabled = false;
            var nobodyPassword = this.pwbRemoteNobodyPassword.Password;
            // Unattended devices need a wake-up password; for other devices the password box is
            // hidden and its value is not used.
            if (this.IsNobody)
            {
                //远程唤醒密码
                if (string.IsNullOrEmpty(nobodyPassword))
                {
                    this.ResetButtonStatus();
                    ScpMessageBox.Show(this.TryFindResource("PleaseInputPassword") as string,
                        MessageBoxImage.Exclamation);
                    return;
                }

                // The password is stored on the record before the request message is built from
                // that record.
                this.CurrentUserChatRecord.RemoteCode = nobodyPassword;
            }

            if (!this.CreateAndSendRemoteMessage())
            {
                this.ResetButtonStatus();
                return;
            }

            this.StartRemoteButtonControl();
        }

        private void StartRemoteButtonControl()
        {
            this._currentSecond = REMOTE_BUTTON_CONTROL_SECOND;
            var timer = this._remoteButtonControlTimer;
            if (timer == null)
            {
                // One timer is created lazily and reused across requests; later calls only reset
                // _currentSecond to 60 and restart it, so repeated clicks never stack extra tick
                // handlers.
                timer = new DispatcherTimer(
                    TimeSpan.FromSeconds(1),
                    DispatcherPriority.Background,
                    (s, e) =>
                    {
                        var st = s as DispatcherTimer;
                        if (st == null) return;
                        var currentSecond = this._currentSecond;
                        // Counts down from 60 once per second; the button shows the waiting text
                        // plus the remaining seconds (59, 58, ... 0). When the count reaches 0 the
                        // next tick restores the start button, and since Start is not called again
                        // from this branch the countdown ends.
                        if (currentSecond > 0)
                        {
                            currentSecond = (this._currentSecond -= 1);
                            this.btnStartRemoteConnect.Content =
                                (this.TryFindResource("WaitingRemoteConnect") as string) + currentSecond;
                            st.Start();
                        }
                        else
                        {
                            st.Stop();
                            this.ResetButtonStatus();
                        }
                    }, this.Dispatcher);
                this._remoteButtonControlTimer = timer;
            }

            timer.Start();
        }

        private void StopRemoteButtonControl()
        {
            var t = this._remoteButtonControlTimer;
            if (t == null) return;
            // Setting -1 makes any tick still queued take the reset branch instead of counting,
            // even if it arrives after Stop.
            this._currentSecond = -1;
            t.Stop();
            this.ResetButtonStatus();
        }

        private void ResetButtonStatus()
        {
            this.btnStartRemoteConnect.IsEnabled = true;
            this.btnStartRemoteConnect.SetResourceReference(ContentProperty, "StartRemoteConnect");
        }

        private bool CreateAndSendRemoteMessage()
        {
            var myNickName = UserSession.Current.UserNickName;
            var userChatRecord = this.CurrentUserChatRecord;

            // Refreshes the controlled user's status on the record before the request is built
            // from it.
            userChatRecord.CheckUserStatusCore();

            RemoteMessage mes;
            string error;
            if (!RemoteMessageHelper.TryCreateRequestRemoteMessage(
                    userChatRecord,
                    myNickName, ChatSourceType.MIS_REMOTE, out mes, out error,
                    this.IsNobody, true))
            {
                ScpMessageBox.Show(error, MessageBoxImage.Exclamation);
                return false;
            }

            if (!this.MessageCenterSrv.SendMessage(mes, ESMessageType.Remote, RequestType.Message))
            {
                ScpMessageBox.Show(this.TryFindResource("NotConnectRemoteSendFail") as string,
                    MessageBoxImage.Exclamation);
                return false;
            }

            return true;
        }

        private void btnEndRemoteConnect_Click(object sender, RoutedEventArgs e)
        {
            this.rmcSetting.CloseWithoutTip(true);
            // IsConnecting is cleared here only if the manager control reports the link is already
            // down; otherwise the later disconnect notice clears it.
            if (this.IsConnecting
                && !this.rmcSetting.GetRemoteIsConnect())
                this.IsConnecting = false;
            this.StopRemoteButtonControl();
        }

        #region WebSocket/RabbitMQ Callback

        /// <summary>
        /// Notices arrive from the WebSocket/RabbitMQ callback off the UI thread, so every change
        /// to dependency properties or controls is marshalled through Dispatcher.Invoke.
        /// </summary>
        private void MessageCenterSrv_SpecialHandle(object sender, SpecialEventArgs e)
        {
            object obj;
            RemoteMessage mes;

            switch (e.Type)
            {
                #region 判断远程接入成功 MISRemoteMasterConnected

                case "MISRemoteMasterConnected":
                    this.Dispatcher.Invoke(new System.Action(
                        () =>
                        {
                            this.IsConnecting = true;
                            this.StopRemoteButtonControl();
                        }));
                    return;

                #endregion

                #region 判断远程断开 MISRemoteMasterDisconnected

                case "MISRemoteMasterDisconnected":
                    if (!e.ParamsDic.TryGetValue("remoteMessage", out obj)) return;
                    mes = obj as RemoteMessage;
                    if (mes == null)
                        return;

                    this.Dispatcher.Invoke(new System.Action(
                        () =>
                        {
                            this.IsConnecting = false;
                            this.StopRemoteButtonControl();
                        }));
                    return;

                #endregion

                #region 被控端拒绝远程请求 MISRemoteRefused

                case "MISRemoteRefused":
                    if (!e.ParamsDic.TryGetValue("remoteMessage", out obj))
                        return;
                    mes = obj as RemoteMessage;
                    if (mes == null)
                        return;

                    // A refusal carrying this window's own sender id and resource key is ignored,
                    // so only refusals from the other side stop the countdown and show an error.
                    if (this.IsSelfMessage(mes))
                        return;

                    this.Dispatcher.Invoke(new System.Action(
                        () =>
                        {
                            // DisplayMessageCode is treated as a resource key; if it is blank or
                            // names no string resource, the raw Content of the message is shown
                            // instead.
                            var msg = mes.DisplayMessageCode;
                            if (string.IsNullOrWhiteSpace(msg)
                                || string.IsNullOrWhiteSpace(msg
                                    = this.TryFindResource(msg) as string))
                            {
                                msg = mes.Content;
                            }

                            this.StopRemoteButtonControl();
                            ScpMessageBox.Show2(msg, this.Title,
                                ScpMessageButtonType.Ok,
                                img: MessageBoxImage.Error);
                        }));
                    return;

                #endregion
            }
        }

        #endregion

        private bool IsSelfMessage(MessageBase mes)
        {
            if (mes == null) return false;

            var userChatRecord = this.CurrentUserChatRecord;
            if (userChatRecord == null) return false;

            if (userChatRecord.FromUserId != mes.FromUserId) return false;
            if (userChatRecord.FromUserResourceKey != mes.FromUserResourceKey) return false;

            return true;
        }
        #endregion
    }
}
