/*
 * Runs the window where a signed-in user files a support issue tied to a coupon. The coupon
 * details come from command-line pairs (callme, cn, pc, pl, cr) or from later WM_COPYDATA
 * messages. On load the window fills the product list, contact cards and CC history from the
 * session and local config services, and it can pick up a submitter, stack trace and attachments
 * from XML files named in the arguments. As the user types, a debounced knowledge-base count query
 * runs, and the input, key and paste handlers keep the description within a byte budget.
 * Submitting validates the form, sends the issue asynchronously, saves contacts, CC emails and
 * submit time, passes the coupon number to another window and shuts the application down.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml;
using Zentelix.EsClient.Appilication;
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Common.Command;
using LANTAVO.Common.NativeMethods;
using LANTAVO.Desktop.Client.Issue;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using KnowledgeSearch = LANTAVO.Desktop.Components.Core.KnowledgeSearch;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Services.File;
using LANTAVO.Desktop.Core.Services.Process;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.Domain.Model;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Account.Implement;
using LANTAVO.Desktop.RestfulService.Account.Model;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.RestfulService.KnowledgeBase;
using LANTAVO.Desktop.RestfulService.KnowledgeBase.Implement;
using LANTAVO.Desktop.RestfulService.KnowledgeBase.Model;
using LANTAVO.Desktop.RestfulService.Record;
using LANTAVO.Desktop.WPF.Utility;
using MessageBox = System.Windows.MessageBox;

namespace LANTAVO.Desktop.Client.CouponIssue
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : WindowBase
    {
        /// <summary>
        /// Attachment size cap in megabytes. FileSize turns bytes into megabytes by dividing by
        /// 1024 twice, and AddAttachment checks both each single file and the running total in
        /// _attachmentsSize against this value.
        /// </summary>
        private const double MAXATTACHMENTSIZE = 5;
        /// <summary>
        /// Maximum number of attachments. AddAttachment compares it with AttachmentFileNames.Count,
        /// so a seventh file is refused with a message and nothing is added.
        /// </summary>
        private const double MAXATTACHEMENTSCOUNT = 6;
        /// <summary>
        /// Description budget as measured by TextLengthHelper.GetBig5Length. The validation,
        /// typing, key, paste and counter handlers all compare against this one value.
        /// </summary>
        private const int MAXDESCRIPTIONBYTESLENGTH = 252;

        /// <summary>
        /// File name of the search executable. The knowledge-count click handler joins it with the
        /// application base directory when the in-process knowledge search does not take the
        /// request.
        /// </summary>
        private const string SEARCH_EXE = "LANTAVO.Desktop.Client.Search.exe";
        private const string LOG_NAME = "CouponIssue";
        private ISubProcessService _subProcessSrv;
        /// <summary>
        /// Resolved lazily from SubProcessService.Instance on first read, so only the search-launch
        /// fallback touches the sub-process service.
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
        private ISubmitConfigService _submitconfigService;
        private IContactInfoConfigService _contactInfoConfigService;
        private ICcConfigService _ccConfigService;
        private IShellConfigService _shellconfigService;
        KnowledgeSearchCore knowledgeSearchCore = new KnowledgeSearchCore();
        private IIssueService _issueService;
        private IUserService _userService;
        private ICustomerProductService _customerProductService;
        private IKnowledgeBaseService _knowledgeBaseService;
        private ICustomerService _customerService;
        private IEsClientCustomerIssueService _esClientCustomerIssueService;
        private ShellConfig _shellConfig;
        private ISubmitIssueService _submitIssueService;
        /// <summary>
        /// Starts as App.My_CommandArg. WndProc replaces it whenever a WM_COPYDATA message arrives,
        /// so LoadIssueInfo and the coupon fields always read the most recent sender's arguments.
        /// </summary>
        CommandArgs _args;
        /// <summary>
        /// Path of a serialized Domain.Issue whose message, stack trace and attachments seed the
        /// form. LoadIssueInfo sets it from the third positional argument or from a timestamped
        /// temp name.
        /// </summary>
        string _issueFileName = "";
        /// <summary>
        /// Path of a serialized IssueCommonInfo whose submitter becomes the checked contact.
        /// LoadIssueInfo sets it from the second positional argument or from a timestamped name.
        /// </summary>
        string _currentFileName = "";
        /// <summary>
        /// Collects everything that becomes the submitted issue: service and product codes, the
        /// chosen contact, attachment paths, message and stack trace. The AP server and customer
        /// details are stored here too.
        /// </summary>
        BaseInfo _baseInfo = new BaseInfo();
        /// <summary>
        /// Running total of attached file sizes in megabytes. AddAttachment adds to it, and
        /// Img_RemoveButtonMouseDownEvent subtracts a size it reads again from disk.
        /// </summary>
        double _attachmentsSize;
        private string _E10Directory = "";
        private string _userId = "";
        private string _accessToken = "";
        private string _userName = "";
        private string _userNickName = "";
        private string _userCellphone = "";
        private string _userCellphoneTw = "";
        private string _userMail = "";
        /// <summary>
        /// Coupon number from the cn argument. IsSumitFormValid refuses to submit while it is
        /// blank, and a non-blank value makes GetCustomerIssue send the CouponUse mode.
        /// </summary>
        private string _couponNo = string.Empty;
        /// <summary>
        /// Comma-separated product codes (pc) and product lines (pl). LoadProducts pairs them by
        /// position, so both lists must have the same number of entries.
        /// </summary>
        private string _productCodes = string.Empty;
        private string _productLines = string.Empty;
        private string _couponRuleName = string.Empty;
        const string TempDirectory = @"%Temp%\Issue";
        /// <summary>
        /// True only when the callme argument is exactly "Y". It controls the window title, the
        /// category combo and the CallMe submit mode.
        /// </summary>
        private bool _isCallMe = false;
        /// <summary>
        /// Left at DateTime.MinValue until the first keystroke, so that first change is always more
        /// than 2 seconds after the last one and runs the count query at once.
        /// </summary>
        private DateTime _lastInputTime;
        private EsCloudDateTimeService _esCloudDateTimeSrv;
        public const int WM_HOTKEY = 0x0312;//窗口消息：热键
        /// <summary>
        /// Replaced in InitHotKey by a value derived from a global atom. CWindow_Closing passes the
        /// same value to UnregisterHotKey, so both calls must use this field.
        /// </summary>
        public int hotKeyId = 100;//自定义热键ID
        public int HotKeyMode = 1;//0为Alt + Ctrl + A，1为Ctrl + Shift + A
        /// <summary>
        /// Window handle captured in OnSourceInitialized. RegisterHotKey and UnregisterHotKey need
        /// it, which is why hotkey setup waits until OnContentRendered.
        /// </summary>
        private IntPtr m_Hwnd;
        /// <summary>
        /// Guard that keeps screenshots from overlapping. CallScreenShot sets it, and only the
        /// continuation of the screenshot task clears it.
        /// </summary>
        bool _isScreenShot = false;
        /// <summary>
        /// Set by textIssueDesc_TextChanged when the remaining budget reaches zero. The typing and
        /// key handlers read it to block further input.
        /// </summary>
        private bool isMaxLength;
        /// <summary>
        /// Description text last sent to the count query, trimmed of trailing line breaks and cut
        /// to 255 characters. Clicking the count reuses it as the search text.
        /// </summary>
        private string _searchText = "";
        /// <summary>
        /// Debounce timer for the knowledge-count query. textIssueDesc_CTextChanged arms it and
        /// _timer_Tick runs the query once and stops it.
        /// </summary>
        DispatcherTimer _timer = new DispatcherTimer();

        public MainWindow()
        {
            // The language dictionaries load before InitializeComponent and before the
            // TryFindResource calls below, so those lookups can find the localized greeting and
            // customer labels.
            LoadLanguageHelper.TryLoadCurrentLanguage(UserSession.Current.Language, "LANTAVO.Desktop.RestfulService", "LANTAVO.Desktop.WPF.Utility", "LANTAVO.Desktop.Core", "LANTAVO.Desktop.Components.Core", "LANTAVO.Desktop.Client.Issue", "LANTAVO.Desktop.Client.CouponIssue");
            InitializeComponent();
            _esCloudDateTimeSrv = EsCloudDateTimeService.Instence();
            // The session values are copied into fields. Later code, including WndProc reloads,
            // works from these copies, and GetCustomerUserPersonalInfo may overwrite the phone and
            // mail ones.
            this._args = App.My_CommandArg;
            _userId = UserSession.Current.UserId;
            _accessToken = UserSession.Current.AccessToken;
            _userName = UserSession.Current.UserName;
            _userNickName = UserSession.Current.UserNickName;
            _userCellphone = UserSession.Current.UserCellPhone;
            _userCellphoneTw = UserSession.Current.UserCellPhoneTw;
            _userMail = UserSession.Current.UserMail;
            // Shows the assigned service staff name when the session has one. Otherwise it falls
            // back to the generic team label.
            if (UserSession.Current.CustomerBasicInfo != null
                && !string.IsNullOrEmpty(UserSession.Current.CustomerBasicInfo.ServiceStaffName))
            {
                txtCustomerName.Text = this.TryFindResource("CustomerLable") + UserSession.Current.CustomerBasicInfo.ServiceStaffName;
            }
            else
            {
                txtCustomerName.Text = this.TryFindResource("CustomerSTeam") as string;
            }
            txtUserName.Text = this.TryFindResource("SayHello") + _userNickName;
            txtUserName.ToolTip = txtUserName.Text;
            _submitconfigService = new SubmitConfigService();
            _contactInfoConfigService = new ContactInfoConfigService(this._userId);
            _ccConfigService = new CcConfigService(this._userId);
            _shellconfigService = new ShellConfigService();
            _shellConfig = _shellconfigService.Read();
            _issueService = new IssueService();
            _userService = new UserService();
            _customerProductService = new CustomerProductService();
            _knowledgeBaseService = new KnowledgeBaseService();
            _customerService = new CustomerService();
            _submitIssueService = new SubmitIssueService(_userId);
            // CTextChanged drives the debounced knowledge-count query. The Tick handler below is
            // the delayed half of that debounce.
            this.textIssueDesc.CTextChanged += this.textIssueDesc_CTextChanged;            
            this._timer.Tick += _timer_Tick;
            // Reads the coupon launch pairs. For example, pl "Line$$A,Line$$B" becomes "Line
            // A,Line B" because "$$" stands in for a space. Missing keys keep their empty
            // defaults. WndProc repeats the same parsing for later messages.
            if (this._args != null && this._args.ArgPairs.Count > 0)
            {
                if (this._args.ArgPairs.ContainsKey("callme"))
                {
                    // Only the exact value "Y" turns call-me mode on. Any other value, such as
                    // "y", sets it to false.
                    _isCallMe = this._args.ArgPairs["callme"] == "Y" ? true : false;
                }
                if (this._args.ArgPairs.ContainsKey("cn"))
                {
                    this._couponNo = this._args.ArgPairs["cn"];
                }
                if (this._args.ArgPairs.ContainsKey("pc"))
                {
                    this._productCodes = this._args.ArgPairs["pc"];
                }
                if (this._args.ArgPairs.ContainsKey("pl"))
                {
                    this._productLines = this._args.ArgPairs["pl"].Replace("$$", " ");
                }
                if (this._args.ArgPairs.ContainsKey("cr"))
                {
                    this._couponRuleName = this._args.ArgPairs["cr"];
                }
            }
        }

        void IniIssueCategory()
        {
            // Call-me mode switches the title and shows the category controls. In normal mode the
            // controls are Hidden, so they still take up layout space, while the tip is Collapsed.
            this.Title = _isCallMe ? this.TryFindResource("CallMe") as string : this.TryFindResource("IssueTitle") as string;
            this.imgCategory.Visibility = _isCallMe ? Visibility.Visible : System.Windows.Visibility.Hidden;
            this.tbCategory.Visibility = _isCallMe ? Visibility.Visible : System.Windows.Visibility.Hidden;
            this.cmbIssueCategory.Visibility = _isCallMe ? Visibility.Visible : System.Windows.Visibility.Hidden;
            this.tbCallMeTip.Visibility = _isCallMe ? Visibility.Visible : Visibility.Collapsed;
            if (_isCallMe)
            {
                // Builds one combo item per IssueCategory member, with the Description attribute
                // as the text and the member name as the Tag. Every member must have a
                // DescriptionAttribute, or arrDesc[0] throws.
                foreach (var val in Enum.GetValues(typeof(IssueCategory)))
                {
                    ComboBoxItem item = new ComboBoxItem()
                    {
                        Style = this.FindResource("StyleComboBoxItem") as Style
                    };
                    string strName = val.ToString();
                    DescriptionAttribute[] arrDesc = (DescriptionAttribute[])val.GetType().GetField(strName).
                       GetCustomAttributes(typeof(DescriptionAttribute), false);
                    item.Content = arrDesc[0].Description;
                    item.Tag = val.ToString();
                    this.cmbIssueCategory.Items.Add(item);
                }
                // Selects the first category. GetCustomerIssue later maps SelectedIndex back to an
                // enum name, so the item order must follow the enum order.
                if (this.cmbIssueCategory.Items.Count > 0)
                {
                    this.cmbIssueCategory.SelectedIndex = 0;
                }
            }
        }

        private void CWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Registers this window as the application's main window before any loading starts.
            App.MainWindow = this;
            // Runs before LoadProducts because LoadProducts returns without adding products when
            // the service code set here is blank.
            LoadBaseInfo();
            LoadProducts(this._baseInfo.ServiceCode);
            LoadHistoryContactInfo();
            // Runs after the history load, so a history card matching the user's own contact is
            // found and marked non-deletable rather than added a second time.
            LoadUserContactInfo(); //解决先联系人练习人后联系人方式闪烁问题。
            // Runs after the contacts are loaded, so a submitter from the launch file can be
            // compared with them, inserted at the top and checked.
            LoadIssueInfo();
            this.LoadCCHistory();
            CheckContactButtonEnable();
            // Pads the contact panel with placeholder cards up to four entries. This must follow
            // every contact insert, because CreateAbstractListBox casts each child to ContactBox
            // when it inserts a checked card.
            CheckContactCount();
            Regist();
            // Initial counter text for an empty description, the same value
            // textIssueDesc_TextChanged shows when the box is cleared.
            this.RemainingLength.Text = 250.ToString(CultureInfo.InvariantCulture);
            this.IniIssueCategory();
        }

        private void CheckEsClientState()
        {

            // Only product code "37" triggers the remote version request. For other codes no AP
            // server lookup or customer lookup happens here.
            if (_baseInfo.ProductCode == "37")
            {
                Spinner _spinner = new Spinner();
                _spinner.Owner = this;
                // The version request runs through AsyncRequestExecuter with a spinner owned by
                // this window. Success goes to CheckEsClientResponseHandler and failure goes to
                // CheckEsClientRequestErrorHandler, and both end in ConnectEsClient.
                new AsyncRequestExecuter<CustomerVersionGetResponse>().UseSpinner(_spinner).
                    ConfigureRequest(_issueService.GetCustomerVersion(_userId, _accessToken))
                   .UseResponseHander(CheckEsClientResponseHandler)
                   .Error(CheckEsClientRequestErrorHandler)
                   .Execute();
            }
        }

        /// <summary>
        /// 远程版本信息查询用户成功后的处理
        /// </summary>
        /// <param name="response">远程版本信息查询结果</param>
        private void CheckEsClientResponseHandler(CustomerVersionGetResponse response)
        {
            // Resolves the AP server address in priority order: first the local client
            // configuration, then response.Data when the local lookup gives nothing and the
            // response code is "0".
            this._E10Directory = GetE10Directory();
            //本地路径存在 则优先取APServer IP
            if (!string.IsNullOrWhiteSpace(_E10Directory))
            {
                this._baseInfo.ApServerIp = GetApServerIp();
            }
            //没有取到本地E10AP地址且没有异常则使用 远程版本信息中的ApServerIp 作为本地E10AP地址
            //存在异常则使用本地获取的APIP
            if (string.IsNullOrWhiteSpace(this._baseInfo.ApServerIp) && response.Code == "0")
            {
                try
                {
                    this._baseInfo.ApServerIp = response.Data;
                }
                catch (Exception e)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("0007GetAPERROR") as string, e);
                    }));
                }
            }
            // Called whether or not an address was found. ConnectEsClient itself logs and returns
            // when ApServerIp is still blank.
            ConnectEsClient();
        }

        private void CheckEsClientRequestErrorHandler(IRestResponse<CustomerVersionGetResponse> response)
        {
            // On a failed version request only the local configuration can supply the AP server
            // address.
            this._E10Directory = GetE10Directory();
            //本地路径存在 则优先取APServer IP
            if (!string.IsNullOrWhiteSpace(_E10Directory))
            {
                this._baseInfo.ApServerIp = GetApServerIp();
            }
            ConnectEsClient();
        }

        /// <summary>
        /// Asks the client service at the AP server for the customer code, name and proxy address.
        /// It stores the code and proxy on _baseInfo only when a non-blank code comes back.
        /// </summary>
        private void ConnectEsClient()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(this._baseInfo.ApServerIp))
                {
                    // Logging goes through Dispatcher.Invoke so TryFindResource runs on the
                    // window's thread, even if this method is reached from a request callback on
                    // another thread.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("GetAPERROR") as string, new Exception(this.TryFindResource("GetAPERROR") as string));
                    }));
                    return;
                }
                string customerCode;
                string customerName;
                string proxyAddress;
                _esClientCustomerIssueService = NetworkUtils.GetEsClientCustomerIssueService(this._baseInfo.ApServerIp);
                _esClientCustomerIssueService.GetCustomerInfo(out customerCode, out customerName, out proxyAddress);
                if (string.IsNullOrWhiteSpace(customerCode))
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("GetCustomerInfoERROR") as string, new Exception(this.TryFindResource("GetCustomerInfoERROR") as string));
                    }));
                    return;
                }
                // The customer name comes back too but is not kept. Only the code and proxy
                // address go into _baseInfo.
                _baseInfo.CustomerCode = customerCode;
                _baseInfo.ProxyAddress = proxyAddress;
            }
            catch (Exception e)
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("GetCustomerInfoERROR") as string, e);
                }));
            }
        }

        /// <summary>
        /// Finds a folder that holds Default.dcc. The configured product folder is checked first,
        /// then the module folder of each running process with the given name. Returns "" when
        /// neither matches or when the search throws.
        /// </summary>
        private string GetE10Directory()
        {
            try
            {
                string E10Directory = _shellConfig.ProductFolder;
                if (File.Exists(Path.Combine(E10Directory, "Default.dcc")))
                {
                    return E10Directory;
                }
                var process = System.Diagnostics.Process.GetProcessesByName("Digiwin.Client.Start");
                for (int i = 0; i < process.Length; i++)
                {
                    // MainModule can throw for processes this account cannot inspect. The catch
                    // below logs that and ends the search with "".
                    E10Directory = new FileInfo(process[i].MainModule.FileName).DirectoryName;
                    if (File.Exists(Path.Combine(E10Directory, "Default.dcc")))
                    {
                        return E10Directory;
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("GetE10DirectoryERROR") as string, e);
            }
            return "";
        }

        /// <summary>
        /// Reads LogOnConfiguration/ServerUrl from Default.dcc in _E10Directory and returns the
        /// host part. It returns "" and logs when the file is missing or cannot be parsed.
        /// </summary>
        private string GetApServerIp()
        {
            string fileName = Path.Combine(_E10Directory, "Default.dcc");
            if (File.Exists(fileName))
            {
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, the XML loader does not fetch external DTDs or entities while
                // reading the local file.
                xmlDoc.XmlResolver = null;
                try
                {
                    xmlDoc.Load(fileName);
                    string serverUrl = xmlDoc.SelectSingleNode("LogOnConfiguration").SelectSingleNode("ServerUrl").InnerText;
                    string[] urlString = serverUrl.Split(new[] { "//", ":" }, StringSplitOptions.None);
                    return urlString[2];
                }
                catch (Exception ex)
                {
                    LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("GetAPIPERROR") as string, ex);
                }
            }
            else
            {
                LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("GetAPIPERROR") as string + fileName + this.TryFindResource("NonExist"),
                    new Exception(this.TryFindResource("GetAPIPERROR") as string + fileName + this.TryFindResource("NonExist")));
            }
            return "";
        }

        private void Regist()
        { }
        /// <summary>
        /// Refreshes the user's phone and mail from the profile service, then adds the user's own
        /// card as checked unless an equal card already exists. isCanDelete false makes that card,
        /// or the matching existing one, non-deletable and non-editable.
        /// </summary>
        private void LoadUserContactInfo()
        {
            try
            {
                GetCustomerUserPersonalInfo();
                if (this._userNickName != "" || this._userCellphone != "" || this._userMail != "")
                {
                    if (!this.ContactInfoIsExsits(this._userNickName, this._userMail, this._userCellphone,string.Empty, this._userCellphoneTw,false))
                    {
                        CreateAbstractListBox(this._userNickName, this._userMail, this._userCellphone, string.Empty, true, this._userCellphoneTw,false);
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("0001LoadConfigERROR")as string, e);
            }
        }

        /// <summary>
        /// Removes only the visual CC box. The stored CC list is rewritten from the remaining boxes
        /// and the CC text by SaveCCInfo after a successful submit.
        /// </summary>
        private void CCBox_RemoveClickEvent(object sender, EventArgs e)
        {
            CCBox selectBox = sender as CCBox;
            if (selectBox == null)
            {
                return;
            }
            this.ccStackPanel.Children.Remove(selectBox);
            if (this.ccStackPanel.Children.Count == 0)
            {
                this.ccScroll.Visibility = Visibility.Hidden;
            }
        }

        private void LoadCCHistory()
        {
            this.ccStackPanel.Children.Clear();
            CcInfoConfig items = this._ccConfigService.Read();
            if (!string.IsNullOrEmpty(items.CCUserEmail))
            {
                string[] emails = items.CCUserEmail.Split(new char[] { ';' });
                if (emails.Length > 0)
                {
                    this.ccScroll.Visibility = Visibility.Visible;
                    foreach (string email in emails)
                    {
                        if (!string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(email.Trim()))
                        {
                            CCBox temp = new CCBox(email);
                            temp.Margin = (new Thickness(10, 0, 0, 0));
                            temp.BoxChecked += CCBox_BoxChecked;
                            temp.RemoveClickEvent += CCBox_RemoveClickEvent;
                            this.ccStackPanel.Children.Add(temp);
                        }
                    }
                }
                else
                {
                    this.ccScroll.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                this.ccScroll.Visibility = Visibility.Hidden;
            }
        }

        private void CCBox_BoxChecked(object sender, EventArgs e)
        {
            CCBox temp = sender as CCBox;
            if (temp == null)
            {
                return;
            }
            if (!string.IsNullOrEmpty(this.ccUser.Text) && !string.IsNullOrEmpty(this.ccUser.Text.Trim()))
            {
                this.ccUser.Text = this.ccUser.Text + "; " + temp.Email;
            }
            else
            {
                this.ccUser.Text = temp.Email;
            }
        }

        /// <summary>
        /// Copies product code, category and version into _baseInfo and takes the service code from
        /// the session. Without a service code it warns, shows the service description and disables
        /// submit.
        /// </summary>
        private void LoadBaseInfo()
        {
            try
            {
                _baseInfo.ProductCode = UserSession.Current.CustomerBasicInfo.ProductInfo.ProductCode;
                _baseInfo.ProductCategory = UserSession.Current.CustomerBasicInfo.ProductInfo.ProductCategory;

                _baseInfo.ProductVersion = _shellConfig.ProductVersion;
                if (UserSession.Current.CustomerBasicInfo == null
                    || string.IsNullOrEmpty(UserSession.Current.CustomerBasicInfo.CustomerServiceCode))
                {
                    ScpMessageBox.Show(this.TryFindResource("ContactCC") as string, MessageBoxImage.Error);
                    if (this._baseInfo.ServiceCode == "")
                    {
                        this.txtServiceDesc.Text = this.TryFindResource("ServiceDesc") as string;
                        this.txtServiceDesc.Visibility = Visibility.Visible;
                        this.btnSubmit.IsEnabled = false;
                    }
                }
                else 
                {
                    _baseInfo.ServiceCode = UserSession.Current.CustomerBasicInfo.CustomerServiceCode;
                }
            }
            catch (Exception e)
            {
                LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("GetCCERROR") as string, e);
            }
        }

        /// <summary>
        /// Blocks the calling thread with task.Wait until the profile request finishes. When data
        /// comes back it replaces the session phone, the second phone (from CellPhone) and mail.
        /// </summary>
        private void GetCustomerUserPersonalInfo()
        {
            try
            {
                Task<IRestResponse<UserPersonalInfo>> task = _userService.GetUserPersonalInfo(_accessToken, _userId);
                task.Wait();
                if (task.Result.ErrorException != null)
                {
                    LogHelper.ExceptionLog(LOG_NAME, "显示用户异常", task.Result.ErrorException);
                }
                if (task.Result.Data != null)
                {
                    _userCellphone = task.Result.Data.TelePhone;
                    _userCellphoneTw = task.Result.Data.CellPhone;
                    _userMail = task.Result.Data.Email;
                }

            }
            catch (Exception e)
            {
                LogHelper.ExceptionLog(LOG_NAME, "显示用户异常", e);
            }
        }
        /// <summary>
        /// Pairs the pc and pl lists by position and fills the product combo. For example, pc "A,B"
        /// with pl "X,Y" gives A→X and B→Y. If pl has fewer entries, the index throws, the error is
        /// logged, and finally leaves only the placeholder.
        /// </summary>
        private void LoadProducts(string customerServiceCode)
        {
            var loaded = false;
            try
            {
                if (string.IsNullOrWhiteSpace(customerServiceCode))
                {
                    return;
                }

                // An empty pc still splits into one empty entry, so the list then holds a single
                // item with a blank code and category.
                string[] productCodes = this._productCodes.Split(new char[] { ',' });
                string[] productLines = this._productLines.Split(new char[] { ',' });
                List<ProductInfo> productList = new List<ProductInfo>();
                for (int i = 0; i < productCodes.Length; i++)
                {
                    ProductInfo productInfo = new ProductInfo();
                    productInfo.ProductCode = productCodes[i];
                    productInfo.ProductCategory = productLines[i];
                    productList.Add(productInfo);
                }
                if (productList.Count > 0)
                {
                    loaded = true;
                    string currProductCode = this._baseInfo.ProductCode;
                    this.CreateProductSelectItem(productList, currProductCode);
                }
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog("Issue", "Get product by permission fail!", ex);
            }
            finally
            {
                // Any path that does not load products, including a blank service code, still
                // rebuilds the combo with only the "select product" placeholder.
                if (!loaded)
                {
                    this.CreateProductSelectItem(null, null);
                }
            }
        }
        /// <summary>
        /// Rebuilds the product combo on the UI thread. Index 0 is always a placeholder with no
        /// Tag. The first product whose code equals currentProductCode, using an ordinal invariant
        /// comparison, is preselected, and otherwise the placeholder stays selected.
        /// </summary>
        private void CreateProductSelectItem(List<ProductInfo> productInfos, string currentProductCode)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                ItemCollection allItems = this.cmbProduct.Items;
                allItems.Clear();

                ComboBoxItem itemTip = new ComboBoxItem()
                {
                    Style = this.FindResource("StyleComboBoxItem") as Style
                };
                itemTip.Content = this.TryFindResource("SelectIssueProduct");
                allItems.Add(itemTip);
                // Selecting the placeholder fires cmbProduct_SelectionChanged, which clears the
                // product code until a real product is chosen or matched below.
                this.cmbProduct.SelectedIndex = 0;

                if (productInfos != null) 
                {
                    var productCodeMatch = false;
                    foreach (var productInfo in productInfos)
                    {
                        ComboBoxItem item = new ComboBoxItem()
                        {
                            Style = this.FindResource("StyleComboBoxItem") as Style,
                        };
                        item.Content = productInfo.ProductCategory;
                        item.Tag = productInfo;
                        allItems.Add(item);
                        if (!productCodeMatch
                            && !string.IsNullOrWhiteSpace(currentProductCode)
                            && productInfo.ProductCode.Equals(currentProductCode, StringComparison.InvariantCulture))
                        {
                            this.cmbProduct.SelectedItem = item;
                            productCodeMatch = true;                        
                        }
                    }
                }
                
            }));
        }

        /// <summary>
        /// Reports whether a matching contact card exists. In the "CN" region a match needs equal
        /// trimmed name, email and phone. Elsewhere name and email must match plus either the phone
        /// or the second phone, with null counted as "". On a match it also sets IsCanDelete on
        /// that card.
        /// </summary>
        private bool ContactInfoIsExsits(string name, string email, string phone, string qq, string cellPhoneTw,bool isCanDelete = true)
        {
            foreach (object obj in this.ContactStackPanel.Children)
            {
                // Placeholder cards fail the ContactBox cast and are skipped, so only real
                // contacts take part in the comparison.
                ContactBox temp = obj as ContactBox;
                if (temp != null)
                {
                    if ("CN" == UserSession.Current.ServiceRegion)
                    {
                        if (name.Trim() == temp._abstractContext.Name.Trim()
                            && email.Trim() == temp._abstractContext.Email.Trim()
                            && phone.Trim() == temp._abstractContext.Phone.Trim())
                        {
                            temp.IsCanDelete = isCanDelete;
                            return true;
                        }
                    }
                    else
                    {
                        if (name.Trim() == temp._abstractContext.Name.Trim()
                            && email.Trim() == temp._abstractContext.Email.Trim()
                            && (phone.Trim() == temp._abstractContext.Phone.Trim()
                                || (cellPhoneTw == null ? "" : cellPhoneTw.Trim())
                                == (temp._abstractContext.CellPhoneTw == null ? "" : temp._abstractContext.CellPhoneTw.Trim())))
                        {
                            temp.IsCanDelete = isCanDelete;
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Adds a contact card and returns whether it became the checked one. Cards with a blank
        /// name, email or phone are rejected with false. A checked card unchecks all others, goes
        /// to index 0, becomes CurrentContactBox and fills the issuer fields in _baseInfo.
        /// </summary>
        private bool CreateAbstractListBox(string name, string email, string phone, string qq, bool isChecked, string cellphoneTw,bool isCanDelete = true)
        {
            try
            {
                if (name.Trim() == "" || email.Trim() == "" || phone.Trim() == "")
                {
                    return false;
                }
                if (isChecked)
                {
                    if (name.Trim() == "" || email.Trim() == "" || phone.Trim() == "")
                    {
                        isChecked = false;
                    }
                }
                ContactBox temp = new ContactBox(name, email, phone, qq, isChecked, cellphoneTw);
                temp.IsCanDelete = isCanDelete;
                temp.Margin = (new Thickness(10, 10, 0, 0));
                temp.ListBoxMouseLeftButtonDownEvent += Listbox_ListBoxMouseLeftButtonDownEvent;
                if (isChecked)
                {
                    // Casts every child to ContactBox, so placeholder cards must not be in the
                    // panel at this point; btnDetail_Click removes them first.
                    foreach (var item in this.ContactStackPanel.Children)
                    {
                        ((ContactBox)item).IsChecked = false;
                    }
                    this.ContactStackPanel.Children.Insert(0, temp);
                    this.CurrentContactBox = temp;
                    this._baseInfo.Issuer = name;
                    this._baseInfo.IssuerMail = email;
                    this._baseInfo.IssuerTelephone = phone;
                    this._baseInfo.IssuerQQ = qq;
                    this._baseInfo.IssuerCellphone = cellphoneTw;
                }
                else
                {
                    // An unchecked card is appended at the end and leaves the current selection
                    // and issuer fields unchanged.
                    this.ContactStackPanel.Children.Add(temp);
                }
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("0011ShowContactERROR") as string, ex);
                return false;
            }
            return isChecked;
        }
        private void Listbox_ReomveClickEvent(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Recreates saved contacts. The second phone is kept only outside the CN area and QQ only
        /// inside it. When several saved contacts are marked last-used, each one is inserted at the
        /// top and checked, so the last of them ends up selected.
        /// </summary>
        private void LoadHistoryContactInfo()
        {
            var contactList = _contactInfoConfigService.Read().ContactInfos;
            foreach (ContactInfo contact in contactList)
            {
                string name = contact.ContactName;
                string email = contact.Email;
                string telPhone = contact.Telphone;
                string cellphone = UserSession.Current.IsCNArea ? string.Empty : contact.Cellphone;
                string qq = UserSession.Current.IsCNArea ? contact.QQ : string.Empty;
                if (!this.ContactInfoIsExsits(name, email, telPhone, qq, cellphone,true))
                {
                    bool isChecked = contact.IsLastUsed;
                    this.CreateAbstractListBox(name, email, telPhone, qq, isChecked, cellphone);
                }
            }
        }
        /// <summary>
        /// Replaces the stored contact list with the panel's cards in their current order,
        /// including each card's checked state as IsLastUsed. Placeholder cards are skipped by the
        /// cast.
        /// </summary>
        private void SaveContactInfo()
        {
            try
            {
                ContactInfoConfig contactInfos = this._contactInfoConfigService.Read();
                contactInfos.ContactInfos.Clear();
                foreach (var contact in this.ContactStackPanel.Children)
                {
                    ContactBox temp = contact as ContactBox;
                    if (temp != null)
                    {
                        contactInfos.ContactInfos.Add(new ContactInfo()
                        {
                            ContactName = temp._abstractContext.Name,
                            Telphone = temp._abstractContext.Phone,
                            Email = temp._abstractContext.Email,
                            QQ = temp._abstractContext.QQ,
                            Cellphone = temp._abstractContext.CellPhoneTw,
                            IsLastUsed = temp.IsChecked,
                        });
                    }
                }
                this._contactInfoConfigService.Write(contactInfos);
            }
            catch (Exception e)
            {
                LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("0012SaveContactInfoERROR") as string, e);
            }
        }
        private void SaveCCInfo()
        {
            try
            {
                CcInfoConfig ccInfoConfig = this._ccConfigService.Read();
                List<string> ccEmails = new List<string>();
                if (!string.IsNullOrEmpty(this.ccUser.Text) && !string.IsNullOrEmpty(this.ccUser.Text.Trim()))
                {
                    string[] emails = this.ccUser.Text.Split(new char[] { ';' });
                    for (int i = 0; i < emails.Length; i++)
                    {
                        if (!ccEmails.Contains(emails[i].Trim()))
                        {
                            ccEmails.Add(emails[i].Trim());
                        }
                    }
                }
                foreach (var tempCC in this.ccStackPanel.Children)
                {
                    CCBox temp = tempCC as CCBox;
                    if (temp != null)
                    {
                        if(temp.Email != null)
                        if (!ccEmails.Contains(temp.Email.Trim()))
                        {
                            ccEmails.Add(temp.Email.Trim());
                        }
                    }
                }
                string ccUsers = "";
                foreach (string ccEmail in ccEmails)
                {
                    if (string.IsNullOrEmpty(ccUsers))
                    {
                        ccUsers = ccUsers + ccEmail;
                    }
                    else
                    {
                        ccUsers = ccUsers + ";" + ccEmail;
                    }
                }
                ccInfoConfig.CCUserEmail = ccUsers;
                this._ccConfigService.Write(ccInfoConfig);
            }
            catch (Exception e)
            {
                LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("0012SaveContactInfoERROR") as string, e);
            }
        }
        /// <summary>
        /// Allows a new submit only when at least one minute has passed since the stored
        /// last-submit time. For example, a last submit at 10:00:00 allows a new one from 10:01:00
        /// on. No stored time allows it, and a parse failure is logged and refuses.
        /// </summary>
        private bool CanSubmitIssueInfo()
        {
            try
            {
                SubmitIssueConfig subIssueConfig = this._submitIssueService.Read();
                string lastSubmitTime = subIssueConfig.LastSubmitTime;
                if (!string.IsNullOrWhiteSpace(lastSubmitTime))
                {
                    DateTime timeLast = DateTime.Parse(lastSubmitTime);
                    timeLast = timeLast.AddMinutes(1);
                    if (timeLast.CompareTo(DateTime.Now) <= 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return true;
                }
                
            }
            catch (Exception e)
            {
                LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("0013SaveSubmitIssueInfoERROR") as string, e);
                return false;
            }
        }
        private void SaveSubmitIssueInfo()
        {
            try
            {
                SubmitIssueConfig subIssueConfig = this._submitIssueService.Read();
                // Stores local time in a sortable pattern that DateTime.Parse in
                // CanSubmitIssueInfo reads back.
                subIssueConfig.LastSubmitTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                this._submitIssueService.Write(subIssueConfig);
            }
            catch (Exception e)
            {
                LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("0013SaveSubmitIssueInfoERROR") as string, e);
            }
        }
        /// <summary>
        /// Chooses the launch files from the positional arguments: three entries give both paths,
        /// two give only the submitter file, and any other count gives timestamped names. Then it
        /// loads whichever files exist.
        /// </summary>
        private void LoadIssueInfo()
        {
            if (_args == null || _args.Params == null)
            {
                return;
            }
            if (_args.Params.Count == 3)
            {
                _currentFileName = _args.Params[1];
                _issueFileName = _args.Params[2];
            }
            else if (_args.Params.Count == 2)
            {
                _currentFileName = _args.Params[1];
            }
            else
            {
                // The current directory is an absolute path, so Path.Combine keeps it and drops
                // TempDirectory in the first name. The issue name stays relative to the
                // TempDirectory text.
                _currentFileName = Path.Combine(Path.Combine(TempDirectory, Directory.GetCurrentDirectory()), DateTime.Now.ToString("yyyyMMddHHmmss") + ".xml");
                _issueFileName = Path.Combine(TempDirectory, DateTime.Now.ToString("yyyyMMddHHmmss") + ".xml");
            }
            try
            {
                if (File.Exists(_currentFileName))
                {
                    IssueCommonInfo currentInfo = SerializationUtils.XmlDeserializeFromFile<IssueCommonInfo>(_currentFileName);
                    // The submitter from the file is added checked unless an equal card exists.
                    // The loop below then unchecks every card after index 0, where
                    // CreateAbstractListBox put the new one.
                    if (!this.ContactInfoIsExsits(currentInfo.Submitter, currentInfo.SubmitterMail, currentInfo.SubmitterTelephone, string.Empty, currentInfo.SubmitterCellphoneTw,true))
                    {
                        bool isChecked = this.CreateAbstractListBox(currentInfo.Submitter, currentInfo.SubmitterMail, currentInfo.SubmitterTelephone, string.Empty, true, currentInfo.SubmitterCellphoneTw);
                        if (isChecked)
                        {
                            for (int i = 1; i < this.ContactStackPanel.Children.Count; i++)
                            {
                                ((ContactBox)this.ContactStackPanel.Children[i]).IsChecked = false;
                            }
                        }
                    }
                }
                if (File.Exists(_issueFileName))
                {
                    // Copies the message and stack trace from the issue file and adds each listed
                    // attachment through AddAttachment, so the size, count and duplicate limits
                    // apply to them too.
                    Domain.Issue issueTemp = SerializationUtils.XmlDeserializeFromFile<Domain.Issue>(_issueFileName);
                    _baseInfo.Message = issueTemp.Message;
                    _baseInfo.StackTrace = issueTemp.StackTrace;
                    foreach (string fileName in issueTemp.Attachments)
                    {
                        this.AddAttachment(fileName);
                    }
                }
            }
            catch (IOException e)
            {
                LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("0010LoadTempERROR") as string, e);
            }
        }

        /// <summary>
        /// Makes the clicked card the only checked one and copies its name, email, phone, QQ and
        /// second phone into the issuer fields used by validation and submission.
        /// </summary>
        private void Listbox_ListBoxMouseLeftButtonDownEvent(object sender, EventArgs e)
        {
            try
            {
                if ((ContactBox)sender != null)
                {
                    this.CurrentContactBox = (ContactBox)sender;
                    foreach (object obj in this.ContactStackPanel.Children)
                    {
                        ContactBox temp = obj as ContactBox;
                        if (temp != null && temp != (ContactBox)sender)
                        {
                            temp.IsChecked = false;
                        }
                    }
                    this.CurrentContactBox.IsChecked = true;
                    this._baseInfo.Issuer = this.CurrentContactBox._abstractContext.Name;
                    this._baseInfo.IssuerMail = this.CurrentContactBox._abstractContext.Email;
                    this._baseInfo.IssuerTelephone = this.CurrentContactBox._abstractContext.Phone;
                    this._baseInfo.IssuerQQ = this.CurrentContactBox._abstractContext.QQ;
                    this._baseInfo.IssuerCellphone = this.CurrentContactBox._abstractContext.CellPhoneTw;

                }
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("0004SelectContactERROR") as string, ex);
            }
        }

        /// <summary>
        /// Adds a file unless its path is already attached. Files of zero size are refused,
        /// including ones whose size cannot be read, as are files that push the total over the cap.
        /// For example, 3.2 MB attached plus a 2.0 MB file gives 5.2 &gt; 5, so it is refused.
        /// </summary>
        private void AddAttachment(string fileName)
        {
            if (_baseInfo.AttachmentFileNames.Contains(fileName))
            {
                return;
            }
            if (_baseInfo.AttachmentFileNames.Count < MAXATTACHEMENTSCOUNT)
            {
                double fileSize = FileSize(fileName);
                if (fileSize == 0)
                {
                    ScpMessageBox.Show(this, this.TryFindResource("AddAttachmentMsg5") as string, MessageBoxImage.Exclamation);
                    return;
                }
                // The first test catches a single oversized file, the second catches a file that
                // is small alone but too big in total. Both show the same message with the cap.
                if ((fileSize > MAXATTACHMENTSIZE) || ((_attachmentsSize + fileSize) > MAXATTACHMENTSIZE))
                {
                    ScpMessageBox.Show(this, this.TryFindResource("AddAttachmentMsg1") as string + " " + MAXATTACHMENTSIZE.ToString() + " " + this.TryFindResource("AddAttachmentMsg2"), MessageBoxImage.Exclamation);
                    return;
                }
                AttachmentImage tempImg = new AttachmentImage(fileName);
                StringBuilder attachmentInfo = new StringBuilder(MAXDESCRIPTIONBYTESLENGTH + 14);
                attachmentInfo.Append(this.TryFindResource("AttachmentFilename"));
                attachmentInfo.AppendLine(Path.GetFileName(fileName));
                attachmentInfo.Append(this.TryFindResource("AttachmentSize"));
                // The tooltip shows the size in megabytes rounded to three decimals, with halves
                // rounded away from zero.
                attachmentInfo.Append(Math.Round(fileSize, 3, MidpointRounding.AwayFromZero));
                attachmentInfo.Append(this.TryFindResource("AttachmentMB"));
                tempImg.ToolTip = attachmentInfo.ToString();
                tempImg.RemoveButtonMouseDownEvent += Img_RemoveButtonMouseDownEvent;
                this.imageStackPanel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                this.tempPanel.Visibility = Visibility.Collapsed;
                this.imageStackPanel.Children.Add(tempImg);
                // The path list and the running total change only after the thumbnail is added.
                // Removal later undoes both.
                _baseInfo.AttachmentFileNames.Add(fileName);
                _attachmentsSize = _attachmentsSize + fileSize;
            }
            else
            {
                ScpMessageBox.Show(this, this.TryFindResource("AddAttachmentMsg3") as string + " " + MAXATTACHEMENTSCOUNT.ToString() + " " + this.TryFindResource("AddAttachmentMsg4"), MessageBoxImage.Exclamation);
            }
        }
        /// <summary>
        /// Returns the file size in megabytes. For example, 2,621,440 bytes / 1024 / 1024 gives
        /// 2.5. On any error it logs and returns 0, which AddAttachment treats like an empty file.
        /// </summary>
        public double FileSize(string fileFullName)
        {
            try
            {
                FileInfo fi = new FileInfo(fileFullName);
                return fi.Length / 1024.0 / 1024.0;
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("0003FileSizeERROR") as string, ex);
                return 0;
            }
        }

        /// <summary>
        /// After the user confirms, removes the thumbnail, the path and its size from the total.
        /// When one child is left in the panel, it goes back to vertical layout and shows the
        /// empty-state panel.
        /// </summary>
        private void Img_RemoveButtonMouseDownEvent(object sender, EventArgs e)
        {
            try
            {
                var selector = sender as AttachmentImage;
                if (selector != null)
                {
                    string str = selector.ImgSource;
                    if (ScpMessageBox.Show(this, string.Format(this.TryFindResource("DeleteFile") as string, str),
                        this.TryFindResource("IssueSubmit") as string,
                        ScpMessageButtonType.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                    {
                        imageStackPanel.Children.Remove(selector);
                        if (this.imageStackPanel.Children.Count == 1)
                        {
                            this.imageStackPanel.Orientation = System.Windows.Controls.Orientation.Vertical;
                            this.tempPanel.Visibility = Visibility.Visible;
                        }

                        _baseInfo.AttachmentFileNames.Remove(str);
                        // The size is read again from disk at removal time, so the total only
                        // matches if the file has not changed or vanished since it was added.
                        _attachmentsSize = _attachmentsSize - FileSize(str);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("0006DeleteImgERROR") as string, ex);
            }
        }

        /// <summary>
        /// Trims the CC text, runs the validation property, builds the issue and sends it with a
        /// spinner. The outcome goes to SubmitResponseHandler or RequestErrorHandler.
        /// </summary>
        private void btnSubmit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.ccUser.Text != null)
            {
                this.ccUser.Text = this.ccUser.Text.Trim();
            }
            if (!this.IsSumitFormValid)
            {
                return;
            }
            var issue = this.GetCustomerIssue();
            Spinner _spinner = new Spinner();
            _spinner.Owner = this;
            new AsyncRequestExecuter<SubmitResponse>().UseSpinner(_spinner).
                 ConfigureRequest(_issueService.SubmitCouponIssue(issue, _userId, _accessToken))
                .UseResponseHander(this.SubmitResponseHandler)
                .Error(this.RequestErrorHandler)
                .Execute();
        }

        /// <summary>
        /// 验证表单项的有效性
        /// </summary>
        private bool IsSumitFormValid
        {
            // Checks run in this order, and the first failure shows its message and returns false:
            // coupon number, product, description text and length, issuer contact, CC emails,
            // attachment readability, then the CN-area one-minute rule. Reading this property also
            // changes the description box.
            get
            {
                if (string.IsNullOrWhiteSpace(this._couponNo))
                {
                    ScpMessageBox.Show(this, this.TryFindResource("CouponNoEmpty") as string, MessageBoxImage.Exclamation);
                    return false;
                }
                if (string.IsNullOrWhiteSpace(this._baseInfo.ProductCode))
                {
                    ScpMessageBox.Show(this, this.TryFindResource("SelectIssueProduct") as string, MessageBoxImage.Exclamation);
                    return false;
                }

                TextRange textRange = new TextRange(this.textIssueDesc.Document.ContentStart, this.textIssueDesc.Document.ContentEnd);
                string issueDescCopy = textRange.Text;
                // The full-document text ends with a paragraph break, so the last two characters
                // are cut off. Assigning textRange.Text writes the shortened text back into the
                // box.
                if (issueDescCopy.Length >= 2)
                    textRange.Text = issueDescCopy = issueDescCopy.Substring(0, issueDescCopy.Length - 2);//截取删除多余的空格
                if (string.IsNullOrWhiteSpace(issueDescCopy))
                {
                    ScpMessageBox.Show(this, this.TryFindResource("SumitFormValidMsg1") as string, MessageBoxImage.Exclamation);
                    return false;
                }
                // The shortened description must fit the byte budget as measured by the Big5
                // helper.
                if (!TextLengthHelper.CheckBig5Length(issueDescCopy, MAXDESCRIPTIONBYTESLENGTH))
                {
                    ScpMessageBox.Show(this, this.TryFindResource("SumitFormValidMsg3") as string, MessageBoxImage.Exclamation);
                    return false;
                }
                // Name and email are required, and at least one of the telephone or the second
                // phone. For example, a contact with only a second phone passes.
                if (string.IsNullOrWhiteSpace(this._baseInfo.Issuer) || string.IsNullOrWhiteSpace(this._baseInfo.IssuerMail)
                    || (string.IsNullOrWhiteSpace(this._baseInfo.IssuerTelephone) && string.IsNullOrWhiteSpace(this._baseInfo.IssuerCellphone)))
                {
                    ScpMessageBox.Show(this, this.TryFindResource("SumitFormValidMsg2") as string, MessageBoxImage.Exclamation);
                    return false;
                }
                if (!string.IsNullOrEmpty(this.ccUser.Text) && !string.IsNullOrEmpty(this.ccUser.Text.Trim()))
                {
                    string[] emails = this.ccUser.Text.Split(new char[] { ';' });
                    List<string> ccEmails = new List<string>();
                    for (int i = 0; i < emails.Length; i++)
                    {
                        if (!this.CheckMail(emails[i]))
                        {
                            ScpMessageBox.Show(this, this.TryFindResource("ErrorEmail") as string, MessageBoxImage.Exclamation);
                            return false;
                        }
                        if (ccEmails.Contains(emails[i].Trim()))
                        {
                            ScpMessageBox.Show(this, this.TryFindResource("ExistEmail") as string, MessageBoxImage.Exclamation);
                            return false;
                        }
                        ccEmails.Add(emails[i].Trim());
                    }
                }
                StringBuilder filesInfo = new StringBuilder();
                bool bHasFileOccupation = false;
                string msg = this.TryFindResource("FileOccupation1") as string;
                filesInfo.AppendLine(msg);
                // Opens each attachment for reading and closes it at once. Every path that cannot
                // be opened, for example because it is missing or locked by another process, is
                // listed in one message.
                foreach (string imgPath in _baseInfo.AttachmentFileNames)
                {
                    try
                    {
                        Stream s = new FileStream(imgPath, FileMode.Open, FileAccess.Read);
                        using (s)
                        {
                        }
                    }
                    catch
                    {
                        filesInfo.AppendLine(imgPath);
                        bHasFileOccupation = true;
                    }
                }
                if (bHasFileOccupation)
                {
                    filesInfo.Append(this.TryFindResource("FileOccupation2") as string);
                    ScpMessageBox.Show(this, filesInfo.ToString(), MessageBoxImage.Exclamation);
                    return false;
                }
                // The submit-frequency rule applies only in the CN area, and only there is the
                // last submit time saved after success.
                if (UserSession.Current.IsCNArea && !CanSubmitIssueInfo())
                {
                    ScpMessageBox.Show(this, this.TryFindResource("SubmitIssueFrequently") as string, MessageBoxImage.Exclamation);
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// 获取需要上传服务器的问题单信息
        /// </summary>
        /// <returns>问题单信息</returns>
        private LANTAVO.Desktop.RestfulService.Issue.Issue GetCustomerIssue()
        {
            // Fills the upload model from _baseInfo, the description box and session fields. Mode
            // starts as Normal, call-me overrides it, and a coupon number overrides both, because
            // the coupon block runs last and rebuilds the description from the raw text.
            LANTAVO.Desktop.RestfulService.Issue.Issue issue = new LANTAVO.Desktop.RestfulService.Issue.Issue();
            issue.serviceCode = this._baseInfo.ServiceCode;
            issue.productCode = this._baseInfo.ProductCode;
            issue.productVersion = this._baseInfo.ProductVersion;
            TextRange textRange = new TextRange(this.textIssueDesc.Document.ContentStart, this.textIssueDesc.Document.ContentEnd);
            issue.issueDescription = textRange.Text;
            // The submit time comes from the cloud date-time service rather than the local clock,
            // formatted with invariant culture.
            issue.submitTime = _esCloudDateTimeSrv.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            issue.userContact.userId = this._userId;
            issue.userContact.name = this._baseInfo.Issuer;
            // The stored telephone is split into a number and an extension, which go to phone01
            // and phone02.
            PhoneAndPhoneExt helpObject = LANTAVO.Common.PhoneSplitHelper.SplitPhone(this._baseInfo.IssuerTelephone);
            issue.userContact.phone01 = helpObject.Phone;
            issue.userContact.phone02 = helpObject.PhoneExt;
            issue.userContact.email = this._baseInfo.IssuerMail;
            issue.userContact.qq = this._baseInfo.IssuerQQ == null ? "" : this._baseInfo.IssuerQQ;
            issue.ccUser = this.ccUser.Text;
            issue.issueStack = this._baseInfo.StackTrace;
            issue.userId = this._userId;
            // The submit channel tag is "SCP_" followed by the version string from VersionHelper.
            issue.submitWay = "SCP_" + VersionHelper.GetVersion(null, null);
            issue.issueStatus = "C";
            issue.issueAttachments = this.GetAttachments();
            issue.crmId = "";
            issue.issueType = "P";
            issue.syncStatus = "N";
            issue.issueSubmitMode = IssueSubmitMode.Normal.ToString();
            if (_isCallMe)
            {
                issue.issueSubmitMode = IssueSubmitMode.CallMe.ToString();
                // Enum.GetName maps the selected index to the member with that numeric value, so
                // the combo order built in IniIssueCategory must follow the enum values.
                issue.issueCategory = Enum.GetName(typeof(IssueCategory), this.cmbIssueCategory.SelectedIndex);
                issue.issueCasedetail.issueClassification = "080F";
                issue.issueDescription = "[" + this.cmbIssueCategory.Text + "]" + textRange.Text;
            }
            // With a coupon, the description becomes "[" + exchange label + "-" + rule name + "]"
            // + text. Any call-me prefix is dropped, because this line uses textRange.Text again.
            if (!string.IsNullOrWhiteSpace(this._couponNo))
            {
                issue.issueSubmitMode = IssueSubmitMode.CouponUse.ToString();
                issue.issueCasedetail.issueClassification = "080F";
                issue.issueDescription = "[" + this.TryFindResource("ExchangeCoupon") + "-" + this._couponRuleName + "]" + textRange.Text;
                issue.couponNo = this._couponNo;
                issue.couponRuleName = this._couponRuleName;
            }
            return issue;
        }

        /// <summary>
        /// Builds a continuation for faulted tasks that logs each inner exception, shows a
        /// formatted message box and disposes the task.
        /// </summary>
        private static Action<Task> ExceptionTask()
        {
            return task =>
            {
                foreach (Exception e in task.Exception.InnerExceptions)
                {
                    string ex_message = string.Format(Application.Current.TryFindResource("ERRORFormat") as string, e.GetType(), Environment.NewLine, e.Source, Environment.NewLine, e.Message + e.StackTrace);
                    LogHelper.ExceptionLog(LOG_NAME, ex_message, e);
                    ScpMessageBox.Show(ex_message, MessageBoxImage.Asterisk); // ShowMessageInCenter, 弹出消息，提醒用户
                    task.Dispose();
                    task = null;
                }
            };
        }

        private static readonly object writeLock = new object();
        /// <summary>
        /// Logs the transport error, then lets ResponseErrorHelper turn it into a message for the
        /// "Submit" action. If that helper does not recognize the error, the raw error message is
        /// shown instead, on the UI thread.
        /// </summary>
        private void RequestErrorHandler(IRestResponse<SubmitResponse> response)
        {
            string errorMsg;
            LogHelper.ExceptionLog(LOG_NAME, response.ErrorMessage, response.ErrorException);
            if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMsg, this.TryFindResource("Submit") as string))
            {
                errorMsg = response.ErrorMessage;
            }
            this.Dispatcher.Invoke(new Action(() =>
            {
                ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
            }));
        }
        /// <summary>
        /// On code "0" it saves contacts, CC list and, in the CN area, the submit time, then clears
        /// the form and reloads CC history. Any exception there is only logged, so the success
        /// message, the notification and the shutdown still happen.
        /// </summary>
        private void SubmitResponseHandler(SubmitResponse response)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (response.Code == "0")
                {
                    try
                    {
                        this.SaveContactInfo();
                        this.SaveCCInfo();
                        if (UserSession.Current.IsCNArea) 
                        {
                            this.SaveSubmitIssueInfo();
                        }
                        this.textIssueDesc.Document.Blocks.Clear();
                        this.imageStackPanel.Children.RemoveRange(0, this.imageStackPanel.Children.Count);
                        this._baseInfo.AttachmentFileNames.Clear();
                        this.ccUser.Text = "";
                        this.LoadCCHistory();
                    }
                    catch (Exception e)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("0007ERROR")as string, e);
                    }
                    ScpMessageBox.Show(this, this.TryFindResource("ExchangeSuccess") as string, MessageBoxImage.Asterisk);
                    // Looks up the other window by its localized title. If none is open, the
                    // notification step is skipped.
                    var userCenterHwnd = User32.FindWindow(null, this.TryFindResource("UserCenterTitle")as string);
                    if (userCenterHwnd != IntPtr.Zero)
                    {
                        var cds = new User32.CopyDataStruc
                        {
                            lpData = " -cn " + _couponNo,
                            dwData = IntPtr.Zero
                        };
                        // The byte count is measured with the default ANSI encoding, plus one byte
                        // for the terminating null that the marshalled string carries.
                        cds.cbData = Encoding.Default.GetByteCount(cds.lpData) + 1;
                        // WM_COPYDATA carries " -cn <coupon number>" to the other
                        // window.
                        User32.SendMessage(userCenterHwnd, User32.WM_COPYDATA, 0, ref cds);
                    }
                    // A successful submit ends the whole application, not just this window.
                    System.Windows.Application.Current.Shutdown();
                }
                else
                {
                    // A non-zero response code keeps the form as it is, so the user can retry. The
                    // server's error text is only logged.
                    ScpMessageBox.Show(this, this.TryFindResource("SubmitERROR") as string, MessageBoxImage.Error);
                    LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("0008SubmitERROR") as string, new Exception(response.ErrMsg));
                }
            }));
        }
        /// <summary>
        /// Builds one upload entry per attachment path, in list order, with sequence numbers
        /// starting at 0. It reads each file's bytes and extension, for example ".png".
        /// </summary>
        private List<IssueAttachment> GetAttachments()
        {
            List<IssueAttachment> tempAttachments = new List<IssueAttachment>();
            int i = 0;
            foreach (string tempFileName in this._baseInfo.AttachmentFileNames)
            {
                tempAttachments.Add(new IssueAttachment()
                {
                    sequeceNum = i,
                    attachment = this.ReadAttachmentFile(tempFileName),
                    fileType = (new FileInfo(tempFileName)).Extension,
                });
                i++;
            }
            return tempAttachments;
        }
        /// <summary>
        /// Reads the whole file in one Read call into a buffer sized from the stream length, cast
        /// to int.
        /// </summary>
        private byte[] ReadAttachmentFile(string fileName)
        {
            using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                byte[] bytes = new byte[(int)fileStream.Length];
                fileStream.Read(bytes, 0, bytes.Length);
                fileStream.Close();
                return bytes;
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        /// <summary>
        /// Loads an image from a manifest resource of this assembly and returns null when the
        /// stream cannot be found or decoded.
        /// </summary>
        public BitmapImage EmbeddedResourceToBitmapImage(string embeddedResource)
        {
            BitmapImage image = null;
            try
            {
                image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = Assembly.GetExecutingAssembly().GetManifestResourceStream(embeddedResource);
                image.EndInit();
            }
            catch
            {
                image = null;
            }
            return image;
        }

        /// <summary>
        /// Enables edit and delete whenever the panel has any child. Placeholder cards already in
        /// the panel also count.
        /// </summary>
        private void CheckContactButtonEnable()
        {
            if (this.ContactStackPanel.Children.Count > 0)
            {
                this.btnDelete.IsEnabled = true;
                this.btnEdit.IsEnabled = true;
            }
            else
            {
                this.btnDelete.IsEnabled = false;
                this.btnEdit.IsEnabled = false;
            }
        }

        /// <summary>
        /// Opens the editor for a new contact. If the user confirms and no equal card exists,
        /// placeholders are removed, the card is inserted checked, the panel is padded again,
        /// contacts are saved and buttons refreshed, in that order.
        /// </summary>
        private void btnDetail_Click(object sender, RoutedEventArgs e)
        {
            ContactInfo contactInfo = new ContactInfo();
            ContactEditWindow contectEditWindow = new ContactEditWindow(contactInfo);
            var r = contectEditWindow.ShowDialog();
            if (r != null && r.Value)
            {
                string name = contactInfo.ContactName;
                string email = contactInfo.Email;
                string telPhone = contactInfo.Telphone;
                string cellphone = UserSession.Current.IsCNArea ? string.Empty : contactInfo.Cellphone;
                string qq = UserSession.Current.IsCNArea ? contactInfo.QQ : string.Empty;
                
                if (!this.ContactInfoIsExsits(name, email, telPhone, qq, cellphone,true))
                {
                    // Placeholders must go before the insert, because CreateAbstractListBox casts
                    // every panel child to ContactBox when it adds a checked card.
                    this.CheckTipContact();
                    this.CreateAbstractListBox(name, email, telPhone, qq, true, cellphone);
                    this.CheckContactCount();
                    this.SaveContactInfo();
                    this.CheckContactButtonEnable();
                }
            }
        }

        /// <summary>
        /// Card that edit and delete act on. It is set by clicks, by inserting a checked card, and
        /// after a delete to the new first card.
        /// </summary>
        private ContactBox CurrentContactBox { get; set; }
        private void btnEditContact_Click(object sender, RoutedEventArgs e)
        {
            if (this.CurrentContactBox == null)
            {
                return;
            }
            // Cards marked non-deletable, such as the signed-in user's own contact, cannot be
            // edited either.
            if (!this.CurrentContactBox.IsCanDelete)
            {
                ScpMessageBox.Show(this, this.TryFindResource("ContactEditTip") as string, this.TryFindResource("Contact") as string, ScpMessageButtonType.OK, MessageBoxImage.Exclamation);
                return;
            }
            ContactEditWindow contectEditWindow = new ContactEditWindow(this.CurrentContactBox._abstractContext.Name,
                this.CurrentContactBox._abstractContext.Email, this.CurrentContactBox._abstractContext.Phone,                
                this.CurrentContactBox._abstractContext.QQ, this.CurrentContactBox._abstractContext.CellPhoneTw);
            // After a confirmed edit, the card and the issuer fields both take the new values and
            // the contact list is saved.
            if (contectEditWindow.ShowDialog().Value)
            {
                this.CurrentContactBox.InitData(contectEditWindow.ContectName, contectEditWindow.Email, contectEditWindow.Phone, contectEditWindow.QQ, contectEditWindow.CellPhone);
                this._baseInfo.Issuer = contectEditWindow.ContectName;
                this._baseInfo.IssuerMail = contectEditWindow.Email;
                this._baseInfo.IssuerTelephone = contectEditWindow.Phone;
                this._baseInfo.IssuerQQ = contectEditWindow.QQ;
                this._baseInfo.IssuerCellphone = contectEditWindow.CellPhone;
                this.SaveContactInfo();
            }
        }

        /// <summary>
        /// After confirmation, removes the current card. If the first remaining child is a contact
        /// card, it becomes checked and current and supplies the issuer fields. A placeholder in
        /// that spot leaves CurrentContactBox null.
        /// </summary>
        private void btnDeleteContact_Click(object sender, RoutedEventArgs e)
        {
            ContactBox selectContact = this.CurrentContactBox;
            if (selectContact == null)
            {
                return;
            }
            if (!selectContact.IsCanDelete)
            {
                ScpMessageBox.Show(this, this.TryFindResource("ContactDeleteTip") as string, this.TryFindResource("Contact") as string, ScpMessageButtonType.OK, MessageBoxImage.Exclamation);
                return;
            }
            if (ScpMessageBox.Show(this, this.TryFindResource("DeleteContact") as string, this.TryFindResource("Contact") as string, ScpMessageButtonType.OKCancel, MessageBoxImage.Question)
                  == MessageBoxResult.OK)
            {
                // The issuer name, email, telephone and QQ are cleared when the checked card is
                // deleted, so validation fails until another contact is chosen.
                if (selectContact.IsChecked)
                {
                    this._baseInfo.Issuer = "";
                    this._baseInfo.IssuerMail = "";
                    this._baseInfo.IssuerTelephone = "";
                    this._baseInfo.IssuerQQ = "";
                }
                var contactBoxChildren = this.ContactStackPanel.Children;
                contactBoxChildren.Remove(selectContact);
                if (contactBoxChildren.Count > 0)
                {
                    ContactBox firstContact = contactBoxChildren[0] as ContactBox;
                    if (firstContact != null)
                    {
                        firstContact.IsChecked = true;
                        selectContact = this.CurrentContactBox = firstContact;
                        AbstractContext context = selectContact._abstractContext;
                        if (context != null)
                        {
                            this._baseInfo.Issuer = context.Name;
                            this._baseInfo.IssuerMail = context.Email;
                            this._baseInfo.IssuerTelephone = context.Phone;
                            this._baseInfo.IssuerQQ = context.QQ;
                            this._baseInfo.IssuerCellphone = context.CellPhoneTw;
                        }
                    }
                    else
                    {
                        this.CurrentContactBox = firstContact;
                    }
                }
                this.CheckContactButtonEnable();

                this.SaveContactInfo();
            }
            // Pads with placeholders even when the user cancels the delete.
            this.CheckContactCount();
        }

        /// <summary>
        /// Adds placeholder cards until the panel has four children. For example, one contact gets
        /// three placeholders, and five contacts get none.
        /// </summary>
        private void CheckContactCount()
        {
            if (this.ContactStackPanel.Children.Count < 4)
            {
                var count = this.ContactStackPanel.Children.Count;
                var addNum = 4 - count;
                for (int i = 0; i < addNum; i++)
                {
                    TipContactBox tip = new TipContactBox();
                    tip.Margin = new Thickness(10, 10, 0, 0);
                    this.ContactStackPanel.Children.Add(tip);
                }
            }
        }

        /// <summary>
        /// Collects the placeholders first and removes them in a second pass, because a
        /// UIElementCollection cannot change while a foreach walks it.
        /// </summary>
        private void CheckTipContact()
        {
            List<TipContactBox> tipContacts = new List<TipContactBox>();
            foreach (var children in this.ContactStackPanel.Children)
            {
                TipContactBox tip = children as TipContactBox;
                if (tip != null)
                {
                    tipContacts.Add(tip);
                }
            }
            foreach (TipContactBox tip in tipContacts)
            {
                this.ContactStackPanel.Children.Remove(tip);
            }
        }

        /// <summary>
        /// Hooks WndProc into the window's message loop once the native handle exists, so
        /// WM_COPYDATA and WM_HOTKEY reach this window.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            //获取窗体句柄
            m_Hwnd = new WindowInteropHelper(this).Handle;
            if (m_Hwnd == IntPtr.Zero)
                return;
            // 获取窗体句柄
            var hWndSource = HwndSource.FromHwnd(m_Hwnd);
            // 添加处理程序
            if (hWndSource != null) hWndSource.AddHook(WndProc);
        }

        /// <summary>
        /// The hotkey is registered here because m_Hwnd was set earlier in OnSourceInitialized.
        /// </summary>
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            InitHotKey();
            Regist();
        }

        //Get a system-wide hotkey,全局截屏快捷键
        private bool InitHotKey()
        {
           // The hotkey id comes from the global atom for "Screenshot" minus 0xC000. If that gives
           // zero, 0xC000 - 2 is used instead.
           hotKeyId = GlobalAddAtom("Screenshot") - 0xC000;
           if (hotKeyId == 0)
             hotKeyId = 0xC000 - 2;
           
            //If OK value is 1(True),if Error ,value is 0(False)
            if (HotKeyMode == 0)
            {
                RegisterHotKey(m_Hwnd, hotKeyId, ModifierKeys.Alt | ModifierKeys.Control, (int)EKey.A);
            }
            else
            {
                RegisterHotKey(m_Hwnd, hotKeyId, ModifierKeys.Control | ModifierKeys.Shift, (int)EKey.A);
            }
            return true;
        }

        /// <summary>
        /// Win32 imports for registering and releasing the global hotkey and for managing global
        /// atoms.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern Boolean RegisterHotKey(IntPtr hWnd, int id, ModifierKeys fsModifuers, int vk);
        [DllImport("user32.dll", SetLastError = true)]
        public static extern Boolean UnregisterHotKey(IntPtr hWnd, int id);
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern short GlobalAddAtom(string lpString);
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern short GlobalFindAtom(string lpString);
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern short GlobalDeleteAtom(string nAtom);

        /// <summary>
        /// Virtual-key codes passed to RegisterHotKey. Members without a value follow the previous
        /// one, so Up, Right and Down are 0x26–0x28 and B, C, D are 0x42–0x44.
        /// </summary>
        public enum EKey : int //转换按键为数字
        {
            Space = 0x20,
            Left = 0x25, Up, Right, Down,
            A = 0x41, B, C, D,
        }

        /// <summary>
        /// WM_COPYDATA carries new space-separated arguments from another instance. The first
        /// positional value "TRUE" starts a screenshot and any other value shows the window. Issue
        /// files, coupon fields and products are then reloaded.
        /// </summary>
        private IntPtr WndProc(IntPtr hWnd, Int32 msg, IntPtr wideParam, IntPtr longParam, ref Boolean handled)
        {
            switch (msg)
            {
                case (int)User32.UserMessages.WM_COPYDATA:
                    {
                        User32.CopyDataStruc cds = (User32.CopyDataStruc)Marshal.PtrToStructure(longParam, typeof(User32.CopyDataStruc));
                        if (cds.lpData != "")
                        {
                            // Splitting on single spaces means an argument value cannot contain a
                            // space. The "$$" replacement for pl exists for that reason.
                            this._args = CommandLine.Parse(cds.lpData.Split(' '));
                            if (this._args != null && this._args.Params != null)
                            {
                                if (this._args.Params.Count > 0)
                                {
                                    if (this._args.Params[0].ToUpper() == "TRUE")
                                    {
                                        CallScreenShot();
                                    }
                                    else
                                    {
                                        this.Show();
                                    }
                                    LoadIssueInfo();
                                }
                            }
                            // A key missing from the new message keeps the earlier value, because
                            // only keys that are present overwrite fields.
                            if (this._args != null)
                            {
                                if (this._args.ArgPairs != null && this._args.ArgPairs.ContainsKey("callme"))
                                {
                                    this._isCallMe = this._args.ArgPairs["callme"] == "Y" ? true : false;
                                }
                                if (this._args.ArgPairs != null && this._args.ArgPairs.ContainsKey("cn"))
                                {
                                    this._couponNo = this._args.ArgPairs["cn"];
                                }
                                if (this._args.ArgPairs != null && this._args.ArgPairs.ContainsKey("pc"))
                                {
                                    this._productCodes = this._args.ArgPairs["pc"];
                                }
                                if (this._args.ArgPairs != null && this._args.ArgPairs.ContainsKey("pl"))
                                {
                                    this._productLines = this._args.ArgPairs["pl"].Replace("$$", " ");
                                }
                                if (this._args.ArgPairs != null && this._args.ArgPairs.ContainsKey("cr"))
                                {
                                    this._couponRuleName = this._args.ArgPairs["cr"];
                                }
                                // Products are rebuilt from the new pc and pl values with the
                                // service code loaded at startup.
                                LoadProducts(this._baseInfo.ServiceCode);
                            }
                        }
                    }
                    break;
                case MainWindow.WM_HOTKEY://窗口消息：热键   
                    CallScreenShot();
                    break;
            }
            // Returns zero without setting handled, so WPF still handles every message the usual
            // way.
            return IntPtr.Zero;
        }


        /// <summary>
        /// Hides the window, runs the screenshot tool on a worker task, attaches the saved file on
        /// the UI thread and shows the window again in finally. The flag blocks overlapping calls
        /// until the continuation clears it.
        /// </summary>
        private void CallScreenShot()
        {
            if (_isScreenShot)
            {
                return;
            }
            _isScreenShot = true;
            Task.Factory.StartNew(
                () =>
                {
                    string screenshotNote = null;
                    try
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            this.Hide();
                            screenshotNote = this.TryFindResource("ScreenshotNote") as string;
                            // The 300 ms sleep runs inside the Invoke on the UI thread, so the
                            // worker waits for it before starting the capture.
                            Thread.Sleep(300);
                        }));
                        string returnMsg;
                        // On failure returnMsg holds a message to show. On success it holds the
                        // saved file path, and a blank path attaches nothing.
                        if (!ScreenshotManager.StartScreenshot(out returnMsg, "scp_session", "Issue", null, null, 
                            screenshotNote, SaveImageWay.File))
                        {
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                ScpMessageBox.Show(returnMsg.Trim(), MessageBoxImage.Asterisk);
                            }));
                        }
                        else
                        {
                            if ((returnMsg = returnMsg.Trim()) != string.Empty)
                            {
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    AddAttachment(returnMsg);
                                }));
                            }
                        }
                    }
                    finally
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            this.Show();
                        }));
                    }
                }).ContinueWith(
                    t =>
                    {
                        // The flag is cleared here whether the task succeeded or faulted, so the
                        // next hotkey press or button click can start a new capture.
                        _isScreenShot = false;
                        if (t.IsFaulted)
                        {
                            LogHelper.ExceptionLog(LOG_NAME, "Screenshot", t.Exception);
                        }
                    });
        }

        private void CWindow_Closing(object sender, CancelEventArgs e)
        {
            // Releases the hotkey registered in InitHotKey, using the same handle and id.
            UnregisterHotKey(m_Hwnd, hotKeyId);
        }

        private void StackPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Lets the user pick several files. Each one goes through AddAttachment, so files over the
        /// limits are refused one at a time with their own messages.
        /// </summary>
        private void btnAddImg_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
                openFileDialog.Filter = "所有文件(*.*)|*.*";
                openFileDialog.FilterIndex = 1;
                openFileDialog.Multiselect = true;
                openFileDialog.RestoreDirectory = true;
                if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    foreach (var imgPath in openFileDialog.FileNames)
                    {
                        this.AddAttachment(imgPath);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("0005SelectImgERROR") as string, ex);
            }
        }

        private void btnScreenShort_Click(object sender, RoutedEventArgs e)
        {
            CallScreenShot();
        }

        /// <summary>
        /// Closing this window shuts down the whole application.
        /// </summary>
        private void WindowBase_Closed(object sender, EventArgs e)
        {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Tries the in-process knowledge search first with the last query text. If Run returns
        /// false, it starts the search executable with switches instead, for example "-showdetail N
        /// -u id -username &lt;base64&gt; -at token -st &lt;base64 text&gt; -product code".
        /// </summary>
        private void txtSearchCount_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            UserInfoParameter userInfoParameter;
            this.SetUserInfoParameter(out userInfoParameter);
            if (this.knowledgeSearchCore.Run(KnowledgeSourceType.kb, KnowledgeSearch.ModuleType.icdtask,
                this._accessToken, KnowledgeSearch.OpenType.newWindow, "", "", "", this._searchText,
                userInfoParameter,"CN"))
            {
                return;
            }
            StringBuilder param = new StringBuilder("-showdetail N");
            string userId = this._userId;
            if (!string.IsNullOrWhiteSpace(userId))
            {
                param.Append(" -u ");
                param.Append(userId);
            }
            string userName = this._userName;
            if (!string.IsNullOrWhiteSpace(userName))
            {
                param.Append(" -username ");
                // The user name and search text are Base64-encoded so spaces and other characters
                // survive as single command-line values.
                param.Append(Base64Helper.EncodeBase64(userName));
            }
            string accessToken = this._accessToken;
            if (!string.IsNullOrWhiteSpace(accessToken))
            {
                param.Append(" -at ");
                param.Append(accessToken);
            }
            string stackTrace = Base64Helper.EncodeBase64(this._searchText);
            if (!string.IsNullOrWhiteSpace(stackTrace))
            {
                param.Append(" -st ");
                param.Append(stackTrace);
            }
            string productCode = this._baseInfo.ProductCode;
            if (!string.IsNullOrWhiteSpace(productCode))
            {
                param.Append(" -product ");
                param.Append(productCode);
            }
            string currentDirectory = System.AppDomain.CurrentDomain.BaseDirectory;
            string error;
            // A launch failure shows the error text that OpenWithParams returned.
            if (!SubProcessSrv.OpenWithParams(Path.Combine(currentDirectory, SEARCH_EXE), param.ToString(), out error))
            {
                ScpMessageBox.Show(error, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// 设置用户信息参数
        /// </summary>
        /// <param name="userInfoParameter"></param>
        private void SetUserInfoParameter(out UserInfoParameter userInfoParameter)
        {
            // Fills the search parameters from session fields and current product values. The
            // login id is taken from the application's "loginLog" property when it is present, and
            // is "" when that entry is null.
            userInfoParameter = new UserInfoParameter();
            ApplicationContext context = ApplicationContext.Current;

            userInfoParameter.userId = this._userId;
            userInfoParameter.accessToken = this._accessToken;
            userInfoParameter.userName = this._userName;
            userInfoParameter.userNickName = this._userNickName;
            userInfoParameter.isServiceProviderStaff = false;
            userInfoParameter.sid = UserSession.Current.Sid.ToString();
            userInfoParameter.eid = UserSession.Current.Eid.ToString();
            userInfoParameter.serviceCode = UserSession.Current.CustomerBasicInfo.CustomerServiceCode;
            userInfoParameter.language = UserSession.Current.Language;
            userInfoParameter.connectArea = UserSession.Current.ConnectArea;
            userInfoParameter.serviceRegion = UserSession.Current.ServiceRegion;
            userInfoParameter.machineRegion = UserSession.Current.MachineRegion;

            ProductInfo productInfo = new ProductInfo();
            productInfo.ProductCode = this._baseInfo.ProductCode;
            productInfo.ProductCategory = this._baseInfo.ProductCategory;
            userInfoParameter.currentProductInfo = productInfo;
            var application = System.Windows.Application.Current;
            
            if (application != null)
            {
                var properties = application.Properties;
                LoginLog loginLog = null;
                if (properties.Contains("loginLog"))
                {
                    loginLog = (LoginLog)properties["loginLog"];
                    userInfoParameter.LoginId = loginLog == null ? "" : loginLog.LoginId;
                }
            }
            CustomerBasicInfo customerInfo = new CustomerBasicInfo();
            
            customerInfo.CustomerServiceCode = UserSession.Current.CustomerBasicInfo.CustomerServiceCode;
            customerInfo.ServiceStaffWorkNo = UserSession.Current.CustomerBasicInfo.ServiceStaffWorkNo;
            customerInfo.ServiceStaffName = UserSession.Current.CustomerBasicInfo.ServiceStaffName;
            customerInfo.ServiceStaffId = UserSession.Current.CustomerBasicInfo.ServiceStaffId;
            customerInfo.ExprityDate = UserSession.Current.CustomerBasicInfo.ExprityDate;
            customerInfo.ContractState = UserSession.Current.CustomerBasicInfo.ContractState;
            userInfoParameter.customerBasicInfo = customerInfo;
            UserBasicInfo userInfo = new UserBasicInfo();
            userInfo.NickName = UserSession.Current.UserNickName;
            userInfo.UserId = UserSession.Current.UserId;
            userInfo.UserName = UserSession.Current.UserName;
            userInfo.Cellphone = UserSession.Current.UserCellPhone;
            userInfo.Mail = UserSession.Current.UserMail;
            userInfoParameter.userBasicInfo = userInfo;
        }
        /// <summary>
        /// Queries the knowledge-base count for the description. Trailing CR and LF are removed and
        /// the text is cut to 255 characters. With blank text or no product selected, the search
        /// panel is hidden and nothing is requested.
        /// </summary>
        private void GetSearchCount()
        {
            this._searchText = this.textIssueDesc.Text;
            _searchText = _searchText.TrimEnd('\r', '\n');
            if (this._searchText.Length > 255)
            {
                _searchText = _searchText.Substring(0, 255);
            }
            string productCode = this._baseInfo.ProductCode;
            if (_knowledgeBaseService != null && !string.IsNullOrWhiteSpace(_searchText) && !string.IsNullOrWhiteSpace(productCode))
            {
                new AsyncRequestExecuter<KnowledgeBaseSearchCountGetResponse>()
                    .ConfigureRequest(_knowledgeBaseService.GetKnowledgeBaseCountByText(_accessToken, _userId, TextUtils.SpecialCharFilter(_searchText), productCode, "SCP"))
                    .UseResponseHander(GetCountResponseHandler)
                    .Error(GetCountRequestErrorHandler)
                    .Execute();
            }
            else
            {
                this.SetSearchResult(false);
            }
        }

        /// <summary>
        /// true shows the panel with the formatted count. false hides it and leaves the old count
        /// text in place.
        /// </summary>
        private void SetSearchResult(bool isVisbile, int searchCount = 0)
        {
            if (isVisbile)
            {
                this.txtSearchCount.Text = string.Format(this.TryFindResource("KnowndgeCount") as string, searchCount);
                this.searchPanel.Visibility = Visibility.Visible;
            }
            else 
            {
                this.searchPanel.Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// Count lookup failures are only logged, and the search panel keeps its current state.
        /// </summary>
        private static void GetCountRequestErrorHandler(IRestResponse<KnowledgeBaseSearchCountGetResponse> response)
        {
            LogHelper.ExceptionLog(LOG_NAME, response.ErrorMessage, response.ErrorException);
        }
        /// <summary>
        /// Shows the count when the response code is "0". On the UI thread, a "0" result hides the
        /// panel. Off the UI thread, the same work is sent through the dispatcher, where "0" is
        /// shown as a count. Parse or other errors hide the panel and are logged.
        /// </summary>
        private void GetCountResponseHandler(KnowledgeBaseSearchCountGetResponse response)
        {
            if (this.CheckAccess())
            {
                if (response.Code == "0")
                {
                    try
                    {
                        if (response.Data.Equals("0"))
                        {
                            this.SetSearchResult(false);
                        }
                        else
                        {
                            this.SetSearchResult(true, Convert.ToInt32(response.Data));
                            // If the slide-in storyboard cannot be found or started, the count is
                            // simply made visible.
                            try
                            {
                                ((Storyboard)this.FindResource("SearchResultSlideAndFadeIn")).Clone().Begin(this.txtSearchCount);
                            }
                            catch
                            {
                                this.txtSearchCount.Visibility = Visibility.Visible;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        this.SetSearchResult(false);
                        LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("0007SearchERROR") as string, new Exception(e.Message));
                    }
                }
                else
                {
                    this.SetSearchResult(false);
                    LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("0008SearchERROR")as string, new Exception(response.ErrMsg));
                }
            }

            else
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (response.Code == "0")
                    {
                        try
                        {
                            this.SetSearchResult(true, Convert.ToInt32(response.Data));
                            try
                            {
                                ((Storyboard)this.FindResource("SearchResultSlideAndFadeIn")).Clone().Begin(this.txtSearchCount);
                            }
                            catch
                            {
                                this.txtSearchCount.Visibility = Visibility.Visible;
                            }
                        }
                        catch (Exception e)
                        {
                            this.SetSearchResult(false);
                            LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("0007SearchERROR") as string, new Exception(e.Message));
                        }
                    }
                    else
                    {
                        this.SetSearchResult(false);
                        LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("0008SearchERROR") as string, new Exception(response.ErrMsg));
                    }
                }));
            }
        }

        /// <summary>
        /// Debounces the count query. A change more than 2 seconds after the previous one queries
        /// at once. A quicker change arms the 2-second timer instead. _lastInputTime is updated on
        /// every change.
        /// </summary>
        private void textIssueDesc_CTextChanged(object sender, EventArgs e)
        {
            DateTime now = DateTime.Now;
            if ((now - this._lastInputTime).TotalSeconds > 2)
            {
                this._timer.Stop();
                this.GetSearchCount();
            }
            else
            {
                this._timer.Interval = TimeSpan.FromSeconds(2);
                this._timer.Start();
            }
            this._lastInputTime = now;
        }

        /// <summary>
        /// The delayed query runs once and the timer stops until the next quick edit arms it again.
        /// </summary>
        private void _timer_Tick(object sender, EventArgs e)
        {
            this.GetSearchCount();
            this._timer.Stop();
        }
        /// <summary>
        /// Opens the chat window only when a user id is set and the working-day check returns true.
        /// false means a non-working day, and null means the check could not be done; each shows
        /// its own message.
        /// </summary>
        private void Customer_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (string.IsNullOrEmpty(this._userId))
            {
                ScpMessageBox.Show(this.TryFindResource("LoginTip") as string, System.Windows.MessageBoxImage.Error);
                return;
            }
            var cus = UserSession.Current;
            var isWorkTime = WorkingTimeUtils.IsWorkingDay(cus.CustomerBasicInfo.ProductInfo.ProductCode, cus.AccessToken, cus.ServiceRegion);
            //当前时间是否工作日，工作日才会调用后执行代码
            if (isWorkTime == false)
            {
                ScpMessageBox.Show(this.TryFindResource("NonWorkingTime") as string, MessageBoxImage.Exclamation);
                return;
            }
            if (isWorkTime == null)
            {
                ScpMessageBox.Show(this.TryFindResource("GetWorkDayError") as string, MessageBoxImage.Exclamation);
                return;
            }
            ShellMessageManager.GetInstance(this, "scp_session").StartChatWindow(false,null);
        }
        private void removeSearch_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.SetSearchResult(false);
        }

        private void ccUser_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
        /// <summary>
        /// Blank input counts as valid, so empty CC entries pass this check and only the duplicate
        /// test in validation catches repeated blanks.
        /// </summary>
        private bool CheckMail(string email)
        {
            bool isValid = true;
            if (!string.IsNullOrWhiteSpace(email) && !RegexUtil.IsEmail(email.Trim()))
            {
                isValid = false;
            }
            return isValid;
        }

        /// <summary>
        /// Marks a drop as a link and handles it, so the default drop does not run. The attachment
        /// is added in the drag-over handler.
        /// </summary>
        private void Border_PreviewDrop(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.Link;
            e.Handled = true;
        }

        /// <summary>
        /// Only the first dragged path is used. It is added during drag-over, and the Contains
        /// check keeps repeated drag-over events from adding it again.
        /// </summary>
        private void Border_PreviewDragOver(object sender, DragEventArgs e)
        {
            var paths = (string[])e.Data.GetData(DataFormats.FileDrop);
            if (paths == null || paths.Length < 1)
            {
                return;
            }
            var path = paths[0];
            if (!this._baseInfo.AttachmentFileNames.Contains(path))
            {
                this.AddAttachment(path);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Blocks typed text when the budget is already used up or when the new total, minus any
        /// selection the text would replace, goes over 252. For example, 250 used, a 2-unit
        /// character and no selection gives 252, which is allowed.
        /// </summary>
        private void textIssueDesc_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            PlaceHolderRichTextBox cbox = sender as PlaceHolderRichTextBox;
            if (cbox == null)
            {
                return;
            }
            string name = cbox.Text;
            int selectionLength = cbox.Selection == null ? 0 : TextLengthHelper.GetBig5Length(cbox.Selection.Text);
            string result = name + e.Text;
            if (this.isMaxLength || TextLengthHelper.GetBig5Length(result) - selectionLength > MAXDESCRIPTIONBYTESLENGTH)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Shows the remaining budget and updates isMaxLength. For example, 200 used shows 52. 260
        /// used shows 0 and sets the flag. An empty box resets the counter to 250.
        /// </summary>
        private void textIssueDesc_TextChanged(object sender, TextChangedEventArgs e)
        {
            PlaceHolderRichTextBox cbox = sender as PlaceHolderRichTextBox;
            if (cbox == null)
            {
                return;
            }
            if (this.RemainingLength == null)
            {
                return;
            }
            string name = cbox.Text;
            if (string.IsNullOrEmpty(name))
            {
                this.RemainingLength.Text = 250.ToString(CultureInfo.InvariantCulture);
                this.isMaxLength = false;
                return;
            }
            int length = TextLengthHelper.GetBig5Length(name);
            length = MAXDESCRIPTIONBYTESLENGTH - length;
            if (length <= 0)
            {
                length = 0;
                this.isMaxLength = true;
            }
            else
            {
                this.isMaxLength = false;
            }
            this.RemainingLength.Text = length.ToString(CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Lets a paste through when it fits the room left, which is the budget minus the text
        /// outside the selection. For example, 240 used with no selection leaves 12, so a 20-unit
        /// paste is cut to 12 units. Non-text pastes and pastes with no room are cancelled.
        /// </summary>
        private void PastingHandler(object sender, DataObjectPastingEventArgs e)
        {
            PlaceHolderRichTextBox tb = sender as PlaceHolderRichTextBox;
            if (tb == null)
            {
                return;
            }
            try
            {
                if (!e.DataObject.GetDataPresent(DataFormats.UnicodeText))
                {
                    e.CancelCommand();
                    return;
                }

                string dString = (string)e.DataObject.GetData(DataFormats.UnicodeText);

                int selectionLength = tb.Selection == null ? 0 : TextLengthHelper.GetBig5Length(tb.Selection.Text);
                int tbLength = TextLengthHelper.GetBig5Length(tb.Text);
                int maxlength = MAXDESCRIPTIONBYTESLENGTH - (tbLength - selectionLength);
                if (maxlength == 0)
                {
                    e.CancelCommand();
                    return;
                }
                int length = TextLengthHelper.GetBig5Length(dString);
                int remainder = maxlength - length;
                if (remainder >= 0)
                {
                    return;
                }
                e.CancelCommand();
                string formatTxt = TextLengthHelper.CutOffByBig5(dString, maxlength);
                // The handler is removed while the shortened text is pasted, so that paste is not
                // checked again. The clipboard then gets its original text back and the handler is
                // attached again.
                DataObject.RemovePastingHandler(tb, this.PastingHandler);
                Clipboard.SetData(DataFormats.UnicodeText, formatTxt);
                ApplicationCommands.Paste.Execute(formatTxt, tb);
                Clipboard.SetData(DataFormats.UnicodeText, dString);
                DataObject.AddPastingHandler(tb, this.PastingHandler);
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog("Issue", "PastingHandler", ex);
            }
        }

         /// <summary>
         /// Lets navigation, modifier, editing and Ctrl shortcut keys through. Other keys are
         /// blocked when the budget is used up or when the current length minus one minus the
         /// selection goes over 252.
         /// </summary>
         private void textIssueDesc_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            PlaceHolderRichTextBox tb = sender as PlaceHolderRichTextBox;
            if (tb == null)
            {
                return;
            }
            var inputKey = e.Key;
            string tbName = tb.Text;
            if (inputKey == System.Windows.Input.Key.Delete ||
                inputKey == System.Windows.Input.Key.Back ||
                inputKey == System.Windows.Input.Key.Up ||
                inputKey == System.Windows.Input.Key.Down ||
                inputKey == System.Windows.Input.Key.Left ||
                inputKey == System.Windows.Input.Key.Right ||
                inputKey == System.Windows.Input.Key.Prior ||
                inputKey == System.Windows.Input.Key.Next ||
                inputKey == System.Windows.Input.Key.Home ||
                inputKey == System.Windows.Input.Key.End ||
                inputKey == System.Windows.Input.Key.LeftAlt ||
                inputKey == System.Windows.Input.Key.LeftCtrl ||
                inputKey == System.Windows.Input.Key.LeftShift ||
                inputKey == System.Windows.Input.Key.RightAlt ||
                inputKey == System.Windows.Input.Key.RightCtrl ||
                inputKey == System.Windows.Input.Key.RightShift ||
                inputKey == System.Windows.Input.Key.LWin ||
                inputKey == System.Windows.Input.Key.RWin ||
                inputKey == System.Windows.Input.Key.Pause ||
                inputKey == System.Windows.Input.Key.Insert ||
                inputKey == System.Windows.Input.Key.CapsLock ||
                inputKey == System.Windows.Input.Key.NumLock ||
                inputKey == System.Windows.Input.Key.Scroll ||
                inputKey == System.Windows.Input.Key.Snapshot ||
                inputKey == System.Windows.Input.Key.Tab ||
                inputKey == System.Windows.Input.Key.Escape)
            {
                return;
            }
            // Ctrl shortcuts, including paste, pass here. Paste length is checked separately in
            // PastingHandler.
            if (e.KeyboardDevice.IsKeyDown(System.Windows.Input.Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(System.Windows.Input.Key.RightCtrl))
            {
                return;
            }
            TextSelection SelctedText = tb.Selection;
            int selectionLength;
            string selection = SelctedText.Text;
            selectionLength = SelctedText == null ? 0 : TextLengthHelper.GetBig5Length(selection);
            if (isMaxLength || TextLengthHelper.GetBig5Length(tbName) - 1 - selectionLength > MAXDESCRIPTIONBYTESLENGTH)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Hides the old search result, then takes the code and category from the selected item's
        /// ProductInfo Tag. The placeholder has no Tag, so choosing it clears both and skips the
        /// count query.
        /// </summary>
        private void cmbProduct_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetSearchResult(false);
            ComboBoxItem typeItem = this.cmbProduct.SelectedItem as ComboBoxItem;
            if (typeItem == null)
            {
                this._baseInfo.ProductCode = this._baseInfo.ProductCategory = string.Empty;
                return;
            }
            else
            {
                ProductInfo productInfo = typeItem.Tag as ProductInfo;
                if (productInfo == null)
                {
                    this._baseInfo.ProductCode = this._baseInfo.ProductCategory = string.Empty;
                    return;
                }
                else
                {
                    this._baseInfo.ProductCode = productInfo.ProductCode;
                    this._baseInfo.ProductCategory = productInfo.ProductCategory;
                }
            }
            // The count query runs again for the newly chosen product with the current
            // description.
            this.GetSearchCount();
        }
    }
}
