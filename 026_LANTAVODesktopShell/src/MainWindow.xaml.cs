/*
 * Runs the shell's main window: a framed content area that switches between module pages, a tray
 * menu, and the login, logout and user-switch flows around them. Navigation goes through
 * NavigatePage, which asks RetrievePage for a freshly built page, while callers record the shown
 * module in _currentMudule. MainFrame_Navigated then wires login and logout handlers onto each new
 * profile page and refreshes adverts, the default product and the title. Login-type commands
 * report back through ModuleNavigateRequired, MessagePopupRequired and CommandExcecuted, which
 * marshal onto the dispatcher because they may be raised off the UI thread. LogoutCore is the
 * shared teardown for every logout path, and other processes reach the window through WndProc,
 * which CWindow_Loaded hooks once a window handle exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Windows.Navigation;
using System.Diagnostics;
using System.Runtime.InteropServices;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Shell.Commands;
using LANTAVO.Desktop.Core.Command;
using LANTAVO.Desktop.Components.Notify;
using LANTAVO.Desktop.Shell.Account.ESCloud;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Exceptions;
using LANTAVO.Desktop.Core.Services.Process;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Common;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.AioUser;
using LANTAVO.Desktop.RestfulService.Authentication;
using LANTAVO.Desktop.RestfulService.MutiServiceCode;
using LANTAVO.Desktop.RestfulService.Promotion;
using LANTAVO.Desktop.WPF.Utility;
using LANTAVO.Desktop.Components.Common;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Desktop.Communication;
using LANTAVO.Desktop.Integration;
using LANTAVO.Desktop.Module.Operation;
using System.Windows.Threading;
using LANTAVO.Desktop.Components.Core.UpdateVersionCheck;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using NativeMethods = LANTAVO.Common.NativeMethods;
using LANTAVO.Desktop.Components.FluidKit.Helpers.Animation;
using LANTAVO.Desktop.RestfulService.Esclientservice;
using LANTAVO.Desktop.RestfulService.Esclientservice.Implement;
using LANTAVO.Desktop.RestfulService.Esclientservice.Model;
using LANTAVO.Desktop.RestfulService.Record;
using LANTAVO.Desktop.RestfulService.Authentication.Implement;
using LANTAVO.Desktop.RestfulService.Account.Implement;

namespace LANTAVO.Desktop.Shell
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow
    {
        #region Private Properties

        /// <summary>
        /// Fetches the shared SubProcessService instance on first read and keeps it in
        /// _subProcessSrv. Helper executables are launched through it, and CloseAll is called on it
        /// during logout and while the window is closing.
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
        /// Created on first read and reused. Only SwitchUserByWindow reads and writes the
        /// service-region configuration through it.
        /// </summary>
        private IServiceRegionConfigService ServiceRegionConfigSrv
        {
            get
            {
                if (_serviceRegionConfigSrv == null)
                {
                    _serviceRegionConfigSrv = new ServiceRegionConfigService();
                }
                return _serviceRegionConfigSrv;
            }
        }

        /// <summary>
        /// Created on first read. DisplayNewADV uses it to request the contract purchase list for
        /// the current service code.
        /// </summary>
        private IUserService UserSrv
        {
            get
            {
                if (_userService == null)
                {
                    _userService = new UserService();
                }
                return _userService;
            }
        }

        /// <summary>
        /// Created on first read. DetectQuickInstallEsClient reads and writes the install-detection
        /// configuration through it from a background task, not from the UI thread.
        /// </summary>
        private IDetectInstallConfigService DetectInstallConfigSrv
        {
            get
            {
                if (_detectInstallConfigSrv == null)
                {
                    _detectInstallConfigSrv = new DetectInstallConfigService();
                }
                return _detectInstallConfigSrv;
            }
        }

        /// <summary>
        /// Uses the same lazy pattern, written with ??. Most configuration reads and writes go
        /// through this one instance. AddSettingMenuItem and SwitchServiceCode build their own
        /// ShellConfigService, so what they share with it is the stored configuration, not this
        /// object.
        /// </summary>
        private IShellConfigService ShellConfigSrv
        {
            get
            {
                return (_shellConfigSrv = _shellConfigSrv ?? new ShellConfigService());
            }
        }

        /// <summary>
        /// Caches the window hosting this control once Window.GetWindow returns a value. A null
        /// result is not cached, so the lookup repeats on the next read. It serves as the owner of
        /// the EsClient dialogs.
        /// </summary>
        private Window ParentWindow
        {
            get
            {
                if (_parentWindow == null)
                {
                    _parentWindow = Window.GetWindow(this);
                }
                return _parentWindow;
            }
        }
        #endregion

        /// <summary>
        /// Folder under the application base directory that holds the helper executables launched
        /// from the menu and tip handlers.
        /// </summary>
        private const string SHARED_FOLDER_NAME = "Shared";
        private const string TELBERA_EXE = "LANTAVO.Desktop.Client.TelbeRa.exe";
        private const string ANNOUNCEMENT_EXE = "LANTAVO.Desktop.Client.Announcement.exe";
        /// <summary>
        /// Log category used by most of the shell logging calls below.
        /// </summary>
        private const string LOG_NAME = "Shell";
        /// <summary>
        /// Updater executable looked up inside SCB_BASE_DIR by CallSCBUpdate. If the file is
        /// missing, the launch is skipped.
        /// </summary>
        private const string SCB_UPDATE_EXE = "Update.exe";

        /// <summary>
        /// Created in the constructor. MessagePopupRequired shows command popups through it.
        /// </summary>
        public INotificationService _notificationWindowService;
        /// <summary>
        /// Replaced with a new service each time MenuLogoutCore runs.
        /// </summary>
        private ISCPUserLogoutService _scpUserLogoutService;
        private IMutiServiceCodeService _mutiServiceCodeService;
        private ISubProcessService _subProcessSrv;

        /// <summary>
        /// Stays true until the first ProfilePage raises Loaded. Only that first load runs
        /// AutoLogin, so profile pages built later do not log in again.
        /// </summary>
        private bool _firstBoot = true;
        /// <summary>
        /// Holds the result of the latest finished activation query. It is written in
        /// HasActivatedProduct's finally handler and reset on each login, and RetrievePage reads it
        /// to choose the TW Operation page.
        /// </summary>
        private bool _hasActivated = false;
        /// <summary>
        /// Service code whose activation query is still running. A second query for the same code
        /// is skipped until the finally handler sets this back to null.
        /// </summary>
        private string _loadActivatedServiceCode;
        /// <summary>
        /// Set by the CheckAndLoginIam callback when the tenant module count is above zero. In
        /// RetrievePage it is checked before _hasActivated when choosing the Operation page.
        /// </summary>
        private bool _hasAiopsEid;

        private Dictionary<string, System.Windows.Controls.Page> _pageDic = new Dictionary<string, System.Windows.Controls.Page>();
        /// <summary>
        /// Name of the module the frame is meant to show. It starts as Profile to match the
        /// constructor's first navigation. Loaded, tab clicks, commands and WndProc read or change
        /// it.
        /// </summary>
        private string _currentMudule = "Profile";

        private IServiceRegionConfigService _serviceRegionConfigSrv;
        private IUserService _userService;
        private IDetectInstallConfigService _detectInstallConfigSrv;
        private IShellConfigService _shellConfigSrv;
        private IEsclientserviceBaseService _esclientserviceService = new EsclientserviceBaseService();

        private KnowledgeSearchCore knowledgeSearchCore = new KnowledgeSearchCore();
        private UpdateVersionCheckCore updateVersionCheckCore = new UpdateVersionCheckCore();
        private Window _parentWindow;

        /// <summary>
        /// Query string appended to LuckDrawURL when the promotion tip is clicked. It stays empty
        /// until GetLoginPromotionInfo receives an activity list.
        /// </summary>
        private string _activateParam = string.Empty;
        /// <summary>
        /// One tip service shared by the coupon and promotion tips. Its MessageClicked handler is
        /// swapped so that at most one of CouponMessageClicked and PromotionMessageClicked is
        /// attached at a time.
        /// </summary>
        private ITipService _tipService = new TipService();

        /// <summary>
        /// Replaced only when DisplayNewADV receives a non-empty list. hasOperationProduct searches
        /// it.
        /// </summary>
        private List<ContractPurchaseInfo> _contractPurchaseInfos = new List<ContractPurchaseInfo>();
        /// <summary>
        /// Three-second timer built in IniLoopingTransition that replays the advert storyboard on
        /// imgNew. StartLoopingTransition starts it for TW users, and LogoutCore stops it.
        /// </summary>
        private DispatcherTimer _restTimer = null;
        private Equations _equation = Equations.QuadraticEaseOut;
        /// <summary>
        /// Default location of the updater folder, a sibling of the base directory. FindBaseDir may
        /// overwrite it with a path relative to a Runtime ancestor.
        /// </summary>
        private string SCB_BASE_DIR = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "ServiceCloudButler");
        /// <summary>
        /// Null means the periodic update check is stopped. UpdateCheckTimer_Elapsed restarts the
        /// timer only while this field is non-null.
        /// </summary>
        private DispatcherTimer _updateCheckTimer;
        /// <summary>
        /// Backing field for RemoteAssistPageTW, the page instance kept for the VNC checks.
        /// </summary>
        private LANTAVO.Desktop.Module.RemoteAssist.RemoteAssistPageTW _remoteAssistPageTW;

        /// <summary>
        /// Loads language resources before InitializeComponent so the window is built with the
        /// current language in place. It then subscribes chat for the stored session key, calls
        /// UploadLogoutData and shows Profile first. The LoggedIn subscription made here is removed
        /// again in OnClosed.
        /// </summary>
        public MainWindow()
        {
            LoadMultiLanguage();
            this.InitializeComponent();
            MessageCenter.SubscribeManager.SubscribeChat(this, UserSession.SessionKey);
            LANTAVO.Desktop.MessageCenter.LoginLogoutRecordManager.Instance.UploadLogoutData();
            // Matches the initial _currentMudule value of Profile. CWindow_Loaded replaces this
            // page only when App.StartModule names a different module.
            NavigatePage("Profile");
            Loaded += new RoutedEventHandler(this.CWindow_Loaded);
            mainFrame.Navigated += new NavigatedEventHandler(this.MainFrame_Navigated);

            // Highlights the Profile tab and moves the selection border to its column, matching
            // the page just requested.
            SetPageButtonDefaultStyle(this.btnProfile);

            _notificationWindowService = new NotificationService();
            _mutiServiceCodeService = new MutiServiceCodeService();

            // Prepares the advert animation timer now, stopped. It starts only when DisplayNewADV
            // finds a purchased product for a TW user.
            IniLoopingTransition();
            // Every later login reruns the activation check, the IAM login and the VNC check
            // through Current_LoggedIn.
            ApplicationContext.Current.LoggedIn += Current_LoggedIn;

            // The constructor runs on the UI thread, so this Invoke executes the download call
            // synchronously before the constructor returns.
            Dispatcher.Invoke(new Action(() =>
            {
                knowledgeSearchCore.RunDownloadEXE("scp_session");
            }));
        }

        /// <summary>
        /// Handles every login. It resets and re-queries product activation, starts the IAM token
        /// and module-count requests, checks the pending VNC state, then queues the chat and
        /// document subscriptions.
        /// </summary>
        private void Current_LoggedIn(object sender, EventArgs e)
        {
            // Passing true clears _hasActivated first, so a page built before the query finishes
            // does not use the previous account's result.
            HasActivatedProduct(true);
            CheckAndLoginIam();
            ProcessVNCNobody();
            // 推送通道（公告、远程协助、聊天、文档）：登出时已清除，每次登录后重新订阅
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // The user id is read when the queued action runs, after this handler has
                // returned, not at the moment LoggedIn was raised.
                string userId = ApplicationContext.Current.UserId;
                var remoteService = new LANTAVO.Desktop.Components.Remote.RemoteControl(LANTAVO.Desktop.Remote.RemoteServiceManager.GetInstance().GetRemoteService(userId));
                var subscribeManager = new Communication.SubscribeManager();
                subscribeManager.SubscribeChat(userId, remoteService, this);
                subscribeManager.SubscribeDocument(userId, remoteService, this);
            }));
        }

        /// <summary>
        /// Loads string resources for the current session language from each listed assembly. It
        /// runs again after the profile login dialog and in SwitchUserByWindow. A module's strings
        /// are loaded here only if its assembly is in this list.
        /// </summary>
        private void LoadMultiLanguage()
        {
            //加载资源
            LoadLanguageHelper.TryLoadCurrentLanguage(UserSession.Current.Language, new string[] { "LANTAVO.Desktop.RestfulService", "LANTAVO.Desktop.WPF.Utility", "LANTAVO.Desktop.Core", "LANTAVO.Desktop.Communication",
                    "LANTAVO.Desktop.Components.Core","LANTAVO.Desktop.Components.Notify", "LANTAVO.Desktop.Module.Toolbox","LANTAVO.Desktop.Module.Issue", "LANTAVO.Desktop.Module.RemoteAssist",
                "LANTAVO.Desktop.Module.Operation",
                    "LANTAVO.Desktop.Module.Profile", "LANTAVO.Desktop.Components.Remote", "LANTAVO.Desktop.Shell", "LANTAVO.Desktop.MessageCenter","LANTAVO.Desktop.Components.IM","LANTAVO.Desktop.Remote","LANTAVO.Desktop.Components.Common" });

        }

        /// <summary>
        /// Calls base.OnClosed first, then tears down in order. It removes the LoggedIn handler,
        /// disposes shell messaging and removes the login record with false, where LogoutCore
        /// passes true. It then drops pending async requests, closes the communication center,
        /// stops the update timer and disposes the tray menu last.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            ApplicationContext.Current.LoggedIn -= Current_LoggedIn;
            ShellMessageManager.DisposeControl();
            var userSession = UserSession.Current;
            LANTAVO.Desktop.MessageCenter.LoginLogoutRecordManager.Instance.RemoveLoginRecord(userSession.UserId,
                userSession.DeviceId, false);
            AsyncRequestManager.DisposeNotCompletedTask();
            CommunicationCenter.Instance.Close();
            StopUpdateCheckTimer();
            ctxMenu.Dispose();
        }

        /// <summary>
        /// The slide orientation is set before base.OnInitialized, so it is already vertical when
        /// the Initialized event reaches its handlers.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            this.mainFrame.SlideOrientation = System.Windows.Controls.Orientation.Vertical;
            base.OnInitialized(e);
        }

        /// <summary>
        /// Climbs from the current directory to the nearest ancestor named exactly Runtime and
        /// points SCB_BASE_DIR at that folder's sibling updater folder. Example: C:\App\Runtime\Bin
        /// steps up to C:\App\Runtime, and the updater folder name is joined after "..". Contains
        /// is a case-sensitive substring test, so a path with only something like RuntimeData
        /// passes it. In that case the loop climbs to the root, GetDirectoryName returns null, and
        /// the field keeps its default.
        /// </summary>
        public string FindBaseDir()
        {
            string currentDir = Environment.CurrentDirectory;
            if (!string.IsNullOrWhiteSpace(currentDir) && currentDir.Contains("Runtime"))
            {
                while (currentDir != null && Path.GetFileName(currentDir) != "Runtime")
                {
                    currentDir = Path.GetDirectoryName(currentDir);
                }

                if (currentDir != null)
                {
                    SCB_BASE_DIR = Path.Combine(currentDir, "..", "ServiceCloudButler");
                }
            }
            // Returns the field itself, so callers see the same value that CallSCBUpdate reads.
            return SCB_BASE_DIR;
        }

        /// <summary>
        /// Starts the updater with a single --update= argument built from
        /// ApplicationParameter.SCBUpdateURL, using the updater folder as the working directory. A
        /// missing updater returns quietly after logging, and a failed launch is logged with its
        /// path. Any exception is logged and swallowed, so CWindow_Loaded goes on to the update
        /// timer.
        /// </summary>
        private void CallSCBUpdate()
        {
            try
            {
                // Called for its side effect on SCB_BASE_DIR. The return value is not needed
                // because the field is read directly below.
                FindBaseDir();
                string param = "--update=" + ApplicationParameter.SCBUpdateURL;
                // The command line is logged before the existence check, so the log shows the
                // attempted path even when the file is absent.
                LogHelper.OperationLog(LOG_NAME, Path.Combine(SCB_BASE_DIR, SCB_UPDATE_EXE) + " " + param);
                if (!File.Exists(Path.Combine(SCB_BASE_DIR, SCB_UPDATE_EXE)))
                {
                    return;
                }

                string pr;
                // The error text returned in pr is not used; only the path is logged.
                if (!SubProcessSrv.OpenWithParamsNoPid(Path.Combine(SCB_BASE_DIR, SCB_UPDATE_EXE), param, SCB_BASE_DIR, out pr, null))
                {
                    LogHelper.OperationLog(LOG_NAME, "CallSCBUpdate error path:" + Path.Combine(SCB_BASE_DIR, SCB_UPDATE_EXE));
                }
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, "CallSCBUpdate", ex);
            }
        }
        
        /// <summary>
        /// Runs once the window has a handle. It navigates to App.StartModule when that differs
        /// from the current module, hooks WndProc, adds the auto-start tray item and publishes this
        /// window as App.MainWindow. It then requests the product list, runs any command from the
        /// startup arguments and wires template parts. It finishes with the OS check, the updater
        /// launch and the update timer.
        /// </summary>
        private void CWindow_Loaded(object sender, RoutedEventArgs e)
        {
            string moduleName = App.StartModule;
            // Example: with App.StartModule "Issue" and _currentMudule "Profile", the Issue page
            // is built and recorded. An empty start module, or "Profile", leaves the constructor's
            // page in place.
            if (!string.IsNullOrEmpty(moduleName) && _currentMudule != moduleName)
            {
                NavigatePage(moduleName);
                _currentMudule = App.StartModule;
            }

            // The HwndSource exists only once the window has a native handle, so the message hook
            // is added here rather than in the constructor.
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            source.AddHook(WndProc);
            this.AddSettingMenuItem();
            App.MainWindow = this;

            //获取所有产品列表
            var sevice = new CustomerProductService();
            // Fire-and-forget request. The response handler stores the list in
            // Application.Current.Properties under productInfos, and the error handler only logs.
            new AsyncRequestExecuter<List<LANTAVO.Desktop.Domain.Model.ProductInfo>>()
               .ConfigureRequest(sevice.GetAllProductInfos())
               .UseResponseHander(AllProductInfosGetResponseHandler)
               .Error(AllProductInfosGetRequestErrorHandler)
               .Execute();

            // Startup arguments are parsed with the same parser and handler wiring as WM_COPYDATA
            // text in WndProc. A null Command means nothing recognisable was passed, and nothing
            // runs.
            if (!string.IsNullOrEmpty(App.My_Args.Trim()))
            {
                CommandParserBase ps = new CommandParser();
                Command com = ps.Parse(App.My_Args);
                if (com != null)
                {
                    com.ModuleNavigateRequired += ModuleNavigateRequired;
                    com.MessagePopupRequired += MessagePopupRequired;
                    com.Excecuted += CommandExcecuted;
                    com.Execute(this);
                }
            }

            // Template parts are looked up by name and skipped when absent. Each handler is
            // removed before it is added, so a repeated Loaded event leaves exactly one
            // subscription.
            var textBlockSubTitle = (TextBlock)this.Template.FindName("textBlockSubTitle", this);
            if (textBlockSubTitle != null)
            {
                textBlockSubTitle.MouseLeftButtonDown -= SubTitle_MouseLeftButtonDown;
                textBlockSubTitle.MouseLeftButtonDown += SubTitle_MouseLeftButtonDown;
                textBlockSubTitle.MouseEnter -= SubTitle_MouseEnter;
                textBlockSubTitle.MouseEnter += SubTitle_MouseEnter;
                textBlockSubTitle.MouseLeave -= SubTitle_MouseLeave;
                textBlockSubTitle.MouseLeave += SubTitle_MouseLeave;
            }

            var imgProductSwitch = (Image)this.Template.FindName("imgProductSwitch", this);
            if (imgProductSwitch != null)
            {
                imgProductSwitch.MouseLeftButtonDown -= imgProductSwitch_MouseLeftButtonDown;
                imgProductSwitch.MouseLeftButtonDown += imgProductSwitch_MouseLeftButtonDown;
            }

            Border btnUserDetect = (Border)this.Template.FindName("btnUserDetect", this);
            if (btnUserDetect != null)
            {
                btnUserDetect.MouseLeftButtonDown -= BtnUserDetect_MouseLeftButtonDown;
                btnUserDetect.MouseLeftButtonDown += BtnUserDetect_MouseLeftButtonDown;
            }
            // The e-mall menu item is visible only in the CN area. SetTitle applies the same rule
            // after each navigation.
            miEMall.Visibility = UserSession.Current.IsCNArea ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

            ChangeRemoteTabDisplayName();

            // These last three steps run in order on the UI thread during Loaded: the OS check,
            // which may show a message, then the updater launch, then the first update check.
            CheckOSAndDotNet();

            CallSCBUpdate();

            StartUpdateCheckTimer();
        }

        /// <summary>
        /// When IsWin7Sp1Later is true, it asks BootStrapper.CheckFor46DotVersion and shows
        /// DotNetLimitMessageBox on a false result, passing an empty string when the context
        /// language is blank. Otherwise it shows OSLimitMessageBox.
        /// </summary>
        private void CheckOSAndDotNet()
        {
            if (ApplicationContext.Current.IsWin7Sp1Later)
            {
                if (!BootStrapper.CheckFor46DotVersion())
                {
                    //提示用户，您的操作系统不符合
                    DotNetLimitMessageBox.Show(TryFindResource("App_Error1") as string, "scp_session", ApplicationContext.Current.ServiceRegion,
                        string.IsNullOrWhiteSpace(ApplicationContext.Current.Language) ? "" : ApplicationContext.Current.Language, true);
                }
            }
            else
            {
                OSLimitMessageBox.Show(TryFindResource("AppOS_Error") as string, true);
            }
        }

        /// <summary>
        /// Runs through Dispatcher.Invoke so the message boxes appear on the UI thread. Loaded and
        /// the dispatcher timer are already on that thread, so it runs inline. Nothing is shown
        /// unless RunUpdateCheck returns true. CheckUpdateExe then decides between offering to run
        /// the updater and showing the UpdateCheck02 message.
        /// </summary>
        private void DoUpdateCheck()
        {
            Dispatcher.Invoke(new Action(() =>
            {
                if (updateVersionCheckCore.RunUpdateCheck())
                {
                    if (updateVersionCheckCore.CheckUpdateExe())
                    {
                        if (ScpMessageBox.Show(TryFindResource("UpdateCheck01") as string, TryFindResource("UpdateCheckTitle") as string, ScpMessageButtonType.ConfirmCancel, MessageBoxImage.Question, null, true) ==
                            MessageBoxResult.Yes)
                        {
                            // The path is read and the timer stopped before Close, so no further
                            // tick fires while the window shuts down. The updater starts after the
                            // window has closed.
                            string pathUpdate = updateVersionCheckCore.GetUpdateExePath();
                            StopUpdateCheckTimer();
                            Close();

                            Process.Start(pathUpdate);
                        }
                    }
                    else
                    {
                        ScpMessageBox.Show(TryFindResource("UpdateCheck02") as string, System.Windows.MessageBoxImage.Asterisk);
                    }
                }
            }));
        }

        /// <summary>
        /// On the first call, it runs one check at once and creates the 24-hour timer. The
        /// DispatcherTimer constructor that takes a callback starts the timer, so IsEnabled = false
        /// holds it until Start below. Later calls, made from the tick handler, reset the interval
        /// and start it again.
        /// </summary>
        private void StartUpdateCheckTimer()
        {
            if (_updateCheckTimer == null)
            {
                DoUpdateCheck();
                _updateCheckTimer = new DispatcherTimer(TimeSpan.FromHours(24), DispatcherPriority.Background,
                    UpdateCheckTimer_Elapsed, Dispatcher) { IsEnabled = false };
            }
            else
            {
                _updateCheckTimer.Interval = TimeSpan.FromHours(24);
            }
            _updateCheckTimer.Start();
        }

        /// <summary>
        /// The finally block restarts the timer even when the check throws, unless
        /// StopUpdateCheckTimer has nulled the field meanwhile. Example: the user accepts an
        /// update, DoUpdateCheck stops the timer and closes the window, the field is null, and no
        /// restart happens.
        /// </summary>
        private void UpdateCheckTimer_Elapsed(object sender, EventArgs e)
        {
            try
            {
                DoUpdateCheck();
            }
            finally
            {
                if (_updateCheckTimer != null)
                {
                    StartUpdateCheckTimer();
                }
            }
        }

        /// <summary>
        /// Clears the field before stopping, so a tick handler already in its finally block sees
        /// null and does not restart. A second call finds null and returns at once.
        /// </summary>
        private void StopUpdateCheckTimer()
        {
            DispatcherTimer timer = _updateCheckTimer;
            if (timer == null)
            {
                return;
            }
            _updateCheckTimer = null;
            timer.Tick -= UpdateCheckTimer_Elapsed;
            timer.Stop();
        }

        /// <summary>
        /// Shows the detect-and-repair dialog modally, owned by the window hosting this control.
        /// </summary>
        void BtnUserDetect_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SCPDetectRepair detectRepairWindow = new SCPDetectRepair(Window.GetWindow(this));
            detectRepairWindow.ShowDialog();

        }

        /// <summary>
        /// Undoes the hover styling from SubTitle_MouseEnter. A blank subtitle is ignored by all
        /// three subtitle handlers, so the text reacts to the mouse only while it has text.
        /// </summary>
        private void SubTitle_MouseLeave(object sender, MouseEventArgs e)
        {
            var textBlock = sender as TextBlock;
            if (textBlock == null)
            {
                return;
            }

            if(string.IsNullOrWhiteSpace(textBlock.Text))
            {
                return;
            }

            textBlock.Foreground = CaptionForeground;
            textBlock.TextDecorations = null;
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        private void SubTitle_MouseEnter(object sender, MouseEventArgs e)
        {
            var textBlock = sender as TextBlock;
            if (textBlock == null)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(textBlock.Text))
            {
                return;
            }

            // A fixed RGB colour plus an underline marks the text as clickable. A new brush is
            // created on each enter.
            textBlock.Foreground = new SolidColorBrush(Color.FromRgb(28, 92, 186));
            textBlock.TextDecorations = TextDecorations.Underline;
            this.Cursor = System.Windows.Input.Cursors.Hand;
        }

        /// <summary>
        /// Opens the product switch dialog, whose ProductChanged event refreshes the title. After
        /// the dialog closes, the current module is rebuilt. This is skipped if the application has
        /// shut down meanwhile and Application.Current is null.
        /// </summary>
        private void SubTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var textBlock = sender as TextBlock;
            if (textBlock == null)
            {
                return;
            }

            if(string.IsNullOrWhiteSpace(textBlock.Text))
            {
                return;
            }

            ProductSwitchWindow productSwitch = new ProductSwitchWindow();
            productSwitch.Owner = Window.GetWindow(this);
            productSwitch.ProductChanged += new EventHandler(SettingWindow_ProductChanged);
            productSwitch.ShowDialog();

            if (System.Windows.Application.Current == null) { return; }
            NavigatePage(_currentMudule);
        }

        /// <summary>
        /// Same flow as clicking the subtitle, but the icon reads the subtitle text block from the
        /// template. The icon therefore does nothing while the subtitle is missing or blank.
        /// </summary>
        private void imgProductSwitch_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var image = sender as Image;
            if (image == null)
            {
                return;
            }

            var textBlock = (TextBlock)this.Template.FindName("textBlockSubTitle", this);
            if (textBlock==null)
            {
                return;
            }

            if(string.IsNullOrWhiteSpace(textBlock.Text))
            {
                return;
            }

            ProductSwitchWindow productSwitch = new ProductSwitchWindow();
            productSwitch.Owner = Window.GetWindow(this);
            productSwitch.ProductChanged += new EventHandler(SettingWindow_ProductChanged);
            productSwitch.ShowDialog();

            if (System.Windows.Application.Current == null) { return; }
            NavigatePage(_currentMudule);
        }

        private void tbNickName_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void imgNickNameSwitch_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Marshals onto the UI thread before replacing the productInfos entry. The old entry is
        /// removed first because IDictionary.Add throws on an existing key. A null response is
        /// stored as it is.
        /// </summary>
        private void AllProductInfosGetResponseHandler(List<LANTAVO.Desktop.Domain.Model.ProductInfo> response)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                //添加用户所有产品到运行环境
                if (System.Windows.Application.Current.Properties.Contains("productInfos"))
                {
                    System.Windows.Application.Current.Properties.Remove("productInfos");
                }
                System.Windows.Application.Current.Properties.Add("productInfos", response);
            }));
        }

        /// <summary>
        /// Only logs. Any productInfos entry from an earlier response stays in place.
        /// </summary>
        void AllProductInfosGetRequestErrorHandler(global::RestSharp.IRestResponse<List<LANTAVO.Desktop.Domain.Model.ProductInfo>> response)
        {
            LoggerUtils.ExceptionLog(LOG_NAME, "获取用户产品列表信息失败", response.ErrorException);
        }

        /// <summary>
        /// 添加右键菜单中开机自动启动菜单项
        /// </summary>
        private void AddSettingMenuItem()
        {
            // Builds a tray menu item whose text reflects the auto-start flag as read when Loaded
            // ran. Clicking the item toggles that flag.
            System.Windows.Forms.MenuItem mi = new System.Windows.Forms.MenuItem();
            mi.Name = "autoStart";

            if (ShellConfigSrv.Read().IsAutoStart)
            {
                //赋值
                mi.Text = "取消开机自动启动";
            }
            else
            {
                mi.Text = "开机自动启动";
            }
            // Each click reads the configuration afresh and runs the startup-task helper elevated
            // through the runas verb. IsAutoStart is flipped and saved only when the helper exits
            // with code 0. Example: with IsAutoStart true, -u is appended; exit code 0 then sets
            // the flag false and switches the text to the enable label.
            mi.Click += (s, ee) =>
            {
                ShellConfigService scs = new ShellConfigService();
                var sc = scs.Read();
                try
                {
                    //写注册表
                    //UAC 请求提升管理权限
                    var psi = new ProcessStartInfo();
                    psi.CreateNoWindow = false;
                    psi.UseShellExecute = true;
                    psi.WindowStyle = ProcessWindowStyle.Minimized;
                    psi.FileName = Path.Combine(Environment.CurrentDirectory, "..", "Update", "Task", "AddStartupTask.exe");
                    // The runas verb takes effect only with UseShellExecute true, which is set
                    // above.
                    psi.Verb = "runas";

                    FileInfo fileInfo = new FileInfo(Path.Combine(Environment.CurrentDirectory, "..", "Update", "LANTAVO.Desktop.Update.exe"));
                    // The updater path is quoted so spaces survive, then Base64-encoded so it
                    // reaches the helper as one token after the literal scp.
                    psi.Arguments = "scp " + Base64Helper.EncodeBase64("\"" + fileInfo.FullName + "\"");

                    if (sc.IsAutoStart)
                    {
                        psi.Arguments += " -u";
                    }

                    bool hasChanged = false;
                    // Waits up to three seconds. If the UAC prompt is declined, Process.Start
                    // throws, the empty catch below swallows the exception, and the configuration
                    // and label stay unchanged.
                    using (var p = Process.Start(psi))
                    {
                        p.WaitForExit(3000);

                        if (p.ExitCode == 0)
                        {
                            hasChanged = true;
                        }
                        p.Close();
                    }

                    // Any exit code other than 0 leaves IsAutoStart and the menu text as they
                    // were.
                    if (!hasChanged)
                    {
                        return;
                    }

                    sc.IsAutoStart = !sc.IsAutoStart;
                    scs.Write(sc);

                    //当前菜单项设置
                    if (sc.IsAutoStart)
                    {
                        mi.Text = "取消开机自动启动";
                    }
                    else
                    {
                        mi.Text = "开机自动启动";
                    }
                }
                catch (Exception)
                {

                }

            };
            ctxMenu.MenuItems.Add(mi);
        }

        /// <summary>
        /// 若配置文件自动登录，则自动登录
        /// </summary>
        private void AutoLogin()
        {
            // Runs from the first ProfilePage load only. With IsAutoLogin set, it logs in through
            // a LoginCommand that can also raise CouponLoginRequired. Otherwise it runs
            // App.StartCommand, if there is one, with the same navigate, popup and executed
            // handlers.
            if (ShellConfigSrv.Read().IsAutoLogin)
            {
                var lc = new LoginCommand();
                lc.ModuleNavigateRequired += ModuleNavigateRequired;
                lc.MessagePopupRequired += MessagePopupRequired;
                lc.Excecuted += CommandExcecuted;
                lc.CouponLoginRequired += new EventHandler<EventArgs>(CouponLoginRequired);
                lc.Execute(this);
            }
            else
            {
                var launchCmd = App.StartCommand;
                if (launchCmd != null)
                {
                    launchCmd.ModuleNavigateRequired += ModuleNavigateRequired;
                    launchCmd.MessagePopupRequired += MessagePopupRequired;
                    launchCmd.Excecuted += CommandExcecuted;
                    launchCmd.Execute(this);
                }
            }
        }

        /// <summary>
        /// Decides between hiding to the tray and closing. With no stored choice, it asks once
        /// through CloseChooseWindow, preset to hide, and saves the answer. Cancelling that dialog
        /// returns without closing and without saving. Example: choosing hide stores true, so later
        /// closes hide at once and the process keeps running.
        /// </summary>
        protected override void CloseCommand_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            bool? hide = null;
            IShellConfigService configSrv = ShellConfigSrv;
            var config = configSrv.Read();
            if (config.IsHideWhenClosed == null)
            {
                CloseChooseWindow win = new CloseChooseWindow();
                win.Owner = this;
                win.IsHide = true;
                if (win.ShowDialog() == true)
                {
                    hide = win.IsHide;
                    config.IsHideWhenClosed = hide;
                    configSrv.Write(config);
                }
                else
                {
                    return;
                }
            }
            else
            {
                hide = config.IsHideWhenClosed;
            }

            // Hiding also removes the taskbar entry. menuShow_Click or a left click on the tray
            // icon brings the window back.
            if (hide == true)
            {
                RecordLogWriteHelper.AddOperationLog("SCP", LANTAVO.Desktop.RestfulService.Record.OperateType.Exit.ToString(), LOG_NAME, null, true);
                this.ShowInTaskbar = false;
                this.Hide();
            }
            else if (hide == false)
            {
                // CloseCore can still be vetoed here by the warning in CheckHasVNCNobody.
                this.CloseCore();
            }

        }

        /// <summary>
        /// Message hook added in CWindow_Loaded. handled is never set, so every message continues
        /// to the window's default processing. Exceptions from the cases are logged, not rethrown,
        /// so they do not leave the hook.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            try
            {
                switch (msg)
                {
                    // Another process passes command text in the COPYDATA payload. It is parsed
                    // and executed with the same handlers as the startup arguments, and an empty
                    // payload is ignored.
                    case NativeMethods.User32.WM_COPYDATA:
                        NativeMethods.User32.CopyDataStruc cds = (NativeMethods.User32.CopyDataStruc)Marshal.PtrToStructure(lParam, typeof(NativeMethods.User32.CopyDataStruc));
                        if (!string.IsNullOrEmpty(cds.lpData))
                        {
                            CommandParserBase ps = new CommandParser();
                            Command com = ps.Parse(cds.lpData);
                            if (com != null)
                            {
                                com.ModuleNavigateRequired += ModuleNavigateRequired;
                                com.MessagePopupRequired += MessagePopupRequired;
                                com.Excecuted += CommandExcecuted;
                                com.Execute(this);
                            }
                        }
                        break;
                    // Treated as a left click on the tray icon, which restores and shows the
                    // window.
                    case 1124:
                        NotificationAreaIcon_MouseClick(ctxMenu, new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left));
                        break;
                    // Rebuilds the profile page only while Profile is the current module. The page
                    // is created directly through the NavigationService, and _currentMudule is
                    // left unchanged.
                    case 1026:
                        if (_currentMudule == "Profile")
                        {
                            //刷新个人信息页面的远程客服列表
                            mainFrame.NavigationService.Navigate(CreateProfilePage());
                        }
                        break;
                    // Sets HasServer on the logged-in user's remote service. With no login, the
                    // message is ignored.
                    case 1125:
                        // 添加远程支持的标记：
                        UserSession userSession = UserSession.Current;
                        if (userSession.IsLogin)
                        {
                            LANTAVO.Desktop.Remote.RemoteServiceManager.GetInstance().GetRemoteService(userSession.UserId).HasServer = true;
                        }
                        break;
                    // The user id is captured first because MenuLogoutCore can clear the session
                    // through LogoutCore. The same id is then used to log back in through
                    // ExecuteFromSwitchServiceCode.
                    case 1028:
                        //1.原证号登出操作
                        var orgUserId = UserSession.Current.UserId;
                        MenuLogoutCore();
                        //2.使用新证号进行登入操作
                        SwitchServiceCode_ReLogin(orgUserId);
                        break;
                }
            }
            catch (UnauthorizedException exp)
            {
                // Unauthorized failures are logged under the LicenceERROR text; all other
                // exceptions are logged under ERROR.
                LoggerUtils.Error(LOG_NAME, TryFindResource("LicenceERROR") as string, exp);
            }
            catch (Exception exp)
            {
                LoggerUtils.Error(LOG_NAME, TryFindResource("ERROR") as string, exp);
            }
            return hwnd;
        }

        /// <summary>
        /// Each new profile page refreshes the remote tab label when its service region changes.
        /// Profile pages in this class are built through this method, which keeps that wiring on
        /// every instance.
        /// </summary>
        private Page CreateProfilePage()
        {
            var profilePage = new LANTAVO.Desktop.Module.Profile.ProfilePage();
            profilePage.ServiceRegionChanged += ((ss, ee) =>
            {
                ChangeRemoteTabDisplayName();
            });
            return profilePage;
        }

        /// <summary>
        /// Commands may raise this off the UI thread, so the work runs through the dispatcher. The
        /// window is shown and brought to the front before the early return, so a request for the
        /// current module still brings the window up.
        /// </summary>
        private void ModuleNavigateRequired(object sender, LANTAVO.Desktop.Core.Events.ModuleNavigateEventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                this.Show();
                NativeMethods.User32.SetForegroundWindow(new WindowInteropHelper(this).Handle);

                // Example: a request for "Profile" while Profile is current and NeedForceRefresh
                // is false only shows the window.
                if (!e.NeedForceRefresh && _currentMudule == e.ModuleName)
                    return;
                // RemoteAssist restores the window state before navigating, then highlights its
                // tab, records the module and puts the window back in the taskbar. Any other
                // module name goes through the second branch, which highlights the Profile tab and
                // records e.ModuleName.
                if ("RemoteAssist".Equals(e.ModuleName))
                {
                    NavigatePage(e.ModuleName, () =>
                    {
                        WindowState = WindowState.Normal;
                    }, () =>
                    {
                        SetPageButtonDefaultStyle(btnRemoteAssist);
                        _currentMudule = e.ModuleName;
                        this.ShowInTaskbar = true;
                    });
                    return;
                }

                NavigatePage(_currentMudule, () =>
                {
                    WindowState = WindowState.Normal;
                }, () =>
                {
                    SetPageButtonDefaultStyle(btnProfile);
                    _currentMudule = e.ModuleName;
                    this.ShowInTaskbar = true;
                });
            }));
        }

        /// <summary>
        /// Marshals to the UI thread and shows the command's title and message through the
        /// notification service, with an empty third argument.
        /// </summary>
        private void MessagePopupRequired(object sender, LANTAVO.Desktop.Core.Events.MessagePopupEventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                _notificationWindowService.Show(e.Title, e.Message, "");
            }));
        }

        /// <summary>
        /// Only NeedRefresh triggers work. A new profile page is shown and _currentMudule is reset
        /// to Profile, while the tab highlight is not touched.
        /// </summary>
        private void CommandExcecuted(object sender, LANTAVO.Desktop.Core.Events.CommandExecutedEventArgs e)
        {
            if (e.NeedRefresh)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    mainFrame.NavigationService.Navigate(CreateProfilePage());
                    _currentMudule = "Profile";
                }));
            }
        }

        /// <summary>
        /// Coupon information is queried only for the CN and TW areas.
        /// </summary>
        private void CouponLoginRequired(object sender, EventArgs e)
        {
            if (ApplicationContext.Current.IsCNArea || ApplicationContext.Current.IsTWArea)
            {
                GetLoginCouponInfo();
            }
        }

        /// <summary>
        /// Runs after every frame navigation. Each profile page reached here is a new instance, so
        /// its login, logout and Loaded handlers do not stack on one page. Every navigation also
        /// re-requests adverts and the default product, enables logout when logged in, and
        /// refreshes the title.
        /// </summary>
        void MainFrame_Navigated(object sender, NavigationEventArgs e)
        {
            if (e.Content is LANTAVO.Desktop.Module.Profile.ProfilePage)
            {
                var profilePage = e.Content as LANTAVO.Desktop.Module.Profile.ProfilePage;
                profilePage.LoginClicked += ((o, ex) =>
                {
                    // Non-CN areas log in through ESCloudLoginWindow and CN through LoginWindow.
                    // In both cases a successful login runs a ReloginCommand with the usual
                    // handlers.
                    if (!ApplicationContext.Current.IsCNArea)
                    {
                        ESCloudLoginWindow loginWindow = new ESCloudLoginWindow();
                        loginWindow.Owner = Window.GetWindow(this);
                        loginWindow.TWESCloudLogin += ((io, ie) =>
                        {
                            var lc = new ReloginCommand();
                            lc.ModuleNavigateRequired += ModuleNavigateRequired;
                            lc.MessagePopupRequired += MessagePopupRequired;
                            lc.Excecuted += CommandExcecuted;
                            lc.Execute(this);
                        });
                        loginWindow.ShowDialog();
                    }
                    else
                    {
                        var loginWindow = new LANTAVO.Desktop.Shell.Account.LoginWindow();
                        loginWindow.Owner = Window.GetWindow(this);
                        loginWindow.ERPLogin += ((io, ie) =>
                        {
                            var lc = new ReloginCommand();
                            lc.ModuleNavigateRequired += ModuleNavigateRequired;
                            lc.MessagePopupRequired += MessagePopupRequired;
                            lc.Excecuted += CommandExcecuted;
                            lc.Execute(this);
                        });
                        loginWindow.ShowDialog();
                    }

                    #region 自动刷新界面效果
                    // Runs after the login dialog closes, whether or not a login happened. Strings
                    // are reloaded and a new profile page is shown; that navigation runs this
                    // handler again and wires the new page.
                    if (System.Windows.Application.Current != null)
                    {
                        LoadMultiLanguage();
                        mainFrame.NavigationService.Navigate(CreateProfilePage());
                    }

                    // The coupon lookup and the remote tab label follow only when the session is
                    // logged in.
                    if (LANTAVO.Desktop.Core.Session.UserSession.Current.IsLogin)
                    {
                        if (UserSession.Current.IsCNArea || UserSession.Current.IsTWArea)
                        {
                            GetLoginCouponInfo();
                        }
                        ChangeRemoteTabDisplayName();
                    }

                    #endregion 自动刷新界面效果
                });

                profilePage.LogoutClicked += LogoutClicked;

                // _firstBoot is cleared after the first Loaded whatever AutoLogin did, so profile
                // pages built later do not trigger it.
                profilePage.Loaded += (o, ex) =>
                {
                    if (_firstBoot)
                    {
                        AutoLogin();
                    }
                    _firstBoot = false;
                };
            }
            else if (e.Content is LANTAVO.Desktop.Module.Issue.IssuePage)
            {
                // An Issue page reached by any route gets its tab highlighted here.
                SetPageButtonDefaultStyle(this.btnIssue);

            }

            // DisplayNewADV returns early without a login, and SynchronizeDefaltProduct returns
            // early without a user id, so before login these calls send no request.
            DisplayNewADV();
            SynchronizeDefaltProduct();

            // Only enabling happens here; LogoutCore disables the logout item.
            if (UserSession.Current.IsLogin)
            {
                miLogOut.IsEnabled = true;
            }
            SetTitle();
        }

        /// <summary>
        /// Opens the announcement helper with arguments built from the context, ending in -et C.
        /// Example: user u1 with token t gives "-u u1 -at t -et C". A failed launch shows the error
        /// text returned by OpenWithParams.
        /// </summary>
        public void CouponMessageClicked(object sender, EventArgs e)
        {
            StringBuilder sb = new StringBuilder();
            {
                if (!string.IsNullOrEmpty(ApplicationContext.Current.UserId))
                {
                    sb = new StringBuilder("-u ");
                    sb.Append(ApplicationContext.Current.UserId);
                }

                if (!string.IsNullOrEmpty(ApplicationContext.Current.AccessToken))
                {
                    sb.Append(" -at ");
                    sb.Append(ApplicationContext.Current.AccessToken);
                }

                sb.Append(" -et C");
            }

            string sharedDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SHARED_FOLDER_NAME);
            string errmsg;
            if (!SubProcessSrv.OpenWithParams(Path.Combine(sharedDir, ANNOUNCEMENT_EXE), sb.ToString(), sharedDir, out errmsg, null))
            {
                ScpMessageBox.Show(errmsg, System.Windows.MessageBoxImage.Error);
            }
        }

        //获取登录领取券券号情况
        public void GetLoginCouponInfo()
        {
            // Queries the coupons issued at login. CustomerBasicInfo must be set, because its
            // CustomerServiceCode is read when the request is configured. Only a response with
            // code 200 goes further: it starts the promotion query, and a non-empty coupon list
            // shows a tip with the count. Example: 3 coupons give UserLoginGetCoupon1 + "3" +
            // UserGetCoupon2. Errors are only logged.
            var applicationContext = ApplicationContext.Current;

            IPromotionService promotionSrv = new PromotionService();

            new AsyncRequestExecuter<CouponNoListResponse>()
                .ConfigureRequest(
                    promotionSrv.GetLoginCouponNoList(applicationContext.AccessToken,
                        applicationContext.UserId, applicationContext.CustomerBasicInfo.CustomerServiceCode))
                .UseResponseHander(res =>
                {
                    if (res != null && res.Code == "200")
                    {
                        GetLoginPromotionInfo();//登录后领取优惠券结果无论成功或失败都继续查询活动情况

                        if (res.Coupons != null && res.Coupons.Count > 0)
                        {
                            var couponCount = res.Coupons.Count;
                            Dispatcher.Invoke(new Action(() =>
                            {
                                // Both handlers are removed before one is added, which leaves
                                // exactly one MessageClicked handler. Removing a handler that is
                                // not attached has no effect, so repeated tips do not stack
                                // handlers.
                                _tipService.MessageClicked -= PromotionMessageClicked;
                                _tipService.MessageClicked -= CouponMessageClicked;
                                _tipService.MessageClicked += CouponMessageClicked;

                                _tipService.Show(this.TryFindResource("GetCoupon") as string, this.TryFindResource("UserLoginGetCoupon1") as string + couponCount.ToString() + this.TryFindResource("UserGetCoupon2"), 300);
                            }));
                        }
                    }
                }).Error(res =>
                {
                    LogHelper.ExceptionLog("shell", "GetLoginCouponInfo", res.ErrorException);
                }).Execute();
        }

        /// <summary>
        /// Opens LuckDrawURL followed by _activateParam through the shell. If no promotion response
        /// has arrived yet, only the base address is opened.
        /// </summary>
        public void PromotionMessageClicked(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start(ApplicationParameter.LuckDrawURL + _activateParam);
        }

        //获取登录领取红包和抽奖活动提示信息
        public void GetLoginPromotionInfo()
        {
            // Queries login activities. Only a code 200 response with at least one ActivateDetail
            // is used, and only the first detail's UseSystem goes into the query string. Example:
            // service code S1, UseSystem A and user u1 give
            // ?customerServiceCode=S1&useApp=A&userId=u1.
            var current = ApplicationContext.Current;

            IPromotionService promotionSrv = new PromotionService();

            new AsyncRequestExecuter<ActivateListResponse>()
                .ConfigureRequest(
                    promotionSrv.GetActivateList(current.AccessToken, current.UserId, current.CustomerBasicInfo.CustomerServiceCode))
                .UseResponseHander(res =>
                {
                    if (res != null && res.Code == "200" && res.ActivateDetails != null && res.ActivateDetails.Count > 0)//取对应的sn号对象，SN为多个，此时任取一个即可
                    {
                        var item = res.ActivateDetails.First<ActivateDetailInfo>();

                        var sb = new StringBuilder();
                        sb.Append("?customerServiceCode=" + current.CustomerBasicInfo.CustomerServiceCode);
                        sb.Append("&useApp=" + item.UseSystem);
                        sb.Append("&userId=" + current.UserId);
                        // Stored before the tip is shown, so a click on the tip finds the
                        // parameter already set.
                        _activateParam = sb.ToString();

                        Dispatcher.Invoke(new Action(() =>
                        {
                            // Mirrors the coupon swap. The coupon handler starts this query before
                            // showing its own tip, so whichever dispatcher call runs last decides
                            // what a tip click opens.
                            _tipService.MessageClicked -= CouponMessageClicked;
                            _tipService.MessageClicked -= PromotionMessageClicked;
                            _tipService.MessageClicked += PromotionMessageClicked;

                            //提示用户客户尚有红包或抽奖机会
                            _tipService.Show(TryFindResource("GetPromotion") as string, TryFindResource("UserLoginGetPromotion") as string, 300);
                        }));
                    }
                }).Error(res =>
                {
                    LogHelper.ExceptionLog("shell", "GetLoginPromotionInfo", res.ErrorException);
                }).Execute();
        }

        /// <summary>
        /// 同步默认产品别
        /// </summary>
        private void SynchronizeDefaltProduct()
        {
            // Asks the server for the user's default product when a user id exists. The response
            // handler updates local configuration only when the product has changed.
            if (ApplicationContext.Current != null && !string.IsNullOrEmpty(ApplicationContext.Current.UserId))
            {
                IUserProductService utService = new UserProductService();
                new AsyncRequestExecuter<LANTAVO.Desktop.Domain.Model.ProductInfo>()
                   .ConfigureRequest(utService.GetUserDefaultProductInfo(ApplicationContext.Current.UserId,ApplicationContext.Current.Language))
                   .UseResponseHander(UserDefaultProductInfoGetResponseHandler)
                   .Error(UserDefaultProductInfoGetRequestErrorHandler)
                   .Execute();
            }
        }

        /// <summary>
        /// Writes only when a product category is already stored and differs from the response.
        /// Example: stored A and response B save B, set the context's product info and persist the
        /// session. A stored null or a null response changes nothing.
        /// </summary>
        private void UserDefaultProductInfoGetResponseHandler(LANTAVO.Desktop.Domain.Model.ProductInfo response)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                if (response != null)
                {
                    IShellConfigService shellConfig= ShellConfigSrv;
                    var config = shellConfig.Read();
                    if (config.ProductType != null && !config.ProductType.Equals(response.ProductCategory))
                    {
                        config.ProductType = response.ProductCategory;
                        shellConfig.Write(config);

                        ApplicationContext.Current.CustomerBasicInfo.ProductInfo =response;
                        ApplicationContextExtension.PersistUserSession(ApplicationContext.Current);
                    }
                }
            }));
        }

        /// <summary>
        /// Only logs; the stored product type is kept.
        /// </summary>
        private void UserDefaultProductInfoGetRequestErrorHandler(global::RestSharp.IRestResponse<LANTAVO.Desktop.Domain.Model.ProductInfo> response)
        {
            LoggerUtils.ExceptionLog(LOG_NAME, "获取用户默认产品别错误", response.ErrorException); 
        }

        /// <summary>
        /// Refreshes the window properties, the CN-only e-mall item and the service-language check.
        /// It is called after navigation, logout, and product or language changes.
        /// </summary>
        private void SetTitle()
        {
            SetWindowProperty();
            miEMall.Visibility = LANTAVO.Desktop.Core.Session.UserSession.Current.IsCNArea ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            Utils.ServiceLanguageHelper.CheckServiceLanguage(this);
        }

        /// <summary>
        /// Handles logout from the profile page, which the VNC warning may cancel. Outside CN, the
        /// remote VNC flags of the current user are cleared before LogoutCore clears the user id.
        /// Unlike the menu logout, no server logout request is made.
        /// </summary>
        void LogoutClicked(object sender, EventArgs e)
        {
            //未保存的VNC无人值守提示
            if (CheckHasVNCNobody())
            {
                return;
            }

            if (!UserSession.Current.IsCNArea)
            {
                var orgUserId = ApplicationContext.Current.UserId;
                ClearRemoteVNCInfo_TW(orgUserId);
            }

            LogoutCore();
        }

        /// <summary>
        /// Local logout shared by every logout path. The user id is read before ClearSession
        /// because the login record is removed with it afterwards. Child processes then close,
        /// auto-login is turned off, and a new profile page replaces the current one. Remote
        /// connections and tips close, the advert timer stops, and LoggedOut is raised last, after
        /// the UI has been reset.
        /// </summary>
        private void LogoutCore()
        {
            var applicationContext = ApplicationContext.Current;
            string userId = applicationContext.UserId;
            applicationContext.ClearSession();
            ApplicationContextExtension.PersistUserSession(applicationContext);
            CommunicationCenter.Instance.StopListen();
            LANTAVO.Desktop.MessageCenter.LoginLogoutRecordManager.Instance.RemoveLoginRecord(userId,
                applicationContext.DeviceId, true);
            SubProcessSrv.CloseAll();
            RecordLogWriteHelper.AddLogoutLog(LOG_NAME, true);

            IShellConfigService configSrv =ShellConfigSrv;
            var config = configSrv.Read();
            // With IsAutoLogin false, the first profile page on the next start does not log in
            // automatically.
            config.IsAutoLogin = false;
            configSrv.Write(config);

            // The new profile page is shown directly through the NavigationService, so
            // _currentMudule keeps its previous value.
            mainFrame.NavigationService.Navigate(CreateProfilePage());
            ShellMessageManager.DisconnectRemote();
            SetTitle();
            miLogOut.IsEnabled = false;

            _tipService.CloseALL();

            StopLoopingTransition();

            applicationContext.RaiseLoggedOut();
        }

        /// <summary>
        /// Click routed up from a CButton inside the grid. Its Tag holds the page name passed to
        /// RetrievePage.
        /// </summary>
        private void Grid_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var button = e.OriginalSource as CButton;
            ChangePageByButton(button);
        }

        /// <summary>
        /// Logs a page-change record before navigating, records the module afterwards, then marks
        /// the button as selected.
        /// </summary>
        private void ChangePageByButton(CButton button)
        {
            var pageName = button.Tag.ToString();
            NavigatePage(pageName, () =>
            {
                RecordLogWriteHelper.AddOperationLog(pageName, LANTAVO.Desktop.RestfulService.Record.OperateType.ChangePage.ToString(), LOG_NAME, null, true);
            }, () =>
            {
                _currentMudule = pageName;
            });

            button.IsSelected = true;
        }

        /// <summary>
        /// For Border tabs, it highlights the tab icons first, then navigates with the same logging
        /// and module recording. It also keeps the selection border in the tab's grid column.
        /// </summary>
        private void ChangePageByButton(Border button)
        {
            SetPageButtonDefaultStyle(button);

            var pageName = button.Tag.ToString();
            NavigatePage(pageName, () =>
            {
                RecordLogWriteHelper.AddOperationLog(pageName, LANTAVO.Desktop.RestfulService.Record.OperateType.ChangePage.ToString(), LOG_NAME, null, true);
            }, () =>
            {
                _currentMudule = pageName;
            });

            Grid.SetColumn(borderSelected, Grid.GetColumn(button));
        }

        /// <summary>
        /// Tab clicks arrive from Border elements whose Tag names the page.
        /// </summary>
        private void btnPage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var button = sender as Border;
            ChangePageByButton(button);
        }

        /// <summary>
        /// Moves the selection border to the button's column. Each tab icon gets its selected image
        /// when that tab is the given button and its plain image otherwise. New BitmapImage objects
        /// are created on every call.
        /// </summary>
        private void SetPageButtonDefaultStyle(Border button)
        {
            Grid.SetColumn(borderSelected, Grid.GetColumn(button));

            imgProfile.Source = button == btnProfile ? new BitmapImage(new Uri("pack://application:,,,/LANTAVO.Desktop.Resource;component/Images/profile_selected.png", UriKind.RelativeOrAbsolute)) : new BitmapImage(new Uri("pack://application:,,,/LANTAVO.Desktop.Resource;component/Images/profile.png", UriKind.RelativeOrAbsolute));

            imgRemoteAssist.Source = button == btnRemoteAssist ? new BitmapImage(new Uri("pack://application:,,,/LANTAVO.Desktop.Resource;component/Images/remoteassist_selected.png", UriKind.RelativeOrAbsolute)) : new BitmapImage(new Uri("pack://application:,,,/LANTAVO.Desktop.Resource;component/Images/remoteassist.png", UriKind.RelativeOrAbsolute));

            imgIssue.Source = button == btnIssue ? new BitmapImage(new Uri("pack://application:,,,/LANTAVO.Desktop.Resource;component/Images/training_selected.png", UriKind.RelativeOrAbsolute)) : new BitmapImage(new Uri("pack://application:,,,/LANTAVO.Desktop.Resource;component/Images/training.png", UriKind.RelativeOrAbsolute));

            imgTrainig.Source = button == btnTrainig ? new BitmapImage(new Uri("pack://application:,,,/LANTAVO.Desktop.Resource;component/Images/issue_selected.png", UriKind.RelativeOrAbsolute)) : new BitmapImage(new Uri("pack://application:,,,/LANTAVO.Desktop.Resource;component/Images/issue.png", UriKind.RelativeOrAbsolute));

            imgOperation.Source = button == btnOperation ? new BitmapImage(new Uri("pack://application:,,,/LANTAVO.Desktop.Resource;component/Images/operation_selected.png", UriKind.RelativeOrAbsolute)) : new BitmapImage(new Uri("pack://application:,,,/LANTAVO.Desktop.Resource;component/Images/operation.png", UriKind.RelativeOrAbsolute));

            imgToolbox.Source = button == btnToolbox ? new BitmapImage(new Uri("pack://application:,,,/LANTAVO.Desktop.Resource;component/Images/toolbox_selected.png", UriKind.RelativeOrAbsolute)) : new BitmapImage(new Uri("pack://application:,,,/LANTAVO.Desktop.Resource;component/Images/toolbox.png", UriKind.RelativeOrAbsolute));
        }

        /// <summary>
        /// Builds a new page on every call; nothing is cached between navigations. Names without a
        /// branch fall back to WaitingPage, so the result is never null.
        /// </summary>
        private Page RetrievePage(string pageName)
        {
            Page page = null;
            if (pageName == "Issue")
            {
                page = new LANTAVO.Desktop.Module.Issue.IssuePage();
            }
            else if (pageName == "Profile")
            {
                page = CreateProfilePage();
            }
            else if (pageName == "Training")
            {
                page = new LANTAVO.Desktop.Module.Training.TrainingPage();
            }
            else if (pageName == "Toolbox")
            {
                page = new LANTAVO.Desktop.Module.Toolbox.ToolboxPage();
            }
            else if (pageName == "RemoteAssist")
            {
                // CN users get RemoteAssistPage and all other areas get RemoteAssistPageTW. This
                // instance is separate from the one kept by the RemoteAssistPageTW property.
                if (UserSession.Current.IsCNArea)
                {
                    page = new LANTAVO.Desktop.Module.RemoteAssist.RemoteAssistPage();
                }
                else
                {
                    page = new LANTAVO.Desktop.Module.RemoteAssist.RemoteAssistPageTW();
                }
            }
            else if (pageName == "Operation")
            {
                var userSession = UserSession.Current;
                // TW users get AIOps, Norvaza or the advertise page depending on the activation
                // state. A CN user needs a login.
                if (userSession.IsTWArea)
                {
                    //台湾客户，要先检取是否购买，再从有效期内的产品里看是否开通，才显示Kewei界面
                    HasActivatedProduct(false);
                    // HasActivatedProduct(false) starts a query through
                    // AsyncRequestExecuter.Execute, so the choice here reads _hasActivated as left
                    // by an earlier query. The query's finally handler later passes its result to
                    // CheckAndSetActivateOperationPage. _hasAiopsEid is checked first.
                    if (_hasAiopsEid)
                    {
                        page = new LANTAVO.Desktop.Module.Operation.OperationPage_Aiops();
                    }
                    else if (_hasActivated)
                    {
                        page = OperationPage_Norvaza;
                    }
                    else
                    {
                        page = new LANTAVO.Desktop.Module.Operation.OperationPage_AiopsAdvertise();
                    }
                }
                else if (userSession.IsCNArea && userSession.IsLogin)
                {
                    // CN users reach this branch only when logged in. The module count alone
                    // decides between the AIOps page and its advert page.
                    if (_hasAiopsEid)
                    {
                        page = new LANTAVO.Desktop.Module.Operation.OperationPage_Aiops();
                    }
                    else
                    {
                        page = new LANTAVO.Desktop.Module.Operation.OperationPage_AiopsAdvertise();
                    }
                }
                else
                {
                    // CN users without a login, and areas other than CN and TW, see the waiting
                    // page.
                    page = new WaitingPage();
                }
            }
            else
            {
                page = new WaitingPage();
            }

            return page;
        }

        /// <summary>
        /// Builds a new page on every read. Its ITInstall event forces the EsClient install check
        /// past the once-a-day limit.
        /// </summary>
        private OperationPage_Norvaza OperationPage_Norvaza
        {
            get
            {
                var operationPage = new LANTAVO.Desktop.Module.Operation.OperationPage_Norvaza();
                operationPage.ITInstall += (s, e) =>
                {
                    DetectQuickInstallEsClient(true);
                };
                return operationPage;
            }
        }

        /// <summary>
        /// Same as above, for OperationPage_Advertise.
        /// </summary>
        private OperationPage_Advertise OperationPage_Advertise
        {
            get
            {
                var operationPage = new LANTAVO.Desktop.Module.Operation.OperationPage_Advertise();
                operationPage.ITInstall += (s, e) =>
                {
                    DetectQuickInstallEsClient(true);
                };
                return operationPage;
            }
        }

        /// <summary>
        /// The single controlled-connection window. It is set when a connected notice arrives and
        /// set back to null when the window closes.
        /// </summary>
        private Desktop.Module.Operation.Aiops.RemoteConnectControlledWindow RemoteConnectControlledWin { get; set; }

        /// <summary>
        /// Closes through CloseCore directly, skipping the hide-or-close choice of
        /// CloseCommand_Execute.
        /// </summary>
        private void btnClose_Click(object sender, EventArgs e)
        {
            CloseCore();
        }

        /// <summary>
        /// 关闭界面
        /// </summary>
        private void CloseCore()
        {
            //未保存的VNC无人值守提示
            if (CheckHasVNCNobody())
            {
                // Returning here keeps the window open when the user does not confirm the VNC
                // warning.
                return;
            }
            // Logout and shutdown records are written before Close, which runs the teardown in
            // OnClosed. Shutdown then ends the application, unless Application.Current is already
            // gone.
            RecordLogWriteHelper.AddLogoutLog(LOG_NAME, true);
            RecordLogWriteHelper.AddShutDownLog("RecordWriteHelper");
            this.Close();
            //退出
            var application = System.Windows.Application.Current;
            if (application != null)
            {
                application.Shutdown();
            }
        }

        /// <summary>
        /// 未保存的VNC无人值守验证
        /// </summary>
        /// <returns></returns>
        private bool CheckHasVNCNobody()
        {
            // Returns true to cancel the caller's close, logout or user switch. That happens only
            // for a logged-in user outside CN when the TW remote page has ids, the stored
            // configuration reports a VNC nobody mismatch, and the user answers the warning with
            // anything but OK. Reading RemoteAssistPageTW creates that cached page on first use.
            var session = ApplicationContext.Current;
            if (session.IsCNArea)
            {
                return false;
            }
            //没登录
            if (!session.IsLogin)
            {
                return false;
            }

            if (RemoteAssistPageTW.HasIds())
            {
                //本地VNC与服务器远程VNC状态不一致
                bool isHasVncNobody = ShellConfigSrv.Read().CheckHasVNCNobody();
                if (isHasVncNobody)
                {
                    MessageBoxResult result = ScpMessageBox.Show(TryFindResource("VNCClosingWithNobodyTip") as string, TryFindResource("VNCWarning") as string,
                        ScpMessageButtonType.OKCancel, MessageBoxImage.Warning, null, true);
                    if (result != MessageBoxResult.OK)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Tray menu Show: logs the action and restores the window together with its taskbar entry.
        /// </summary>
        private void menuShow_Click(object sender, EventArgs e)
        {
            RecordLogWriteHelper.AddOperationLog("SCP", LANTAVO.Desktop.RestfulService.Record.OperateType.Show.ToString(), LOG_NAME, null, true);

            if (System.Windows.Application.Current == null) { return; }
            this.WindowState = WindowState.Normal;
            this.ShowInTaskbar = true;
            this.Show();
        }

        /// <summary>
        /// Only the left button restores the window. WndProc builds such a left click for one of
        /// its messages.
        /// </summary>
        private void NotificationAreaIcon_MouseClick(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                RecordLogWriteHelper.AddOperationLog("SCP", LANTAVO.Desktop.RestfulService.Record.OperateType.Show.ToString(), LOG_NAME, null, true);

                if (System.Windows.Application.Current == null) { return; }
                this.WindowState = WindowState.Normal;
                this.ShowInTaskbar = true;
                this.Show();
            }
        }

        /// <summary>
        /// Opens the settings dialog. A language change relabels the tray menu and, when customer
        /// info exists, refetches it and refreshes the title. After the dialog closes, the current
        /// module is rebuilt and the ProductChanged handler is removed. The lambdas stay on that
        /// dialog instance, which is not used again.
        /// </summary>
        private void miSetting_Click(object sender, RoutedEventArgs e)
        {
            SettingWindow win = new SettingWindow();
            win.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            win.Owner = this;

            win.ProductChanged += new EventHandler(SettingWindow_ProductChanged);
            win.LanguageChaged += ((ss, ee) =>
            {
                menuShow.Text = TryFindResource("Show") as string;
                menuClose.Text = TryFindResource("Close") as string;
                ctxMenu.Text = TryFindResource("Menu") as string;

                ctxMenu.ReloadMultiLanguage();
                if(ApplicationContext.Current.CustomerBasicInfo!=null)
                {
                    // The Wait below blocks the calling thread for up to five seconds. It reads
                    // CustomerBasicInfo.ProductInfo.ProductCode, so product info must be set
                    // whenever customer info is.
                    var customerInfoTask = new CustomerService().GetCustomerInfoByUserId(ApplicationContext.Current.AccessToken, ApplicationContext.Current.UserId, ApplicationContext.Current.CustomerBasicInfo.ProductInfo.ProductCode, ApplicationContext.Current.Language);
                    bool completed = false;
                    try
                    {
                        // Wait throws an AggregateException for a faulted task; it is swallowed
                        // and completed stays false. A timeout returns false. In both cases the
                        // old customer info stays.
                        completed = customerInfoTask.Wait(5000);
                    }
                    catch (AggregateException)
                    {
                    }
                    if (completed && customerInfoTask.Exception == null && customerInfoTask.Result != null && customerInfoTask.Result.Data != null)
                    {
                        ApplicationContext.Current.CustomerBasicInfo = customerInfoTask.Result.Data.CustomerBasicInfo;
                    }
                    SetTitle();
                }
            });
            // The settings dialog can ask for the pending VNC nobody state to be processed again.
            win.OpenVNCNobody += ((ss, ee) =>
            {
                ProcessVNCNobody();
            });
            win.ShowDialog();

            if (System.Windows.Application.Current != null)
            {
                NavigatePage(_currentMudule);
            }

            win.ProductChanged -= SettingWindow_ProductChanged;
        }

        private void SettingWindow_ProductChanged(object sender, EventArgs e)
        {
            SetTitle();
        }

        /// <summary>
        /// Raised by LoginCommand during a user switch. It saves the new service region, logs the
        /// current user out locally and waits one second on the calling thread. It then stores the
        /// language and region in the context, reloads strings, and logs in according to
        /// ShellConfig.UserType before returning to Profile. Any exception is logged and shown with
        /// its stack trace.
        /// </summary>
        private void SwitchUserByWindow(object sender, LANTAVO.Desktop.Core.Events.SwitchUserByWindowArgs e)
        {
            try
            {
                var shellConfig = e.ShellConfig;

                //更新环境配置档 开始
                var serviceRegionConfigObject = ServiceRegionConfigSrv.Read();
                // Only ServiceRegion changes; the rest of the region configuration is written back
                // as it was read.
                serviceRegionConfigObject.ServiceRegion = shellConfig.ServiceRegion;
                ServiceRegionConfigSrv.Write(serviceRegionConfigObject);
                //更新环境配置档 结束

                //退出
                LoginOut();

                System.Threading.Thread.Sleep(1000);

                //更新applicationContext
                var applicationContext = ApplicationContext.Current;
                applicationContext.Language = shellConfig.Language;
                applicationContext.ServiceRegion = shellConfig.ServiceRegion;
                applicationContext.PersistUserSession();

                LoadMultiLanguage();
                if (shellConfig.UserType == LANTAVO.Desktop.Core.Enums.EnumUserType.WechatMP.ToString())
                {
                    // WechatMP users get the modal WechatLoginWindow. No relogin command is
                    // attached to it here.
                    var weChatLoginWindow = new LANTAVO.Desktop.Shell.Account.Wechat.WechatLoginWindow();
                    weChatLoginWindow.Owner = Window.GetWindow(this);
                    weChatLoginWindow.ShowDialog();
                }
                else if (shellConfig.UserType == LANTAVO.Desktop.Core.Enums.EnumUserType.ERP.ToString())
                {
                    // ERP users get a login window shown without an owner and not modally, and
                    // ERP_Login starts the login at once. Success runs a ReloginCommand.
                    var loginWindow = new LANTAVO.Desktop.Shell.Account.LoginWindow();
                    loginWindow.ERPLogin += ((io, ie) =>
                    {
                        var lc = new ReloginCommand();
                        lc.ModuleNavigateRequired += ModuleNavigateRequired;
                        lc.MessagePopupRequired += MessagePopupRequired;
                        lc.Excecuted += CommandExcecuted;
                        lc.Execute(this);
                    });
                    loginWindow.Show();
                    loginWindow.ERP_Login();
                }
                else if (shellConfig.UserType == LANTAVO.Desktop.Core.Enums.EnumUserType.EService.ToString())
                {
                    // EService users: with a stored user name and EService password, the window
                    // logs in directly as a switch. Otherwise it is shown modally for input.
                    // Success runs a ReloginCommand.
                    ESCloudLoginWindow loginWindow = new ESCloudLoginWindow(shellConfig);
                    loginWindow.Owner = Window.GetWindow(this);
                    loginWindow.TWESCloudLogin += ((io, ie) =>
                    {
                        var lc = new ReloginCommand();
                        lc.ModuleNavigateRequired += ModuleNavigateRequired;
                        lc.MessagePopupRequired += MessagePopupRequired;
                        lc.Excecuted += CommandExcecuted;
                        lc.Execute(this);
                    });

                    //如可以从ShellConfig中取到用户名和密码，则直接登入，不需要弹出界面不要二次入
                    if (string.IsNullOrEmpty(shellConfig.EServiceUserName) || string.IsNullOrEmpty(shellConfig.EServiceUserPwd))
                    {
                        loginWindow.ShowDialog();
                    }
                    else
                    {
                        loginWindow.IsSwitchUser = true;
                        loginWindow.Show();
                        loginWindow.DoLogin();
                    }
                }
                else if (shellConfig.UserType == LANTAVO.Desktop.Core.Enums.EnumUserType.ESCloud.ToString())
                {
                    // ESCloud users follow the same stored-credential rule with UserName and
                    // EsCloudUserPwd. No TWESCloudLogin handler is attached here, so no
                    // ReloginCommand runs from this window.
                    ESCloudLoginWindow loginWindow = new ESCloudLoginWindow(shellConfig);
                    loginWindow.Owner = Window.GetWindow(this);
                    //如可以从ShellConfig中取到用户名和密码，则直接登入，不需要弹出界面不要二次入
                    if (string.IsNullOrEmpty(shellConfig.UserName) || string.IsNullOrEmpty(shellConfig.EsCloudUserPwd))
                    {
                        loginWindow.ShowDialog();
                    }
                    else
                    {
                        loginWindow.IsSwitchUser = true;
                        loginWindow.Show();
                        loginWindow.DoLogin();
                    }
                }
                // Highlights the Profile tab after navigating. _currentMudule is not updated by
                // this call.
                NavigatePage("Profile", null, () =>
                {
                    SetPageButtonDefaultStyle(btnProfile);
                });
                DisplayNewADV();
            }
            catch (Exception ex)
            {
                LoggerUtils.Error(LOG_NAME, "SwitchUserByWindow Error ", ex);
                ScpMessageBox.Show(ex.Message + ex.StackTrace, System.Windows.MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// 本地远程签名
        /// 台湾客户需要登录才显示的界面
        /// </summary>
        private void ChangeRemoteTabDisplayName()
        {
            // Shows the CN remote tab label in the CN area and the TW label elsewhere. It runs on
            // Loaded, after a region change on the profile page, and after login.
            if (ApplicationContext.Current.IsCNArea)
            {
                txbRemoteAssistTW.Visibility = System.Windows.Visibility.Collapsed;
                txbRemoteAssist.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                txbRemoteAssist.Visibility = System.Windows.Visibility.Collapsed;
                txbRemoteAssistTW.Visibility = System.Windows.Visibility.Visible;
            }
        }

        //用于切换用户
        private void LoginOut()
        {
            // Used by SwitchUserByWindow. With a user id, it runs the local LogoutCore only. An
            // exception is shown in a message box and the switch continues.
            if (!string.IsNullOrEmpty(ApplicationContext.Current.UserId))
            {
                try
                {
                    LogoutCore(); //@20170510 直接登出【v2.4版本修改登出流程，不再调用服务器上的登出信息。此方法各客户端可能是一致的】
                }
                catch (Exception ex)
                {
                    ScpMessageBox.Show(ex.Message, System.Windows.MessageBoxImage.Error);
                }
            }


        }

        /// <summary>
        /// Cancels the switch when the VNC warning is not confirmed.
        /// </summary>
        private void SwitchUserWindow_BeforeUserChange(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (CheckHasVNCNobody())
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Multi-service-code switches ask the server synchronously. On success the user is logged
        /// out and back in under the new code; a failure is only logged and the session stays.
        /// Other switches clear the TW VNC flags of the target user, close tips, and log in through
        /// ExecuteBySwitchUser with SwitchUserByWindow attached.
        /// </summary>
        private void SwitchUserWindow_UserChanged(object sender, LANTAVO.Desktop.Core.Events.SwitchUserEventArgs e)
        {
           
            if(e.IsMutiServicecode)
            {
                if (SwitchServiceCode(e.UserId,e.ServiceCode))
                {
                    MenuLogoutCore();
                    SwitchServiceCode_ReLogin(e.UserId);
                }
                else
                {
                    LogHelper.ExceptionLog(LOG_NAME, "switch service code fail. UserId:" + e.UserId + "  ServiceCode:" + e.ServiceCode,"");
                }
                return;
            }

            if (!UserSession.Current.IsCNArea)
            {
                ClearRemoteVNCInfo_TW(e.UserId);
            }

            _tipService.CloseALL();

            var lc = new LoginCommand();
            lc.ModuleNavigateRequired += ModuleNavigateRequired;
            lc.MessagePopupRequired += MessagePopupRequired;
            lc.Excecuted += CommandExcecuted;
            lc.CouponLoginRequired += new EventHandler<EventArgs>(CouponLoginRequired);
            lc.SwitchUserByWindow += SwitchUserByWindow;
            lc.ExecuteBySwitchUser(e.UserId, this);
        }

        /// <summary>
        /// Logs in again as userId after a service-code change. Both callers run MenuLogoutCore
        /// first.
        /// </summary>
        private void SwitchServiceCode_ReLogin(string userId)
        {
            _tipService.CloseALL();

            var lc = new LoginCommand();
            lc.ModuleNavigateRequired += ModuleNavigateRequired;
            lc.MessagePopupRequired += MessagePopupRequired;
            lc.Excecuted += CommandExcecuted;
            lc.CouponLoginRequired += new EventHandler<EventArgs>(CouponLoginRequired);
            lc.SwitchUserByWindow += SwitchUserByWindow;
            lc.ExecuteFromSwitchServiceCode(userId, this);
        }
        /// <summary>
        /// Returns the outcome of a server-side service-code switch. The result lives in a captured
        /// local, so this relies on ExecuteSynch having run the response or error handler before it
        /// returns. Success is code "0" here, not "200". On success the new code is also saved to
        /// the shell configuration.
        /// </summary>
        private bool SwitchServiceCode(string userId, string switchServiceCode)
        {
            bool isSwitchSucces = false;
            new AsyncRequestExecuter<ResponseBase>()
                .ConfigureRequest( _mutiServiceCodeService.UserSwitchServiceCode(string.Empty, userId, switchServiceCode) )
                .UseResponseHander(res =>
                {
                    if(res.Code=="0")
                    {
                        LogHelper.OperationLog(LOG_NAME, "switch service code success.");
                        isSwitchSucces = true;

                        ShellConfigService service = new ShellConfigService();
                        ShellConfig config = service.Read();
                        config.ServiceCode = switchServiceCode;
                        service.Write(config);
                    }
                    else
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "switch service code fail",res.ErrMsg);
                        isSwitchSucces = false;
                    }
                    
                }).Error(response =>
                {
                    // Errors are logged, and the switch is reported as failed.
                    LogHelper.ExceptionLog(LOG_NAME, response.ErrorMessage, response.ErrorException);
                    string message;

                    if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out message))
                    {
                        message = response.ErrorMessage;
                    }
                    isSwitchSucces = false;
                }).ExecuteSynch(true);

            return isSwitchSucces;
        }

        /// <summary>
        /// Shows the About dialog centred on this window.
        /// </summary>
        private void miAbout_Click(object sender, RoutedEventArgs e)
        {
            var aboutWin = new AboutWindow();
            aboutWin.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            aboutWin.Owner = this;
            aboutWin.ShowDialog();
        }

        /// <summary>
        /// Menu logout: the VNC warning may cancel it before the server logout runs.
        /// </summary>
        private void miLogout_Click(object sender, RoutedEventArgs e)
        {
            //未保存的VNC无人值守提示
            if (CheckHasVNCNobody())
            {
                return;
            }
            MenuLogoutCore();
        }

        /// <summary>
        /// Server logout followed by local logout. Outside CN, the remote VNC flags are cleared
        /// before the request. With no user id nothing happens, not even the Profile navigation.
        /// The wait blocks the UI thread for up to five seconds.
        /// </summary>
        private void MenuLogoutCore()
        {
            //从菜单中登出
            _scpUserLogoutService = new SCPUserLogoutService();
            var applicationContext = ApplicationContext.Current;
            string userId = applicationContext.UserId;

            if (!UserSession.Current.IsCNArea)
            {
                ClearRemoteVNCInfo_TW(userId);
            }

            if (!string.IsNullOrEmpty(userId))
            {
                var task = _scpUserLogoutService.Logout(applicationContext.AccessToken, userId);
                try
                {
                    // A faulted task makes Wait throw, so the catch logs it and the session stays
                    // logged in. A timeout returns false without an exception, and LogoutCore runs
                    // anyway.
                    task.Wait(5000);
                    if (task.Exception != null)
                    {
                        LoggerUtils.ExceptionLog("shell", "task.Exception.Message", task.Exception);
                    }
                    else
                    {
                        LogoutCore();
                    }
                }
                catch (Exception ex)
                {
                    LoggerUtils.ExceptionLog("shell", "task.Exception.Message", ex);
                }
                finally
                {
                    // The Profile page and tab are shown whatever the outcome, and _currentMudule
                    // is left as it was.
                    this.NavigatePage("Profile");
                    this.SetPageButtonDefaultStyle(this.btnProfile);
                }
            }
        }

        /// <summary>
        /// Checks the clipboard for a knowledge-share string and opens ShareWindow for it. Any
        /// exception, such as a payload that does not parse, is logged without showing anything.
        /// </summary>
        private void WindowBase_Activated(object sender, EventArgs e)
        {
            try
            {
                // This runs on every activation. The clipboard is cleared once a share string
                // opens the share window, so it does not open again on the next activation.
                string text = System.Windows.Forms.Clipboard.GetText();
                if (!string.IsNullOrEmpty(text))
                {
                    // 知识问答分享字符串含 kbshare，参数带 opid、kbid、dataSource；
                    // 另外的分享字符串形如 #kb...#
                    Match m = Regex.Match(text, "kbshare");
                    if (m.Success)
                    {
                        // When the app was started from the web, the share is skipped and the
                        // clipboard left as it is, so this check repeats on later activations.
                        if (App.StartByWEB)
                        {
                            return;
                        }
                        string[] textParts = text.Split('?');
                        string queryString = textParts.Length > 1 ? textParts[1] : "";
                        // Example: dataSource=A&opid=12&kbid=7 gives datasource A, share id 12 and
                        // kbid 7. Datasource comes from the first piece of the split, which is the
                        // text before any dataSource= unless the query starts with it. opid and
                        // kbid come from the text after their key, up to the next &.
                        string getdatasource = queryString.Split(new string[] { "dataSource=", "datasource=" }, StringSplitOptions.RemoveEmptyEntries).Length > 0 ?
                                        queryString.Split(new string[] { "dataSource=", "datasource=" }, StringSplitOptions.RemoveEmptyEntries)[0].Split('&')[0] : "";
                        string getsharedid = queryString.Split(new string[] { "opid=" }, StringSplitOptions.RemoveEmptyEntries).Length > 1 ?
                                        queryString.Split(new string[] { "opid=" }, StringSplitOptions.RemoveEmptyEntries)[1].Split('&')[0] : "";
                        string getkbid = queryString.Split(new string[] { "kbid=" }, StringSplitOptions.RemoveEmptyEntries).Length > 1 ?
                                        queryString.Split(new string[] { "kbid=" }, StringSplitOptions.RemoveEmptyEntries)[1].Split('&')[0] : "";
                        long getshareIdLong = -1;
                        // TryParse sets the value to 0 when opid is missing or not a number,
                        // replacing the -1 above.
                        long.TryParse(getsharedid, out getshareIdLong);
                        // The clipboard is cleared before the dialog opens, so the same text does
                        // not open the share window again.
                        System.Windows.Forms.Clipboard.Clear();
                        var sh = new ShareWindow();
                        sh.isNewUrl = true;
                        sh.getshareId = getshareIdLong;
                        sh.getdatasource = getdatasource;
                        sh.getserviceRegion = ApplicationContext.Current.ServiceRegion;
                        sh.getkbid = getkbid;
                        sh.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                        sh.Owner = this;
                        // Login from the share window uses the same area rule as the profile page,
                        // then rebuilds the profile page without changing _currentMudule.
                        sh.LoginEvent += ((o, ex) =>
                        {
                            if (!ApplicationContext.Current.IsCNArea)
                            {
                                ESCloudLoginWindow loginWindow = new ESCloudLoginWindow();
                                loginWindow.Owner = Window.GetWindow(this);
                                loginWindow.TWESCloudLogin += ((io, ie) =>
                                {
                                    var lc = new ReloginCommand();
                                    lc.ModuleNavigateRequired += ModuleNavigateRequired;
                                    lc.MessagePopupRequired += MessagePopupRequired;
                                    lc.Excecuted += CommandExcecuted;
                                    lc.Execute(this);
                                });
                                loginWindow.ShowDialog();
                            }
                            else
                            {
                                var loginWindow = new LANTAVO.Desktop.Shell.Account.LoginWindow();
                                loginWindow.Owner = Window.GetWindow(this);
                                loginWindow.ERPLogin += ((io, ie) =>
                                {
                                    var lc = new ReloginCommand();
                                    lc.ModuleNavigateRequired += ModuleNavigateRequired;
                                    lc.MessagePopupRequired += MessagePopupRequired;
                                    lc.Excecuted += CommandExcecuted;
                                    lc.Execute(this);
                                });
                                loginWindow.ShowDialog();
                            }

                            //重新显示tab模块界面
                            if (System.Windows.Application.Current == null) { return; }
                            mainFrame.NavigationService.Navigate(CreateProfilePage());
                        });
                        sh.ShowDialog();
                    }
                    else
                    {
                        // Other share strings carry a Base64-encoded number between #kb and the
                        // next #, and the lazy match takes the first such pair. A payload that
                        // does not decode to a number throws before the clipboard is cleared, so
                        // the outer catch logs it and the text stays.
                        Match ms = Regex.Match(text, @"#kb([\s\S]*?)#");
                        if (ms.Success)
                        {
                            long getshareId = long.Parse(Base64Helper.DecodeBase64(ms.Result("$1")));
                            System.Windows.Forms.Clipboard.Clear();
                            var sh = new ShareWindow();
                            sh.isNewUrl = false;
                            sh.getshareId = getshareId;
                            sh.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                            sh.Owner = this;
                            sh.LoginEvent += ((o, ex) =>
                            {
                                if (!ApplicationContext.Current.IsCNArea)
                                {
                                    ESCloudLoginWindow loginWindow = new ESCloudLoginWindow();
                                    loginWindow.Owner = Window.GetWindow(this);
                                    loginWindow.TWESCloudLogin += ((io, ie) =>
                                    {
                                        var lc = new ReloginCommand();
                                        lc.ModuleNavigateRequired += ModuleNavigateRequired;
                                        lc.MessagePopupRequired += MessagePopupRequired;
                                        lc.Excecuted += CommandExcecuted;
                                        lc.Execute(this);
                                    });
                                    loginWindow.ShowDialog();
                                }
                                else
                                {
                                    var loginWindow = new LANTAVO.Desktop.Shell.Account.LoginWindow();
                                    loginWindow.Owner = Window.GetWindow(this);
                                    loginWindow.ERPLogin += ((io, ie) =>
                                    {
                                        var lc = new ReloginCommand();
                                        lc.ModuleNavigateRequired += ModuleNavigateRequired;
                                        lc.MessagePopupRequired += MessagePopupRequired;
                                        lc.Excecuted += CommandExcecuted;
                                        lc.Execute(this);
                                    });
                                    loginWindow.ShowDialog();
                                }

                                //重新显示tab模块界面
                                if (System.Windows.Application.Current == null) { return; }
                                mainFrame.NavigationService.Navigate(CreateProfilePage());
                            });
                            sh.ShowDialog();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerUtils.Error(LOG_NAME, TryFindResource("WindowBase_Activated_ERROR") as string, ex);
            }
        }

        /// <summary>
        /// Closes child processes while the window is closing. A failure is logged, so closing
        /// continues.
        /// </summary>
        private void WindowBase_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                SubProcessSrv.CloseAll();
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, "main window closing close all process fail.", ex);
            }
        }

        /// <summary>
        /// 个人中心
        /// </summary>
        private void miPersonal_Click(object sender, RoutedEventArgs e)
        {
            // CheckCustomerState returns a message when the customer state blocks the feature; the
            // message is shown and nothing launches. Otherwise the announcement helper opens with
            // -et P. miEMall_Click and miAnn_Click use the same gate.
            bool isInspectCustomer = false;

            //贸易云 EIDM IT端等客户若客户状态为暂无服务或已成交暂停服务
            var appContext = ApplicationContext.Current;
            string checkResultMessage = appContext.CheckCustomerState(isInspectCustomer);
            if (!string.IsNullOrWhiteSpace(checkResultMessage))
            {
                ScpMessageBox.Show(checkResultMessage, System.Windows.MessageBoxImage.Warning);
            }
            else
            {
                StringBuilder sb = new StringBuilder("-u ");
                sb.Append(appContext.UserId);
                sb.Append(" -at ");
                sb.Append(appContext.AccessToken);
                sb.Append(" -et P");

                string sharedDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SHARED_FOLDER_NAME);
                string errmsg;
                if (!SubProcessSrv.OpenWithParams(Path.Combine(sharedDir, ANNOUNCEMENT_EXE), sb.ToString(), sharedDir, out errmsg, null))
                {
                    ScpMessageBox.Show(errmsg, System.Windows.MessageBoxImage.Error);
                }
            }

        }

        /// <summary>
        /// Opens one of two fixed web addresses through the shell, chosen by the CN area flag.
        /// </summary>
        private void miFunction_Click(object sender, RoutedEventArgs e)
        {
            if (LANTAVO.Desktop.Core.Session.UserSession.Current.IsCNArea)
            {
                System.Diagnostics.Process.Start(@"http://es-ygj-cn.example");
            }
            else
            {
                System.Diagnostics.Process.Start(@"http://es-ygj.example");
            }

        }

        /// <summary>
        /// Uses the same customer-state gate. The TELBERA_EXE helper gets only the user id and
        /// token, with no -et value.
        /// </summary>
        private void miEMall_Click(object sender, RoutedEventArgs e)
        {
            bool isInspectCheck = false;
            var appContext = ApplicationContext.Current;
            string checkResultMessage = appContext.CheckCustomerState(isInspectCheck);
            if (!string.IsNullOrWhiteSpace(checkResultMessage))
            {
                ScpMessageBox.Show(checkResultMessage, System.Windows.MessageBoxImage.Warning);
            }
            else
            {
                RecordLogWriteHelper.AddOperationLog("SalesOrder", LANTAVO.Desktop.RestfulService.Record.OperateType.Run.ToString(), LOG_NAME, null, true);

                StringBuilder sb = new StringBuilder("-u ");
                sb.Append(appContext.UserId);
                sb.Append(" -at ");
                sb.Append(appContext.AccessToken);
                string sharedDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SHARED_FOLDER_NAME);
                string errmsg;
                if (!SubProcessSrv.OpenWithParams(Path.Combine(sharedDir, TELBERA_EXE), sb.ToString(), sharedDir, out errmsg, null))
                {
                    ScpMessageBox.Show(errmsg, System.Windows.MessageBoxImage.Error);
                }
            }

        }

        /// <summary>
        /// Uses the same gate and helper as miPersonal_Click, logs the run as Announcement, and
        /// launches with -et A.
        /// </summary>
        private void miAnn_Click(object sender, RoutedEventArgs e)
        {
            bool isInspectCustomer = false;

            //贸易云 EIDM IT端等客户若客户状态为暂无服务或已成交暂停服务
            var appContext = ApplicationContext.Current;
            string checkResultMessage = appContext.CheckCustomerState(isInspectCustomer);
            if (!string.IsNullOrWhiteSpace(checkResultMessage))
            {
                ScpMessageBox.Show(checkResultMessage, System.Windows.MessageBoxImage.Warning);
            }
            else
            {
                RecordLogWriteHelper.AddOperationLog("Announcement", LANTAVO.Desktop.RestfulService.Record.OperateType.Run.ToString(), LOG_NAME, null, true);

                StringBuilder sb = new StringBuilder("-u ");
                sb.Append(appContext.UserId);
                sb.Append(" -at ");
                sb.Append(appContext.AccessToken);
                sb.Append(" -et A");

                string sharedDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SHARED_FOLDER_NAME);
                string errmsg;
                if (!SubProcessSrv.OpenWithParams(Path.Combine(sharedDir, ANNOUNCEMENT_EXE), sb.ToString(), sharedDir, out errmsg, null))
                {
                    ScpMessageBox.Show(errmsg, System.Windows.MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Without a login, nothing is requested. A non-empty purchase list replaces
        /// _contractPurchaseInfos and starts the advert animation when any item is purchased. An
        /// empty or null result leaves the old list and the timer as they were. Errors log the
        /// exception, the message and the content separately.
        /// </summary>
        private void DisplayNewADV()
        {
            if (!ApplicationContext.Current.IsLogin)
            {
                return;
            }

            var userSession = UserSession.Current;
            new AsyncRequestExecuter<ContractPurchaseInfoGetResponse>()
                .ConfigureRequest(UserSrv.GetPurchaseInfos(userSession.ServiceCode, userSession.AccessToken))
                .UseResponseHander(res =>
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            if (res != null && res.ContractPurchaseInfos != null && res.ContractPurchaseInfos.Count > 0)
                            {
                                _contractPurchaseInfos = res.ContractPurchaseInfos;
                                if (hasOperationProduct())
                                {
                                    StartLoopingTransition();
                                }
                            }
                        }));
                    })
                .Error(response =>
                    {
                        if (response.ErrorException != null)
                        {
                            LogHelper.ExceptionLog(LOG_NAME, "Error getting ContractPurchaseInfo", response.ErrorException);
                        }
                        LogHelper.ExceptionLog(LOG_NAME, "Error getting ContractPurchaseInfo", new Exception(response.ErrorMessage));
                        LogHelper.ExceptionLog(LOG_NAME, "Error getting ContractPurchaseInfo", new Exception(response.Content));
                    })
                .Execute();
        }

        /// <summary>
        /// Returns true when an item is purchased and, if product is given, has that ProductCode.
        /// Example: [A not purchased, B purchased] gives true with no product, true for B and false
        /// for A.
        /// </summary>
        private bool hasOperationProduct(string product = "")
        {
            if (_contractPurchaseInfos != null && _contractPurchaseInfos.Count > 0 &&
                _contractPurchaseInfos.FindIndex(o => o.IsPurchased && (string.IsNullOrWhiteSpace(product) || o.ProductCode == product)) >= 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Starts an activation query for the current service code outside CN, after isReset has
        /// cleared _hasActivated. A blank code reports false at once. While a query for the same
        /// code is running, further calls return. Otherwise the code is marked as in flight, and
        /// the finally handler applies the outcome and clears the mark.
        /// </summary>
        private void HasActivatedProduct(bool isReset = false)
        {
            if (isReset)
            {
                _hasActivated = false;
            }
            bool hasActivated = false;
            var userSession = UserSession.Current;
            if (userSession.IsCNArea)
            {
                return;
            }
            string svrcode = userSession.ServiceCode;

            if (string.IsNullOrWhiteSpace(svrcode))
            {
                // With no service code, the Operation page is checked against false right away and
                // both fields are cleared, without a request.
                CheckAndSetActivateOperationPage(hasActivated);
                _loadActivatedServiceCode = null;
                _hasActivated = false;
                return;
            }


            //bug 187778
            if (svrcode == _loadActivatedServiceCode)
            {
                // A query for this code is already running, and its finally handler will apply the
                // result. Example: two calls for S1 before the response arrives send a single
                // request.
                return;
            }

            _loadActivatedServiceCode = svrcode;
            new AsyncRequestExecuter<ProductSnmpRespons>()
               .ConfigureRequest(_esclientserviceService.GetActivatedProduct(svrcode))
               .UseResponseHander(res =>
               {
                   if (res == null)
                   {
                       LogHelper.ExceptionLog(LOG_NAME, svrcode + " get has activate product fail, response is empty.", new StackTrace().ToString());
                       return;
                   }

                   // Only a SUCCESS code with a non-empty product list counts as activated. An
                   // empty response, another code or an empty list is logged and leaves the local
                   // flag false.
                   string code = res.Code;
                   if (code != ResponseCode.SUCCESS.ToString())
                   {
                       LogHelper.ExceptionLog(LOG_NAME, svrcode + " get has activate product fail, code is " + code, res.ErrMsg);
                       return;
                   }

                   List<LANTAVO.Desktop.RestfulService.Esclientservice.Model.Product> activeStatus = res.productList;
                   if (activeStatus == null || activeStatus.Count == 0)
                   {
                       LogHelper.OperationLog(LOG_NAME, svrcode + " get has activate product list is empty or count is zero.");
                       return;
                   }

                   hasActivated = true;
               })
               .Error(response =>
               {
                   string message;
                   if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out message))
                   {
                       message = response.ErrorMessage;
                   }
                   StringBuilder msg = new StringBuilder();
                   var ex = response.ErrorException;
                   if (ex != null)
                   {
                       msg.Append(ex);
                   }
                   msg.Append(response.Content);
                   LogHelper.ExceptionLog(LOG_NAME, svrcode + " get has activate product error", msg.ToString());

               }).SetFinallyHandler(() =>
               {
                   // Applies the outcome to the visible page, then to _hasActivated, and releases
                   // the in-flight mark so a later call for the same code queries again.
                   CheckAndSetActivateOperationPage(hasActivated);
                   _hasActivated = hasActivated;
                   _loadActivatedServiceCode = null;
               })
               .Execute();
        }

        /// <summary>
        /// Only a visible page of the wrong kind gets swapped. An advertise page is replaced once
        /// activation is confirmed, and a Norvaza page is replaced once it is lost. Other pages
        /// are left alone.
        /// </summary>
        private void CheckAndSetActivateOperationPage(bool hasActivated)
        {
            // Uses Dispatcher.Invoke because one caller is the finally handler of an asynchronous
            // request. Navigating to Operation rebuilds the page through RetrievePage, and
            // _currentMudule is not changed.
            if (hasActivated)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    if (mainFrame.Content is OperationPage_Advertise)
                    {
                        NavigatePage("Operation");
                    }
                }));
            }
            else
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    if (mainFrame.Content is OperationPage_Norvaza)
                    {
                        NavigatePage("Operation");
                    }
                }));
            }
        }


        /// <summary>
        /// Builds the page, runs beforeAction, navigates the frame, then runs afterAction.
        /// RetrievePage never returns null, so both actions run whenever they are given. Callers
        /// that pass no afterAction leave _currentMudule unchanged.
        /// </summary>
        private void NavigatePage(string pageName, Action beforeAction = null, Action afterAction = null)
        {
            var page = RetrievePage(pageName);
            if (page != null)
            {
                if (beforeAction != null)
                {
                    beforeAction();
                }
                mainFrame.Navigate(page);
                if (afterAction != null)
                {
                    afterAction();
                }
            }

        }

        /// <summary>
        /// Uses a clone of the Animation storyboard, so the shared resource is not modified, and
        /// sets the BackEaseOut equation on its first two children, both of which must be
        /// PennerDoubleAnimation. It then creates a stopped three-second timer whose tick replays
        /// the storyboard on imgNew.
        /// </summary>
        private void IniLoopingTransition()
        {
            _equation = (Equations)Enum.Parse(typeof(Equations), "BackEaseOut");

            Storyboard board = (this.FindResource("Animation") as Storyboard).Clone();
            ((board.Children[0]) as PennerDoubleAnimation).Equation = _equation;
            ((board.Children[1]) as PennerDoubleAnimation).Equation = _equation;

            if (board == null)
            {
                return;
            }

            _restTimer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Normal);
            _restTimer.Interval = new TimeSpan(0, 0, 3);
            _restTimer.Tick += ((e, m) =>
            {
                board.Begin(imgNew);
            });
        }

        /// <summary>
        /// TW users only. Stopping before starting restarts the three-second interval from now when
        /// the timer is already running.
        /// </summary>
        private void StartLoopingTransition()
        {
            if (UserSession.Current.IsTWArea)
            {
                if (_restTimer != null)
                {
                    _restTimer.Stop();
                }
                _restTimer.Start();
            }
 
        }

        /// <summary>
        /// Called from LogoutCore. A later DisplayNewADV can start the timer again.
        /// </summary>
        private void StopLoopingTransition()
        {
            if (_restTimer != null)
            {
                _restTimer.Stop();
            }
        }

        /// <summary>
        /// TW users only. On a separate task, it reads the install configuration, finds or creates
        /// the EsClient entry, and probes at most once a day unless isForce is set. A matched probe
        /// may show the agree and install dialogs on the UI thread. Once the probe has started, the
        /// finally block saves the status and refreshes an advert or Norvaza page. Faults are only
        /// logged, by the continuation.
        /// </summary>
        private void DetectQuickInstallEsClient(bool isForce = false)
        {
            var applicationContext = ApplicationContext.Current;
            if (!applicationContext.IsTWArea)
            {
                LogHelper.OperationLog("DetectEsClientInstall", "show quick install esclient stop by service region not TW!" + applicationContext.ServiceRegion);
                return;
            }

            Task.Factory.StartNew(() =>
            {
                var installConfigSrv = DetectInstallConfigSrv;
                var installConfig = installConfigSrv.Read();
                var localInstallInfos = installConfig.DetectInstallItems;
                string esClientProgramTypeString = InstallProgramType.EsClient.ToString();

                // A new entry goes into the in-memory list only. It is saved when the finally
                // block writes the configuration.
                var localInstallInfo = localInstallInfos.Count == 0 ? null : localInstallInfos.FirstOrDefault(x => esClientProgramTypeString.Equals(x.ProgramType));
                if (localInstallInfo == null)
                {
                    localInstallInfo = new DetectInstallItem
                    {
                        ProgramType = esClientProgramTypeString,
                        InstallDetectStatus = null,
                    };
                    localInstallInfos.Add(localInstallInfo);
                }

                var nowTimestamp = DateTime.Now;
                // Example: last detection at 10:00 yesterday and now 09:00 gives 10:00 today,
                // which is later than now, so the check stops; at 10:01 it goes ahead. This return
                // comes before the try, so nothing is written back.
                var oneDayAfterLastDetectTimestamp = localInstallInfo.LastDetectTime.AddDays(1);
                if (!isForce && oneDayAfterLastDetectTimestamp >= nowTimestamp)
                {
                    LogHelper.OperationLog("DetectEsClientInstall", "show quick install esclient stop! "
                        + "last detect time add one day:" + oneDayAfterLastDetectTimestamp + " greater or equal now:" + nowTimestamp);
                    return;
                }

                InstallDetectStatus detectStatus = InstallDetectStatus.Unknown;
                try
                {
                    InstallInfo installInfo = null;
                    detectStatus = DetectInstallEntry.TryGetQuickInstallInfo(InstallProgramType.EsClient, out installInfo);
                    // The timestamp is set only after the probe returns. If the probe throws, the
                    // time stays unchanged, and the finally block records Unknown.
                    localInstallInfo.LastDetectTime = nowTimestamp;

                    // Any status other than Matched ends here. The finally block still saves that
                    // status with the new detection time.
                    if (detectStatus != InstallDetectStatus.Matched)
                    {
                        LogHelper.OperationLog("DetectEsClientInstall", "show quick install esclient stop! not match:" + detectStatus);
                        return;
                    }

                    var localPromoteTimestamp = localInstallInfo.PromoteTimestamp;
                    var remotePromoteTimestamp = installInfo.PromoteTimestamp;
                    // The prompt is suppressed when the user has not asked to be reminded and has
                    // already declined a promotion at least as new as the remote one. Example:
                    // equal local and remote timestamps with TalkNextTime false show nothing; a
                    // newer remote timestamp prompts again.
                    if (!localInstallInfo.TalkNextTime && localPromoteTimestamp != default(DateTime) && localPromoteTimestamp >= remotePromoteTimestamp)
                    {
                        LogHelper.OperationLog("DetectEsClientInstall", "show quick install esclient stop! not talk next time and local promote time:"
                                               + localPromoteTimestamp + " greater or equal remote promote time:" + remotePromoteTimestamp);
                        return;
                    }

                    // WPF windows must be created on the UI thread, so the task blocks here in
                    // Dispatcher.Invoke until the user has answered.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        var parentWindow = ParentWindow;
                        var agreeWindow = new EsclientAgreeWindow(installInfo, parentWindow);
                        agreeWindow.ShowDialog();

                        var talkNextTimeStatus = agreeWindow.TalkNextTimeStatus;
                        // Agreeing opens the install dialog. A true result records Installed as
                        // the status saved below.
                        if (agreeWindow.DialogResult == true)
                        {
                            var installWindow = new EsclientInstallWindow(installInfo, localInstallInfo, parentWindow);
                            if (installWindow.ShowDialog() == true)
                            {
                                detectStatus = InstallDetectStatus.Installed;
                            }
                        }
                        else
                        {
                            // Declining without asking to be reminded stores the remote promotion
                            // timestamp, which suppresses this promotion until a newer one
                            // arrives, and shows the reject window.
                            if (!talkNextTimeStatus)
                            {
                                localInstallInfo.PromoteTimestamp = installInfo.PromoteTimestamp;

                                var rejectWindow = new EsclientRejectWindow(parentWindow);
                                rejectWindow.ShowDialog();
                            }
                        }

                        // The remind-next-time choice is saved whichever way the agree dialog was
                        // closed.
                        localInstallInfo.TalkNextTime = talkNextTimeStatus;
                    }));
                }
                finally
                {
                    // Saves the status string together with the whole configuration, then
                    // refreshes the Operation page if an advert or Norvaza page is shown.
                    localInstallInfo.InstallDetectStatus = detectStatus.ToString();
                    installConfigSrv.Write(installConfig);

                    RefreshOperationPage();
                }
            }).ContinueWith(t => LogHelper.ExceptionLog(LOG_NAME, "DetectQuickInstallEsClient error.", t.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Uses Dispatcher.Invoke because it is called from the detection task. Only an advert or
        /// Norvaza page is rebuilt, using the current module name.
        /// </summary>
        private void RefreshOperationPage()
        {
            Dispatcher.Invoke(new Action(() =>
            {
                var content = mainFrame.Content;
                if (content is OperationPage_Advertise || content is OperationPage_Norvaza)
                {
                    NavigatePage(_currentMudule);
                }
            }));
        }

        /// <summary>
        /// Runs on each login. It requests an IAM token, then asks for the tenant module count. A
        /// count above zero requests the token again and sets _hasAiopsEid; otherwise the flag is
        /// cleared. If Operation is current, the page is rebuilt on the dispatcher so the new flag
        /// picks the page.
        /// </summary>
        private void CheckAndLoginIam()
        {
            var userSession = UserSession.Current;

            LoginIamGetToken();

            AioUserLoginHelper.GetTenantModuleCountByServiceCode(true, LOG_NAME, moduleCount =>
            {
                bool hasAiopsEid = false;
                if (moduleCount != null && moduleCount.Value > 0)
                {
                    LoginIamGetToken();
                    hasAiopsEid = true;
                }

                _hasAiopsEid = hasAiopsEid;

                if (_currentMudule == "Operation")
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        NavigatePage(_currentMudule);
                    }));
                }
            });
        }

        /// <summary>
        /// Starts the IAM token request. When it returns a task that does not fault, the user's
        /// device mapping is written. The SpecialHandle subscription is removed before it is added,
        /// so repeated logins keep one handler.
        /// </summary>
        private void LoginIamGetToken()
        {
            var msgTask = AioUserLoginHelper.LoginIamGetToken(true, LOG_NAME, true);
            if (msgTask != null)
            {
                msgTask.ContinueWith((Task t) =>
                {
                    if (t.IsFaulted)
                    {
                        return;
                    }
                    LANTAVO.Desktop.RestfulService.AioItms.UserAiopsDeviceHelper.WriteUserAiopsDeviceMapping(false, null, LOG_NAME);
                });
            }

            var messageCenterSrv = ShellMessageManager.GetInstance(this, "scp_session").MessageCenterService;
            messageCenterSrv.SpecialHandle -= MessageCenterSrv_SpecialHandle;
            messageCenterSrv.SpecialHandle += MessageCenterSrv_SpecialHandle;
        }

        /// <summary>
        /// Handles remote-control notices from the message center on the UI thread. A connected
        /// notice needs a RemoteMessage under remoteMessage; the existing window is reused, or one
        /// is created for the sender, then shown and placed in the bottom-right corner of the work
        /// area. A disconnected notice closes the window, whose Closed handler clears the property.
        /// </summary>
        private void MessageCenterSrv_SpecialHandle(object sender, MessageCenter.SpecialEventArgs e)
        {
            switch (e.Type)
            {
                case "MISRemoteControlledConnected":
                    {
                        Dispatcher.Invoke(new Action(() =>
                        {
                            object value;
                            if (!e.ParamsDic.TryGetValue("remoteMessage", out value))
                            {
                                return;
                            }
                            var mes = value as MessageCenter.RemoteMessage;
                            if (mes == null)
                            {
                                return;
                            }

                            var remoteWin = RemoteConnectControlledWin;
                            if (remoteWin == null)
                            {
                                RemoteConnectControlledWin = remoteWin = CreateRemoteConnectControlledWin(mes.FromUserId, mes.FromUserName);
                            }
                            remoteWin.Show();

                            // The position uses ActualWidth and ActualHeight, so it is set after
                            // Show. Example: a 1920 by 1040 work area and a 300 by 200 window give
                            // Left 1620 and Top 840.
                            double locationX = SystemParameters.WorkArea.Size.Width;
                            double locationY = SystemParameters.WorkArea.Size.Height;
                            remoteWin.Left = locationX - remoteWin.ActualWidth;
                            remoteWin.Top = locationY - remoteWin.ActualHeight;
                            remoteWin.WindowState = System.Windows.WindowState.Normal;
                        }));
                    }
                    break;

                case "MISRemoteControlledDisconnected":
                    {
                        Dispatcher.Invoke(new Action(() =>
                        {
                            var remoteWin = RemoteConnectControlledWin;
                            if (remoteWin == null)
                            {
                                return;
                            }
                            remoteWin.IsConnecting = false;
                            remoteWin.Close();
                        }));
                    }
                    break;
            }
        }

        /// <summary>
        /// EndRemoteConnect removes the remote entry of the controlling user. Closed sets
        /// RemoteConnectControlledWin to null, so the next connected notice builds a new window.
        /// </summary>
        private Desktop.Module.Operation.Aiops.RemoteConnectControlledWindow CreateRemoteConnectControlledWin(string masterUserId, string masterDisplayName)
        {
            var remoteWin = new Desktop.Module.Operation.Aiops.RemoteConnectControlledWindow(masterUserId, masterDisplayName);
            remoteWin.Owner = Window.GetWindow(this);
            remoteWin.EndRemoteConnect += ((s, m) =>
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    var remoteControlledWin = s as Desktop.Module.Operation.Aiops.RemoteConnectControlledWindow;
                    if (remoteControlledWin == null)
                    {
                        return;
                    }

                    LANTAVO.Desktop.Remote.RemoteServiceManager.GetInstance().RemoveRemote(remoteControlledWin.MasterUserId);
                }));

            });
            remoteWin.Closed += ((s, m) =>
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    RemoteConnectControlledWin = null;
                }));

            });
            return remoteWin;
        }

        /// <summary>
        /// 存在未点检VNC无人值守提示
        /// </summary>
        private void ProcessVNCNobody()
        {
            // Runs outside CN and only when logged in. If the stored configuration reports no VNC
            // nobody mismatch, a leftover IsVNCNobody flag is cleared and saved. Otherwise the
            // cached TW remote page runs PerformGetId(true) on the UI thread.
            var session = ApplicationContext.Current;
            if(session.IsCNArea)
            {
                return;
            }
            //没登录
            if (!session.IsLogin)
            {
                return;
            }

            var shellConfig = ShellConfigSrv.Read();
            //本地与服务器远程VNC状态一致
            if(!shellConfig.CheckHasVNCNobody())
            {
                if (shellConfig.IsVNCNobody == true)
                {
                    shellConfig.ChangeIsVNCNobody(false);
                    ShellConfigSrv.Write(shellConfig);
                }
                return;
            }
           
            //执行拿生成ID动作，即更新VNC生成ID及服务器状态
            Dispatcher.Invoke(new Action(() =>
            {
                RemoteAssistPageTW.PerformGetId(true);
            }));
        }

        /// <summary>
        /// 退出时销毁远程VNC信息
        /// </summary>
        private void ClearRemoteVNCInfo_TW(string userId)
        {
            // Turns off the two inner-remote flags on the user's remote service. It is called for
            // non-CN users before a logout or user switch.
            var remoteService = LANTAVO.Desktop.Remote.RemoteServiceManager.GetInstance().GetRemoteService(userId);
            remoteService.IsRunCheckZentelixInnerInfo = false;
            remoteService.IsZentelixInner = false;
        }

        /// <summary>
        /// Created on first read and reused for the VNC checks. It is a separate object from the
        /// pages RetrievePage builds for navigation.
        /// </summary>
        private LANTAVO.Desktop.Module.RemoteAssist.RemoteAssistPageTW RemoteAssistPageTW
        {
            get
            {
                return _remoteAssistPageTW = _remoteAssistPageTW ?? new LANTAVO.Desktop.Module.RemoteAssist.RemoteAssistPageTW();
            }
        }
    }
}
