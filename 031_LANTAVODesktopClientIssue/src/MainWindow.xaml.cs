/*
 * Holds the field state and constructor of the issue-feedback main window. The constructor reads
 * the current user session once into private fields, loads the language resources, builds the
 * configuration and REST service objects, and adjusts the form layout to the UI language. It also
 * creates a two-second timer that stays idle and reads the "callme" start-up flag. A few services
 * are instead built on first use through lazy properties, and the two code lists are built the
 * same way. Everything else stays in fields for the rest of the window's lifetime.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Zentelix.EsClient.Appilication;
using Markdig;
using Newtonsoft.Json;
using LANTAVO.Common.Command;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Services.Process;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.Domain.Model;
using LANTAVO.Desktop.Integration;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Account.Implement;
using LANTAVO.Desktop.RestfulService.Announcement;
using LANTAVO.Desktop.RestfulService.ChatFile;
using LANTAVO.Desktop.RestfulService.ChatFile.Model;
using LANTAVO.Desktop.RestfulService.IndepthAi;
using LANTAVO.Desktop.RestfulService.IndepthAi.Model;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.RestfulService.KnowledgeBase;
using LANTAVO.Desktop.RestfulService.KnowledgeBase.Implement;
using LANTAVO.Desktop.RestfulService.KnowledgeBase.Model;
using LANTAVO.Desktop.RestfulService.KnowledgeBaseShare;
using LANTAVO.Desktop.RestfulService.KnowledgeBaseShare.Implement;
using LANTAVO.Desktop.RestfulService.Record;
using LANTAVO.Desktop.RestfulService.StreamReply;

namespace LANTAVO.Desktop.Client.Issue
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : WindowBase
    {
        #region 私有变量及初始化

        const string LOG_NAME = "Issue";

        private const double MAXATTACHMENTSIZE = 5;
        private const double MAXATTACHEMENTSCOUNT = 6;
        private const int MAXDESCRIPTIONBYTESLENGTH = 252;
        private const int MAXDESCRIPTIONBYTESLENGTHFORTW = 2502;
        private const int MAXDESCRIPTIONBYTESLENGTHFORTWT100 = 2402;
        private const int MAXDESCRIPTIONBYTESLENGTHFORTWS = 2000;

        /// <summary>
        /// 搜索工具文件名(x86:必须相同)
        /// </summary>
        const string SEARCH_EXE = "LANTAVO.Desktop.Client.Search.exe";
        /// <summary>
        /// 问题反馈工具文件名(x86:必须相同)
        /// </summary>
        const string ISSUE_EXE = "LANTAVO.Desktop.Client.Issue.exe";
        #region service obj

        /// <summary>
        /// 子程序执行服务对象
        /// </summary>
        private ISubProcessService _subProcessSrv;

        /// <summary>
        /// Creates nothing itself: on first read it caches SubProcessService.Instance, and every
        /// later read returns that same cached object.
        /// </summary>
        private LANTAVO.Desktop.Core.Services.Process.ISubProcessService SubProcessSrv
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
        /// 客户端使用记录服务对象
        /// </summary>
        private static IRecordService _recordSrv;

        /// <summary>
        /// The backing field is static, so the first read from any MainWindow creates one
        /// RecordService. Every later read, from this or any other window instance in the process,
        /// reuses it.
        /// </summary>
        private static LANTAVO.Desktop.RestfulService.Record.IRecordService RecordSrv
        {
            get
            {
                if (_recordSrv == null)
                {
                    _recordSrv = new RecordService();
                }
                return _recordSrv;
            }
        }

        private IStreamReplyService _streamReplySrv;

        /// <summary>
        /// Builds a StreamReplyService on first read and returns that same instance afterwards;
        /// nothing is created until something asks for it.
        /// </summary>
        private IStreamReplyService StreamReplySrv
        {
            get
            {
                if (_streamReplySrv == null) _streamReplySrv = new StreamReplyService();
                return _streamReplySrv;
            }
        }

        private ISubmitConfigService _submitconfigService;
        private IContactInfoConfigService _contactInfoConfigService;
        private ICcConfigService _ccConfigService;
        private ITIssueConfigService _tIssueConfigService;

        /// <summary>
        /// 快捷窗口提问列表
        /// </summary>
        private List<TIssueInfo> _tIssueInfoList;

        private IShellConfigService _shellconfigService;
        private IIssueService _issueService;
        private IUserService _userService;
        private ICustomerProductService _customerProductService;
        private IKnowledgeBaseService _knowledgeBaseService;
        private IKnowledgeBaseShareService _knowledgeBaseShareService;
        private ICustomerService _customerService;
        private IEsClientCustomerIssueService _esClientCustomerIssueService;

        private List<string> _contractStateList;

        /// <summary>
        /// 判斷是否為7職級產品
        /// </summary>
        private List<string> ContractStateList
        {
            get
            {
                // The ?? operator builds the four-entry list only when the field is still null,
                // then stores and returns it. Later reads get the same list object, so any change
                // a caller makes to it is seen by every later read.
                return _contractStateList ?? (_contractStateList = new List<string>()
                {
                    "A",
                    "B",
                    "C",
                    "M",
                });
            }
        }

        private List<string> _productCodeList;

        /// <summary>
        /// 交易code為ERP類小助手
        /// </summary>
        private List<string> ProductCodeList
        {
            get
            {
                // Built lazily in the same way as ContractStateList. The entries are compared as
                // plain strings, so "02" and "2" count as different codes.
                return _productCodeList ?? (_productCodeList = new List<string>()
                {
                    "02",
                    "10",
                    "61",
                    "POS",
                });
            }
        }
        private ShellConfig _shellConfig;
        private ISubmitIssueService _submitIssueService;
        private IAnnouncementService _announcementService;
        #endregion
        /// <summary>
        /// 工具启动变量
        /// </summary>
        private CommandArgs _args;
        /// <summary>
        /// 问题反馈附件总大小
        /// </summary>
        private double _attachmentsSize;
        /// <summary>
        /// Identifier passed to RegisterHotKey and UnregisterHotKey; the same value must be used
        /// for both so that the matching registration is removed.
        /// </summary>
        public int hotKeyId = 100;
        public int HotKeyMode = 1;
        /// <summary>
        /// Standard Win32 message number for WM_HOTKEY; a window hook compares incoming messages
        /// against it to recognise a hot key press.
        /// </summary>
        public const int WM_HOTKEY = 0x0312;
        /// <summary>
        /// Native window handle for hot-key registration; it stays IntPtr.Zero until it is assigned
        /// from the window's handle.
        /// </summary>
        private IntPtr m_Hwnd;

        /// <summary>
        /// SetLastError = true lets Marshal.GetLastWin32Error report why a registration failed, for
        /// example when another program already holds the key combination. WPF ModifierKeys values
        /// Alt=1, Control=2, Shift=4 and Windows=8 match the Win32 modifier flags, so the enum can
        /// be passed straight through.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "RegisterHotKey", SetLastError = true)]
        public static extern bool RegisterHotKey(IntPtr hWnd, int id, ModifierKeys fsModifuers, int vk);

        [DllImport("user32.dll", EntryPoint = "UnregisterHotKey", SetLastError = true)]
        public static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        /// <summary>
        /// Atom functions work on the system-wide global atom table; they return a 16-bit atom
        /// value, with zero meaning failure or not found.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GlobalAddAtom", SetLastError = true)]
        public static extern short GlobalAddAtom(string lpString);

        [DllImport("kernel32.dll", EntryPoint = "GlobalFindAtom", SetLastError = true)]
        public static extern short GlobalFindAtom(string lpString);

        [DllImport("kernel32.dll", EntryPoint = "GlobalDeleteAtom", SetLastError = true)]
        public static extern short GlobalDeleteAtom(string nAtom);

        string _issueFileName = "";
        string _currentFileName = "";
        private BaseInfo _baseInfo = new BaseInfo();
        private string _E10Directory = "";
        private string _userId = "";//人员ID
        private string _accessToken = "";//访问令牌
        private string _userName = "";//人员人員帳號
        private string _userNickName = "";//人员人員姓名
        private string _userCellphone = "";
        private string _userCellphoneTw = "";
        private string _userMail = "";
        private string _machineRegion = "";//客户端地域标识  en-US 
        private string _serviceRegion = "";//客户服务地域标识
        private string _serviceCode = "";
        private string _language = "";//客户端显示语言
        private CustomerBasicInfo _customerBasicInfo = new CustomerBasicInfo();
        /// <summary>
        /// The literal contains the %Temp% placeholder, which a plain string does not resolve. It
        /// has to be expanded, for example with Environment.ExpandEnvironmentVariables, before it
        /// can be used as a real path.
        /// </summary>
        private const string TempDirectory = "%Temp%\\Issue";
        private string _searchText = "";
        private bool _isCallMe = false;
        private long _sid = 0;
        private long _eid = 0;
        private string _token = "";

        private bool IsCanSubmit = true;
        /// <summary>
        /// Starts as DateTime.MinValue until input is recorded.
        /// </summary>
        private DateTime _lastInputTime;
        private DispatcherTimer _timer;
        KnowledgeSearchCore knowledgeSearchCore = new KnowledgeSearchCore();
        private EsCloudDateTimeService _esCloudDateTimeSrv;
        private List<ErpSystemCodeData> resultErpSystemCodeData;//程式代號數據
        /// <summary>
        /// Created stopped; it measures nothing until Start is called.
        /// </summary>
        Stopwatch stopWatch = new Stopwatch();
        /// <summary>
        /// 是否開啟知識搜索
        /// </summary>
        private Boolean isSearchKb = true;
        private bool IsTrail = false;//是不是需要告知试用提交
        StringBuilder KbLog = new StringBuilder();
        private string bestKbId = "";
        private string clickBest = "N";

        private List<ErpProgramData> resultErpProgramData;//所有交易程式數據

        System.Windows.Media.Animation.Storyboard _storyboard_imgs = new System.Windows.Media.Animation.Storyboard();
        System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames _horseRaceLampAnimation = new System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames();

        /// <summary>
        /// 跑馬燈內容列表
        /// </summary>
        List<Ad> _horseRaceLampAdList = new List<Ad>();

        private List<KnowledgeBaseInfo> _knowledgeBaseInfo = new List<KnowledgeBaseInfo>();
        private List<KbInfo> _kbInfo = new List<KbInfo>();

        private KbSearch kbSearch;

        /// <summary>
        /// 是否是X86
        /// </summary>
        private bool _isXP;

        private SearchContentLog _searchContentLog;
        private SearchResultLog _searchResultLog;
        private SearchValidLog _searchValidLog;
        private SearchInvalidLog _searchInvalidLog;
        private int kbSearchCount;
        private KbInfo _topKbInfo;

        private List<ProductSettingInfo> productSettingInfoList;//产品设置

        /// <summary>
        /// 是否自动展示最佳解落地平台-0421
        /// </summary>
        private bool isShowOptimumSolution = false;
        private bool isChatfileSearch;
        private ChatfileInfo chatfileInfo;
        private IndepthAiInfo indepthAiInfo;

        /// <summary>
        /// 强制停止标记
        /// </summary>
        private bool forceStopFlag;
        private string ChatfileSearchContent = "";
        private string nowAiSearchWay = "";
        private string askSessionId = "";

        private ChatfileLoadingWindow chatfileLoadingWindow;
        private ChatfileAnswerWindow chatfileAnswerWindow;

        private string issueOptSearchOrder = "";

        private int n_index;

        /// <summary>
        /// 记录点击了提供问题反馈的日志标记
        /// </summary>
        private bool isRecordIssueSubmitOperate;
        private List<string> aiSearchOrderList = new List<string>();
        private bool _isScreenShot;
        private const int count = 4;
        private bool isShowIssueOptPlatform = true;
        private string showIssueOptPlatform = "";
        private string isHelpful = "";

        /// <summary>
        /// ai知识结果留存时间
        /// </summary>
        private string residenceTime = "";

        private ErpEasyCheck erpEasyCheck = new ErpEasyCheck();
        private IssueErpEasyCheckInfo issueErpEasyCheckInfo = new IssueErpEasyCheckInfo();
        private bool checkInvalidKnowledgeNo;
        private bool hasChatfileKnowledge;
        /// <summary>
        /// Three states: null is the starting value, before any true or false has been assigned.
        /// </summary>
        private bool? invalidChatFileKnowledgeNo = null;
        /// <summary>
        /// Order matters here: language resources first, then the XAML controls, then session data,
        /// labels, services, language-specific layout, the timer and finally the command-line
        /// flags.
        /// </summary>
        public MainWindow()
        {
            //加载语言包
            var userInfo = UserSession.Current;
            // Loaded before InitializeComponent and before the TryFindResource calls below, so
            // those lookups can find the strings for the session language in the listed
            // assemblies.
            LoadLanguageHelper.TryLoadCurrentLanguage(userInfo.Language, "LANTAVO.Desktop.RestfulService", "LANTAVO.Desktop.WPF.Utility", "LANTAVO.Desktop.Core", "LANTAVO.Desktop.Components.Core", "LANTAVO.Desktop.Client.Issue");
            InitializeComponent();
            // May be null or empty; the callme check at the end guards against both.
            _args = App.My_CommandArg;

            //获取登录用户信息(userUi)

            _userId = userInfo.UserId;
            // Session values are copied once here; later changes to UserSession.Current are not
            // reflected in these fields.
            _accessToken = userInfo.AccessToken;
            _userName = userInfo.UserName;
            _userNickName = userInfo.UserNickName;
            _userCellphone = userInfo.UserCellPhone;
            _userCellphoneTw = userInfo.UserCellPhoneTw;
            _userMail = userInfo.UserMail;
            _machineRegion = RegionInfo.CurrentRegion.Name;
            _serviceRegion = userInfo.ServiceRegion;
            _customerBasicInfo = userInfo.CustomerBasicInfo;
            _serviceCode = _customerBasicInfo.CustomerServiceCode;
            _language = userInfo.Language;
            _sid = userInfo.Sid;
            _eid = userInfo.Eid;
            _token = userInfo.Token;
            if (userInfo.CustomerBasicInfo != null && !string.IsNullOrEmpty(userInfo.CustomerBasicInfo.ServiceStaffName))
            {
                // TryFindResource returns null when the key is missing, and "as string" keeps it
                // null, so the concatenation still works. For a staff name "Li" and a missing
                // label, the text becomes " Li".
                txtCustomerName.Text = (TryFindResource("CustomerLable") as string) + " " + _customerBasicInfo.ServiceStaffName;
                txtCustomerName.ToolTip = (TryFindResource("CustomerLable") as string) + " " + _customerBasicInfo.ServiceStaffName;
            }
            else
            {
                // Used when there is no basic customer info or the staff name is null or empty.
                txtCustomerName.Text = TryFindResource("CustomerSTeam") as string;
                txtCustomerName.ToolTip = TryFindResource("CustomerSTeam") as string;
            }

            // A greeting resource "Hi" and nickname "Ann" give "Hi Ann". The tooltip repeats the
            // full text so it can still be read when the text block is too narrow.
            txtUserName.Text = (TryFindResource("SayHello") as string) + " " + _userNickName;
            txtUserName.ToolTip = txtUserName.Text;
            _submitconfigService = new SubmitConfigService();
            _contactInfoConfigService = new ContactInfoConfigService(_userId);
            _ccConfigService = new CcConfigService(_userId);
            _tIssueConfigService = new TIssueConfigService(_userId);
            _shellconfigService = new ShellConfigService();
            // Shell configuration is read once at construction and kept in _shellConfig.
            _shellConfig = _shellconfigService.Read();
            _issueService = new IssueService();
            _userService = new UserService();
            _customerProductService = new CustomerProductService();
            _knowledgeBaseService = new KnowledgeBaseService();
            _knowledgeBaseShareService = new KnowledgeBaseShareService();
            _customerService = new CustomerService();
            _submitIssueService = new SubmitIssueService(_userId);
            _esCloudDateTimeSrv = EsCloudDateTimeService.Instence();
            _announcementService = new AnnouncementService();
            // Both flags are set here as well as in their initializers, so a new window always
            // starts able to submit and not in trial mode.
            IsTrail = false;
            IsCanSubmit = true;
            // Only runs for a non-blank language other than zh-CN and zh-TW; a blank language
            // keeps the XAML layout. The comparisons are ordinal and case-sensitive, so "en-us"
            // skips the en-US widths below but still gets the shared changes at the end of this
            // block.
            if (!string.IsNullOrWhiteSpace(UserSession.Current.Language) && !@"zh-CN".Equals(UserSession.Current.Language) && !@"zh-TW".Equals(UserSession.Current.Language))
            {

                // Applies to every non-Chinese language; the vi-VN branch later overrides it to
                // 100 pixels.
                gridContactCol3.Width = new GridLength(80, GridUnitType.Pixel);
                if (@"th-TH".Equals(UserSession.Current.Language))
                {
                    gridAttachmentCol1.Width = new GridLength(160, GridUnitType.Pixel);
                    gridAttachmentCol2.Width = new GridLength(80, GridUnitType.Pixel);

                    spProduct.Orientation = Orientation.Vertical;
                    // The chained assignment runs right to left: wth becomes 160, then each of the
                    // three Width properties gets 160.
                    double wth; tbProduct.Width = tbCategory.Width = tbIssueAttributes.Width = wth = 160;
                    sp1.Orientation = Orientation.Vertical;
                    // Stacking the panels vertically, together with the narrower fixed widths,
                    // gives the longer translated labels their own line instead of squeezing
                    // fields side by side.
                    tbProductCode.Width = tbErpSystemCode.Width = wth = 160;
                    sp2.Orientation = Orientation.Vertical;
                    tbEnvironment.Width = tbSite.Width = wth = 140;
                }
                else if (@"en-US".Equals(UserSession.Current.Language))
                {
                    gridAttachmentCol1.Width = new GridLength(180, GridUnitType.Pixel);
                    gridAttachmentCol2.Width = new GridLength(120, GridUnitType.Pixel);

                    spProduct.Orientation = Orientation.Vertical;
                    double wth; tbProduct.Width = tbCategory.Width = tbIssueAttributes.Width = wth = 130;
                    sp1.Orientation = Orientation.Vertical;
                    tbProductCode.Width = tbErpSystemCode.Width = wth = 130;
                    sp2.Orientation = Orientation.Vertical;
                    tbEnvironment.Width = tbSite.Width = wth = 130;
                }

                else if (@"vi-VN".Equals(UserSession.Current.Language))
                {
                    // Vietnamese widens both attachment columns equally and also fixes widths on
                    // the program-name and ERP document fields, which the other branches leave
                    // unchanged.
                    gridAttachmentCol1.Width = new GridLength(170, GridUnitType.Pixel);
                    gridAttachmentCol2.Width = new GridLength(170, GridUnitType.Pixel);
                    gridContactCol3.Width = new GridLength(100, GridUnitType.Pixel);

                    spProduct.Orientation = Orientation.Vertical;
                    double wth; tbProduct.Width = tbCategory.Width = tbIssueAttributes.Width = wth = 150;
                    sp1.Orientation = Orientation.Vertical;
                    tbProductCode.Width = tbErpSystemCode.Width = wth = 150;
                    sp2.Orientation = Orientation.Vertical;
                    tbEnvironment.Width = tbSite.Width = wth = 150;

                    tbProgramName.Width = 155;
                    txtErpDocNo.Width = 174;
                    tbxErpDocNormark.Width = 169;

                }

                // Shared by all non-Chinese languages: the attachment panel spans three grid
                // columns and is shifted by a 23-pixel left margin. The add-image and screenshot
                // buttons move to row 1, below the panel instead of beside it.
                Grid.SetColumnSpan(spAttachment, 3);
                spAttachment.Margin = new Thickness(23, 0, 0, 0);
                Grid.SetRow(btnAddImg, 1);
                Grid.SetRow(btnScreenShort, 1);
                gridContactCol1.Width = new GridLength(80, GridUnitType.Pixel);
                gridContactCol2.Width = new GridLength(80, GridUnitType.Pixel);
                // Left alignment keeps the four prompt labels lined up when their translated text
                // lengths differ.
                tbWhat.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                tbHappen.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                tbWhen.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                tbWhere.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            }
            // This DispatcherTimer constructor starts the timer immediately, so the Stop call
            // right after it keeps _timer_Tick from firing until the timer is started elsewhere.
            // Background priority lets ticks run only after input and rendering work queued on
            // this window's dispatcher.
            _timer = new DispatcherTimer(TimeSpan.FromSeconds(2), DispatcherPriority.Background, _timer_Tick, this.Dispatcher);
            _timer.Stop();
            // The null and Count checks together with ContainsKey avoid a null reference or a
            // missing-key lookup. Only the exact value "Y" sets _isCallMe; "y", "yes" or a missing
            // key leave it false.
            if (_args != null && _args.ArgPairs.Count > 0)
            {
                if (_args.ArgPairs.ContainsKey("callme"))
                {
                    _isCallMe = _args.ArgPairs["callme"] == "Y";
                }
            }
        }
        #endregion
    }
}
