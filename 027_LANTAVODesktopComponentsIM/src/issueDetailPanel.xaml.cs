/*
 * Shows one issue in a WPF panel and drives the actions taken on it. Assigning IssueInfo runs
 * InitData, which sets button visibility by user area, issue state and sync status, fills the
 * header labels, and starts asynchronous requests for attachments, progress history, product
 * coefficient settings and ERP system codes, whose response handlers write back through the
 * Dispatcher. The close, accept and resolve buttons change IssueInfo.State at once and send a
 * progress request. They share processButton, processStatus and issueProgressUpdated with
 * ResponseHandler, the summary handler and RequestErrorHandler, which put the old state back on
 * failure. Host code hears about changes through IssueChanged and the chat events.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.IO;
using System.Text;
using System.Windows.Media.Animation;
using LANTAVO.Common;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Services.Process;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Domain.Model;
using LANTAVO.Desktop.RestfulService.Account.Model;
using LANTAVO.Desktop.RestfulService.Account.Implement;
using LANTAVO.Desktop.RestfulService.Evaluation;
using LANTAVO.Desktop.RestfulService.Evaluation.Model;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.RestfulService.Issue.Model;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.WPF.Utility;
using RestSharp;
using System.Data;
using System.Threading.Tasks;
using System.Globalization;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Record;
using System.Timers;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Desktop.MessageCenter.Implement;
using LANTAVO.Desktop.Remote;
using System.Diagnostics;
using LANTAVO.Desktop.Domain;
using LANTAVO.Desktop.Document;
using LANTAVO.Desktop.Components.Common;
using LANTAVO.Desktop.Components.IM.Properties;
using LANTAVO.Desktop.Components.Core.Control;
using System.Collections;
using LANTAVO.Desktop.Integration;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// issueDetailPanel.xaml 的交互逻辑
    /// </summary>
    public partial class issueDetailPanel : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Backing store of IssueInfo. ClearData writes null here directly, which skips the setter
        /// and so never runs InitData. Most handlers below read IssueInfo without a null check, so
        /// they expect an issue to be set.
        /// </summary>
        private IssueInfo _issueInfo = null;
        /// <summary>
        /// Created on first use by CustomerSrv and then kept; only getCustomerBasicInfo reads it.
        /// </summary>
        ICustomerService _customerSrv = null;
        /// <summary>
        /// Latest Close row in IssueInfo.IssueProgresses, found by GetIssueDetail after a
        /// successful progress response and reset to null whenever a new issue is assigned.
        /// closeIssue sends this same row back so it keeps its id, ShowReply hands it to the reply
        /// window, and cancelClose needs its id and refuses to run while it is null.
        /// </summary>
        private IssueProgress _closeIssueProgress;
        private const string SHARED_FOLDER_NAME = "Shared";
        /// <summary>
        /// Searcher executable, started from the application base directory when the in-process
        /// knowledge search returns false.
        /// </summary>
        private const string SEARCH_EXE = "LANTAVO.Desktop.Client.Search.exe";
        private const string INTEGRATE_FOLDER_NAME = "integrate";
        private const string SERVICECLOUDADAPTER_EXE = "ServiceCloudAdapter.exe";
        /// <summary>
        /// Its full path under the application base directory is passed as the last quoted argument
        /// to the upload adapter.
        /// </summary>
        private const string SHELL_ZENTELIX_EXE = "SCP.Desktop.Shell.Zentelix.exe";
        /// <summary>
        /// Filled from SubProcessService.Instance on first use of SubProcessSrv.
        /// </summary>
        ISubProcessService _subProcessSrv = null;
        /// <summary>
        /// Created on first use of UserChatStatusSrv; used for the online check in InitData and the
        /// last-chat lookup in openChat.
        /// </summary>
        IUserChatStatusService _userChatStatusSrv = null;
        /// <summary>
        /// Which of the three state buttons started the current request: closed, accept or
        /// resolved. ResponseHandler picks the failure text with it, SaveIssueSummary receives it
        /// as the action, and issueSummaryResponseHandler picks the success text and log wording
        /// with it, so each button sets it before Execute.
        /// </summary>
        string processButton = "";
        /// <summary>
        /// Name of IssueInfo.State from before the click, written with ToString and turned back
        /// with Enum.Parse. A failed request restores it, and after success
        /// issueSummaryResponseHandler compares it with the new state.
        /// </summary>
        string processStatus = "";
        /// <summary>
        /// Becomes true only when the progress request answers Code 200. Each click clears it, so
        /// RequestErrorHandler can tell a failed progress update, which rolls the state back, from
        /// a failed summary save, which keeps the new state.
        /// </summary>
        bool issueProgressUpdated = false;
        /// <summary>
        /// ERP system codes for the issue's product, taken from the shared cache or from the last
        /// request; null after a failed response or one without a result. closeIssue looks up the
        /// case detail's code here to read its level.
        /// </summary>
        private List<ErpSystemCodeData> _erpSystemCodeList = new List<ErpSystemCodeData>();
        /// <summary>
        /// Coefficient entries for the product. It is replaced with an empty list after each
        /// settings request and filled only when difficulty levels apply.
        /// </summary>
        private List<ProductCoefficientInfo> _productCoefficientInfoList = new List<ProductCoefficientInfo>();
        /// <summary>
        /// True only when the coefficient settings contain an entry whose productCode and
        /// serviceRegion both match the issue; any failure in GetProductCoefficientInfo clears it
        /// again. While true, closing also needs a parseable ERP level and a coefficient.
        /// </summary>
        private bool showIssueDifficultyLevel = false;
        KnowledgeSearchCore knowledgeSearchCore = new KnowledgeSearchCore();
        /// <summary>
        /// Version prefixes tried by compareVersion in this order; the first one the product
        /// version starts with, ignoring case, wins.
        /// </summary>
        private List<string> matchVersionInfo = new List<string>()
        {
            "IGP","GP","8.1","9.1","9.3","9.4"
        };

        /// <summary>
        /// The setter clears the remembered Close row, since it belongs to the previous issue, then
        /// reloads the whole panel through InitData. InitData reads the value without a null check,
        /// so ClearData is the way to empty the panel.
        /// </summary>
        public IssueInfo IssueInfo
        {
            get { return _issueInfo; }
            set
            {
                _issueInfo = value;
                _closeIssueProgress = null;
                InitData();
            }
        }

        /// <summary>
        /// Creates the customer service client on first read and reuses it afterwards.
        /// </summary>
        private ICustomerService CustomerSrv
        {
            get
            {
                if (_customerSrv == null)
                {
                    _customerSrv = new CustomerService();

                }
                return _customerSrv;
            }
        }

        /// <summary>
        /// Reuses the process-wide SubProcessService instance, fetched on first read.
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
        /// Creates the chat status client on first read and reuses it afterwards.
        /// </summary>
        private IUserChatStatusService UserChatStatusSrv
        {
            get
            {
                if (_userChatStatusSrv == null)
                {
                    _userChatStatusSrv = new UserChatStatusService();
                }
                return _userChatStatusSrv;
            }
        }

        /// <summary>
        /// Listening to ScrollChanged lets the left and right arrows appear only when the tab
        /// buttons overflow the scroll viewer.
        /// </summary>
        public issueDetailPanel()
        {
            InitializeComponent();
            btnScrollViewer.ScrollChanged += ScrollViewer_ScrollChanged;
        }

        public event EventHandler<ChatAddedEventArgs> ChatAdded;

        /// <summary>
        /// Blanks the panel without asking the server: header buttons are collapsed, text fields
        /// emptied and both lists cleared. It sets the backing field rather than the property, so
        /// InitData does not run with a null issue.
        /// </summary>
        public void ClearData()
        {
            _issueInfo = null;
            //头部信息
            replyBor.Visibility = Visibility.Collapsed;
            closeBor.Visibility = Visibility.Collapsed;
            acceptIssueBor.Visibility = Visibility.Collapsed;
            resolvedBor.Visibility = Visibility.Collapsed;
            updateService.Visibility = Visibility.Collapsed;
            cancelClose.Visibility = Visibility.Collapsed;
            editDescImg.Visibility = Visibility.Collapsed;
            editContactInfo.Visibility = Visibility.Collapsed;
            issueCode.Text = string.Empty;
            issueStatus.Text = string.Empty;
            score.Visibility = Visibility.Hidden;
            issueDate.Text = string.Empty;
            //问题描述
            ReloadMultiLanguage();
            issueDes.Text = string.Empty;
            txtGradeDesc.Text = string.Empty;

            productCode.Text = string.Empty;
            processUser.Text = string.Empty;
            supportUser.Visibility = Visibility.Collapsed;
            supportUser.Text = string.Empty;
            attachListBox.Items.Clear();
            dgOperate.ItemsSource = null;
        }

        /// <summary>
        /// Rebuilds the panel for the current issue. Button visibility is set first from area and
        /// state, then the labels are filled, then four requests run without waiting for each
        /// other. GetIssueDetail can later change the accept and resolve buttons again once the
        /// summary arrives.
        /// </summary>
        private void InitData()
        {
            //头部信息
            acceptIssueBor.Visibility = Visibility.Collapsed;
            resolvedBor.Visibility = Visibility.Collapsed;
            updateService.Visibility = Visibility.Collapsed;
            cancelClose.Visibility = Visibility.Collapsed;
            // CN area: reply, edit description, edit contact, accept and change handler appear for
            // states N and C; resolve and close appear only for N, and cancel-close only for Y.
            if (ChatConst.CurrentUser.IsCNArea)
            {
                supportUser.Visibility = Visibility.Collapsed;

                if (IssueInfo.State == IssueStatus.N || IssueInfo.State == IssueStatus.C)
                {
                    replyBor.Visibility = Visibility.Visible;
                    editDescImg.Visibility = Visibility.Visible;
                    editContactInfo.Visibility = Visibility.Visible;
                    acceptIssueBor.Visibility = Visibility.Visible;
                    updateService.Visibility = Visibility.Visible;
                    if (IssueInfo.State == IssueStatus.N)
                    {
                        //如果是升级到已处理状态
                        resolvedBor.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    replyBor.Visibility = Visibility.Collapsed;
                    editDescImg.Visibility = Visibility.Collapsed;
                    acceptIssueBor.Visibility = Visibility.Collapsed;
                    resolvedBor.Visibility = Visibility.Collapsed;
                    editContactInfo.Visibility = Visibility.Collapsed;
                    updateService.Visibility = Visibility.Collapsed;
                }
                if (IssueInfo.State == IssueStatus.N)
                {
                    closeBor.Visibility = Visibility.Visible;
                }
                else
                {
                    closeBor.Visibility = Visibility.Collapsed;
                }
                if (IssueInfo.State == IssueStatus.Y)
                {
                    cancelClose.Visibility = Visibility.Visible;
                }
                else
                {
                    cancelClose.Visibility = Visibility.Collapsed;
                }

                // These three TW features are never offered in the CN area.
                brLeaveMessage.Visibility = Visibility.Collapsed;
                bdUploadSystemFile.Visibility = Visibility.Collapsed;
                brAuthInstallView.Visibility = Visibility.Collapsed;

            }
            else
            {
                // Other areas hide the TW features first, so that ReloadMultiLanguage, called
                // further down, can show them again only for matching products and CRM ids.
                supportUser.Visibility = Visibility.Collapsed;
                brLeaveMessage.Visibility = Visibility.Collapsed;
                bdUploadSystemFile.Visibility = Visibility.Collapsed;
                brAuthInstallView.Visibility = Visibility.Collapsed;


                // Reply and close are offered only when syncStatus is S; any other value hides
                // both whatever the state. With S, reply needs N or C and close needs N.
                if ("S".Equals(IssueInfo.syncStatus))
                {
                    if (IssueInfo.State == IssueStatus.N || IssueInfo.State == IssueStatus.C)
                    {
                        replyBor.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        replyBor.Visibility = Visibility.Collapsed;
                    }
                    if (IssueInfo.State == IssueStatus.N)
                    {
                        closeBor.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        closeBor.Visibility = Visibility.Collapsed;
                    }

                }
                else
                {
                    replyBor.Visibility = Visibility.Collapsed;
                    closeBor.Visibility = Visibility.Collapsed;
                }
                
                // Leaving messages is a TW-area feature and is shown for every state; the click
                // handler itself refuses state Y.
                if (ChatConst.CurrentUser.IsTWArea)
                {
                    brLeaveMessage.Visibility = Visibility.Visible;//台湾留言功能
                }

            }
            // Header text comes straight from the issue; GetIssueStatus turns the state into its
            // display text.
            issueCode.Text = IssueInfo.CrmId;
            issueStatus.Text = IssueUtils.GetIssueStatus(IssueInfo.State);
            if (ChatConst.CurrentUser.IsCNArea)
            {
                // The customer's score is loaded and shown only for evaluated tickets in the CN
                // area. Hidden rather than Collapsed keeps the header row from shifting.
                if (IssueInfo.State == IssueStatus.P)
                {
                    score.Visibility = Visibility.Visible;
                    txtGradeDesc.Visibility = Visibility.Visible;
                    // Starts the request that fills the score and grade text; both stay empty
                    // until it answers.
                    GetEvaluationData();
                }
                else
                {
                    score.Visibility = Visibility.Hidden;
                    txtGradeDesc.Visibility = Visibility.Hidden;
                }
            }


            // Collapsed until GetIssueDetail finds additional explanations, which it shows only
            // outside the CN area.
            spAdditionalExplanation.Visibility = Visibility.Collapsed;

            if (!ChatConst.CurrentUser.IsCNArea)
            {
                #region
                // A blocking online check on the UI thread. When the customer is offline the chat
                // button is disabled and its background cleared, so openChat cannot be clicked.
                if (UserChatStatusSrv.CheckChatUserIsOnlineV2(IssueInfo.UserId) == true)
                {
                    openChatBor.IsEnabled = true;
                    userOffline.Visibility = Visibility.Collapsed;
                    userOnline.Visibility = Visibility.Visible;
                }
                else
                {
                    openChatBor.IsEnabled = false;
                    spChat.Background = Brushes.Transparent;
                    userOffline.Visibility = Visibility.Visible;
                    userOnline.Visibility = Visibility.Collapsed;
                }
                #endregion
            }

            //问题描述
            issueDate.Text = IssueInfo.Creatdatetime;
            // Runs after the header so the customer, contact, phone and contract labels and the TW
            // fields show the new issue.
            ReloadMultiLanguage();
            issueDes.Text = IssueInfo.Issuedescription;

            // The attachment, progress, coefficient and ERP requests are independent; each
            // response handler writes its own fields, so their finishing order does not matter to
            // the others. GetIssueDetail gets true so it always asks the server here.
            GetIssueAttachments();
            GetIssueDetail(true);
            GetCoefficientSettingProduct();
            GetErpSystemCode();

            // A new issue starts with the tab strip at its left end, so only the right arrow shows
            // a hand cursor.
            btnScrollViewer.ScrollToHorizontalOffset(0);
            LeftButton.Cursor = Cursors.No;
            RightButton.Cursor = Cursors.Hand;
        }

        /// <summary>
        /// Gets the ERP system codes for the issue's product. The cache in ChatConst is keyed by
        /// product code and shared, so a hit returns at once without a request. Only non-empty
        /// results are added to it, so a product without codes is requested again on every load.
        /// </summary>
        private void GetErpSystemCode()
        {
            ConcurrentDictionary<string, List<ErpSystemCodeData>> cacheErpSystemCodeList = ChatConst.CacheErpSystemCodeList;
            string productCode = this.IssueInfo.ProductCode;
            if (cacheErpSystemCodeList != null)
            {
                List<ErpSystemCodeData> list;

                if (cacheErpSystemCodeList.TryGetValue(productCode, out list))
                {
                    this._erpSystemCodeList = list;
                    return;
                }
            }
            // On a cache miss the codes are requested with the product code, the user's access
            // token and the issue's service region.
            IIssueService issueService = new IssueService();
            AsyncRequestExecuter<IssueResponse<List<ErpSystemCodeData>>> httpExecuter = new AsyncRequestExecuter<IssueResponse<List<ErpSystemCodeData>>>();
            httpExecuter.ConfigureRequest(issueService.GetErpSystemCode(productCode, ChatConst.CurrentUser.AccessToken,IssueInfo.ServiceRegion));
            httpExecuter.UseResponseHander(delegate (IssueResponse<List<ErpSystemCodeData>> res)
            {
                this.Dispatcher.Invoke(new Action(delegate ()
                {
                    // A null response or Result leaves the list null, so while difficulty levels
                    // apply the close check treats every ERP code as unknown.
                    if (res != null && res.Result != null)
                    {
                        List<ErpSystemCodeData> arg = res.Result;
                        if (arg.Count > 0)
                        {
                            // TryAdd keeps the list already cached for a product if one was added
                            // meanwhile; this panel still uses its own result.
                            cacheErpSystemCodeList.TryAdd(productCode, arg);
                        }
                        this._erpSystemCodeList = arg;
                    }
                    else
                    {
                        this._erpSystemCodeList = null;
                    }
                }));
            });
            httpExecuter.Error(delegate (IRestResponse<IssueResponse<List<ErpSystemCodeData>>> response)
            {
                // A failed request also leaves no codes, with the same effect on closing as an
                // empty response.
                this._erpSystemCodeList = null;
                if (response.ErrorException != null)
                {
                    LogHelper.ExceptionLog("Chat", "get issueErpSystemCodeData error", response.ErrorException);
                }
                LogHelper.ExceptionLog("Chat", "get issueErpSystemCodeData error", response.Content);
            });
            httpExecuter.Execute();
        }

        /// <summary>
        /// 获取产品系数
        /// </summary>
        /// <returns></returns>
        private void GetCoefficientSettingProduct()
        {
            string productCode = IssueInfo.ProductCode;
            string sericeRegion = this.IssueInfo.ServiceRegion;
            long sid = ApplicationContext.Current.Sid;
            long eid = ApplicationContext.Current.Eid;
            this.showIssueDifficultyLevel = false;

            IIssueService issueService = new IssueService();
            AsyncRequestExecuter<ResBase> httpExecuter = new AsyncRequestExecuter<ResBase>();
            httpExecuter.ConfigureRequest(issueService.GetCoefficientSettingProduct(sericeRegion, productCode, sid.ToString(), eid.ToString(), ChatConst.CurrentUser.Token));
            httpExecuter.UseResponseHander(res =>
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (res != null && res.Code == "0")
                    {
                        if (res.Data != null)
                        {
                            // Data arrives untyped, so it is serialized back to JSON and read
                            // again as a ProductSettingInfo list.
                            List<ProductSettingInfo> productSettingInfos = JsonHelper.DeserializeJsonToList<ProductSettingInfo>(JsonHelper.SerializeObject(res.Data, true, false, "yyyy-MM-dd HH:mm:ss"));
                            if (productSettingInfos != null && productSettingInfos.Count > 0)
                            {
                                // Both fields must match: the same product in another service
                                // region does not turn the flag on.
                                if (productSettingInfos.FindIndex(x => x.productCode == productCode && x.serviceRegion == sericeRegion) >= 0)
                                {
                                    this.showIssueDifficultyLevel = true;
                                }
                            }
                        }
                        else
                        {
                            LogHelper.OperationLog("Chat", "Get Coefficient SettingProduct data is null");
                        }
                    }
                    else
                    {
                        LogHelper.OperationLog("Chat", "Get Coefficient SettingProduct response is null or code !=0");
                    }
                }));
            }).Error(response =>
            {
                if (response.ErrorException != null)
                {
                    LogHelper.ExceptionLog("Chat", "Get Coefficient SettingProduct error", response.ErrorException);
                }
                LogHelper.ExceptionLog("Chat", "Get Coefficient SettingProduct error", response.Content);
            }).SetFinallyHandler(() =>
            {
                // The coefficient list is reset here, so entries from a previous issue never
                // survive; it is refilled only when the flag was set.
                this._productCoefficientInfoList = new List<ProductCoefficientInfo>();
                if (this.showIssueDifficultyLevel)
                {
                    GetProductCoefficientInfo();
                }
            }).Execute();
        }

        /// <summary>
        /// Loads the coefficient entries in the current UI language. Every path that yields no
        /// usable entries, whether an error, a non-zero code, null data or an empty list, sets
        /// showIssueDifficultyLevel back to false, so the extra close checks apply only when
        /// entries exist.
        /// </summary>
        private void GetProductCoefficientInfo()
        {
            string productCode = IssueInfo.ProductCode;
            string sericeRegion = this.IssueInfo.ServiceRegion;
            string language = ApplicationContext.Current.Language;
            long sid = ApplicationContext.Current.Sid;
            long eid = ApplicationContext.Current.Eid;

            IIssueService issueService = new IssueService();
            AsyncRequestExecuter<ResBase> httpExecuter = new AsyncRequestExecuter<ResBase>();
            httpExecuter.ConfigureRequest(issueService.GetProductCoefficientInfo(sericeRegion, productCode, language, sid.ToString(), eid.ToString(), ChatConst.CurrentUser.Token));
            httpExecuter.UseResponseHander(res =>
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (res != null && res.Code == "0")
                    {
                        if (res.Data != null)
                        {
                            // Same JSON round trip as in GetCoefficientSettingProduct, turning the
                            // untyped Data into typed entries.
                            _productCoefficientInfoList = JsonHelper.DeserializeJsonToList<ProductCoefficientInfo>(JsonHelper.SerializeObject(res.Data, true, false, "yyyy-MM-dd HH:mm:ss"));
                            if (_productCoefficientInfoList == null || _productCoefficientInfoList.Count <= 0)
                            {
                                this.showIssueDifficultyLevel = false;
                            }
                        }
                        else
                        {
                            this.showIssueDifficultyLevel = false;
                            LogHelper.OperationLog("Chat", "Get ProductCoefficientInfo data is null");
                        }
                    }
                    else
                    {
                        this.showIssueDifficultyLevel = false;
                        LogHelper.OperationLog("Chat", "Get ProductCoefficientInfo data response is null or code !=0");
                    }
                }));
            }).Error(response =>
            {
                this.showIssueDifficultyLevel = false;
                if (response.ErrorException != null)
                {
                    LogHelper.ExceptionLog("Chat", "Get Coefficient SettingProduct error", response.ErrorException);
                }
                LogHelper.ExceptionLog("Chat", "Get Coefficient SettingProduct error", response.Content);
            }).Execute();
        }

        /// <summary>
        /// Loads the customer's evaluation of this issue into score and txtGradeDesc. Both are
        /// blanked first so an old issue's score does not show while the request runs.
        /// </summary>
        private void GetEvaluationData()
        {
            score.Text = "";
            txtGradeDesc.Text = string.Empty;
            EvaluationService evaServ = new EvaluationService();
            AsyncRequestExecuter<EvaluationGradeGetResponse> httpExecuter = new AsyncRequestExecuter<EvaluationGradeGetResponse>();
            httpExecuter.ConfigureRequest(evaServ.GetEvaluationGrade(ChatConst.CurrentUser.AccessToken, (int)EvaluationGradeType.Issue, this.IssueInfo.IssueId, string.Empty));

            httpExecuter.UseResponseHander(delegate (EvaluationGradeGetResponse res)
            {
                this.Dispatcher.Invoke(new Action(delegate ()
                {
                    // A grade value of 0 counts as no evaluation and leaves the score empty.
                    if (res != null && res.EvaluationGrade != null && res.EvaluationGrade.Evaluation_grade_value != 0)
                    {
                        score.Text = res.EvaluationGrade.Evaluation_grade_value.ToString() + this.TryFindResource("Score");

                        double grade = res.EvaluationGrade.Evaluation_grade_value;
                        // Grades strictly between 0 and 1 use description key 1. Others are
                        // rounded with Math.Round, which rounds halves to even: 3.6 gives 4, 2.5
                        // gives 2 and 3.5 gives 4.
                        if (grade > 0 && grade < 1)
                        {
                            txtGradeDesc.Text = GradeUtil.GradeDescrption[1];
                            txtGradeDesc.Foreground = GradeUtil.GradeDescrptionColor[1];
                        }
                        else
                        {
                            double newGrade = Math.Round(grade);
                            txtGradeDesc.Text = GradeUtil.GradeDescrption[newGrade];
                            txtGradeDesc.Foreground = GradeUtil.GradeDescrptionColor[newGrade];
                        }
                    }
                    else
                    {
                        this.score.Text = "";
                    }
                }));
            });

            // Failures are logged and shown in a message box on the UI thread, using the server's
            // general error text when ResponseErrorHelper can read one.
            httpExecuter.Error(delegate (IRestResponse<EvaluationGradeGetResponse> response)
            {
                if (response.ErrorException != null)
                {
                    LogHelper.ExceptionLog("Chat", "get all issue error", response.ErrorException);
                }
                LogHelper.ExceptionLog("Chat", "get all issue error", response.Content);


                Dispatcher.Invoke(new Action(() =>
                {
                    var erroMsg = string.Empty;
                    if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out erroMsg))
                    {
                        erroMsg = TryFindResource("ConnectError") as string;
                    }
                    ScpMessageBox.Show(erroMsg, MessageBoxImage.Error);
                }));
            });
            httpExecuter.Execute();
        }

        /// <summary>
        /// 获取工单附件信息
        /// </summary>
        private void GetIssueAttachments()
        {
            if (IssueInfo.IssueAttachmentFiles != null)
            {
                foreach (var item in IssueInfo.IssueAttachmentFiles)
                {
                    AttachmentControl control = new AttachmentControl(item);
                    control.Margin = new Thickness(5, 0, 5, 0);
                    attachListBox.Items.Add(control);
                }
            }
            // Loads the attachment list from the server. After a Code 0 reply
            // IssueInfo.IssueAttachmentFiles holds the files or an empty list; after another code
            // or a request error it is null. Every outcome without files shows one read-only
            // NoAttachment text box instead of attachment controls.
            attachListBox.Items.Clear();
            IIssueService issueService = new IssueService();
            AsyncRequestExecuter<IssueAttachmentsGetResponse> httpExecuter = new AsyncRequestExecuter<IssueAttachmentsGetResponse>();
            httpExecuter.ConfigureRequest(issueService.GetIssueAttachments(IssueInfo.IssueId, ChatConst.CurrentUser.AccessToken));

            httpExecuter.UseResponseHander(delegate (IssueAttachmentsGetResponse res)
            {
                this.Dispatcher.Invoke(new Action(delegate ()
                {
                    if (res != null && res.Code == "0")
                    {
                        if (res.IssueAttachmentFiles != null)
                        {
                            // The fetched list replaces the one on the issue, so later readers see
                            // the server's copy.
                            IssueInfo.IssueAttachmentFiles = res.IssueAttachmentFiles;

                            foreach (var item in res.IssueAttachmentFiles)
                            {
                                AttachmentControl control = new AttachmentControl(item);
                                control.Margin = new Thickness(5, 0, 5, 0);

                                attachListBox.Items.Add(control);
                            }
                        }
                        else
                        {
                            IssueInfo.IssueAttachmentFiles = new List<IssueAttachmentFile>();
                            TextBox txtContent = new TextBox();
                            txtContent.Text = TryFindResource("NoAttachment") as string;
                            txtContent.IsReadOnly = true;
                            txtContent.Background = null;
                            txtContent.Foreground = Brushes.Black;
                            attachListBox.Items.Add(txtContent);
                        }
                    }
                    else
                    {
                        IssueInfo.IssueAttachmentFiles = null;
                        TextBox txtContent = new TextBox();
                        txtContent.Text = TryFindResource("NoAttachment") as string;
                        txtContent.IsReadOnly = true;
                        txtContent.Background = null;
                        txtContent.Foreground = Brushes.Black;
                        attachListBox.Items.Add(txtContent);
                    }
                }));
            });

            httpExecuter.Error(delegate (IRestResponse<IssueAttachmentsGetResponse> response)
            {
                if (response.ErrorException != null)
                {
                    LogHelper.ExceptionLog("Chat", "get all issue error", response.ErrorException);
                }
                LogHelper.ExceptionLog("Chat", "get all issue error", response.Content);
                Dispatcher.Invoke(new Action(() =>
                {
                    IssueInfo.IssueAttachmentFiles = null;
                    TextBox txtContent = new TextBox();
                    txtContent.Text = TryFindResource("NoAttachment") as string;
                    txtContent.IsReadOnly = true;
                    txtContent.Background = null;
                    txtContent.Foreground = Brushes.Black;
                    attachListBox.Items.Add(txtContent);
                    var erroMsg = string.Empty;
                    if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out erroMsg))
                    {
                        erroMsg = TryFindResource("ConnectError") as string;
                    }
                    ScpMessageBox.Show(erroMsg, MessageBoxImage.Error);
                }));
            });
            httpExecuter.Execute();
        }

        /// <summary>
        /// Loads the progress history, summary, staff, contact details and additional explanations.
        /// Outside the CN area, with isReset false and progresses already on the issue, it only
        /// redraws both grids from IssueInfo; every call in this class passes true, so each one
        /// asks the server.
        /// </summary>
        private void GetIssueDetail(bool isReset)
        {
            if (this.IssueInfo == null)
            {
                spAdditionalExplanation.Visibility = Visibility.Collapsed;
                return;
            }
            if (!ChatConst.CurrentUser.IsCNArea)
            {
                //当前进度表中数据不为null且不重置时，直接填充到控件中
                if (IssueInfo != null && IssueInfo.IssueProgresses != null && isReset == false)
                {
                    // Highest id first, the same order the server path uses.
                    dgOperate.ItemsSource = IssueInfo.IssueProgresses.OrderByDescending(p => p.id).ToList();
                    if (this.IssueInfo.IssueAdditionalExplanation != null && this.IssueInfo.IssueAdditionalExplanation.Count > 0)
                    {
                        this.spAdditionalExplanation.Visibility = Visibility.Visible;
                        this.dgAdditionalExplanation.ItemsSource = this.IssueInfo.IssueAdditionalExplanation.OrderByDescending(p => p.id).ToList();
                    }
                    else
                    {
                        this.spAdditionalExplanation.Visibility = Visibility.Collapsed;
                        this.dgAdditionalExplanation.ItemsSource = null;
                    }

                    return;
                }
            }
            IIssueService issueService = new IssueService();
            AsyncRequestExecuter<IssueProgressGetResponse> httpExecuter = new AsyncRequestExecuter<IssueProgressGetResponse>();
            httpExecuter.ConfigureRequest(issueService.GetIssueProgress(IssueInfo.IssueId, "", ChatConst.CurrentUser.AccessToken));

            httpExecuter.UseResponseHander(delegate (IssueProgressGetResponse res)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    // The whole refresh depends on res.Issue.issueProgresses; without it the grids
                    // are cleared and the labels keep their earlier text.
                    if (res != null && res.Issue != null && res.Issue.issueProgresses != null)
                    {
                        dgOperate.ItemsSource = res.Issue.issueProgresses.OrderByDescending(p => p.id).ToList();
                        //增加判断逻辑，若当前工单进度表数据为空时，则创建一个新对象，避免后端调用空值bug
                        if (IssueInfo.IssueProgresses == null)
                        {
                            // The list is cleared and refilled in place rather than replaced, so
                            // any other holder of this list instance sees the new rows. It keeps
                            // server order, while the grid gets a sorted copy.
                            IssueInfo.IssueProgresses = new List<IssueProgress>();
                        }
                        IssueInfo.IssueProgresses.Clear();
                        IssueInfo.IssueProgresses.AddRange(res.Issue.issueProgresses);
                        if (IssueInfo.IssueSummary == null)
                        {
                            IssueInfo.IssueSummary = new IssueSummary();
                        }
                        IssueInfo.IssueSummary = res.Issue.issueSummary;
                        if (IssueInfo.issueKbshare == null)
                        {
                            IssueInfo.issueKbshare = new IssueKbshare();
                        }
                        IssueInfo.issueKbshare = res.Issue.issueKbshare;
                        // Staff, category, user id and submitter are copied onto the issue;
                        // openChat, ReloadMultiLanguage and the labels below read them from there.
                        IssueInfo.serviceStaff = res.Issue.serviceStaff;
                        IssueInfo.supportStaff = res.Issue.supportStaff;
                        IssueInfo.productCategory = res.Issue.productCategory;
                        IssueInfo.UserId = res.Issue.userId;
                        IssueInfo.submitName = res.Issue.submitName;
                        IssueInfo.submitNote = res.Issue.submitNote;
                        IssueInfo.submitUserName = res.Issue.submitUserName;
                        //处理人
                        String handlerTitle = TryFindResource("HandlerName1") as string;
                        String productTitle = TryFindResource("ProductTitle") as string;
                        String supportStaffTitle = TryFindResource("SupportStaffTitle") as string;

                        // Each label is a resource title plus a value; the product label reads
                        // code, a dash and category, so code 12 with category AB shows 12-AB after
                        // the title.
                        handlerTitle = handlerTitle + IssueInfo.serviceStaff;
                        productTitle = productTitle + IssueInfo.ProductCode + "-" + IssueInfo.productCategory;
                        supportStaffTitle = supportStaffTitle + IssueInfo.supportStaff;
                        LogHelper.OperationLog("Chat", "productCode :" + productTitle);
                        processUser.Text = handlerTitle;
                        //产品
                        productCode.Text = productTitle;
                        //提单人
                        String submitUserTitle = TryFindResource("SubmitUserTitle") as string;
                        String submitNote = "";
                        if (!string.IsNullOrWhiteSpace(IssueInfo.submitNote))
                        {
                            submitNote = "(" + IssueInfo.submitNote + ")";
                        }
                        submitUserTitle = submitUserTitle + IssueInfo.submitName + submitNote;
                        submitUser.Text = submitUserTitle;

                        // Users outside CN get the PhoneTitle3 wording, the same choice
                        // ReloadMultiLanguage makes.
                        String PhoneTitle = ChatConst.CurrentUser.ServiceRegion != "CN" ? TryFindResource("PhoneTitle3") as string : TryFindResource("PhoneTitle") as string;

                        String EMailTitle = TryFindResource("EMail") as string;
                        String QQTitle = TryFindResource("QQ") as string;
                        String CellPhoneTitle = TryFindResource("CellPhoneTitle") as string;
                        String PhoneExtTitle = TryFindResource("PhoneExtTitle") as string;
                        // Contact labels are rewritten only when the response carries userContact;
                        // otherwise the values ReloadMultiLanguage wrote from the issue stay.
                        if (res.Issue.userContact != null)
                        {

                            if (ChatConst.CurrentUser.ServiceRegion != "CN")
                            {
                                // Outside CN phone01 is split into number and extension; when the
                                // split gives no extension, phone02 is used, and phone03 fills the
                                // cell phone label.
                                PhoneAndPhoneExt phoneAndPhoneExt = PhoneSplitHelper.SplitPhone(res.Issue.userContact.phone01);
                                PhoneTitle += phoneAndPhoneExt.Phone;
                                PhoneExtTitle += phoneAndPhoneExt.PhoneExt == null || phoneAndPhoneExt.PhoneExt == "" ? (res.Issue.userContact.phone02 == null ? "" : res.Issue.userContact.phone02) : phoneAndPhoneExt.PhoneExt;
                                CellPhoneTitle += res.Issue.userContact.phone03 == null ? "" : res.Issue.userContact.phone03;
                            }
                            else
                            {
                                PhoneTitle += res.Issue.userContact.phone01;
                                // In CN the extension label keeps its bare title; the
                                // null-coalescing only covers a missing resource.
                                PhoneExtTitle = PhoneExtTitle ?? "";
                            }
                            QQTitle += res.Issue.userContact.qq;
                            phone.Text = PhoneTitle;
                            qq.Text = QQTitle;
                            phoneExt.Text = PhoneExtTitle;
                            cellPhone.Text = CellPhoneTitle;
                        }
                        if (!ChatConst.CurrentUser.IsCNArea)
                        {
                            // Outside CN the support staff label is shown only when supportStaff
                            // is non-empty.
                            supportUser.Text = supportStaffTitle;
                            if (res.Issue.supportStaff != null && "".Equals(res.Issue.supportStaff) == false)
                            {
                                supportUser.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                supportUser.Visibility = Visibility.Collapsed;

                            }
                        }

                        // FindLast runs over the list in server order, not the sorted grid copy,
                        // and picks the Close row that closeIssue, ShowReply and cancelClose use.
                        _closeIssueProgress = IssueInfo.IssueProgresses?.FindLast(o => { return o.processType.Equals(IssueProcessType.Close.ToString()); });

                        dgAdditionalExplanation.ItemsSource = null;

                        if (ChatConst.CurrentUser.IsCNArea)
                        {
                            // CN: accept is offered for N and C until the summary records an
                            // acceptTime, and resolve only for N. This refines what InitData
                            // showed before the summary was known.
                            if (IssueInfo.State == IssueStatus.N || IssueInfo.State == IssueStatus.C)
                            {
                                acceptIssueBor.Visibility = Visibility.Visible;
                                if (IssueInfo.IssueSummary != null && !string.IsNullOrEmpty(IssueInfo.IssueSummary.acceptTime))
                                {
                                    acceptIssueBor.Visibility = Visibility.Collapsed;
                                }
                                if (IssueInfo.State == IssueStatus.N)
                                {
                                    resolvedBor.Visibility = Visibility.Visible;
                                }
                            }
                            else
                            {
                                acceptIssueBor.Visibility = Visibility.Collapsed;
                                resolvedBor.Visibility = Visibility.Collapsed;
                            }
                        }

                        // Outside CN the explanations are shown highest id first and copied into
                        // the issue's list in place, which is what a later call with isReset false
                        // would redraw.
                        if (!ChatConst.CurrentUser.IsCNArea)
                        {
                            if (res.Issue.issueAdditionalExplanation != null && res.Issue.issueAdditionalExplanation.Count > 0)
                            {
                                this.spAdditionalExplanation.Visibility = Visibility.Visible;
                                this.dgAdditionalExplanation.ItemsSource = res.Issue.issueAdditionalExplanation.OrderByDescending(p => p.id).ToList();
                                if (this.IssueInfo.IssueAdditionalExplanation == null)
                                {
                                    this.IssueInfo.IssueAdditionalExplanation = new List<IssueAdditionalExplanation>();
                                }
                                this.IssueInfo.IssueAdditionalExplanation.Clear();
                                this.IssueInfo.IssueAdditionalExplanation.AddRange(res.Issue.issueAdditionalExplanation);
                            }
                            else
                            {
                                this.spAdditionalExplanation.Visibility = Visibility.Collapsed;
                            }
                        }
                        return;
                    }
                    else
                    {
                        // Without a progress list both grids are emptied and the explanation panel
                        // hidden.
                        dgOperate.ItemsSource = null;
                        this.spAdditionalExplanation.Visibility = Visibility.Collapsed;
                        this.dgAdditionalExplanation.ItemsSource = null;
                    }
                }));

            });

            // Errors are logged and shown; the grids keep whatever they showed before.
            httpExecuter.Error(delegate (IRestResponse<IssueProgressGetResponse> response)
            {
                if (response.ErrorException != null)
                {
                    LogHelper.ExceptionLog("Chat", "get all issue error", response.ErrorException);
                }
                LogHelper.ExceptionLog("Chat", "get all issue error", response.Content);
                Dispatcher.Invoke(new Action(() =>
                {
                    var erroMsg = string.Empty;
                    if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out erroMsg))
                    {
                        erroMsg = TryFindResource("ConnectError") as string;
                    }
                    ScpMessageBox.Show(erroMsg, MessageBoxImage.Error);
                }));
            });
            httpExecuter.Execute();
        }


        /// <summary>
        /// 关闭工单按钮点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void closeIssue_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Without case detail nothing can be checked. OK in the prompt opens the reply window,
            // where detail can be entered, and Cancel just returns; the state is unchanged either
            // way.
            if (IssueInfo.IssueCasedetail == null)
            {
                if (ScpMessageBox.Show(TryFindResource("IssueCasedetailIsEmpty1") as string, TryFindResource("Tip") as string, ScpMessageButtonType.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                {
                    ShowReply();
                    return;
                }
                else
                {
                    return;
                }
            }

            // CN also needs ERP system code, classification and program code. The else-if chain
            // stops at the first empty one, and any gap gives the same prompt.
            if (ChatConst.CurrentUser.IsCNArea)
            {
                bool bl = false;
                if (IssueInfo.IssueCasedetail.ErpSystemCode == null || "".Equals(IssueInfo.IssueCasedetail.ErpSystemCode))
                {
                    bl = true;
                }
                else if (IssueInfo.IssueCasedetail.IssueClassification == null || "".Equals(IssueInfo.IssueCasedetail.IssueClassification))
                {
                    bl = true;
                }
                else if (IssueInfo.IssueCasedetail.ProgramCode == null || "".Equals(IssueInfo.IssueCasedetail.ProgramCode))
                {
                    bl = true;
                }
                if (bl)
                {
                    if (ScpMessageBox.Show(TryFindResource("IssueCasedetailIsEmpty1") as string, TryFindResource("Tip") as string, ScpMessageButtonType.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                    {
                        ShowReply();
                        return;
                    }
                    else
                    {
                        return;
                    }
                }
            }
            // With difficulty levels on, in any area, the ERP code must be found in
            // _erpSystemCodeList with a level that parses as an int, coefficientId must have a
            // value, and a coefficient entry with a level must exist for the issue's product and
            // region. A level of 3 passes; a blank, missing or non-numeric level sets the flag.
            if (this.showIssueDifficultyLevel)
            {
                bool flag = false;
                if (IssueInfo.IssueCasedetail.ErpSystemCode == null || "".Equals(IssueInfo.IssueCasedetail.ErpSystemCode))
                {
                    flag = true;
                }
                // An empty code has already set the flag above but is still looked up here; only a
                // null code skips the lookup.
                if (IssueInfo.IssueCasedetail.ErpSystemCode != null)
                {
                    ErpSystemCodeData erpTemp = this._erpSystemCodeList?.Find(x => x.ErpSystemCode == IssueInfo.IssueCasedetail.ErpSystemCode);
                    int level = 0;
                    if (erpTemp == null || erpTemp.level == null || erpTemp.level == "" || (int.TryParse(erpTemp.level, out level)) == false)
                    {
                        flag = true;
                    }
                }
                if (!IssueInfo.IssueCasedetail.coefficientId.HasValue)
                {
                    flag = true;
                }
                if (IssueInfo.IssueCasedetail.coefficientId.HasValue)
                {
                    // The entry is chosen by product and region only; coefficientId itself is not
                    // compared.
                    ProductCoefficientInfo temp = this._productCoefficientInfoList.Find(x => x.productCode == IssueInfo.ProductCode && x.serviceRegion == IssueInfo.ServiceRegion);
                    if (temp == null || temp.level == null)
                    {
                        flag = true;
                    }
                }


                if (flag)
                {
                    if (ScpMessageBox.Show(TryFindResource("IssueCasedetailIsEmpty1") as string, TryFindResource("Tip") as string, ScpMessageButtonType.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                    {
                        ShowReply();
                        return;
                    }
                    else
                    {
                        return;
                    }
                }
            }
            // Only after every check passes is the user asked to confirm the close.
            if (ScpMessageBox.Show(TryFindResource("ClosingQuestion") as string, TryFindResource("ClosingCase") as string,
               ScpMessageButtonType.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
            {
                // Remembers the state before the change, which a failed request puts back.
                // issueSummaryResponseHandler compares it with IssueInfo.State to choose between
                // raising IssueChanged and a local refresh.
                processStatus = IssueInfo.State.ToString();
                // Cleared so RequestErrorHandler treats a failure of the coming request as a
                // failed progress update.
                issueProgressUpdated = false;
                // The state becomes Y before the request; ResponseHandler or RequestErrorHandler
                // puts the saved state back if the update fails.
                IssueInfo.State = IssueStatus.Y;

                // Reusing the remembered Close row keeps its id in the request; when there is none
                // a fresh row is sent.
                IssueProgress issueProgress = _closeIssueProgress ?? new IssueProgress();

                issueProgress.issueId = IssueInfo.IssueId;
                issueProgress.crmId = IssueInfo.CrmId;
                issueProgress.description = TryFindResource("ClosingCaseDesc") as string;
                issueProgress.processor = ChatConst.StaffUserInfo.UserId;
                issueProgress.workno = ChatConst.StaffUserInfo.WorkNo;
                issueProgress.processType = IssueProcessType.Close.ToString();
                issueProgress.replyType = IssueReplyType.A.ToString();
                // The time comes from EsCloudDateTimeService rather than the local clock,
                // formatted yyyy-MM-dd HH:mm:ss.
                issueProgress.processTime = EsCloudDateTimeService.Instence().Now.ToString("yyyy-MM-dd HH:mm:ss");

                // A trimmed IssueInfo carries only the ids, syncStatus, case detail and the single
                // Close row to the server.
                IssueInfo issueinfo = new IssueInfo();
                issueinfo.CrmId = IssueInfo.CrmId;
                issueinfo.IssueId = IssueInfo.IssueId;
                issueinfo.syncStatus = IssueInfo.syncStatus;
                issueinfo.IssueCasedetail = IssueInfo.IssueCasedetail;
                issueinfo.IssueProgresses = new List<IssueProgress>();
                issueinfo.IssueProgresses.Add(issueProgress);

                IIssueService issueService = new IssueService();

                Spinner spinner = new Spinner();
                spinner.Owner = Window.GetWindow(this);
                // Set before Execute so the handlers that follow see closed.
                processButton = "closed";
                AsyncRequestExecuter<SimpleResponse> httpExecuter = new AsyncRequestExecuter<SimpleResponse>();
                // CloseIssue also gets the staff department and user id; the reply goes to
                // ResponseHandler, a request failure to RequestErrorHandler.
                httpExecuter.UseSpinner(spinner).
                    ConfigureRequest(issueService.CloseIssue(issueinfo, ChatConst.StaffUserInfo.Department, ChatConst.StaffUserInfo.UserId, ChatConst.CurrentUser.AccessToken)).
                    UseResponseHander(ResponseHandler).Error(RequestErrorHandler).Execute();

            }
        }

        /// <summary>
        /// 办件中按钮点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void acceptIssue_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Accepting asks for confirmation, then moves the issue to N through the same
            // save-state, send and restore-on-failure path as closing.
            if (ScpMessageBox.Show(TryFindResource("AcceptIssueQuestion") as string, TryFindResource("AcceptCase") as string,
                ScpMessageButtonType.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
            {
                processStatus = IssueInfo.State.ToString();
                issueProgressUpdated = false;
                IssueInfo.State = IssueStatus.N;

                IssueProgress issueProgress = new IssueProgress();

                issueProgress.issueId = IssueInfo.IssueId;
                issueProgress.crmId = IssueInfo.CrmId;
                issueProgress.description = TryFindResource("AcceptCaseDesc") as string;
                issueProgress.processor = ChatConst.StaffUserInfo.UserId;
                issueProgress.workno = ChatConst.StaffUserInfo.WorkNo;
                issueProgress.processType = IssueProcessType.Process.ToString();
                issueProgress.replyType = IssueReplyType.A.ToString();
                // Accepting records zero hours of work.
                issueProgress.processHours = 0;
                issueProgress.processTime = EsCloudDateTimeService.Instence().Now.ToString("yyyy-MM-dd HH:mm:ss");


                // Without case detail an empty one is stored on the issue itself, so the request
                // carries one. Its empty ERP code, classification and program code later make the
                // CN close check prompt for detail.
                if (IssueInfo.IssueCasedetail == null)
                {
                    IssueInfo.IssueCasedetail = new IssueCasedetail();
                    IssueInfo.IssueCasedetail.ErpSystemCode = "";
                    IssueInfo.IssueCasedetail.IssueClassification = "";
                    IssueInfo.IssueCasedetail.ProgramCode = "";
                }

                // Unlike the close request, this trimmed issue carries no syncStatus.
                IssueInfo issueinfo = new IssueInfo();
                issueinfo.CrmId = IssueInfo.CrmId;
                issueinfo.IssueId = IssueInfo.IssueId;
                issueinfo.IssueCasedetail = IssueInfo.IssueCasedetail;
                issueinfo.IssueProgresses = new List<IssueProgress>();
                issueinfo.IssueProgresses.Add(issueProgress);

                processButton = "accept";
                IIssueService issueService = new IssueService();

                Spinner spinner = new Spinner();
                spinner.Owner = Window.GetWindow(this);
                AsyncRequestExecuter<SimpleResponse> httpExecuter = new AsyncRequestExecuter<SimpleResponse>();
                httpExecuter.UseSpinner(spinner).
                        ConfigureRequest(issueService.UpdateIssueProgress(issueinfo, ChatConst.CurrentUser.AccessToken)).
                        UseResponseHander(ResponseHandler).Error(RequestErrorHandler).Execute(true);
            }
        }

        /// <summary>
        /// 已处理问题
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void resolved_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Resolving has no confirmation prompt; otherwise it follows the accept flow with the
            // ResolvedCaseDesc description and processButton resolved, and it also sets the state
            // to N.
            processStatus = IssueInfo.State.ToString();
            issueProgressUpdated = false;
            IssueInfo.State = IssueStatus.N;

            IssueProgress issueProgress = new IssueProgress();

            issueProgress.issueId = IssueInfo.IssueId;
            issueProgress.crmId = IssueInfo.CrmId;
            issueProgress.description = TryFindResource("ResolvedCaseDesc") as string;
            issueProgress.processor = ChatConst.StaffUserInfo.UserId;
            issueProgress.workno = ChatConst.StaffUserInfo.WorkNo;
            issueProgress.processType = IssueProcessType.Process.ToString();
            issueProgress.replyType = IssueReplyType.A.ToString();
            issueProgress.processHours = 0;
            issueProgress.processTime = EsCloudDateTimeService.Instence().Now.ToString("yyyy-MM-dd HH:mm:ss");


            if (IssueInfo.IssueCasedetail == null)
            {
                IssueInfo.IssueCasedetail = new IssueCasedetail();
                IssueInfo.IssueCasedetail.ErpSystemCode = "";
                IssueInfo.IssueCasedetail.IssueClassification = "";
                IssueInfo.IssueCasedetail.ProgramCode = "";
            }

            IssueInfo issueinfo = new IssueInfo();
            issueinfo.CrmId = IssueInfo.CrmId;
            issueinfo.IssueId = IssueInfo.IssueId;
            issueinfo.IssueCasedetail = IssueInfo.IssueCasedetail;
            issueinfo.IssueProgresses = new List<IssueProgress>();
            issueinfo.IssueProgresses.Add(issueProgress);

            processButton = "resolved";
            IIssueService issueService = new IssueService();

            Spinner spinner = new Spinner();
            spinner.Owner = Window.GetWindow(this);
            AsyncRequestExecuter<SimpleResponse> httpExecuter = new AsyncRequestExecuter<SimpleResponse>();
            httpExecuter.UseSpinner(spinner).
                    ConfigureRequest(issueService.UpdateIssueProgress(issueinfo, ChatConst.CurrentUser.AccessToken)).
                    UseResponseHander(ResponseHandler).Error(RequestErrorHandler).Execute(true);
        }

        /// <summary>
        /// Finishes the close, accept and resolve requests. Only Code "200" counts as success. Any
        /// other response puts back the state from before the click, shows the failure text chosen
        /// by processButton and stops here, so the issue summary is written only after the progress
        /// update went through. Each of the three buttons sets processButton before its request,
        /// so a failure text is always found.
        /// </summary>
        private void ResponseHandler(SimpleResponse response)
        {
            string errorMsg = string.Empty;
            bool isUpdateIssueSummary = true;
            bool isError = false;
            // The progress request signals success with Code 200, while the summary save checked
            // in issueSummaryResponseHandler uses Code 0.
            if (response != null && response.Code == "200")
            {
                isError = false;
                isUpdateIssueSummary = true;
                issueProgressUpdated = true;
            }
            else
            {
                // The restore parses the enum name saved at the click, so processStatus must hold
                // a valid IssueStatus name here.
                IssueInfo.State = (IssueStatus)Enum.Parse(typeof(IssueStatus), processStatus);
                switch (processButton)
                {
                    case "resolved":
                        errorMsg = TryFindResource("ResolvedFailed") as string;
                        break;
                    case "accept":
                        errorMsg = TryFindResource("AcceptFailed") as string;
                        break;
                    case "closed":
                        errorMsg = TryFindResource("ClosingFailed") as string;
                        break;
                }
                isError = true;
                isUpdateIssueSummary = false;
            }

            if (!string.IsNullOrWhiteSpace(errorMsg))
            {
                if (isError)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        ScpMessageBox.Show(errorMsg, MessageBoxImage.Asterisk);
                    }));
                }
                if (!isUpdateIssueSummary)
                {
                    return;
                }
            }

            // Reached after a successful progress update: the summary save records the action and
            // a finish time, again taken from EsCloudDateTimeService.
            string finishTime = EsCloudDateTimeService.Instence().Now.ToString("yyyy-MM-dd HH:mm:ss");
            IIssueService issueSrv = new IssueService();
            AsyncRequestExecuter<SimpleResponse> httpExecuter = new AsyncRequestExecuter<SimpleResponse>();
            httpExecuter.ConfigureRequest(issueSrv.SaveIssueSummary(IssueInfo.IssueId, processButton, finishTime, ChatConst.CurrentUser.AccessToken));
            // A failed summary save reaches RequestErrorHandler with issueProgressUpdated already
            // true, so the new state is kept.
            httpExecuter.UseResponseHander(issueSummaryResponseHandler).
                  Error(RequestErrorHandler).Execute();
        }

        /// <summary>
        /// Handles the summary save. Its code is only logged, and the success message for the
        /// action is shown either way, since ResponseHandler sends the summary only after a
        /// successful progress update.
        /// </summary>
        private void issueSummaryResponseHandler(SimpleResponse res)
        {
            string successMsg = "";
            if (res != null)
            {
                if (res.Code == "0")
                {
                    LogHelper.OperationLog("Chat", "save issuesummary " + processButton + " success");
                }
                else
                {
                    LogHelper.ExceptionLog("Chat", "save issuesummary " + processButton + " error", res.ErrMsg);
                }
            }
            else
            {
                LogHelper.ExceptionLog("Chat", "save issuesummary  " + processButton + " error", new Exception("res is null"));
            }
            switch (processButton)
            {
                case "resolved":
                    successMsg = TryFindResource("ResolvedSuccess") as string;
                    break;
                case "accept":
                    successMsg = TryFindResource("AcceptSuccess") as string;
                    break;
                case "closed":
                    successMsg = TryFindResource("ClosingSuccess") as string;
                    break;
            }

            Dispatcher.Invoke(new Action(() =>
            {
                ScpMessageBox.Show(successMsg, MessageBoxImage.Asterisk);
                // A changed state is reported through IssueChanged, for example C to N on accept
                // or N to Y on close. An unchanged state, such as resolving an issue already in N,
                // is refreshed here with GetIssueDetail and a new status text.
                if (processStatus != IssueInfo.State.ToString())
                {
                    if (IssueChanged != null)
                    {
                        IssueChanged(this, new EventArgs());
                    }
                }
                else
                {
                    GetIssueDetail(true);
                    if (IssueInfo != null)
                    {
                        issueStatus.Text = IssueUtils.GetIssueStatus(IssueInfo.State);
                    }
                }
            }));
        }

        private void RequestErrorHandler(IRestResponse<SimpleResponse> response)
        {
            // The summary save also ends here, after the progress update went through. Only a
            // failed progress update puts back the state from before the click.
            if (!issueProgressUpdated)
            {
                IssueInfo.State = (IssueStatus)Enum.Parse(typeof(IssueStatus), processStatus);
            }
            if (response.ErrorException != null)
            {
                LogHelper.ExceptionLog("Chat", "update issueprogress " + processButton + " error", response.ErrorException);
            }
            LogHelper.ExceptionLog("Chat", "update issueprogress " + processButton + " error", response.Content);
            Dispatcher.Invoke(new Action(() =>
            {
                var erroMsg = string.Empty;
                if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out erroMsg))
                {
                    erroMsg = TryFindResource("ConnectError") as string;
                }
                ScpMessageBox.Show(erroMsg, MessageBoxImage.Error);
            }));
        }

        /// <summary>
        /// 知识检索
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void searchKnowledge_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Runs a knowledge search on the issue description. The in-process search is tried
            // first; only when Run returns false is the separate searcher started with
            // command-line flags.
            IssueInfo issue = this.IssueInfo;
            if (issue == null)
            {
                return;
            }
            UserInfoParameter userInfoParameter;
            this.SetUserInfoParameter(out userInfoParameter);
            // Any region other than CN is sent as TW.
            string serviceRegion = ChatConst.CurrentUser.ServiceRegion == "CN" ? "CN" : "TW";
            // A blank session key becomes scp_session for the in-process search only; the fallback
            // below adds -sessionKey only when the real key is set.
            string sessionKey = string.IsNullOrWhiteSpace(ChatConst.SessionKey) ? "scp_session" : ChatConst.SessionKey;
            if (!this.knowledgeSearchCore.Run(KnowledgeSourceType.SIM, Core.KnowledgeSearch.ModuleType.kb, ChatConst.CurrentUser.AccessToken, Core.KnowledgeSearch.OpenType.kbsearch, "", "", "", issue.Issuedescription, userInfoParameter, serviceRegion, sessionKey))
            {
                // The description and nickname are Base64 encoded from UTF-8, so spaces and line
                // breaks cannot split them into several arguments. A full line reads -showdetail N
                // -u id -username b64 -at token -st b64 -product code -sessionKey key, and each
                // flag after -showdetail is left out when its value is blank.
                string detailBase = Base64Helper.EncodeBase64(Encoding.UTF8, issue.Issuedescription);
                StringBuilder sb = new StringBuilder("-showdetail N");
                UserSession userSession = ChatConst.CurrentUser;
                string userId = userSession.UserId;
                if (!string.IsNullOrWhiteSpace(userId))
                {
                    sb.Append(" -u ");
                    sb.Append(userId);
                }
                string nickName = Base64Helper.EncodeBase64(Encoding.UTF8, userSession.UserNickName);
                if (!string.IsNullOrWhiteSpace(nickName))
                {
                    sb.Append(" -username ");
                    sb.Append(nickName);
                }
                string token = userSession.AccessToken;
                if (!string.IsNullOrWhiteSpace(token))
                {
                    sb.Append(" -at ");
                    sb.Append(token);
                }
                if (!string.IsNullOrWhiteSpace(detailBase))
                {
                    sb.Append(" -st ");
                    sb.Append(detailBase);
                }
                string productCode = issue.ProductCode;
                if (!string.IsNullOrWhiteSpace(productCode))
                {
                    sb.Append(" -product ");
                    sb.Append(productCode);
                }
                string currentSessionKey = ChatConst.SessionKey;
                if (!string.IsNullOrWhiteSpace(currentSessionKey))
                {
                    sb.Append(" -sessionKey ");
                    sb.Append(currentSessionKey);
                }
                string exeFolder = AppDomain.CurrentDomain.BaseDirectory;
                string processId;
                // On failure the out value carries the message shown to the user.
                if (!this.SubProcessSrv.OpenWithParams(Path.Combine(exeFolder, SEARCH_EXE), sb.ToString(), out processId))
                {
                    ScpMessageBox.Show(processId, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Collects the signed-in user's identity, token, region and customer data into the
        /// parameter object the knowledge search takes. Product info comes from ApplicationContext,
        /// while customer and user details come from ChatConst.CurrentUser.
        /// </summary>
        private void SetUserInfoParameter(out UserInfoParameter userInfoParameter)
        {
            userInfoParameter = new UserInfoParameter();
            userInfoParameter.userId = ChatConst.CurrentUser.UserId;
            userInfoParameter.accessToken = ChatConst.CurrentUser.AccessToken;
            userInfoParameter.userName = ChatConst.CurrentUser.UserName;
            userInfoParameter.userNickName = ChatConst.CurrentUser.UserNickName;
            userInfoParameter.isServiceProviderStaff = ChatConst.CurrentUserIsStaff;
            userInfoParameter.sid = ChatConst.CurrentUser.Sid.ToString();
            userInfoParameter.eid = ChatConst.CurrentUser.Eid.ToString();
            userInfoParameter.serviceCode = ChatConst.CurrentUser.ServiceCode;
            userInfoParameter.language = ChatConst.CurrentUser.Language;
            userInfoParameter.connectArea = ChatConst.CurrentUser.ConnectArea;
            userInfoParameter.serviceRegion = ChatConst.CurrentUser.ServiceRegion;
            userInfoParameter.machineRegion = ChatConst.CurrentUser.MachineRegion;
            ProductInfo productInfo = new ProductInfo
            {
                ProductCode = ApplicationContext.Current.CustomerBasicInfo.ProductInfo.ProductCode,
                ProductCategory = ApplicationContext.Current.CustomerBasicInfo.ProductInfo.ProductCategory
            };

            userInfoParameter.currentProductInfo = productInfo;
            // LoginId is filled only when an Application exists and its Properties hold a loginLog
            // entry; a null entry gives an empty string.
            Application current = Application.Current;
            if (current !=null)
            {
            IDictionary properties = current.Properties;
            LoginLog value = null;
            if (properties.Contains("loginLog"))
            {
                value = (LoginLog)properties["loginLog"];
                userInfoParameter.LoginId = value == null ? "" : value.LoginId;
            }
            }
            
            CustomerBasicInfo customerInfo = new CustomerBasicInfo
            {
                CustomerServiceCode = ChatConst.CurrentUser.CustomerBasicInfo.CustomerServiceCode,
                ServiceStaffWorkNo = ChatConst.CurrentUser.CustomerBasicInfo.ServiceStaffWorkNo,
                ServiceStaffName = ChatConst.CurrentUser.CustomerBasicInfo.ServiceStaffName,
                ServiceStaffId = ChatConst.CurrentUser.CustomerBasicInfo.ServiceStaffId,
                ExprityDate = ChatConst.CurrentUser.CustomerBasicInfo.ExprityDate,
                ContractState = ChatConst.CurrentUser.CustomerBasicInfo.ContractState,
            };
            userInfoParameter.customerBasicInfo = customerInfo;

            UserBasicInfo userInfo = new UserBasicInfo
            {
                NickName = ChatConst.CurrentUser.UserNickName,
                UserId = ChatConst.CurrentUser.UserId,
                UserName = ChatConst.CurrentUser.UserName,
                Cellphone = ChatConst.CurrentUser.UserCellPhone,
                Mail = ChatConst.CurrentUser.UserMail,
                CellphoneTw = ChatConst.CurrentUser.UserCellPhoneTw
            };
            userInfoParameter.userBasicInfo = userInfo;

        }

        /// <summary>
        /// 修改经办人
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void updateService_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Raised after a state change through ShowReply or the summary handler, a saved handler
        /// change, a cancelled close and a deleted progress row. In the last three cases the panel
        /// does not refresh itself, leaving that to the subscriber.
        /// </summary>
        public event EventHandler IssueChanged;

        private void reply_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ShowReply();
        }

        private void editIssue_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ShowEditIssue();
            return;
        }

        /// <summary>
        /// Opens the description editor modally on the same IssueInfo object, then rereads
        /// Issuedescription into the label once the dialog has closed.
        /// </summary>
        private void ShowEditIssue()
        {
            Window window = new IssueDescEditWindow(IssueInfo);
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            window.ShowDialog();
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                issueDes.Text = IssueInfo.Issuedescription;
            }));

            return;
        }

        /// <summary>
        /// Opens the reply window modally, optionally on an existing progress row to edit. The
        /// state is captured first: if the window changed it, IssueChanged is raised; the detail is
        /// refetched in every case and the status text updated.
        /// </summary>
        private void ShowReply(IssueProgress progress = null)
        {
            var startStatus = IssueInfo.State.ToString();
            ReplyIssueWindow window = new ReplyIssueWindow(IssueInfo);
            if (progress != null)
            {
                window.IssueProgress = progress;
            }
            window.CloseIssueProgress = _closeIssueProgress;
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            window.ShowDialog();
            if (startStatus != IssueInfo.State.ToString())
            {
                if (IssueChanged != null)
                {
                    IssueChanged(this, new EventArgs());
                }
            }
            GetIssueDetail(true);

            if (IssueInfo != null)
            {
                issueStatus.Text = IssueUtils.GetIssueStatus(IssueInfo.State);
            }
        }

        /// <summary>
        /// The grid can raise LoadingRow again for reused rows, so removing before adding keeps
        /// exactly one MouseEnter handler per row.
        /// </summary>
        private void dgOperate_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            e.Row.MouseEnter -= Row_MouseEnter;
            e.Row.MouseEnter += Row_MouseEnter;
        }

        /// <summary>
        /// Hovering selects the row, which is how the edit and delete icons know which progress
        /// they act on: both read dgOperate.SelectedItem.
        /// </summary>
        private void Row_MouseEnter(object sender, MouseEventArgs e)
        {
            DataGridRow row = (DataGridRow)sender;
            dgOperate.SelectedIndex = row.GetIndex();

        }

        /// <summary>
        /// Opens the evaluation window for this issue and its user; nothing is read back
        /// afterwards.
        /// </summary>
        private void score_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            EvaluationGradeWindow gradeWindow = new EvaluationGradeWindow((int)EvaluationGradeType.Issue, this.IssueInfo.IssueId, true, this.IssueInfo.UserId);
            gradeWindow.ShowDialog();
        }

        /// <summary>
        /// Editing is allowed only in states N and C, and only for Close rows or for Process rows
        /// whose description is not exactly Accept Issue or Resolved Issue; such a row opens in the
        /// reply window.
        /// </summary>
        private void edit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (IssueInfo.State == IssueStatus.N || IssueInfo.State == IssueStatus.C)
            {
                IssueProgress progress = dgOperate.SelectedItem as IssueProgress;
                if ((progress.processType == IssueProcessType.Process.ToString() && (progress.description != "Accept Issue" && progress.description != "Resolved Issue"))
                    || progress.processType == IssueProcessType.Close.ToString())
                {
                    if (progress != null)
                    {
                        ShowReply(progress);
                    }
                }
            }
        }

        /// <summary>
        /// Raised by openChat in the CN area with a UserView built from the issue.
        /// </summary>
        public event EventHandler<ChatAddedEventArgs> ChatAddByIssue;
        /// <summary>
        /// Raised by openChat outside the CN area after the version and chat-status checks; its
        /// UserView also carries IssueId and IsChatingExclusiveStaff.
        /// </summary>
        public event EventHandler<ChatAddedEventArgs> ChatAddByStaffFromIssue;
        /// <summary>
        /// Customer info fetched by the last openChat click; replaced on every click.
        /// </summary>
        public UserInfo userInfo { get; set; }
        private void openChat_MouseDown(object sender, MouseButtonEventArgs e)
        {

            if (IssueInfo == null)
            {
                ScpMessageBox.Show(TryFindResource("NotOpenChatError") as string, MessageBoxImage.Asterisk);
                return;
            }

            // GetUserInfo blocks the UI thread for up to three seconds; no data ends the click
            // with the same message.
            userInfo = GetUserInfo();
            if (userInfo == null)
            {
                ScpMessageBox.Show(TryFindResource("NotOpenChatError") as string, MessageBoxImage.Asterisk);
                return;
            }


            if (ChatConst.CurrentUser.IsCNArea)
            {
                #region
                // CN: the customer starts as offline with the Offline text, and company and
                // product come from the issue.
                UserView user = new UserView
                {
                    Id = IssueInfo.UserId,
                    Email = userInfo.Email,
                    Company = IssueInfo.CustomerServiceCode,
                    Name = userInfo.Name,
                    NickName = userInfo.Name,
                    Phone = userInfo.Phone,
                    NoteName = userInfo.NoteName,
                    CellPhone = userInfo.CellPhone,
                    Status = false,
                    StatusDescription = TryFindResource("Offline") as string,
                    CompanyName = IssueInfo.CustomerName,
                    IssueProductCode = IssueInfo.ProductCode,
                    IssueProductCategory = IssueInfo.productCategory
                };
                #endregion

                // Handler exceptions are caught, shown and their stack trace logged, so a failing
                // subscriber does not break the panel.
                try
                {
                    if (ChatAddByIssue != null && user != null)
                    {
                        ChatAddedEventArgs args = new ChatAddedEventArgs();
                        args.UserView = user;

                        ChatAddByIssue(this, args);
                    }
                    else
                    {
                        ScpMessageBox.Show(TryFindResource("NotOpenChatError") as string, MessageBoxImage.Asterisk);
                        return;
                    }
                }
                catch (Exception err)
                {
                    ScpMessageBox.Show(TryFindResource("NotOpenChatError") as string, MessageBoxImage.Asterisk);
                    LogHelper.ExceptionLog("Chat", TryFindResource("NotFastOpenChatError") as string, err.StackTrace);
                }
            }
            else
            {
                // Other areas refuse chats on closed or evaluated tickets and for customers whose
                // app version check fails.
                if (IssueInfo.State == IssueStatus.Y || IssueInfo.State == IssueStatus.P)
                {
                    ScpMessageBox.Show(TryFindResource("SCPIssueEnd") as string, MessageBoxImage.Asterisk);
                    LogHelper.OperationLog("Chat", TryFindResource("SCPIssueEnd") as string);
                    return;
                }

                #region
                bool hasExclusiveStaff = false;

                // The version check runs synchronously; when the request itself fails it has
                // already shown its own error box before this message.
                if (!this.CheckUserSCPVersion(IssueInfo.UserId))
                {
                    ScpMessageBox.Show(TryFindResource("SCPVersionError") as string, MessageBoxImage.Asterisk);
                    LogHelper.OperationLog("Chat", TryFindResource("SCPVersionError") as string);
                    return;
                }
                //查用户是否正在聊
                string result = UserChatStatusSrv.FindLastChatStatusByUserId(IssueInfo.UserId);
                // The last chat record decides. An empty string means none, so no exclusive staff;
                // error stops the click; anything else is read as a JSON record. A status
                // containing CANCEL, TAKE_OVER_DONE or END_CHAT lets the chat open and compares
                // ServiceStaffId with the current user; a status starting with E_ is allowed only
                // when its staff id is the current user; any other status stops with the
                // chatting-with-other-staff message.
                if (result != "")
                {
                    if (result == "error")
                    {
                        ScpMessageBox.Show(TryFindResource("FindChatInfoError") as string, MessageBoxImage.Asterisk);
                        LogHelper.OperationLog("Chat", TryFindResource("FindChatInfoError") as string);
                        return;
                    }
                    else
                    {
                        ImOperationRecord imOperationRecord = JsonHelper.DeserializeJsonToObject<ImOperationRecord>(result);
                        if (imOperationRecord.Status.Contains("CANCEL")
                          || imOperationRecord.Status.Contains("TAKE_OVER_DONE")
                          || imOperationRecord.Status.Contains("END_CHAT"))
                        {
                            hasExclusiveStaff = checkCustomerHasExclusiveStaff(ChatConst.CurrentUser.AccessToken, IssueInfo.UserId, IssueInfo.ProductCode);
                        }
                        else if (imOperationRecord.Status.StartsWith("E_"))
                        {
                            if (imOperationRecord.StaffId.Equals(ChatConst.CurrentUser.UserId))
                            {
                                hasExclusiveStaff = true;
                            }
                            else
                            {
                                ScpMessageBox.Show(TryFindResource("ChattingWithOtherStaff") as string, MessageBoxImage.Asterisk);
                                LogHelper.OperationLog("Chat", TryFindResource("ChattingWithOtherStaff") as string);
                                return;
                            }
                        }
                        else
                        {
                            ScpMessageBox.Show(TryFindResource("ChattingWithOtherStaff") as string, MessageBoxImage.Asterisk);
                            LogHelper.OperationLog("Chat", TryFindResource("ChattingWithOtherStaff") as string);
                            return;
                        }
                    }
                }
                else
                {
                    hasExclusiveStaff = false;
                }

                // Unlike the CN view, this one carries IssueId and the exclusive-staff result.
                UserView user = new UserView
                {
                    Id = IssueInfo.UserId,
                    Email = userInfo.Email,
                    Company = IssueInfo.CustomerServiceCode,
                    Name = userInfo.Name,
                    NickName = userInfo.Name,
                    Phone = userInfo.Phone,
                    NoteName = userInfo.NoteName,
                    CellPhone = userInfo.CellPhone,
                    Status = false,
                    CompanyName = IssueInfo.CustomerName,
                    IssueId = IssueInfo.IssueId,
                    IsChatingExclusiveStaff = hasExclusiveStaff,
                    IssueProductCode = IssueInfo.ProductCode,
                    IssueProductCategory = IssueInfo.productCategory
                };
                #endregion
                try
                {
                    if (ChatAddByStaffFromIssue != null && user != null)
                    {
                        ChatAddedEventArgs args = new ChatAddedEventArgs();
                        args.UserView = user;
                        ChatAddByStaffFromIssue(this, args);
                    }
                    else
                    {
                        ScpMessageBox.Show(TryFindResource("NotOpenChatError") as string, MessageBoxImage.Asterisk);
                    }
                }
                catch (Exception err)
                {
                    ScpMessageBox.Show(TryFindResource("NotOpenChatError") as string, MessageBoxImage.Asterisk);
                    LogHelper.ExceptionLog("Chat", TryFindResource("NotFastOpenChatError") as string, err.StackTrace);
                }

            }
        }

        /// <summary>
        /// 获取会话用户信息
        /// </summary>
        /// <returns></returns>
        private UserInfo GetUserInfo()
        {
            // Fetches the issue's user with a three-second wait and returns null when there is no
            // data, after logging the response body and exception.
            UserInfo userInfo = null;
            UserService userService = new UserService();
            Task<IRestResponse<UserInfo>> task = userService.GetUserInfo(ChatConst.CurrentUser.AccessToken, IssueInfo.UserId);
            task.Wait(3000);
            if (task.Result != null && task.Result.Data != null)
            {
                userInfo = task.Result.Data;
            }
            else
            {
                LogHelper.ExceptionLog("Chat", "can't get userInfo", task.Result?.Content);
                LogHelper.ExceptionLog("Chat", "can't get userInfo", task.Result?.ErrorException);
            }
            return userInfo;
        }
        /// <summary>
        /// True only when customer info is found and its ServiceStaffId equals the current user's
        /// id; an empty id or missing info gives false.
        /// </summary>
        private bool checkCustomerHasExclusiveStaff(String token, String userId, String productCode)
        {
            CustomerBasicInfo customerBasicInfo = getCustomerBasicInfo(token, userId, productCode);
            if (customerBasicInfo != null)
            {
                if (customerBasicInfo.ServiceStaffId == "")
                {
                    return false;
                }
                else
                {
                    if (ChatConst.CurrentUser.UserId.Equals(customerBasicInfo.ServiceStaffId))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// The response handler writes the captured local, which is returned once the synchronous
        /// run ends. A null response, a code other than 0 or a request error is logged and gives
        /// null.
        /// </summary>
        public CustomerBasicInfo getCustomerBasicInfo(string token, string userId, string productCode = "")
        {
            CustomerBasicInfo customerBasicInfo = null;
            AsyncRequestExecuter<CustomerInfoGetResponse> httpExecuter = new AsyncRequestExecuter<CustomerInfoGetResponse>();
            httpExecuter.ConfigureRequest(this.CustomerSrv.GetCustomerInfoByUserId(token, userId, productCode, ApplicationContext.Current.Language));

            httpExecuter.UseResponseHander(res =>
            {
                if (res == null)
                {
                    LogHelper.ExceptionLog("Chat", userId + "get customer info by userId fail, response is empty.", new StackTrace().ToString());
                    return;
                }
                var code = res.Code;
                if (code != "0")
                {
                    LogHelper.ExceptionLog("Chat", userId + "get customer info by userId fail, code is " + code, res.ErrMsg);
                    return;
                }
                customerBasicInfo = res.CustomerBasicInfo;
            }).Error(response =>
            {
                var strBld = new StringBuilder();
                if (response.ErrorException != null)
                {
                    strBld.AppendLine(response.ErrorException.ToString());
                }
                strBld.Append(response.Content);
                var erroMsg = string.Empty;
                if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out erroMsg, userId + "get customer info by userId"))
                {
                    erroMsg = string.Format("{0}{1}", userId, TryFindResource("GetCustomerBasicInfoERROR"));
                }
                LogHelper.ExceptionLog("Chat", erroMsg, strBld.ToString());
            });
            // ExecuteSynch(true) is what lets the captured local be read straight after; openChat
            // relies on this blocking call through checkCustomerHasExclusiveStaff.
            httpExecuter.ExecuteSynch(true);

            return customerBasicInfo;
        }
        /// <summary>
        /// Rewrites the customer, submitter, contact, region, contract and contact-detail labels as
        /// resource title plus value, and sets the TW fields. Called from InitData and ClearData;
        /// with no issue only the titles are written and no visibility changes.
        /// </summary>
        public void ReloadMultiLanguage()
        {
            String CustomerNameTitle = TryFindResource("CustomerNameTitle") as string;
            String SubmitUserTitle = TryFindResource("SubmitUserTitle") as string;
            String ContactUserTitle = TryFindResource("ContactUserTitle") as string;
            String ServiceRegionTitle = TryFindResource("ServiceRegionTitle") as string;
            String ContractDateTitle = TryFindResource("ContractDate") as string;
            String PhoneTitle = ChatConst.CurrentUser.ServiceRegion != "CN" ? TryFindResource("PhoneTitle3") as string : TryFindResource("PhoneTitle") as string;
            String EMailTitle = TryFindResource("EMail") as string;
            String QQTitle = TryFindResource("QQ") as string;
            String CellPhoneTitle = TryFindResource("CellPhoneTitle") as string;
            String PhoneExtTitle = TryFindResource("PhoneExtTitle") as string;

            String ERPProgramCode = TryFindResource("ERPProgramCode") as string;
            String ERPSystemCode = TryFindResource("ERPSystemCode") as string;
            String Environment = TryFindResource("Environment") as string;
            String Site = TryFindResource("Site") as string;

            String submitNote = "";
            String contactNote = "";
            if (IssueInfo != null)
            {
                if (!string.IsNullOrWhiteSpace(IssueInfo.submitNote))
                {
                    submitNote = "(" + IssueInfo.submitNote + ")";
                }
                if (!string.IsNullOrWhiteSpace(IssueInfo.contactNote))
                {
                    contactNote = "(" + IssueInfo.contactNote + ")";
                }


                CustomerNameTitle = CustomerNameTitle + IssueInfo.CustomerName;
                SubmitUserTitle = SubmitUserTitle + IssueInfo.submitName + submitNote;
                ContactUserTitle = ContactUserTitle + IssueInfo.Contactname + contactNote;

                // The region code itself is used as a resource key; a missing resource appends
                // nothing.
                if (!string.IsNullOrWhiteSpace(IssueInfo.ServiceRegion))
                {
                    ServiceRegionTitle += TryFindResource(IssueInfo.ServiceRegion);
                }

                // Contract expiry is stored as yyyyMMdd and shown as yyyy-MM-dd; surrounding
                // spaces are allowed, and any value that does not parse shows blank.
                String sTime = IssueInfo.ContractExprityDate;
                DateTime dtD;
                if (!string.IsNullOrWhiteSpace(sTime) && DateTime.TryParseExact(sTime, "yyyyMMdd",
                        CultureInfo.InvariantCulture,
                        DateTimeStyles.AllowWhiteSpaces, out dtD))
                {
                    sTime = dtD.ToString("yyyy-MM-dd");
                }
                else
                {
                    sTime = String.Empty;
                }
                ContractDateTitle += sTime;
                // Outside CN the telephone is split into number and extension, and the cell phone
                // is added.
                if (ChatConst.CurrentUser.ServiceRegion != "CN")
                {
                    PhoneAndPhoneExt phoneAndPhoneExt = PhoneSplitHelper.SplitPhone(IssueInfo.Telephone);
                    PhoneTitle += phoneAndPhoneExt.Phone;
                    PhoneExtTitle += phoneAndPhoneExt.PhoneExt;
                    CellPhoneTitle += IssueInfo.Cellphone == null ? "" : IssueInfo.Cellphone;
                }
                else
                {
                    PhoneTitle += IssueInfo.Telephone;
                    PhoneExtTitle = PhoneExtTitle ?? "";
                }
                EMailTitle += IssueInfo.Mail;
                QQTitle += IssueInfo.Qq;

                // TW: products 100, 06, 164 and 194 show program code, ERP system code and
                // environment; of these, site is shown only for 100 and 194.
                if (ChatConst.CurrentUser.ServiceRegion == "TW")
                {
                    if (IssueInfo.ProductCode == "100" || IssueInfo.ProductCode == "06" || IssueInfo.ProductCode == "164" || IssueInfo.ProductCode == "194")
                    {
                        programCode.Visibility = Visibility.Visible;
                        systemCode.Visibility = Visibility.Visible;
                        environment.Visibility = Visibility.Visible;
                        ERPProgramCode += IssueInfo.IssueCasedetail?.ProgramCode;
                        ERPSystemCode += IssueInfo.IssueCasedetail?.ErpSystemCode;
                        Environment += IssueInfo.environment;

                        if (IssueInfo.ProductCode != "06" && IssueInfo.ProductCode != "164")
                        {
                            site.Visibility = Visibility.Visible;
                            Site += IssueInfo.site;
                        }
                        else
                        {
                            site.Visibility = Visibility.Collapsed;
                        }

                    }
                    else
                    {
                        programCode.Visibility = Visibility.Collapsed;
                        systemCode.Visibility = Visibility.Collapsed;
                        environment.Visibility = Visibility.Collapsed;
                        site.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    programCode.Visibility = Visibility.Collapsed;
                    systemCode.Visibility = Visibility.Collapsed;
                    environment.Visibility = Visibility.Collapsed;
                    site.Visibility = Visibility.Collapsed;
                }
            }


            customerName.Text = CustomerNameTitle;
            submitUser.Text = SubmitUserTitle;
            contactUser.Text = ContactUserTitle;
            serviceRegion.Text = ServiceRegionTitle;
            contractDate.Text = ContractDateTitle;
            phone.Text = PhoneTitle;
            email.Text = EMailTitle;
            qq.Text = QQTitle;
            phoneExt.Text = PhoneExtTitle;
            cellPhone.Text = CellPhoneTitle;
            if (IssueInfo != null)
            {
                if (ChatConst.CurrentUser.ServiceRegion == "TW")
                {
                    if (IssueInfo.ProductCode == "100" || IssueInfo.ProductCode == "06" || IssueInfo.ProductCode == "164" || IssueInfo.ProductCode == "194")
                    {
                        programCode.Text = ERPProgramCode;
                        systemCode.Text = ERPSystemCode;
                        environment.Text = Environment;
                        if (IssueInfo.ProductCode != "06" && IssueInfo.ProductCode != "164")
                        {
                            site.Text = Site;
                        }
                    }
                }

                // TW products 02, 10 and 61 offer system-file upload, and CRM ids starting with
                // ESN offer the authorization install list. These are only ever made visible here;
                // InitData hid them beforehand.
                if (ChatConst.CurrentUser.ServiceRegion == "TW")
                {
                    if (IssueInfo.ProductCode == "02" || IssueInfo.ProductCode == "10" || IssueInfo.ProductCode == "61")
                    {
                        bdUploadSystemFile.Visibility = Visibility.Visible;
                    }
                }
                if (ChatConst.CurrentUser.ServiceRegion == "TW" && IssueInfo.CrmId.StartsWith("ESN"))
                {
                    brAuthInstallView.Visibility = Visibility.Visible;
                }

                // Cell phone and extension lines are shown only outside CN.
                if (ChatConst.CurrentUser.ServiceRegion != "CN")
                {
                    cellPhone.Visibility = Visibility.Visible;
                    phoneExt.Visibility = Visibility.Visible;
                }
                else
                {
                    cellPhone.Visibility = Visibility.Collapsed;
                    phoneExt.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// 点击修改经办人按钮事件
        /// </summary>
        private void updateService_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Changes the issue's handler in a modal window; only a true DialogResult raises
            // IssueChanged.
            Window window = new HandlerEditWindow(IssueInfo);
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            window.ShowDialog();
            if (window.DialogResult == true)
            {
                IssueChanged?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// 修改联系人信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void editContactInfo_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // After a confirmed edit the window's values are written into the issue and the
            // contact, phone, email and QQ labels rebuilt; the bracketed contact note still comes
            // from the issue.
            ContactEditWindow contactEditWindow = new ContactEditWindow(IssueInfo);
            if (contactEditWindow.ShowDialog().Value)
            {
                String ContactUserTitle = TryFindResource("ContactUserTitle") as string;
                String PhoneTitle = TryFindResource("PhoneTitle") as string;

                String EMailTitle = TryFindResource("EMail") as string;
                String QQTitle = TryFindResource("QQ") as string;
                String PhoneExtTitle = TryFindResource("PhoneExtTitle") as string;
                String CellPhoneTitle = TryFindResource("CellPhoneTitle") as string;
                String contactNote = "";
                if (!string.IsNullOrWhiteSpace(IssueInfo.contactNote))
                {
                    contactNote = "(" + IssueInfo.contactNote + ")";
                }
                IssueInfo.Contactname = contactEditWindow.ContectName;
                IssueInfo.Telephone = contactEditWindow.Phone;
                IssueInfo.Mail = contactEditWindow.Email;
                IssueInfo.Qq = contactEditWindow.QQ;
                IssueInfo.Cellphone = contactEditWindow.CellPhone;

                ContactUserTitle = ContactUserTitle + contactEditWindow.ContectName + contactNote;
                PhoneTitle = PhoneTitle + contactEditWindow.Phone;
                EMailTitle = EMailTitle + contactEditWindow.Email;
                QQTitle = QQTitle + contactEditWindow.QQ;
                contactUser.Text = ContactUserTitle;
                phone.Text = PhoneTitle;
                email.Text = EMailTitle;
                qq.Text = QQTitle;
            }
        }

        /// <summary>
        /// 取消结案按钮点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cancelClose_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Reopens a closed ticket by removing the Close row that GetIssueDetail found last.
            // Success needs Code "0" and Data "true". Before that row is loaded there is nothing
            // to remove, and the cancel fails.
            if (this._closeIssueProgress == null)
            {
                ScpMessageBox.Show(TryFindResource("CancelIssueFailed") as string, MessageBoxImage.Asterisk);
                return;
            }
            if (ScpMessageBox.Show(TryFindResource("CancelIssueQuestion") as string, TryFindResource("wraning") as string,
             ScpMessageButtonType.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
            {
                IIssueService issueService = new IssueService();
                Spinner spinner = new Spinner();
                spinner.Owner = Window.GetWindow(this);
                AsyncRequestExecuter<SimpleResponse> httpExecuter = new AsyncRequestExecuter<SimpleResponse>();
                httpExecuter.UseSpinner(spinner).
                        ConfigureRequest(issueService.CancelCloseIssue(IssueInfo.IssueId, this._closeIssueProgress.id, ChatConst.CurrentUser.AccessToken)).
                    UseResponseHander(delegate (SimpleResponse res)
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            // Success needs both Code 0 and Data equal to the string true; then
                            // IssueChanged is raised and the panel itself does not refresh.
                            if (res != null && res.Code == "0" && res.Data == "true")
                            {
                                ScpMessageBox.Show(TryFindResource("CancelIssueSuccess") as string, MessageBoxImage.Asterisk);
                                if (IssueChanged != null)
                                {
                                    IssueChanged(this, new EventArgs());
                                }
                            }
                            else
                            {
                                ScpMessageBox.Show(TryFindResource("CancelIssueFailed") as string, MessageBoxImage.Asterisk);
                            }
                        }));
                    }).Error(delegate (IRestResponse<SimpleResponse> response)
                    {
                        if (response.ErrorException != null)
                        {
                            LogHelper.ExceptionLog("Chat", "cancelclose issue error", response.ErrorException);
                        }
                        LogHelper.ExceptionLog("Chat", "cancelclose issue error", response.Content);
                        Dispatcher.Invoke(new Action(() =>
                        {
                            var erroMsg = string.Empty;
                            if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out erroMsg))
                            {
                                erroMsg = TryFindResource("ConnectError") as string;
                            }
                            ScpMessageBox.Show(erroMsg, MessageBoxImage.Error);
                        }));
                    }).Execute();
            }
        }

        /// <summary>
        /// Deletes the progress row selected in dgOperate, which Row_MouseEnter keeps on the
        /// hovered row. Success needs Code 200; the texts reuse the closing resources, and on
        /// success IssueChanged is raised without a local refresh.
        /// </summary>
        private void deleteIssueProgress_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (ScpMessageBox.Show(TryFindResource("DeleteProgressQuestion") as string, TryFindResource("Delete") as string,
               ScpMessageButtonType.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
            {
                IssueProgress selectItem = dgOperate.SelectedItem as IssueProgress;
                IIssueService issueService = new IssueService();

                Spinner spinner = new Spinner();
                spinner.Owner = Window.GetWindow(this);
                AsyncRequestExecuter<SimpleResponse> httpExecuter = new AsyncRequestExecuter<SimpleResponse>();
                httpExecuter.UseSpinner(spinner).
                    ConfigureRequest(issueService.DeleteIssueProgress(selectItem.id, ChatConst.CurrentUser.AccessToken)).
                    UseResponseHander(delegate (SimpleResponse res)
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            if (res != null && res.Code == "200")
                            {
                                ScpMessageBox.Show(TryFindResource("ClosingSuccess") as string, MessageBoxImage.Asterisk);
                                if (IssueChanged != null)
                                {
                                    IssueChanged(this, new EventArgs());
                                }
                            }
                            else
                            {
                                ScpMessageBox.Show(TryFindResource("ClosingFailed") as string, MessageBoxImage.Asterisk);
                            }
                        }));
                    }).Error(delegate (IRestResponse<SimpleResponse> response)
                    {
                        if (response.ErrorException != null)
                        {
                            LogHelper.ExceptionLog("Chat", "close issue error", response.ErrorException);
                        }
                        LogHelper.ExceptionLog("Chat", "close issue error", response.Content);
                        Dispatcher.Invoke(new Action(() =>
                        {
                            var erroMsg = string.Empty;
                            if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out erroMsg))
                            {
                                erroMsg = TryFindResource("ConnectError") as string;
                            }
                            ScpMessageBox.Show(erroMsg, MessageBoxImage.Error);
                        }));
                    }).Execute();
            }
        }

        /// <summary>
        /// app 版本检查
        /// 
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        private bool CheckUserSCPVersion(string userId)
        {
            // Synchronous check of the customer's app version. True only for Code 200 with
            // non-null Data; a null response, another code or a request error gives false, and a
            // request error also shows a message box.
            bool flag = false;

            IUserService userSrv = new UserService();
            AsyncRequestExecuter<SimpleResponse> httpExecuter = new AsyncRequestExecuter<SimpleResponse>();
            httpExecuter.ConfigureRequest(userSrv.CheckUserSCPVersion(userId))
              .UseResponseHander((response =>
              {
                  if (response != null)
                  {
                      if (response.Code == "200")
                      {
                          if (response.Data != null)
                          {
                              flag = true;
                          }
                          else
                          {
                              flag = false;
                          }
                      }
                      else
                      {
                          LogHelper.ExceptionLog("Chat", "Check user SCP version fail - code error.", response.ErrMsg);
                          flag = false;
                      }
                  }
                  else
                  {
                      LogHelper.ExceptionLog("Chat", "Check user SCP version fail.", "response is null");
                      flag = false;
                  }
              })).Error(response =>
              {
                  if (response.ErrorException != null)
                  {
                      LogHelper.ExceptionLog("Chat", "Check user SCP version error", response.ErrorException);
                  }
                  LogHelper.ExceptionLog("Chat", "Check user SCP version error", response.Content);
                  Dispatcher.Invoke(new Action(() =>
                  {
                      var erroMsg = string.Empty;
                      if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out erroMsg))
                      {
                          erroMsg = TryFindResource("ConnectError") as string;
                      }
                      ScpMessageBox.Show(erroMsg, MessageBoxImage.Error);
                  }));
                  flag = false;
              }).ExecuteSynch(true);

            return flag;
        }

        private void spLeaveMessage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (IssueInfo == null)
            {
                return;
            }

            // Messages can be left in any state except Y; the window is owned by this panel's
            // window.
            if (IssueInfo.State != IssueStatus.Y)
            {
                // The window receives the issue, its CRM id and the submitter's name.
                Window window = new IssueLeaveMessageWindow(IssueInfo, IssueInfo.CrmId, IssueInfo.submitName);
                window.Owner = Window.GetWindow(this);
                window.ShowDialog();
            }
            else
            {
                ScpMessageBox.Show(TryFindResource("LeaveMessage_issueClose") as string, MessageBoxImage.Asterisk);
            }
        }

        private void leaveMessageViewItem_Click(object sender, RoutedEventArgs e)
        {
            if (IssueInfo == null)
            {
                return;
            }
            // The message history opens modeless.
            IssueLeaveMessageListWindow win = new IssueLeaveMessageListWindow(IssueInfo);
            win.Show();
        }

        /// <summary>
        /// Opens the history menu 5 pixels below the leave-message border, unless it is already
        /// open.
        /// </summary>
        private void spLeaveMessageMore_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            leaveMessageViewMenu.PlacementTarget = brLeaveMessage;
            leaveMessageViewMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            leaveMessageViewMenu.VerticalOffset = 5;
            leaveMessageViewMenu.HorizontalOffset = 0;
            if (!leaveMessageViewMenu.IsOpen)
            {
                leaveMessageViewMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// Same placement for the upload-file menu under its own border.
        /// </summary>
        private void spUploadSystemFileMore_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            uploadSystemFileViewMenu.PlacementTarget = bdUploadSystemFile;
            uploadSystemFileViewMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            uploadSystemFileViewMenu.VerticalOffset = 5;
            uploadSystemFileViewMenu.HorizontalOffset = 0;
            if (!uploadSystemFileViewMenu.IsOpen)
            {
                uploadSystemFileViewMenu.IsOpen = true;
            }
        }

        private void spUploadSystemFile_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (IssueInfo == null)
            {
                return;
            }
            // Uploads are refused in state Y.
            if (IssueInfo.State != IssueStatus.Y)
            {
                String errMsg = "";
                //启动ServiceCloudAdapter  共计8个参数
                StringBuilder StartArgument = new StringBuilder();
                UserSession userSession = ChatConst.CurrentUser;
                string userId = userSession.UserId;
                // Eight quoted arguments are joined by spaces: the screen flag 2, the product
                // parameter, CRM id, product version or X, issue id, access token, user id and the
                // full shell path, with a trailing space. For product 61 with version GP2 the
                // second argument is 02.
                StartArgument.Append("\"");
                StartArgument.Append("2");//上传界面标识，2表示上传界面1表示列表界面
                StartArgument.Append("\" \"");
                StartArgument.Append(getProductCodeParameter(IssueInfo.ProductCode, IssueInfo.ProductVersion));
                StartArgument.Append("\" \"");
                StartArgument.Append(IssueInfo.CrmId);
                StartArgument.Append("\" \"");
                // A null, empty or blank version is sent as X; otherwise it is trimmed.
                StartArgument.Append(String.IsNullOrEmpty(IssueInfo.ProductVersion) ? "X" : "".Equals(IssueInfo.ProductVersion.Trim()) ? "X" : IssueInfo.ProductVersion.Trim());
                StartArgument.Append("\" \"");
                StartArgument.Append(IssueInfo.IssueId);
                StartArgument.Append("\" \"");
                StartArgument.Append(ChatConst.CurrentUser.AccessToken);
                StartArgument.Append("\" \"");
                StartArgument.Append(userId);
                StartArgument.Append("\" \"");
                //超时退出标记字段
                string shellExePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SHELL_ZENTELIX_EXE);
                StartArgument.Append(shellExePath);
                StartArgument.Append("\" ");
                string accessToken = ChatConst.CurrentUser.AccessToken;
                // The token is replaced with asterisks before the arguments are logged; the
                // adapter still gets the real string.
                string logParam = string.IsNullOrEmpty(accessToken) ? StartArgument.ToString() : StartArgument.ToString().Replace(accessToken, "******");
                LogHelper.OperationLog("Chat", "param:" + logParam);


                ServiceCloudAdapter sc = new ServiceCloudAdapter();
                // The adapter picks the executable by product code; errMsg tells a missing
                // executable apart from other failures.
                bool flag = sc.OpenProductCenterConnectorExe(IssueInfo.ProductCode, AppDomain.CurrentDomain.BaseDirectory, StartArgument.ToString(), out errMsg);

                if (!flag)
                {
                    if ("exe not exist".Equals(errMsg))
                    {
                        LogHelper.ExceptionLog("Chat", TryFindResource("OpenServiceCloudAdapter_upload_fail01") as string, errMsg);
                        ScpMessageBox.Show(TryFindResource("OpenServiceCloudAdapter_upload_fail01") as string, MessageBoxImage.Error);

                    }
                    else
                    {
                        LogHelper.ExceptionLog("Chat", (TryFindResource("OpenServiceCloudAdapter_upload_fail02") as string) + " param:" + logParam, errMsg);
                        ScpMessageBox.Show(TryFindResource("OpenServiceCloudAdapter_upload_fail02") as string, MessageBoxImage.Error);
                    }

                    // Any launch failure is recorded as type 1 with OPEN_EXE_FAIL and status F,
                    // with the device id as device name, and saved through the adapter.
                    IssueSelfUpdateSystemLog issueSelfUpdateSystemLog = SetSelfUpdateSystemLog(IssueInfo.CrmId, IssueInfo.IssueId, 1,
                        userId, userSession.UserNickName, IssueSelfUpdateSystemUpdateOperationResultDes.OPEN_EXE_FAIL.ToString(), userSession.DeviceId,
                        IssueSelfUpdateSystemOperationStatus.F.ToString(), null);
                    sc.SaveLog(issueSelfUpdateSystemLog, IssueInfo.IssueId, userId, ChatConst.CurrentUser.AccessToken);
                }
            }
            else
            {
                ScpMessageBox.Show(TryFindResource("UploadFile_fail_issueClose") as string, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Maps the product to the adapter's product argument: 61 becomes 01, or the compareVersion
        /// result of the issue's trimmed version when one is set; an empty code becomes X; any
        /// other code passes unchanged, so 10 stays 10.
        /// </summary>
        private string getProductCodeParameter(String productCode, String productVersion)
        {

            String ProductCodeParameter = "";
            if ("61".Equals(productCode))
            {
                ProductCodeParameter = "01";
                if (!String.IsNullOrEmpty(productVersion))
                {

                    // The trimmed version is read from IssueInfo, the same value the only caller
                    // passes in.
                    productVersion = IssueInfo.ProductVersion.Trim();
                    ProductCodeParameter = compareVersion(productVersion);
                }
            }
            else if (String.IsNullOrEmpty(productCode))
            {
                ProductCodeParameter = "X";
            }
            else
            {
                ProductCodeParameter = productCode;
            }
            return ProductCodeParameter;
        }

        /// <summary>
        /// Returns 01 for an IGP prefix, 02 for GP, 03 for any of the numeric prefixes and 01 when
        /// nothing matches. Prefixes ignore case, so gp2 gives 02 and 9.3.1 gives 03.
        /// </summary>
        private String compareVersion(String productVersion)
        {
            if (!String.IsNullOrEmpty(productVersion))
            {
                String version = matchVersionInfo.Find(x => productVersion.StartsWith(x, StringComparison.InvariantCultureIgnoreCase));

                if (!String.IsNullOrEmpty(version))
                {
                    if ("IGP".Equals(version))
                    {
                        return "01";

                    }
                    else if ("GP".Equals(version))
                    {
                        return "02";
                    }
                    else
                    {
                        return "03";
                    }

                }
            }
            return "01";
        }

        /// <summary>
        /// Builds the log record for a failed upload launch. An issue id that is not a valid long
        /// is logged and stored as 0; the time comes from EsCloudDateTimeService.
        /// </summary>
        private IssueSelfUpdateSystemLog SetSelfUpdateSystemLog(String crmId, String issueId, int typeId, String operationUserId
            , String operationUser, String operationResultDes, String deviceName, String operationStatus, long? isusfId)
        {
            IssueSelfUpdateSystemLog IssueSelfUpdateSystemLog = new IssueSelfUpdateSystemLog
            {
                crmId = crmId
            };
            long issueIdL = 0;
            if (!long.TryParse(issueId, out issueIdL))
            {
                //issue 转换失败记日志
                LogHelper.ExceptionLog("Chat", "SetSelfUpdateSystemLog error, issueId is not long type", issueId);
            }
            IssueSelfUpdateSystemLog.issueId = issueIdL;
            IssueSelfUpdateSystemLog.typeId = typeId;
            IssueSelfUpdateSystemLog.operationUserId = operationUserId;
            IssueSelfUpdateSystemLog.operationUser = operationUser;
            IssueSelfUpdateSystemLog.operationTime = EsCloudDateTimeService.Instence().Now.ToString("yyyy-MM-dd HH:mm:ss");
            IssueSelfUpdateSystemLog.operationStatus = operationStatus.ToString();
            IssueSelfUpdateSystemLog.operationResultDes = operationResultDes;
            IssueSelfUpdateSystemLog.deviceName = deviceName;
            return IssueSelfUpdateSystemLog;
        }

        private void uploadSystemFileViewItem_Click(object sender, RoutedEventArgs e)
        {
            if (IssueInfo == null)
            {
                return;
            }
            // Opens the uploaded-file list modeless, passing the staff user id.
            IssueUpdateFileListWindow win = new IssueUpdateFileListWindow(IssueInfo, null,
                ChatConst.CurrentUser.AccessToken,
                ChatConst.StaffUserInfo.UserId);
            win.Show();
        }

        private void brAuthInstallView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (IssueInfo == null)
            {
                return;
            }
            // Opens the authorization install list modeless, with the same arguments as the upload
            // list.
            IssueAuthInstallListWindow win = new IssueAuthInstallListWindow(IssueInfo, null,
                ChatConst.CurrentUser.AccessToken,
               ChatConst.StaffUserInfo.UserId);
            win.Show();
        }

        private void spChangeSubmiter_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (IssueInfo == null)
            {
                return;
            }
            // Not allowed in state Y; after the modal window closes the detail is refetched so the
            // submitter label is current.
            if (IssueInfo.State != IssueStatus.Y)
            {
                IssueChangeSubmiterWindow window = new IssueChangeSubmiterWindow(IssueInfo);
                window.ShowDialog();
                GetIssueDetail(true);
            }
            else
            {
                ScpMessageBox.Show(TryFindResource("ChangeSubmiterError1") as string, MessageBoxImage.Asterisk);
            }
        }

        private void spChangeSubmiterMore_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Same menu placement as the other More buttons.
            changeSubmiterViewMenu.PlacementTarget = brChangeSubmiter;
            changeSubmiterViewMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            changeSubmiterViewMenu.VerticalOffset = 5;
            changeSubmiterViewMenu.HorizontalOffset = 0;
            if (!changeSubmiterViewMenu.IsOpen)
            {
                changeSubmiterViewMenu.IsOpen = true;
            }
        }

        private void changeSubmiterViewItem_Click(object sender, RoutedEventArgs e)
        {
            if (IssueInfo == null)
            {
                return;
            }
            // Modeless list of earlier submitter changes.
            IssueChangeSubmiterListWindow win = new IssueChangeSubmiterListWindow(IssueInfo);
            win.Show();
        }

        private void brAiAnswer_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (IssueInfo == null)
            {
                return;
            }
            // Modeless; each opened window gets its own refreshProgress subscription, which
            // refetches the progress history when it fires.
            IssueAiAnswerWindow window = new IssueAiAnswerWindow(this.IssueInfo);
            window.refreshProgress += IssueAiAnswerWindow_refreshProgress;
            window.Show();
        }

        private void IssueAiAnswerWindow_refreshProgress(object sender, EventArgs e)
        {
            GetIssueDetail(true);
        }
        /// <summary>
        /// Reacts only to changes in content or viewport width, not to plain scrolling. When the
        /// buttons overflow, both arrows show and margins of 25 and 30 make room for them; the
        /// right arrow gets a No cursor when already at the end.
        /// </summary>
        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (e.ExtentWidthChange != 0 || e.ViewportWidthChange != 0)
            {
                if (btnScrollViewer.ExtentWidth > btnScrollViewer.ViewportWidth)
                {
                    LeftButton.Visibility = Visibility.Visible;
                    RightButton.Visibility = Visibility.Visible;
                    btnScrollViewer.Margin = new Thickness(25, 0, 30, 0);
                    if (btnScrollViewer.HorizontalOffset == (btnScrollViewer.ExtentWidth - btnScrollViewer.ViewportWidth))
                    {
                        RightButton.Cursor = Cursors.No;
                    }
                    else
                    {
                        RightButton.Cursor = Cursors.Hand;
                    }
                }
                else
                {
                    LeftButton.Visibility = Visibility.Collapsed;
                    RightButton.Visibility = Visibility.Collapsed;
                    btnScrollViewer.Margin = new Thickness(0, 0, 0, 0);
                }


            }
        }

        /// <summary>
        /// Scrolls left by 100, clamped at 0: an offset of 60 gives -40, which becomes 0 and marks
        /// the left arrow with a No cursor. Any left move makes the right arrow clickable again.
        /// </summary>
        private void LeftButton_Click(object sender, RoutedEventArgs e)
        {
            Double sortstep = btnScrollViewer.HorizontalOffset - 100;

            if (sortstep < 0)
            {
                sortstep = 0;
                LeftButton.Cursor = Cursors.No;
            }
            else
            {
                LeftButton.Cursor = Cursors.Hand;
            }
            RightButton.Cursor = Cursors.Hand;
            btnScrollViewer.ScrollToHorizontalOffset(sortstep);
        }

        /// <summary>
        /// Scrolls right by 100, clamped at ExtentWidth minus ViewportWidth: with extent 500,
        /// viewport 300 and offset 150 the target 250 becomes 200 and the right arrow gets a No
        /// cursor.
        /// </summary>
        private void RightButton_Click(object sender, RoutedEventArgs e)
        {
            Double sortstep = btnScrollViewer.HorizontalOffset + 100;

            if (sortstep > (btnScrollViewer.ExtentWidth - btnScrollViewer.ViewportWidth))
            {
                sortstep = btnScrollViewer.ExtentWidth - btnScrollViewer.ViewportWidth;
                RightButton.Cursor = Cursors.No;
            }
            else
            {
                RightButton.Cursor = Cursors.Hand;
            }
            LeftButton.Cursor = Cursors.Hand;
            btnScrollViewer.ScrollToHorizontalOffset(sortstep);
        }
    }
}
