/*
 * Declares the state of the profile page: file-name constants, flags, service handles, timers,
 * event delegates and Win32 imports. Nearly every service is reached through a private property
 * that creates or fetches the object on its first read, caches it in a backing field, and returns
 * that same instance afterwards. Only SubProcessSrv takes a shared singleton; the other accessors
 * construct an instance for this page. ExperienceConfigSrv is the one accessor whose construction
 * depends on page state, since it takes _userId when it is first read. None of these accessors
 * take a lock, so they rely on being read from one thread.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Windows.Threading;
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Services.Process;
using LANTAVO.Desktop.Domain.Model;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Desktop.MessageCenter.Implement;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Announcement;
using LANTAVO.Desktop.RestfulService.Authentication;
using LANTAVO.Desktop.RestfulService.Evaluation;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.RestfulService.KnowledgeBase;
using LANTAVO.Desktop.Components.Core.Control;

namespace LANTAVO.Desktop.Module.Profile
{
    /// <summary>
    ///     ProfilePage.xaml 的交互逻辑
    /// </summary>
    public partial class ProfilePage : Page
    {
        private const string SHARED_FOLDER_NAME = "Shared";
        private const string SEARCH_EXE = "LANTAVO.Desktop.Client.Search.exe";
        private const string ANNOUNCEMENT_EXE = "LANTAVO.Desktop.Client.Announcement.exe";

        /// <summary>
        ///     問題單介面名稱
        /// </summary>
        private const string ISSUE_EXE = "LANTAVO.Desktop.Client.Issue.exe";

        /// <summary>
        ///     问题单进阶版
        /// </summary>
        private const string TELBERA_EXE = "LANTAVO.Desktop.Client.TelbeRa.exe";

        /// <summary>
        ///     問題單檢視版介面名稱
        /// </summary>
        private const string ISSUE_VIEW_EXE = "LANTAVO.Desktop.Client.IssueView.exe";

        #region [SubProcessservice]

        /// <summary>
        /// Stays null until SubProcessSrv is first read.
        /// </summary>
        private ISubProcessService _subProcessSrv;

        private ISubProcessService SubProcessSrv
        {
            get
            {
                // The singleton is fetched once and cached, so later reads skip
                // SubProcessService.Instance.
                if (_subProcessSrv == null)
                {
                    _subProcessSrv = SubProcessService.Instance;
                }
                return _subProcessSrv;
            }
        }
        #endregion

        /// <summary>
        /// These flags start false until page logic sets them, so code reading them early sees the
        /// "off" case.
        /// </summary>
        private bool _isShowRobot;
        private bool _isChatFileRobot;
        private bool _isSmartRobot;
        private bool _isMisUser;
        /// <summary>
        /// Null until a task is assigned, so callers must check for null before awaiting or
        /// inspecting it.
        /// </summary>
        private Task kcDynamicTask;
        private bool _isCallMe;
        private bool _isInContract;
        private bool _isMergeSmartIssue;
        private const string LOG_NAME = "ProfilePage";

        #region [容器管理]

        /// <summary>
        ///     問題清單管理(當次登入的持續保留)
        /// </summary>
        private IIssueService _issueService;

        /// <summary>
        ///     公告服務
        /// </summary>
        private IAnnouncementService _announcementService;

        /// <summary>
        ///     問題評價服務(持續保留)
        /// </summary>
        private IEvaluationService _evaluationService;

        /// <summary>
        ///     staff登出service
        /// </summary>
        private ISCPUserLogoutService _scpUserLogoutService;

        /// <summary>
        /// userEvaluation
        /// </summary>
        private VoteInfo _voteInfo;
        #endregion [容器管理]

        #region    [偷窺者狂鼠事件]

        /// <summary>
        /// A public delegate field rather than an event, so outside code can replace or invoke it
        /// directly; it is null when nothing is attached, so raising it needs a null check.
        /// </summary>
        public EventHandler<EventArgs> LoginClicked;

        /// <summary>
        /// Same delegate-field pattern as LoginClicked: assignment replaces any earlier handler
        /// unless += is used.
        /// </summary>
        public EventHandler<EventArgs> LogoutClicked;
        #endregion [偷窺者狂鼠事件]

        /// <summary>
        ///  螢幕不同大小按鈕配置
        /// </summary>
        private bool isShowStaff;

        #region WebService相关

        /// <summary>
        /// service区域变更时发生（Staff人员选定区域时发生）
        /// </summary>
        public EventHandler ServiceRegionChanged;

        /// <summary>
        /// No lazy accessor wraps this field, so it stays null until something assigns it.
        /// </summary>
        private EsCloudDateTimeService _esCloudDateTimeSrv;

        /// <summary>
        /// 动态标牌控件最新资讯避免多次点击timer
        /// </summary>
        private DispatcherTimer _dynamicSignAvoidMultiClickTimer;

        /// <summary>
        /// Paired with _dynamicSignAvoidMultiClickTimer: a DispatcherTimer raises Tick on the UI
        /// thread, so it can gate repeated clicks on the robot service image without marshalling.
        /// </summary>
        private DispatcherTimer _imgRobotServiceAvoidMultiClickTimer;

        /// <summary>
        /// 文字客服对象相关
        /// </summary>
        private ITextCustomerService _textCustomerSrv;

        /// <summary>
        /// User對象相關
        /// </summary>
        private IUserService _userService;

        /// <summary>
        /// Customer相關
        /// </summary>
        private ICustomerService _customerService;

        /// <summary>
        /// 从产品进度传回页面的产品
        /// </summary>
        private ProductInfo newProductInfo;

        /// <summary>
        /// User-產品相關
        /// </summary>
        private IUserProductService _userProductSrv;

        /// <summary>
        /// 認證管理service(JWT驗證)
        /// </summary>
        private AuthorizeService _authService;

        /// <summary>
        /// 知识库服务
        /// </summary>
        private IKnowledgeBaseService _kbService;
        #endregion WebService相关

        #region WPF常用对象

        private ITextCustomerService TextCustomerSrv
        {
            get
            {
                if (_textCustomerSrv == null)
                {
                    // Each page builds its own TextCustomerService, unlike SubProcessSrv, which
                    // shares one singleton.
                    _textCustomerSrv = new TextCustomerService();
                }
                return _textCustomerSrv;
            }
        }

        /// <summary>
        /// service认证管理对象
        /// </summary>
        private IAuthorizeService AuthorizeSrv
        {
            get
            {
                // The field is typed as the concrete AuthorizeService while the property exposes
                // only IAuthorizeService, so callers of the property see just the interface
                // members.
                if (_authService == null)
                {
                    _authService = new AuthorizeService();
                }
                return _authService;
            }
        }

        private IUserProductService UserProductSrv
        {
            get
            {
                if (_userProductSrv == null)
                {
                    _userProductSrv = new UserProductService();
                }
                return _userProductSrv;
            }
        }
        #endregion WPF常用对象

        #region WIN32-Api

        /// <summary>
        /// SetLastError = true lets Marshal.GetLastWin32Error report why the call returned false.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool BringWindowToTop(IntPtr hWnd);

        /// <summary>
        /// nCmdShow takes the Win32 SW_ show-state values; the return value reports whether the
        /// window was visible before the call, not success.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// CharSet.Unicode marshals both strings as UTF-16 and binds the wide FindWindowW entry
        /// point; a null class name matches by title alone, and IntPtr.Zero means no window was
        /// found.
        /// </summary>
        [DllImport("USER32.DLL", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        #endregion WIN32-Api

        /// <summary>
        /// 父窗体
        /// </summary>
        private Window _parentWindow;

        private Window ParentWindow
        {
            get
            {
                if (_parentWindow == null)
                {
                    // Window.GetWindow returns null while the page is not yet hosted in a window;
                    // null is then cached, so the lookup repeats on the next read. Once a window
                    // is found, it stays cached even if the page later moves to a different
                    // window.
                    _parentWindow = Window.GetWindow(this);
                }
                return _parentWindow;
            }
        }

        #region 跳转网页

        private OpenBrowser _openBrowser;

        /// <summary>
        /// 跳转网页
        /// </summary>
        private OpenBrowser OpenBrowser
        {
            get
            {
                if (_openBrowser == null)
                {
                    _openBrowser = new OpenBrowser();
                }
                return _openBrowser;
            }
        }

        #endregion

        #region 问卷调查、黑色星期五

        /// <summary>
        /// 问卷调查轮播taskId
        /// </summary>
        private int n_index;

        /// <summary>
        /// 黑色星期五,活动倒数显示轮播taskId
        /// </summary>
        private int o_index;

        private IDictionary<string, BrowserInfo> _dicMarketBrowser;

        /// <summary>
        ///     市场浏览器（只所以只放Edge是因为它新装时，不会更新注册表，所以渠道为市场，并不一定说明用户环境的浏览器都是指定的类型）
        /// </summary>
        /// <value>The dic market browser.</value>
        private IDictionary<string, BrowserInfo> DicMarketBrowser
        {
            get
            {
                if (_dicMarketBrowser == null)
                {
                    // Maps a browser name to a BrowserInfo built from a version and a short name.
                    // Add throws ArgumentException on a duplicate key, so the four keys must stay
                    // distinct.
                    _dicMarketBrowser = new Dictionary<string, BrowserInfo>();
                    _dicMarketBrowser.Add("Microsoft Edge",
                        new BrowserInfo(new Version("42.0"), "Edge"));
                    _dicMarketBrowser.Add("Google Chrome",
                        new BrowserInfo(new Version("49.0"), "Chrome"));
                    // Keys are compared case-sensitively by the default comparer, so lookups must
                    // match "FIREFOX" in upper case exactly as written here.
                    _dicMarketBrowser.Add("FIREFOX",
                        new BrowserInfo(new Version("52.9"), "FireFox"));
                    _dicMarketBrowser.Add("OperaStable",
                        new BrowserInfo(new Version("36.0"), "Opera"));
                }
                return _dicMarketBrowser;
            }
        }
        #endregion

        private IExperienceConfigService _experienceConfigService;

        /// <summary>
        /// 用户体验配置服务
        /// </summary>
        private IExperienceConfigService ExperienceConfigSrv
        {
            get
            {
                if (_experienceConfigService == null)
                {
                    // The value _userId holds at the first read is baked into the cached service;
                    // changing _userId later does not reach it.
                    _experienceConfigService = new ExperienceConfigService(_userId);
                }
                return _experienceConfigService;
            }
        }

        #region 在線服務區域

        private List<string> _contractStateList;

        /// <summary>
        /// 可用于客服服务的合约状态集合
        /// </summary>
        private List<string> ContractStateList
        {
            get
            {
                if (_contractStateList == null)
                {
                    // A single shared, mutable list is handed out on every read, so anything a
                    // caller adds or removes persists for all later reads. Contains on it is an
                    // exact, case-sensitive match.
                    _contractStateList = new List<string>() { "A", "B", "C", "M" };
                }
                return _contractStateList;
            }
        }

        private List<string> _productCodeList;

        /// <summary>
        /// 可用于客服服务的产品编码集合
        /// </summary>
        private List<string> ProductCodeList
        {
            get
            {
                if (_productCodeList == null)
                {
                    // The codes are strings, so "02" only matches text with its leading zero; a
                    // numeric 2 or the string "2" would not match.
                    _productCodeList = new List<string>() { "02", "10", "61", "POS" };
                }
                return _productCodeList;
            }
        }

        /// <summary>
        /// 问题单服务区域配置文件服务
        /// </summary>
        private IServiceRegionConfigService ServiceRegionConfigSrv
        {
            get
            {
                if (_serviceRegionConfigSrv == null)
                {
                    // Each lazy accessor here constructs its service on first use only, so a page
                    // that never touches service regions never creates this object.
                    _serviceRegionConfigSrv = new ServiceRegionConfigService();
                }
                return _serviceRegionConfigSrv;
            }
        }

        /// <summary>
        /// 客户端配置文件服务
        /// </summary>
        private IShellConfigService ShellConfigSrv
        {
            get
            {
                if (_shellConfigSrv == null)
                {
                    _shellConfigSrv = new ShellConfigService();
                }
                return _shellConfigSrv;
            }
        }

        /// <summary>
        /// Backing fields may follow their properties, because C# member order does not affect
        /// visibility within the class.
        /// </summary>
        private IServiceRegionConfigService _serviceRegionConfigSrv;

        private IShellConfigService _shellConfigSrv;
        #endregion 在線服務區域

        #region 轮播图区域
        /// <summary>
        /// 是否关闭广告栏切换效果
        /// </summary>
        private bool isCloseAdTransition;

        /// <summary>
        /// Starts at 0 until ad groups are counted; code that divides by it or takes a remainder
        /// with it must handle zero.
        /// </summary>
        private int _adGroupCount;

        /// <summary>
        /// Null until created, so stopping or restarting it needs a null check.
        /// </summary>
        private DispatcherTimer _adTimer;
        #endregion 轮播图区域

        #region 滚动区域

        /// <summary>
        /// 可提交問題单产品集合
        /// </summary>
        private List<ProductInfo> _canSubmitIssueProductInfos;
        #endregion 滚动区域

    }
}
