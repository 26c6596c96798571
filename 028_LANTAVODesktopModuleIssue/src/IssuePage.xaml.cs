/*
 * Drives an issue dashboard page in WPF. The constructor copies the session identity from
 * ApplicationContext, sizes labels for the current language and sets button visibility by region.
 * It then starts a background issue-count request, shows an agent quota bar, and asks for product
 * settings and robot-service info to decide whether the submit control stays visible. Clicking
 * submit runs a chain of checks and then launches the issue client from the Shared folder,
 * refreshing counts when that client exits. The other clicks launch the issue viewer with filter
 * flags. Network results arrive in callbacks and reach the UI through the Dispatcher, and shared
 * bool flags carry state between those callbacks.
 */
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Services.Process;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.Domain.Model;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Account.Implement;
using LANTAVO.Desktop.RestfulService.Account.Model;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.RestfulService.Issue.Model;
using LANTAVO.Desktop.RestfulService.Record;
using LANTAVO.Desktop.WPF.Utility;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WPFUtilityControl = LANTAVO.Desktop.WPF.Utility;

namespace LANTAVO.Desktop.Module.Issue
{
    /// <summary>
    /// IssuePage.xaml 的交互逻辑
    /// </summary>
    public partial class IssuePage : Page
    {
        /// <summary>
        /// Created in the constructor before the first count request. It serves both the blocking
        /// count helpers and the background request in GetIssueCountAsync.
        /// </summary>
        private IIssueService _issueService = null;

        #region 内部变量
        /// <summary>
        /// 等待锁定
        /// </summary>
        private static readonly object writeLock = new object();
        /// <summary>
        /// Both client executables are resolved inside this folder under the application base
        /// directory, which also serves as the issue client's working directory.
        /// </summary>
        private const string SHARED_FOLDER_NAME = "Shared";
        /// <summary>
        /// The issue client is started from the submit control with an exit handler attached, so
        /// closing it triggers a fresh count request.
        /// </summary>
        private const string ISSUE_EXE = "LANTAVO.Desktop.Client.Issue.exe";
        /// <summary>
        /// The viewer is started from the count labels and buttons. No exit handler is attached, so
        /// closing the viewer does not refresh counts.
        /// </summary>
        private const string ISSUE_VIEWER_EXE = "LANTAVO.Desktop.Client.IssueView.exe";
        /// <summary>
        /// Used as the source name for log entries and for the operation records written before
        /// each launch.
        /// </summary>
        private const string LOG_NAME = "IssuePage";

        /// <summary>
        /// 子进程接口
        /// </summary>
        private ISubProcessService _subProcessSrv;

        /// <summary>
        /// Fetches the SubProcessService singleton on first use and keeps it in _subProcessSrv.
        /// Both launch paths go through this property.
        /// </summary>
        private ISubProcessService SubProcessSrv
        {
            get
            {
                if (this._subProcessSrv == null)
                {
                    this._subProcessSrv = SubProcessService.Instance;
                }

                return this._subProcessSrv;
            }
        }
        /// <summary>
        /// These six strings are a snapshot taken in the constructor. Later changes to
        /// ApplicationContext are not seen by this page, because the count requests, the agent
        /// lookup and both command lines use these copies. An empty _userId makes every count
        /// helper return zeros without calling the service.
        /// </summary>
        private string _userId = "";
        private string _accessToken = "";
        private string _userName = "";
        private string _serviceRegion = "";
        private string _productCode = "";
        private string _serviceCode = "";

        /// <summary>
        /// Used only for the contact-expiry check that CButton_Click runs for product code "15".
        /// </summary>
        private ICustomerService _customerService = null;

        /// <summary>
        /// Set by GetProductSetting's callback for the current product code. It is read by
        /// CheckCustomerServiceVisible, together with the flags below, to decide whether the submit
        /// control is collapsed.
        /// </summary>
        private bool _isMergeSmartIssue = false;
        /// <summary>
        /// Copied from the service staff response (HasRobotTextService) before the
        /// submit-visibility rules are evaluated.
        /// </summary>
        private bool _isShowRobot = false;
        /// <summary>
        /// Set by CheckCallMe. Outside the CN area, true adds "-callme Y" to the issue client's
        /// arguments, and true also prevents the first hide rule in CheckCustomerServiceVisible.
        /// </summary>
        private bool _isCallMe = false;
        /// <summary>
        /// CheckCallMe only ever sets this to true, for contract states A, B, C or M, and never
        /// clears it. Once set, it stays true for the life of the page.
        /// </summary>
        private bool _isInContract = false;
        /// <summary>
        /// CButton_Click reads this immediately after CheckCustomerContactExpired returns. It stays
        /// true unless the response handler or the error callback sets it to false.
        /// </summary>
        private bool isContact = true;

        #endregion

        public IssuePage()
        {
            // Must run first, because every step below touches named elements declared in the
            // XAML.
            InitializeComponent();

            ApplicationContext ac = ApplicationContext.Current;
            this._userId = ac.UserId;
            this._serviceRegion = ac.ServiceRegion;
            this._accessToken = ac.AccessToken;
            if (ac.UserBasicInfo != null)
            {
                this._userName = ac.UserBasicInfo.NickName;
            }
            if (ac.CustomerBasicInfo != null)
            {
                this._serviceCode = ac.CustomerBasicInfo.CustomerServiceCode;
                if (ac.CustomerBasicInfo.ProductInfo != null)
                {
                    this._productCode = ac.CustomerBasicInfo.ProductInfo.ProductCode;
                }
            }
            // Width rule for the three labels: an empty language, zh-CN or zh-TW gives 87; th-TH
            // gives 100; any other language gives 140. For example, "en-US" falls to the inner
            // else branch and gets 140.
            if (!string.IsNullOrWhiteSpace(LANTAVO.Desktop.Core.ApplicationContext.Current.Language) &&
                !"zh-CN".Equals(LANTAVO.Desktop.Core.ApplicationContext.Current.Language) &&
                !"zh-TW".Equals(LANTAVO.Desktop.Core.ApplicationContext.Current.Language))
            {
                if ("th-TH".Equals(LANTAVO.Desktop.Core.ApplicationContext.Current.Language))
                {
                    this.labInProcessIssue.Width = 100;
                    this.labSolvedIssue.Width = 100;
                    this.txtNeedEvaluate.Width = 100;
                }
                else
                {
                    this.labInProcessIssue.Width = 140;
                    this.labSolvedIssue.Width = 140;
                    this.txtNeedEvaluate.Width = 140;
                }
            }
            else
            {
                this.labInProcessIssue.Width = 87;
                this.labSolvedIssue.Width = 87;
                this.txtNeedEvaluate.Width = 87;
            }

            // Both services must exist before GetIssueCountAsync at the call below uses
            // _issueService.
            this._issueService = new IssueService();
            this._customerService = new CustomerService();

            isContact = true;
            // Region-based defaults for the three extra buttons. The count call that follows
            // resets them, as noted there.
            if (UserSession.Current.IsCNArea)
            {
                this.btnLeaveMessage.Visibility = Visibility.Collapsed;
                this.btnUpdateSystemFile.Visibility = Visibility.Collapsed;
                this.btnUpdateAuthFile.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.btnLeaveMessage.Visibility = Visibility.Visible;

                if (UserSession.Current.IsTWArea)
                {
                    this.btnUpdateSystemFile.Visibility = Visibility.Visible;
                    this.btnUpdateAuthFile.Visibility = Visibility.Visible;
                }
            }

            // On the UI thread, SetZeroCount runs synchronously through Dispatcher.Invoke. It
            // collapses the three buttons configured just above, and they reappear only if the
            // count response reports a positive count for them. The request itself continues in
            // the background, unless _userId is empty.
            this.GetIssueCountAsync();

            // Hidden up front, so only the agent callback below can reveal the quota bar.
            this.spProgressBar.Visibility = Visibility.Collapsed;
            // The agent quota is shown only in the CN area, with both codes present and CheckAgent
            // returning true. That check runs inline in the constructor, before the agent issue
            // data is requested.
            if (!string.IsNullOrEmpty(this._serviceCode)
                && !string.IsNullOrEmpty(this._productCode)
                && ac.IsCNArea
                && IssueAgentHelper.CheckAgent(_serviceCode, this._productCode, this._accessToken))
            {
                // The callback touches controls only inside Dispatcher.Invoke. A null result
                // returns at once and leaves the bar hidden.
                IssueAgentHelper.GetAgentSubmitIssue(_serviceCode, this._productCode, this._accessToken, agentIssue =>
                {
                    if (agentIssue == null)
                    {
                        return;
                    }
                    decimal useIssue = 0;
                    decimal limitIssue = 0;
                    decimal useRate = 0;
                    StringBuilder sbDesc = new StringBuilder();
                    // The bar stays collapsed when nothing has been used, and a zero quota is
                    // never divided into.
                    if (agentIssue.UsedCount > 0)
                    {
                        useIssue = agentIssue.UsedCount;
                        limitIssue = agentIssue.AgentLimitIssueCount;
                        // Worked example: UsedCount 30 and AgentIssueLimitIssueCount 120 give 30 /
                        // 120 * 100 = 25, which becomes the bar's Progress, and the text reads
                        // "30/120".
                        useRate = limitIssue != 0 ? (decimal)(useIssue / limitIssue * 100) : 0;
                        Dispatcher.Invoke(new Action(() =>
                        {
                            this.ctrlProgressBar.Progress = useRate;
                            this.spProgressBar.Visibility = Visibility.Visible;
                            txtProgressBar.Text = useIssue + "/" + limitIssue;

                            // With limit 120 and used 30, the tooltip is "120" plus the
                            // AgentIssueLimit1 text and a line break, then "30" plus the
                            // AgentIssueUsed1 text.
                            sbDesc.Append(limitIssue.ToString());
                            sbDesc.AppendLine(TryFindResource("AgentIssueLimit1") as string);
                            sbDesc.Append(useIssue.ToString());
                            sbDesc.Append(TryFindResource("AgentIssueUsed1") as string);
                            this.spProgressBar.ToolTip = sbDesc.ToString();
                        }));
                    }
                });

            }

            // Visible by default. CheckCustomerServiceVisible's handler may collapse it later.
            this.btnSubmitIssue.Visibility = Visibility.Visible;

            // Runs before the robot check so that _isCallMe and _isInContract are already set when
            // that check's handler reads them.
            CheckCallMe();
            // Product settings and robot info are requested only for a logged-in user. Otherwise
            // _isMergeSmartIssue and _isShowRobot stay false and the submit control stays visible.
            if (ac.IsLogin)
            {
                GetProductSetting();
                CheckCustomerServiceVisible(_userId, _accessToken, _productCode, _serviceRegion);
            }
        }

        /// <summary>
        /// Submit handler. The order is customer state, then call-me refresh, then allowed-product
        /// check, then (for product "15") contact expiry, then the operation record and the launch.
        /// Each failing step shows its own message and returns before anything is started.
        /// </summary>
        private void CButton_Click(object sender, RoutedEventArgs e)
        {
            ApplicationContext appContext = ApplicationContext.Current;
            // A non-blank result is a message explaining why the customer cannot proceed, and it
            // is shown as a warning.
            string state = appContext.CheckCustomerState(false);
            if (!string.IsNullOrWhiteSpace(state))
            {
                ScpMessageBox.Show(state, MessageBoxImage.Warning);
                return;
            }
            UserSession userSession = UserSession.Current;
            // Re-evaluated on every click, so the -callme argument built below follows the
            // session's current customer info.
            this.CheckCallMe();
            // The first call fetches the allowed product list synchronously through
            // CanSubmitIssueProductInfos, so this click can block for up to that property's wait
            // time.
            if (!CheckCurrentProductCanSubmitIssue())
            {
                return;
            }

            //合约产品检查服务联系期
            if ("15".Equals(appContext.CustomerBasicInfo.ProductInfo.ProductCode))
            {
                // The check runs synchronously, so isContact already holds its result when it is
                // tested on the next line.
                this.CheckCustomerContactExpired(appContext.CustomerBasicInfo.CustomerServiceCode, appContext.CustomerBasicInfo.ProductInfo.ProductCode);
                if (!isContact)
                {
                    return;
                }
            }
            // Written only after every check has passed, just before building the launch
            // arguments.
            RecordLogWriteHelper.AddOperationLog("Issue", OperateType.OpenModule.ToString(), LOG_NAME, null, true);

            // Each argument is skipped when its value is blank. For example, user "u1", token "t1"
            // and a call-me product outside CN give " -u u1 -at t1 ... -callme Y", with phone,
            // email and category inserted in between when present.
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(this._userId))
            {
                sb.Append(" -u ");
                sb.Append(this._userId);
            }
            if (!string.IsNullOrWhiteSpace(this._accessToken))
            {
                sb.Append(" -at ");
                sb.Append(this._accessToken);
            }
            var user = appContext.UserBasicInfo;
            if (user != null)
            {
                var nickname = user.NickName;
                var mobile = user.Cellphone;
                var email = user.Mail;
                if (!string.IsNullOrWhiteSpace(mobile))
                {
                    sb.Append(" -phone ");
                    sb.Append(mobile);
                }
                if (!string.IsNullOrWhiteSpace(email))
                {
                    sb.Append(" -email ");
                    sb.Append(email);
                }
                // The category flag depends on a non-blank product code but passes ProductCategory
                // as its value. It is only added when UserBasicInfo is present.
                var prod = appContext.CustomerBasicInfo.ProductInfo;
                if (!string.IsNullOrWhiteSpace(prod.ProductCode))
                {
                    sb.Append(" -ProductCategory ");
                    sb.Append(prod.ProductCategory);
                }
            }
            // The call-me argument is only ever sent outside the CN area, matching CheckCallMe's
            // early return for CN.
            if (!UserSession.Current.IsCNArea)
            {
                if (_isCallMe)
                {
                    sb.Append(" -callme ");
                    sb.Append("Y");
                }
            }

            // The Shared folder is used both to locate the executable and as its working
            // directory.
            string commonPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SHARED_FOLDER_NAME);
            string issueExePath = Path.Combine(commonPath, ISSUE_EXE);

            string errMsg;
            // IssueSubProcess_Exited is registered so that counts refresh when the client closes.
            // If the launch fails, OpenWithParams supplies the message shown to the user.
            if (!SubProcessSrv.OpenWithParams(issueExePath, sb.ToString(), commonPath, out errMsg, new EventHandler(IssueSubProcess_Exited)))
            {
                ScpMessageBox.Show(errMsg, MessageBoxImage.Error);
                return;
            }
        }

        /// <summary>
        /// Outside CN, the customer's contract state is checked first: A, B, C or M marks the
        /// customer in contract and disables call-me. Otherwise the upper-cased product code is
        /// matched, so "pos" becomes "POS" and enables call-me, while "05" leaves it false. The
        /// contract-state match is case-sensitive.
        /// </summary>
        private void CheckCallMe()
        {
            UserSession userSession = UserSession.Current;
            if (userSession.IsCNArea) return;
            List<string> noCallMe = new List<string>();
            noCallMe.Add("A");
            noCallMe.Add("B");
            noCallMe.Add("C");
            noCallMe.Add("M");
            List<string> callMe = new List<string>();
            callMe.Add("02");//交换机
            callMe.Add("10");//软电话
            callMe.Add("61");//无线分机
            callMe.Add("POS");//单稳型测试设备
            CustomerBasicInfo csInfo = userSession.CustomerBasicInfo;
            if (noCallMe.Contains(csInfo.ContractState))
            {
                this._isInContract = true;
                this._isCallMe = false;
                return;
            }
            if (callMe.Contains(csInfo.ProductInfo.ProductCode.ToUpper()))
            {
                this._isCallMe = true;
                return;
            }
            this._isCallMe = false;
        }

        /// <summary>
        /// 检查客户和经销商的联系关系
        /// </summary>
        /// <param name="serviceCode">客户服务编码</param>
        /// <param name="productCode">产品代码</param>
        private void CheckCustomerContactExpired(string serviceCode, string productCode)
        {
            // Runs through ExecuteSynch(true), and the caller reads isContact straight afterwards,
            // so the result must come from CustomerContactExpiredResponseHandler or from the Error
            // callback before this returns. A request error sets isContact false and shows
            // CheckContactFail.
            new AsyncRequestExecuter<ServiceStaffContactResponse>()
                .ConfigureRequest(_customerService.CheckCustomerContactExpired(serviceCode, productCode))
                .UseResponseHander(CustomerContactExpiredResponseHandler)
                .Error(res =>
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "Check Customer Contact Expired fail!", res.ErrorMessage);
                        isContact = false;
                        ScpMessageBox.Show(TryFindResource("CheckContactFail") as string, MessageBoxImage.Error);
                    }));
                })
                .ExecuteSynch(true);
        }
        /// <summary>
        /// 检查客户和经销商的联系关系
        /// </summary>
        /// <param name="response"></param>
        private void CustomerContactExpiredResponseHandler(ServiceStaffContactResponse response)
        {
            // With Code "0", Data "Contact" sets true and Data "Expired" sets false and shows a
            // notice. Code "0" with any other Data changes nothing, so isContact keeps its
            // previous value. A null response or any other code sets false and shows
            // CheckContactFail.
            Dispatcher.Invoke(new Action(() =>
            {
                if (response != null && response.Code == "0")
                {
                    //Data字段说明
                    //Contact-有联系
                    //Expired-过期
                    if ("Contact".Equals(response.Data))
                    {
                        isContact = true;
                        LogHelper.OperationLog(LOG_NAME, "Customer is Contact.");
                        return;
                    }
                    else if ("Expired".Equals(response.Data))
                    {
                        isContact = false;
                        LogHelper.OperationLog(LOG_NAME, "Customer is Expired.");
                        if (response.salesmanContact == null)
                        {
                            ScpMessageBox.Show(TryFindResource("ExpiredMessage01") as string, MessageBoxImage.Information);
                        }
                        else
                        {
                            // The salesman's name and phone are appended to the expiry notice only
                            // when both are non-null. Otherwise only ExpiredMessage01 is shown, as
                            // an information box rather than a warning.
                            if (response.salesmanContact.Name == null || response.salesmanContact.Phone == null)
                            {
                                ScpMessageBox.Show(TryFindResource("ExpiredMessage01") as string, MessageBoxImage.Information);
                            }
                            else
                            {
                                ScpMessageBox.Show(TryFindResource("ExpiredMessage01") as string + "\n" + TryFindResource("ExpiredMessage02") + response.salesmanContact.Name + " \n"
                                    + TryFindResource("ExpiredMessage03") + response.salesmanContact.Phone, MessageBoxImage.Warning);
                            }
                        }
                        return;
                    }
                }
                else
                {
                    // This branch only chooses what to log. Both cases then block submission the
                    // same way.
                    if (response == null)
                    {
                        LogHelper.ExceptionLog("ProfilePage", "Check Customer Contact Expired Fail. response is null", "");
                    }
                    else
                    {
                        LogHelper.ExceptionLog("ProfilePage", "Check Customer Contact Expired Fail. code is " + response.Code, response.ErrMsg);
                    }
                    isContact = false;
                    ScpMessageBox.Show(TryFindResource("CheckContactFail") as string, MessageBoxImage.Error);
                }
            }));
        }

        /// <summary>
        /// Refreshing here lets the counts reflect issues submitted in the client. The handler then
        /// detaches itself from the Process, and a sender that is not a Process only triggers the
        /// refresh.
        /// </summary>
        private void IssueSubProcess_Exited(object sender, EventArgs e)
        {
            this.GetIssueCountAsync();

            Process process = sender as Process;
            if (process == null)
            {
                return;
            }
            process.Exited -= IssueSubProcess_Exited;
        }

        /// <summary>
        /// 当前服务编码可看产品列表
        /// </summary>
        private List<ProductInfo> _canSubmitIssueProductInfos = null;
        /// <summary>
        /// Lazily loaded list of products allowed to submit issues. A value is stored only when a
        /// load succeeds. Every failure is logged and leaves the field null, so the next access
        /// tries again. A blank ServiceCode returns null without a request.
        /// </summary>
        private List<ProductInfo> CanSubmitIssueProductInfos
        {
            get
            {
                if (_canSubmitIssueProductInfos == null)
                {
                    string serviceCode = UserSession.Current.ServiceCode;
                    if (!string.IsNullOrWhiteSpace(serviceCode))
                    {
                        try
                        {
                            if (UserSession.Current.IsCNArea)
                            {
                                var prodTask = new LANTAVO.Desktop.RestfulService.Account.CustomerProductService().GetProductInfos(serviceCode, "");
                                // CN waits a fixed 5000 ms. A task that has not completed, has
                                // faulted or has no data throws, and the catch below handles it.
                                prodTask.Wait(5000);
                                if (prodTask.IsCompleted && prodTask.Exception == null && prodTask.Result != null && prodTask.Result.Data != null)
                                {
                                    _canSubmitIssueProductInfos = prodTask.Result.Data;
                                }
                                else
                                {
                                    throw new Exception("Response data is empty!!");
                                }
                            }
                            else
                            {
                                // Outside CN, only products carrying permission "F" are requested,
                                // with the wait taken from ApiWaitMillisecond. If the task has not
                                // reached RanToCompletion in time, nothing is thrown and the cache
                                // stays null.
                                var prodTask = new LANTAVO.Desktop.RestfulService.Account.CustomerProductService().GetProductInfosByPermission(serviceCode, new string[] { "F" }, "");
                                prodTask.Wait(SystemConfigManager.Instance.SystemConfig.ApiWaitMillisecond);
                                if (prodTask.Status == TaskStatus.RanToCompletion)
                                {
                                    var prodTaskResult = prodTask.Result;
                                    if (prodTaskResult != null)
                                    {
                                        // A non-OK HTTP status rethrows the response's
                                        // ErrorException, and a Code other than "0" throws with
                                        // ErrMsg. Data is a JSON string that is deserialized into
                                        // the product list.
                                        if (prodTaskResult.StatusCode != HttpStatusCode.OK)
                                        {
                                            throw prodTaskResult.ErrorException;
                                        }
                                        var resp = prodTaskResult.Data;
                                        if (resp != null)
                                        {
                                            if (!resp.Code.Equals("0"))
                                            {
                                                throw new Exception(resp.ErrMsg);
                                            }
                                            string respData;
                                            if (!string.IsNullOrWhiteSpace(respData = resp.Data))
                                            {
                                                _canSubmitIssueProductInfos = JsonHelper.DeserializeJsonToList<ProductInfo>(respData);
                                            }
                                            else
                                            {
                                                throw new Exception("Response data is empty!!");
                                            }
                                        }
                                        else
                                        {
                                            throw new Exception("Response data is empty!");
                                        }
                                    }
                                    else
                                    {
                                        throw new Exception("Not get response!");
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // All failures end here. The caller sees null and shows
                            // CannotGetSubmitIssueList.
                            LogHelper.ExceptionLog("ProfilePage", "Get product by permission fail!", ex);
                        }
                    }
                }
                return _canSubmitIssueProductInfos;
            }
        }

        /// <summary>
        /// 检查当前产品是否可以提交问题，如果当前产品不支持提交问题，直接提示，不再打开问题模块
        /// </summary>
        /// <returns>true-支持 ；false-不支持</returns>
        private bool CheckCurrentProductCanSubmitIssue()
        {
            // A blank current product code skips the lookup and falls through to the cannot-submit
            // message. A null or empty allowed list shows CannotGetSubmitIssueList instead. The
            // product code match is case-sensitive.
            string currentProductCode = UserSession.Current.CustomerBasicInfo.ProductInfo.ProductCode;
            if (!string.IsNullOrWhiteSpace(currentProductCode))
            {
                List<ProductInfo> canSubmitProductList = this.CanSubmitIssueProductInfos;
                if (canSubmitProductList == null || canSubmitProductList.Count == 0)
                {
                    ScpMessageBox.Show(this.TryFindResource("CannotGetSubmitIssueList") as string, MessageBoxImage.Information);
                    return false;
                }
                if (canSubmitProductList.Find(x => x.ProductCode.Equals(currentProductCode, StringComparison.InvariantCulture)) != null)
                {
                    return true;
                }
            }
            // The message is built as resource text 1, a space, the product category, a space,
            // then resource text 2.
            StringBuilder sbDesc = new StringBuilder(this.TryFindResource("CurrentProductCannotSubmitIssue1") as string);
            sbDesc.Append(" ");
            sbDesc.Append(UserSession.Current.CustomerBasicInfo.ProductInfo.ProductCategory);
            sbDesc.Append(" ");
            sbDesc.Append(this.TryFindResource("CurrentProductCannotSubmitIssue2"));

            ScpMessageBox.Show(sbDesc.ToString(), MessageBoxImage.Information);
            return false;
        }

        /// <summary>
        /// Blocks until the request ends. It returns "0" for an empty user, a response error, an
        /// exception, or a value longer than four characters: "12345" gives "0", while "987" is
        /// returned as is.
        /// </summary>
        private string GetIssueOrderNum()
        {
            if (string.IsNullOrEmpty(this._userId))
            {
                return "0";
            }
            try
            {
                Task<IRestResponse<LANTAVO.Desktop.RestfulService.Issue.Issue>> task = _issueService.GetIssueOrderNum(_userId, _accessToken);
                task.Wait();
                if (task.Result.ErrorException != null)
                {
                    LogHelper.ExceptionLog(LOG_NAME, TryFindResource("GetIssueCountError") as string, task.Result.ErrorException);
                    return "0";
                }

                if (task.Result.Data.ToString().Length > 4)
                {
                    return "0";
                }
                else
                {
                    return task.Result.Data.ToString();
                }
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, TryFindResource("GetIssueCountError") as string, ex);
            }
            return "0";
        }
        /// <summary>
        /// 统计数量
        /// </summary>
        /// <returns></returns>
        private IssueCount GetIssueCount()
        {
            // A blocking variant that filters by the current product code and region, unlike
            // GetIssueCountAsync. Any failure returns the freshly created empty IssueCount.
            IssueCount issueCount = new IssueCount();
            if (string.IsNullOrEmpty(this._userId))
            {
                return issueCount;
            }
            try
            {
                Task<IRestResponse<IssueCountGetResponse>> task = _issueService.GetIssueCount(_userId, _accessToken, ApplicationContext.Current.CustomerBasicInfo.ProductInfo.ProductCode, "P", _serviceRegion, this._serviceCode, "", false);
                task.Wait();
                if (task.Result.ErrorException != null)
                {
                    LogHelper.ExceptionLog(LOG_NAME, TryFindResource("GetIssueCountError") as string, task.Result.ErrorException);
                    return issueCount;
                }
                if (task.Result.Data != null)
                {
                    issueCount = task.Result.Data.IssueCount;
                }
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, TryFindResource("GetIssueCountError") as string, ex);
            }
            return issueCount;
        }
        /// <summary>
        /// 统计数量，后台线程操作
        /// </summary>
        private void GetIssueCountAsync()
        {
            // Looked up once and captured by both callbacks below.
            string pieceMsg = TryFindResource("Piece") as string;
            // Zeroing first keeps stale numbers off screen while the request runs. It also
            // collapses the three extra buttons.
            SetZeroCount(pieceMsg);

            if (string.IsNullOrEmpty(this._userId))
            {
                return;
            }

            // Product code and region are passed empty here, with only the service code set, so
            // the request is not narrowed by product.
            new AsyncRequestExecuter<IssueCountGetResponse>()
                .ConfigureRequest(_issueService.GetIssueCount(this._userId, this._accessToken, string.Empty, "P", string.Empty, this._serviceCode, "", false))
                .UseResponseHander((res) =>
                {
                    // A null response, a non-"0" code or a missing IssueCount each show zeros, the
                    // first two also being logged.
                    IssueCount issueCount = res != null ? res.IssueCount : null;
                    if (res == null)
                    {
                        SetZeroCount(pieceMsg);
                        LogHelper.ExceptionLog(LOG_NAME, "get issue count fail, response is empty", new StackTrace().ToString());
                        return;
                    }
                    string code = res.Code;
                    if (code != "0")
                    {
                        SetZeroCount(pieceMsg);
                        LogHelper.ExceptionLog(LOG_NAME, "get issue count fail, code is " + code, res.ErrMsg);
                        return;
                    }
                    if (issueCount == null)
                    {
                        SetZeroCount(pieceMsg);
                        return;
                    }

                    // In-process count is processing plus waiting, so 3 processing and 2 waiting
                    // show "5" followed by the unit text.
                    int processingIssueCount = issueCount.ProcessingIssuesCount + issueCount.WaitingIssuesCount;
                    int closedIssuesCount;
                    int solvedIssueCount;
                    // CN: the needs-evaluation label shows closed issues, and solved is closed
                    // plus evaluated (4 + 6 = 10). Elsewhere: needs-evaluation shows
                    // waiting-evaluated issues, and solved is just the closed count.
                    if (UserSession.Current.IsCNArea)
                    {
                        closedIssuesCount = issueCount.ClosedIssuesCount;
                        solvedIssueCount = issueCount.ClosedIssuesCount + issueCount.EvaluatedIssuesCount;
                    }
                    else
                    {
                        closedIssuesCount = issueCount.WaitingEvaluatedIssuesCount;
                        solvedIssueCount = issueCount.ClosedIssuesCount;
                    }

                    Dispatcher.Invoke(new Action(() =>
                    {
                        this.txtIssueCount.Text = processingIssueCount.ToString(CultureInfo.InvariantCulture) + " " + pieceMsg;
                        this.txtOrderNum.Text = solvedIssueCount.ToString(CultureInfo.InvariantCulture) + " " + pieceMsg;
                        this.txtNeedEvaluateNum.Text = closedIssuesCount.ToString(CultureInfo.InvariantCulture) + " " + pieceMsg;
                        // Expected process time is the service's current local time plus 30
                        // minutes per solved issue. For example, 10 solved puts it 300 minutes
                        // ahead.
                        this.txtProcessTime.Text = RestfulService.EsCloudDateTimeService.Instence().LocalNow.AddMinutes(solvedIssueCount * 30).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

                        #region 服务联络
                        // The extra buttons are only ever shown here, never hidden. Hiding relies
                        // on the SetZeroCount call made before the request.
                        if (issueCount.ServicecontactCount > 0)
                        {
                            this.btnLeaveMessage.Visibility = Visibility.Visible;

                            this.txtLeaveMessageCount.Text = issueCount.ServicecontactCount + (this.TryFindResource("Piece") as string);
                            this.txtLeaveMessageCount.ToolTip = issueCount.ServicecontactCount + (this.TryFindResource("UnReadLeaveMessageCount") as string);
                        }
                        #endregion

                        #region 更新系统和更新授权的问题
                        if (issueCount.ProjectupdateCount > 0)
                        {
                            this.btnUpdateSystemFile.Visibility = Visibility.Visible;

                            this.txtUpdateSystemFileCount.Text = issueCount.ProjectupdateCount + (this.TryFindResource("Piece") as string);
                            this.txtUpdateSystemFileCount.ToolTip = issueCount.ProjectupdateCount + (this.TryFindResource("ReadyUploadSystemFileCount") as string);
                        }

                        if (issueCount.SerialnumberupdateCount > 0)
                        {
                            this.btnUpdateAuthFile.Visibility = Visibility.Visible;

                            this.txtUpdateAuthFileCount.Text = issueCount.SerialnumberupdateCount + (this.TryFindResource("Piece") as string);
                            this.txtUpdateAuthFileCount.ToolTip = issueCount.SerialnumberupdateCount + (this.TryFindResource("ReadyUpdateAuthInstallCount") as string);
                        }
                        #endregion
                    }));
                })
                .Error(response =>
                {
                    // The exception text and the response body are logged together, and then every
                    // count is reset to zero.
                    StringBuilder sb = new StringBuilder();
                    Exception error = response.ErrorException;
                    if (error != null)
                    {
                        sb.AppendLine(error.ToString());
                    }
                    sb.Append(response.Content);
                    LogHelper.ExceptionLog(LOG_NAME, "get issue count error.", sb.ToString());
                    SetZeroCount(pieceMsg);
                })
                .Execute();
        }

        /// <summary>
        /// 设置计数数据为零
        /// </summary>
        /// <param name="suffix">单位后缀</param>
        private void SetZeroCount(string suffix)
        {
            // Uses Invoke so that response callbacks on other threads can call it. Besides zeroing
            // every count, it collapses the three extra buttons.
            Dispatcher.Invoke(new Action(() =>
                {
                    string zero = "0" + " " + suffix;
                    this.txtIssueCount.Text = zero;
                    this.txtOrderNum.Text = zero;
                    this.txtLeaveMessageCount.Text = zero;
                    this.txtNeedEvaluateNum.Text = zero;
                    this.txtUpdateSystemFileCount.Text = zero;
                    this.txtUpdateAuthFileCount.Text = zero;
                    this.btnLeaveMessage.Visibility = Visibility.Collapsed;
                    this.btnUpdateSystemFile.Visibility = Visibility.Collapsed;
                    this.btnUpdateAuthFile.Visibility = Visibility.Collapsed;
                }));
        }

        #region 暂时不用的方法
        /// <summary>
        /// 获得处理中的问题数量
        /// </summary>
        /// <returns></returns>
        private string GetProcessingIssueCount()
        {
            // Same blocking request as GetIssueCount, but it returns processing plus waiting as
            // text: 3 + 2 gives "5". Any failure gives "0".
            if (string.IsNullOrEmpty(this._userId))
            {
                return "0";
            }
            try
            {
                IssueCount issueCount = new IssueCount();
                Task<IRestResponse<IssueCountGetResponse>> task = _issueService.GetIssueCount(_userId, _accessToken, ApplicationContext.Current.CustomerBasicInfo.ProductInfo.ProductCode, "P", _serviceRegion, this._serviceCode, "", false);
                task.Wait();
                if (task.Result.ErrorException != null)
                {
                    LogHelper.ExceptionLog(LOG_NAME, TryFindResource("GetIssueCountError") as string, task.Result.ErrorException);
                    return "0";
                }
                if (task.Result.Data != null)
                {
                    issueCount = task.Result.Data.IssueCount;
                }
                return (issueCount.ProcessingIssuesCount + issueCount.WaitingIssuesCount).ToString();
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, TryFindResource("GetIssueCountError") as string, ex);
            }
            return "0";
        }
        #endregion

        /// <summary>
        /// 检查该经销商是否有机器人的权限
        /// </summary>
        private void CheckCustomerServiceVisible(string toUserId, string accessToken, string productCode, string serviceRegion)
        {
            // Asks whether robot text service is available and then applies the submit-visibility
            // rules on the UI thread through BeginInvoke. A null response leaves the submit
            // control untouched.
            IUserService userService = new UserService();
            new AsyncRequestExecuter<ServiceStaffGetResponse>()
                .ConfigureRequest(userService.GetServiceStaffInfo(accessToken, toUserId, productCode, serviceRegion))
                .UseResponseHander((res) =>
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (res != null)
                        {
                            _isShowRobot = res.HasRobotTextService;

                            // Example: merge on, robot on, call-me off and in contract hides the
                            // control in any region. In CN, merge plus robot alone hides it. The
                            // outcome depends on GetProductSetting's callback having set
                            // _isMergeSmartIssue before this runs.
                            if (this._isMergeSmartIssue && this._isShowRobot && !this._isCallMe && this._isInContract)   //改版精简IssuePage，隐藏提交问题功能
                            {
                                this.btnSubmitIssue.Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                if (UserSession.Current.IsCNArea &&
                                    this._isMergeSmartIssue &&
                                    this._isShowRobot)
                                {
                                    this.btnSubmitIssue.Visibility = Visibility.Collapsed;
                                }
                            }
                        }
                    }));
                })
                .Error(response =>
                {
                    // Three log entries are written: the exception if present, then the error
                    // message and the body. The message shown comes from TryAnalysisGeneralError,
                    // or ConnectServerFailed when it finds nothing.
                    string errorMsg;
                    if (response.ErrorException != null)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "Error getting product", response.ErrorException);
                    }
                    LogHelper.ExceptionLog(LOG_NAME, "Error getting product", new Exception(response.ErrorMessage));
                    LogHelper.ExceptionLog(LOG_NAME, "Error getting product", new Exception(response.Content));
                    if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMsg))
                    {
                        errorMsg = TryFindResource("ConnectServerFailed") as string;
                    }
                    Dispatcher.Invoke(new Action(() =>
                    {
                        ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
                    }));
                })
                .Execute();
        }

        /// <summary>
        /// 获取问题模块前置操作(是否合并现场问题提交模块)
        /// </summary>
        private void GetProductSetting()
        {
            // Reset before the request, so a null or empty list, or no match for the current
            // product, leaves the flag false.
            this._isMergeSmartIssue = false;
            ProductSettingHelper.GetProductSetting(ApplicationContext.Current.Sid.ToString(), _serviceRegion, _accessToken, productSettingList =>
            {
                if (productSettingList == null) { return; }
                if (productSettingList.Count > 0)
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        // Matches on the current product code. Only a value equal to true sets the
                        // flag, and anything else leaves it false.
                        var itemSetting = productSettingList.Find(x => x.productCode.Equals(ApplicationContext.Current.CustomerBasicInfo.ProductInfo.ProductCode));
                        if (itemSetting != null)
                        {
                            _isMergeSmartIssue = (itemSetting.isMergeSmartIssue == true) ? true : false;

                        }
                        else
                        {
                            this._isMergeSmartIssue = false;
                        }
                    }));
                }
            });
        }

        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void Image_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Opens the viewer with the product category and no filter flags.
        /// </summary>
        private void Ellipse_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OpenIssueViewerCore(null, true);
        }

        /// <summary>
        /// Builds "-u id -at token", adds " -ProductCategory category" when requested and the
        /// product code is non-blank, then appends otherParam verbatim. Each caller's text
        /// therefore begins with a space, and a null otherParam adds nothing. For example, the
        /// in-process label gives "-u u1 -at t1 -ProductCategory c -ty P -st N".
        /// </summary>
        private void OpenIssueViewerCore(string otherParam = null, bool needProductCategory = false)
        {
            ApplicationContext appContext = ApplicationContext.Current;
            string state = appContext.CheckCustomerState(false);
            if (!string.IsNullOrWhiteSpace(state))
            {
                ScpMessageBox.Show(state, MessageBoxImage.Warning);
                return;
            }

            RecordLogWriteHelper.AddOperationLog("IssueView", OperateType.OpenModule.ToString(), LOG_NAME, null, true);

            StringBuilder sb = new StringBuilder("-u ");
            sb.Append(this._userId);
            sb.Append(" -at ");
            sb.Append(this._accessToken);

            if (needProductCategory)
            {
                var prod = appContext.CustomerBasicInfo.ProductInfo;
                if (!string.IsNullOrWhiteSpace(prod.ProductCode))
                {
                    sb.Append(" -ProductCategory ");
                    sb.Append(prod.ProductCategory);
                }
            }

            sb.Append(otherParam);

            string commonPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SHARED_FOLDER_NAME);
            string issueViewerPath = Path.Combine(commonPath, ISSUE_VIEWER_EXE);

            string errMsg;
            if (!SubProcessSrv.OpenWithParams(issueViewerPath, sb.ToString(), out errMsg))
            {
                ScpMessageBox.Show(errMsg, MessageBoxImage.Error);
                return;
            }
        }

        private void Image_MouseLeftButtonDown_2(object sender, MouseButtonEventArgs e)
        {
            OpenIssueViewerCore(null, true);
        }

        /// <summary>
        /// Uses the same arguments as txtNeedEvaluateNum_MouseLeftButtonDown: outside CN, "-we Y"
        /// is added to the solved filter.
        /// </summary>
        private void Image_MouseLeftButtonDown_3(object sender, MouseButtonEventArgs e)
        {
            if (UserSession.Current.IsCNArea)
            {
                OpenIssueViewerCore(" -ty P -st Y", false);
            }
            else
            {
                OpenIssueViewerCore(" -ty P -st Y -we Y ", false);
            }
        }

        /// <summary>
        /// 使用的背景边框
        /// </summary>
        private BitmapImage borderImage = new BitmapImage(new Uri("pack://application:,,,/LANTAVO.Desktop.Resource;component/Images/button_selected_big.png", UriKind.RelativeOrAbsolute));


        /// <summary>
        /// The sender is expected to be a Border. Clearing the background undoes the highlight set
        /// on mouse move.
        /// </summary>
        private void Image_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as Border).Background = Brushes.Transparent;
        }

        /// <summary>
        /// A new ImageBrush over the shared borderImage is created on every mouse-move event while
        /// the pointer is over the Border.
        /// </summary>
        private void Image_MouseMove(object sender, MouseEventArgs e)
        {
            (sender as Border).Background = new ImageBrush(this.borderImage);
        }

        /// <summary>
        /// The in-process count opens the viewer filtered with "-st N", together with the product
        /// category.
        /// </summary>
        private void txtIssueCount_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OpenIssueViewerCore(" -ty P -st N", true);
        }

        /// <summary>
        /// In CN, no filter flags are passed, only the category. Elsewhere the solved filter "-st
        /// Y" is used.
        /// </summary>
        private void txtOrderNum_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (UserSession.Current.IsCNArea)
            {
                OpenIssueViewerCore(string.Empty, true);
            }
            else
            {
                OpenIssueViewerCore(" -ty P -st Y", true);
            }
        }

        /// <summary>
        /// The needs-evaluation count uses the solved filter, and outside CN it adds "-we Y". No
        /// category is passed.
        /// </summary>
        private void txtNeedEvaluateNum_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (UserSession.Current.IsCNArea)
            {
                OpenIssueViewerCore(" -ty P -st Y", false);
            }
            else
            {
                OpenIssueViewerCore(" -ty P -st Y -we Y ", false);
            }
        }

        /// <summary>
        /// Opens the viewer with the leave-message flag "-lm Y". The button is visible only when
        /// unread service contacts exist.
        /// </summary>
        private void btnLeaveMessage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.OpenIssueViewerCore(" -ty P -lm Y ", false);
        }

        /// <summary>
        /// Opens the viewer on not-solved issues ("-st N") with the authorization-file update flag
        /// "-uaf Y".
        /// </summary>
        private void btnUpdateAuthFile_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.OpenIssueViewerCore(" -ty P -st N -uaf Y ", false);
        }

        /// <summary>
        /// Opens the viewer with the system-file update flag "-usf Y". The button is visible only
        /// when the count response reports pending project updates.
        /// </summary>
        private void btnUpdateSystemFile_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.OpenIssueViewerCore(" -ty P -usf Y ", false);
        }
    }
}
