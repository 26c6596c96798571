/*
 * Drives the settings window. On load it reads the shell config and fills the controls for
 * auto-start, the download and product folders, close behaviour, the unattended-remote code,
 * language, service region, products and the EsClient panel. Later handlers write each change back
 * through the config service. A language, service-region or product change first updates the
 * server (when logged in) and the session, then saves the config and raises an event for the host
 * window. List loads run asynchronously and use Dispatcher.Invoke for control updates, while
 * updates run synchronously so that the handler can read a success flag. SelectionChanged handlers
 * are attached after, or detached around, selections made in code, so that setting up or restoring
 * a value does not start a server update.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;
using LANTAVO.Common;
using Zentelix.EsClient.Appilication;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Configuration.ServiceLanguage;
using LANTAVO.Desktop.Core.Services.Process;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.Domain.Model;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Account.Implement;
using LANTAVO.Desktop.RestfulService.Account.Model;
using LANTAVO.Desktop.RestfulService.Authentication.Implement;
using LANTAVO.Desktop.RestfulService.ServiceLanguage;
using ServiceLanguageInfo = LANTAVO.Desktop.RestfulService.ServiceLanguage.ServiceLanguageInfo;
using LANTAVO.Desktop.Shell.Utils;
using LANTAVO.Desktop.WPF.Utility;
using Form = System.Windows.Forms;
using SCP.Encryption;
using Microsoft.Win32;
using LANTAVO.Desktop.RestfulService.Language;
using LANTAVO.Desktop.RestfulService.Record;

namespace LANTAVO.Desktop.Shell
{
    public partial class SettingWindow : WindowBase
    {
        #region 字段
        /// <summary>
        /// Windows service name used by ServiceIsExisted and ServiceController to show the EsClient
        /// status panel and to start the service.
        /// </summary>
        private const string _esClientWindowsServiceName = "Digiwin.EsCloud.EsClient";
        /// <summary>
        /// Combined in chkAutoStart_Click into the updater path that is Base64-encoded and passed
        /// to the startup-task helper.
        /// </summary>
        private const string UPDATEFOLDERNAME = "Update";
        private const string UPDATE_EXE_NAME = "LANTAVO.Desktop.Update.exe";
        /// <summary>
        /// Source name passed to LogHelper for every entry this window writes.
        /// </summary>
        private const string LOG_NAME = "SettingWindow";
        /// <summary>
        /// Shell configuration read once in WindowBase_Loaded. Most handlers change this same
        /// instance and write the whole object back, so it must be loaded before any handler runs.
        /// GetCustomerBasicInfo and the product handler read and write their own fresh copy
        /// instead.
        /// </summary>
        private ShellConfig _config;
        /// <summary>
        /// Product folder text captured at the end of loading, which btnRestore_Click puts back.
        /// </summary>
        private string strPath;
        /// <summary>
        /// Set to true at the end of loading. btnRestore_Click uses it to choose which auto-start
        /// state to restore.
        /// </summary>
        private bool autoStart;

        /// <summary>
        /// Backing fields for the lazily created services. Each property below creates its instance
        /// on first use and returns that same instance on later calls.
        /// </summary>
        private IShellConfigService _shellConfigSrv;
        private ServiceLanguageManager _serviceLanguageManager;
        private IUserService _userService;
        private IUserProductService _userProductSrv;
        private ICustomerService _customerSrv;
        private RestfulService.ServiceLanguage.IServiceLanguageService _serviceLanguageSrv;
        private RestfulService.Authentication.ISCPUserLogoutService _scpUserLogoutSrv;

        /// <summary>
        /// Notifications for the host window: LogoutClicked after a logout without errors, and
        /// LanguageChaged, ProductChanged and ServiceRegionChanged after the matching switch has
        /// been saved.
        /// </summary>
        public event EventHandler<EventArgs> LogoutClicked;
        public event EventHandler LanguageChaged;
        public event EventHandler ProductChanged;
        public event EventHandler ServiceRegionChanged;
        public event EventHandler OpenVNCNobody;

        private IShellConfigService ShellConfigSrv
        {
            get
            {
                if (this._shellConfigSrv == null)
                {
                    this._shellConfigSrv = new ShellConfigService();
                }
                return this._shellConfigSrv;
            }
        }
        private ServiceLanguageManager ServiceLanguageMgr
        {
            get
            {
                if (this._serviceLanguageManager == null)
                {
                    // Uses the shared ServiceLanguageManager.Instance rather than creating a new
                    // manager, so service-language choices go to the same manager the rest of the
                    // application uses.
                    this._serviceLanguageManager = ServiceLanguageManager.Instance;
                }
                return this._serviceLanguageManager;
            }
        }
        private IUserService UserSrv
        {
            get
            {
                if (this._userService == null)
                {
                    this._userService = new UserService();
                }
                return this._userService;
            }
        }

        private IUserProductService UserProductSrv
        {
            get
            {
                if (this._userProductSrv == null)
                {
                    this._userProductSrv = new UserProductService();
                }
                return this._userProductSrv;
            }
        }

        private ICustomerService CustomerSrv
        {
            get
            {
                if (this._customerSrv == null)
                {
                    this._customerSrv = new CustomerService();
                }
                return this._customerSrv;
            }
        }

        private RestfulService.ServiceLanguage.IServiceLanguageService ServiceLanguageSrv
        {
            get
            {
                if (this._serviceLanguageSrv == null)
                {
                    this._serviceLanguageSrv = new RestfulService.ServiceLanguage.ServiceLanguageService();
                }
                return this._serviceLanguageSrv;
            }
        }

        private RestfulService.Authentication.ISCPUserLogoutService ScpUserLogoutSrv
        {
            // Same lazy creation as the properties above, written as a null-coalescing assignment.
            get { return this._scpUserLogoutSrv ?? (this._scpUserLogoutSrv = new SCPUserLogoutService()); }
        }

        /// <summary>
        /// Index of the last product that was selected successfully, or -1 before products load.
        /// The product handler's finally block goes back to it when a switch is refused or fails.
        /// </summary>
        private int _productSelectIndex = -1;

        #endregion

        #region 构造
        public SettingWindow()
        {
            InitializeComponent();
            // The product combo shows ProductCategory and uses ProductCode as its SelectedValue.
            // Items are added one by one later instead of through ItemsSource, and
            // comLanguage_SelectionChanged clears and refills them.
            comBoProdoct.DisplayMemberPath = "ProductCategory";
            comBoProdoct.SelectedValuePath = "ProductCode";
        }
        #endregion

        #region 事件处理
        private void WindowBase_Loaded(object sender, RoutedEventArgs e)
        {
            // Every later step in this method, and most handlers, read or change this instance.
            _config = ShellConfigSrv.Read();
            //自动启动
            if (HaveAutoStartRegistrySettingInfo("scp"))
            {
                // The checkbox shows whether a non-blank "scp" value exists in an HKLM Run key,
                // not the IsAutoStart flag stored in config.
                chkAutoStart.IsChecked = true;
            }
            else
            {
                chkAutoStart.IsChecked = false;
            }
            //下载路径
            if (!string.IsNullOrEmpty(_config.DownloadPath))
            {
                // With no configured download path, the box keeps the text it has from the XAML.
                tbDownloadPath.Text = _config.DownloadPath;
            }
            //根据语言控制按钮样式
            if (!string.IsNullOrWhiteSpace(_config.Language) && !"zh-CN".Equals(_config.Language) && !"zh-TW".Equals(_config.Language))
            {
                // A language that is set and is not zh-CN or zh-TW gets wider buttons (140), and
                // th-TH also widens the product-type column to 150. A blank language gets the
                // narrow Chinese widths. SwitchLanguage repeats the same rule after a language
                // change.
                btnOpenDir.Width = 140;
                btnChoose.Width = 140;
                btnEdit.Width = 140;
                btnOpen.Width = 140;

                if ("th-TH".Equals(_config.Language))
                {
                    gridtempProductType.Width = 150;
                }
                else
                {
                    gridtempProductType.Width = 110;
                }
            }
            else
            {
                btnOpenDir.Width = 100;
                btnChoose.Width = 70;
                btnEdit.Width = 70;
                btnOpen.Width = 100;
                gridtempProductType.Width = 110;
            }

            // A null IsHideWhenClosed counts as hide, so a fresh config checks chkHide and
            // unchecks chkExit. The two boxes are always set as opposites here.
            chkHide.IsChecked = _config.IsHideWhenClosed ?? true;
            chkExit.IsChecked = !(_config.IsHideWhenClosed ?? true);

            ApplicationContext current = ApplicationContext.Current;

            // The remote-assistance section is shown only in the CN area. There the code box is
            // enabled only when IsNoBody is true, and a stored code replaces the box's placeholder
            // text.
            if (current.IsCNArea)
            {
                liRemote.Visibility = Visibility.Visible;
                lblRemote.Visibility = Visibility.Visible;
                lbRemote.Visibility = Visibility.Visible;
                wpRemote.Visibility = Visibility.Visible;

                chkNobody.IsChecked = _config.IsNoBody ?? false;
                if (_config.IsNoBody ?? false)
                {
                    tbRemoteCode.IsEnabled = true;
                    tbRemoteCode.Text = string.IsNullOrEmpty(_config.RemoteCode) ? tbRemoteCode.Text : _config.RemoteCode;
                }
                else
                {
                    tbRemoteCode.IsEnabled = false;
                }
            }
            else
            {
                liRemote.Visibility = Visibility.Collapsed;
                lblRemote.Visibility = Visibility.Collapsed;
                lbRemote.Visibility = Visibility.Collapsed;
                wpRemote.Visibility = Visibility.Collapsed;
            }

            // Both calls return before their requests finish. Their callbacks fill the combos
            // later and attach SelectionChanged only at that point, so filling the combos does not
            // start an update.
            LoadLanguageList();
            LoadServiceRegionList();

            // The time-zone combo holds a single item, the current zone's display name, which is
            // selected. ShowOnDisabled keeps the tooltip visible while the combo is disabled.
            var timeZoneDisplayName = current.TimeZone.DisplayName;
            comTimeZone.Items.Add(timeZoneDisplayName);
            comTimeZone.SelectedIndex = 0;
            comTimeZone.ToolTip = timeZoneDisplayName;
            ToolTipService.SetShowOnDisabled(this.comTimeZone, true);

            //获取ERP目录
            if (!string.IsNullOrEmpty(_config.ProductFolder))
            {
                this.tbPath.Text = _config.ProductFolder;
            }
            else
            {
                this.tbPath.Text = "";
            }

            //获取ERP接入点IP
            if (!string.IsNullOrEmpty(_config.ProductFolder))
            {
                // Default.dcc in the product folder supplies the server address shown in the host
                // box. Without a product folder or that file, the host box and the connect button
                // are hidden.
                string filePath = System.IO.Path.Combine(_config.ProductFolder, "Default.dcc");
                if (System.IO.File.Exists(filePath))
                {
                    XmlDocument xml = new XmlDocument();
                    // With no resolver, loading the file does not fetch external resources that it
                    // refers to.
                    xml.XmlResolver = null;
                    try
                    {
                        xml.Load(filePath);
                        XmlNode xmlRoot = xml.SelectSingleNode("LogOnConfiguration");
                        string ernUrl = xmlRoot.SelectSingleNode("ServerUrl").InnerText;
                        string[] splits = { "//", ":" };
                        string[] tempArr = ernUrl.Split(splits, StringSplitOptions.None);
                        this.tbAPSIP.Text = tempArr[2];
                        this.tblAPSIP.Visibility = Visibility.Visible;
                        this.tbAPSIP.Visibility = Visibility.Visible;
                        this.btnConnect.Visibility = Visibility.Visible;
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    this.tbAPSIP.Text = "";
                    this.tblAPSIP.Visibility = Visibility.Collapsed;
                    this.tbAPSIP.Visibility = Visibility.Collapsed;
                    this.btnConnect.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                this.tbAPSIP.Text = "";
                this.tblAPSIP.Visibility = Visibility.Collapsed;
                this.tbAPSIP.Visibility = Visibility.Collapsed;
                this.btnConnect.Visibility = Visibility.Collapsed;
            }

            if (ApplicationContext.Current.UserBasicInfo == null)
            {//未登录
                // Without user info (not logged in), only the placeholder text shows. Otherwise
                // the personal grid is filled from the session.
                this.tbPersonal.Visibility = System.Windows.Visibility.Visible;
                this.gridPersonal.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {//登录
                this.tbPersonal.Visibility = System.Windows.Visibility.Collapsed;
                this.gridPersonal.Visibility = System.Windows.Visibility.Visible;

                this.tbName.Text = ApplicationContext.Current.UserBasicInfo.UserName;
                this.tbNickName.Text = ApplicationContext.Current.UserBasicInfo.NickName;
                this.tbTelephone.Text = ApplicationContext.Current.UserBasicInfo.Cellphone;
                this.tbEmail.Text = ApplicationContext.Current.UserBasicInfo.Mail;

                //登录模式
                string userTypeKey = _config.UserType;//Public  Private
                // UserType is used as a resource key. When no string resource matches, the raw
                // config value is shown instead.
                string userType = TryFindResource(userTypeKey) as string;
                if (!string.IsNullOrWhiteSpace(userType))
                {
                    this.tbLoginMode.Text = userType;//公有账号登陆   私有账号登陆
                }
                else
                {
                    this.tbLoginMode.Text = userTypeKey;
                }

                string connectArea = _config.ConnectArea;
                // For the TW connect area, the login-mode and version rows are removed from the
                // grid, so the rows below are moved up: product type to row 4 and expiration date
                // to row 6. These indices depend on the row order in the XAML.
                if (!string.IsNullOrWhiteSpace(connectArea) && "TW".Equals(connectArea))
                {//台湾去掉 登录模式 和 版本号
                    tbLoginMode.Visibility = titleLoginMode.Visibility = Visibility.Collapsed;//登录模式
                    gridPersonal.RowDefinitions.Remove(rowLoginMode);
                    Grid.SetRow(titleProductType, 4);
                    Grid.SetRow(tbProductType, 4);

                    tbVersionNum.Visibility = titleVersionNum.Visibility = Visibility.Collapsed;//版本号
                    gridPersonal.RowDefinitions.Remove(rowVersionNum);
                    Grid.SetRow(titleExpirationDate, 6);
                    Grid.SetRow(tbExpirationDate, 6);
                }
            }

            tbPersonal3.Visibility = Visibility.Collapsed;

            this.comLanguage.IsEnabled = true;

            #region 产品管理
            if (ApplicationContext.Current.CustomerBasicInfo != null)
            {
                // Product type and version come from config. The expiration date comes from the
                // session's customer info.
                tbProductType.Text = _config.ProductType;
                tbVersionNum.Text = _config.ProductVersion;

                tbExpirationDate.Text = ApplicationContext.Current.CustomerBasicInfo.ExprityDate;

                // This call blocks the UI thread while it waits below.
                var task = new CustomerProductService().GetProductInfos(ApplicationContext.Current.CustomerBasicInfo.CustomerServiceCode, ApplicationContext.Current.Language);
                // Waits at most 5 seconds. If the task is still running after that, the product list
                // stays empty.
                try
                {
                    task.Wait(5000);
                }
                catch (AggregateException)
                {
                }
                // Status is checked before Result, so a faulted or unfinished task is never read.
                // A fault has already been absorbed by the AggregateException catch.
                if (task.Status == TaskStatus.RanToCompletion && task.Result.ErrorException == null && task.Result.Data != null)
                {
                    foreach (var item in task.Result.Data)
                    {
                        this.comBoProdoct.Items.Add(item);
                    }

                    // Detaching around the SelectedIndex assignment stops the initial selection
                    // from running a product switch. FindIndex matches on ProductCategory against
                    // config and returns -1 when nothing matches, which leaves no item selected.
                    comBoProdoct.SelectionChanged -= comBoProdoct_SelectionChanged;
                    comBoProdoct.SelectedIndex = task.Result.Data.FindIndex((p) => { return p.ProductCategory == this._config.ProductType; });
                    comBoProdoct.SelectionChanged += comBoProdoct_SelectionChanged;
                }

                // Recorded even when the list stayed empty (-1), so a failed switch has a starting
                // index to go back to.
                _productSelectIndex = comBoProdoct.SelectedIndex;
            }

            #endregion

            #region 记录初始值
            // Snapshot used by btnRestore_Click.
            strPath = tbPath.Text;

            autoStart = true; //未做变更动作
            #endregion
            //LoadMachinemanager
            LoadMachinemanager();
        }

        private void LoadLanguageList()
        {
            // UI work in both callbacks goes through Dispatcher.Invoke, so the controls are
            // touched on the window's thread whichever thread runs the callback.
            ILanguageService languageService = new LanguageService();
            List<LanguageInfo> languageList = null;
            new AsyncRequestExecuter<LanguageResponse>()
                .ConfigureRequest(languageService.GetLanguageList(ApplicationContext.Current.AccessToken))
                .UseResponseHander((res) =>
                {
                    // A null response, a code other than "0" and an empty list are each only
                    // logged. The combo stays unfilled and the user sees no message.
                    if (res == null)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get language list fail, response is empty.", new StackTrace().ToString());
                        return;
                    }

                    var responseCode = res.Code;
                    if (responseCode != "0")
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get language list fail, code is " + responseCode, res.ErrMsg);
                        return;
                    }

                    languageList = res.LanguageInfoList;
                    if (languageList == null || languageList.Count == 0)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get language list fail, language list is empty.", new StackTrace().ToString());
                        return;
                    }
                    Dispatcher.Invoke(new Action(() =>
                    {
                        comLanguage.ItemsSource = languageList;
                        comLanguage.SelectedValuePath = "Language";//指定comBoServiceRegion的SelectedValue是选中对象的某个属性值，而不是整个对象
                        comLanguage.DisplayMemberPath = "DisplayName";//指定comBoServiceRegion选择项的说明属性

                        //设置选中项
                        string currentLanguage = _config.Language;
                        // When the stored language is missing from the server list, the handler is
                        // attached before index 0 is selected, so that selection runs
                        // comLanguage_SelectionChanged and switches to the first language. When it
                        // is present, the value is set before attaching, so nothing is triggered.
                        if (!string.IsNullOrEmpty(currentLanguage))
                        {
                            if (!CheckLanguageCurrentItem(languageList, currentLanguage))
                            {
                                LANTAVO.Desktop.Components.Core.Control.ScpMessageBox.Show(TryFindResource("LanguageListValueNotExist") as string, MessageBoxImage.Warning);
                                comLanguage.SelectionChanged += comLanguage_SelectionChanged;
                                comLanguage.SelectedIndex = 0;
                            }
                            else
                            {
                                comLanguage.SelectedValue = currentLanguage;
                                comLanguage.SelectionChanged += comLanguage_SelectionChanged;
                            }
                        }
                    }));
                })
                .Error((response) =>
                {
                    #region
                    // The log entry holds the exception text, if any, followed by the raw response
                    // content.
                    var sbLogMsg = new StringBuilder();
                    var exception = response.ErrorException;
                    if (exception != null)
                    {
                        sbLogMsg.AppendLine(exception.ToString());
                    }
                    sbLogMsg.Append(response.Content);

                    string errorMsg;
                    // TryAnalysisGeneralError may supply a user-facing message. If it does not,
                    // the fixed LanguageListLoadFail resource is shown.
                    if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMsg, TryFindResource("LoadLanguageList") as string))
                    {
                        errorMsg = TryFindResource("LanguageListLoadFail") as string;
                    }
                    LogHelper.ExceptionLog(LOG_NAME, errorMsg, sbLogMsg.ToString());
                    Dispatcher.Invoke(new Action(() =>
                    {
                        LANTAVO.Desktop.Components.Core.Control.ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
                    }));
                    #endregion
                })
            .Execute();
        }

        private bool CheckLanguageCurrentItem(List<LanguageInfo> languageInfoList, string currentLanguage)
        {
            // Ordinal comparison of language codes. An empty list returns false.
            foreach (var item in languageInfoList)
            {
                if (item.Language == currentLanguage)
                {
                    return true;
                }
            }

            return false;
        }

        private void LoadServiceRegionList()
        {
            // Same flow as LoadLanguageList, applied to service regions.
            LANTAVO.Desktop.RestfulService.ServiceRegion.IServiceRegionService serviceRegionSrv = new LANTAVO.Desktop.RestfulService.ServiceRegion.ServiceRegionService();
            List<LANTAVO.Desktop.RestfulService.ServiceRegion.ServiceRegionInfo> serviceRegionList = null;
            new AsyncRequestExecuter<LANTAVO.Desktop.RestfulService.ServiceRegion.ServiceRegionResponse>()
                .ConfigureRequest(serviceRegionSrv.GetServiceRegionList(ApplicationContext.Current.AccessToken, 0))
                .UseResponseHander((res) =>
                {
                    if (res == null)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get service region list fail, response is empty.", new StackTrace().ToString());
                        return;
                    }

                    var responseCode = res.Code;
                    if (responseCode != "0")
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get service region list fail, code is " + responseCode, res.ErrMsg);
                        return;
                    }

                    serviceRegionList = res.ServiceRegionInfoList;
                    if (serviceRegionList == null || serviceRegionList.Count == 0)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get service region list fail, language list is empty.", new StackTrace().ToString());
                        return;
                    }

                    // Relabels the items before binding so that the combo shows localized names
                    // from the start.
                    ReloadServiceRegionDisplayValue(serviceRegionList);

                    Dispatcher.Invoke(new Action(() =>
                    {
                        comBoServiceRegion.ItemsSource = serviceRegionList;
                        comBoServiceRegion.DisplayMemberPath = "RegionDisplayName";//指定comBoServiceRegion选择项的说明属性
                        comBoServiceRegion.SelectedValuePath = "Region";//指定comBoServiceRegion的SelectedValue是选中对象的某个属性值，而不是整个对象

                        string currentServiceRegion = _config.ServiceRegion;
                        if (!string.IsNullOrEmpty(currentServiceRegion))
                        {
                            string defaultServiceRegion = string.Empty;
                            // When the stored region is not in the list, the handler is attached
                            // before the correction. Changing the selection then runs
                            // comBoServiceRegion_SelectionChanged, which sends the new region to
                            // the server and saves it to config. With no default region the first
                            // item is used, otherwise the default region.
                            if (!CheckServiceRegionCurrentItem(serviceRegionList, currentServiceRegion, out defaultServiceRegion))
                            {
                                //更改修正本地跟网络的选择
                                comBoServiceRegion.SelectionChanged += comBoServiceRegion_SelectionChanged;

                                if (string.IsNullOrWhiteSpace(defaultServiceRegion))
                                {
                                    LogHelper.OperationLog(LOG_NAME, "fix service region fail by default is empty.");
                                    LANTAVO.Desktop.Components.Core.Control.ScpMessageBox.Show(TryFindResource("ServiceRegionValueNotExist") as string, MessageBoxImage.Warning);
                                    comBoServiceRegion.SelectedIndex = 0;
                                }
                                else
                                {
                                    LANTAVO.Desktop.Components.Core.Control.ScpMessageBox.Show(TryFindResource("ServiceRegionValueNotExist2") as string, MessageBoxImage.Warning);
                                    comBoServiceRegion.SelectedValue = defaultServiceRegion;
                                }
                            }
                            else
                            {
                                // A stored region that is present is selected before the handler
                                // is attached, so no update runs.
                                comBoServiceRegion.SelectedValue = currentServiceRegion;
                                comBoServiceRegion.SelectionChanged += comBoServiceRegion_SelectionChanged;
                            }
                        }
                        else
                        {
                            // With no stored region, nothing is preselected and only the handler
                            // is attached.
                            comBoServiceRegion.SelectionChanged += comBoServiceRegion_SelectionChanged;
                        }
                    }));
                })
                .Error((response) =>
                {
                    #region
                    var sbLogMsg = new StringBuilder();
                    var exception = response.ErrorException;
                    if (exception != null)
                    {
                        sbLogMsg.AppendLine(exception.ToString());
                    }
                    sbLogMsg.Append(response.Content);

                    string errorMsg;
                    // Same error handling as the language load, using the service-region resource
                    // keys.
                    if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMsg, TryFindResource("LoadServiceRegionList") as string))
                    {
                        errorMsg = TryFindResource("ServiceRegionListLoadFail") as string;
                    }
                    LogHelper.ExceptionLog(LOG_NAME, errorMsg, sbLogMsg.ToString());
                    Dispatcher.Invoke(new Action(() =>
                    {
                        LANTAVO.Desktop.Components.Core.Control.ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
                    }));
                    #endregion
                })
            .Execute();
        }

        /// <summary>
        /// Returns whether currentServiceRegion is in the list, and gives through out the Region of
        /// an item flagged IsDefault.
        /// </summary>
        private bool CheckServiceRegionCurrentItem(IList<LANTAVO.Desktop.RestfulService.ServiceRegion.ServiceRegionInfo> serviceRegionInfoList, string currentServiceRegion, out string defaultServiceRegion)
        {
            var isExisted = false;
            defaultServiceRegion = null;
            // The loop stops at the match only if a default has already been seen; otherwise it
            // keeps scanning. For example, [A(default), B, C] with current B stops at B with
            // default A, while [A, B, C(default)] with current A scans on and returns true with
            // default C. With several defaults, the last one seen before the loop stops is used.
            foreach (var item in serviceRegionInfoList)
            {
                if (item.IsDefault)
                {
                    defaultServiceRegion = item.Region;
                }

                if (item.Region == currentServiceRegion)
                {
                    isExisted = true;
                    if (!string.IsNullOrWhiteSpace(defaultServiceRegion))
                    {
                        break;
                    }
                }
            }
            return isExisted;
        }

        private void lbxCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Navigation items without a ListBoxItem selection are ignored.
            ListBoxItem si = lbxCategory.SelectedItem as ListBoxItem;
            if (si == null)
            {
                return;
            }
            // Maps a navigation item to its section panel by replacing the first two characters of
            // its name with "wp", for example "lbRemote" to "wpRemote". Item names must be at
            // least two characters long, and a name with no matching WrapPanel scrolls nothing.
            string ctrlName = "wp" + si.Name.Substring(2);
            ScrollCore(ctrlName);
        }

        private void ScrollCore(string ctrlName)
        {
            WrapPanel warpPanel = this.FindName(ctrlName) as WrapPanel;
            if (warpPanel == null)
            {
                return;
            }
            // Transforming the point (0, current offset) from the panel adds the offset to the
            // panel's visible position, giving its position in the scrolled content. For example,
            // with offset 200 and the panel shown 150 down, p.Y is 350, and scrolling to 310
            // leaves the panel 40 units below the top.
            double offSectY = v.VerticalOffset;//获取纵轴的偏移值
            Point warpPanelPoint = new Point(0, offSectY);
            Point p = warpPanel.TransformToVisual(v).Transform(warpPanelPoint);//获取相对ScrollViewer的坐标
            //滚动窗口
            v.ScrollToVerticalOffset(p.Y - 40);
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Exceptions from the dialog are ignored. The product folder is saved afterwards
                // either way, so cancelling writes the box's current text unchanged.
                Form.FolderBrowserDialog dialog = new Form.FolderBrowserDialog();
                dialog.Description = TryFindResource("ERPPath") as string;
                dialog.ShowNewFolderButton = true;
                dialog.RootFolder = Environment.SpecialFolder.Desktop;

                if (dialog.ShowDialog() == Form.DialogResult.OK)
                {
                    string selectedPath = dialog.SelectedPath;
                    // A confirmed dialog with an empty path leaves the box unchanged.
                    if (selectedPath != "")
                    {
                        this.tbPath.Text = selectedPath;
                    }
                }
            }
            catch (Exception)
            {
            }
            _config.ProductFolder = this.tbPath.Text;
            ShellConfigSrv.Write(_config);
        }

        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            // A missing folder is created before it is opened through the shell. Exceptions here
            // are not caught.
            string path = this.tbPath.Text;
            if (!string.IsNullOrEmpty(path))
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                Process.Start(path);
            }
        }

        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            // Reachability check only: a TCP connect to the host in the box on fixed port 7512.
            int port = 7512;
            if (this.tbAPSIP.Text != "")
            {
                try
                {
                    // Success is reported before the socket is closed and disposed. Socket,
                    // argument and unsupported-operation errors are reported as a failed
                    // connection, and other exception types are not caught here.
                    using (Socket connect = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                    {
                        // The box holds an IP address or, taken from the ERP server URL, a host name.
                        connect.Connect(this.tbAPSIP.Text, port);
                        LANTAVO.Desktop.Components.Core.Control.ScpMessageBox.Show(TryFindResource("Connected") as string, MessageBoxImage.Information);
                        connect.Close();
                    }
                }
                catch (Exception ex) when (ex is SocketException || ex is ArgumentException || ex is NotSupportedException)
                {
                    LANTAVO.Desktop.Components.Core.Control.ScpMessageBox.Show(TryFindResource("ConnectFailed") as string, MessageBoxImage.Information);
                    return;
                }
            }
            else
            {
                // An empty host box means no server address was found in Default.dcc at load time.
                LANTAVO.Desktop.Components.Core.Control.ScpMessageBox.Show(TryFindResource("GetAPIPFailed") as string, MessageBoxImage.Information);
                return;
            }
        }

        private void btnRestore_Click(object sender, RoutedEventArgs e)
        {
            //恢复原始路径
            this.tbPath.Text = strPath;
            _config.ProductFolder = strPath;
            //恢复登录状态下的自动启动
            if (autoStart)
            {
                chkAutoStart.IsChecked = true;
                _config.IsAutoStart = true;
                if (HaveAutoStartRegistrySettingInfo("scp"))
                {
                    chkAutoStart_Click(null, null);
                }
            }
            else
            {
                chkAutoStart.IsChecked = false;
                _config.IsAutoStart = false;
            }
            // The download path goes back to the config's default path, both in the box and in
            // config.
            this.tbDownloadPath.Text = _config.GetDefaultPath();
            _config.DownloadPath = _config.GetDefaultPath();
            // A null IsHideWhenClosed is left as it is, because null already shows as hide.
            if (_config.IsHideWhenClosed != null)
            {
                _config.IsHideWhenClosed = true;
                chkHide.IsChecked = true;
                chkExit.IsChecked = false;
            }

            // One write saves every field reset above.
            ShellConfigSrv.Write(_config);
        }

        private void chkAutoStart_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The Update folder sits beside the application folder. For example, a base
                // directory C:\App\bin\ gives C:\App\bin\..\Update, which GetFullPath turns into
                // C:\App\Update\ plus the updater name.
                string baseDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", UPDATEFOLDERNAME);
                StringBuilder arguments = new StringBuilder("\"");
                arguments.Append(Path.GetFullPath(Path.Combine(baseDirectory, UPDATE_EXE_NAME)));
                arguments.Append("\"");
                // The command line is "scp <Base64 of the quoted full path of
                // LANTAVO.Desktop.Update.exe>", plus " -u" when the Run entry already exists. Encoding
                // the quoted path keeps spaces in it from splitting the argument.
                string programPath = Base64Helper.EncodeBase64(arguments.ToString());
                // Clears the builder so it can be reused for the command line.
                arguments.Length = 0;
                arguments.Append("scp ");
                arguments.Append(programPath);
                if (HaveAutoStartRegistrySettingInfo("scp"))
                {
                    arguments.Append(" -u");
                }

                // AddStartupTask.exe in Update\Task runs elevated through the runas verb, which
                // needs UseShellExecute. Declining the elevation prompt makes Process.Start throw,
                // and the catch below logs it.
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.CreateNoWindow = false;
                startInfo.UseShellExecute = true;
                startInfo.WindowStyle = ProcessWindowStyle.Minimized;
                startInfo.FileName = Path.Combine(baseDirectory, "Task", "AddStartupTask.exe");
                startInfo.Verb = "runas";
                startInfo.Arguments = arguments.ToString();
                bool isSuccess = false;
                using (Process proc = Process.Start(startInfo))
                {
                    // Waits up to 3 seconds, and exit code 0 counts as success. If the helper is
                    // still running, reading ExitCode throws and the catch logs it, so config is
                    // written only after an exit with code 0 within that time.
                    proc.WaitForExit(3000);
                    if (proc.ExitCode == 0)
                    {
                        isSuccess = true;
                    }
                    proc.Close();
                }

                // After any other exit code the checkbox keeps its clicked state, but IsAutoStart
                // in config is not changed.
                if (!isSuccess)
                {
                    return;
                }

                if (chkAutoStart.IsChecked == true)
                {
                    _config.IsAutoStart = true;
                }
                else
                {
                    _config.IsAutoStart = false;
                }
                ShellConfigSrv.Write(_config);
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, "change auto start fail.", ex);
            }
        }
        #endregion

        private void btnLogout_Click(object sender, RoutedEventArgs e)
        {//退出
            var appContext = ApplicationContext.Current;
            string userId = appContext.UserId;
            // With no user id, the button does nothing.
            if (!string.IsNullOrEmpty(userId))
            {
                var task = this.ScpUserLogoutSrv.Logout(appContext.AccessToken, userId);//账户注销
                try
                {
                    // Waits up to 5 seconds for the server logout. A faulted task makes Wait throw
                    // AggregateException, which the catch below shows as a message without
                    // clearing anything.
                    task.Wait(5000);
                    if (task.Exception != null)
                    {
                        Components.Core.Control.ScpMessageBox.Show(task.Exception.Message, MessageBoxImage.Error);
                    }
                    else
                    {
                        // Order: the session is cleared, then this device's stored login record
                        // for the user is removed, then the host is told through LogoutClicked.
                        appContext.ClearSession();//清空用户登录信息
                        LoginLogoutRecordManager.Instance.RemoveLoginRecord(userId, appContext.DeviceId, true);//清除该设备存储的登录记录
                        LogoutClicked(this, new EventArgs());
                    }
                }
                catch (Exception ex)
                {
                    Components.Core.Control.ScpMessageBox.Show(ex.Message, MessageBoxImage.Error);
                    return;
                }
            }
        }


        #region 知识库操作
        /// <summary>
        /// 选择目录
        /// </summary>
        private void btnChoose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same flow as btnEdit_Click for the download path: errors and cancel are ignored,
                // and the box text is saved either way.
                Form.FolderBrowserDialog dialog = new Form.FolderBrowserDialog();
                dialog.Description = TryFindResource("DownloadPath") as string;
                dialog.ShowNewFolderButton = true;
                dialog.RootFolder = Environment.SpecialFolder.Desktop;

                if (dialog.ShowDialog() == Form.DialogResult.OK)
                {
                    string selectedPath = dialog.SelectedPath;
                    if (selectedPath != "")
                    {
                        this.tbDownloadPath.Text = selectedPath;
                    }
                }
            }
            catch (Exception)
            {
            }

            _config.DownloadPath = this.tbDownloadPath.Text;
            ShellConfigSrv.Write(_config);
        }

        /// <summary>
        /// 打开目录
        /// </summary>
        private void btnOpenDir_Click(object sender, RoutedEventArgs e)
        {
            // Creates the download folder if it is missing, then opens it through the shell.
            string path = this.tbDownloadPath.Text;
            if (!string.IsNullOrEmpty(path))
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                Process.Start(path);
            }
        }
        #endregion

        #region 产品管理
        /// <summary>
        /// 选择产品项
        /// </summary>
        private void comBoProdoct_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored when not logged in or when the selection is not a ProductInfo. This return
            // comes before the try, so the finally does not restore anything.
            var userSession = LANTAVO.Desktop.Core.ApplicationContext.Current;
            string userId = userSession.UserId;
            ProductInfo switchedProductInfo;
            if (string.IsNullOrEmpty(userId) || (switchedProductInfo = comBoProdoct.SelectedItem as ProductInfo) == null)
            {
                return;
            }

            // Reselecting the current product does nothing. A user id implies that
            // CustomerBasicInfo and its ProductInfo are set, because they are read without a null
            // check.
            string currentProductCode = userSession.CustomerBasicInfo.ProductInfo.ProductCode;
            if (switchedProductInfo.ProductCode == currentProductCode)
            { //选择未发现调整
                return;
            }

            // isSuccess drives the finally: a completed switch keeps the new index, while any
            // early return or exception puts the previous index back. Putting it back re-enters
            // this handler, which stops at the same-product check because every early return comes
            // before the session's ProductInfo is replaced.
            var isSuccess = false;
            try
            {
                #region 切换产品时，关闭之前的子进程（聊天窗口）
                var processService = SubProcessService.Instance;
                IList<string> childProcessTitles;
                // When sub-processes exist, the prompt lists their non-blank titles joined by
                // full-width commas, with the last comma removed. For example, titles "A", "" and
                // "B" give Msg1 + "A，B" + Msg2. Any answer other than Yes cancels the switch.
                if (processService.TryGetSubProcessTitle(out childProcessTitles))
                {
                    var sbMessage = new StringBuilder();
                    sbMessage.Append(TryFindResource("SelectProductInfoMsg1") as string);
                    var isStart = false;
                    foreach (var title in childProcessTitles)
                    {
                        if (!string.IsNullOrWhiteSpace(title))
                        {
                            isStart = true;
                            sbMessage.Append(title);
                            sbMessage.Append("，");
                        }
                    }
                    if (isStart)
                    {
                        sbMessage.Remove(sbMessage.Length - 1, 1);
                    }
                    sbMessage.Append(TryFindResource("SelectProductInfoMsg2") as string);
                    //有消息弹框
                    if (ScpMessageBox.Show(this, sbMessage.ToString(), TryFindResource("SelectProductInfoTitle") as string, ScpMessageButtonType.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    {
                        return;
                    }
                }

                try
                {
                    // CloseAll runs even when no titles were found. If it fails, the switch is
                    // abandoned.
                    processService.CloseAll();
                }
                catch (Exception ex)
                {
                    var msg = TryFindResource("SelectProductInfoError") as string;
                    ScpMessageBox.Show(this, msg, MessageBoxImage.Error);
                    LogHelper.ExceptionLog("Shell", msg, ex);
                    return;
                }
                #endregion

                var switchedProductCode = switchedProductInfo.ProductCode;
                // The new default product is saved on the server first. Only after that succeeds
                // is the session's ProductInfo replaced.
                if (!SaveDefaultProductInfo(userId, switchedProductCode))
                {
                    ScpMessageBox.Show(this, TryFindResource("SwitchProductError") as string, MessageBoxImage.Error);
                    return;
                }
                userSession.CustomerBasicInfo.ProductInfo = switchedProductInfo;
                // On success, GetCustomerBasicInfo replaces the customer info and writes
                // ServiceCode and ProductType to config. If it fails, only ProductType is written,
                // taken from the selected item.
                if (!GetCustomerBasicInfo(userSession.AccessToken, userId, switchedProductCode))
                {
                    var shellConfigSrv = this.ShellConfigSrv;
                    var config = shellConfigSrv.Read();
                    config.ProductType = switchedProductInfo.ProductCategory;
                    shellConfigSrv.Write(config);
                }
                userSession.PersistUserSession();
                //同步完用户的最新信息或更新用户缓存的ProductType后，再发出产品切换事件。
                if (ProductChanged != null)
                {
                    ProductChanged(this, e);
                }

                // The operation log records the old and new product codes separated by a space.
                RecordLogWriteHelper.AddOperationLog(currentProductCode + " " + switchedProductCode, OperateType.ToCustoms.ToString(), LOG_NAME, null, true);

                // Read from the session after the refresh, so if GetCustomerBasicInfo failed it
                // still shows the previous customer info's date.
                this.tbExpirationDate.Text = LANTAVO.Desktop.Core.ApplicationContext.Current.CustomerBasicInfo.ExprityDate;
                isSuccess = true;
            }
            finally
            {
                if (isSuccess)
                {
                    this._productSelectIndex = this.comBoProdoct.SelectedIndex;
                }
                else if (this._productSelectIndex >= 0)
                {
                    this.comBoProdoct.SelectedIndex = this._productSelectIndex;
                }
            }
        }

        private bool SaveDefaultProductInfo(string userId, string switchedProductCode)
        {
            // The log text starts with the user and product. Each failure path appends its reason
            // before logging.
            var sbContentLog = new StringBuilder("userId:");
            sbContentLog.Append(userId);
            sbContentLog.Append(" productCode:");
            sbContentLog.Append(switchedProductCode);
            sbContentLog.Append(" save default product info");
            bool isSuccess = false;
            // ExecuteSynch(true) runs the request synchronously, so isSuccess is set by the time
            // the method returns.
            new AsyncRequestExecuter<ResponseBase>()
                .ConfigureRequest(this.UserProductSrv.SaveDefaultProductInfo(userId, switchedProductCode))
                .UseResponseHander((res) =>
                {
                    if (res == null)
                    {
                        sbContentLog.Append(" fail, response is empty.");
                        LogHelper.ExceptionLog(LOG_NAME, sbContentLog.ToString(), new StackTrace().ToString());
                        return;
                    }
                    var responseCode = res.Code;
                    // Here success is response code "3", not the "0" that the other requests in
                    // this window check. A null response, any other code or a transport error is
                    // logged and returns false.
                    if (responseCode != "3")
                    {
                        sbContentLog.Append(" fail, code is ");
                        sbContentLog.Append(responseCode);
                        LogHelper.ExceptionLog(LOG_NAME, sbContentLog.ToString(), res.ErrMsg);
                        return;
                    }
                    isSuccess = true;
                })
                .Error((response) =>
                {
                    var sbLogMsg = new StringBuilder();
                    var exception = response.ErrorException;
                    if (exception != null)
                    {
                        sbLogMsg.AppendLine(exception.ToString());
                    }
                    sbLogMsg.Append(response.Content);
                    sbContentLog.Append(" error.");
                    LogHelper.ExceptionLog(LOG_NAME, sbContentLog.ToString(), sbLogMsg.ToString());
                })
                .ExecuteSynch(true);
            return isSuccess;
        }

        public bool GetCustomerBasicInfo(string token, string userId, string productCode)
        {
            var appCurrent = ApplicationContext.Current;
            var sbContentLog = new StringBuilder("userId:");
            sbContentLog.Append(userId);
            sbContentLog.Append(" productCode:");
            sbContentLog.Append(productCode);
            sbContentLog.Append(" get customer basic info");
            bool isSuccess = false;
            // Synchronous, with a 5-second request timeout. The request uses the session's token
            // and user id.
            new AsyncRequestExecuter<CustomerInfoGetResponse>()
                .SetRequestTimeOut(5000)
                .ConfigureRequest(this.CustomerSrv.GetCustomerInfoByUserId(appCurrent.AccessToken, appCurrent.UserId, productCode, appCurrent.Language))
                .UseResponseHander((res) =>
                {
                    if (res == null)
                    {
                        sbContentLog.Append(" fail, response is empty.");
                        LogHelper.ExceptionLog(LOG_NAME, sbContentLog.ToString(), new StackTrace().ToString());
                        return;
                    }
                    var responseCode = res.Code;
                    if (responseCode != "0")
                    {
                        sbContentLog.Append(" fail, code is ");
                        sbContentLog.Append(responseCode);
                        LogHelper.ExceptionLog(LOG_NAME, sbContentLog.ToString(), res.ErrMsg);
                        return;
                    }
                    // Success needs code "0" and non-null data with a ProductInfo. The session's
                    // CustomerBasicInfo is then replaced, and a freshly read config gets the
                    // service code and product category, so this window's _config is not updated.
                    var data = res.CustomerBasicInfo;
                    if (data == null)
                    {
                        sbContentLog.Append(" fail, customer basic info is empty.");
                        LogHelper.ExceptionLog(LOG_NAME, sbContentLog.ToString(), res.ErrMsg);
                        return;
                    }
                    #region 获取成功
                    var shellConfigSrv = this.ShellConfigSrv;
                    var config = shellConfigSrv.Read();
                    appCurrent.CustomerBasicInfo = data;
                    config.ServiceCode = data.CustomerServiceCode;
                    config.ProductType = data.ProductInfo.ProductCategory;
                    shellConfigSrv.Write(config);
                    isSuccess = true;
                    #endregion
                })
                .Error((response) =>
                {
                    var sbLogMsg = new StringBuilder();
                    var exception = response.ErrorException;
                    if (exception != null)
                    {
                        sbLogMsg.AppendLine(exception.ToString());
                    }
                    sbLogMsg.Append(response.Content);
                    sbContentLog.Append(" error.");
                    LogHelper.ExceptionLog(LOG_NAME, sbContentLog.ToString(), sbLogMsg.ToString());
                })
                .ExecuteSynch(true);
            return isSuccess;
        }
        #endregion

        #region 多语言
        /// <summary>
        /// 选择语言项
        /// </summary>
        private void comLanguage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var oldLanguage = _config.Language;
            var comSelectedValue = comLanguage.SelectedValue;
            // Ignores null, blank or unchanged selections. Resetting the value to oldLanguage
            // below re-enters this handler and stops here, because it equals the config value.
            if (comSelectedValue == null || oldLanguage == comSelectedValue.ToString() || string.IsNullOrWhiteSpace(comSelectedValue.ToString()))
            {
                return;
            }

            var newLanguage = comSelectedValue.ToString();
            //相应更新
            if (!UpdateLanguage(newLanguage))
            {
                comLanguage.SelectedValue = oldLanguage;
                return;
            }

            // Config must be written before SwitchLanguage, because SwitchLanguage reads
            // _config.Language for the th-TH column width.
            _config.Language = newLanguage;
            ShellConfigSrv.Write(_config);

            SwitchLanguage(newLanguage);//设置界面语言

            //更新产品信息列表多语言
            if (ApplicationContext.Current.CustomerBasicInfo != null)
            {
                // Reloads the product list in the new language, blocking up to 5 seconds. On
                // success the combo is rebuilt and the session's current product reselected with
                // the handler detached, so no product switch runs. On failure the items in the old
                // language stay.
                var task = new CustomerProductService().GetProductInfos(ApplicationContext.Current.CustomerBasicInfo.CustomerServiceCode, newLanguage);
                try
                {
                    task.Wait(5000);
                }
                catch (AggregateException)
                {
                }
                if (task.Status == TaskStatus.RanToCompletion && task.Result.ErrorException == null && task.Result.Data != null)
                {
                    this.comBoProdoct.Items.Clear();
                    foreach (var item in task.Result.Data)
                    {
                        this.comBoProdoct.Items.Add(item);
                    }
                    comBoProdoct.SelectionChanged -= comBoProdoct_SelectionChanged;
                    comBoProdoct.SelectedIndex = task.Result.Data.FindIndex((p) => { return p.ProductCode == ApplicationContext.Current.CustomerBasicInfo.ProductInfo.ProductCode; });
                    comBoProdoct.SelectionChanged += comBoProdoct_SelectionChanged;
                }
            }
            // Raised after the product list has been refreshed.
            LanguageChaged?.Invoke(this, EventArgs.Empty);
        }

        private bool UpdateLanguage(string language)
        {
            var appCurrent = ApplicationContext.Current;
            // When not logged in, only the session is updated and saved, and the method always
            // returns true.
            if (!appCurrent.IsLogin)
            {
                appCurrent.Language = language;
                appCurrent.PersistUserSession();
                return true;
            }

            bool isSuccess = false;
            var userId = appCurrent.UserId;
            string errorMsg = string.Empty;
            var sbLogContent = new StringBuilder(userId);
            sbLogContent.Append(" update language ");
            sbLogContent.Append(language);
            // When logged in, the change is sent to the server synchronously. Any non-null
            // response counts as success, and its value is not inspected.
            new AsyncRequestExecuter<int?>()
                .ConfigureRequest(this.UserSrv.SetUserPersonalInfo(appCurrent.AccessToken, appCurrent.UserId, language))
                .UseResponseHander((res) =>
                {
                    if (res == null)
                    {
                        sbLogContent.Append(" fail, response is empty.");
                        LogHelper.ExceptionLog(LOG_NAME, sbLogContent.ToString(), new StackTrace().ToString());
                        return;
                    }

                    appCurrent.Language = language;
                    appCurrent.PersistUserSession();
                    isSuccess = true;
                })
                .Error((response) =>
                {
                    var sbLogMsg = new StringBuilder();
                    var exception = response.ErrorException;
                    if (exception != null)
                    {
                        sbLogMsg.AppendLine(exception.ToString());
                    }
                    sbLogMsg.Append(response.Content);
                    if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMsg, TryFindResource("UpdateLanguage") as string))
                    {
                        errorMsg = TryFindResource("UpdateLanguageFail") as string;
                    }
                    sbLogContent.Append(errorMsg);
                    LogHelper.ExceptionLog(LOG_NAME, sbLogContent.ToString(), sbLogMsg.ToString());
                })
                .SetFinallyHandler(() =>
                {
                    // Shows one error message for every failure. A null response leaves errorMsg
                    // empty, so the UpdateLanguageFail fallback is shown.
                    if (isSuccess)
                    {
                        return;
                    }
                    if (string.IsNullOrWhiteSpace(errorMsg))
                    {
                        errorMsg = TryFindResource("UpdateLanguageFail") as string;
                    }
                    Dispatcher.Invoke(new Action(() =>
                    {
                        LANTAVO.Desktop.Components.Core.Control.ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
                    }));
                })
                .ExecuteSynch(true);
            return isSuccess;
        }

        //切换语言
        private void SwitchLanguage(string language)
        {
            // Loads the resource dictionaries for the new language for each listed assembly.
            // RaiseLanguageChanged then notifies other listeners through the application context.
            LoadLanguageHelper.TryLoadCurrentLanguage(language,
                "LANTAVO.Desktop.RestfulService", "LANTAVO.Desktop.WPF.Utility", "LANTAVO.Desktop.Core", "LANTAVO.Desktop.Communication",
                "LANTAVO.Desktop.Components.Core", "LANTAVO.Desktop.Components.Notify", "LANTAVO.Desktop.Module.Toolbox",
                "LANTAVO.Desktop.Module.Issue", "LANTAVO.Desktop.Module.RemoteAssist",
                "LANTAVO.Desktop.Module.Operation", "LANTAVO.Desktop.Module.Profile", "LANTAVO.Desktop.Components.Remote", "LANTAVO.Desktop.Shell", "LANTAVO.Desktop.MessageCenter",
                "LANTAVO.Desktop.Components.IM", "LANTAVO.Desktop.Remote", "LANTAVO.Desktop.Components.Common");

            ApplicationContext.Current.RaiseLanguageChanged();

            // Same width rule as in loading. The th-TH check reads _config.Language, which the
            // caller sets before this call.
            if (!string.IsNullOrWhiteSpace(language) && !"zh-CN".Equals(language) && !"zh-TW".Equals(language))
            {
                btnOpenDir.Width = 140;
                btnChoose.Width = 140;
                btnEdit.Width = 140;
                btnOpen.Width = 140;

                if ("th-TH".Equals(_config.Language))
                {
                    gridtempProductType.Width = 150;
                }
                else
                {
                    gridtempProductType.Width = 110;
                }
            }
            else
            {
                btnOpenDir.Width = 100;
                btnChoose.Width = 70;
                btnEdit.Width = 70;
                btnOpen.Width = 100;
                gridtempProductType.Width = 110;
            }
            // Relabels the region items from the new resources and rebinds them so the combo shows
            // the new text. A combo that was never bound gives null, which returns at once.
            ReloadServiceRegionDisplayValue(comBoServiceRegion.ItemsSource as List<LANTAVO.Desktop.RestfulService.ServiceRegion.ServiceRegionInfo>, true);
        }

        private void ReloadServiceRegionDisplayValue(List<LANTAVO.Desktop.RestfulService.ServiceRegion.ServiceRegionInfo> serviceRegionList, bool reLoadItem = false)
        {
            if (serviceRegionList == null)
            {
                return;
            }

            string newDisplay;
            foreach (var item in serviceRegionList)
            {
                // When an item's DisplayLanguageKey has no string resource, it keeps its current
                // display name.
                newDisplay = this.TryFindResource(item.DisplayLanguageKey) as string;
                if (!string.IsNullOrWhiteSpace(newDisplay))
                {
                    item.RegionDisplayName = newDisplay;
                }
            }

            if (reLoadItem)
            {//刷新下拉列表
                // Rebinding makes the combo rebuild its displayed text. The selected value is
                // saved and restored around it, because clearing ItemsSource clears the selection.
                // The region handler fires during this but returns both times: first with no item
                // selected, then with an unchanged region.
                var selectPay = comBoServiceRegion.SelectedValue;
                var payList = comBoServiceRegion.ItemsSource;
                comBoServiceRegion.ItemsSource = null;
                comBoServiceRegion.ItemsSource = payList;
                comBoServiceRegion.SelectedValue = selectPay;
            }
        }
        #endregion

        #region 关闭时处理
        private void chkHide_Click(object sender, RoutedEventArgs e)
        {
            // Clicking either box sets IsHideWhenClosed and forces the pair into opposite states,
            // so they act like radio buttons. Clicking a checked Hide box unchecks it, stores
            // false and checks Exit.
            _config.IsHideWhenClosed = chkHide.IsChecked.Value;
            chkHide.IsChecked = _config.IsHideWhenClosed;
            chkExit.IsChecked = _config.IsHideWhenClosed == null ? null : !_config.IsHideWhenClosed;
            ShellConfigSrv.Write(_config);
        }

        private void chkExit_Click(object sender, RoutedEventArgs e)
        {
            // Inverse of chkHide_Click: checking Exit stores false and unchecks Hide.
            _config.IsHideWhenClosed = !chkExit.IsChecked.Value;
            chkHide.IsChecked = _config.IsHideWhenClosed;
            chkExit.IsChecked = _config.IsHideWhenClosed == null ? null : !_config.IsHideWhenClosed;
            ShellConfigSrv.Write(_config);
        }
        #endregion

        private bool HaveAutoStartRegistrySettingInfo(string key)
        {
            object value;
            // Looks for the named value in the HKLM Run keys. On 64-bit Windows the Wow6432Node
            // Run key is tried first, then the plain Run key. The value counts only when it exists
            // and is not blank.
            if (Environment.Is64BitOperatingSystem)
            {
                if (RegistryReadWriteHelper.TryReadHKLMCurrentValue(key, out value, @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Run")
                    && !string.IsNullOrWhiteSpace(value.ToString()))
                {
                    return true;
                }
                else if (RegistryReadWriteHelper.TryReadHKLMCurrentValue(key, out value, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run")
                && !string.IsNullOrWhiteSpace(value.ToString()))
                {
                    return true;
                }
            }
            else
            {
                if (RegistryReadWriteHelper.TryReadHKLMCurrentValue(key, out value, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run")
                && !string.IsNullOrWhiteSpace(value.ToString()))
                {
                    return true;
                }
            }
            return false;

        }

        private void LoadMachinemanager()
        {
            // The machine-manager section is shown only when the session's product code is "15".
            // Null customer or product info hides it.
            if (LANTAVO.Desktop.Core.Session.UserSession.Current.CustomerBasicInfo?.ProductInfo?.ProductCode == "15")
            {
                lbMachineManager.Visibility = Visibility.Visible;
                wpMachineManager.Visibility = Visibility.Visible;
                titleMachineManager.Visibility = Visibility.Visible;
                lineMachineManager.Visibility = Visibility.Visible;

                object value;
                // The checkbox starts checked only when the HKLM value AgreeToTMC, read with an
                // empty subkey argument, is "1".
                if (RegistryReadWriteHelper.TryReadHKLMCurrentValue("AgreeToTMC", out value, "") && "1".Equals(value.ToString()))
                {
                    chkActiveMachineManager.IsChecked = true;
                }

                SetEsClientPanelVisbility();
            }
            else
            {
                lbMachineManager.Visibility = Visibility.Collapsed;
                wpMachineManager.Visibility = Visibility.Collapsed;
                titleMachineManager.Visibility = Visibility.Collapsed;
                lineMachineManager.Visibility = Visibility.Collapsed;
            }
        }

        private void SetEsClientPanelVisbility()
        {
            // With the checkbox on: if the service is missing, the install panel shows; if it
            // exists, the status panel shows, with the start button unless the service is Running
            // or StartPending. With the checkbox off, both panels are hidden.
            if (chkActiveMachineManager.IsChecked.Value)
            {
                if (ServiceIsExisted(_esClientWindowsServiceName))
                {
                    spInstallEs.Visibility = Visibility.Collapsed;
                    spEsStatus.Visibility = Visibility.Visible;

                    System.ServiceProcess.ServiceController servicec = new System.ServiceProcess.ServiceController(_esClientWindowsServiceName);
                    if (servicec.Status != System.ServiceProcess.ServiceControllerStatus.Running && servicec.Status != System.ServiceProcess.ServiceControllerStatus.StartPending)
                    {
                        txtEsStatus.Text = TryFindResource("EsclientServerStoped") as string;
                        btnStartEsClientService.Visibility = Visibility.Visible;

                    }
                    else
                    {
                        txtEsStatus.Text = TryFindResource("EsclientServerRunning") as string;
                        btnStartEsClientService.Visibility = Visibility.Collapsed;

                    }
                }
                else
                {
                    spInstallEs.Visibility = Visibility.Visible;
                    spEsStatus.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                spInstallEs.Visibility = Visibility.Collapsed;
                spEsStatus.Visibility = Visibility.Collapsed;
            }
        }

        private bool ServiceIsExisted(string serviceName)
        {
            // Exact, case-sensitive comparison against the names of the installed services.
            ServiceController[] services = ServiceController.GetServices();
            foreach (ServiceController sc in services)
            {
                if (sc.ServiceName == serviceName)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// async void, so the polling can await the delays without freezing the window.
        /// </summary>
        private async void btnStartEsClientService_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ServiceIsExisted(_esClientWindowsServiceName))
                {
                    System.ServiceProcess.ServiceController servicec = new System.ServiceProcess.ServiceController(_esClientWindowsServiceName);
                    if (servicec.Status != System.ServiceProcess.ServiceControllerStatus.Running && servicec.Status != System.ServiceProcess.ServiceControllerStatus.StartPending)
                    {
                        // Starts the service, then checks its status once per second, up to 120
                        // checks. Refresh runs before each delay, so each check sees the status
                        // from about a second earlier. Running updates the text and hides the
                        // button.
                        servicec.Start();
                        for (int i = 0; i < 120; i++)
                        {
                            servicec.Refresh();
                            await Task.Delay(1000);
                            if (servicec.Status == System.ServiceProcess.ServiceControllerStatus.Running)
                            {
                                txtEsStatus.Text = TryFindResource("EsclientServerRunning") as string;
                                btnStartEsClientService.Visibility = Visibility.Collapsed;
                                break;
                            }
                            else
                            {
                                // After the 60th failed check, an error message is shown, and
                                // polling carries on for the remaining checks.
                                if (i == 59)
                                {
                                    LANTAVO.Desktop.Components.Core.Control.ScpMessageBox.Show(TryFindResource("EsclientServerStartError") as string, MessageBoxImage.Information);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the status queries or from Start ends the polling and shows
                // the start-error message.
                LoggerUtils.ExceptionLog("服務云組件啟動失敗", "服務云組件啟動失敗", ex);
                LANTAVO.Desktop.Components.Core.Control.ScpMessageBox.Show(TryFindResource("EsclientServerStartError") as string, MessageBoxImage.Information);
            }
        }


        private bool DownloadEsClient()
        {
            return true;
        }

        private void chkActiveMachineManager_Click(object sender, RoutedEventArgs e)
        {
            // AgreeToTMC is written only when it cannot be read or differs from the new "1"/"0"
            // value. The panel is refreshed either way.
            string agreeValue = chkActiveMachineManager.IsChecked == true ? "1" : "0";
            object value;
            if (!RegistryReadWriteHelper.TryReadHKLMCurrentValue("AgreeToTMC", out value, "") || !agreeValue.Equals(value.ToString()))
            {
                RegistryReadWriteHelper.WriteHKLMCurrentValue("AgreeToTMC", agreeValue, "");
            }
            SetEsClientPanelVisbility();
        }

        private void btnInstallEsClient_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Both the setting-center host and port must be filled in before anything happens.
                if (string.IsNullOrWhiteSpace(txtScIp.Text) || string.IsNullOrWhiteSpace(txtScPort.Text))
                {
                    LANTAVO.Desktop.Components.Core.Control.ScpMessageBox.Show(TryFindResource("EnterSettingcenter") as string, MessageBoxImage.Information);
                    return;
                }
                // If the service already exists, the click does nothing.
                if (!ServiceIsExisted(_esClientWindowsServiceName))
                {
                    // A relative path, so it resolves against the process's current directory
                    // rather than the executable's folder.
                    string filename = "..\\EsClient\\0.0.0.0\\Setup.exe";
                    if (System.IO.File.Exists(filename))
                    {
                        SetupEsClient();
                    }
                    else
                    {
                        // When the installer is missing, OK opens a download page, with a separate
                        // address for the CN area.
                        if (LANTAVO.Desktop.Components.Core.Control.ScpMessageBox.Show3(this, TryFindResource("EsclientServerInstallError") as string, TryFindResource("EsClient") as string, ScpMessageButtonType.OKCancel, MessageBoxImage.Warning, "2") == MessageBoxResult.OK)
                        {
                            if (LANTAVO.Desktop.Core.Session.UserSession.Current.IsCNArea)
                            {
                                Process.Start("http://es-download-cn.example");
                            }
                            else
                            {
                                Process.Start("http://es-download.example");
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                LoggerUtils.ExceptionLog("服務云組件安裝失敗", "服務云組件安裝失敗", ex);
                LANTAVO.Desktop.Components.Core.Control.ScpMessageBox.Show(TryFindResource("EsclientServerInstallError") as string, MessageBoxImage.Information);
            }
        }

        private void SetupEsClient()
        {
            // EnableRaisingEvents is required for Exited to fire. The method starts setup and
            // returns without waiting, and the connection step runs when setup ends.
            System.Diagnostics.Process proc = new System.Diagnostics.Process();
            proc.EnableRaisingEvents = true;
            proc.Exited += proc_Exited;
            string fileName = "..\\EsClient\\0.0.0.0\\Setup.exe";
            proc.StartInfo.FileName = fileName;
            proc.Start();
        }

        private void proc_Exited(object sender, EventArgs e)
        {
            // Exited arrives on a thread-pool thread, so the text boxes are read and the
            // connection is made on the window's thread.
            Dispatcher.Invoke(new Action(() =>
            {
                ConnectEsClientSettingCenter(txtScIp.Text.Trim(), txtScPort.Text.Trim());
            }));
        }

        private void ConnectEsClientSettingCenter(string serverIp, string port)
        {
            // Runs TestConnection against the setting center at the given host and port. Only a
            // non-null result with status Ok goes on to the licence and config update. A null or
            // non-Ok result ends without a message, and exceptions show one.
            TestConnectionResult esResult = null;
            try
            {
                string[] _ports = { port };
                var serialized = NetworkUtils.DoFunctionEsClientConfigService(serverIp, _ports, "TestConnection");
                if (serialized != null)
                {
                    esResult = (TestConnectionResult)serialized;
                }
            }
            catch (Exception ex)
            {
                LoggerUtils.ExceptionLog("connect settingcenter error", "connect settingcenter error", ex);
                LANTAVO.Desktop.Components.Core.Control.ScpMessageBox.Show(TryFindResource("EsClientConnectError") as string, MessageBoxImage.Information);
            }
            if (esResult != null && esResult.StatusCode == EsResultStatus.Ok)
            {
                try
                {
                    SetInstallSettingCenter(serverIp, port, esResult);
                }
                catch (Exception ex)
                {
                    LoggerUtils.ExceptionLog("connect settingcenter error 02", "connect settingcenter error 02", ex);
                    LANTAVO.Desktop.Components.Core.Control.ScpMessageBox.Show(TryFindResource("EsClientInstallError") as string, MessageBoxImage.Information);
                }
            }
        }

        private void SetInstallSettingCenter(string serverIp, string port, TestConnectionResult esResult)
        {
            string[] _ports = { port };
            // Licence fields are copied from the test result, with an empty customer name.
            EsLicense _esLicense = new EsLicense()
            {
                CustomerID = esResult.CustomerID,
                CustomerName = "",
                RegisterCode = esResult.RegisterCode,
                ServiceCode = esResult.ServiceCode,
                EsAccount = esResult.EsAccount
            };

            // Marks this client as registered and active, not a setting center, with the agreement
            // flags copied from the result. The address is rebuilt from the text boxes as
            // "host:port".
            EsClientConfig _esClientConfig = new EsClientConfig()
            {
                IsSettingCenter = false,
                SettingCenterAddress = txtScIp.Text.Trim() + ":" + txtScPort.Text.Trim(),
                ProxyAddress = esResult.ProxyAddress,
                CustomerAgreementState = new CustomerAgreementState()
                {
                    Registered = true,
                    Actived = true,
                    AgreeToUxImproving = esResult.AgreeToUxImproving,
                    AgreeToE10Examination = esResult.AgreeToE10Examination,
                    AgreeToTMS = esResult.AgreeToTMS
                }
            };
            // The config is sent only after the licence update returns Ok. If both succeed, the
            // management program found by TryGetEsclientPath runs with the "install" argument.
            var licenceresult = (EsResult)NetworkUtils.DoFunctionEsClientLicenseService(serverIp, _ports, "UpdateEsLicense", _esLicense);
            if (licenceresult.StatusCode == EsResultStatus.Ok)
            {
                var result = (EsResult)NetworkUtils.DoFunctionEsClientConfigService(serverIp, _ports, "Update", _esClientConfig);
                if (result != null && result.StatusCode == EsResultStatus.Ok)
                {
                    Process setupProcess = new Process();
                    string pwsPath = "";
                    TryGetEsclientPath(out pwsPath);
                    setupProcess.StartInfo = new ProcessStartInfo()
                    {
                        UseShellExecute = true,
                        FileName = pwsPath,
                        Arguments = "install"
                    };
                    setupProcess.Start();
                }
            }
        }

        private bool TryGetEsclientPath(out string fileName)
        {
            // Starts from a relative default. If a process with the listed start-process name is
            // running, the management executable beside that process's file is used and true is
            // returned. An error reading the processes is logged, and the default is kept.
            fileName = "..\\EsClient\\0.0.0.0\\Digiwin.EsClient.Management.exe";
            try
            {
                Process[] ps = Process.GetProcesses();
                for (int i = 0; i < ps.Length; i++)
                {
                    if (string.Equals(ps[i].ProcessName, "Digiwin.EsClient.Start", StringComparison.OrdinalIgnoreCase))
                    {
                        string filePath = ps[i].MainModule.FileName;
                        fileName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(filePath)), "Digiwin.EsClient.Management.exe");
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerUtils.ExceptionLog("get esclient file path error", "get esclient file path error", ex);
            }
            return false;
        }

        #region 服务地域设置
        /// <summary>
        /// 选择服务地域
        /// </summary>
        private void comBoServiceRegion_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored when the selection is not a region item.
            var switchedServiceRegionInfo = comBoServiceRegion.SelectedItem as LANTAVO.Desktop.RestfulService.ServiceRegion.ServiceRegionInfo;
            if (switchedServiceRegionInfo == null)
            {
                return;
            }

            var oldServiceRegion = _config.ServiceRegion;
            var switchedServiceRegion = switchedServiceRegionInfo.Region;
            // An unchanged or blank region returns here. This also makes the revert assignments
            // below harmless when they re-enter.
            if (oldServiceRegion == switchedServiceRegion || string.IsNullOrWhiteSpace(switchedServiceRegion))
            {
                return;
            }

            #region 切换服务地域时，关闭之前的子进程（聊天窗口）
            var processService = SubProcessService.Instance;
            IList<string> childProcessTitles;
            // Same sub-process prompt as the product switch. Declining reverts the selection, with
            // the handler detached so that the revert does not start another switch.
            if (processService.TryGetSubProcessTitle(out childProcessTitles))
            {
                var sbMessage = new StringBuilder();
                sbMessage.Append(TryFindResource("SelectServiceRegionInfoMsg1") as string);
                var isStart = false;
                foreach (var title in childProcessTitles)
                {
                    if (!string.IsNullOrWhiteSpace(title))
                    {
                        isStart = true;
                        sbMessage.Append(title);
                        sbMessage.Append("，");
                    }
                }
                if (isStart)
                {
                    sbMessage.Remove(sbMessage.Length - 1, 1);
                }
                sbMessage.Append(TryFindResource("SelectProductInfoMsg2") as string);
                //有消息弹框
                if (ScpMessageBox.Show(this, sbMessage.ToString(), TryFindResource("UpdateServiceRegion") as string, ScpMessageButtonType.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                {
                    comBoServiceRegion.SelectionChanged -= comBoServiceRegion_SelectionChanged;
                    comBoServiceRegion.SelectedValue = oldServiceRegion;
                    comBoServiceRegion.SelectionChanged += comBoServiceRegion_SelectionChanged;
                    return;
                }
            }

            try
            {
                // If CloseAll fails, the whole settings window closes instead of reverting the
                // combo.
                processService.CloseAll();
            }
            catch (Exception ex)
            {
                var msg = TryFindResource("SelectProductInfoError") as string;
                ScpMessageBox.Show(this, msg, MessageBoxImage.Error);
                LogHelper.ExceptionLog("Shell", msg, ex);
                this.Close();
                return;
            }
            #endregion


            // A failed server update reverts the selection with the handler detached, and config
            // is not written.
            if (!UpdateServiceRegion(switchedServiceRegion))
            {//失败退出
                comBoServiceRegion.SelectionChanged -= comBoServiceRegion_SelectionChanged;
                comBoServiceRegion.SelectedValue = oldServiceRegion;
                comBoServiceRegion.SelectionChanged += comBoServiceRegion_SelectionChanged;
                return;
            }

            _config.ServiceRegion = switchedServiceRegion;
            ShellConfigSrv.Write(_config);

            // The service-language grid is reloaded for the new region only when it is open, and
            // without the login message.
            if (this.tbnServiceLanguageDetail.IsChecked == true)
            {
                ShowServiceLanguageCore(false);
            }

            ServiceRegionChanged?.Invoke(this, EventArgs.Empty);
        }

        private bool UpdateServiceRegion(string serviceRegion)
        {
            var appCurrent = ApplicationContext.Current;
            // Same pattern as UpdateLanguage: when not logged in, only the session changes, and
            // the method returns true.
            if (!appCurrent.IsLogin)
            {
                appCurrent.ServiceRegion = serviceRegion;
                appCurrent.PersistUserSession();
                return true;
            }

            bool isSuccess = false;
            var userId = appCurrent.UserId;
            string errorMsg = null;
            var sbLogContent = new StringBuilder(userId);
            sbLogContent.Append(" update service region ");
            sbLogContent.Append(serviceRegion);
            new AsyncRequestExecuter<SimpleResponse>()
                .ConfigureRequest(this.UserSrv.UpdateUserServiceRegion(userId, serviceRegion, appCurrent.AccessToken))
                .UseResponseHander((res) =>
                {
                    if (res == null)
                    {
                        sbLogContent.Append(" fail, response is empty.");
                        LogHelper.ExceptionLog(LOG_NAME, sbLogContent.ToString(), new StackTrace().ToString());
                        return;
                    }
                    var responseCode = res.Code;
                    // Unlike UpdateLanguage, success here needs response code "0".
                    if (responseCode != "0")
                    {
                        sbLogContent.Append(" fail, code is ");
                        sbLogContent.Append(responseCode);
                        LogHelper.ExceptionLog(LOG_NAME, sbLogContent.ToString(), res.ErrMsg);
                        return;
                    }

                    appCurrent.ServiceRegion = serviceRegion;
                    appCurrent.PersistUserSession();
                    isSuccess = true;
                })
                .Error((response) =>
                {
                    var sbLogMsg = new StringBuilder();
                    var exception = response.ErrorException;
                    if (exception != null)
                    {
                        sbLogMsg.AppendLine(exception.ToString());
                    }
                    sbLogMsg.Append(response.Content);
                    if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMsg, TryFindResource("UpdateServiceRegion") as string))
                    {
                        errorMsg = TryFindResource("UpdateServiceRegionFail") as string;
                    }
                    sbLogContent.Append(errorMsg);
                    LogHelper.ExceptionLog(LOG_NAME, sbLogContent.ToString(), sbLogMsg.ToString());
                })
                .SetFinallyHandler(() =>
                {
                    // One error message is shown for every failure. The null-response and
                    // wrong-code paths leave errorMsg null, so UpdateServiceRegionFail is shown.
                    if (isSuccess)
                    {
                        return;
                    }
                    if (string.IsNullOrWhiteSpace(errorMsg))
                    {
                        errorMsg = TryFindResource("UpdateServiceRegionFail") as string;
                    }
                    Dispatcher.Invoke(new Action(() =>
                    {
                        LANTAVO.Desktop.Components.Core.Control.ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
                    }));
                })
                .ExecuteSynch(true);

            return isSuccess;
        }
        #endregion

        #region 切换服务语言类型
        private void tbnServiceLanguageDetail_Checked(object sender, RoutedEventArgs e)
        {
            ShowServiceLanguageCore();
        }

        private void ShowServiceLanguageCore(bool needShowMessage = true)
        {
            var session = UserSession.Current;
            // When not logged in, callers that ask for the message get a warning and the toggle is
            // unchecked. Silent callers, such as the region change, just return.
            if (!session.IsLogin)
            {
                if (needShowMessage)
                {
                    ScpMessageBox.Show(this.TryFindResource("LoginFirst") as string, MessageBoxImage.Information);
                    this.tbnServiceLanguageDetail.IsChecked = false;
                }
                return;
            }

            List<ServiceLanguageInfo> serviceLanguageInfoList;
            // Loads service languages for the customer's service code and the session region. A
            // logged-in session must have CustomerBasicInfo. An empty result clears the grid, and
            // a failed load clears it and shows an error.
            if (ServiceLanguageHelper.TryLoadServiceLanguage(session.CustomerBasicInfo.CustomerServiceCode, string.Empty, session.ServiceRegion, out serviceLanguageInfoList))
            {
                if (serviceLanguageInfoList.Count > 0)
                {
                    //设置界面产品绑定到第一个（也是唯一一个）服务
                    dgServiceLanguage.ItemsSource = serviceLanguageInfoList[0].ProductList;
                }
                else
                {
                    dgServiceLanguage.ItemsSource = null;
                }
            }
            else
            {
                dgServiceLanguage.ItemsSource = null;
                ScpMessageBox.Show(TryFindResource("GetServiceLanguageListError") as string, MessageBoxImage.Error);
            }
        }

        private void cbxServiceLanguage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var ctrl = sender as ComboBox;
            if (ctrl == null)
            {
                return;
            }

            // Each grid row's combo has its ProductLanguageInfo as DataContext. Rows without one,
            // or combos without a value, are ignored.
            var dataContext = ctrl.DataContext;
            if (dataContext == null)
            {
                return;
            }

            var product = dataContext as ProductLanguageInfo;
            if (product == null)
            {
                return;
            }

            var newLanguage = ctrl.SelectedValue;
            if (newLanguage == null)
            {
                return;
            }

            // Stored per region and product code in the shared manager.
            this.ServiceLanguageMgr.UpdateConfig(product.ServiceRegion, product.ProductCode, newLanguage.ToString());
        }
        #endregion

        #region 远程桌面
        private void chkNobody_Click(object sender, RoutedEventArgs e)
        {
            // Checking opens the unattended-remote dialog modally, owned by this window, and then
            // enables the code box. Unchecking puts the placeholder text back and disables the
            // box. The code itself is saved only when the window closes.
            if (chkNobody.IsChecked == true)
            {
                Components.Core.NobodyRemoteWindow NobodyWin = new Components.Core.NobodyRemoteWindow(this);//此处传this为刻意安排，实现居中。
                NobodyWin.ShowDialog();

                tbRemoteCode.IsEnabled = true;
            }
            else
            {
                tbRemoteCode.Text = TryFindResource("SetRemoteCode") as string;
                tbRemoteCode.IsEnabled = false;
            }
        }

        private void chkVNCNobody_Click(object sender, RoutedEventArgs e)
        {
            var checkbox = sender as CheckBox;
            if (checkbox == null)
            {
                return;
            }
            // Only opens the dialog. Nothing is stored here.
            if (checkbox.IsChecked == true)
            {
                Components.Core.NobodyRemoteWindow NobodyWin = new Components.Core.NobodyRemoteWindow(this);//此处传this为刻意安排，实现居中。
                NobodyWin.ShowDialog();
            }
        }
        private void tbRemoteCode_LostFocus(object sender, RoutedEventArgs e)
        {
            // Placeholder handling: leaving the box blank brings back the SetRemoteCode text, and
            // gaining focus clears that text. CheckCode can then tell the placeholder from a real
            // code.
            if (tbRemoteCode.Text.Trim() == "")
            {
                tbRemoteCode.Text = TryFindResource("SetRemoteCode") as string;
            }
        }

        private void tbRemoteCode_GotFocus(object sender, RoutedEventArgs e)
        {
            if (tbRemoteCode.Text.Trim() == (TryFindResource("SetRemoteCode") as string))
            {
                tbRemoteCode.Text = "";
            }
        }

        private bool CheckCode(string code)
        {
            // Collects a message for every rule that fails into the shared sbr builder. For
            // example, "" adds RemoteCodeIsNull and RemoteCodeThen4, "abc" adds only the length
            // message, and "abcd" passes. Callers pass trimmed text.
            sbr.Clear();
            bool tag = true;

            if (code == (TryFindResource("SetRemoteCode") as string))
            {
                sbr.Append(TryFindResource("RemoteCodeIsNull") as string);
                tag = false;
            }

            if (string.IsNullOrWhiteSpace(code))
            {
                sbr.Append(TryFindResource("RemoteCodeIsNull") as string);
                tag = false;
            }

            if (code.Length < 4)
            {
                sbr.Append(TryFindResource("RemoteCodeThen4") as string);
                tag = false;
            }

            return tag;
        }


        /// <summary>
        /// Holds CheckCode's messages for WindowBase_Closing to show. It is cleared at the start of
        /// each check.
        /// </summary>
        StringBuilder sbr = new StringBuilder();
        private void WindowBase_Closing(object sender, CancelEventArgs e)
        {
            // Unattended remote on with an invalid code cancels closing only when the message box
            // returns OK. Any other result lets the window close, leaving IsNoBody and RemoteCode
            // as they were and isNobody null.
            bool? isNobody = null;
            if (chkNobody.IsChecked == true)
            {
                if (!CheckCode(tbRemoteCode.Text.Trim()))
                {
                    if (ScpMessageBox.Show(sbr.ToString(), MessageBoxImage.Information) == MessageBoxResult.OK)
                    {
                        e.Cancel = true;
                        return;
                    }
                }
                else
                {
                    // A valid code saves IsNoBody, the trimmed code and an operation log entry.
                    // Turning remote off clears both saved values.
                    _config.IsNoBody = true;
                    _config.RemoteCode = tbRemoteCode.Text.Trim();
                    isNobody = true;
                    RecordLogWriteHelper.AddOperationLog("Remote", OperateType.Remote.ToString(), "Chat", null, true);
                }
            }
            else
            {
                _config.IsNoBody = false;
                _config.RemoteCode = "";
                isNobody = false;
            }

            // On every close that is not cancelled, config is written and the device mapping
            // updated with isNobody.
            ShellConfigSrv.Write(_config);
            LANTAVO.Desktop.RestfulService.AioItms.UserAiopsDeviceHelper.WriteUserAiopsDeviceMapping(true, isNobody,
                LOG_NAME);
        }
        #endregion
    }
}
