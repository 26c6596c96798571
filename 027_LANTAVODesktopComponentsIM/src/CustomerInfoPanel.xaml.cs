/*
 * Shows the chat partner's name, company, phone and contracted products in a side panel of a chat
 * tab, and lets the staff user open a separate web tool that lists the customer's past issues. The
 * constructor stores the UserChatRecord, fetches the customer's service list asynchronously
 * through InitData, and fetches it again whenever the record's receiver changes. A successful
 * response is rendered by SetCustomerServiceInfo on the UI thread and kept in
 * _customerServiceInfo. ReloadMultiLanguage renders that cached list again, so the resource
 * strings switch language without a new request. The history-issue button launches the web tool if
 * it exists in the Web folder, or else offers to fetch it through a downloader process.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core.Services.Process;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Account.Implement;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.RestfulService.Record;
using LANTAVO.Desktop.WPF.Utility;
using System.Web;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// CustomerInfoPanel.xaml 的交互逻辑
    /// </summary>
    public partial class CustomerInfoPanel : UserControl, ISupportTabContent
    {
        /// <summary>
        /// Web issue tool executable, looked up in the Web folder that sits one level above the
        /// application base directory.
        /// </summary>
        private const string QRYISSUE_EXE = "SCP.Desktop.Web.exe";
        /// <summary>
        /// Downloader executable, expected directly in the application base directory and used only
        /// when the web tool is missing.
        /// </summary>
        private const string DOWNLOAD_EXE = "LANTAVO.Desktop.Client.Downloader.exe";
        /// <summary>
        /// Source name passed to the operation log and the exception log by the history-issue click
        /// handler.
        /// </summary>
        private const string LOG_NAME = "CustomerInfoPanel";

        #region 界面使用字段
        private ISubProcessService _subProcessSrv;
        private IIssueService _issueService = null;

        /// <summary>
        /// Resolves SubProcessService.Instance on first use and keeps it, so later clicks reuse the
        /// same service object.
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
        /// Special note of the displayed product, written by SetCustomerServiceInfo and shown by
        /// btnSpecialNote_Click. When a later render finds no product, the old text stays but the
        /// button is collapsed.
        /// </summary>
        private string _spcialNote = "";

        /// <summary>
        /// Last successful service list. The finally handler in InitData resets it to null after an
        /// error or a null response, and ReloadMultiLanguage then renders nothing.
        /// </summary>
        private List<CustomerServiceInfo> _customerServiceInfo;
        #endregion

        #region 构造函数
        /// <summary>
        /// Builds the XAML tree only; UserChatRecord stays unset and no data is requested.
        /// </summary>
        public CustomerInfoPanel()
        {
            InitializeComponent();
        }

        public CustomerInfoPanel(UserChatRecord userChatRecord)
            : this()
        {
            // The panel's main constructor. It loads the data immediately and then keeps it in
            // step with the record's receiver.
            this._issueService = new IssueService();
            this.UserChatRecord = userChatRecord;
            // The history-issue button is shown only for users outside the CN area.
            this.bdQryHistoryIssue.Visibility = !ChatConst.CurrentUser.IsCNArea ? Visibility.Visible : Visibility.Collapsed;
            this.InitData();
            // The handler is attached after the first InitData call, so every later change of the
            // receiver triggers a fresh request.
            userChatRecord.ReceiverInfoChanged += new EventHandler<ReceiverInfoChangedEventArgs>(UserChatRecord_ReceiverInfoChanged);
        }

        private void UserChatRecord_ReceiverInfoChanged(object sender, EventArgs e)
        {
            // BeginInvoke queues the reload on the UI thread without blocking the thread that
            // raised the event.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                InitData();
            }));
        }
        #endregion

        #region ISupportTabContent

        /// <summary>
        /// 文本服务使用
        /// </summary>
        public bool IsTextService { get; set; }

        public UserChatRecord UserChatRecord { get; set; }

        public event EventHandler<ClosingEventArgs> ControlClosing;

        /// <summary>
        /// Always returns true, so this panel never blocks the tab from closing.
        /// </summary>
        public bool CloseControl()
        {
            return true;
        }

        public void CloseWithoutTip(bool needSendMsg = true)
        {

        }
        #endregion

        #region 初始化数据
        /// <summary>
        /// Starts an asynchronous request for the receiver's service code. The response handler
        /// renders the result and caches it, the error handler logs and reports the failure, and
        /// the finally handler clears the cache unless the response handler succeeded.
        /// </summary>
        private void InitData()
        {
            // Without a receiver there is no service code to query, so the panel keeps whatever it
            // showed before.
            if (this.UserChatRecord.ReceiverInfo == null)
            {
                return;
            }

            ICustomerService customerService = new CustomerService();
            // Set only by the response handler; the finally handler reads it to decide whether the
            // cache is dropped.
            bool isSuccess = false;
            new AsyncRequestExecuter<List<CustomerServiceInfo>>()
               .ConfigureRequest(customerService.GetCustomerServiceInfo(this.UserChatRecord.ReceiverInfo.CustomerServiceCode, ChatConst.CurrentUser.AccessToken))
               .UseResponseHander((res) =>
               {
                   // A null body leaves isSuccess false, so the finally handler clears
                   // _customerServiceInfo and the UI keeps its previous text.
                   if (res == null)
                   {
                       return;
                   }

                   SetCustomerServiceInfo(res);
                   _customerServiceInfo = res;

                   isSuccess = true;
               })
                .Error((response) =>
                {
                    if (response.ErrorException != null)
                    {
                        LogHelper.ExceptionLog("Chat", "get customer info display error", response.ErrorException);
                    }

                    // The response body is logged in every error case, in addition to any
                    // exception logged just above.
                    LogHelper.ExceptionLog("Chat", "get customer info display error", response.Content);

                    // Invoke blocks until the message box code has run on the UI thread, because
                    // resource lookup and ScpMessageBox need that thread.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        String message;
                        // Uses the server's general error text if it can be parsed, with the
                        // "GetCustomerInfo" resource passed to the helper. Otherwise it falls back
                        // to the generic connection-error text.
                        if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out message, this.TryFindResource("GetCustomerInfo") as string))
                        {
                            message = this.TryFindResource("GetCustomerInfoConnectError") as string; ;
                        }
                        ScpMessageBox.Show(message, MessageBoxImage.Error);
                    }));

                })
                .SetFinallyHandler(() =>
                {
                    if (isSuccess)
                    {
                        return;
                    }

                    _customerServiceInfo = null;
                })
                .Execute();
        }

        /// <summary>
        /// Fills the panel's text blocks from a service list. It is called from the request's
        /// response handler and from ReloadMultiLanguage; a null list changes nothing.
        /// </summary>
        private void SetCustomerServiceInfo(List<CustomerServiceInfo> res)
        {
            if (res == null)
            {
                return;
            }

            UserChatRecord user = this.UserChatRecord;
            UserInfo userInfo = user.ReceiverInfo;
            // All control updates run inside one synchronous UI-thread call, because the caller
            // may be on a worker thread.
            this.Dispatcher.Invoke(new Action(() =>
            {
                userName.Text = userInfo.Name;
                // Produces the localized label followed by a full-width colon and "Name(Code)";
                // for example, customer N with code C1 gives the label plus "：N(C1)".
                company.Text = (this.TryFindResource("Company") as string) + String.Format("：{0}({1})", userInfo.CustomerName, userInfo.CustomerServiceCode);
                {
                    tel.Text = (this.TryFindResource("Telephone") as string) + "：" + userInfo.Phone;
                }

                StringBuilder sbProduct = new StringBuilder();

                //web端先随机显示一个产品的合同信息，筛选不牵涉换产品
                string productCode = "";

                //agent的工单
                if (!string.IsNullOrEmpty(productCode))
                {
                    // Takes the first record with the matching product code; any later records
                    // with the same code are ignored.
                    CustomerServiceInfo resObj = res.FirstOrDefault(p => p.ProductCode == productCode);

                    if (resObj != null)
                    {
                        _spcialNote = string.IsNullOrEmpty(resObj.SpecialNote) ? "" : resObj.SpecialNote;
                        btnSpecialNote.Visibility = string.IsNullOrWhiteSpace(_spcialNote) ? Visibility.Collapsed : Visibility.Visible;
                    }
                    else
                    {
                        btnSpecialNote.Visibility = Visibility.Collapsed;
                    }

                    //e-learning比较特殊,code和name是相同的
                    string elearning = ChatConst.ELerningName;
                    // For the e-learning product the name is written twice, as name and as code,
                    // and no version, contract or date lines are set.
                    if (productCode == elearning)
                    {
                        sbProduct.Append(this.TryFindResource("ProductInfo") as string);
                        sbProduct.Append(elearning);
                        sbProduct.Append("(");
                        sbProduct.Append(elearning);
                        sbProduct.Append(")");

                        productName.Text = sbProduct.ToString();

                    }
                    else
                    {
                        if (resObj == null)
                        {
                            // This return leaves only the dispatcher lambda, so the version,
                            // contract and date blocks keep their text from an earlier render.
                            return;
                        }

                        sbProduct.Append(this.TryFindResource("ProductInfo") as string);
                        sbProduct.Append(resObj.ProductName);
                        sbProduct.Append("(");
                        sbProduct.Append(resObj.ProductCode);
                        sbProduct.Append(")");

                        productName.Text = sbProduct.ToString();
                        // Setting Length to 0 empties the builder so it can be reused for the next
                        // text block.
                        sbProduct.Length = 0;

                        sbProduct.Append(this.TryFindResource("ProductVersion") as string);
                        sbProduct.Append(resObj.ProductVersion);
                        productVersion.Text = sbProduct.ToString();

                        sbProduct.Length = 0;
                        sbProduct.Append(this.TryFindResource("ContractState") as string);
                        sbProduct.Append(resObj.ContractStateDesc);
                        contractState.Text = sbProduct.ToString();

                        sbProduct.Length = 0;
                        DateTime outDate;
                        string eDate = resObj.ContractExprityDate;
                        // The expiry date must be exact yyyyMMdd text, with surrounding white
                        // space allowed; it is shown as yyyy/MM/dd. Blank or unparseable values
                        // show the label with nothing after it.
                        if (!string.IsNullOrWhiteSpace(eDate)
                        && DateTime.TryParseExact(eDate, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out outDate))
                        {
                            eDate = outDate.ToString("yyyy/MM/dd");
                        }
                        else
                        {
                            eDate = String.Empty;
                        }
                        sbProduct.Append(this.TryFindResource("ContractExprityDate") as string);
                        sbProduct.Append(eDate);
                        contractExprityDate.Text = sbProduct.ToString();


                        sbProduct.Length = 0;
                        string start = resObj.StartDate;
                        string end = resObj.EndDate;
                        DateTime endDate;

                        // The block is collapsed first and made visible only when both start and
                        // end parse, so a bad date in either field hides the whole period line.
                        projectServicePeriod.Visibility = Visibility.Collapsed;
                        if (!string.IsNullOrWhiteSpace(start)
                            && DateTime.TryParseExact(start, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out outDate)
                          && !string.IsNullOrWhiteSpace(end)
                            && DateTime.TryParseExact(end, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out endDate))
                        {
                            start = outDate.ToString("yyyy/MM/dd");
                            end = endDate.ToString("yyyy/MM/dd");
                            sbProduct.Append(this.TryFindResource("ProjectServicePeriod") as string);
                            sbProduct.Append(start + "~" + end);

                            projectServicePeriod.Visibility = Visibility.Visible;
                            projectServicePeriod.Text = sbProduct.ToString();
                            sbProduct.Length = 0;
                        }

                        // Agent text is cleared before the lookup, so a product without an agent
                        // does not keep the figures of an earlier render.
                        this.agentIssue.Text = "";
                        this.agentIssue.Visibility = Visibility.Collapsed;

                        //显示代维的问题个数和比例
                        //1.先查询代维情况
                        //2.根据查询情况来取代维信息
                        if (ChatConst.CurrentUser.IsCNArea)
                        {
                            // Agent figures are fetched only when CheckAgent reports an agent for
                            // this service code and product.
                            if (IssueAgentHelper.CheckAgent(userInfo.CustomerServiceCode, resObj.ProductCode,
                                ChatConst.CurrentUser.AccessToken))
                            {
                                IssueAgentHelper.GetAgentSubmitIssue(userInfo.CustomerServiceCode,
                                    resObj.ProductCode, ChatConst.CurrentUser.AccessToken, (AgentIssue agentIssue) =>
                                    {
                                        if (agentIssue == null)
                                        {
                                            return;
                                        }

                                        decimal ai = 0;
                                        decimal si = 0;
                                        string wenhao = "";
                                        StringBuilder sbDesc = new StringBuilder();

                                        ai = agentIssue.UsedCount;
                                        si = agentIssue.AgentLimitIssueCount;
                                        wenhao = agentIssue.Percent;
                                        sbDesc.Append(this.TryFindResource("AgentIssueLimit") as string);
                                        sbDesc.AppendLine(si.ToString());
                                        sbDesc.Append(this.TryFindResource("AgentIssueUsed") as string);
                                        sbDesc.Append(ai);
                                        sbDesc.AppendLine("(" + wenhao + ")");

                                        // The callback updates agentIssue through the dispatcher,
                                        // because the callback is not assumed to run on the UI
                                        // thread.
                                        this.Dispatcher.Invoke(new Action(() =>
                                        {
                                            this.agentIssue.Visibility = Visibility.Visible;
                                            this.agentIssue.Text = sbDesc.ToString();
                                        }));


                                    });
                            }
                        }
                    }
                }
                else
                {
                    // In the list view every product's details go into productName, so the
                    // separate version and contract-state blocks are hidden.
                    this.productVersion.Visibility = this.contractState.Visibility = Visibility.Collapsed;
                    // The projection to an anonymous type makes Distinct below compare all nine
                    // properties by value. As a result, records that are identical in every field
                    // appear only once.
                    var resList = res.Select(p => new
                    {
                        ProductName = p.ProductName,
                        ProductCode = p.ProductCode,
                        ProductVersion = p.ProductVersion,
                        ContractState = p.ContractState,
                        ContractStateDesc = p.ContractStateDesc,
                        SpecialNote = p.SpecialNote,
                        StartDate = p.StartDate,
                        EndDate = p.EndDate,
                        ContractExprityDate = p.ContractExprityDate
                    }).ToList();

                    if (resList.Count != 0)
                    {
                        // The special-note button follows the first record in the list only, even
                        // when several products are listed.
                        _spcialNote = string.IsNullOrEmpty(resList[0].SpecialNote) ? "" : resList[0].SpecialNote;
                        btnSpecialNote.Visibility = string.IsNullOrWhiteSpace(_spcialNote) ? Visibility.Collapsed : Visibility.Visible;
                    }
                    else
                    {
                        btnSpecialNote.Visibility = Visibility.Collapsed;
                    }

                    // For each distinct product it appends name(code), version, contract state,
                    // expiry date and, when both dates parse, the service period, in that order.
                    foreach (var item in resList.Distinct().ToList())
                    {
                        sbProduct.Append(this.TryFindResource("ProductInfo") as string);
                        sbProduct.Append(item.ProductName);
                        sbProduct.Append("(");
                        sbProduct.Append(item.ProductCode);
                        sbProduct.AppendLine(")");
                        sbProduct.Append(this.TryFindResource("ProductVersion") as string);
                        sbProduct.AppendLine(item.ProductVersion);
                        sbProduct.Append(this.TryFindResource("ContractState") as string);
                        sbProduct.Append(item.ContractStateDesc);
                        sbProduct.Append("\r\n");
                        DateTime outDate;
                        string eDate = item.ContractExprityDate;
                        if (!string.IsNullOrWhiteSpace(eDate) && DateTime.TryParseExact(eDate, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out outDate))
                        {
                            eDate = outDate.ToString("yyyy/MM/dd");
                        }
                        else
                        {
                            eDate = String.Empty;
                        }
                        sbProduct.Append(this.TryFindResource("ContractExprityDate") as string);
                        sbProduct.AppendLine(eDate);

                        string start = item.StartDate;
                        string end = item.EndDate;
                        DateTime endDate;
                        // As in the single-product branch, the period line is added only when both
                        // the start date and the end date parse as yyyyMMdd.
                        if (!string.IsNullOrWhiteSpace(start) && DateTime.TryParseExact(start, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out outDate) && !string.IsNullOrWhiteSpace(end) && DateTime.TryParseExact(end, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out endDate))
                        {
                            start = outDate.ToString("yyyy/MM/dd");
                            end = endDate.ToString("yyyy/MM/dd");
                            sbProduct.Append(this.TryFindResource("ProjectServicePeriod") as string);
                            sbProduct.AppendLine(start + "~" + end);
                        }

                        //显示代维的问题个数和比例
                        //1.先查询代维情况
                        //2.根据查询情况来取代维信息
                        if (ChatConst.CurrentUser.IsCNArea)
                        {
                            if (IssueAgentHelper.CheckAgent(userInfo.CustomerServiceCode, item.ProductCode,
                                ChatConst.CurrentUser.AccessToken))
                            {
                                // The callback appends to the shared sbProduct. Its text reaches
                                // productName only if it is appended before sbProduct is read when
                                // the loop ends.
                                IssueAgentHelper.GetAgentSubmitIssue(userInfo.CustomerServiceCode, item.ProductCode,
                                    ChatConst.CurrentUser.AccessToken, (AgentIssue agentIssue) =>
                                    {
                                        if (agentIssue == null)
                                        {
                                            return;
                                        }

                                        decimal ai = 0;
                                        decimal si = 0;
                                        string wenhao = "";
                                        StringBuilder sbDesc = new StringBuilder();
                                        // Here the agent lines are added only when the used count
                                        // is above zero. The single-product branch shows them even
                                        // at zero.
                                        if ((ai = agentIssue.UsedCount) > 0)
                                        {
                                            si = agentIssue.AgentLimitIssueCount;
                                            wenhao = agentIssue.Percent;
                                            sbDesc.Append(this.TryFindResource("AgentIssueLimit") as string);
                                            sbDesc.AppendLine(si.ToString());
                                            sbDesc.Append(this.TryFindResource("AgentIssueUsed") as string);
                                            sbDesc.Append(ai);
                                            sbDesc.AppendLine("(" + wenhao + ")");
                                            sbProduct.AppendLine(sbDesc.ToString());
                                        }
                                    });

                            }
                        }
                        sbProduct.Append("");
                        // A blank line separates one product's block from the next.
                        sbProduct.Append("\r\n");
                    }

                    // The whole accumulated listing is written to productName in one assignment.
                    productName.Text = sbProduct.ToString();
                }
            }));

        }
        #endregion

        #region 小工具

        /// <summary>
        /// Launches the web issue tool for the current receiver. If the tool is not installed, it
        /// offers to start the downloader, which installs the tool and then runs it with the same
        /// arguments.
        /// </summary>
        private void bdQryHistoryIssue_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.UserChatRecord.ReceiverInfo == null)
            {
                return;
            }

            UserSession session = ChatConst.CurrentUser;
            // Builds a JSON object holding the token, region, language, product code, service code
            // and the start page "index", then URL-encodes it as UTF-8. The result is a single
            // command-line argument.
            string webToolArgs = HttpUtility.UrlEncode(JsonHelper.SerializeObject(new Dictionary<string, string>
            {
                { "token", session.AccessToken },
                { "area", session.ServiceRegion },
                { "lang", session.Language },
                { "productCode", this.UserChatRecord == null ? "all" : this.UserChatRecord.ProductCode },
                { "serviceCode", this.UserChatRecord.ReceiverInfo == null ? string.Empty : this.UserChatRecord.ReceiverInfo.CustomerServiceCode },
                { "url", "index" }
            }, true, false), Encoding.UTF8);
            // HttpUtility.UrlEncode turns spaces into '+'; replacing them with %20 keeps the
            // spaces intact if the receiver decodes '+' literally.
            webToolArgs = webToolArgs.Replace("+", "%20");

            var currPath = System.AppDomain.CurrentDomain.BaseDirectory;
            // Resolves to a folder named Web beside the application base directory, for example
            // Base/../Web.
            var webPath = Path.Combine(currPath, "..", "Web");

            //这里检测一下文件是否存在，如果不存在则向前提示是否下载下载。
            if (!File.Exists(Path.Combine(webPath, QRYISSUE_EXE)))
            {
                // Any answer other than OK, including closing the box, cancels without
                // downloading.
                if (ScpMessageBox.Show(this.TryFindResource("WebNotFound") as string, this.TryFindResource("wraning") as string, ScpMessageButtonType.OkAndCancel, MessageBoxImage.Warning) != MessageBoxResult.OK)
                {
                    return;
                }
                //上下文间通过sessionkey进行传递

                StringBuilder sbParam = new StringBuilder();
                // The session key is passed in plain text and only when it is set. All the other
                // values below are Base64-encoded.
                String user = ChatConst.SessionKey;
                if (!string.IsNullOrWhiteSpace(user))
                {
                    sbParam.Append(" -sessionKey ");
                    sbParam.Append(user);
                }
                sbParam.Append(" -dl ");// 下载路径
                sbParam.Append(Base64Helper.EncodeBase64(ApplicationParameter.WebExeDownloadURL));
                sbParam.Append(" -df ");// 下载保存的路径
                // The download is saved to a SIM folder under the user's temp path, which is
                // created if it does not exist yet.
                string localPath = Path.Combine(Path.GetTempPath(), "SIM");
                if (!Directory.Exists(localPath))
                {
                    Directory.CreateDirectory(localPath);
                }
                sbParam.Append(Base64Helper.EncodeBase64(localPath));
                sbParam.Append(" -uf ");// 要更新的地方
                // The update target is the parent of the base directory, the folder that contains
                // Web.
                sbParam.Append(Base64Helper.EncodeBase64(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "..")));

                //安装后 要执行的程序
                sbParam.Append(" -se ");
                sbParam.Append(Base64Helper.EncodeBase64(Path.Combine(webPath, QRYISSUE_EXE))); //执行程序
                sbParam.Append(" -sp ");
                sbParam.Append(Base64Helper.EncodeBase64(webToolArgs));
                sbParam.Append(" -lg ");
                // Tag passed with -lg, built as "StaffIssue$" followed by the Open operation name.
                sbParam.Append(Base64Helper.EncodeBase64("StaffIssue$" + OperateType.Open));

                string errorMessage;
                // If the downloader is also missing, nothing happens after the user confirms.
                if (File.Exists(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, DOWNLOAD_EXE)))
                {
                    if (!SubProcessSrv.OpenWithParams(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, DOWNLOAD_EXE), sbParam.ToString(), webPath, out errorMessage))
                    {
                        ScpMessageBox.Show(errorMessage, MessageBoxImage.Error);
                    }
                }
                
            }
            else
            {
                try
                {
                    // The existence check is repeated inside the try block, so a file removed in
                    // between is skipped silently.
                    if (File.Exists(Path.Combine(webPath, QRYISSUE_EXE)))
                    {
                        string errorMessage;
                        // The tool gets the encoded JSON as its arguments and the Web folder as
                        // its working directory; a launch failure is shown to the user.
                        if (!SubProcessSrv.OpenWithParamsNoPid(Path.Combine(webPath, QRYISSUE_EXE), webToolArgs, webPath, out errorMessage))
                        {
                            ScpMessageBox.Show(errorMessage, MessageBoxImage.Error);
                        }

                        // The open operation is logged whether or not the launch succeeded.
                        RecordLogWriteHelper.AddOperationLog("StaffIssue", OperateType.Open.ToString(), LOG_NAME);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the check or the launch is only logged, with the
                    // localized "WebIssueError" text.
                    LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("WebIssueError") as string, ex);
                }
            }
        }

        /// <summary>
        /// Shows the special note from the most recent render; the button is visible only when that
        /// note is not blank.
        /// </summary>
        private void btnSpecialNote_Click(object sender, MouseButtonEventArgs e)
        {
            ScpMessageBox.Show(_spcialNote, MessageBoxImage.Asterisk);
        }

        #endregion

        #region IComponentMultiLaguageProtocol 多语言支持
        /// <summary>
        /// Renders the cached list again so every TryFindResource label is read in the current
        /// language; with no cache the panel is left as it is.
        /// </summary>
        public void ReloadMultiLanguage()
        {
            this.SetCustomerServiceInfo(this._customerServiceInfo);
        }
        #endregion
    }
}
