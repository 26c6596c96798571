/*
 * Builds the client's main chat window and, once it has loaded, decides which service tabs and
 * list controls the signed-in user gets. The constructor loads translated resources, hides every
 * tab and hooks the Loaded handler. MainWindow_Loaded then reads the user session for SessionKey,
 * works out roles, and takes one of three paths: default account, customer (non-staff) or staff.
 * Session-wide results go into the static ChatConst and into ApplicationContext.Current for other
 * code to read. Services are created lazily by properties on first use, and the message center
 * takes its session key from ChatConst at that moment, so the order of steps in MainWindow_Loaded
 * matters.
 */
using LANTAVO.Common;
using LANTAVO.Common.Command;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Components.IM;
using LANTAVO.Desktop.Components.Notify;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.Core.Services.Process;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Desktop.MessageCenter.Implement;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Account.Implement;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.RestfulService.KnowledgeBase;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace LANTAVO.Desktop.Client.IM
{
    public partial class ChatMainWindow : WindowBase
    {
        #region Const Variables

        /// <summary>
        /// Executable and library file names held as fixed strings, so each name is written in one
        /// place.
        /// </summary>
        const string QRYISSUE_EXE = "SCP.Desktop.Web.exe";
        const string DOWNLOAD_EXE = "LANTAVO.Desktop.Client.Downloader.exe";
        const string CLOUDDRIVE_EXE = "LANTAVO.Desktop.Client.CloudDrive.exe";
        const string SEARCH_EXE = "LANTAVO.Desktop.Client.Search.exe";

        const string LOG_NAME = "ChatMainWindow";
        const string ZENTAOISSUE_EXE = "SCP.Desktop.ZenTaoIssue.exe";

        const string NWDLL = "nw.dll";

        #endregion

        #region Private Objects
        CommandArgs _args;
        IntPtr m_Hwnd;

        IMessageCenterService _messageCenterService;
        ITextCustomerService _textCustomerSrv;

        // 佔存儲被遮蔽隱藏的彈窗Window
        ConcurrentDictionary<string, ChatTextNotifyWindow> _popMessageDic = new ConcurrentDictionary<string, ChatTextNotifyWindow>();

        /// <summary>
        /// Left null here; the RemoteVNC property creates it on first read.
        /// </summary>
        RemoteVNC _remoteVNC;
        bool _isRemoteVNCClick = false;
        /// <summary>
        /// Starts as "N"; for staff it is overwritten from the service-group response in
        /// MainWindow_Loaded, but only after that asynchronous request returns a non-null result.
        /// </summary>
        string _modifiable = "N";

        ChatListControl _chatListControl;
        UserListControl _userListControl;
        RemoteConnectControl _remoteConnectControl;
        TextServiceListControl _textServiceListControl;
        WebServiceListControl _webServiceListControl;
        IssueListControl _issueListControl;

        Timer _timer;
        /// <summary>
        /// Of these timers, the staff branch of MainWindow_Loaded starts _releaseNumberTimer.
        /// </summary>
        Timer _releaseNumberTimer;
        System.Timers.Timer _contractCheckTimer;
        System.Timers.Timer _chatTextPromptSettingTimer;
        bool _isGetChatTextPromptSetting = false;
        /// <summary>
        /// Set to DateTime.Today, the date with no time part, when a staff user loads.
        /// </summary>
        DateTime _toDayValue;
        /// <summary>
        /// Notification counts by kind (team, exclusive, web); the staff branch of
        /// MainWindow_Loaded resets all three to 0.
        /// </summary>
        int _teamNotifyNumberCount;
        int _exclusiveNotifyNumberCount;
        int _webNotifyNumberCount;

        IKnowledgeBaseService _knowledgeBaseSrv;

        KnowledgeSearchCore knowledgeSearchCore = new KnowledgeSearchCore();

        bool _autoRun = true;
        bool _currentServiceStatus = true;
        /// <summary>
        /// True only for a user with a staff role who is not a default account; see
        /// MainWindow_Loaded.
        /// </summary>
        bool _isStaff;
        bool _isDefaultAccount;
        bool _isShowTip;

        /// <summary>
        /// The staff's maximum connections, from its service group.
        /// </summary>
        int _maxConnection = 0; //最大连接数

        /// <summary>
        /// Alpha 0 makes this brush fully transparent, so a tab using it shows whatever is behind
        /// it; the three brushes after it are opaque (alpha 255).
        /// </summary>
        System.Windows.Media.SolidColorBrush _generalBackground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 255, 255, 255));
        System.Windows.Media.SolidColorBrush _highlightBackground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 166, 97, 42));
        System.Windows.Media.SolidColorBrush _selectedBackground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 109, 127, 251));
        System.Windows.Media.SolidColorBrush _mouseEnterBackground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 89, 77, 156));

        /// <summary>
        /// Three more opaque brushes; the first uses the same color values as _selectedBackground.
        /// </summary>
        System.Windows.Media.SolidColorBrush _startServiceBackground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 109, 127, 251));
        System.Windows.Media.SolidColorBrush _connectOpenfireStatusBackground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 240, 122, 35));
        System.Windows.Media.SolidColorBrush _stopServiceBackground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 128, 128, 128));

        /// <summary>
        /// Pairs a tab Border with a DispatcherTimer; ConcurrentDictionary lets more than one
        /// thread read and change it.
        /// </summary>
        ConcurrentDictionary<Border, DispatcherTimer> _flashTab = new ConcurrentDictionary<Border, DispatcherTimer>();
        /// <summary>
        /// 待接受请求
        /// </summary>
        List<TeamChatNotifyInfo> _waitTakeOverList = new List<TeamChatNotifyInfo>();

        bool _isScreenshot;
        bool _isCheckingContract;
        bool _isClosing;
        int n_index;
        double n_height;
        int getTargetErrorCount;
        int getTargetCount;
        bool _initializedScrollingTextControl;
        DispatcherTimer _updateTimer;

        Storyboard _storyboard_imgs = new Storyboard();
        DoubleAnimationUsingKeyFrames _horseRaceLampAnimation = new DoubleAnimationUsingKeyFrames();
        List<string> _caseTargetList = new List<string>();
        #endregion

        /// <summary>
        /// A plain public delegate field, not an event, so outside code can assign it as well as
        /// add handlers to it.
        /// </summary>
        public EventHandler LanguageChanged;

        #region Constructor

        /// <summary>
        /// Chains with an empty session key; MainWindow_Loaded treats an empty key as a login
        /// error, shows LoginError and kills the process.
        /// </summary>
        public ChatMainWindow()
            : this(string.Empty)
        {
        }

        /// <summary>
        /// Only loads language, builds the XAML and hooks handlers; all session and role work waits
        /// for MainWindow_Loaded.
        /// </summary>
        public ChatMainWindow(string sessionKey)
        {
            // Staff take the culture from the command-line args and session key, other users from
            // UserSession.Current.Language. ChatConst.CurrentUserIsStaff is read before this
            // window's Loaded handler assigns it, so it holds whatever was assigned before this
            // constructor ran.
            string culture = GetConfigLanguage(App.My_CommandArg, sessionKey);
            if (!ChatConst.CurrentUserIsStaff)
            {
                culture = UserSession.Current.Language;
            }
            // Resources for the listed assemblies are loaded before InitializeComponent, so XAML
            // resource lookups and the TryFindResource calls after it can find the translated
            // strings.
            LoadLanguageHelper.TryLoadCurrentLanguage(culture,
                new string[] {
                    "LANTAVO.Desktop.RestfulService",
                    "LANTAVO.Desktop.WPF.Utility",
                    "LANTAVO.Desktop.Core",
                    "LANTAVO.Desktop.MessageCenter",
                    "LANTAVO.Desktop.Client.Issue",
                    "LANTAVO.Desktop.Components.Core",
                    "LANTAVO.Desktop.Components.Common",
                    "LANTAVO.Desktop.Components.IM",
                    "LANTAVO.Desktop.Components.Notify",
                    "LANTAVO.Desktop.ExportExcel",
                    "LANTAVO.Desktop.Client.IM",
                    "LANTAVO.Desktop.Remote"
                });

            InitializeComponent();

            //隐藏所有的方法
            HiddenAllFunction();

            // Loaded carries all setup; StateChanged fires when the window is minimized, maximized
            // or restored.
            this.Loaded += new RoutedEventHandler(MainWindow_Loaded);
            this.StateChanged += new EventHandler(MainWindow_StateChanged);

            //initialization

            onlineText.Text = TryFindResource("StopService") as string;

            _esCloudDateTimeSrv = EsCloudDateTimeService.Instence();

            // SessionKey has to be set before Loaded fires, because MainWindow_Loaded uses it to
            // find the user session.
            SessionKey = sessionKey; ;
        }

        #endregion

        #region UI Properties

        /// <summary>
        /// Creates the RemoteVNC object on first read and returns that same object afterwards.
        /// </summary>
        private RemoteVNC RemoteVNC
        {
            get
            {
                if (this._remoteVNC == null)
                {
                    this._remoteVNC = new RemoteVNC();
                }

                return this._remoteVNC;
            }
        }

        /// <summary>
        /// Built on first read with whatever ChatConst.SessionKey holds at that moment; in
        /// MainWindow_Loaded the first read comes right after the key is stored.
        /// </summary>
        private IMessageCenterService MessageCenterService
        {
            get
            {
                if (_messageCenterService == null)
                {
                    _messageCenterService = new MessageCenterServiceBase(ChatConst.SessionKey);
                }

                return _messageCenterService;
            }
        }

        /// <summary>
        /// Setting the current value does nothing. Setting true while the message center is offline
        /// first calls ConnectOpenfireCore, then SetServiceStatus(true); setting false only calls
        /// SetServiceStatus(false), with no disconnect here.
        /// </summary>
        private bool CurrentServiceStatus
        {
            get
            {
                return _currentServiceStatus;
            }
            set
            {
                if (_currentServiceStatus == value)
                {
                    return;
                }
                _currentServiceStatus = value;

                if (value)
                {
                    var selectedMC = MessageCenterService;
                    if (!selectedMC.IsOnline)
                    {
                        this.ConnectOpenfireCore(ChatConst.CurrentUser, selectedMC, null, true);
                    }
                }
                this.SetServiceStatus(value);
            }
        }

        /// <summary>
        /// get or set service request IsService
        /// </summary>
        private bool IsService { get; set; }

        private string _userId;
        /// <summary>
        /// Reads ApplicationContext.Current.UserId until it gets a non-blank value, then keeps it;
        /// a blank result is fetched again on the next read.
        /// </summary>
        private string UserId
        {
            get
            {
                if (string.IsNullOrWhiteSpace(this._userId))
                {
                    this._userId = ApplicationContext.Current.UserId;
                }

                return this._userId;
            }
        }

        private string _userName;
        /// <summary>
        /// Also needs UserBasicInfo to be set; until both hold, it returns the cached value, which
        /// may be null.
        /// </summary>
        private string UserName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(this._userName) && ApplicationContext.Current.UserBasicInfo != null)
                {
                    this._userName = ApplicationContext.Current.UserBasicInfo.NickName;
                }

                return this._userName;
            }
        }

        private string _accessToken;
        /// <summary>
        /// The token is cached once non-blank, so a later change of
        /// ApplicationContext.Current.AccessToken is not picked up by this property.
        /// </summary>
        private string AccessToken
        {
            get
            {
                if (string.IsNullOrWhiteSpace(this._accessToken))
                {
                    this._accessToken = ApplicationContext.Current.AccessToken;
                }

                return this._accessToken;
            }
        }

        private Border _currentSelectTab;

        public string SessionKey
        {
            get;
            set;
        }
        #endregion

        private HotKey _hotKey;

        EsCloudDateTimeService _esCloudDateTimeSrv;

        ISubProcessService _subProcessSrv;
        /// <summary>
        /// Caches SubProcessService.Instance on first read.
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

        private IUserService _userSrv;
        /// <summary>
        /// UserSrv, IssueSrv, TextCustomerSrv and ZentelixShellConfigSrv each create their service
        /// with new on first read and reuse it after that.
        /// </summary>
        private IUserService UserSrv
        {
            get
            {
                if (_userSrv == null)
                {
                    _userSrv = new UserService();
                }
                return _userSrv;
            }
        }

        private IIssueService _issueSrv;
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

        private ITextCustomerService TextCustomerSrv
        {
            get
            {
                if (_textCustomerSrv == null)
                {
                    _textCustomerSrv = new TextCustomerService();
                }
                return _textCustomerSrv;
            }
        }

        private LANTAVO.Desktop.Core.Configuration.IZentelixShellConfigService _zentelixShellConfigSrv;

        private LANTAVO.Desktop.Core.Configuration.IZentelixShellConfigService ZentelixShellConfigSrv
        {
            get
            {
                if (_zentelixShellConfigSrv == null)
                {
                    _zentelixShellConfigSrv = new LANTAVO.Desktop.Core.Configuration.ZentelixShellConfigService();
                }

                return _zentelixShellConfigSrv;
            }
        }

        /// <summary>
        /// Created only in the staff branch of MainWindow_Loaded; for other users it stays null.
        /// </summary>
        TeamChatTextNotifyWindow _teamChatTextNotifyWin;

        /// <summary>
        /// Collapses both user images, every tab border, the me menu, product switch and
        /// case-target panel, so MainWindow_Loaded starts from an empty bar and makes visible only
        /// what the user's path allows.
        /// </summary>
        private void HiddenAllFunction()
        {
            //隐藏所有的方法
            atatarImage.Visibility = System.Windows.Visibility.Collapsed;
            userImage.Visibility = System.Windows.Visibility.Collapsed;

            onlineBor.Visibility = System.Windows.Visibility.Collapsed;
            chatBor.Visibility = System.Windows.Visibility.Collapsed;
            textChatBor.Visibility = System.Windows.Visibility.Collapsed;
            webChatBor.Visibility = System.Windows.Visibility.Collapsed;
            usersBor.Visibility = System.Windows.Visibility.Collapsed;
            issueBor.Visibility = System.Windows.Visibility.Collapsed;
            remoteBor.Visibility = System.Windows.Visibility.Collapsed;
            searchBor.Visibility = System.Windows.Visibility.Collapsed;
            driveBor.Visibility = System.Windows.Visibility.Collapsed;
            meMenuPart.Visibility = System.Windows.Visibility.Collapsed;
            borderProductSwitch.Visibility = System.Windows.Visibility.Collapsed;
            spCaseTarget.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Resolves the user from SessionKey, sets roles and shared state, then picks a setup for a
        /// default account, a customer or a staff member; every path except the login-error exit
        /// ends by registering the Ctrl+Alt+X hotkey with OnHotKeyHandler.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            App.MainWindow = this;
            // GetArgs may return null; a new empty ParamsContext is used instead, so later checks
            // such as args.IsOwner need no null test.
            var args = GetArgs();
            if (args == null)
            {
                args = new ParamsContext();
            }

            var currentUser = UserSession.GetCurrent(SessionKey);
            var sessionKey = SessionKey;
            string userId;
            string accessToken;
            // The assignment inside the condition captures the user id. If the key or the id is
            // empty, the user sees LoginError and the current process is killed, so nothing after
            // this runs.
            if (string.IsNullOrEmpty(sessionKey) || string.IsNullOrEmpty(userId = currentUser.UserId))
            {
                ScpMessageBox.Show(TryFindResource("LoginError") as string, MessageBoxImage.Error);
                Process.GetCurrentProcess().Kill();
                return;
            }
            // These statics are set before the first MessageCenterService read, which builds the
            // message center from ChatConst.SessionKey.
            ChatConst.CurrentUser = currentUser;
            ChatConst.SessionKey = sessionKey;
            accessToken = currentUser.AccessToken;
            var roles = RolesUtils.GetUserRole(userId, accessToken);
            // Only under the session key "scp_session" does the role list pass through
            // RolesUtils.FilterStaffRole before the staff checks.
            if ("scp_session".Equals(sessionKey))
            {
                roles = RolesUtils.FilterStaffRole(roles);
            }
            //判斷當前登錄的賬號是否為默認賬號
            _isDefaultAccount = currentUser.UserName == currentUser.ServiceCode || string.IsNullOrWhiteSpace(currentUser.UserName);

            //判斷當前登錄賬號為默認賬號時也需要判斷是否能夠被指派案件,默認為false,不能被指派案件
            _isStaff = RolesUtils.CheckIsStaff(roles) && !this._isDefaultAccount;
            // Example: UserName "A100" with ServiceCode "A100", or a blank UserName, marks a
            // default account, and _isStaff is then false even with a staff role; supervisor
            // status also needs _isStaff to be true.
            ChatConst.CurrentUserIsStaff = _isStaff;
            ChatConst.CurrentUserIsStaffSupervisor = this._isStaff && RolesUtils.CheckIsStaffSupervisor(roles);
            var userNickName = currentUser.UserNickName;
            // One chained assignment puts the nickname into both the status text and its tooltip.
            this.statusText.ToolTip = (this.statusText.Text = userNickName);
            ApplicationContext appContext = ApplicationContext.Current;
            appContext.UserId = userId;
            // Chained assignment stores the session's CustomerBasicInfo in the context and keeps
            // it locally for the product lookups below.
            var customerBasicInfo = appContext.CustomerBasicInfo = currentUser.CustomerBasicInfo;
            // An existing UserBasicInfo is kept; a new one is built from the session fields only
            // when none is set.
            if (appContext.UserBasicInfo == null)
            {
                appContext.UserBasicInfo = new Domain.Model.UserBasicInfo()
                {
                    UserId = userId,
                    UserName = currentUser.UserName,
                    NickName = userNickName,
                    Mail = currentUser.UserMail,
                    Cellphone = currentUser.UserCellPhone
                };
            }
            this.SetProductValue();

            #region openfire login
            // This first read creates the message center with the session key stored just above.
            var selectedMC = this.MessageCenterService;

            // Announcement and DmpPlan display handlers are hooked for every user type, before the
            // role split.
            selectedMC.AnnouncementMessageDisplayed += new EventHandler<MessageDisplayedEventArgs>(MessageCenterService_AnnouncementMessageDisplayed);
            selectedMC.DmpPlanMessageDisplayed += new EventHandler<MessageDisplayedEventArgs>(MessageCenterService_DmpPlanMessageDisplayed);

            var isCNArea = currentUser.IsCNArea;
            this.ChangeFunction(currentUser, selectedMC, true);

            #endregion
            // Default accounts get only the chat tab and a chat list without staff mode, then
            // return, skipping the service lookup, contract check and staff setup.
            if (this._isDefaultAccount)
            {
                userImage.Visibility = System.Windows.Visibility.Visible;
                chatBor.Visibility = System.Windows.Visibility.Visible;
                this._currentSelectTab = chatBor;
                var chatListControl = GetChatListControl(selectedMC, this, args, false);
                ChangeCurrentControl(chatListControl);
                _hotKey = new HotKey(System.Windows.Input.Key.X, KeyModifier.Ctrl | KeyModifier.Alt, OnHotKeyHandler, true);
                return;
            }
            else if (!_isStaff)
            {
                // Customer path: the product's service setup decides which of the chat and text
                // tabs appear and which list control is shown first.
                ReleaseOldVirtualHelper.CheckAndReleaseOldVirtual();
                userImage.Visibility = System.Windows.Visibility.Visible;
                miNewBug.Visibility = System.Windows.Visibility.Collapsed;
                // A "DmpPlan" source hands setup to DmpPlan_InitLoaded and returns, skipping the
                // service-staff lookup and the contract check timer.
                if (args != null && args.ImSource != null && "DmpPlan".Equals(args.ImSource))
                {
                    DmpPlan_InitLoaded(args, selectedMC);
                    _hotKey = new HotKey(System.Windows.Input.Key.X, KeyModifier.Ctrl | KeyModifier.Alt, OnHotKeyHandler, true);
                    return;
                }
                var product = customerBasicInfo.ProductInfo;
                // The response's robot, owner-service, text-service and e-learning values are
                // copied into ChatConst for the rest of the client.
                var serviceStaffResponse = this.GetServiceStaffInfo(userId, accessToken, product.ProductCode, currentUser.ServiceRegion);
                var hasRobot = serviceStaffResponse.HasRobotTextService;
                ChatConst.HasRobot = hasRobot;
                var hasRobotText = hasRobot;
                // IsRobotWhitelist is reset before GetRobotAw and the turn-chat lookups run;
                // IsShowRobot is forced off when there is no robot and otherwise keeps its earlier
                // value.
                ChatConst.IsRobotWhitelist = false;
                GetRobotAw();
                GetTurnChatServiceCount();
                GetTurnChatServiceKeyWords();
                if (!hasRobot)
                {
                    ChatConst.IsShowRobot = false;
                }
                var hasOwnerService = serviceStaffResponse.HasOwnerService;
                ChatConst.HasOwnerService = hasOwnerService;
                var hasTextService = serviceStaffResponse.HasTextService;
                ChatConst.HasTextService = hasTextService;
                ChatConst.ELerningName = serviceStaffResponse.ELearningName;
                // With owner service, three cases follow: robot shown, a direct chat with the
                // assigned staff for a non-contact client, or a plain chat tab for an owner
                // contact client outside the CN area. A contact client in the CN area, or one that
                // is not the owner, gets no list control here.
                if (hasOwnerService)
                {
                    chatBor.Visibility = System.Windows.Visibility.Visible;
                    this._currentSelectTab = chatBor;
                    var staffUserInfo = serviceStaffResponse.StaffUserInfo;
                    ChatConst.OwnerServiceStaffUserInfo = staffUserInfo;
                    ChatConst.OriginalStaffUserInfo = serviceStaffResponse.OriginalStaffUserInfo;
                    string staffId;
                    // The robot record gets the fixed id "smartrobot" and a new RobotSessionId, a
                    // GUID in "N" format (32 hex digits, no hyphens).
                    if (ChatConst.IsShowRobot)
                    {
                        var userInfo = new UserInfo();
                        var staffid = userInfo.UserId = "smartrobot";
                        userInfo.Name = string.Concat(product.ProductCategory, " ", TryFindResource("SmartService"));
                        var item = new UserChatRecord(userId, staffid, true)
                        {
                            RobotSessionId = Guid.NewGuid().ToString("N"),
                            ReceiverInfo = userInfo,
                            ServiceRegion = currentUser.ServiceRegion,
                            MachineRegion = currentUser.MachineRegion
                        };
                        args.StaffRecord = item;
                        var chatListControl = GetChatListControl(selectedMC, this, args, false);
                        ChangeCurrentControl(chatListControl);
                    }
                    else if (!args.IsContactClient)
                    {
                        // Needs a non-blank staff user id. If the staff's user info cannot be
                        // fetched, an empty UserInfo is used, so the Takeover record is still
                        // built; its new ApplyId is also passed to LoginOpenfire.
                        if (staffUserInfo != null && !string.IsNullOrWhiteSpace(staffId = staffUserInfo.UserId))
                        {
                            UserInfo toUserInfo;
                            if (!this.TryGetToUserInfo(staffId, accessToken, out toUserInfo))
                            {
                                toUserInfo = new UserInfo();
                            }

                            var item = new UserChatRecord(userId, staffId)
                            {
                                ApplyId = Guid.NewGuid().ToString("N"),
                                ReceiverInfo = toUserInfo,
                                ChatStatus = TextServiceStatus.Takeover,
                                ServiceRegion = currentUser.ServiceRegion,
                                MachineRegion = currentUser.MachineRegion
                            };
                            args.StaffRecord = item;
                            var chatListControl = GetChatListControl(selectedMC, this, args, false);
                            this.LoginOpenfire(currentUser, item.ApplyId);

                            ChangeCurrentControl(chatListControl);
                        }
                        else
                        {
                            // Without a staff user id the whole response is logged as JSON and the
                            // user is told; no list control is set on this path.
                            LogHelper.ExceptionLog(
                                "Chat",
                                "staffUserInfo is emtpy! response:" + JsonHelper.SerializeObject(serviceStaffResponse),
                                new StackTrace().ToString());
                            ScpMessageBox.Show(TryFindResource("StaffUserInfoIsEmpty") as string,
                                MessageBoxImage.Information);
                        }
                    }
                    else if (!isCNArea && args.IsOwner)
                    {
                        ChatConst.IsShowRobot = false;
                        chatBor.Visibility = System.Windows.Visibility.Visible;
                        chatBor.Margin = new Thickness(0, 30, 0, 0);
                        var chatListControl = GetChatListControl(selectedMC, this, args, false);
                        ChangeCurrentControl(chatListControl);
                        this._currentSelectTab = chatBor;
                        SelectPage(chatBor);
                        textChatBor.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
                else if (hasTextService)
                {
                    // Text service without owner service: the text tab is shown first and a record
                    // is prepared for the robot or for a human desk.
                    textChatBor.Visibility = System.Windows.Visibility.Visible;
                    this._currentSelectTab = textChatBor;
                    textChatBor.Margin = new Thickness(0, 30, 0, 0);

                    #region textContact

                    var textListControl = GetTextServiceListControl(selectedMC, this);
                    ChangeCurrentControl(textListControl);
                    SelectPage(textChatBor);
                    UserInfo userInfo = new UserInfo();
                    TextChatRecord item;
                    string staffid;

                    // With a robot the record uses the id "smartRobot" and a new "N"-format
                    // session id; that id differs in case from the owner-service robot id above.
                    if (hasRobotText)
                    {
                        ChatConst.IsShowRobot = true;
                        staffid = userInfo.UserId = "smartRobot";
                        userInfo.Name = string.Concat(product.ProductCategory, " ", TryFindResource("SmartService"));
                        item = new TextChatRecord(userId, staffid, true);
                        // The new record is handled through a UserChatRecord variable to set the
                        // fields both branches share.
                        UserChatRecord record = item;
                        record.RobotSessionId = Guid.NewGuid().ToString("N");
                        record.ReceiverInfo = userInfo;
                        record.ServiceRegion = currentUser.ServiceRegion;
                        record.MachineRegion = currentUser.MachineRegion;
                    }
                    else
                    {
                        // Without a robot the text record starts in WaitApply status, sent to a
                        // human desk, under the "noRobot" id.
                        staffid = userInfo.UserId = "noRobot";
                        userInfo.Name = product.ProductCategory + TryFindResource("ZentelixService");
                        item = new TextChatRecord(userId, staffid, true);
                        UserChatRecord record = item;
                        record.ChatStatus = TextServiceStatus.WaitApply;
                        record.ReceiverInfo = userInfo;
                        record.ServiceRegion = currentUser.ServiceRegion;
                        record.MachineRegion = currentUser.MachineRegion;
                    }
                    // A contact client gets no record created up front; otherwise the list opens
                    // with this record.
                    if (!args.IsContactClient)
                    {
                        textListControl.CreateChatRecord(item, true);
                    }
                    #endregion textContact

                    // In the CN area both tabs are shown: the chat list is loaded, then the text
                    // list is loaded and selected, and for an owner the chat list is loaded again
                    // and selected last.
                    if (isCNArea)
                    {
                        chatBor.Visibility = System.Windows.Visibility.Visible;
                        chatBor.Margin = new Thickness(0, 30, 0, 0);
                        textChatBor.Margin = new Thickness(0, 2, 0, 0);
                        this._currentSelectTab = textChatBor;
                        var chatListControl = GetChatListControl(selectedMC, this, args, false);
                        ChangeCurrentControl(chatListControl);

                        textListControl = GetTextServiceListControl(selectedMC, this);
                        ChangeCurrentControl(textListControl);
                        SelectPage(textChatBor);
                        if (args.IsOwner)
                        {
                            this._currentSelectTab = chatBor;
                            chatListControl = GetChatListControl(selectedMC, this, args, false);
                            ChangeCurrentControl(chatListControl);
                            SelectPage(chatBor);
                        }
                    }
                    //联络客户端
                    else if (args.IsContactClient && args.IsOwner)
                    {
                        ChatConst.IsShowRobot = false;
                        chatBor.Visibility = System.Windows.Visibility.Visible;
                        chatBor.Margin = new Thickness(0, 30, 0, 0);
                        var chatListControl = GetChatListControl(selectedMC, this, args, false);
                        ChangeCurrentControl(chatListControl);
                        this._currentSelectTab = chatBor;
                        SelectPage(chatBor);
                        textChatBor.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
                else if (!isCNArea && args.IsContactClient && args.IsOwner)
                {
                    // With neither owner nor text service, only an owner contact client outside
                    // the CN area gets the chat tab; other customers get no list control here.
                    ChatConst.IsShowRobot = false;
                    chatBor.Visibility = System.Windows.Visibility.Visible;
                    chatBor.Margin = new Thickness(0, 30, 0, 0);
                    var chatListControl = GetChatListControl(selectedMC, this, args, false);
                    ChangeCurrentControl(chatListControl);
                    this._currentSelectTab = chatBor;
                    SelectPage(chatBor);
                    textChatBor.Visibility = System.Windows.Visibility.Collapsed;
                }
                // Runs for every customer path that did not return early, including those that set
                // no list control.
                StartContractCheckTimer();
                OutOfDateInfo();
            }
            else
            {
                // Staff path: a team notify window is built with take-over and closed handlers
                // before any list or login work.
                this._teamChatTextNotifyWin = new TeamChatTextNotifyWindow(this);
                this._teamChatTextNotifyWin.TakeOverClicked += new EventHandler(TeamChatTextNotifyWin_TakeOverClicked);
                this._teamChatTextNotifyWin.Closed += new EventHandler(_teamChatTextNotifyWin_Closed);

                //未登錄在登錄openfire狀態前需要設置登錄openfire的標志位
                this.SetServiceStatus(true);
                atatarImage.Visibility = System.Windows.Visibility.Visible;

                //initialization
                this.Title = TryFindResource("ZentelixTitle") as string;

                // Passing _isStaff, true on this path, opens the chat list in staff mode.
                var selectedChatListControl = GetChatListControl(selectedMC, this, args, _isStaff);

                GetWebServiceListControl(selectedMC, this);

                // The user list is built only in the CN area; the web, text-service and issue
                // lists are built for every staff user.
                if (isCNArea)
                {
                    GetUserListControl();
                }

                GetTextServiceListControl(selectedMC, this, _isStaff);

                GetIssueListControl();

                // The prompt-setting timer is started and one fetch is also made right away, so
                // settings do not wait for the first tick.
                StartChatTextPromptSettingTimer();

                GetChatTextPromptSetting();

                //最大连接数（服务组）
                new WPF.Utility.AsyncRequestExecuter<RestfulService.Account.Model.ServiceGroupInfo>()
                    .ConfigureRequest(UserSrv.GetUserGroupInfoByUserId(accessToken, userId, customerBasicInfo.ProductInfo.ProductCode))
                    .UseResponseHander(res =>
                    {
                        // The response arrives asynchronously; until it does, _maxConnection stays
                        // 0 and _modifiable stays "N", and a null response leaves both unchanged.
                        if (res == null)
                            return;
                        _maxConnection = res.MaxConnection;
                        _modifiable = res.Modifiable;
                    })
                    .Execute();

                //openfire login
                selectedMC.StatusOnLine += new EventHandler(MessageCenterService_StatusOnLine);
                // The online, offline and connection-limit handlers are attached before
                // LoginOpenfire is called, so events raised by that login reach them.
                selectedMC.StatusOffLine += new EventHandler(MessageCenterService_StatusOffLine);

                //账号超出连接数
                selectedMC.ConnectionLimit += new EventHandler(MessageCenterService_ConnectionLimit);

                // Staff log in with an empty apply id, whereas the customer owner-service path
                // passes its record's new GUID.
                LoginOpenfire(currentUser, string.Empty);

                // The staff chat list is made current and chatBor becomes the selected tab.
                ChangeCurrentControl(selectedChatListControl);
                this._currentSelectTab = chatBor;

                // The first check runs after 3 * 1000 = 3000 ms and then every 10 * 60 * 1000 =
                // 600000 ms (10 minutes), on a thread-pool thread.
                _releaseNumberTimer = new Timer(CheckReleaseNumberCore, null, 3 * 1000, 10 * 60 * 1000);

                _toDayValue = DateTime.Today;

                // Counters start at 0 for this login, together with today's date captured above.
                _webNotifyNumberCount = 0;
                _teamNotifyNumberCount = 0;
                _exclusiveNotifyNumberCount = 0;
            }
            // Reached by the staff path and by customer paths that did not return early; the
            // default-account and DmpPlan paths register the same hotkey before returning.
            _hotKey = new HotKey(System.Windows.Input.Key.X, KeyModifier.Ctrl | KeyModifier.Alt, OnHotKeyHandler, true);
        }

    }
}
