/*
 * Hosts a WPF window that lists a customer's issues. It picks its starting tab and tree item from
 * command-line pairs, and other processes can change that choice later by sending a WM_COPYDATA
 * message. The constructor loads language resources and reads the session's user id, token and
 * service code. It then parses the launch arguments into state fields, shows or hides tree items
 * by service area, and resizes controls by language. When the window loads, it derives the page
 * size from its height and, for type P only, fills the product and service-region filter combo
 * boxes through synchronous service calls. The launch path and the message path use nearly the
 * same selection priority, so a new flag has to be handled in both, and closing the window shuts
 * the whole application down.
 */
using LANTAVO.Common;
using LANTAVO.Common.Command;
using LANTAVO.Common.NativeMethods;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Resources;
using WinForm = System.Windows.Forms;
using System.Resources;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Domain.Model;
using LANTAVO.Desktop.ExportExcel;
using System.Diagnostics;
using LANTAVO.Desktop.Components.IM;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Evaluation;
using LANTAVO.Desktop.RestfulService.Evaluation.Model;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.RestfulService.Issue.Model;
using System.Net;
using System.Linq.Expressions;
using LANTAVO.Desktop.Components.Common;
using LANTAVO.Desktop.Core.Services.Process;
using System.Security.Policy;
using RestSharp;

namespace LANTAVO.Desktop.Client.IssueView
{
    public partial class MainWindow : WindowBase
    {
        #region Constants
        /// <summary>
        /// Log category passed as the first argument to every LogHelper call in this window.
        /// </summary>
        private const string LOG_NAME = "IssueViewer";
        private const string OPERATION_EXE = "LANTAVO.Desktop.Client.Operation.exe";
        #endregion Constants

        #region 私有变量
        /// <summary>
        /// Parsed from the "ty" launch argument. When the key is absent or its value does not
        /// parse, the field holds the enum's default value. Only IssueType.P shows the issue tab,
        /// builds the filter combo boxes and reacts to argument messages.
        /// </summary>
        private IssueType _issueType;
        private IIssueService _issueService;
        private IShellConfigService _shellconfigService;
        private ShellConfig _shellConfig;

        /// <summary>
        /// Copied from UserSession.Current in the constructor. The token is passed to the
        /// service-region lookup and to the agent check.
        /// </summary>
        private string _userId = "";
        private string _accessToken = "";

        /// <summary>
        /// Paging state: _page is the current page and _sumPage the page count, and both start at
        /// 1.
        /// </summary>
        private int _page = 1;
        private int _sumPage = 1;
        /// <summary>
        /// Rows per page. WindowBase_Loaded replaces the default of 10 with a value derived from
        /// the window height.
        /// </summary>
        private int _size = 10;
        /// <summary>
        /// Flags taken from the "st" and "we" arguments and compared against "Y" or "N". Either can
        /// become null when its key is missing, because TryGetValue writes null on a miss, and a
        /// null flag simply fails every comparison.
        /// </summary>
        private string _status = "";
        private string _waitingEvaluated = "";

        /// <summary>
        /// Flags from the "lm", "usf" and "uaf" arguments, acted on only in the TW area.
        /// </summary>
        private string _leaveMessage = "";
        /// <summary>
        /// Set to "Y" only when the leave-message item is selected from arguments. It is cleared to
        /// "" before each evaluation of the arguments.
        /// </summary>
        private string _isTurnToLeaveMessageByOtherPage = "";
        private string _updateSystemFile = "";
        private string _updateAuthFile = "";

        /// <summary>
        /// From the "uc" argument; "Y" selects the collected-issues item when no flag of higher
        /// priority applies.
        /// </summary>
        private string _userCollect = "";

        private CustomerServiceInfo _customerServiceInfo;
        private IEvaluationService _evaluationService;

        private List<OrderByItem> OrderByItemList = new List<OrderByItem>();

        private OrderByItem orderByItem = new OrderByItem();

        private List<SearchByItem> SearchByItemList = new List<SearchByItem>();

        private SearchByItem searchByItem;

        private ExcelOperation ExcelOperation = new ExcelOperation();

        private string saveFilePath = "";

        private int _IssueCount;

        /// <summary>
        /// InitializeComboboxItems enables cancellation and progress reporting on this worker and
        /// attaches its DoWork, completion and progress handlers.
        /// </summary>
        private BackgroundWorker _backgroundWorker=new BackgroundWorker();

        private Progress Progress;

        private string _startDate = "";
        private string _endDate = "";
        private string _product = "";
        private string _serviceRegion = "";

        private string _agent = "";
        private string _serviceCode = "";

        /// <summary>
        /// True when the customer's product list holds any of four specific product codes. It
        /// decides whether the waiting and returned items are shown.
        /// </summary>
        bool existTProduct = false;

        /// <summary>
        /// 強制新案件收集完成對話框
        /// </summary>
        private IssueUpdateFileListWindow issueUpdateFileListWindow;

        /// <summary>
        /// 強制更新驗證檔下載完成對話框
        /// </summary>
        private IssueAuthInstallListWindow issueAuthInstallListWindow;

        /// <summary>
        /// 案件詳細資料 Frame
        /// </summary>
        private IssueDetailWindow issueDetailWindow;

        /// <summary>
        /// window hwnd
        /// </summary>
        private IntPtr m_Hwnd;

        /// <summary>
        /// Obtained once in the constructor from EsCloudDateTimeService.Instence().
        /// </summary>
        private EsCloudDateTimeService _esCloudDateTimeSrv;

        #endregion

        #region 私有屬性
        private ISubProcessService _subProcessSrv;
        /// <summary>
        /// Takes SubProcessService.Instance on first access and returns the cached reference on
        /// every later access.
        /// </summary>
        private ISubProcessService SubProcessSrv
        {
            get
            {
                if (_subProcessSrv == null)
                {
                    _subProcessSrv = LANTAVO.Desktop.Core.Services.Process.SubProcessService.Instance;
                }
                return _subProcessSrv;
            }
        }

        private IDictionary<string, BrowserInfo> _dicMarketBrowser;
        /// <summary>
        /// Built on first access with four entries, each mapping a browser key to a BrowserInfo
        /// that holds a version and a short name. Later accesses return the same dictionary.
        /// </summary>
        private IDictionary<string, BrowserInfo> DicMarketBrowser
        {
            get
            {
                if (_dicMarketBrowser == null)
                {
                    _dicMarketBrowser = new Dictionary<string, BrowserInfo>();
                    _dicMarketBrowser.Add("Google Chrome", new BrowserInfo(new Version("49.0"), "Chrome"));
                    _dicMarketBrowser.Add("Microsoft Edge", new BrowserInfo(new Version("42.0"), "Edge"));
                    _dicMarketBrowser.Add("FIREFOX", new BrowserInfo(new Version("52.9"), "FireFox"));
                    _dicMarketBrowser.Add("OperaStable", new BrowserInfo(new Version("36.0"), "Opera"));
                }
                return _dicMarketBrowser;
            }
        }
        #endregion

        #region Initialize
        /// <summary>
        /// Works in a fixed order: language and culture first, then the markup, then session data
        /// and arguments, then services, then item selection and visibility, and finally
        /// language-specific sizing.
        /// </summary>
        public MainWindow()
        {
            UserSession userSession = UserSession.Current;
            string lang = userSession.Language;
            // Loads localized resources for each listed assembly and switches the thread culture
            // before InitializeComponent, so the markup is built with the chosen language already
            // in place.
            LoadLanguageHelper.TryLoadCurrentLanguage(lang, new string[]
            {
                "LANTAVO.Desktop.RestfulService"
                 , "LANTAVO.Desktop.WPF.Utility"
                 , "LANTAVO.Desktop.Core"
                 , "LANTAVO.Desktop.Components.Core"
                 , "LANTAVO.Desktop.Components.IM"
                 , "LANTAVO.Desktop.ExportExcel"
                 , "LANTAVO.Desktop.Client.IssueView"
                 , "LANTAVO.Desktop.Components.Common"
            }
            );
            LoadLanguageHelper.TryChangeThreadCulture(lang);
            this.InitializeComponent();
            this._userId = userSession.UserId;
            this._accessToken = userSession.AccessToken;
            this._serviceCode = userSession.ServiceCode;
            this._isTurnToLeaveMessageByOtherPage = "";
            // App.My_CommandArg holds the launch arguments. With none, every flag keeps its
            // initial "" and the issue type keeps its default.
            CommandArgs agrs = App.My_CommandArg;
            if (agrs != null)
            {
                Dictionary<string, string> args = agrs.ArgPairs;
                if (args.Count > 0)
                {
                    String TypeValue;
                    if (args.TryGetValue("ty", out TypeValue))
                    {
                        // On a failed parse Enum.TryParse still writes the enum's default value
                        // into the field.
                        Enum.TryParse(TypeValue, out this._issueType);
                    }
                    // A missing "st" key stores null in _status, not "".
                    args.TryGetValue("st", out this._status);
                    this._waitingEvaluated = "";
                    // The "" assignments before each TryGetValue are overwritten either way: a
                    // found key stores its value and a missing key stores null.
                    args.TryGetValue("we", out this._waitingEvaluated);

                    this._leaveMessage = "";
                    this._isTurnToLeaveMessageByOtherPage = "";
                    args.TryGetValue("lm", out this._leaveMessage);

                    this._updateSystemFile = "";
                    args.TryGetValue("usf", out this._updateSystemFile);

                    this._updateAuthFile = "";
                    args.TryGetValue("uaf", out this._updateAuthFile);

                    this._userCollect = "";
                    args.TryGetValue("uc", out this._userCollect);
                }
            }

            this._esCloudDateTimeSrv = EsCloudDateTimeService.Instence();

            this._issueService = new IssueService();
            {
                this._shellconfigService = new ShellConfigService();
                this._shellConfig = this._shellconfigService.Read();
            }

            this._evaluationService = new EvaluationService();

            // For type P the issue tab is shown and one tree item is picked by priority. The order
            // is leave message, update system file and update auth file (TW area only), then the
            // closed or waiting-evaluated item for "st" = Y, then collected issues, then
            // processing for "st" = N, and otherwise all issues. Example: "st" = Y with "we" = Y
            // outside the CN area selects the waiting-evaluated item, while the same pair in the
            // CN area selects the closed item.
            if(this._issueType == IssueType.P)
            {
                this.tabIssue.Visibility = Visibility.Visible;

                this.tabUpdateRequest.Visibility = Visibility.Collapsed;

                this.tabControl.SelectedIndex = 0;

                if (UserSession.Current.IsTWArea && this._leaveMessage == "Y")
                {
                    // Records that the leave-message item was reached through launch arguments.
                    this._isTurnToLeaveMessageByOtherPage = "Y";
                    this.itmLeaveMessage.IsSelected = true;
                }
                else if (UserSession.Current.IsTWArea && this._updateSystemFile == "Y")
                {
                    this.itmUpdateSystemFile.IsSelected = true;
                }
                else if (UserSession.Current.IsTWArea && this._updateAuthFile == "Y")
                {
                    this.itmUpdateAuthFile.IsSelected = true;
                }
                else if (this._status == "Y")
                {
                    if (!UserSession.Current.IsCNArea && this._waitingEvaluated == "Y")
                    {
                        this.itmWaitEvaluatedIssues.IsSelected = true;
                    }
                    else
                    {
                        this.itmClosedIssues.IsSelected = true;
                    }
                }
                else if (this._userCollect == "Y")
                {
                    this.itmCollectIssues.IsSelected = true;
                }
                else if (this._status == "N")
                {
                    this.itmProcessingIssues.IsSelected = true;
                }
                else
                {
                    this.itmAllIssues.IsSelected = true;
                }
            }
            else
            {
                // Any other issue type shows only the update-request tab and always starts on its
                // all-issues item.
                this.tabIssue.Visibility = Visibility.Collapsed;

                this.tabUpdateRequest.Visibility = Visibility.Visible;

                this.tabControl.SelectedIndex = 1;

                this.itmAllIssuesUpdateRequest.IsSelected = true;
            }

            // These controls start hidden, and the area checks below show them again where they
            // apply.
            this.txbAgent.Visibility = Visibility.Collapsed;
            this.cmbAgentIssue.Visibility = Visibility.Collapsed;

            this.itmLeaveMessage.Visibility = Visibility.Collapsed;
            this.itmUpdateSystemFile.Visibility = Visibility.Collapsed;
            this.itmUpdateAuthFile.Visibility = Visibility.Collapsed;

            // The CN area uses the "ClosedIssue1" header and hides the waiting-evaluated item.
            // Agent controls appear only when the customer has product info and
            // IssueAgentHelper.CheckAgent accepts the customer service code with the current
            // token.
            if (userSession.IsCNArea)
            {
                itmClosedIssues.ItemHeader = this.TryFindResource("ClosedIssue1") as string;
                itmWaitEvaluatedIssues.Visibility = Visibility.Collapsed;

                if(userSession.CustomerBasicInfo != null
                    && userSession.CustomerBasicInfo.ProductInfo != null
                        && IssueAgentHelper.CheckAgent(userSession.CustomerBasicInfo.CustomerServiceCode, "", this._accessToken))
                {
                    this.txbAgent.Visibility = Visibility.Visible;
                    this.cmbAgentIssue.Visibility = Visibility.Visible;
                }
            }
            else
            {
                // Outside the CN area the history link and the evaluated item are hidden. The TW
                // area also shows the leave-message and the two update-file items.
                this.linkHistory.Visibility = Visibility.Collapsed;
                this.itmEvaluatedIssues.Visibility = Visibility.Collapsed;

                itmClosedIssues.ItemHeader = this.TryFindResource("ClosedIssue") as string;
                itmWaitEvaluatedIssues.Visibility = Visibility.Visible;

                if (userSession.IsTWArea)
                {
                    this.itmLeaveMessage.Visibility = Visibility.Visible;
                    this.itmUpdateSystemFile.Visibility = Visibility.Visible;
                    this.itmUpdateAuthFile.Visibility = Visibility.Visible;
                }
            }

            // Any language other than zh-CN or zh-TW widens the window to 1180 and widens the two
            // buttons, and vi-VN, th-TH and en-US also set the date combo width. An empty or
            // whitespace language falls into the Chinese sizing branch.
            if (!string.IsNullOrWhiteSpace(lang)
                && !"zh-CN".Equals(lang)
                && !"zh-TW".Equals(lang))
            {
                Width = 1180;
                btClearData.Width = 75;
                btnSearchData.Width = 70;
                borAdvanced.Margin = new Thickness(5, 0, 5, 0);
                txbDate.Margin = new Thickness(0, 0, 0, 0);
                if ("vi-VN".Equals(lang))
                {
                    btClearData.Width = 95;
                    btnSearchData.Width = 80;
                    cmbSearchDateItems.Width = 165;
                }
                else if ("th-TH".Equals(lang))
                {
                    cmbSearchDateItems.Width = 125;
                }
                else if ("en-US".Equals(lang))
                {
                    cmbSearchDateItems.Width = 185;
                }
            }
            else
            {
                btClearData.Width = 65;
                btnSearchData.Width = 60;
            }
        }

        private void WindowBase_Loaded(object sender, RoutedEventArgs e)
        {
            // Registers this window as App.MainWindow once it has loaded.
            App.MainWindow = this;
            // The cast applies to the difference before the integer division. Example: a Height of
            // 680 gives (680 - 576) / 52 = 2, so 9 rows. A Height of 500 gives -76 / 52 = -1,
            // because integer division truncates toward zero, so 6 rows.
            this._size = 7 + (int)(this.Height - 576) / 52;
            // Only type P builds the filter combo boxes.
            if (this._issueType == IssueType.P)
            {
                this.InitializeComboboxItems();
            }
        }

        #endregion

        private void WindowBase_Closed(object sender,EventArgs e)
        {
            // Shutdown ends the whole application when this window closes, so any other window of
            // the process closes with it.
            Application.Current.Shutdown();
        }

        /// <summary>
        /// 句柄
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            // The hook is added after base.OnSourceInitialized, once the window handle exists. If
            // no HwndSource is found, no hook is added and WM_COPYDATA messages go unprocessed.
            base.OnSourceInitialized(e);
            //获取窗口句柄
            this.m_Hwnd = new WindowInteropHelper(this).Handle;
            //获取源
            var source = HwndSource.FromHwnd(this.m_Hwnd);
            if (source != null)
            {
                //添加处理程序
                source.AddHook(WndProc);
            }
        }

        private IntPtr WndProc(IntPtr hWnd, int msg, IntPtr wideParam, IntPtr longParam, ref bool handled)
        {
            // WM_COPYDATA lets other processes steer this window by sending it a
            // string. handled is never set and IntPtr.Zero is returned, so the message still
            // reaches the window's default processing.
            if(msg == User32.WM_COPYDATA)
            {
                // Reads the structure that the message's long parameter points to; its lpData
                // field carries the text that was sent.
                User32.CopyDataStruc cds = (User32.CopyDataStruc)System.Runtime.InteropServices.Marshal.PtrToStructure(longParam, typeof(User32.CopyDataStruc));
                String newAddCommand = cds.lpData;
                if (!String.IsNullOrWhiteSpace(newAddCommand))
                {
                    // Text that contains "authinstall", "restart" or "updateservice" anywhere is
                    // passed whole to ServiceCloudAdapterReturn and is not parsed as arguments.
                    if(cds.lpData.IndexOf("authinstall") > -1 || cds.lpData.IndexOf("restart") > -1 || cds.lpData.IndexOf("updateservice") > -1)
                    {
                        this.ServiceCloudAdapterReturn(cds.lpData);
                    }
                    else
                    {
                        // Any other text is split on single spaces and parsed as command-line
                        // pairs, so a value that contains a space is broken into separate tokens.
                        CommandArgs agrs = CommandLine.Parse(newAddCommand.Split(' '));
                        if (agrs != null)
                        {
                            Dictionary<string, string> args = agrs.ArgPairs;
                            if (args.Count > 0)
                            {
                                String status;

                                // Messages are acted on only for type P. When "st" is present, the
                                // flags are read again and an item is chosen by the launch
                                // priority, except that the collected-issues check is left out.
                                if (this._issueType == IssueType.P
                                    && args.TryGetValue("st", out status))
                                {
                                    this._status = status;
                                    String waitingEvaluated = "";
                                    args.TryGetValue("we", out waitingEvaluated);
                                    this._waitingEvaluated = waitingEvaluated;

                                    String leaveMessage = "";
                                    this._isTurnToLeaveMessageByOtherPage = "";
                                    args.TryGetValue("lm", out leaveMessage);
                                    this._leaveMessage = leaveMessage;

                                    String updateSystemFile = "";
                                    args.TryGetValue("usf", out updateSystemFile);
                                    this._updateSystemFile = updateSystemFile;

                                    String updateAuthFile = "";
                                    args.TryGetValue("uaf", out updateAuthFile);
                                    this._updateAuthFile = updateAuthFile;

                                    if (UserSession.Current.IsTWArea && leaveMessage == "Y")
                                    {
                                        this.itmLeaveMessage.IsSelected = true;
                                        this._isTurnToLeaveMessageByOtherPage = "Y";
                                    }
                                    else if ((UserSession.Current.IsTWArea && updateSystemFile == "Y"))
                                    {
                                        this.itmUpdateSystemFile.IsSelected = true;
                                    }
                                    else if (UserSession.Current.IsTWArea && updateAuthFile == "Y")
                                    {
                                        this.itmUpdateAuthFile.IsSelected = true;
                                    }
                                    else if (status == "Y")
                                    {
                                        if (!UserSession.Current.IsCNArea && waitingEvaluated == "Y")
                                        {
                                            this.itmWaitEvaluatedIssues.IsSelected = true;
                                        }
                                        else
                                        {
                                            this.itmClosedIssues.IsSelected = true;
                                        }
                                    }
                                    else if (status == "N")
                                    {
                                        this.itmProcessingIssues.IsSelected = true;
                                    }
                                    else
                                    {
                                        this.itmAllIssues.IsSelected = true;
                                    }
                                }
                                else if(this._issueType == IssueType.P)
                                {
                                    String leaveMessage = "";
                                    this._isTurnToLeaveMessageByOtherPage = "";
                                    args.TryGetValue("lm", out leaveMessage);
                                    this._leaveMessage = leaveMessage;

                                    String updateSystemFile = "";
                                    args.TryGetValue("usf", out updateSystemFile);
                                    this._updateSystemFile = updateSystemFile;

                                    String userCollect = "";
                                    args.TryGetValue("uc", out userCollect);

                                    if (UserSession.Current.IsTWArea
                                        && leaveMessage == "Y")
                                    {
                                        this._isTurnToLeaveMessageByOtherPage = "Y";
                                        this.itmLeaveMessage.IsSelected = true;
                                    }
                                    else if (UserSession.Current.IsTWArea
                                        && updateSystemFile == "Y")
                                    {
                                        this.itmUpdateSystemFile.IsSelected = true;
                                    }
                                    else if (userCollect == "Y")
                                    {
                                        this.itmCollectIssues.IsSelected = true;
                                    }
                                    else
                                    {
                                        this.itmAllIssues.IsSelected = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Returning zero without setting handled lets every message continue to the window's
            // normal processing.
            return IntPtr.Zero;
        }

        /// <summary>
        /// 案件 Item
        /// </summary>
        private void InitializeComboboxItems()
        {
            this._backgroundWorker.WorkerSupportsCancellation = true;
            this._backgroundWorker.WorkerReportsProgress = true;
            this._backgroundWorker.DoWork += new DoWorkEventHandler(DoWork);
            this._backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(AfterWork);
            this._backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(Worker_ProgressChanged);
            
            // The SelectionChanged handlers are attached before any item is added, and each combo
            // box is filled between its BeginInit and EndInit.
            this.cmbProduct.SelectionChanged += new SelectionChangedEventHandler(this.cmbProduct_SelectionChanged);
            this.cmbProduct.BeginInit();

            this.cmbServiceRegion.SelectionChanged += new SelectionChangedEventHandler(this.cmbServiceRegion_SelectionChanged);
            this.cmbServiceRegion.BeginInit();
            this.cmbSearchDateItems.BeginInit();

            // The advanced-search row starts collapsed at zero height.
            this.advenceRow.Height = new GridLength(0);

            this.SearchImage.Source = this.EmbeddedResourceToBitmapImage("LANTAVO.Desktop.Client.IssueView.Resources.ImageEnableIssueSearch.png");

            CustomerBasicInfo customerBasicInfo = UserSession.Current.CustomerBasicInfo;
            // Without customer info, the method returns after the worker and handlers are wired
            // but before any combo box is filled.
            if (customerBasicInfo == null)
            {
                return;
            }
            String customerServiceCode = customerBasicInfo.CustomerServiceCode;

            // An empty service code is only logged, and both service calls below still run with
            // it.
            if (String.IsNullOrWhiteSpace(customerServiceCode))
            {
                LogHelper.OperationLog(LOG_NAME, "Customer service code is empty.");
            }

            //cmbProduct
            {
                Task<IRestResponse<List<ProductInfo>>> getProductInfosTask = new CustomerProductService().GetProductInfos(customerBasicInfo.CustomerServiceCode, "");
                // Blocks the UI thread for up to the configured wait. A task that has not run to
                // completion by then is logged with its Exception, and its result is not used.
                getProductInfosTask.Wait(SystemConfigManager.Instance.SystemConfig.ApiWaitMillisecond);
                if (getProductInfosTask.Status == TaskStatus.RanToCompletion)
                {
                    IRestResponse<List<ProductInfo>> getProductInfosResponse = getProductInfosTask.Result;
                    if (getProductInfosResponse != null)
                    {
                        // Only HTTP 200 fills the list, and any other status logs the response's
                        // ErrorException. A null response adds nothing and logs nothing.
                        if(getProductInfosResponse.StatusCode == HttpStatusCode.OK)
                        {
                            List<ProductInfo> productInfos = getProductInfosResponse.Data;
                            if(productInfos != null)
                            {
                                // Any one of the four product codes sets existTProduct.
                                this.existTProduct = productInfos.Exists(x => x.ProductCode == "06") || productInfos.Exists(x => x.ProductCode == "100") || productInfos.Exists(x => x.ProductCode == "164") || productInfos.Exists(x => x.ProductCode == "194");
                                ItemCollection itemCollection = cmbProduct.Items;
                                foreach (ProductInfo productInfo in productInfos)
                                {
                                    // Each item shows the product category and keeps the whole
                                    // ProductInfo in Tag.
                                    ComboBoxItem item = new ComboBoxItem() { Content = productInfo.ProductCategory, Tag = productInfo, Style = FindResource("StyleComboBoxItem") as Style };
                                    itemCollection.Add(item);
                                }
                            }
                            else
                            {
                                LogHelper.OperationLog(LOG_NAME, "Products is empty." + customerBasicInfo);
                            }
                        }
                        else
                        {
                            LogHelper.ExceptionLog(LOG_NAME, "Can't initialize products." + customerServiceCode, getProductInfosResponse.ErrorException);
                        }
                    }
                }
                else
                {
                    LogHelper.ExceptionLog(LOG_NAME, "Can't initialize products." + customerServiceCode, getProductInfosTask.Exception);
                }
            }
            cmbProduct.EndInit();

            // The waiting and returned items are shown only for customers holding one of those
            // product codes.
            if (this.existTProduct)
            {
                this.itmWaitingIssues.Visibility = Visibility.Visible;
                this.itmReturnedIssues.Visibility = Visibility.Visible;
            }
            else
            {
                this.itmWaitingIssues.Visibility = Visibility.Collapsed;
                this.itmReturnedIssues.Visibility = Visibility.Collapsed;
            }

            //cmbServiceRegion
            {
                Task<IRestResponse<SimpleResponse>> getCustomerIssueServiceRegionInfosTask = _issueService.GetCustomerIssueServiceRegionInfos(customerBasicInfo.CustomerServiceCode, this._accessToken);
                // Uses the same blocking wait and timeout as the product call above.
                getCustomerIssueServiceRegionInfosTask.Wait(SystemConfigManager.Instance.SystemConfig.ApiWaitMillisecond);
                if (getCustomerIssueServiceRegionInfosTask.Status == TaskStatus.RanToCompletion)
                {
                    IRestResponse<SimpleResponse> getCustomerIssueServiceRegionInfosResponse = getCustomerIssueServiceRegionInfosTask.Result;
                    if (getCustomerIssueServiceRegionInfosResponse != null)
                    {
                        if(getCustomerIssueServiceRegionInfosResponse.Data != null)
                        {
                            SimpleResponse simpleResponse = getCustomerIssueServiceRegionInfosResponse.Data;
                            // Code "0" marks success, and Data is then a comma-separated list of
                            // region codes. An empty string adds no items. Example: "X,Y" adds two
                            // items, tagged "X" and "Y".
                            if(String.Equals(simpleResponse.Code, "0"))
                            {
                                if (!"".Equals(simpleResponse.Data))
                                {
                                    ItemCollection itemCollection = cmbServiceRegion.Items;
                                    foreach (String serviceRegion in simpleResponse.Data.Split(','))
                                    {
                                        // The display text is the resource found under the region
                                        // code, or the code itself when no such resource exists.
                                        // Tag keeps the raw code.
                                        ComboBoxItem item = new ComboBoxItem() { Content = (this.TryFindResource(serviceRegion) ?? serviceRegion).ToString(), Tag = serviceRegion, Style = FindResource("StyleComboBoxItem") as Style };
                                        itemCollection.Add(item);
                                    }
                                }
                            }
                            else
                            {
                                // Any code other than "0" logs the response's ErrMsg and adds no
                                // items.
                                LogHelper.ExceptionLog(LOG_NAME, "select customer issue serviceRegion is error." + customerServiceCode, simpleResponse.ErrMsg);
                            }
                        }
                        else
                        {
                            LogHelper.ExceptionLog(LOG_NAME, "Can't initialize serviceRegion." + customerServiceCode, getCustomerIssueServiceRegionInfosResponse.ErrorException);
                        }
                    }
                }
                else
                {
                    LogHelper.ExceptionLog(LOG_NAME, "Can't initialize serviceRegion." + customerServiceCode, getCustomerIssueServiceRegionInfosTask.Exception);
                }
            }
            cmbServiceRegion.EndInit();
        }

        /// <summary>
        /// Ignores the change while the list holds zero or one region. With two or more regions it
        /// calls TreeViewSelectedItemFunction.
        /// </summary>
        private void cmbServiceRegion_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.cmbServiceRegion.Items.Count <= 1)
            {
                return;
            }
            this.TreeViewSelectedItemFunction();
        }
    }
}
