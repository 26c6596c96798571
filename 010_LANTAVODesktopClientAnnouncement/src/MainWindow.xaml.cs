/*
 * Drives a WPF window with four panels (announcements, personal information, a grid of the
 * customer's users, and coupons), chosen through SwitchingFunction by the category strings "1" to
 * "5"; "4" and "5" share the coupon panel but run different queries. The constructor reads session
 * and configuration values, sizes controls for the UI language and parses the "et" and "ct"
 * command pairs. The Loaded handler then requests personal info, fills the service-code menu,
 * rearranges grid rows by region and opens the panel named by the entrance value. Announcement and
 * coupon lists are paged through fields that IniAnnData and IniCouponData set before each request,
 * and response handlers add or replace rows inside Dispatcher.Invoke. Personal data toggles
 * between display and edit mode through _status, and a hook on the window procedure accepts
 * WM_COPYDATA command strings to switch panels or drop a used coupon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService.Announcement;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Common;
using LANTAVO.Desktop.WPF.Utility;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.RestfulService.Account.Model;
using LANTAVO.Desktop.Core.Communication.SharedMemory;
using LANTAVO.Common.NativeMethods;
using LANTAVO.Desktop.Core.Configuration;
using Microsoft.Win32;
using System.IO;
using RestSharp;
using LANTAVO.Desktop.Core.Services.File;
using LANTAVO.Desktop.Core.Services.Process;
using LANTAVO.Common.Command;
using LANTAVO.Desktop.RestfulService.Promotion;
using LANTAVO.Desktop.RestfulService.MutiServiceCode;
using LANTAVO.Desktop.RestfulService.Language;
using LANTAVO.Desktop.RestfulService.JobCompetency;


namespace LANTAVO.Desktop.Client.Announcement
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow:WindowBase
    {
        #region Constant / Enum
        /// <summary>
        /// Button State
        /// </summary>
        public enum BtnStatus
        {
            /// <summary>
            /// 编辑
            /// </summary>
            edit,
            /// <summary>
            /// 保存
            /// </summary>
            save
        }
        /// <summary>
        /// 日志文件名
        /// </summary>
        private const string LOG_NAME = "Announcement";
        #endregion

        #region Private Filed
        /// <summary>
        /// Starts as the process's parsed command arguments and is replaced by every non-empty
        /// command string that arrives through WM_COPYDATA in WndProc.
        /// </summary>
        LANTAVO.Common.Command.CommandArgs _args = null;
        /// <summary>
        /// Stays IntPtr.Zero until OnSourceInitialized can read the native handle; the message hook
        /// is only installed once this is non-zero.
        /// </summary>
        IntPtr m_Hwnd = IntPtr.Zero;
        /// <summary>
        /// Built per user id in the constructor; ResetUserSessionAndConfig writes the contact
        /// configuration back through this same service after a nickname change.
        /// </summary>
        private IContactInfoConfigService _contactInfoConfigService;
        private IMutiServiceCodeService _mutiServiceCodeService;
        /// <summary>
        /// Read once in the constructor and kept for the window's life: Loaded shows ProductType,
        /// ProductVersion and UserType from it, and ResetUserSessionAndConfig stores the new
        /// NickName in it and writes it back.
        /// </summary>
        ShellConfig _config = null;
        ContactInfoConfig _contactInfoconfig = null;
        string _accessToken = null;
        string _userId = null;
        /// <summary>
        /// Total number of announcements for the current type, fetched by AnnouncementCount.
        /// LoadSearchResults and ShowNotFoundMessge compare it with the rows shown to decide
        /// whether "check more" is visible.
        /// </summary>
        int _annCount;
        int _sumPage;
        const int count = 8;
        /// <summary>
        /// Taken from the session's customer basic info in the constructor and sent with the
        /// announcement list, announcement count and user grid requests.
        /// </summary>
        string _serviceCode;
        /// <summary>
        /// Set to an empty string in the constructor and passed as the filter argument of
        /// GetCustomerAllUserInfo.
        /// </summary>
        string _condition;
        /// <summary>
        /// Both lists are copied from the same response list, so they are separate List objects
        /// holding the same JobCompetencyInfo items. The job category combo box ticks items through
        /// IsCheck and the "of interest" combo box through JobCompetencyOfInterestIsCheck, so the
        /// two selections do not overwrite each other.
        /// </summary>
        private List<JobCompetencyInfo> _jobCompetencyList = null; //岗位类别列表;
        private List<JobCompetencyInfo> _jobCompetencyOfInterestList = null; //工种列表;
        #endregion

        /// <summary>
        /// Shared文件夹
        /// </summary>
        private const string SHARED_FOLDER_NAME = "Shared";
        /// <summary>
        /// 优惠券应用工具
        /// </summary>
        private const string COUPONISSUE_EXE = "LANTAVO.Desktop.Client.CouponIssue.exe";

        public enum CouponQryType
        {
            MyAvailableCoupon = 0,
            MyNotAvailableCoupon = 1,
            OtherAvailableCoupon = 2
        }
        

        /// <summary>
        /// 优惠券查询类型
        /// </summary>
        private CouponQryType _couponQryType = CouponQryType.MyAvailableCoupon;
        /// <summary>
        /// 可用优惠券数量
        /// </summary>
        private int _couponCount = 0;
            
        
        /// <summary>
        /// 子进程服务
        /// </summary>
        private ISubProcessService _subProcessSrv;

        /// <summary>
        /// Lazily caches SubProcessService.Instance on first use; only the coupon "use" handler
        /// launches a child process through it.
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
        /// 系统配置服务
        /// </summary>
        private IShellConfigService _shellConfigSrv;

        /// <summary>
        /// 系统配置服务
        /// </summary>
        private IShellConfigService ShellConfigSrv
        {
            // Lazily creates a single ShellConfigService shared by the constructor, the
            // service-code switch prompt and ResetUserSessionAndConfig. SwitchServiceCode creates
            // its own separate instance instead.
            get
            {
                if (_shellConfigSrv == null)
                {
                    _shellConfigSrv = new ShellConfigService();
                }

                return _shellConfigSrv;
            }
        }

        IAnnouncementService _announcementSrv;
        ICustomerService _customerService;
        IUserService _userService;
        IPromotionService _promotionService;
        /// <summary>
        /// Replaced by GetCustomerUserInfo with the first record returned by the server; that
        /// method starts from a fresh default object, so the role logic still has an object to read
        /// when the request fails.
        /// </summary>
        CustomerUserInfo _customerUserInfo;
        /// <summary>
        /// Last confirmed nickname: set from the personal-info response and after a successful
        /// save. It feeds the header text, restores the edit box after a failed save and is the
        /// string sent to the shell window.
        /// </summary>
        private string _userName = "";
        private string _userNickName = "";
        string _product = "";
        /// <summary>
        /// _phone, _cellphone and _email cache the values from the personal-info response; after a
        /// failed save, the nickname, telephone and email edit boxes are reset from these caches.
        /// </summary>
        string _phone = "";
        string _phoneExt = "";
        string _cellphone = "";
        string _email = "";
        /// <summary>
        /// User's preferred language from the personal-info response; LoadLanguageList selects it
        /// in the language combo box once the language list arrives.
        /// </summary>
        string _language = "";
        /// <summary>
        /// Becomes an empty string when the session has no region, so request parameters always get
        /// a string; the "CN" and "TW" comparisons on it drive coupon visibility, the phone fields
        /// and validation.
        /// </summary>
        string _serviceRegion = "";
        private EsCloudDateTimeService _esCloudDateTimeSrv;
        /// <summary>
        /// One-based page of the announcement list. IniAnnData resets it to 1 when the type changes
        /// and "check more" adds one; LoadSearchResults scrolls to the top only on page 1.
        /// </summary>
        int _page = 1;
        /// <summary>
        /// Rows requested per announcement page; with 5 rows, a total of 12 takes pages 1, 2 and 3
        /// to show everything.
        /// </summary>
        int _size = 5;
        /// <summary>
        /// Announcement type used for the next request; TopPush unless the "ct" entrance value or a
        /// type tab changes it.
        /// </summary>
        AnnMessageType _annMessageType = AnnMessageType.TopPush;
        /// <summary>
        /// When true, LoadSearchResults clears the list before adding rows; "check more" sets it to
        /// false so a new page is appended.
        /// </summary>
        bool _clearAnn = true;
        string _deviceId = "";
        /// <summary>
        /// Comma-separated ids from the personal-info response; LoadJobCompetencyList uses them to
        /// pre-tick items once the list arrives.
        /// </summary>
        private string _jobCompetency = "";
        private string _jobCompetencyOfInterest = "";
        /// <summary>
        /// The value save means display mode and edit means edit mode. The window starts in display
        /// mode; btnEdit_Click toggles the value and WindowBase_Closing asks for confirmation only
        /// while editing.
        /// </summary>
        private BtnStatus _status = BtnStatus.save;

        /// <summary>
        /// Loads language resources before InitializeComponent creates the XAML controls, then
        /// builds the services and copies the session values. Next it sizes tabs and columns for
        /// the language, hides coupon tabs outside CN and TW, and reads the entrance arguments.
        /// With entrance "P" it fetches the customer user info right here, blocking until the reply
        /// arrives.
        /// </summary>
        public MainWindow()
        {
            LoadLanguageHelper.TryLoadCurrentLanguage(LANTAVO.Desktop.Core.Session.UserSession.Current.Language, new string[] { 
                "LANTAVO.Desktop.RestfulService", "LANTAVO.Desktop.WPF.Utility",
                "LANTAVO.Desktop.Core", "LANTAVO.Desktop.Components.Core", "LANTAVO.Desktop.Client.Announcement" });

            InitializeComponent();

                  
            _esCloudDateTimeSrv = EsCloudDateTimeService.Instence();
            _announcementSrv = new AnnouncementService();

            _customerService = new LANTAVO.Desktop.RestfulService.Account.Implement.CustomerService();
            _userService = new LANTAVO.Desktop.RestfulService.Account.Implement.UserService();
            _promotionService = new PromotionService();

            _args = App.My_CommandArg;
            _userId = UserSession.Current.UserId;
            _accessToken = UserSession.Current.AccessToken;
            _userName = UserSession.Current.UserName;
            _product = UserSession.Current.CustomerBasicInfo.ProductInfo.ProductCode;
            _serviceCode = UserSession.Current.CustomerBasicInfo.CustomerServiceCode;
            // A null ServiceRegion becomes "" so every later Equals check and request parameter
            // receives a string.
            _serviceRegion = UserSession.Current.ServiceRegion == null ? "" : UserSession.Current.ServiceRegion;
            _condition = "";
            _mutiServiceCodeService = new MutiServiceCodeService();
            _contactInfoConfigService = new ContactInfoConfigService(_userId);
            // Both configurations are read once and held as objects; later edits change these
            // instances and write them back rather than re-reading.
            _config = ShellConfigSrv.Read();
            _contactInfoconfig = _contactInfoConfigService.Read();
            _deviceId = UserSession.Current.DeviceId;

            // Empty language, zh-CN or zh-TW use the narrow layout: each announcement tab is 85
            // pixels wide and starts 84 pixels after the previous one (margins 0, 84, 168, 252),
            // so neighbouring tab borders overlap by one pixel.
            if (string.IsNullOrWhiteSpace(UserSession.Current.Language) || 
                ("zh-CN".Equals(UserSession.Current.Language) || 
                "zh-TW".Equals(UserSession.Current.Language)))
            {
                this.btnChangePsw.Width = 80;
                this.gridPersonal.Width = 520;
                this.gridPersonalCol1.Width = new GridLength(110, GridUnitType.Pixel);
                this.gridPersonalCol2.Width = new GridLength(390, GridUnitType.Pixel);
                this.bdAnnTopPush.Width = 85;
                this.bdAnnProduct.Margin = new Thickness(84, 0, 0, 0);
                this.bdAnnProduct.Width = 85;
                this.bdAnnSys.Margin = new Thickness(168, 0, 0, 0);
                this.bdAnnSys.Width = 85;
                this.bdAnnSecurity.Margin = new Thickness(252, 0, 0, 0);
                this.bdAnnSecurity.Width = 85;
                this.bdAvailable.Width = 85;
                this.bdNotAvailable.Width = 85;
                this.bdNotAvailable.Margin = new Thickness(84, 0, 0, 0);

            }
            else
            {

                // Other languages use the wide layout: tabs 125 wide at left margins 0, 124, 248
                // and 372, coupon toggles 115 wide with the second at 114, and a wider personal
                // grid (555) and first column (120).
                this.btnChangePsw.Width = 120;
                this.gridPersonal.Width = 555;
                this.gridPersonalCol1.Width = new GridLength(120, GridUnitType.Pixel);
                this.gridPersonalCol2.Width = new GridLength(390, GridUnitType.Pixel);
                this.bdAnnTopPush.Width = 125;
                this.bdAnnProduct.Width = 125;
                this.bdAnnProduct.Margin = new Thickness(124, 0, 0, 0);
                this.bdAnnSys.Width = 125;
                this.bdAnnSys.Margin = new Thickness(248, 0, 0, 0);
                this.bdAnnSecurity.Width = 125;
                this.bdAnnSecurity.Margin = new Thickness(372, 0, 0, 0);
                this.bdAvailable.Width = 115;
                this.bdNotAvailable.Width = 115;
                this.bdNotAvailable.Margin = new Thickness(114, 0, 0, 0);

                // vi-VN keeps the wide layout but widens the label column of the personal grid to
                // 150 pixels.
                if ("vi-VN".Equals(UserSession.Current.Language))
                {
                    this.gridPersonalCol1.Width = new GridLength(150, GridUnitType.Pixel);
                    this.gridPersonalCol2.Width = new GridLength(390, GridUnitType.Pixel);
                }

            }

            // Both coupon tabs stay visible only when the service region is exactly "CN" or "TW";
            // any other value, including the empty string, collapses them.
            if (!("CN".Equals(_serviceRegion) || "TW".Equals(_serviceRegion)))
            {
                this.borderMyCoupon.Visibility = System.Windows.Visibility.Collapsed;
                this.borderOtherCoupon.Visibility = System.Windows.Visibility.Collapsed;
     
            }
            // The telephone label text comes from resource CellPhoneTitle in region CN and from
            // TelephoneNo everywhere else.
            if (!("CN".Equals(_serviceRegion)))
            {
                titleTelephone.Text = TryFindResource("TelephoneNo") as string;
            }
            else
            {
                titleTelephone.Text = TryFindResource("CellPhoneTitle") as string;
            }
            // Arguments are parsed after all the layout work, so _entrance still has its default
            // "A" unless an "et" pair is present. Entrance "P" triggers a customer-info fetch here
            // and another one when Loaded switches to category "2".
            AnalysisArgs(App.My_CommandArg);
            if ("P".Equals(_entrance))
            {
                GetCustomerUserInfo();
            }
        }

        /// <summary>
        /// Copies the "et" value into _entrance and the "ct" value into _entranceAnnType. A null
        /// argument object, a null or empty pair dictionary, or a missing key leaves the previous
        /// values in place, so these fields keep their defaults or earlier values.
        /// </summary>
        private void AnalysisArgs(LANTAVO.Common.Command.CommandArgs args)
        {
            if (args != null)
            {
                if (args.ArgPairs != null && args.ArgPairs.Count > 0)
                {
                    string value;

                    if (args.ArgPairs.TryGetValue("et", out value))
                    {
                        _entrance = value;
                    }
                    if (args.ArgPairs.TryGetValue("ct", out value))
                    {
                        _entranceAnnType = value;
                    }
                }
            }
        }
        /// <summary>
        /// 检查当前语言是否包含在语言列表中
        /// </summary>
        /// <param name="languageInfoList">语言列表</param>
        /// <param name="currentLanguage">当前语言</param>
        /// <returns></returns>
        private bool CheckLanguageCurrentItem(List<LanguageInfo> languageInfoList, string currentLanguage)
        {
            // Linear scan that compares with ==, an ordinal case-sensitive comparison, so "zh-tw"
            // does not match "zh-TW"; an empty list returns false.
            foreach (LanguageInfo languageInfo in languageInfoList)
            {
                if (languageInfo.Language == currentLanguage)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 加载语言列表
        /// </summary>
        private void LoadLanguageList()
        {
            // Requests the language list asynchronously; the response handler only touches
            // controls inside Dispatcher.Invoke, and the error handler both logs and shows a
            // message box.
            ILanguageService languageService = new LanguageService();
            List<LanguageInfo> languageInfoList = null;
            new AsyncRequestExecuter<LanguageResponse>()
                .ConfigureRequest(languageService.GetLanguageList(_accessToken))
                .UseResponseHander((LanguageResponse res) =>
                {
                    // Three exits leave the combo box unfilled and only log: a null response, a
                    // Code other than "0", and a null or empty language list.
                    if (res == null)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get language list fail, response is empty.", new System.Diagnostics.StackTrace().ToString());
                        return;
                    }
                    string infoCode = res.Code;
                    if (!"0".Equals(infoCode))
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get language list fail, code is " + infoCode, res.ErrMsg);
                        return;
                    }
                    languageInfoList = res.LanguageInfoList;
                    if (languageInfoList == null || languageInfoList.Count == 0)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get language list fail, language list is empty.", new System.Diagnostics.StackTrace().ToString());
                        return;
                    }

                    // Items bind by Language as the value and DisplayName as the text. When the
                    // user has no stored language, nothing is selected and tbLanguage keeps its
                    // previous text.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        comLanguage.ItemsSource = languageInfoList;
                        comLanguage.SelectedValuePath = "Language";
                        comLanguage.DisplayMemberPath = "DisplayName";
                        if (!string.IsNullOrEmpty(_language))
                        {
                            // When the stored language is not in the list, a warning is shown and
                            // the first entry is selected instead; for example, a stored "fr-FR"
                            // against a list of en-US and zh-TW ends with en-US displayed.
                            if (!CheckLanguageCurrentItem(languageInfoList, _language))
                            {
                                ScpMessageBox.Show(TryFindResource("LanguageListValueNotExist") as string, MessageBoxImage.Warning);
                                comLanguage.SelectedIndex = 0;
                                tbLanguage.Text = comLanguage.Text;
                                //下面2行不能少。
                                tbLanguage.ToolTip = tbLanguage.Text;
                                return;
                            }
                            // Selecting by value makes the combo box Text show that item's
                            // DisplayName, which is then copied into the read-only text block.
                            comLanguage.SelectedValue = _language;
                            tbLanguage.Text = comLanguage.Text;
                            //下面2行不能少。
                            tbLanguage.ToolTip = tbLanguage.Text;
                        }

                    }));




                })
                .Error((IRestResponse<LanguageResponse> response) =>
                {
                    // Builds the log detail from the exception text (if any) followed by the raw
                    // response body. The user sees the message that TryAnalysisGeneralError
                    // extracts, or the LanguageListLoadFail resource when it extracts none.
                    string errorMsg;
                    StringBuilder errorBuilder = new StringBuilder();
                    Exception exp = response.ErrorException;
                    if (exp != null)
                    {
                        errorBuilder.AppendLine(exp.ToString());
                    }
                    errorBuilder.Append(response.Content);
                    if (!ResponseErrorHelper.TryAnalysisGeneralError<LanguageResponse>(response, out errorMsg, TryFindResource("LoadLanguageList") as string))
                    {
                        errorMsg = TryFindResource("LanguageListLoadFail") as string;
                    }
                    LogHelper.ExceptionLog(LOG_NAME, errorMsg, errorBuilder.ToString());
                    Dispatcher.Invoke(new Action(() =>
                    {
                        ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
                    }));
                })
                .Execute();

        }

        #region 岗位类别,工种, 方法

        /// <summary>
        /// 加载岗位类别,工种列表
        /// </summary>
        private void LoadJobCompetencyList()
        {
            // Asks for the job competency list in the session language; the same response fills
            // both the job category and the "of interest" combo boxes.
            IJobCompetencyService service = new JobCompetencyService();
            new AsyncRequestExecuter<JobCompetencyResponse>()
                .ConfigureRequest(service.GetJobCompetencyList(_accessToken, UserSession.Current.Language))
                .UseResponseHander((JobCompetencyResponse res) =>
                {
                    if (res == null)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get job competency list fail, response is empty.", new System.Diagnostics.StackTrace().ToString());
                        return;
                    }

                    // Any Code other than "0" is logged and leaves both lists as they were before
                    // this response.
                    string infoCode = res.Code;
                    if (!"0".Equals(infoCode))
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get job competency list fail, code is " + infoCode, res.ErrMsg);
                        return;
                    }

                    _jobCompetencyList = new List<JobCompetencyInfo>(res.JobCompetencyInfoList ?? Enumerable.Empty<JobCompetencyInfo>());  //岗位类别
                    // A null JobCompetencyInfoList is taken as a list with no items, so the
                    // empty test below handles both cases.
                    _jobCompetencyOfInterestList = new List<JobCompetencyInfo>(res.JobCompetencyInfoList ?? Enumerable.Empty<JobCompetencyInfo>()); //工种

                    if (_jobCompetencyList == null || _jobCompetencyList.Count == 0)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get job competency list fail, job competency list is empty.", new System.Diagnostics.StackTrace().ToString());
                        return;
                    }

                    // Binds each combo box to its own list with CompetencyId as the value path.
                    // Stored ids are ticked and turned into display text; with no stored ids, the
                    // text and tooltips of the text block and combo box are cleared.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        //岗位类别
                        comJobCompetency.ItemsSource = _jobCompetencyList;
                        comJobCompetency.SelectedValuePath = "CompetencyId";
                        if (!string.IsNullOrEmpty(_jobCompetency))
                        {
                            JobCompetencyCheckBoxSelect(_jobCompetency);
                        }
                        else
                        {
                            tbJobCompetency.Text = comJobCompetency.Text = "";
                            comJobCompetency.ToolTip = tbJobCompetency.ToolTip = ""; //下面2行不能少。
                        }

                        //工种
                        comJobCompetencyOfInterest.ItemsSource = _jobCompetencyOfInterestList;
                        comJobCompetencyOfInterest.SelectedValuePath = "CompetencyId";
                        if (!string.IsNullOrEmpty(_jobCompetencyOfInterest))
                        {
                            JobCompetencyOfInterestCheckBoxSelect(_jobCompetencyOfInterest);
                        }
                        else
                        {
                            tbJobCompetencyOfInterest.Text = comJobCompetencyOfInterest.Text = "";
                            comJobCompetencyOfInterest.ToolTip = tbJobCompetencyOfInterest.ToolTip = ""; //下面2行不能少。
                        }

                    }));




                })
                .Error((IRestResponse<JobCompetencyResponse> response) =>
                {
                    string errorMsg;
                    StringBuilder errorBuilder = new StringBuilder();
                    Exception exp = response.ErrorException;
                    if (exp != null)
                    {
                        errorBuilder.AppendLine(exp.ToString());
                    }
                    errorBuilder.Append(response.Content);
                    if (!ResponseErrorHelper.TryAnalysisGeneralError<JobCompetencyResponse>(response, out errorMsg, TryFindResource("LoadJobCompetencyList") as string))
                    {
                        errorMsg = TryFindResource("JobCompetencyListLoadFail") as string;
                    }
                    LogHelper.ExceptionLog(LOG_NAME, errorMsg, errorBuilder.ToString());
                    Dispatcher.Invoke(new Action(() =>
                    {
                        ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
                    }));
                })
                .Execute();

        }


        #endregion



        /// <summary>
        /// 获取用户个人信息
        /// </summary>
        private void GetCustomerUserPersonalInfo()
        {
            // Fetches the user's personal profile with a spinner owned by this window. Inside the
            // dispatcher callback a null response changes nothing. Otherwise it fills the display
            // blocks, edit boxes and cached fields, then starts the language and job competency
            // loads.
            try
            {
                Spinner spinner = new Spinner();
                spinner.Owner = this;
                new AsyncRequestExecuter<UserPersonalInfo>()
                           .UseSpinner(spinner)
                           .ConfigureRequest(_userService.GetUserPersonalInfo(_accessToken, _userId))
                           .UseResponseHander(res =>
                           {
                               Dispatcher.Invoke(new Action(() =>
                                {
                                    if (res != null)
                                    {
                                        UserPersonalInfo userPersonalInfo = res;
                                        // One chained assignment sets the display block, the edit
                                        // box and the cached _userNickName to the same value, so
                                        // display, editing and restore-after-failure start in
                                        // sync.
                                        tbNickName.Text = tboxNickName.Text = _userNickName = userPersonalInfo.Name;
                                        tbNickName.ToolTip = tbNickName.Text;

                                        // Outside CN the stored telephone is split by
                                        // PhoneSplitHelper into number and extension, shown in two
                                        // fields. SaveUserInfo joins them again with MergePhone;
                                        // in CN the whole string stays in the telephone field.
                                        if (!"CN".Equals(_serviceRegion))
                                        {
                                            titleTelephoneExt.Visibility = Visibility.Visible;
                                            PhoneAndPhoneExt _phoneAndPhoneExt = PhoneSplitHelper.SplitPhone(userPersonalInfo.TelePhone);
                                            tbTelephone.Text = tboxTelephone.Text = _phone = _phoneAndPhoneExt.Phone;
                                            tbTelephone.ToolTip = tbTelephone.Text;

                                            tbTelephoneExt.Text = tboxTelephoneExt.Text = _phoneExt = _phoneAndPhoneExt.PhoneExt;
                                            tbTelephoneExt.ToolTip = tbTelephoneExt.Text;
                                        }
                                        else
                                        {
                                            tbTelephone.Text = tboxTelephone.Text = _phone = userPersonalInfo.TelePhone;
                                            tbTelephone.ToolTip = tbTelephone.Text;
                                        }

                                        tbCellphone.Text = tboxCellphone.Text = _cellphone = userPersonalInfo.CellPhone;
                                        tbCellphone.ToolTip = tbCellphone.Text;
                                        tbEmail.Text = tboxEmail.Text = _email = userPersonalInfo.Email;
                                        tbEmail.ToolTip = tbEmail.Text;
                                        // These fields are set before LoadLanguageList and
                                        // LoadJobCompetencyList start, because those response
                                        // handlers read them to preselect the user's language and
                                        // tick the stored job ids.
                                        _language = userPersonalInfo.Language;

                                        _jobCompetency = userPersonalInfo.JobCompetencyId;
                                        _jobCompetencyOfInterest = userPersonalInfo.JobCompetencyOfInterestId;

                                        LoadLanguageList();
                                        LoadJobCompetencyList();
                                        // Header shows the Welcome resource when the nickname is
                                        // empty or whitespace, otherwise the nickname with the
                                        // same text as tooltip.
                                        string disName = _userNickName;
                                        if (string.IsNullOrWhiteSpace(disName))
                                        {
                                            txtUserName.Text = this.TryFindResource("Welcome") as string;
                                        }

                                        else
                                        {
                                            txtUserName.ToolTip = txtUserName.Text = disName;
                                        }
                                    }
                                }));

                           })
                           .Execute();


            }
            catch (Exception ex)
            {
                // Only exceptions thrown inside this try block are logged here; no message box is
                // shown.
                LogHelper.ExceptionLog(LOG_NAME, "显示用户列表异常", ex);

            }
        }

        /// <summary>
        /// Reads the customer's user record by blocking on the task's Result and keeps only the
        /// first element of Data. It then derives _role from the Manager and SuperUser flags, shows
        /// RoleName in tbState, and shows the permission info image only outside the CN area.
        /// </summary>
        private void GetCustomerUserInfo()
        {
            _customerUserInfo = new CustomerUserInfo();
            try
            {
                var adminTask = _userService.GetCustomerUserInfoByUserId(_accessToken, _userId);
                // A transport-level exception is wrapped and thrown, then caught and logged just
                // below, so the method carries on with the default CustomerUserInfo created above.
                if (adminTask.Result.ErrorException != null)
                {
                    throw new Exception("获取用户资料异常", adminTask.Result.ErrorException);
                }
                if (adminTask.Result != null && adminTask.Result.Data != null)
                {
                    _customerUserInfo = adminTask.Result.Data[0];
                }
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, "获取用户资料异常", ex);
              
            }
            // Role mapping: Manager without SuperUser gives "0", SuperUser without Manager gives
            // "2", and both flags set or both clear give "1". For example Manager=true,
            // SuperUser=true falls through to "1".
            _role = "1";
            if (_customerUserInfo.Manager && !_customerUserInfo.SuperUser)
            {
                _role = "0";
            }
            else if (!_customerUserInfo.Manager && _customerUserInfo.SuperUser)
            {
                _role = "2";
            }

            if (!_role.Equals("0"))
            {
                TryFindResource("description");
            }

            tbState.Text = _customerUserInfo.RoleName;

            // The permission description image is shown only when the session is not in the CN
            // area.
            if (!UserSession.Current.IsCNArea)
            {
                imgPermissionsStateDescription.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                imgPermissionsStateDescription.Visibility = System.Windows.Visibility.Collapsed;

            }

        }
        /// <summary>
        /// 菜单窗体载入事件
        /// </summary>
        private void WindowBase_Loaded(object sender, RoutedEventArgs e)
        {
            // Starts the async personal-info request, then fills the service-code menu with a
            // blocking call; the menu's switch, delete and bind events are attached only when that
            // call succeeds. The handler then fills the account rows, rearranges rows by region,
            // opens the panel named by _entrance and applies the current edit mode.
            GetCustomerUserPersonalInfo();

            UserHasServiceCodeResponse mutiServiceCodeList = null;
            if (TryGetMutiServiceCode(out mutiServiceCodeList))
            {
                // The final true tells the menu to offer switching; ReLoadMutiServiceCodeList
                // passes false after a delete.
                mutiServiceCodeMenu.Initial(mutiServiceCodeList.myServiceCodes, mutiServiceCodeList.currentCustomerServiceCode, true);

                mutiServiceCodeMenu.ReferenceSwitchServiceCodeClick += MutiServiceCodeMenu_ReferenceSwitchServiceCodeClick;
                mutiServiceCodeMenu.ReferenceDeleteServiceCodeClick += MutiServiceCodeMenu_ReferenceDeleteServiceCodeClick;
                mutiServiceCodeMenu.ReferenceBindServiceCodeClick += MutiServiceCodeMenu_ReferenceBindServiceCodeClick;
                mutiServiceCodeMenu.serviceRegion = UserSession.Current.ServiceRegion;
            }

            // Uses whatever _userNickName holds at this moment; the personal-info response handler
            // sets the header again when it arrives.
            string disName = _userNickName;
            if (string.IsNullOrWhiteSpace(disName))
            {
                txtUserName.Text = this.TryFindResource("Welcome") as string;
            }

            else
            {
                txtUserName.ToolTip = txtUserName.Text = disName;
            }

            var session = UserSession.Current;
            tbName.ToolTip = tbName.Text = session.UserName;
            tbProductType.ToolTip = tbProductType.Text = _config.ProductType;
            tbVersionNum.ToolTip = tbVersionNum.Text = _config.ProductVersion;
            tbExpirationDate.ToolTip = tbExpirationDate.Text = session.CustomerBasicInfo.ExprityDate;
            var userType = _config.UserType;
            // Outside the CN area the login-mode and version rows are removed from the grid and
            // the remaining controls are renumbered. Product type moves to row 5, expiration to 6,
            // state to 7, service code to 8, language to 9, the two job rows to 10 and 11, and the
            // buttons to 12.
            if (!UserSession.Current.IsCNArea)
            {
                //IDP海外区
                this.tbTelephoneExt.Visibility = Visibility.Visible;
                this.tbLoginMode.Visibility = this.titleLoginMode.Visibility = Visibility.Collapsed;
                this.gridPersonal.RowDefinitions.Remove(rowLoginMode);
                Grid.SetRow(titleProductType, 5);
                Grid.SetRow(tbProductType, 5);
                this.tbVersionNum.Visibility = titleVersionNum.Visibility = Visibility.Collapsed;
                this.btnChangePsw.Visibility = Visibility.Visible;
                this.gridPersonal.RowDefinitions.Remove(rowVersionNum);
                Grid.SetRow(titleExpirationDate, 6);
                Grid.SetRow(tbExpirationDate, 6);
                Grid.SetRow(titleState, 7);
                Grid.SetRow(spState, 7);
                Grid.SetRow(btnState, 7);
                Grid.SetRow(titleServiceCode, 8);
                Grid.SetRow(mutiServiceCodeMenu, 8);
                Grid.SetRow(titleLanguage, 9);
                Grid.SetRow(tbLanguage, 9);
                Grid.SetRow(titleJobCompetency, 10);
                Grid.SetRow(tbJobCompetency, 10);
                Grid.SetRow(comJobCompetency, 10);
                Grid.SetRow(titleJobCompetencyOfInterest, 11);
                Grid.SetRow(tbJobCompetencyOfInterest, 11);
                Grid.SetRow(comJobCompetencyOfInterest, 11);
                Grid.SetRow(btnEdit, 12);
                Grid.SetRow(btnChangePsw, 12);
            }
            else
            {
                // In the CN area the login mode shows the user type translated through a resource
                // of the same key; a blank user type or a key without a resource shows the raw
                // value.
                if (string.IsNullOrWhiteSpace(userType))
                {
                    tbLoginMode.Text = userType;
                }
                else
                {
                    string userTypeText;
                    if (!string.IsNullOrWhiteSpace(userTypeText = TryFindResource(userType) as string))
                    {
                        tbLoginMode.Text = userTypeText;
                    }
                    else
                    {
                        tbLoginMode.Text = userType;
                    }

                }
                // tbVersionNum was filled from _config.ProductVersion above, so an empty product
                // version triggers this layout. It hides the extension, version and cellphone
                // fields, shows the password button for one specific user type literal, and
                // renumbers rows from email at 3 down to the buttons at 12.
                if (tbVersionNum.Text == "")
                {
                    this.tbTelephoneExt.Visibility = tboxTelephoneExt.Visibility = Visibility.Collapsed;

                    this.tbVersionNum.Visibility = titleVersionNum.Visibility = Visibility.Collapsed;
                    this.titleCellphone.Visibility = this.tbCellphone.Visibility = this.tboxCellphone.Visibility = Visibility.Collapsed;

                    if ("ESCloud".Equals(userType))
                    {
                        this.btnChangePsw.Visibility = Visibility.Visible;
                    }
                    this.gridPersonal.RowDefinitions.Remove(rowCellPhoneTw);
                    Grid.SetRow(titleEmail, 3);
                    Grid.SetRow(tbEmail, 3);
                    Grid.SetRow(tboxEmail, 3);
                    Grid.SetRow(titleLoginMode, 4);
                    Grid.SetRow(tbLoginMode, 4);
                    Grid.SetRow(titleProductType, 5);
                    Grid.SetRow(tbProductType, 5);
                    this.gridPersonal.RowDefinitions.Remove(rowVersionNum);
                    Grid.SetRow(titleExpirationDate, 6);
                    Grid.SetRow(tbExpirationDate, 6);
                    Grid.SetRow(titleState, 7);
                    Grid.SetRow(spState, 7);
                    Grid.SetRow(btnState, 7);
                    Grid.SetRow(titleServiceCode, 8);
                    Grid.SetRow(mutiServiceCodeMenu, 8);
                    Grid.SetRow(titleLanguage, 9);
                    Grid.SetRow(tbLanguage, 9);
                    Grid.SetRow(titleJobCompetency, 10);
                    Grid.SetRow(tbJobCompetency, 10);
                    Grid.SetRow(comJobCompetency, 10);
                    Grid.SetRow(titleJobCompetencyOfInterest, 11);
                    Grid.SetRow(tbJobCompetencyOfInterest, 11);
                    Grid.SetRow(comJobCompetencyOfInterest, 11);
                    Grid.SetRow(btnEdit, 12);
                    Grid.SetRow(btnChangePsw, 12);

                }
            }

            // Entrance "A" opens the announcement panel, "P" the personal information panel and
            // "C" the own-coupon panel; any other value opens no panel here. Enum.Parse is
            // case-sensitive and throws for a "ct" name that is not an AnnMessageType member.
            if (_entrance.Equals("A"))
            {
                if (!string.IsNullOrEmpty(_entranceAnnType))
                {
                    _annMessageType = (AnnMessageType)Enum.Parse(typeof(AnnMessageType), _entranceAnnType);
                }

                // The total is fetched before the list so that LoadSearchResults can compare it
                // with the rows it renders.
                _annCount = AnnouncementCount(_product, _annMessageType, _serviceRegion, _userId, _serviceCode);
                SwitchingFunction("1", string.Empty);
            }
            else if (_entrance.Equals("P"))
            {
                SwitchingFunction("2", string.Empty);
            }
            else if (_entrance.Equals("C"))
            {
                SwitchingFunction("4", string.Empty);
            }
            // Applies the current _status (display mode at startup) to the nickname, phone, email
            // and job fields and to the edit button caption.
            SetContentAndVisible();

            //个性化账号修改密码
            if (!"CN".Equals(_serviceRegion))
            {


                // Outside CN the password button is hidden for accounts whose user name passes
                // RegexUtil.IsZentelixEmail.
                if (RegexUtil.IsZentelixEmail(session.UserName))
                {
                    this.btnChangePsw.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// 重新加载MutiServiceCodeList
        /// </summary>
        /// <param name="isShowSwitch"></param>
        private void ReLoadMutiServiceCodeList(bool isShowSwitch)
        {
            // Re-initialises the menu with a fresh list; the event handlers stay attached from
            // Loaded and are not subscribed again.
            UserHasServiceCodeResponse mutiServiceCodeList = null;
            if (TryGetMutiServiceCode(out mutiServiceCodeList))
            {
                mutiServiceCodeMenu.Initial(mutiServiceCodeList.myServiceCodes, mutiServiceCodeList.currentCustomerServiceCode, isShowSwitch);
                mutiServiceCodeMenu.serviceRegion = UserSession.Current.ServiceRegion;
            }
        }

        /// <summary>
        /// 绑定客战
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MutiServiceCodeMenu_ReferenceBindServiceCodeClick(object sender, EventArgs e)
        {
            // Reads the code, password and selected product straight from the menu's own controls,
            // then reloads the menu with switching offered once the bind call has returned.
            BindServiceCode(mutiServiceCodeMenu.tbxServiceCode.Text, mutiServiceCodeMenu.txtServiceCodePWD.Password, mutiServiceCodeMenu.cmbProductCode.SelectedValue.ToString());

            ReLoadMutiServiceCodeList(true);
        }
        /// <summary>
        /// 删除客战
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MutiServiceCodeMenu_ReferenceDeleteServiceCodeClick(object sender, EventArgs e)
        {
            // The clicked image's Tag holds the service code. The question appends "(code)" when
            // the Tag is not blank, so a Tag "A12" gives the delete text followed by "(A12)？";
            // only Yes deletes and reloads without the switch option.
            Image btn = (Image)sender;

            if (ScpMessageBox.Show(this, (TryFindResource("labDeleteServiceCode") as string)
                                + (string.IsNullOrWhiteSpace(btn.Tag.ToString()) ? "" : "(" + btn.Tag.ToString() + ")") + "？",
                                TryFindResource("Tip") as string, ScpMessageButtonType.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                DeleteBindServiceCode(btn.Tag.ToString());

                ReLoadMutiServiceCodeList(false);
            }

        }
        /// <summary>
        /// 切换客战
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MutiServiceCodeMenu_ReferenceSwitchServiceCodeClick(object sender, EventArgs e)
        {
            // Returns silently when the sender is not a Border or has no Tag. When the shell
            // config reports CheckHasVNCNobody, the prompt is a formatted resource with the code
            // inserted; otherwise the resource text gets "(code)" when the code is not blank, then
            // a full-width question mark.
            Border btn = sender as Border;
            if (btn == null)
            {
                return;
            }
            if (btn.Tag == null)
            {
                return;
            }
            string serviceCode=btn.Tag.ToString();

            var message = new StringBuilder();
            if (ShellConfigSrv.Read().CheckHasVNCNobody())
            {
                message.AppendFormat((TryFindResource("labSwitchServiceCodeByVNCNobody") as string), serviceCode);
            }
            else
            {
                message.Append((TryFindResource("labSwitchServiceCode")));
                if (!string.IsNullOrWhiteSpace(serviceCode))
                {
                    message.Append("(");
                    message.Append(serviceCode);
                    message.Append(")");
                }
                message.Append("？"); 
            }

            if (ScpMessageBox.Show(this, message.ToString()
                                , TryFindResource("Tip") as string, ScpMessageButtonType.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                SwitchServiceCode(serviceCode);
            }
        }

        /// <summary>
        /// LoadAnnouncementInfo
        /// </summary>
        private void LoadAnnouncementInfo(AnnMessageType annType)
        {
            // Requests one page (_size rows at _page) of the given type with a spinner owned by
            // the window. Of the three RequestErrorHandler overloads, the compiler picks the one
            // taking IRestResponse<AnnListResponse>, matching this executer's type.
            Spinner spinner = new Spinner();
            spinner.Owner = this;
            new AsyncRequestExecuter<AnnListResponse>()
            .UseSpinner(spinner)
            .ConfigureRequest(_announcementSrv.GetAnnList(_accessToken, _userId, _deviceId, _product, annType.ToString(),
                                                 _size, _page, _serviceRegion, _serviceCode))
            .UseResponseHander(AnnListResponseHandler)
            .Error(RequestErrorHandler)
            .Execute();
        }
        /// <summary>
        /// 获取客户信息
        /// </summary>
        /// <param name="serviceCodeInfo"></param>
        /// <returns></returns>
        private bool TryGetMutiServiceCode(out UserHasServiceCodeResponse serviceCodeInfo)
        {
            // Called from Loaded, ReLoadMutiServiceCodeList and SwitchServiceCode. It waits up to
            // 5000 ms on the request, then reads its Result. A null response or null Data is
            // logged and returns false with serviceCodeInfo still null; otherwise the data object
            // is returned.
            serviceCodeInfo = null;
            Task<IRestResponse<UserHasServiceCodeResponse>> mutiServiceCodeTask = _mutiServiceCodeService.GetUserServiceCodeList(_accessToken, _userId);
            mutiServiceCodeTask.Wait(5000); //加载超时为5秒钟
            if (mutiServiceCodeTask == null)
            {
                LogHelper.ExceptionLog(LOG_NAME, "get muti. service code fail.", "task not RanToCompletion.");
                return false;
            }
            IRestResponse<UserHasServiceCodeResponse> mutiServiceCodeResp = mutiServiceCodeTask.Result;
            if (mutiServiceCodeResp == null )
            {
                LogHelper.ExceptionLog(LOG_NAME, "get muti. service code fail, result is empty.", mutiServiceCodeTask.Exception);
                return false;
            }
            var mutiServiceCodeDataRes = mutiServiceCodeResp.Data;

            if (mutiServiceCodeDataRes == null)
            {
                LogHelper.ExceptionLog(LOG_NAME, "get muti. service code fail, data is empty.", mutiServiceCodeResp.ErrorException);
                return false;
            }
			serviceCodeInfo = mutiServiceCodeDataRes;
            return true;
        }
         /// <summary>
        /// 绑定客战
        /// </summary>
        private void BindServiceCode(string bindServiceCode, string bindServiceCodePWD, string productCode)
        {
            // The bind request runs through ExecuteSynch, and the menu reload in the click handler
            // follows once this method returns.
            new AsyncRequestExecuter<ResponseBase>()
                       .ConfigureRequest(_mutiServiceCodeService.UserAddServiceCode(_accessToken, _userId, bindServiceCode, bindServiceCodePWD, productCode))
                       .UseResponseHander(BindServiceCodeResponseHandler)
                       .Error(RequestErrorHandler)
                       .ExecuteSynch(true);

        }
        /// <summary>
        /// 绑定客战 响应方法
        /// </summary>
        private void BindServiceCodeResponseHandler(ResponseBase response)
        {
            // Success is Code "0"; both outcomes show an Information box, differing only in the
            // resource text and the log entry.
            if (response.Code == "0")
            {
                LogHelper.OperationLog(LOG_NAME, "Bind service code success.");
                ScpMessageBox.Show(TryFindResource("BindServiceCodeSuccess") as string, MessageBoxImage.Information);

            }
            else
            {
                LogHelper.ExceptionLog(LOG_NAME, "Bind service code fail", response.ErrMsg);
                ScpMessageBox.Show(TryFindResource("BindServiceCodeFail") as string, MessageBoxImage.Information);
            }
        }
        /// <summary>
        /// 客服请求失败时统一响应方法
        /// </summary>
        /// <param name="response"></param>
        private void RequestErrorHandler(IRestResponse<ResponseBase> response)
        {
            // Shared transport-error handler for the ResponseBase requests (bind, delete). It logs
            // ErrorMessage with the exception and shows either the text TryAnalysisGeneralError
            // extracts or, when it extracts none, ErrorMessage itself.
            string errorMsg;
            LogHelper.ExceptionLog(LOG_NAME, response.ErrorMessage, response.ErrorException);
            if (!ResponseErrorHelper.TryAnalysisGeneralError<ResponseBase>(response, out errorMsg, null))
            {
                errorMsg = response.ErrorMessage;
            }
            Dispatcher.Invoke(new Action(() =>
            {
                ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
            }));
        }

        /// <summary>
        /// 删除客战
        /// </summary>
        private void DeleteBindServiceCode(string deleteServiceCode)
        {
            // Same pattern as BindServiceCode: a synchronous executer with the shared handlers,
            // followed in the caller by a menu reload.
            new AsyncRequestExecuter<ResponseBase>()
                       .ConfigureRequest(_mutiServiceCodeService.UserDeleteServiceCode(_accessToken, _userId, deleteServiceCode))
                       .UseResponseHander(DeleteBindServiceCodeResponseHandler)
                       .Error(RequestErrorHandler)
                       .ExecuteSynch(true);
        }
        /// <summary>
        /// 删除客户绑定 回复操作
        /// </summary>
        private void DeleteBindServiceCodeResponseHandler(ResponseBase response)
        {
            if (response.Code == "0")
            {
                LogHelper.OperationLog(LOG_NAME, "Delete bind service code success.");
                ScpMessageBox.Show(TryFindResource("DeleteBindServiceCodeSuccess") as string, MessageBoxImage.Information);

            }
            else
            {
                LogHelper.ExceptionLog(LOG_NAME, "Bind service code fail", response.ErrMsg);
                ScpMessageBox.Show(TryFindResource("DeleteBindServiceCodeFail") as string, MessageBoxImage.Information);
            }
        }
        /// <summary>
        /// 切换客户服务代码
        /// </summary>
        private bool SwitchServiceCode(string switchServiceCode)
        {
            // The local flag is captured by both lambdas and returned after ExecuteSynch, so the
            // result reflects whichever handler ran. On success the shell config's service-code
            // list is rebuilt, the new code stored and written, and the shell window is notified.
            bool isSwitchSucces = false;
            new AsyncRequestExecuter<ResponseBase>()
            .ConfigureRequest(_mutiServiceCodeService.UserSwitchServiceCode(_accessToken, _userId, switchServiceCode))
            .UseResponseHander((ResponseBase res) =>
            {
                if (res.Code == "0")
                {
                    LogHelper.OperationLog(LOG_NAME, "switch service code success.");
                    isSwitchSucces = true;
                    //切换客户时，与Shell通信，通知Shell重新请求客户信息

                    ShellConfigService shellConfigSrv = new ShellConfigService();
                    var shellConfigInfo = shellConfigSrv.Read();
                    UserHasServiceCodeResponse mutiServiceCodeList = null;
                    if (TryGetMutiServiceCode(out mutiServiceCodeList))
                    {
                        // The stored list is cleared and refilled only when the fresh list was
                        // fetched, keeping just approved entries; if the fetch fails, the old list
                        // stays while ServiceCode is still updated below.
                        shellConfigInfo.MutiServiceCodeList.Clear();
                        foreach (UserHasServiceCodeInfo mutiServiceInfo in mutiServiceCodeList.myServiceCodes)
                        {
                            if (mutiServiceInfo.approved)
                            {
                                MutiServiceCodeInfo _mutiServiceCodeInfo = new MutiServiceCodeInfo();
                                _mutiServiceCodeInfo.MutiServiceCode = mutiServiceInfo.customerServiceCode;
                                shellConfigInfo.MutiServiceCodeList.Add(_mutiServiceCodeInfo);
                            }
                        }
                    }
                    shellConfigInfo.ServiceCode = switchServiceCode;
                    shellConfigSrv.Write(shellConfigInfo);
                    Dispatcher.Invoke(new Action(() =>
                    {
                        // FindWindow looks up a top-level window by the title in the MainTitle
                        // resource; when none is found, no message is sent and the switch is
                        // otherwise complete.
                        var shellPtr = LANTAVO.Common.NativeMethods.User32.FindWindow(null, TryFindResource("MainTitle") as string);

                        if (shellPtr != IntPtr.Zero)
                        {
                            LANTAVO.Common.NativeMethods.User32.CopyDataStruc cdata = new User32.CopyDataStruc();
                            cdata.lpData = _userNickName;
                            cdata.dwData = IntPtr.Zero;
                            // cbData is the byte count of the nickname in the system default
                            // encoding plus one for a terminating zero; a nickname "Amy" gives 3 +
                            // 1 = 4.
                            cdata.cbData = Encoding.Default.GetByteCount(cdata.lpData) + 1;

                            // Sends message number 1028 synchronously with the copy-data
                            // structure; the profile save path sends 1026 instead, so the two
                            // notifications use different numbers.
                            LANTAVO.Common.NativeMethods.User32.SendMessage(shellPtr, 1028, 0, ref cdata);
                        }
                    }));
                }
                else
                {
                    LogHelper.ExceptionLog(LOG_NAME, "switch service code fail", res.ErrMsg);
                    isSwitchSucces = false;
                    Dispatcher.Invoke(new Action(() =>
                    {
                        ScpMessageBox.Show(TryFindResource("SwitchServiceCodeFail") as string, MessageBoxImage.Information);
                    }));
                }
            })
           .Error((IRestResponse<ResponseBase> response) =>
            {
                string errorMsg;
                LogHelper.ExceptionLog(LOG_NAME, response.ErrorMessage, response.ErrorException);
                if (!ResponseErrorHelper.TryAnalysisGeneralError<ResponseBase>(response, out errorMsg, null))
                {
                    errorMsg = response.ErrorMessage;
                }
                isSwitchSucces = false;
                Dispatcher.Invoke(new Action(() =>
                {
                    ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
                }));
            })
           .ExecuteSynch(true);
            return isSwitchSucces;
        }

        /// <summary>
        /// 近期公告列表读取成功后响应事件
        /// </summary>
        /// <param name="response"></param>
        private void AnnListResponseHandler(AnnListResponse response)
        {
            // Code "0" with rows renders them. An empty result on page 1 shows the not-found row,
            // while an empty later page leaves the rows already shown. Any other code replaces the
            // list with the not-found row whatever the page.
            if (response.Code == "0")
            {
                try
                {
                    if (response != null && response != null)
                    {
                        _sumPage = response.SumPage;
                        List<AnnouncementInfo> info = response.AnnInfo;
                        if (info != null && info.Count > 0)
                        {
                            LoadSearchResults(info);
                        }
                        else if (_page == 1)
                        {
                            ShowNotFoundMessge();
                        }
                    }
                    else if (_page == 1)
                    {
                        ShowNotFoundMessge();
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from rendering are only logged, under the text of the
                    // LoadAnnouncementInfoERROR resource.
                    LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("LoadAnnouncementInfoERROR") as string, ex);
                }
            }
            else
            {
                ShowNotFoundMessge();
            }
        }

        /// <summary>
        /// 近期公告读取弹框
        /// </summary>
        private void RequestErrorHandler(IRestResponse<AnnListResponse> response)
        {
            // Announcement-specific transport-error handler: it passes the GetAnnList resource to
            // TryAnalysisGeneralError and falls back to ErrorMessage.
            string errorMsg;
            LogHelper.ExceptionLog(LOG_NAME, response.ErrorMessage, response.ErrorException);
            if (!ResponseErrorHelper.TryAnalysisGeneralError<AnnListResponse>(response, out errorMsg, this.TryFindResource("GetAnnList") as string))
            {
                errorMsg = response.ErrorMessage;
            }
            Dispatcher.Invoke(new Action(() =>
            {
                ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
            }));
        }

        /// <summary>
        /// 近期公告展示初始化处理
        /// </summary>
        /// <param name="announcementInfoList"></param>
        private void LoadSearchResults(List<AnnouncementInfo> announcementInfoList)
        {
            // All list work happens inside Dispatcher.Invoke on the window's thread. Rows are
            // cleared only when _clearAnn is true, so page 1 replaces and later pages append.
            Dispatcher.Invoke(new Action(() =>
            {
                if (_clearAnn)
                {
                    listAnnouncement.Items.Clear();
                }

                foreach (AnnouncementInfo info in announcementInfoList)
                {

                    ListBoxItem listBoxRow = new ListBoxItem();
                    AnnouncementListItemControl annItem = new AnnouncementListItemControl();
                    annItem.Title = info.Title;
                    annItem.AnnContent = info.Content;
                    annItem.Theme = info.Theme;
                    annItem.Id = info.Id;
                    annItem.SenderTime = info.SenderTime;
                    annItem.State = info.State;
                    annItem.CoverUrl = info.CoverUrl;
                    annItem.AnnMessageType = info.AnnMessageType;
                    // IsTWArea is simply the negation of the session's IsCNArea flag.
                    annItem.IsTWArea = !UserSession.Current.IsCNArea;
                    // Each row's detail click is routed to Listbox_DetailMouseLeftButtonDownEvent,
                    // which marks the announcement read.
                    annItem.DetailMouseLeftButtonDownEvent += Listbox_DetailMouseLeftButtonDownEvent;
                    listBoxRow.Content = annItem;

                    listBoxRow.BorderThickness = new Thickness(0, 0, 0, 1);
                    listBoxRow.BorderBrush = Brushes.LightGray;
                    listAnnouncement.Items.Add(listBoxRow);
                }

                // Page 1 scrolls to the first row; a later page scrolls to the last row, which is
                // the newest row appended.
                if (listAnnouncement.Items.Count > 0)
                {
                    if (_page == 1)
                    {
                        listAnnouncement.ScrollIntoView(listAnnouncement.Items[0]);
                    }
                    else
                    {
                        listAnnouncement.ScrollIntoView(listAnnouncement.Items[listAnnouncement.Items.Count - 1]);
                    }
                }

                // Example: with _annCount 12, page 1 gives 5 rows and "check more" shows; page 3
                // brings the total to 12 and it collapses.
                if (_annCount > listAnnouncement.Items.Count)
                {
                    txtCheckMore.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    txtCheckMore.Visibility = System.Windows.Visibility.Collapsed;
                }

            }));

        }
        /// <summary>
        /// 近期公告明细展示初始化处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Listbox_DetailMouseLeftButtonDownEvent(object sender, System.EventArgs e)
        {
            AnnouncementListItemControl item = sender as AnnouncementListItemControl;
            if (sender == null)
            {
                return;
            }

            try
            {
                // Marks the announcement read through the service, then sets State to "Y" on the
                // control so it updates without reloading; any exception is only logged.
                var annId = item.Id.ToString();

                _announcementSrv.SetAnnouncementRead(annId, item.AnnMessageType, UserSession.Current);

                item.State = "Y";
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("SetAnnouncementReadERROR") as string, ex);
            }
        }
        /// <summary>
        /// Replaces every row with one TextBlock row named itemNoFound. That row still counts as
        /// one item, so a total of 3 leaves "check more" visible (3 &gt; 1) even though nothing was
        /// listed.
        /// </summary>
        private void ShowNotFoundMessge()
        {
            Dispatcher.Invoke(new Action(() =>
            {
                listAnnouncement.Items.Clear();
                ListBoxItem listBoxRow = new ListBoxItem();
                TextBlock textBlock = new TextBlock();
                textBlock.Text = TryFindResource("ShowNotFoundMessge") as string;
                textBlock.Margin = new Thickness(10, 10, 0, 0);
                listBoxRow.Name = "itemNoFound";
                listBoxRow.Content = textBlock;
                listBoxRow.BorderBrush = Brushes.LightGray;

                listAnnouncement.Items.Add(listBoxRow);
                if (_annCount > listAnnouncement.Items.Count)
                {
                    txtCheckMore.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    txtCheckMore.Visibility = System.Windows.Visibility.Collapsed;
                }

            }));


        }

        /// <summary>
        /// 按钮设置
        /// </summary>
        /// <param name="category"></param>
        /// <param name="classification"></param>
        private void SetButtonState(string category, string classification)
        {
            // Highlights one of the five category buttons and resets the other four. An empty
            // category is treated as "1"; an unknown value changes nothing. Each branch also swaps
            // exactly one icon to its "Selected" image and restores the others.
            Brush brush = (SolidColorBrush)new BrushConverter().ConvertFromString("#FF7581AA");
            if (string.IsNullOrEmpty(category) || category == "1")
            {
                borderAnnouncement.Background = brush;
                txtAnnouncement.Foreground = Brushes.White;
                borderMyInformation.Background = borderAdjustment.Background = Brushes.Transparent;
                borderMyCoupon.Background = borderOtherCoupon.Background = Brushes.Transparent;
                txtMyInformation.Foreground = txtAdjustment.Foreground = Brushes.Black;
                txtMyCoupon.Foreground = txtOtherCoupon.Foreground = Brushes.Black;

                imgAnnouncement.Source = new BitmapImage(
                      new Uri(@"pack://application:,,,/LANTAVO.Desktop.Client.Announcement;component/Resources/announcementSelected.png", UriKind.Absolute));
                imgMyInformation.Source = new BitmapImage(
                       new Uri(@"pack://application:,,,/LANTAVO.Desktop.Client.Announcement;component/Resources/Myinformation.png", UriKind.Absolute));
                imgAuthorization.Source = new BitmapImage(
                      new Uri(@"pack://application:,,,/LANTAVO.Desktop.Client.Announcement;component/Resources/authorization.png", UriKind.Absolute));
                imgMyCoupon.Source = new BitmapImage(
                      new Uri(@"pack://application:,,,/LANTAVO.Desktop.Client.Announcement;component/Resources/MyCoupon.png", UriKind.Absolute));
                imgOtherCoupon.Source = new BitmapImage(
                       new Uri(@"pack://application:,,,/LANTAVO.Desktop.Client.Announcement;component/Resources/OtherCoupon.png", UriKind.Absolute));
            }
            else if (category == "2")
            {
                borderMyInformation.Background = brush;
                txtMyInformation.Foreground = Brushes.White;
                borderAnnouncement.Background = borderAdjustment.Background = Brushes.Transparent;
                borderMyCoupon.Background = borderOtherCoupon.Background = Brushes.Transparent;
                txtAnnouncement.Foreground = txtAdjustment.Foreground = Brushes.Black;
                txtMyCoupon.Foreground = txtOtherCoupon.Foreground = Brushes.Black;

                imgAnnouncement.Source = new BitmapImage(
                     new Uri(@"pack://application:,,,/LANTAVO.Desktop.Client.Announcement;component/Resources/announcement.png", UriKind.Absolute));
                imgMyInformation.Source = new BitmapImage(
                       new Uri(@"pack://application:,,,/LANTAVO.Desktop.Client.Announcement;component/Resources/MyinformationSelected.png", UriKind.Absolute));
                imgAuthorization.Source = new BitmapImage(
                     new Uri(@"pack://application:,,,/LANTAVO.Desktop.Client.Announcement;component/Resources/authorization.png", UriKind.Absolute));

                imgMyCoupon.Source = new BitmapImage(
                     new Uri(@"pack://application:,,,/LANTAVO.Desktop.Client.Announcement;component/Resources/MyCoupon.png", UriKind.Absolute));
                imgOtherCoupon.Source = new BitmapImage(
                      new Uri(@"pack://application:,,,/LANTAVO.Desktop.Client.Announcement;component/Resources/OtherCoupon.png", UriKind.Absolute));
            }
            else if (category == "3")
            {
                borderAdjustment.Background = brush;
                txtAdjustment.Foreground = Brushes.White;
                borderAnnouncement.Background = borderMyInformation.Background = Brushes.Transparent;
                borderMyCoupon.Background = borderOtherCoupon.Background = Brushes.Transparent;
                txtAnnouncement.Foreground = txtMyInformation.Foreground = Brushes.Black;
                txtMyCoupon.Foreground = txtOtherCoupon.Foreground = Brushes.Black;

                imgAnnouncement.Source = new BitmapImage(
                    new Uri(@"pack://application:,,,/LANTAVO.Desktop.Client.Announcement;component/Resources/announcement.png", UriKind.Absolute));
                imgMyInformation.Source = new BitmapImage(
                       new Uri(@"pack://application:,,,/LANTAVO.Desktop.Client.Announcement;component/Resources/Myinformation.png", UriKind.Absolute));
                imgAuthorization.Source = new BitmapImage(
                      new Uri(@"pack://application:,,,/LANTAVO.Desktop.Client.Announcement;component/Resources/authorizationSelected.png", UriKind.Absolute));
                imgMyCoupon.Source = new BitmapImage(
                      new Uri(@"pack://application:,,,/LANTAVO.Desktop.Client.Announcement;component/Resources/MyCoupon.png", UriKind.Absolute));
                imgOtherCoupon.Source = new BitmapImage(
                       new Uri(@"pack://application:,,,/LANTAVO.Desktop.Client.Announcement;component/Resources/OtherCoupon.png", UriKind.Absolute));

            }
            else if (category == "4")
            {
                borderMyCoupon.Background = brush;
                txtMyCoupon.Foreground = Brushes.White;
                borderAnnouncement.Background = borderOtherCoupon.Background = Brushes.Transparent;
                borderMyInformation.Background = borderAdjustment.Background = Brushes.Transparent;
                txtAnnouncement.Foreground = txtOtherCoupon.Foreground = Brushes.Black;
                txtMyInformation.Foreground = txtAdjustment.Foreground = Brushes.Black;

                imgAnnouncement.Source = new BitmapImage(
                    new Uri(@"pack://application:,,,/LANTAVO.Desktop.Client.Announcement;component/Resources/announcement.png", UriKind.Absolute));
                imgMyInformation.Source = new BitmapImage(
                       new Uri(@"pack://application:,,,/LANTAVO.Desktop.Client.Announcement;component/Resources/Myinformation.png", UriKind.Absolute));
                imgAuthorization.Source = new BitmapImage(
                      new Uri(@"pack://application:,,,/LANTAVO.Desktop.Client.Announcement;component/Resources/authorization.png", UriKind.Absolute));
                imgMyCoupon.Source = new BitmapImage(
                      new Uri(@"pack://application:,,,/LANTAVO.Desktop.Client.Announcement;component/Resources/MyCouponSelected.png", UriKind.Absolute));
                imgOtherCoupon.Source = new BitmapImage(
                      new Uri(@"pack://application:,,,/LANTAVO.Desktop.Client.Announcement;component/Resources/OtherCoupon.png", UriKind.Absolute));
            }
            else if (category == "5")
            {
                borderOtherCoupon.Background = brush;
                txtOtherCoupon.Foreground = Brushes.White;
                borderAnnouncement.Background = borderMyCoupon.Background = Brushes.Transparent;
                borderMyInformation.Background = borderAdjustment.Background = Brushes.Transparent;
                txtAnnouncement.Foreground = txtMyCoupon.Foreground = Brushes.Black;
                txtMyInformation.Foreground = txtAdjustment.Foreground = Brushes.Black;

                imgAnnouncement.Source = new BitmapImage(
                    new Uri(@"pack://application:,,,/LANTAVO.Desktop.Client.Announcement;component/Resources/announcement.png", UriKind.Absolute));
                imgMyInformation.Source = new BitmapImage(
                       new Uri(@"pack://application:,,,/LANTAVO.Desktop.Client.Announcement;component/Resources/Myinformation.png", UriKind.Absolute));
                imgAuthorization.Source = new BitmapImage(
                      new Uri(@"pack://application:,,,/LANTAVO.Desktop.Client.Announcement;component/Resources/authorization.png", UriKind.Absolute));
                imgMyCoupon.Source = new BitmapImage(
                      new Uri(@"pack://application:,,,/LANTAVO.Desktop.Client.Announcement;component/Resources/MyCoupon.png", UriKind.Absolute));
                imgOtherCoupon.Source = new BitmapImage(
                      new Uri(@"pack://application:,,,/LANTAVO.Desktop.Client.Announcement;component/Resources/OtherCouponSelected.png", UriKind.Absolute));

            }
        }
        /// <summary>
        /// 公告按钮设置
        /// </summary>
        /// <param name="annType"></param>
        private void SetAnnButtonState(AnnMessageType annType)
        {
            // Branches on the enum name: System, TopPush, Product or Security get the highlight
            // brush and white text, and the other three tabs go transparent with black text; any
            // other name leaves the tabs as they are.
            Brush brush = (SolidColorBrush)new BrushConverter().ConvertFromString("#FF7581AA");

            if (string.IsNullOrEmpty(annType.ToString()) || annType.ToString() == "System")
            {
                bdAnnSys.Background = brush;
                txtAnnSys.Foreground = Brushes.White;
                bdAnnTopPush.Background = bdAnnSecurity.Background = Brushes.Transparent;
                bdAnnProduct.Background = Brushes.Transparent;

                txtAnnTopPush.Foreground = txtAnnProduct.Foreground = Brushes.Black;
                txtAnnSecurity.Foreground = Brushes.Black;
            }
            else if (annType.ToString() == "TopPush")
            {
                bdAnnTopPush.Background = brush;
                txtAnnTopPush.Foreground = Brushes.White;
                bdAnnProduct.Background = bdAnnSecurity.Background = Brushes.Transparent;
                bdAnnSys.Background = Brushes.Transparent;

                txtAnnProduct.Foreground = Brushes.Black;
                txtAnnSys.Foreground = txtAnnSecurity.Foreground = Brushes.Black;
            }
            else if (annType.ToString() == "Product")
            {

                bdAnnProduct.Background = brush;
                txtAnnProduct.Foreground = Brushes.White;
                bdAnnTopPush.Background = bdAnnSecurity.Background = Brushes.Transparent;
                bdAnnSys.Background = Brushes.Transparent;

                txtAnnTopPush.Foreground =txtAnnSys.Foreground = Brushes.Black;
                txtAnnSecurity.Foreground = Brushes.Black;
            }
            else if (annType.ToString() == "Security")
            {

                bdAnnSecurity.Background = brush;
                txtAnnSecurity.Foreground = Brushes.White;
                bdAnnProduct.Background = bdAnnSys.Background = Brushes.Transparent;
                bdAnnTopPush.Background = Brushes.Transparent;
                txtAnnProduct.Foreground = txtAnnSys.Foreground = Brushes.Black;
                txtAnnTopPush.Foreground = Brushes.Black;
            }
        }

        /// <summary>
        /// 功能切换内容
        /// </summary>
        /// <param name="category"></param>
        /// <param name="classification"></param>
        private void SwitchingFunction(string category, string classification)
        {
            // Updates the category buttons first, then does the category's work and sets panel
            // visibility. Panels are set to Hidden, not Collapsed, so they keep their layout
            // space.
            SetButtonState(category, classification);

            if (category == "1")
            {
                // Loads the list for whatever _annMessageType holds; callers set it, the page and
                // the clear flag beforehand through IniAnnData or the entrance value.
                ShowAnnList(_annMessageType);
                this.Announcement.Visibility = Visibility.Visible;
                this.MyInformation.Visibility = Visibility.Hidden;
                this.Adjustment.Visibility = Visibility.Hidden;
                this.Coupon.Visibility = Visibility.Hidden;
            }
            else if (category == "2")
            {
                this.Announcement.Visibility = Visibility.Hidden;
                this.MyInformation.Visibility = Visibility.Visible;
                this.Adjustment.Visibility = Visibility.Hidden;
                this.Coupon.Visibility = Visibility.Hidden;
                // Switching to the personal panel refetches the customer user info with the
                // blocking call, so the role text is current each time the panel is opened.
                this.GetCustomerUserInfo();
            }
            else if (category == "3")
            {
                // The user grid is reloaded on every switch to this panel.
                SetUserGridData();
                this.Announcement.Visibility = Visibility.Hidden;
                this.MyInformation.Visibility = Visibility.Hidden;
                this.Adjustment.Visibility = Visibility.Visible;
                this.Coupon.Visibility = Visibility.Hidden;
            }
            else if (category == "4")
            {
                this.Announcement.Visibility = Visibility.Hidden;
                this.MyInformation.Visibility = Visibility.Hidden;
                this.Adjustment.Visibility = Visibility.Hidden;
                _couponQryType = CouponQryType.MyAvailableCoupon;
                // Category "4" shows the available/not-available toggle row at star height;
                // category "5" sets it to height 0, hiding those toggles for other customers'
                // coupons.
                rowCouponChoose.Height = new GridLength(1, GridUnitType.Star);
                ShowCouponList(_couponQryType);
                this.Coupon.Visibility = Visibility.Visible;
            }
            else if (category == "5")
            {
                this.Announcement.Visibility = Visibility.Hidden;
                this.MyInformation.Visibility = Visibility.Hidden;
                this.Adjustment.Visibility = Visibility.Hidden;
                _couponQryType = CouponQryType.OtherAvailableCoupon;
                rowCouponChoose.Height = new GridLength(0);
                ShowCouponList(_couponQryType);
                this.Coupon.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 近期公告展示
        /// </summary>
        /// <param name="annType"></param>
        private void ShowAnnList(AnnMessageType annType)
        {
            SetAnnButtonState(annType);

            LoadAnnouncementInfo(annType);
        }
        /// <summary>
        /// 近期公告切换
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void borderAnnouncement_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Opening the announcement panel always resets to the TopPush type, page 1, clearing
            // old rows, and refreshes the total before loading.
            IniAnnData(1, AnnMessageType.TopPush, true);
            _annCount = AnnouncementCount(_product, _annMessageType, _serviceRegion, _userId, _serviceCode);
            SwitchingFunction("1", string.Empty);
        }
        /// <summary>
        /// 我的信息切换
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void borderMyInformation_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SwitchingFunction("2", string.Empty);
        }
        /// <summary>
        /// 权限切换
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void borderAdjustment_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SwitchingFunction("3", string.Empty);
        }
        

        /// <summary>
        /// 权限详情
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btndatail_Click(object sender, RoutedEventArgs e)
        {
            // Shows the permission details of the signed-in user; check_MouseLeftButtonDown uses
            // the same dialog for the row under the mouse.
            showPermissionsDetail(_userId, _accessToken);
        }
        /// <summary>
        /// 权限详情弹出
        /// </summary>
        private void showPermissionsDetail(string userId, string accessToken)
        {
            // ShowDialog blocks until the dialog closes.
            MyInformationWindow window = new MyInformationWindow(userId, accessToken);
            window.ShowDialog();
        }
        /// <summary>
        /// 动态加载用户信息数据
        /// </summary>
        private void SetUserGridData()
        {
            // Loads every user of the customer for _serviceCode with a spinner; the handler only
            // assigns the grid's ItemsSource when the list is not null.
            try
            {
                Spinner spinner = new Spinner();
                spinner.Owner = this;
                new AsyncRequestExecuter<List<CustomerUserInfo>>()
                           .UseSpinner(spinner)
                           .ConfigureRequest(_customerService.GetCustomerAllUserInfo(_serviceCode, _condition, _accessToken))
                           .UseResponseHander(GetUsersInfoHandler)
                           .Execute();
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, "显示用户列表异常", ex);
            }
        }

        /// <summary>
        /// 加载用户信息响应方法
        /// </summary>
        private void GetUsersInfoHandler(List<CustomerUserInfo> userInfos)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                if (userInfos != null)
                {
                    dgUsers.ItemsSource = userInfos;
                }
            }));
        }


        /// <summary>
        /// 编辑权限（修改权限）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void edit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The selected row follows the mouse through Row_MouseEnter, so this is the user under
            // the pointer. After the modal dialog closes, the grid is reloaded to show changed
            // roles.
            CustomerUserInfo userInfo = dgUsers.SelectedItem as CustomerUserInfo;
            if (userInfo != null)
            {
                ChangePermissions window = new ChangePermissions(userInfo.UserId, userInfo.RoleId);
                window.ShowDialog();
                SetUserGridData();
            }
        }
        /// <summary>
        /// 权限详情（权限详情）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void check_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CustomerUserInfo userInfo = dgUsers.SelectedItem as CustomerUserInfo;
            if (userInfo != null)
            {
                showPermissionsDetail(userInfo.UserId, _accessToken);
            }
        }
        /// <summary>
        /// 删除（删除用户信息）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void delete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ScpMessageBox.Show(this, "是否删除此用户？", "提示", ScpMessageButtonType.YesNo, MessageBoxImage.Question);
        }
        /// <summary>
        /// 表格选择事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dgUsers_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // DataGrid raises LoadingRow again when it reuses a row container, so the handler is
            // removed before being added to keep exactly one subscription; removing a handler that
            // is not attached does nothing.
            e.Row.MouseEnter -= new MouseEventHandler(Row_MouseEnter);
            e.Row.MouseEnter += new MouseEventHandler(Row_MouseEnter);
        }

        private void Row_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hovering a row selects it, which the edit and check handlers rely on to know the
            // target user.
            DataGridRow row = (DataGridRow)sender;
            dgUsers.SelectedIndex = row.GetIndex();
        }

        /// <summary>
        /// 检查文本框内字串长度是否超过最大输入长度
        /// </summary>
        /// <param name="textbox"></param>
        /// <returns></returns>
        private bool CheckBig5MaxLength(TextBox textbox)
        {
            // Counts the bytes of the trimmed text in Big5 and compares them with the text box's
            // MaxLength; blank text passes. With MaxLength 10, three Chinese characters take 6
            // bytes and pass, while eleven ASCII letters take 11 bytes and fail.
            bool maxLengthFlag = true;

            System.Text.Encoding big5 = System.Text.Encoding.GetEncoding("Big5");
            if (big5 != null)
            {
                string textStr = textbox.Text;
                if (string.IsNullOrWhiteSpace(textStr))
                {
                    return maxLengthFlag;
                }
                if (big5.GetBytes(textStr.Trim()).Length > textbox.MaxLength)
                {
                    maxLengthFlag = false;
                }
            }
            return maxLengthFlag;
        }
        /// <summary>
        /// 检查电话是否需要数字
        /// </summary>
        /// <param name="phone"></param>
        /// <returns></returns>
        private bool CheckPhoneNeedDigit(string phone)
        {
            // True as soon as one character is a digit by char.IsDigit, which also accepts other
            // Unicode decimal digits; "(02)" passes and "ext-" fails.
            bool needDigit = false;
            foreach (char digit in phone)
            {
                if (char.IsDigit(digit))
                {
                    needDigit = true;
                    break;
                }
            }
            return needDigit;
        }

        /// <summary>
        /// 检查姓名
        /// </summary>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        private bool CheckName(out string errorMessage)
        {
            // The first failing rule wins: a blank name gives NameIsNull, otherwise a Big5 length
            // over MaxLength gives NameTooLong.
            bool isValid = true;
            errorMessage = string.Empty;
            if (string.IsNullOrWhiteSpace(tboxNickName.Text))
            {
                errorMessage = TryFindResource("NameIsNull") as string;
                isValid = false;
            }
            else if (!CheckBig5MaxLength(tboxNickName))
            {
                errorMessage = this.TryFindResource("NameTooLong") as string;
                isValid = false;
            }
            return isValid;
        }
        /// <summary>
        /// 检查邮箱
        /// </summary>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        private bool CheckMail(out string errorMessage)
        {
            // Checked in order: blank, Big5 length, then RegexUtil.IsEmail; only the first
            // failure's message is returned.
            bool isValid = true;
            errorMessage = string.Empty;
            string mail = tboxEmail.Text;
            if (string.IsNullOrWhiteSpace(mail))
            {
                errorMessage = this.TryFindResource("EmailIsNull") as string;
                isValid = false;
            }
            else if (!CheckBig5MaxLength(tboxEmail))
            {
                errorMessage = this.TryFindResource("EmailTooLong") as string;
                isValid = false;
            }
            else if (!RegexUtil.IsEmail(mail))
            {
                errorMessage = this.TryFindResource("EmailError") as string;
                isValid = false;
            }
            return isValid;
        }
        /// <summary>
        /// 检查电话
        /// </summary>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        private bool CheckTelephone(out string errorMessage)
        {
            // Outside CN a blank telephone is valid, because CheckContactInfo separately requires
            // telephone or cellphone there. In CN it is required, then needs at least one digit
            // and must fit MaxLength in Big5 bytes.
            bool isValid = true;
            errorMessage = string.Empty;
            string telephone = tboxTelephone.Text;
            if (!"CN".Equals(_serviceRegion)
                    && string.IsNullOrWhiteSpace(telephone))
            {
                return isValid;
            }
            else if (string.IsNullOrWhiteSpace(telephone))
            {
                errorMessage = this.TryFindResource("PhoneIsNull") as string;
                isValid = false;
            }
            else if (!CheckPhoneNeedDigit(telephone))
            {
                errorMessage = this.TryFindResource("PhoneNeedDigit") as string;
                isValid = false;
            }

            else if (!CheckBig5MaxLength(tboxTelephone))
            {
                errorMessage = this.TryFindResource("PhoneTooLong") as string;
                isValid = false;
            }
            return isValid;
        }
        /// <summary>
        /// 检查电话分机
        /// </summary>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        private bool CheckPhoneExt(out string errorMessage)
        {
            bool isValid = true;
            errorMessage = string.Empty;
            // The extension is only length-checked, and only outside the CN area.
            if (UserSession.Current.IsCNArea)
            {
                return true;
            }
            else if (!CheckBig5MaxLength(tboxTelephoneExt))
            {
                errorMessage = this.TryFindResource("PhoneExtTooLong") as string;
                isValid = false;
            }

            return isValid;
        }
        /// <summary>
        /// 检查手机
        /// </summary>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        private bool CheckCellphone(out string errorMessage)
        {
            // CN, or a blank cellphone, passes at once, so only a non-blank cellphone outside CN
            // is checked for a digit and then for Big5 length.
            bool isValid = true;
            errorMessage = string.Empty;
            string cellphone = tboxCellphone.Text;
            if ("CN".Equals(_serviceRegion)
                                || string.IsNullOrWhiteSpace(cellphone))
            {
                return isValid;
            }
            else if (string.IsNullOrWhiteSpace(cellphone))
            {
                errorMessage = this.TryFindResource("CellPhoneIsNull") as string;
                isValid = false;
            }
            else if (!CheckPhoneNeedDigit(cellphone))
            {
                errorMessage = this.TryFindResource("CellPhoneNeedDigit") as string;
                isValid = false;
            }
            else if (!CheckBig5MaxLength(tboxCellphone))
            {
                errorMessage = this.TryFindResource("CellPhoneTooLong") as string;
                isValid = false;
            }
            return isValid;
        }
        /// <summary>
        /// 检查联系信息是否正确
        /// </summary>
        /// <returns></returns>
        private bool CheckContactInfo()
        {
            // Runs every check and gathers all failure messages, one per line, into a single
            // warning box. For example, outside CN a blank name with both phones blank yields two
            // lines: NameIsNull and PhoneOrCellphoneAtLeastOneInput.
            var isValid = true;
            string message = null;
            StringBuilder messageSB = new StringBuilder();
            if (!CheckName(out message))
            {
                messageSB.AppendLine(message);
                isValid = false;
            }
            if (!"CN".Equals(_serviceRegion))
            {
                // Outside CN at least one of telephone and cellphone must be filled; when both are
                // blank, the cellphone's own checks are skipped.
                if (string.IsNullOrWhiteSpace(tboxTelephone.Text) && string.IsNullOrWhiteSpace(tboxCellphone.Text))
                {
                    message = this.TryFindResource("PhoneOrCellphoneAtLeastOneInput") as string;
                    messageSB.AppendLine(message);

                    isValid = false;
                }
                else if (!string.IsNullOrWhiteSpace(tboxCellphone.Text) && !CheckCellphone(out message))
                {
                    messageSB.AppendLine(message);
                    isValid = false;
                }
            }
            if (!CheckTelephone(out message))
            {
                messageSB.AppendLine(message);
                isValid = false;
            }
            if (!CheckPhoneExt(out message))
            {
                messageSB.AppendLine(message);
                isValid = false;
            }
            if (!CheckMail(out message))
            {
                messageSB.AppendLine(message);
                isValid = false;
            }
            // Outside the CN area a job category is required, but only when the combo box actually
            // has items to choose from.
            if (!UserSession.Current.IsCNArea)
            {
                string currentJobCompetencyId = JobCompetencyShowId();
                if (comJobCompetency != null && comJobCompetency.Items.Count > 0 && string.IsNullOrEmpty(currentJobCompetencyId))
                {
                    message = this.TryFindResource("JobCompetencyERROR") as string;
                    messageSB.AppendLine(message);
                    isValid = false;
                }
            }

            if (isValid == false)
            {
                ScpMessageBox.Show(messageSB.ToString(), MessageBoxImage.Warning);
            }
            return isValid;

        }

        /// <summary>
        /// 保存用户信息
        /// </summary>
        private void SaveUserInfo()
        {
            try
            {
                // Outside CN the telephone and extension boxes are merged back into one string. In
                // CN the cellphone argument is null, and the job ids come from the currently
                // ticked combo box items.
                var telephone = tboxTelephone.Text;
                if ("CN" != _serviceRegion)
                {
                    telephone = PhoneSplitHelper.MergePhone(tboxTelephone.Text, tboxTelephoneExt.Text);
                }
                Spinner spinner = new Spinner();
                spinner.Owner = this;
                new AsyncRequestExecuter<SimpleResponse>()
                           .UseSpinner(spinner)
                           .ConfigureRequest(_announcementSrv.UpdateUserBaseInfo(_accessToken, _userId, tboxNickName.Text, telephone, tboxEmail.Text, "", JobCompetencyShowId(), JobCompetencyOfInterestShowId(), "CN".Equals(_serviceRegion) ? null : tboxCellphone.Text))
                           .UseResponseHander(SaveUserInfoResponseHandler)
                           .Error(RequestErrorHandler)
                          .Execute();

            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("SaveInfoEx") as string, ex);
            }
        }
        /// <summary>
        /// 保存用户信息响应
        /// </summary>
        /// <param name="response"></param>
        private void SaveUserInfoResponseHandler(SimpleResponse response)
        {
            // Success (Code "0") updates the session, configs and header through
            // ResetUserSessionAndConfig before notifying the shell, so the nickname sent below is
            // already the new one.
            Dispatcher.Invoke(new Action(() =>
            {
                if (response != null && response.Code == "0")
                {
                    ResetUserSessionAndConfig();
                    var shellPtr = LANTAVO.Common.NativeMethods.User32.FindWindow(null, this.TryFindResource("MainTitle") as string);
                    if (shellPtr != IntPtr.Zero)
                    {
                        LANTAVO.Common.NativeMethods.User32.CopyDataStruc cdata = new User32.CopyDataStruc();
                        cdata.lpData = _userNickName;
                        cdata.dwData = IntPtr.Zero;
                        cdata.cbData = Encoding.Default.GetByteCount(cdata.lpData) + 1;

                        // Same copy-data layout as the service-code switch, but with message
                        // number 1026.
                        LANTAVO.Common.NativeMethods.User32.SendMessage(shellPtr, 1026, 0, ref cdata);
                    }
                }
                else
                {
                    // On failure the nickname, telephone and email boxes are reset from the cached
                    // values, undoing those three edits on screen.
                    ScpMessageBox.Show(this, this.TryFindResource("SaveInfoError") as string, MessageBoxImage.Error);
                    LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("SaveInfoError") as string, new Exception(response.ErrMsg));
                    tboxNickName.Text = _userNickName;
                    tboxTelephone.Text = _phone;
                    tboxEmail.Text = _email;

                }

            }));
        }
        /// <summary>
        /// 保存用户信息请求失败统一方法
        /// </summary>
        /// <param name="response"></param>
        private void RequestErrorHandler(IRestResponse<SimpleResponse> response)
        {
            // Save failures at transport level are logged and shown to the user; the edit mode
            // has already ended.
            StringBuilder errorBuilder = new StringBuilder();
            // The log detail is the exception text, if any, followed by the raw response body.
            Exception exp = response.ErrorException;
            if (exp != null)
            {
                errorBuilder.AppendLine(exp.ToString());
            }
            errorBuilder.Append(response.Content);
            LogHelper.ExceptionLog(LOG_NAME, "Save User Info error.", errorBuilder.ToString());
            Dispatcher.Invoke(new Action(() =>
            {
                ScpMessageBox.Show(this, this.TryFindResource("SaveInfoError") as string, MessageBoxImage.Error);
            }));
        }
        /// <summary>
        /// 设置控件可见性
        /// </summary>
        private void SetContentAndVisible()
        {
            // _status save is display mode: text blocks visible, edit boxes collapsed, button
            // caption from EditInfo; edit mode reverses this and uses SaveInfo. Each call copies
            // the edit boxes' text into the display blocks, so after saving the display shows what
            // was typed before the server replies.
            btnEdit.Content = _status == BtnStatus.save ? this.TryFindResource("EditInfo") as string : this.TryFindResource("SaveInfo") as string;
            tbNickName.Visibility = _status == BtnStatus.save ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            tboxNickName.Visibility = _status == BtnStatus.save ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            tbNickName.ToolTip = tbNickName.Text = tboxNickName.Text;

            tbTelephone.Visibility = _status == BtnStatus.save ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            tboxTelephone.Visibility = _status == BtnStatus.save ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            tbTelephone.ToolTip = tbTelephone.Text = tboxTelephone.Text;

            tbEmail.Visibility = _status == BtnStatus.save ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            tboxEmail.Visibility = _status == BtnStatus.save ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            tbEmail.ToolTip = tbEmail.Text = tboxEmail.Text;

            //下面2行不能少。
            tbJobCompetency.Visibility = _status == BtnStatus.save ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            comJobCompetency.Visibility = _status == BtnStatus.save ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            // Chained assignment runs right to left: the combo box Text becomes the text block's
            // Text and both tooltips.
            tbJobCompetency.ToolTip = comJobCompetency.ToolTip = tbJobCompetency.Text = comJobCompetency.Text;
            tbJobCompetencyOfInterest.Visibility = _status == BtnStatus.save ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            comJobCompetencyOfInterest.Visibility = _status == BtnStatus.save ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            tbJobCompetencyOfInterest.ToolTip = comJobCompetencyOfInterest.ToolTip = tbJobCompetencyOfInterest.Text = comJobCompetencyOfInterest.Text;

            // In CN the extension and cellphone rows are hidden entirely; elsewhere they follow
            // the same display/edit toggling as the other fields.
            if ("CN".Equals(_serviceRegion))
            {
                tbTelephoneExt.Visibility = tboxTelephoneExt.Visibility = System.Windows.Visibility.Collapsed;
                titleTelephoneExt.Visibility = titleCellphone.Visibility = tbCellphone.Visibility = tboxCellphone.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                titleTelephoneExt.Visibility = System.Windows.Visibility.Visible;
                tbTelephoneExt.ToolTip = tbTelephoneExt.Text = tboxTelephoneExt.Text;

                tbTelephoneExt.Visibility = _status == BtnStatus.save ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                tboxTelephoneExt.Visibility = _status == BtnStatus.save ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;

                tbCellphone.Visibility = _status == BtnStatus.save ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                tboxCellphone.Visibility = _status == BtnStatus.save ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;

                tbCellphone.ToolTip = tbCellphone.Text = tboxCellphone.Text;
            }
        }
        /// <summary>
        /// 重置用户信息
        /// </summary>
        private void ResetUserSessionAndConfig()
        {
            // The old nickname is read before the session is changed; it is the key used below to
            // find matching contact entries.
            string oldNickName = UserSession.Current.UserNickName;

            UserSession currSession = new UserSession();
            currSession = UserSession.Current;
            // currSession ends up as UserSession.Current itself, so this assignment changes the
            // live session object before it is serialized.
            currSession.UserNickName = tboxNickName.Text;

            byte[] fileBuffer = currSession.BinarySerializeObject();

            // Writes the serialized session into the mapped file "scp_session" as a 32-bit length
            // followed by that many bytes.
            using (var sessClient = new MappedFileClient("scp_session"))
            {
                sessClient.WriteInt32(fileBuffer.Length);
                sessClient.WriteBytes(fileBuffer, fileBuffer.Length);
            }

            // Cached values are updated after a confirmed save so a later failed save restores to
            // these.
            txtUserName.ToolTip = txtUserName.Text = _userNickName = tboxNickName.Text;
            _phone = tboxTelephone.Text;
            _email = tboxEmail.Text;
            _config.NickName = tboxNickName.Text;


            ShellConfigSrv.Write(_config);

            // Every contact whose name equals the old nickname gets the new name, telephone and
            // email, and the contact config is written after each match; with no match nothing is
            // written.
            foreach (var item in _contactInfoconfig.ContactInfos)
            {
                if (item.ContactName.Equals(oldNickName))
                {
                    item.ContactName = tboxNickName.Text;
                    item.Telphone = tboxTelephone.Text;
                    item.Email = tboxEmail.Text;

                    _contactInfoConfigService.Write(_contactInfoconfig);

                }
            }



        }
        /// <summary>
        /// 编辑/请存按钮点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            // Display to edit needs no checks. Edit to display happens only when CheckContactInfo
            // passes; the save request starts and the mode returns to display at once without
            // waiting for the reply. A failed validation keeps edit mode open with the warning
            // shown.
            if (_status == BtnStatus.save)
            {
                _status = BtnStatus.edit;
                SetContentAndVisible();
            }
            else
            {
                if (CheckContactInfo())
                {
                    SaveUserInfo();
                    _status = BtnStatus.save;
                    SetContentAndVisible();
                }
            }
        }
        /// <summary>
        /// 移动电话控件输入字符控制
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tboxTelephone_KeyDown(object sender, KeyEventArgs e)
        {

        }
        /// <summary>
        /// 设置查询条件   
        /// </summary>
        /// <param name="page">分页</param>
        /// <param name="annMessageType">公告小类</param>
        /// <param name="clearAnn">是否清空原有结果</param>
        private void IniAnnData(int page, AnnMessageType annMessageType, bool clearAnn)
        {
            // Sets the paging state that the next LoadAnnouncementInfo and LoadSearchResults read;
            // callers set it before requesting.
            _page = page;
            _annMessageType = annMessageType;
            _clearAnn = clearAnn;
        }

        /// <summary>
        /// 系统公告切换事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bdAnnSys_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

            // Each type tab resets to page 1 with clearing, refreshes the total for that type,
            // then loads the list and updates the tab highlight.
            IniAnnData(1, AnnMessageType.System, true);
            _annCount = AnnouncementCount(_product, _annMessageType, _serviceRegion, _userId, _serviceCode);
            ShowAnnList(_annMessageType);
        }
        /// <summary>
        /// 产品更新通知切换事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bdAnnTopPush_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            IniAnnData(1, AnnMessageType.TopPush, true);
            _annCount = AnnouncementCount(_product, _annMessageType, _serviceRegion, _userId, _serviceCode);
            ShowAnnList(_annMessageType);
        }
        /// <summary>
        /// 产品公告切换事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bdAnnProduct_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            IniAnnData(1, AnnMessageType.Product, true);
            _annCount = AnnouncementCount(_product, _annMessageType, _serviceRegion, _userId, _serviceCode);
            ShowAnnList(_annMessageType);
        }
        /// <summary>
        /// 查看更多
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtCheckMore_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Requests the next page of the same type without clearing, so new rows are appended;
            // the total is not refetched.
            IniAnnData(_page + 1, _annMessageType, false);
            LoadAnnouncementInfo(_annMessageType);
        }

        /// <summary>
        /// 获取公告件数
        /// </summary>
        /// <returns></returns>
        private int AnnouncementCount(string productCode, AnnMessageType annMessageType, string serviceRegion, string userId, string serviceCode)
        {
            // Waits up to 1000 ms on the count request and then reads its Result. A non-empty Data
            // string is parsed as an integer, so "12" gives 12; null or empty data gives 0.
            int count = 0;
            SimpleResponse response = new SimpleResponse();
            Task<IRestResponse<SimpleResponse>> countSimple = _announcementSrv.GetAnnCount(_accessToken, productCode, annMessageType, serviceRegion, userId, serviceCode);
            countSimple.Wait(1000);

            if (countSimple.Result != null && countSimple.Result.Data != null)
            {
                response = countSimple.Result.Data;
                if (!string.IsNullOrEmpty(response.Data))
                {
                    count = int.Parse(response.Data);
                }
            }
            else
            {
                // A missing response or missing data is logged with the transport exception, and
                // the count stays 0.
                LogHelper.ExceptionLog(LOG_NAME, "AnnouncementCount", countSimple.Result.ErrorException);
            }

            return count;
        }
        #region Protected Methods

        /// <summary>
        /// 检查修改的信息是否保存
        /// </summary>
        private void WindowBase_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Only edit mode asks; any answer other than OK cancels the close, keeping the unsaved
            // edits on screen.
            if (_status == BtnStatus.edit &&
                ScpMessageBox.Show(this, this.TryFindResource("ConfirmNotSave") as string, this.TryFindResource("ConfirmTitle") as string, ScpMessageButtonType.OKCancel, MessageBoxImage.Question) !=
                MessageBoxResult.OK)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// 接收来自其它程序的命令
        /// </summary>
        /// <param name="e"></param>
        protected override void OnSourceInitialized(EventArgs e)
        {
            // The native handle exists only after base.OnSourceInitialized, so the hook is
            // installed here rather than in the constructor.
            base.OnSourceInitialized(e);

            //窗体刚初始化完成后创建窗体句柄
            m_Hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            if (m_Hwnd == IntPtr.Zero) return;

            System.Windows.Interop.HwndSource hWndSource = System.Windows.Interop.HwndSource.FromHwnd(m_Hwnd);
            if (hWndSource != null)
            {
                hWndSource.AddHook(WndProc);
            }
        }

        /// <summary>
        /// 消息监控
        /// </summary>
        /// <param name="hWnd">句柄</param>
        /// <param name="msg">消息名</param>
        /// <param name="wideParam">整型参数</param>           
        /// <param name="longParam">字符串参数</param>
        /// <param name="handled">处理Flag</param>
        private IntPtr WndProc(IntPtr hWnd, int msg, IntPtr wideParam, IntPtr longParam, ref bool handled)
        {
            // Handles only WM_COPYDATA. The lParam is marshalled into a copy-data structure, its
            // string is split on single spaces and parsed as a command line, then processed like
            // the startup arguments. The method returns zero without setting handled, so the
            // message still continues to normal processing.
            if (msg == User32.WM_COPYDATA)    //接收菜单条Shell程序过来的消息
            {
                User32.CopyDataStruc cds = (User32.CopyDataStruc)System.Runtime.InteropServices.Marshal.PtrToStructure(longParam, typeof(User32.CopyDataStruc));

                // An empty string is ignored; otherwise the new command line also replaces _args.
                if (cds.lpData != "")
                {
                    _args = CommandLine.Parse(cds.lpData.Split(' '));
                    if (_args.ArgPairs != null)
                    {
                        if (_args.ArgPairs.ContainsKey("et") || _args.ArgPairs.ContainsKey("ct"))
                        {
                            AnalysisArgs(_args);
                            // "A" switches to announcements, keeping the current type when "ct" is
                            // not a valid AnnMessageType name; "P" opens personal info; "C" resets
                            // the coupon paging to own available coupons, page 1, before
                            // switching.
                            if ("A".Equals(_entrance))
                            {
                                if (!string.IsNullOrEmpty(_entranceAnnType))
                                {
                                    // TryParse leaves result unusable on failure and
                                    // _annMessageType is then kept, unlike Enum.Parse in Loaded,
                                    // which throws.
                                    AnnMessageType result = 0;
                                    if (Enum.TryParse<AnnMessageType>(_entranceAnnType, out result))
                                    {
                                        _annMessageType = result;
                                    }
                                }
                                
                                SwitchingFunction("1", string.Empty);
                            }
                            else if ("P".Equals(_entrance))
                            {
                                SwitchingFunction("2", string.Empty);
                            }
                            else if ("C".Equals(_entrance))
                            {
                                IniCouponData(1, CouponQryType.MyAvailableCoupon, true);
                                SwitchingFunction("4", string.Empty);
                            }
                        }

                    }
                    // A "cn" pair removes that coupon from the own-available list when it is the
                    // active query.
                    if (_args.ArgPairs != null && _args.ArgPairs.ContainsKey("cn"))
                    {
                        _myAvaCouponNo = _args.ArgPairs["cn"];
                        if (_couponQryType == CouponQryType.MyAvailableCoupon)
                        {
                            // After a match the item is removed and the loop always breaks
                            // immediately, so the collection is never enumerated again after it
                            // changed.
                            foreach (var listBoxItem in listCoupon.Items)
                            {
                                object curCoupon = (listBoxItem as ListBoxItem).Content;
                                if (curCoupon is MyAvailableCoupon)
                                {
                                    // Only items holding a MyAvailableCoupon are compared. The
                                    // "not found" row holds a TextBlock and is skipped.
                                    string curCouponNo = (curCoupon as MyAvailableCoupon).MaCouponInfo.CouponNo;
                                    if (_myAvaCouponNo == curCouponNo)
                                    {
                                        listCoupon.Items.Remove(listBoxItem);
                                        // With 5 or more rows left the list is kept as is; fewer
                                        // rows reload page 1 with clearing. For example, 5 rows
                                        // minus one leaves 4, so the list is refilled.
                                        if (listCoupon.Items.Count >= 5)
                                        {
                                            break;
                                        }
                                        IniCouponData(1, MainWindow.CouponQryType.MyAvailableCoupon, true);
                                        ShowCouponList(_couponQryType);
                                        break;
                                    }
                                }

                            }
                        }

                    }
                }
            }

            return IntPtr.Zero;
        }
        #endregion


        #region 个性化服务需求
        private string _detailFleName = "";
        /// <summary>
        /// Default "A" means that without an "et" argument the window opens on announcements.
        /// </summary>
        private string _entrance = "A";
        /// <summary>
        /// Empty means no type was requested, so _annMessageType keeps its TopPush default.
        /// </summary>
        private string _entranceAnnType = string.Empty;
        /// <summary>
        /// Set by GetCustomerUserInfo to "0", "1" or "2" from the Manager and SuperUser flags.
        /// </summary>
        private string _role = "";
        #endregion

        /// <summary>
        /// 设置优惠券查询条件   
        /// </summary>
        /// <param name="page">分页</param>
        /// <param name="couponQryType">优惠券查询类型</param>
        /// <param name="clearCoupon">是否清空原有结果</param>
        private void IniCouponData(int page, CouponQryType couponQryType, bool clearCoupon)
        {
            // Counterpart of IniAnnData for coupons; LoadCouponInfo, LoadCouponResults and
            // ShowNotFoundCoupon read these fields.
            _couponPage = page;
            _couponQryType = couponQryType;
            _clearCoupon = clearCoupon;
        }

        #region 优惠券相关

        /// <summary>
        /// Last coupon number received in a "cn" pair; WndProc compares it with each row's
        /// CouponNo.
        /// </summary>
        private string _myAvaCouponNo = string.Empty;
        /// <summary>
        /// 优惠券查询页
        /// </summary>
        private int _couponPage = 1;
        /// <summary>
        /// 优惠券查询每页行数
        /// </summary>
        private int _couponSize = 5;

        /// <summary>
        /// 是否清除已有优惠券
        /// </summary>
        private bool _clearCoupon = true;
        #endregion

        /// <summary>
        /// 按钮设置
        /// </summary>
        /// <param name="couponQryType">优惠券查询类型</param>
        private void SetCouponButtonState(CouponQryType couponQryType)
        {
            // OtherAvailableCoupon takes the default branch and highlights the "available" toggle
            // like MyAvailableCoupon; in category "5" the row holding these toggles has height 0.
            Brush brush = (SolidColorBrush)new BrushConverter().ConvertFromString("#FF7581AA");
            switch (couponQryType)
            {
                case CouponQryType.MyAvailableCoupon:
                    {
                        bdAvailable.Background = brush;
                        txtAvailable.Foreground = Brushes.White;
                        bdNotAvailable.Background = Brushes.Transparent;
                        txtNotAvailable.Foreground = Brushes.Black;
                    }
                    break;
                case CouponQryType.MyNotAvailableCoupon:
                    {
                        bdNotAvailable.Background = brush;
                        txtNotAvailable.Foreground = Brushes.White;
                        bdAvailable.Background = Brushes.Transparent;
                        txtAvailable.Foreground = Brushes.Black;
                    }
                    break;
                default:
                    {
                        bdAvailable.Background = brush;
                        txtAvailable.Foreground = Brushes.White;
                        bdNotAvailable.Background = Brushes.Transparent;
                        txtNotAvailable.Foreground = Brushes.Black;
                    }
                    break;
            }

        }

        /// <summary>
        /// 优惠券列表展示
        /// </summary>
        private void LoadCouponInfo(CouponQryType couponQryType)
        {
            Spinner spinner = new Spinner();
            spinner.Owner = this;

            // Own coupons are queried by state string, "1" for available and "0" for not
            // available; other coupons use the session's customer service code instead. All
            // queries pass only _couponPage and no page size.
            string state = "1";
            Task<IRestResponse<CouponListResponse>> couponListTask = null;
            switch (couponQryType)
            {
                case CouponQryType.MyAvailableCoupon:
                    state = "1";
                    couponListTask = _promotionService.GetCouponList(_accessToken, _userId, state, _couponPage);
                    break;
                case CouponQryType.MyNotAvailableCoupon:
                    state = "0";
                    couponListTask = _promotionService.GetCouponList(_accessToken, _userId, state, _couponPage);
                    break;
                case CouponQryType.OtherAvailableCoupon:
                    couponListTask = _promotionService.GetOtherCouponList(_accessToken, _userId, UserSession.Current.CustomerBasicInfo.CustomerServiceCode, _couponPage);
                    break;
                default:
                    state = "1";
                    couponListTask = _promotionService.GetCouponList(_accessToken, _userId, state, _couponPage);
                    break;
            }

            new AsyncRequestExecuter<CouponListResponse>()
                .UseSpinner(spinner)
                .ConfigureRequest(couponListTask)
                .UseResponseHander(CouponListResponseHandler)
                .Error(RequestCouponErrorHandler)
                .Execute();
        }
        /// <summary>
        /// 查询优惠券列表成功后响应事件
        /// </summary>
        /// <param name="response"></param>
        private void CouponListResponseHandler(CouponListResponse response)
        {
            // Coupon success is Code "200", unlike "0" for the other services. TotalRows becomes
            // _couponCount, which drives "check more".
            if (response.Code == "200")
            {
                try
                {
                    if (response != null && response != null)
                    {
                        List<CouponInfo> coupons = response.Coupons;
                        _couponCount = response.TotalRows;
                        if (coupons != null && coupons.Count > 0)
                        {
                            LoadCouponResults(coupons);
                        }
                        else if (_couponPage == 1)
                        {
                            ShowNotFoundCoupon();
                        }
                    }
                    else if (_couponPage == 1)
                    {
                        ShowNotFoundCoupon();
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("LoadAnnouncementInfoERROR") as string, ex);
                }
            }
            else
            {
                ShowNotFoundCoupon();
            }
        }

        private void LoadCouponResults(List<CouponInfo> couponInfos)
        {
            // Runs on the window's thread. The control type per row follows _couponQryType at
            // render time: only own available coupons get a "use" event, and other coupons get a
            // fixed height of 97.
            Dispatcher.Invoke(new Action(() =>
            {
                if (_clearCoupon)
                {
                    listCoupon.Items.Clear();
                }

                foreach (CouponInfo info in couponInfos)
                {

                    ListBoxItem listBoxRow = new ListBoxItem();
                    if (_couponQryType == CouponQryType.MyAvailableCoupon)
                    {
                        MyAvailableCoupon maCoupon = new MyAvailableCoupon();
                        maCoupon.MaCouponInfo = info;
                        maCoupon.MyAvailableCouponUseEvent += new EventHandler(Listbox_MyAvailableCouponUseEvent);
                        listBoxRow.Content = maCoupon;
                    }
                    else if (_couponQryType == CouponQryType.MyNotAvailableCoupon)
                    {
                        NotAvailableCoupon naCoupon = new NotAvailableCoupon();
                        naCoupon.NaCouponInfo = info;
                        listBoxRow.Content = naCoupon;
                    }
                    else if (_couponQryType == CouponQryType.OtherAvailableCoupon)
                    {
                        OtherAvailableCoupon oaCoupon = new OtherAvailableCoupon();
                        oaCoupon.Height = 97;
                        oaCoupon.OaCouponInfo = info;
                        listBoxRow.Content = oaCoupon;
                    }

                    listBoxRow.BorderThickness = new Thickness(0, 0, 0, 1);
                    listBoxRow.BorderBrush = Brushes.LightGray;
                    listCoupon.Items.Add(listBoxRow);
                }

                // Same scrolling and "check more" rules as the announcement list, using
                // _couponPage and _couponCount.
                if (listCoupon.Items.Count > 0)
                {
                    if (_couponPage == 1)
                    {
                        listCoupon.ScrollIntoView(listCoupon.Items[0]);
                    }
                    else
                    {
                        listCoupon.ScrollIntoView(listCoupon.Items[listCoupon.Items.Count - 1]);
                    }
                }

                if (_couponCount > listCoupon.Items.Count)
                {
                    txtCouponCheckMore.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    txtCouponCheckMore.Visibility = System.Windows.Visibility.Collapsed;
                }

            }));

        }

        private void Listbox_MyAvailableCouponUseEvent(object sender, System.EventArgs e)
        {
            MyAvailableCoupon macoupon = sender as MyAvailableCoupon;
            if (sender == null)
            {
                return;
            }

            // Builds an argument string such as " -cn C01 -pc P9 -pl A$$B" from CouponNo "C01",
            // ProductCode "P9" and ProductLine "A B", skipping any blank field.
            var mCouponInfo = macoupon.MaCouponInfo;
            StringBuilder args = new StringBuilder();

            try
            {
                string coupNo = mCouponInfo.CouponNo;
                if (!string.IsNullOrWhiteSpace(coupNo))
                {
                    args.Append(" -cn ");
                    args.Append(coupNo);
                }

                string productCode = mCouponInfo.ProductCode;
                if (!string.IsNullOrWhiteSpace(productCode))
                {
                    args.Append(" -pc ");
                    args.Append(productCode);
                }

                string productLine = mCouponInfo.ProductLine;
                if (!string.IsNullOrWhiteSpace(productLine))
                {
                    // Spaces in the product line become "$$" so the value stays one token when the
                    // command line is split on spaces.
                    productLine = productLine.Replace(" ", "$$");
                    args.Append(" -pl ");
                    args.Append(productLine);
                }

                string couponRuleName = mCouponInfo.CouponRuleName;
                if (!string.IsNullOrWhiteSpace(couponRuleName))
                {
                    args.Append(" -cr ");
                    args.Append(couponRuleName);
                }

                string baseFolderPath = AppDomain.CurrentDomain.BaseDirectory;

                string resultMsg;
                // Launches the coupon tool from the application's base directory with that
                // directory as working directory; when it does not start, the returned message is
                // shown.
                bool opened = SubProcessSrv.OpenWithParams(System.IO.Path.Combine(baseFolderPath, COUPONISSUE_EXE), args.ToString(),
                    baseFolderPath, out resultMsg, null);
                if (!opened)
                {
                    ScpMessageBox.Show(resultMsg, MessageBoxImage.Error);
                }
            }

            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, TryFindResource("UseCouponError") as string, ex);
            }



        }

        /// <summary>
        /// 优惠券读取弹框
        /// </summary>
        private void RequestCouponErrorHandler(IRestResponse<CouponListResponse> response)
        {
            // Coupon-specific transport-error handler: it passes the GetCouponList resource to
            // TryAnalysisGeneralError and falls back to ErrorMessage.
            string errorMsg;
            LogHelper.ExceptionLog(LOG_NAME, response.ErrorMessage, response.ErrorException);
            if (!ResponseErrorHelper.TryAnalysisGeneralError<CouponListResponse>(response, out errorMsg, this.TryFindResource("GetCouponList") as string))
            {
                errorMsg = response.ErrorMessage;
            }
            Dispatcher.Invoke(new Action(() =>
            {
                ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
            }));
        }

        private void ShowNotFoundCoupon()
        {

            // Same layout as ShowNotFoundMessge: a single itemNoFound row that counts as one item
            // in the "check more" comparison.
            Dispatcher.Invoke(new Action(() =>
            {
                listCoupon.Items.Clear();
                ListBoxItem listBoxRow = new ListBoxItem();
                TextBlock textBlock = new TextBlock();
                textBlock.Text = TryFindResource("ShowNotFoundMessge") as string;
                textBlock.Margin = new Thickness(10, 10, 0, 0);
                listBoxRow.Name = "itemNoFound";
                listBoxRow.Content = textBlock;
                listBoxRow.BorderBrush = Brushes.LightGray;

                listCoupon.Items.Add(listBoxRow);
                if (_couponCount > listCoupon.Items.Count)
                {
                    txtCouponCheckMore.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    txtCouponCheckMore.Visibility = System.Windows.Visibility.Collapsed;
                }

            }));


        }

        #region 优惠券查询控制

        /// <summary>
        /// 优惠券列表展示
        /// </summary>
        /// <param name="couponQryType"></param>
        private void ShowCouponList(CouponQryType couponQryType)
        {
            // Updates the toggle highlight before starting the request, so the buttons change even
            // if the request later fails.
            SetCouponButtonState(couponQryType);

            LoadCouponInfo(couponQryType);
        }

        /// <summary>
        /// Resets coupon paging before switching; SwitchingFunction also sets _couponQryType again
        /// for categories "4" and "5".
        /// </summary>
        private void borderMyCoupon_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            IniCouponData(1, CouponQryType.MyAvailableCoupon, true);
            SwitchingFunction("4", string.Empty);
        }
        private void borderOtherCoupon_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            IniCouponData(1, CouponQryType.OtherAvailableCoupon, true);

            SwitchingFunction("5", string.Empty);
        }

        /// <summary>
        /// 可用优惠券切换事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bdAvailable_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Toggle handlers stay inside the coupon panel: they reset to page 1 with clearing and
            // requery without calling SwitchingFunction.
            IniCouponData(1, CouponQryType.MyAvailableCoupon, true);
            ShowCouponList(_couponQryType);
        }

        /// <summary>
        /// 不可用优惠券切换事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bdNotAvailable_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            IniCouponData(1, CouponQryType.MyNotAvailableCoupon, true);
            ShowCouponList(_couponQryType);
        }

        /// <summary>
        /// 查看更多
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtCouponCheckMore_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Next coupon page of the same query, appended without clearing.
            IniCouponData(_couponPage + 1, _couponQryType, false);
            LoadCouponInfo(_couponQryType);
        }


        #endregion

        /// <summary>
        /// 修改个人密码
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnChangePsw_Click(object sender, RoutedEventArgs e)
        {
            // Opens the password dialog modally with the user id and the login name shown in
            // tbName.
            ChangePassword window = new ChangePassword(_userId, tbName.Text);
            window.ShowDialog();
        }

        #region 岗位类别方法

        /// <summary>
        /// 岗位类别选择事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comJobCompetencyCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // A checkbox click inside the drop-down only rebuilds the text; the IsCheck flag is
            // presumably changed through the checkbox binding, not here.
            JobCompetencyShowDisplayName();
        }

        /// <summary>
        /// 岗位类别选择
        /// </summary>
        /// <param name="jobCompetencyString"></param>
        private void JobCompetencyCheckBoxSelect(string jobCompetencyString)
        {
            // Splits the stored ids on commas and ticks each matching item by exact string
            // comparison; unknown ids are ignored and nothing is unticked. For "3,7,99" with no
            // item 99, only 3 and 7 get ticked.
            if (!string.IsNullOrWhiteSpace(jobCompetencyString))
            {
                foreach (string jobCompetencyId in jobCompetencyString.Split(',').ToList())
                {
                    int index = _jobCompetencyList.FindIndex(p => p.CompetencyId == jobCompetencyId);
                    if (index != -1)
                    {
                        _jobCompetencyList[index].IsCheck = true;
                    }
                }
                JobCompetencyShowDisplayName();
            }
        }

        /// <summary>
        /// 岗位类别界面显示DisplayName
        /// </summary>
        private void JobCompetencyShowDisplayName()
        {
            if (comJobCompetency == null)
            {
                //下面2行不能少。
                tbJobCompetency.Text = comJobCompetency.Text = "";
                comJobCompetency.ToolTip = tbJobCompetency.ToolTip = "";
                return;
            }
            // Joins the DisplayName of ticked items in list order, adding a comma only when text
            // already exists; ticked A and C with B unticked gives "A,C".
            StringBuilder displayName = new StringBuilder();
            foreach (JobCompetencyInfo job in comJobCompetency.Items)
            {
                if (job.IsCheck)
                {
                    if (!string.IsNullOrWhiteSpace(displayName.ToString()))
                    {
                        displayName.Append(",");
                    }
                    displayName.Append(job.DisplayName);
                }
            }
            tbJobCompetency.Text = comJobCompetency.Text = displayName.ToString();

            //下面2行不能少。
            comJobCompetency.ToolTip = tbJobCompetency.ToolTip = tbJobCompetency.Text;
        }

        /// <summary>
        /// ComboBox取岗位类别Id(多个岗位类别用,分隔)
        /// </summary>
        /// <returns></returns>
        private string JobCompetencyShowId()
        {
            // Same walk as the display text but joins CompetencyId values; with no items it
            // returns an empty string, which CheckContactInfo treats as no choice only when items
            // exist.
            string jobCompetencyId = "";
            if (comJobCompetency == null || comJobCompetency.Items == null || comJobCompetency.Items.Count == 0)
            {
                return jobCompetencyId;
            }

            StringBuilder competencyId = new StringBuilder();
            foreach (JobCompetencyInfo job in comJobCompetency.Items)
            {
                if (job.IsCheck)
                {
                    if (!string.IsNullOrWhiteSpace(competencyId.ToString()))
                    {
                        competencyId.Append(",");
                    }
                    competencyId.Append(job.CompetencyId);
                }
            }
            jobCompetencyId = competencyId.ToString();
            return jobCompetencyId;
        }

        /// <summary>
        /// 岗位类别下拉框选择事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comJobCompetency_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Choosing an item toggles its IsCheck. Resetting ItemsSource to null and back
            // refreshes the items and clears the selection, which re-enters this handler with
            // SelectedIndex -1. The display text is rebuilt through BeginInvoke, so it runs after
            // this handler returns.
            ComboBox cmb = (ComboBox)sender;
            if (cmb.SelectedIndex == -1)
            {
                Dispatcher.BeginInvoke(new Action(() => { JobCompetencyShowDisplayName(); }));
                return;
            }
            // The selected index is used directly on _jobCompetencyList, relying on the combo box
            // being bound to that same list in the same order.
            _jobCompetencyList[cmb.SelectedIndex].IsCheck = !_jobCompetencyList[cmb.SelectedIndex].IsCheck;
            comJobCompetency.ItemsSource = null;
            comJobCompetency.ItemsSource = _jobCompetencyList;
            Dispatcher.BeginInvoke(new Action(() => { JobCompetencyShowDisplayName(); }));
        }


        #endregion

        #region 工种方法

        /// <summary>
        /// 工种选择事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comJobCompetencyOfInterestCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Same as the job category handler, but reads the JobCompetencyOfInterestIsCheck flag.
            JobCompetencyOfInterestShowDisplayName();
        }

        /// <summary>
        /// 工种选择事件
        /// </summary>
        /// <param name="jobCompetencyOfInterestString"></param>
        private void JobCompetencyOfInterestCheckBoxSelect(string jobCompetencyOfInterestString)
        {
            // Ticks the "of interest" flag on the shared items, so the job category ticks
            // (IsCheck) are left unchanged.
            if (!string.IsNullOrWhiteSpace(jobCompetencyOfInterestString))
            {
                foreach (string jobCompetencyOfInterestId in jobCompetencyOfInterestString.Split(',').ToList())
                {
                    int index = _jobCompetencyOfInterestList.FindIndex(p => p.CompetencyId == jobCompetencyOfInterestId);
                    if (index != -1)
                    {
                        _jobCompetencyOfInterestList[index].JobCompetencyOfInterestIsCheck = true;
                    }
                }
                JobCompetencyOfInterestShowDisplayName();
            }
        }

        /// <summary>
        /// 工种界面显示DisplayName
        /// </summary>
        private void JobCompetencyOfInterestShowDisplayName()
        {
            if (comJobCompetencyOfInterest == null)
            {
                //下面2行不能少。
                tbJobCompetencyOfInterest.Text = comJobCompetencyOfInterest.Text = "";
                comJobCompetencyOfInterest.ToolTip = tbJobCompetencyOfInterest.ToolTip = "";
                return;
            }
            // Builds the comma-separated names from JobCompetencyOfInterestIsCheck, in list order.
            StringBuilder displayName = new StringBuilder();
            foreach (JobCompetencyInfo job in comJobCompetencyOfInterest.Items)
            {
                if (job.JobCompetencyOfInterestIsCheck)
                {
                    if (!string.IsNullOrWhiteSpace(displayName.ToString()))
                    {
                        displayName.Append(",");
                    }
                    displayName.Append(job.DisplayName);
                }
            }
            tbJobCompetencyOfInterest.Text = comJobCompetencyOfInterest.Text = displayName.ToString();

            //下面2行不能少。
            comJobCompetencyOfInterest.ToolTip = tbJobCompetencyOfInterest.ToolTip = tbJobCompetencyOfInterest.Text;
        }

        /// <summary>
        /// ComboBox取工种Id(多个工种用,分隔)
        /// </summary>
        /// <returns></returns>
        private string JobCompetencyOfInterestShowId()
        {
            // Ids of the items ticked as "of interest", comma-separated; sent as the second job
            // argument by SaveUserInfo.
            string jobCompetencyOfInterestId = "";
            if (comJobCompetencyOfInterest == null || comJobCompetencyOfInterest.Items == null || comJobCompetencyOfInterest.Items.Count == 0)
            {
                return jobCompetencyOfInterestId;
            }

            StringBuilder competencyId = new StringBuilder();
            foreach (JobCompetencyInfo job in comJobCompetencyOfInterest.Items)
            {
                if (job.JobCompetencyOfInterestIsCheck)
                {
                    if (!string.IsNullOrWhiteSpace(competencyId.ToString()))
                    {
                        competencyId.Append(",");
                    }
                    competencyId.Append(job.CompetencyId);
                }
            }
            jobCompetencyOfInterestId = competencyId.ToString();
            return jobCompetencyOfInterestId;
        }

        /// <summary>
        /// 工种下拉框选择事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comJobCompetencyOfInterest_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cmb = (ComboBox)sender;
            if (cmb.SelectedIndex == -1)
            {
                Dispatcher.BeginInvoke(new Action(() => { JobCompetencyOfInterestShowDisplayName(); }));
                return;
            }
            // Toggles only the "of interest" flag and rebinds the list, re-entering this handler
            // with SelectedIndex -1 just like the job category box.
            _jobCompetencyOfInterestList[cmb.SelectedIndex].JobCompetencyOfInterestIsCheck = !_jobCompetencyOfInterestList[cmb.SelectedIndex].JobCompetencyOfInterestIsCheck;
            comJobCompetencyOfInterest.ItemsSource = null;
            comJobCompetencyOfInterest.ItemsSource = _jobCompetencyOfInterestList;
            Dispatcher.BeginInvoke(new Action(() => { JobCompetencyOfInterestShowDisplayName(); }));
        }

        #endregion

        private void bdAnnSecurity_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Security tab: page 1 with clearing, a refreshed total, then the list load and tab
            // highlight.
            IniAnnData(1, AnnMessageType.Security, true);
            _annCount = AnnouncementCount(_product, _annMessageType, _serviceRegion, _userId, _serviceCode);
            ShowAnnList(_annMessageType);
        }
    }
}
