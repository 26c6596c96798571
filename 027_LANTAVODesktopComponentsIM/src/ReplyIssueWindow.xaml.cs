/*
 * A WPF window where a staff user replies to a support issue or closes it. When the window loads,
 * it fills the header fields from IssueInfo and from any preset IssueProgress. It then starts
 * asynchronous requests for the difficulty-coefficient settings, the issue classifications and the
 * ERP system codes, and the selected system code in turn drives the program-code request. These
 * lists are cached in ChatConst dictionaries, and the editable combo boxes filter them as the user
 * types. Reply and close both run CheckSetData to validate the form and copy it into the model,
 * then send a request whose outcome ResponseHandler handles before the window closes.
 */
using agsXMPP;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Domain;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.WPF.Utility;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;

namespace LANTAVO.Desktop.Components.IM
{
	/// <summary>
	/// ReplyIssueWindow.xaml 的交互逻辑
	/// </summary>
	public partial class ReplyIssueWindow : WindowBase
	{
        /// <summary>
        /// 解决方案描述最大长度
        /// </summary>
        private const int MAXDESCRIPTIONBYTESLENGTH = 257;

        /// <summary>
        /// 分类数据
        /// </summary>
        private List<IssueClassificationData> _issueClassificationData;

        /// <summary>
        /// Cached reference to the editable text box inside categoryComboBox's template, filled in
        /// lazily by CategoryComboBoxEditTextbox.
        /// </summary>
        private TextBox _categoryComboBoxEditTextbox;
        /// <summary>
        /// Set to "reply" or "closed" just before the update request runs. ResponseHandler,
        /// issueSummaryResponseHandler and RequestErrorHandler read it to pick their messages and
        /// log text, so it must be assigned before Execute.
        /// </summary>
        private string processButton = "";//reply:回复 closed:关闭
        /// <summary>
        /// combox编辑框textbox
        /// </summary>
        private TextBox CategoryComboBoxEditTextbox
        {
            // Looks up the template part named PART_EditableTextBox on first use.
            get
            {
                // If the template has not been applied yet, FindName gives null and the field
                // stays null, so the next access tries the lookup again rather than caching the
                // miss.
                if (null == _categoryComboBoxEditTextbox)
                {
                    // The "as TextBox" cast yields null instead of throwing when the part is
                    // missing or of another type; KeyUpCore and DropDownClosedCore both check for
                    // a null text box.
                    _categoryComboBoxEditTextbox = categoryComboBox.Template.FindName("PART_EditableTextBox", categoryComboBox) as TextBox;
                }
                // Callers must handle null, because the lookup can fail.
                return _categoryComboBoxEditTextbox;
            }
        }
        /// <summary>
        /// 是否显示自动计算.
        /// </summary>
        private Boolean showIssueDifficultyLevel;

        /// <summary>
        /// 获取.
        /// </summary>
        private List<ProductCoefficientInfo> _productCoefficientInfoList;

        /// <summary>
        /// 描述输入文本长度提示控制
        /// </summary>
        private Boolean isMaxLength = false;

        /// <summary>
        /// 初始化窗口，不显示问题标题
        /// </summary>
        public ReplyIssueWindow()
        {
            // Must run first, because the named controls configured below are only created by
            // InitializeComponent.
            InitializeComponent();
            // Loading is deferred to Loaded, so properties assigned after construction, such as
            // IssueProgress and CloseIssueProgress in an object initializer, are already set when
            // InitData reads them.
            this.Loaded += ReplyIssueWindow_Loaded;
            //初始化combox
            categoryComboBox.DisplayMemberPath = "IssueClassificationDisplayDesc";
            // With these value paths, SelectedValue returns the code string of the chosen item
            // rather than the item itself; CheckSetData and GetErpProgramCode read those codes
            // through SelectedValue.
            categoryComboBox.SelectedValuePath = "IssueClassification";
            systemCodeComboBox.DisplayMemberPath = "ErpSystemName";
            // systemCodeComboBox's SelectedValue is the ErpSystemCode; GetErpProgramCode casts it
            // to String and uses it in the program-list cache key.
            systemCodeComboBox.SelectedValuePath = "ErpSystemCode";
            programCodeComboBox.DisplayMemberPath = "ProgramName";
            // programCodeComboBox's SelectedValue is the ProgramCode; the synthetic "ALL" entry
            // added by GetErpProgramCode therefore selects as "ALL".
            programCodeComboBox.SelectedValuePath = "ProgramCode";
            // The coefficient box selects by id. CheckSetData and the drop-down handlers parse
            // SelectedValue with Int32.TryParse and look the id up in _productCoefficientInfoList.
            coefficientComboBox.DisplayMemberPath = "coefficientName";
            coefficientComboBox.SelectedValuePath = "id";
        }

        /// <summary>
        /// IssueInfo must be non-null by the time the window loads, because InitData and every
        /// loader dereference it without a check.
        /// </summary>
        public ReplyIssueWindow(IssueInfo issueInfo)
            : this()
        {
            // Stored only here; nothing is loaded until the Loaded event fires.
            IssueInfo = issueInfo;
        }

        /// <summary>
        /// Runs InitData once the window is loaded; the lists arrive later through asynchronous
        /// responses.
        /// </summary>
        private void ReplyIssueWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Calls InitData, which returns before any of its requests complete.
            InitData();
        }

        /// <summary>
        /// 问题
        /// </summary>
        public IssueInfo IssueInfo { get; set; }

        /// <summary>
        /// 进度
        /// </summary>
        public IssueProgress IssueProgress { get; set; }

        /// <summary>
        /// 关闭进度
        /// </summary>
        public IssueProgress CloseIssueProgress { get; set; }

        /// <summary>
        /// 初始化界面
        /// </summary>
        private void InitData()
        {
            //根据当期问题状态判断是否显示关闭
            if (IssueInfo.State == IssueStatus.N)
            {
                // The close area is shown only when the issue state is N. The reply area then
                // shifts 200 pixels right to make room; otherwise its margin is reset to zero.
                closeBor.Visibility = System.Windows.Visibility.Visible;
                replyBor.Margin = new Thickness(200, 0, 0, 0);
            }
            else
            {
                // For any other state, the close area is removed from layout, so
                // close_MouseLeftButtonDown cannot be reached from the UI.
                closeBor.Visibility = System.Windows.Visibility.Collapsed;
                replyBor.Margin = new Thickness(0, 0, 0, 0);
            }

            //设置窗口内容
            issueCode.Text = IssueInfo.CrmId;
            // The status text comes from IssueUtils rather than the raw enum value.
            issueStatus.Text = IssueUtils.GetIssueStatus(IssueInfo.State);
            issueDate.Text = IssueInfo.Creatdatetime;

            // "TryFindResource(...) as string" is null when the resource is missing, and string
            // concatenation treats null as empty, so only the customer value would show in that
            // case.
            customerName.Text = TryFindResource("CustomerNameTitle") as string + IssueInfo.CustomerName;
            submitUser.Text = TryFindResource("SubmitUserTitle") as string + IssueInfo.Contactname;
            phone.Text = TryFindResource("PhoneTitle") as string + IssueInfo.Telephone;
            // The e-mail and QQ labels are fixed text here rather than looked up from resources.
            email.Text = "E-Mail：" + IssueInfo.Mail;
            qq.Text = "QQ：" + IssueInfo.Qq;
            userName.Text = ChatConst.CurrentUser.UserNickName;
            //判断是否为中文站点
            if (!ChatConst.CurrentUser.IsCNArea)
            {
                // The QQ field is hidden for users outside the CN area; the phone and e-mail
                // fields stay visible.
                qq.Visibility = System.Windows.Visibility.Collapsed;
            }
            // The counter starts at 255 for an empty description and is recalculated below if a
            // preset progress supplies text.
            RemainingLength.Text = 255.ToString(CultureInfo.InvariantCulture);
            // A preset IssueProgress pre-fills the hours and the description, so the same window
            // can edit an existing progress entry.
            if (IssueProgress != null)
            {
                hours.Text = IssueProgress.processHours.ToString();

                // The document is cleared and rebuilt as a single paragraph holding the whole note
                // in one Run. CheckSetData later reads this text back through a TextRange.
                this.decription.Document.Blocks.Clear();
                string note = IssueProgress.description;
                // A null description still produces an empty Run here; the byte count below treats
                // null as zero.
                Run run = new Run(note);
                Paragraph p = new Paragraph();
                p.Inlines.Add(run);
                this.decription.Document.Blocks.Add(p);

                // Length is measured in Encoding.Default bytes, not characters, so a non-ASCII
                // character can count as more than one byte. For example, the note "abc" is 3
                // bytes and the counter shows 252.
                int byteLength = note == null ? 0 : System.Text.Encoding.Default.GetBytes(note).Length;
                RemainingLength.Text = (255 - byteLength).ToString(CultureInfo.InvariantCulture);
            }
            // The version text box is later copied back into IssueInfo.ProductVersion by
            // CheckSetData.
            programversion.Text = IssueInfo.ProductVersion;
            //未调用IssueProgress接口，默认不显示
            showIssueDifficultyLevel = false;
            // Starts the coefficient-setting request. Its finally handler decides whether to fetch
            // the coefficient list and whether the coefficient row is shown; until then,
            // showIssueDifficultyLevel stays false.
            GetCoefficientSettingProduct();
            //获取问题分类列表
            GetIssueClassification();
            //获取ERP产品系统代码
            GetErpSystemCode();

            // Subscribed after GetErpSystemCode has run, so a cached selection set synchronously
            // in that call does not raise this handler. GetErpSystemCode calls GetErpProgramCode
            // directly in that case instead.
            systemCodeComboBox.SelectionChanged += systemCodeComboBox_SelectionChanged;
        }

        /// <summary>
        /// 获取需显示困难值获取的产品设置.
        /// </summary>
        private void GetCoefficientSettingProduct()
        {
            // Asks the service which product and service-region pairs use difficulty coefficients;
            // the current Sid, Eid and user token are sent along.
            IIssueService issueService = new IssueService();
            String productCode = IssueInfo.ProductCode;
            String sericeRegion = IssueInfo.ServiceRegion;
            Int64 sid = ApplicationContext.Current.Sid;
            Int64 eid = ApplicationContext.Current.Eid;
            // Reset before the request, so the row stays hidden unless a matching setting arrives.
            showIssueDifficultyLevel = false;

            // The executor is built fluently: the request, then a response handler, an error
            // handler and a finally handler, and nothing is sent until Execute at the end.
            AsyncRequestExecuter<ResBase> queryIssueSummaryService =
                new AsyncRequestExecuter<ResBase>().ConfigureRequest(issueService.GetCoefficientSettingProduct(sericeRegion, productCode, sid.ToString(), eid.ToString(), ChatConst.CurrentUser.Token))
                .UseResponseHander(res =>
                {
                    // The response is handled through the Dispatcher, because it updates fields
                    // that the finally handler and the UI read.
                    this.Dispatcher.Invoke(new System.Action(() =>
                    {
                        // Success here is a Code of "0". res.Data is serialized back to JSON and
                        // deserialized, to turn the loosely typed payload into ProductSettingInfo
                        // objects.
                        if (res != null && "0".Equals(res.Code))
                        {
                            if (res.Data != null)
                            {
                                List<ProductSettingInfo> productSettingInfo = JsonHelper.DeserializeJsonToList<ProductSettingInfo>(JsonHelper.SerializeObject(res.Data));
                                // The flag turns true only when some entry matches both the
                                // issue's product code and its service region. For example, an
                                // issue for product X in region R stays hidden if the list holds
                                // only (X, R2).
                                if (productSettingInfo != null && productSettingInfo.Count > 0 
                                    && productSettingInfo.FindIndex(x => x.productCode == productCode && x.serviceRegion == sericeRegion) >= 0)
                                {
                                    showIssueDifficultyLevel = true;
                                }
                            }
                            else
                            {
                                // Data being null on a success code is only logged, and the row
                                // stays hidden.
                                LogHelper.OperationLog("Chat", "Get Coefficient SettingProduct data is null");
                            }
                        }
                        else
                        {
                            LogHelper.OperationLog("Chat", "Get Coefficient SettingProduct response is null or code !=0");
                        }
                    }));

                })
                .Error(response =>
                {
                    // The exception, when there is one, is logged, and then the raw response
                    // content is logged as well.
                    if (response.ErrorException != null)
                    {
                        LogHelper.ExceptionLog("Chat", "Get Coefficient SettingProduct error", response.ErrorException);
                    }
                    LogHelper.ExceptionLog("Chat", "Get Coefficient SettingProduct error", response.Content);
                })
                .SetFinallyHandler(() =>
                {
                    // This step decides the layout from the flag set by the response handler and
                    // runs on the UI thread.
                    this.Dispatcher.Invoke(new System.Action(() =>
                    {
                        // The list starts out empty here; GetProductCoefficientInfo first sets it
                        // to null and then replaces it when its response arrives.
                        _productCoefficientInfoList = new List<ProductCoefficientInfo>();
                        if (showIssueDifficultyLevel)
                        {
                            // The coefficient list is requested only after the setting check has
                            // finished, so the two requests run in sequence rather than in
                            // parallel.
                            GetProductCoefficientInfo();
                        }
                        else
                        {
                            //困难值内容
                            Height = 600;
                            // Without coefficients, the window is 600 high and the coefficient row
                            // collapses to zero pixels.
                            rowCoefficient.Height = new System.Windows.GridLength(0, GridUnitType.Pixel);
                        }
                    }));

                });
            queryIssueSummaryService.Execute();
        }
        /// <summary>
        /// 获取需显示困难值的产品.
        /// </summary>
        private void GetProductCoefficientInfo()
        {
            // Fetches the selectable difficulty coefficients for the issue's product and region,
            // in the current application language.
            String productCode = IssueInfo.ProductCode;
            String sericeRegion = IssueInfo.ServiceRegion;      
            String language = ApplicationContext.Current.Language;
            Int64 sid = ApplicationContext.Current.Sid;
            Int64 eid = ApplicationContext.Current.Eid;
            // Cleared until the response fills it in.
            _productCoefficientInfoList = null;

            IIssueService issueService = new IssueService();

            // The outcome feeds back into showIssueDifficultyLevel, which the finally handler and
            // CheckSetData read.
            AsyncRequestExecuter<ResBase> queryIssueSummaryService =
                new AsyncRequestExecuter<ResBase>().ConfigureRequest(issueService.GetProductCoefficientInfo(sericeRegion, productCode, language, sid.ToString(), eid.ToString(), ChatConst.CurrentUser.Token))
                .UseResponseHander(res =>
                {
                    // Runs on the UI thread, because it sets coefficientComboBox.ItemsSource.
                    this.Dispatcher.Invoke(new System.Action(() =>
                    {
                        if (res != null && "0".Equals(res.Code))
                        {
                            if (res.Data != null)
                            {
                                // The same JSON round-trip turns res.Data into
                                // ProductCoefficientInfo objects, whose id and level the combo box
                                // and the level calculation use.
                                _productCoefficientInfoList = JsonHelper.DeserializeJsonToList<ProductCoefficientInfo>(JsonHelper.SerializeObject(res.Data));
                                //设置当前coefficientComboBox数据
                                coefficientComboBox.ItemsSource = _productCoefficientInfoList;
                                //如果获取的数据不存在，默认不显示困难值
                                if (_productCoefficientInfoList == null || _productCoefficientInfoList.Count <= 0)
                                {
                                    // An empty or null list turns the feature off, so the finally
                                    // handler hides the row even though the product is configured
                                    // for it.
                                    showIssueDifficultyLevel = false;
                                }
                            }
                            else
                            {
                                // A success code without data also turns the feature off.
                                showIssueDifficultyLevel = false;
                                LogHelper.OperationLog("Chat", "Get ProductCoefficientInfo data is null");
                            }
                        }
                        else
                        {
                            // A null response or a code other than "0" turns the feature off.
                            showIssueDifficultyLevel = false;
                            LogHelper.OperationLog("Chat", "Get ProductCoefficientInfo data response is null or code !=0");
                        }
                    }));

                })
                .Error(response =>
                {
                    // This handler runs off the dispatcher and only clears the flag; the log
                    // messages reuse the setting-request text.
                    showIssueDifficultyLevel = false;
                    if (response.ErrorException != null)
                    {
                        LogHelper.ExceptionLog("Chat", "Get Coefficient SettingProduct error", response.ErrorException);
                    }
                    LogHelper.ExceptionLog("Chat", "Get Coefficient SettingProduct error", response.Content);
                })
                .SetFinallyHandler(() =>
                {
                    // Applies the final layout from the flag.
                    this.Dispatcher.Invoke(new System.Action(() =>
                    {
                        //困难值可以显示
                        if (showIssueDifficultyLevel)
                        {
                            //程序窗口高度
                            Height = 650;
                            //获取困难值设置
                            rowCoefficient.Height = new System.Windows.GridLength(50, GridUnitType.Pixel);
                            //控制默认选择的困难值级别
                            if (IssueInfo.IssueCasedetail != null) {
                                // Preselects the stored coefficient by id and shows the stored
                                // issue level, or clears the level text when none is stored.
                                coefficientComboBox.SelectedValue = IssueInfo.IssueCasedetail.coefficientId;
                                issuelevel.Text = IssueInfo.IssueCasedetail.issueLevel == null ? null : IssueInfo.IssueCasedetail.issueLevel.ToString();
                            }
                        }
                        else
                        {
                            //程序窗口高度
                            Height = 600;
                            //困难值内容
                            rowCoefficient.Height = new System.Windows.GridLength(0, GridUnitType.Pixel);
                        }
                    }));

                });

            queryIssueSummaryService.Execute();
        }

        /// <summary>
        /// 获取问题分类
        /// </summary>
        private void GetIssueClassification()
        {
            // Lists already fetched for this product code are reused from
            // ChatConst.CacheIssueClassificationList, which avoids a request.
            if (ChatConst.CacheIssueClassificationList != null)
            {
                List<IssueClassificationData> classList;
                ChatConst.CacheIssueClassificationList.TryGetValue(IssueInfo.ProductCode, out classList);
                if (classList != null)
                {
                    // On a cache hit, the list is bound, kept in _issueClassificationData for
                    // filtering and preselected from IssueCasedetail, and the method returns
                    // early.
                    categoryComboBox.ItemsSource = classList;
                    _issueClassificationData = classList;

                    if (IssueInfo.IssueCasedetail != null)
                    {
                        categoryComboBox.SelectedValue = IssueInfo.IssueCasedetail.IssueClassification;
                    }
                    return;
                }
            }

            IIssueService issueService = new IssueService();
            // The spinner is owned by this window and shown while the request runs.
            Spinner spinner = new Spinner() { Owner = this };
            AsyncRequestExecuter<IssueResponse<List<IssueClassificationData>>> getIssueClassificationService =
                new AsyncRequestExecuter<IssueResponse<List<IssueClassificationData>>>()
                .UseSpinner(spinner)
                .ConfigureRequest(issueService.GetIssueClassification(IssueInfo.ProductCode,ChatConst.CurrentUser.AccessToken))
                .UseResponseHander(res =>
                {
                    // Runs on the UI thread, because it binds the combo box.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        //服务器请求成功
                        if (res != null && res.Result != null)
                        {
                            // Only non-empty results are cached, so an empty result is shown but
                            // fetched again next time. TryAdd leaves an existing entry in place,
                            // so the first list stored for a product code is the one that stays.
                            if(res.Result.Count > 0)
                                ChatConst.CacheIssueClassificationList.TryAdd(IssueInfo.ProductCode, res.Result);
                            this.categoryComboBox.ItemsSource = res.Result;
                            _issueClassificationData = res.Result;

                            if (IssueInfo.IssueCasedetail != null)
                            {
                                this.categoryComboBox.SelectedValue = IssueInfo.IssueCasedetail.IssueClassification;
                            }
                        }
                        else
                        {
                            // On a null result, only the items are cleared;
                            // _issueClassificationData keeps whatever it held before.
                            this.categoryComboBox.ItemsSource = null;
                        }
                    }));

                })
                .Error(response =>
                {
                    if (response.ErrorException != null)
                    {
                        LogHelper.ExceptionLog("Chat", "get issueClassificationData error", response.ErrorException);
                    }
                    LogHelper.ExceptionLog("Chat", "get issueClassificationData error", response.Content);

                    // On error, the list is cleared and a message is shown: the text from
                    // ResponseErrorHelper when it can parse the response, otherwise the
                    // ConnectError resource.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.categoryComboBox.ItemsSource = null;

                        String errorMessage;
                        if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMessage))
                        {
                            //服务器请求失败
                            errorMessage = TryFindResource("ConnectError") as string;
                        }
                        ScpMessageBox.Show(errorMessage, MessageBoxImage.Error);
                    }));
                });
            getIssueClassificationService.Execute();
        }

        /// <summary>
        /// 根据产品代码获取系统代码
        /// </summary>
        private void GetErpSystemCode()
        {
            // Works the same way as GetIssueClassification, but for ERP system codes; the request
            // also sends the issue's service region.
            if (ChatConst.CacheErpSystemCodeList != null)
            {
                List<ErpSystemCodeData> erpSystemCodeDataList;
                ChatConst.CacheErpSystemCodeList.TryGetValue(IssueInfo.ProductCode, out erpSystemCodeDataList);
                if (erpSystemCodeDataList != null)
                {
                    // The cached list is bound directly; GetFilterErpSystemCodeSelection later
                    // reads the same cache entry for filtering and level lookups.
                    systemCodeComboBox.ItemsSource = erpSystemCodeDataList;

                    if (IssueInfo.IssueCasedetail != null)
                    {
                        systemCodeComboBox.SelectedValue = IssueInfo.IssueCasedetail.ErpSystemCode;
                        // GetErpProgramCode reads systemCodeComboBox.SelectedValue, so it must run
                        // after the selection above is made.
                        GetErpProgramCode();
                    }
                    return;
                }
            }

            IIssueService issueService = new IssueService();
            Spinner spinner = new Spinner() { Owner = this };
            AsyncRequestExecuter<IssueResponse<List<ErpSystemCodeData>>> getIssueClassificationService =
                new AsyncRequestExecuter<IssueResponse<List<ErpSystemCodeData>>>()
                .UseSpinner(spinner)
                .ConfigureRequest(issueService.GetErpSystemCode(IssueInfo.ProductCode,ChatConst.CurrentUser.AccessToken,IssueInfo.ServiceRegion))
                .UseResponseHander(res =>
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        //服务器请求成功
                        if (res != null && res.Result != null)
                        {
                            // Non-empty system-code lists are cached per product code for later
                            // windows and for GetFilterErpSystemCodeSelection.
                            if (res.Result.Count > 0)
                                ChatConst.CacheErpSystemCodeList.TryAdd(IssueInfo.ProductCode, res.Result);
                            this.systemCodeComboBox.ItemsSource = res.Result;

                            String systemCode = string.Empty;
                            // The assignment inside the condition copies ErpSystemCode into
                            // systemCode; the selection is made and the program list loaded only
                            // when that code is not blank.
                            if (IssueInfo.IssueCasedetail != null && !string.IsNullOrWhiteSpace(systemCode = IssueInfo.IssueCasedetail.ErpSystemCode))
                            {
                                this.systemCodeComboBox.SelectedValue = systemCode;
                                GetErpProgramCode();
                            }
                        }
                        else
                        {
                            // A null result clears the list.
                            this.systemCodeComboBox.ItemsSource = null;
                        }
                    }));

                })
                .Error(response =>
                {
                    if (response.ErrorException != null)
                    {
                        LogHelper.ExceptionLog("Chat", "get issueErpSystemCodeData error", response.ErrorException);
                    }
                    LogHelper.ExceptionLog("Chat", "get issueErpSystemCodeData error", response.Content);

                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.systemCodeComboBox.ItemsSource = null;

                        String errorMessage;
                        if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMessage))
                        {
                            //服务器请求失败
                            errorMessage = TryFindResource("ConnectError") as string;
                        }
                        ScpMessageBox.Show(errorMessage, MessageBoxImage.Error);
                    }));
                });
            getIssueClassificationService.Execute();
        }

        /// <summary>
        /// 根据产品代码、系统代码获取程序代码
        /// </summary>
        private void GetErpProgramCode()
        {
            // Loads the program codes for the current product and the selected system code, either
            // from the cache or with a request.
            String productCode = IssueInfo.ProductCode;
            if (string.IsNullOrWhiteSpace(productCode))
            {
                // A blank product code shows an information message and clears the program list.
                ScpMessageBox.Show(TryFindResource("ProductCodeIsEmpty") as String, MessageBoxImage.Information);
                programCodeComboBox.ItemsSource = null;
                return;
            }

            // The selected system code, or null when nothing is selected; a blank value just
            // clears the program list without a message.
            String systemCode = systemCodeComboBox.SelectedValue as String;
            if (string.IsNullOrWhiteSpace(systemCode))
            {
                programCodeComboBox.ItemsSource = null;
                return;
            }

            if (ChatConst.CacheErpProgramList != null)
            {
                List<ErpProgramData> programDataList;
                // The cache key joins the two codes with "+". For example, product "P1" and system
                // "S2" give the key "P1+S2", the same key GetFilterErpProgramListSelection reads.
                ChatConst.CacheErpProgramList.TryGetValue((productCode + "+" + systemCode), out programDataList);
                if (programDataList != null)
                {
                    // On a cache hit, the list is bound and preselected and no request is sent.
                    programCodeComboBox.ItemsSource = programDataList;

                    if (IssueInfo.IssueCasedetail != null)
                    {
                        programCodeComboBox.SelectedValue = IssueInfo.IssueCasedetail.ProgramCode;
                    }

                    return;
                }
            }

            // This request has no spinner, unlike the classification and system-code requests.
            IIssueService issueService = new IssueService();
            AsyncRequestExecuter<IssueResponse<List<ErpProgramData>>> getIssueClassificationService =
                new AsyncRequestExecuter<IssueResponse<List<ErpProgramData>>>()
                .ConfigureRequest(issueService.GetErpProgram(productCode, systemCode, ChatConst.CurrentUser.AccessToken))
                .UseResponseHander(res =>
                {
                    // systemCode and productCode are captured from the time of the call, so the
                    // result is cached under the key that was requested even if the selection has
                    // changed since.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        //服务器请求成功
                        if (res != null && res.Result != null)
                        {
                            //默认添加"ALL"Key，表示无对应-1 表示未添加
                            ErpProgramData singleKey = new ErpProgramData();
                            singleKey.ErpSystemCode = systemCode;
                            singleKey.ProductCode = productCode;
                            singleKey.ProgramCode = "ALL";
                            singleKey.ProgramName = "ALL";
                            // "ALL" is inserted before the count check, so the count is at least 1
                            // and every non-null result is cached, "ALL" included.
                            res.Result.Insert(0,singleKey);

                            if(res.Result.Count>0)
                                ChatConst.CacheErpProgramList.TryAdd((productCode + "+" + systemCode), res.Result);
                            this.programCodeComboBox.ItemsSource = res.Result;

                            if (IssueInfo.IssueCasedetail != null)
                            {
                                // Selects the stored program code; a value not in the list leaves
                                // nothing selected.
                                this.programCodeComboBox.SelectedValue = IssueInfo.IssueCasedetail.ProgramCode;
                            }
                        }
                        else
                        {
                            this.programCodeComboBox.ItemsSource = null;
                        }
                    }));

                })
                .Error(response =>
                {
                    if (response.ErrorException != null)
                    {
                        LogHelper.ExceptionLog("Chat", "get issueErpProgramCodeData error", response.ErrorException);
                    }
                    LogHelper.ExceptionLog("Chat", "get issueErpProgramCodeData error", response.Content);
                    // On error, the program list is cleared and the same error message is shown as
                    // in the other loaders.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.programCodeComboBox.ItemsSource = null;

                        String errorMessage;
                        if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMessage))
                        {
                            //服务器请求失败
                            errorMessage = TryFindResource("ConnectError") as string;
                        }
                        ScpMessageBox.Show(errorMessage, MessageBoxImage.Error);
                    }));
                });
            getIssueClassificationService.Execute();
        }

        /// <summary>
        /// 回复
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void confirm_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Reply flow: CheckSetData validates the form with the lighter Process rules and
            // copies it into IssueProgress and IssueCasedetail before anything is sent.
            if (!CheckSetData(IssueProcessType.Process))
            {
                return;
            }
            // The request carries a trimmed IssueInfo holding the same IssueCasedetail and
            // IssueProgress objects, so the values CheckSetData just wrote are what get sent.
            IssueInfo infoTemp = new IssueInfo();
            infoTemp.CrmId = IssueInfo.CrmId;
            infoTemp.IssueId = IssueInfo.IssueId;
            infoTemp.IssueCasedetail = IssueInfo.IssueCasedetail;
            infoTemp.IssueProgresses = new List<IssueProgress>();
            infoTemp.IssueProgresses.Add(IssueProgress);

            // Must be set before Execute, because the shared handlers read it when the response
            // arrives.
            processButton = "reply";
            IIssueService issueService = new IssueService();
            Spinner spinner = new Spinner() { Owner = this };
            AsyncRequestExecuter<SimpleResponse> updateIssueProgressService =
                new AsyncRequestExecuter<SimpleResponse>()
                .UseSpinner(spinner)
               .ConfigureRequest(issueService.UpdateIssueProgress(infoTemp, ChatConst.CurrentUser.AccessToken))
               .UseResponseHander(ResponseHandler)
               .Error(RequestErrorHandler);
            // The result goes to ResponseHandler on success and to RequestErrorHandler on failure.
            updateIssueProgressService.Execute();
        }

        /// <summary>
        /// 判断是否解决方案为空
        /// </summary>
        /// <returns></returns>
        private Boolean CheckSetData(IssueProcessType type)
        {
            // When no progress was preset, a new one is created, linked to the issue's ids and
            // inserted at the front of IssueInfo.IssueProgresses. Later calls reuse it, so a
            // failed validation followed by a retry does not insert it twice.
            if (IssueProgress == null)
            {
                IssueProgress = new IssueProgress();
                if (IssueInfo.IssueProgresses == null)
                {
                    IssueInfo.IssueProgresses = new List<IssueProgress>();
                }
                IssueProgress.issueId = IssueInfo.IssueId;
                IssueProgress.crmId = IssueInfo.CrmId;
                IssueInfo.IssueProgresses.Insert(0, IssueProgress);
            }

            // The range covers the whole description document, so its text includes the paragraph
            // break the editor adds at the end.
            TextRange textRange = new TextRange(decription.Document.ContentStart, decription.Document.ContentEnd);
            string note = textRange.Text;
            // The bytes are counted before trimming, so the limit check below includes those two
            // characters. For example, 256 bytes of text plus the trailing pair make 258, which is
            // over 257 and is rejected.
            byte[] bytes = System.Text.Encoding.Default.GetBytes(note);
            //截掉\r\n两个字符
            if (note.Length >= 2)
            {
                // A TextRange over the whole FlowDocument ends with the final paragraph's line
                // break. The last two characters are dropped on the assumption that they are that
                // "\r\n". The trimmed text is also written back into the editor, so the document
                // content changes even if a later check fails.
                textRange.Text = note = note.Substring(0, note.Length - 2);
            }

            // Whitespace-only text counts as empty and shows the DescriptionIsEmpty message.
            if (!string.IsNullOrWhiteSpace(note))
            {
                if (bytes.Length> MAXDESCRIPTIONBYTESLENGTH)
                {
                    ScpMessageBox.Show(TryFindResource("ReplyDescriptionMsg") as String, MessageBoxImage.Error);
                    return false;
                }
                // Stores the text read back from the range after the trimmed value was written
                // into it.
                IssueProgress.description = textRange.Text;
            }
            else
            {
                ScpMessageBox.Show(TryFindResource("DescriptionIsEmpty") as String, MessageBoxImage.Error);
                return false;
            }
            //判断时间
            try
            {
                if (!string.IsNullOrEmpty(this.hours.Text) && !string.IsNullOrEmpty(this.hours.Text.Trim()))
                {
                    if (Convert.ToDouble(this.hours.Text) < 0)
                    {
                        ScpMessageBox.Show(TryFindResource("HoursError2") as String, MessageBoxImage.Error);
                        return false;
                    }
                    IssueProgress.processHours = Convert.ToDouble(this.hours.Text);
                }
                else
                {
                    ScpMessageBox.Show(TryFindResource("HoursIsEmpty") as String, MessageBoxImage.Error);
                    return false;
                }
            }
            catch
            {
                ScpMessageBox.Show(TryFindResource("HoursError") as String, MessageBoxImage.Error);
                return false;
            }
            // The progress is credited to the logged-in staff user, by user id and work number.
            IssueProgress.processor = ChatConst.StaffUserInfo.UserId;
            IssueProgress.workno = ChatConst.StaffUserInfo.WorkNo;

            //关闭的标识
            if (!IssueProcessType.Close.ToString().Equals(IssueProgress.processType))
            {
                // A progress already typed Close keeps that type; any other value, including null
                // on a new progress, becomes Process.
                IssueProgress.processType = IssueProcessType.Process.ToString();
            }
            // Reply type A and the current time from the time service, formatted as yyyy-MM-dd
            // HH:mm:ss with a 24-hour clock, are set on every successful validation.
            IssueProgress.replyType = IssueReplyType.A.ToString();
            IssueProgress.processTime = EsCloudDateTimeService.Instence().Now.ToString("yyyy-MM-dd HH:mm:ss");

            //设置问题明细
            if (IssueInfo.IssueCasedetail == null)
            {
                // A detail record is created on demand, so the field writes below always have a
                // target.
                IssueInfo.IssueCasedetail = new IssueCasedetail();
            }
            if (systemCodeComboBox.SelectedValue != null)
            {
                // A selected system code is stored as its string form.
                IssueInfo.IssueCasedetail.ErpSystemCode = systemCodeComboBox.SelectedValue.ToString();
            }
            else
            {
                // Rules for a missing system code: on Close in the CN area it is an error; on
                // Close elsewhere, and on any reply, an empty string is stored.
                if (type == IssueProcessType.Close)
                {
                    if (ChatConst.CurrentUser.IsCNArea)
                    {
                        ScpMessageBox.Show(TryFindResource("ErpSystemCodeIsEmpty") as String, MessageBoxImage.Error);
                        return false;
                    }
                    else
                    {
                        IssueInfo.IssueCasedetail.ErpSystemCode = string.Empty;
                    }
                }else
                {
                    IssueInfo.IssueCasedetail.ErpSystemCode = string.Empty;
                }
            }
            // The detail is tied to the issue id on every call.
            IssueInfo.IssueCasedetail.IssueId = IssueInfo.IssueId;
            // An issue classification is required only on Close, whatever the area; a reply
            // without one stores an empty string.
            if (categoryComboBox.SelectedValue != null)
            {
                IssueInfo.IssueCasedetail.IssueClassification = categoryComboBox.SelectedValue.ToString();
            }
            else
            {
                if (type == IssueProcessType.Close)
                {
                    ScpMessageBox.Show(TryFindResource("IssueClassificationIsEmpty") as String, MessageBoxImage.Error);
                    return false;
                }
                else
                {
                    IssueInfo.IssueCasedetail.IssueClassification = string.Empty;
                }
            }
            // Program code follows the same rules as system code: required only on Close in the CN
            // area, otherwise an empty string.
            if (programCodeComboBox.SelectedValue != null)
            {
                IssueInfo.IssueCasedetail.ProgramCode = programCodeComboBox.SelectedValue.ToString();
            }
            else
            {
                if (type == IssueProcessType.Close)
                {
                    if (ChatConst.CurrentUser.IsCNArea)
                    {
                        ScpMessageBox.Show(TryFindResource("ProgramCodeIsEmpty") as String, MessageBoxImage.Error);
                        return false;
                    }
                    else
                    {
                        IssueInfo.IssueCasedetail.ProgramCode = string.Empty;
                    }
                }else
                {
                    IssueInfo.IssueCasedetail.ProgramCode = string.Empty;
                }
            }

            // The difficulty checks apply only when the coefficient row is shown. issueLevel is
            // cleared first, so it stays null unless a full level can be computed below.
            if (showIssueDifficultyLevel)
            {
                //困难值可以显示.
                IssueInfo.IssueCasedetail.issueLevel = null;
                //问题来源为空不允许保存
                if (systemCodeComboBox.SelectedValue == null)
                {
                    if (type == IssueProcessType.Close)
                    {
                        ScpMessageBox.Show(TryFindResource("ErpSystemCodeIsEmpty") as String, MessageBoxImage.Error);
                        return false;
                    }
                }
                else
                {
                    // Finds the selected system code in the cached list, filtered by the combo
                    // box's current text. For a Close, its level must parse as an integer or the
                    // coefficientError01 message is shown.
                    ErpSystemCodeData erpData = GetFilterErpSystemCodeSelection().Find(x => x.ErpSystemCode == systemCodeComboBox.SelectedValue.ToString());
                    if (erpData == null || erpData.level == null || erpData.level == "" || !int.TryParse(erpData.level,out int erpDataLevel))
                    {
                        if (type == IssueProcessType.Close)
                        {
                            ScpMessageBox.Show(TryFindResource("coefficientError01") as String, MessageBoxImage.Error);
                            return false;
                        }
                    }
                    else
                    {
                        // Writes the selected code again when its level is valid.
                        IssueInfo.IssueCasedetail.ErpSystemCode = systemCodeComboBox.SelectedValue.ToString();
                    }
                }
                //困难值级别为空不允许进行保存.
                if (coefficientComboBox.SelectedValue == null)
                {
                    if (type == IssueProcessType.Close)
                    {
                        ScpMessageBox.Show(TryFindResource("coefficientRequire") as String, MessageBoxImage.Error);
                        return false;
                    }
                }
                else
                {
                    // The level is the coefficient's level plus the system code's parsed level.
                    // For example, a coefficient level of 2 and a system level of "3" give
                    // issueLevel 5. coefficientId is recorded only when a system code is selected.
                    if (Int32.TryParse(coefficientComboBox.SelectedValue.ToString(),out int coefficientSelect))
                    {
                        ProductCoefficientInfo proCoefficient = _productCoefficientInfoList.Find(x => x.id == coefficientSelect);
                        // On Close, an unknown coefficient id or one without a level shows
                        // coefficientError02; on a reply the difficulty fields are left unset.
                        if(proCoefficient == null || proCoefficient.level == null)
                        {
                            if (type == IssueProcessType.Close)
                            {
                                ScpMessageBox.Show(TryFindResource("coefficientError02") as String, MessageBoxImage.Error);
                                return false;
                            }
                        }else
                        {
                            if (systemCodeComboBox.SelectedValue != null)
                            {
                                ErpSystemCodeData erpData = GetFilterErpSystemCodeSelection().Find(x => x.ErpSystemCode == systemCodeComboBox.SelectedValue.ToString());
                                // coefficientId is stored even when the system level cannot be
                                // parsed; in that case issueLevel stays null.
                                IssueInfo.IssueCasedetail.coefficientId = coefficientSelect;
                                int erpLevel;
                                if (erpData != null && erpData.level != null && erpData.level != "" && int.TryParse(erpData.level, out erpLevel))
                                {
                                    IssueInfo.IssueCasedetail.issueLevel = proCoefficient.level + erpLevel;
                                }
                            }
                        }
                    }else if (type == IssueProcessType.Close)
                    {
                        ScpMessageBox.Show(TryFindResource("coefficientRequire") as String, MessageBoxImage.Error);
                        return false;
                    }
                }
            }
            // Reached only when every check passed; the version from the text box is copied back
            // into the issue.
            IssueInfo.ProductVersion = programversion.Text;

            return true;
        }

        /// <summary>
        /// 关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void close_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Close flow. Nothing happens unless the user confirms the dialog with OK.
            if (ScpMessageBox.Show(TryFindResource("ClosingQuestion") as String,
                                TryFindResource("ClosingCase") as String, ScpMessageButtonType.OKCancel, MessageBoxImage.Question, null, true) == MessageBoxResult.OK)
            {
                //保存操作
                if (!CheckSetData(IssueProcessType.Close))
                {
                    return;
                }

                // The issue state is set to Y once validation has passed and before the request is
                // sent.
                IssueInfo.State = IssueStatus.Y;
                IssueInfo infoTemp = new IssueInfo();
                //问题号
                infoTemp.CrmId = IssueInfo.CrmId;
                infoTemp.IssueId = IssueInfo.IssueId;
                // Unlike the reply request, the close request also carries syncStatus.
                infoTemp.syncStatus = IssueInfo.syncStatus;
                infoTemp.IssueCasedetail = IssueInfo.IssueCasedetail;
                infoTemp.IssueProgresses = new List<IssueProgress>();
                //回复内容
                infoTemp.IssueProgresses.Add(IssueProgress);
                // When the reply progress is not itself typed Close, a second progress of type
                // Close is appended, using the ClosingCaseDesc text. CloseIssueProgress is reused
                // when supplied, so the request carries the reply and then the closing entry.
                if (!IssueProcessType.Close.ToString().Equals(IssueProgress.processType))
                {
                    //添加进度
                    IssueProgress progress = CloseIssueProgress ?? new IssueProgress();
                    progress.issueId = IssueInfo.IssueId;
                    progress.crmId = IssueInfo.CrmId;
                    // The closing entry gets its description from a resource and has no hours set
                    // here.
                    progress.description = TryFindResource("ClosingCaseDesc") as string;
                    progress.processor = ChatConst.StaffUserInfo.UserId;
                    progress.workno = ChatConst.StaffUserInfo.WorkNo;
                    progress.processType = IssueProcessType.Close.ToString();
                    progress.replyType = IssueReplyType.A.ToString();
                    progress.processTime = EsCloudDateTimeService.Instence().Now.ToString("yyyy-MM-dd HH:mm:ss");

                    infoTemp.IssueProgresses.Add(progress);
                }

                // Set so the shared handlers report close-specific messages.
                processButton = "closed";
                IIssueService issueService = new IssueService();
                // For a Window, GetWindow returns the window itself, so the spinner is owned by
                // this window as in the other requests.
                Spinner spinner = new Spinner() { Owner = Window.GetWindow(this) };
                // The close request also sends the staff member's department and user id.
                AsyncRequestExecuter<SimpleResponse> updateIssueProgressService =
                    new AsyncRequestExecuter<SimpleResponse>().UseSpinner(spinner)
                    .ConfigureRequest(issueService.CloseIssue(infoTemp,ChatConst.StaffUserInfo.Department,ChatConst.StaffUserInfo.UserId,ChatConst.CurrentUser.AccessToken))
                    .UseResponseHander(ResponseHandler)
                    .Error(RequestErrorHandler);
                updateIssueProgressService.Execute();
            }
        }

        /// <summary>
        /// 服务器回复处理
        /// </summary>
        /// <param name="response"></param>
        private void ResponseHandler(SimpleResponse response)
        {
            // Success here is Code "200", unlike the "0" used by the other responses in this
            // window.
            string errorMsg = string.Empty;
            Boolean returnOk = true;//成功后返回
            Boolean needReturn = false;//是否返回
            if (response != null && "200".Equals(response.Code))
            {
                needReturn = false;
                returnOk = true;
            }               
            else
            {
                // On failure, the message is chosen by the action in flight and the method stops
                // after showing it.
                if ("reply".Equals(processButton))
                {
                    errorMsg = TryFindResource("ReplyFailed") as String;
                }else if ("closed".Equals(processButton))
                {
                    errorMsg = TryFindResource("ClosingFailed") as String;
                }
                needReturn = true;
                returnOk = false;
            }
            //判断是否跳出主线程自动刷新窗口
            if (!string.IsNullOrWhiteSpace(errorMsg))
            {
                if (needReturn)
                {
                    // The message box is shown through the Dispatcher, because this handler can
                    // run off the UI thread.
                    this.Dispatcher.Invoke(new System.Action(() =>
                    {
                        //显示错误信息
                        ScpMessageBox.Show(errorMsg, MessageBoxImage.Information);
                    }));
                }
                if (!returnOk)
                {
                    return;
                }
            }

            //处理成功，修改summary中acceptTime、handleTime
            if ("closed".Equals(processButton)||((("reply").Equals(processButton) && (IssueInfo.IssueSummary != null && string.IsNullOrEmpty(IssueInfo.IssueSummary.acceptTime)))))
            {
                // A close always saves the issue summary as "closed". A reply saves it as "accept"
                // only when a summary exists and its acceptTime is still empty, which records the
                // first acceptance.
                string operType = processButton;
                if (processButton.Equals("reply"))
                {
                    operType = "accept";
                }
                // The handle time uses the same time service and format as processTime.
                string handleTime =EsCloudDateTimeService.Instence().Now.ToString("yyyy-MM-dd HH:mm:ss");
                IIssueService issueService = new IssueService();
                // The summary outcome is handled by issueSummaryResponseHandler, and a failed
                // request goes to RequestErrorHandler.
                AsyncRequestExecuter<SimpleResponse> saveIssueSummaryService =
                    new AsyncRequestExecuter<SimpleResponse>()
                    .ConfigureRequest(issueService.SaveIssueSummary(IssueInfo.IssueId,operType,handleTime,ChatConst.CurrentUser.AccessToken))
                    .UseResponseHander(issueSummaryResponseHandler)
                    .Error(RequestErrorHandler);

                saveIssueSummaryService.Execute();
            }
            else
            {
                // Reached only for replies that need no summary save: the window shows
                // ReplySuccess, sets the state to N and closes.
                this.Dispatcher.Invoke(new System.Action(() =>
                {
                    //顯示成功
                    ScpMessageBox.Show(TryFindResource("ReplySuccess") as String, MessageBoxImage.Information);
                    IssueInfo.State = IssueStatus.N;
                    this.Close();
                }));
            }

        }

        /// <summary>
        /// 回复处理
        /// </summary>
        /// <param name="response"></param>
        private void issueSummaryResponseHandler(SimpleResponse res)
        {
            // The summary result is only logged. The success message is shown and the window
            // closed whatever the summary outcome, because the progress update itself has already
            // succeeded.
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

            if (processButton == "reply")
            {
                successMsg = TryFindResource("ReplySuccess") as string;
                // After a reply, the issue's state is set back to N.
                IssueInfo.State = IssueStatus.N;
            }
            else if (processButton == "closed")
            {
                successMsg = TryFindResource("ClosingSuccess") as string;
            }

            // The message is shown and the window closed on the UI thread.
            this.Dispatcher.Invoke(new System.Action(() =>
            {
                //顯示成功
                ScpMessageBox.Show(successMsg, MessageBoxImage.Information);
                this.Close();
            }));
        }

        /// <summary>
        /// 请求错误处理
        /// </summary>
        /// <param name="response"></param>
        private void RequestErrorHandler(RestSharp.IRestResponse<SimpleResponse> response)
        {
            // Shared by the progress, close and summary requests. The log text names the action
            // stored in processButton.
            if (response.ErrorException != null)
            {
                LogHelper.ExceptionLog("Chat", "update issueprogress " + processButton + " error", response.ErrorException);
            }
            LogHelper.ExceptionLog("Chat", "update issueprogress " + processButton + " error", response.Content);

            this.Dispatcher.Invoke(new System.Action(() =>
            {
                String errorMessage;
                // The message comes from ResponseErrorHelper when it can parse the response,
                // otherwise from the ConnectError resource.
                if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMessage))
                {
                    //服务器请求失败
                    errorMessage = TryFindResource("ConnectError") as string;
                }
                ScpMessageBox.Show(errorMessage, MessageBoxImage.Error);
            }));
        }

        /// <summary>
        /// 工时只允许输入数字，小数点，-
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void hours_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The pattern matches any character other than a digit, '.' or '-', and marking the
            // event handled drops that typed text. Input such as "1-.2" still gets through and is
            // caught by the parse in CheckSetData.
            System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(@"[^0-9.-]+");
            e.Handled = re.IsMatch(e.Text);
        }
        #region [取消描述隐藏复制快捷键禁用]
        //2015/4/8 取消用于禁用控制编辑信息字符串长度
        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        #endregion
        /// <summary>
        /// 对输入内容进行过滤显示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void systemCodeComboBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Every key release rebinds the list to the entries matching the typed text and opens
            // the drop-down.
            systemCodeComboBox.ItemsSource = GetFilterErpSystemCodeSelection();
            systemCodeComboBox.IsDropDownOpen = true;

        }

        /// <summary>
        /// 获取系统代码的过滤字符串，空则不过滤
        /// </summary>
        /// <returns></returns>
        private List<ErpSystemCodeData> GetFilterErpSystemCodeSelection()
        {
            // Returns null when there is no cache or product code, or no cached entry for the
            // product; callers that call Find on the result depend on the entry existing.
            ConcurrentDictionary<String, List<ErpSystemCodeData>> dicErpSystemCode = ChatConst.CacheErpSystemCodeList;
            String productCode = IssueInfo.ProductCode;
            if (null == dicErpSystemCode || String.IsNullOrWhiteSpace(productCode))
            {
                return null;
            }
            List<ErpSystemCodeData> erpSystemList;
            if (!dicErpSystemCode.TryGetValue(productCode, out erpSystemList))
            {
                return null;
            }

            // A blank combo box text returns the full cached list.
            String systemCodeText = systemCodeComboBox.Text;
            if (String.IsNullOrWhiteSpace(systemCodeText))
            {
                return erpSystemList;
            }
            systemCodeText = systemCodeText.Trim();
            // The trimmed text is matched against each item's ToString() result with an ordinal,
            // case-sensitive Contains.
            erpSystemList = erpSystemList.FindAll(s => (s).ToString().Contains(systemCodeText));
            return erpSystemList;
        }

        /// <summary>
        /// 系统代码输入内容过滤回复
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void systemCodeComboBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // When the typed text matched nothing that is now selected, the text is cleared and,
            // with empty text, the unfiltered list is rebound.
            if (systemCodeComboBox.SelectedIndex < 0)
            {
                systemCodeComboBox.Text = "";
                systemCodeComboBox.ItemsSource = GetFilterErpSystemCodeSelection();
            }
        }

        /// <summary>
        /// 对输入内容进行过滤显示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void programCodeComboBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Same as the system-code filter, applied to program codes.
            programCodeComboBox.ItemsSource = GetFilterErpProgramListSelection();
            programCodeComboBox.IsDropDownOpen = true;
        }


        /// <summary>
        /// 获取产品代码系统代码的过滤字符串，空则不过滤
        /// </summary>
        /// <returns></returns>
        private List<ErpProgramData> GetFilterErpProgramListSelection()
        {
            ConcurrentDictionary<String, List<ErpProgramData>> dicErpSystemCode = ChatConst.CacheErpProgramList;
            String productCode = IssueInfo.ProductCode;
            // Program lists are cached per system code, so nothing is returned until a system code
            // is selected.
            String systemCode = systemCodeComboBox.SelectedValue as String;
            if (null == dicErpSystemCode || String.IsNullOrWhiteSpace(productCode) 
                || string.IsNullOrWhiteSpace(systemCode))
            {
                return null;
            }
            List<ErpProgramData> erpProgramList;
            // Uses the same "product+system" key as GetErpProgramCode, so the list includes the
            // "ALL" entry.
            if (!dicErpSystemCode.TryGetValue((productCode + "+" + systemCode), out erpProgramList))
            {
                return null;
            }

            String programCodeText = programCodeComboBox.Text;
            if (String.IsNullOrWhiteSpace(programCodeText))
            {
                return erpProgramList;
            }
            programCodeText = programCodeText.Trim();
            // Matching works the same way as for system codes: each item's ToString() must contain
            // the trimmed text.
            erpProgramList = erpProgramList.FindAll(s => (s).ToString().Contains(programCodeText));
            return erpProgramList;
        }

        /// <summary>
        /// 程序代码输入内容过滤回复
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void programCodeComboBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Clears unmatched text on leaving the box and restores the full list.
            if (programCodeComboBox.SelectedIndex < 0)
            {
                programCodeComboBox.Text = "";
                programCodeComboBox.ItemsSource = GetFilterErpProgramListSelection();
            }
        }
        /// <summary>
        /// 对输入内容进行过滤显示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void categoryComboBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Filters the category list through the shared key-up logic, using the template's edit
            // box for the caret.
            KeyUpCore(e, categoryComboBox, _issueClassificationData, CategoryComboBoxEditTextbox);
        }

        /// <summary>
        /// 键盘松开事件
        /// </summary>
        /// <param name="e"></param>
        /// <param name="comboBox"></param>
        /// <param name="list"></param>
        /// <param name="textBox"></param>
        private void KeyUpCore(KeyEventArgs e, ComboBox comboBox, List<IssueClassificationData> list, TextBox textBox)
        {
            // Navigation, lock and modifier keys, and Ctrl+A, skip filtering, so the arrow keys
            // can move through the open list without rebinding it.
            if (IsEnterSpecialKey(e))
            {
                return;
            }

            Key key = e.Key;
            string searchText = comboBox.Text;
            // The text is captured before the rebinding and written back afterwards, so the typed
            // search survives the change of items.
            comboBox.ItemsSource = null;
            comboBox.ItemsSource = GetFilterSelection(list, searchText);
            comboBox.Text = searchText;
            comboBox.IsDropDownOpen = true;

            if (null != textBox)
            {
                // After Delete or Backspace, the caret is left where the user edited; after other
                // keys, it moves to the end of the text.
                if (key == Key.Delete || key == Key.Back)
                {
                    return;
                }

                // Places the caret at the end with no selection, so the next typed character is
                // appended rather than replacing selected text.
                textBox.Select(textBox.Text.Length, 0);

                // Enter closes the drop-down that was just opened.
                if (key == Key.Return)
                {
                    comboBox.IsDropDownOpen = false;
                }
            }

        }

        /// <summary>
        /// 检查键盘事件，可过滤不需要判断的按键操作， 支持 Ctrl+a
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        private bool IsEnterSpecialKey(KeyEventArgs e)
        {
            // Returns true for the listed navigation, lock, Alt, Shift and Ctrl keys, for Escape,
            // and for A while either Ctrl key is held.
            Key key = e.Key;
            if (key == Key.Home || key == Key.End || key == Key.Left || key == Key.Right || key == Key.Up || key == Key.Down
                //这四行允许输入大写数字和其它一些键
                || key == Key.Capital || key == Key.NumLock || key == Key.Scroll || key == Key.Escape
                || key == Key.LeftAlt || key == Key.RightAlt
                || key == Key.LeftShift || key == Key.RightShift
                || key == Key.LeftCtrl || key == Key.RightCtrl)
            {
                return true;
            }

            KeyboardDevice kd = e.KeyboardDevice;
            if (kd.IsKeyDown(Key.LeftCtrl) || kd.IsKeyDown(Key.RightCtrl))
            {
                if (key == Key.A)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 获取过滤的字符串，空则不过滤
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private List<IssueClassificationData> GetFilterSelection(List<IssueClassificationData> sourceList, string value = null)
        {
            // Returns null for a missing or empty source, and the source list itself when the
            // search text is blank.
            if (null == sourceList || sourceList.Count == 0)
            {
                return null;
            }

            String searchText = value;
            if (String.IsNullOrWhiteSpace(searchText))
            {
                return sourceList;
            }

            // Surrounding spaces are ignored: "  net " searches for "net".
            searchText = searchText.Trim();

            List<IssueClassificationData> list = new List<IssueClassificationData>();
            // Matches are ordinal and case-sensitive, on the display text that the combo box
            // shows.
            list = sourceList.FindAll(s => s.IssueClassificationDisplayDesc.Contains(searchText));

            return list;
        }

        /// <summary>
        /// 下拉框关闭事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void categoryComboBox_DropDownClosed(object sender, EventArgs e)
        {
            // Restores the full display text of the chosen category when the list closes.
            DropDownClosedCore(categoryComboBox, CategoryComboBoxEditTextbox);

        }
        /// <summary>
        /// 下拉框关闭时，显示完整,搜索text
        /// </summary>
        /// <param name="comboBox"></param>
        /// <param name="textBox"></param>
        private void DropDownClosedCore(ComboBox comboBox, TextBox textBox)
        {
            // Does nothing when no item is selected, so typed text that matched nothing stays as
            // it is.
            IssueClassificationData item = comboBox.SelectedItem as IssueClassificationData;
            if (null != item)
            {
                comboBox.Text = item.IssueClassificationDisplayDesc;//DisplayMemberPath

                if (null == textBox)
                {
                    return;
                }
                // Puts the caret at position zero with no selection.
                textBox.Select(0, 0);
            }
        }

        /// <summary>
        /// 焦点离开
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void categoryComboBox_LostFocus(object sender, RoutedEventArgs e)
        {
            LostFocusCore(categoryComboBox, _issueClassificationData);

        }

        /// <summary>
        /// 焦点离开
        /// </summary>
        /// <param name="comboBox"></param>
        /// <param name="list"></param>
        private void LostFocusCore(ComboBox comboBox, List<IssueClassificationData> list)
        {
            // When nothing is selected on leaving the box, the first visible item, which may come
            // from a filtered list, is selected. Then the text is cleared and the unfiltered list
            // rebound.
            if (comboBox.SelectedIndex < 0)//没有选择项
            {
                ItemCollection itemList = comboBox.Items;
                if (null != itemList && itemList.Count > 0)
                {
                    comboBox.SelectedIndex = 0;
                }
                comboBox.Text = string.Empty;
                // With no search value, GetFilterSelection returns the stored list itself.
                comboBox.ItemsSource = GetFilterSelection(list);

            }

        }

        /// <summary>
        /// 系统代码选择变化后，程序代码重新获取
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void systemCodeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Each change of system code reloads the program list. A cleared selection just
            // empties it, because GetErpProgramCode returns early on a blank code.
            GetErpProgramCode();
        }

        /// <summary>
        /// 摇摆界面描述输入的字符串长度控制提示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void decription_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Blocks typed text when the result would exceed MAXDESCRIPTIONBYTESLENGTH bytes,
            // counting the selection as removed. For example, 250 bytes of text plus an 8-byte
            // input is 258 and is blocked; with 2 of those bytes selected it is 256 and allowed.
            PlaceHolderRichTextBox textBox = sender as PlaceHolderRichTextBox;
            if (null == textBox)
            {
                return;
            }
            string text = textBox.Text;
            TextSelection selection = textBox.Selection;
            byte[] selectionTextByte = System.Text.Encoding.Default.GetBytes(textBox.Selection.Text);
            int selectionTextByteLength = (null == selection ? 0 : selectionTextByte.Length);//最终内容的长度
            string inputText = e.Text;
            string result = text + inputText; //与原始文本拼接            
            byte[] bytes = System.Text.Encoding.Default.GetBytes(result);
            // isMaxLength, set by decription_TextChanged, blocks any input regardless of the
            // selection.
            if (isMaxLength || bytes.Length - selectionTextByteLength > MAXDESCRIPTIONBYTESLENGTH)
            {
                e.Handled = true; //不允许输入
                return;
            }

        }
        /// <summary>
        /// 摇摆界面描述输入的字符串长度控制提示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void decription_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Handles key presses that produce no TextInput; Delete, Backspace and the other
            // listed keys pass, so text can still be shortened after the limit is reached.
            PlaceHolderRichTextBox textBox = sender as PlaceHolderRichTextBox;
            if (null == textBox)
            {
                return;
            }
            Key key = e.Key;
            string textOld = textBox.Text;
            #region 排除快捷键及特殊按键
            if (key == Key.Delete || key == Key.Back || key == Key.Up || key == Key.Down || key == Key.Left || key == Key.Right
                || key == Key.Prior || key == Key.Next || key == Key.Home || key == Key.End
                || key == Key.LeftAlt || key == Key.LeftCtrl || key == Key.LeftShift
                || key == Key.RightAlt || key == Key.RightCtrl || key == Key.RightShift
                || key == Key.LWin || key == Key.RWin
                //这四行允许输入大写数字和其它一些键
                || key == Key.Pause || key == Key.Insert || key == Key.Capital
                || key == Key.NumLock || key == Key.Scroll || key == Key.Snapshot
                || key == Key.Tab || key == Key.Escape)
            {
                return;
            }
            if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
            {
                // Removing the handler before adding it keeps exactly one registration, however
                // many Ctrl key presses occur. Ctrl shortcuts then return without the length
                // check, and pastes are handled by PastingHandler.
                DataObject.RemovePastingHandler(textBox, this.PastingHandler);
                DataObject.AddPastingHandler(textBox, this.PastingHandler);
                return;
            }
            #endregion
            TextSelection selection = textBox.Selection;
            string selectionText = textBox.Selection.Text;
            byte[] selectionTextByte = System.Text.Encoding.Default.GetBytes(selectionText);
            byte[] tobs = System.Text.Encoding.Default.GetBytes(textOld);//原文长度
            int selectionTextByteLength = (null == selection ? 0 : selectionTextByte.Length);//最终内容的长度
            // Other keys are blocked when the limit flag is set, or when the current bytes minus
            // one minus the selected bytes exceed 257.
            if (isMaxLength || (tobs.Length - 1 - selectionTextByteLength > MAXDESCRIPTIONBYTESLENGTH))
            {
                e.Handled = true;//不允许输入
            }
        }

        /// <summary>
        /// 摇摆界面描述输入的字符串长度控制提示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void decription_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Recalculates the remaining-bytes counter and the isMaxLength flag that the preview
            // handlers read.
            PlaceHolderRichTextBox textBox = sender as PlaceHolderRichTextBox;
            if (null == textBox)
            {
                return;
            }
            // The counter element may not exist yet when text changes arrive, so the handler
            // returns early in that case.
            if (null == RemainingLength)
            {
                return;
            }

            string textOld = textBox.Text;
            int tnum = System.Text.Encoding.Default.GetBytes(textOld).Length;
            // Empty text resets the counter to 255 and clears the flag.
            if (String.IsNullOrEmpty(textOld))
            {
                RemainingLength.Text = 255.ToString(CultureInfo.InvariantCulture);
                isMaxLength = false;
                return;
            }

            // Otherwise the counter shows 257 minus the byte count, floored at zero. For example,
            // 100 bytes shows 157, and 257 or more bytes shows 0 and sets isMaxLength.
            tnum = MAXDESCRIPTIONBYTESLENGTH - tnum;
            if (tnum <= 0)
            {
                tnum = 0;
                isMaxLength = true;
            }
            else
            {
                isMaxLength = false;
            }
            RemainingLength.Text = tnum.ToString(CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// 摇摆界面描述输入的字符串长度控制提示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PastingHandler(object sender, DataObjectPastingEventArgs e)
        {
            // Only Unicode text can be pasted. Text that does not fit is cut to the bytes still
            // allowed, counting the selection as replaced.
            PlaceHolderRichTextBox textBox = sender as PlaceHolderRichTextBox;
            if (null == textBox)
            {
                return;
            }

            try
            {
                #region 限制粘贴为纯文本
                // Clipboard content without a Unicode text form, such as images or files only,
                // cancels the paste entirely.
                if (!e.DataObject.GetDataPresent(DataFormats.UnicodeText))
                {
                    e.CancelCommand();
                    return;
                }
                #endregion
                string str = (string)e.DataObject.GetData(System.Windows.DataFormats.UnicodeText);


                //以下先按照需要截取
                TextSelection selection = textBox.Selection;
                byte[] selectionTextByte = System.Text.Encoding.Default.GetBytes(textBox.Selection.Text);
                int selectionTextByteLength = (null == selection ? 0 : selectionTextByte.Length);//最终内容的长度
                string oldText = textBox.Text;
                int newTxtLen = System.Text.Encoding.Default.GetBytes(oldText).Length;
                // Bytes still free are the limit minus the text that remains after the selection
                // is replaced. For example, 250 bytes with nothing selected leaves 7, so a 20-byte
                // paste inserts only its first 7 bytes.
                int allowPasteLen = (MAXDESCRIPTIONBYTESLENGTH - (newTxtLen - selectionTextByteLength));
                // With no room left, the paste is cancelled.
                if (allowPasteLen == 0)
                {
                    e.CancelCommand();
                    return;
                }
                byte[] bytes = System.Text.Encoding.Default.GetBytes(str);
                int clipTxtLen = bytes.Length;
                //大于需要呈现的文字是，截取
                if (allowPasteLen - clipTxtLen < 0)
                {
                    e.CancelCommand();
                    string result = System.Text.Encoding.Default.GetString(bytes, 0, allowPasteLen);
                    // The handler is detached so that the paste below, which would otherwise raise
                    // it again, goes through unchecked. The clipboard briefly holds the truncated
                    // text and then gets the original text back before the handler is attached
                    // again.
                    System.Windows.DataObject.RemovePastingHandler(textBox, this.PastingHandler);//通过此动作不需要继续屏蔽paste事件
                    Clipboard.SetData(DataFormats.UnicodeText, result);
                    ApplicationCommands.Paste.Execute(result, textBox);
                    Clipboard.SetData(DataFormats.UnicodeText, str);
                    DataObject.AddPastingHandler(textBox, PastingHandler);
                    return;
                }
            }
            catch (Exception ex)
            {
                #region 异常处理
                // Exceptions are only logged; a paste that was not cancelled before the exception
                // goes ahead unchanged.
                LogHelper.ExceptionLog("ReplyIssue", "PastingHandler", ex);
                #endregion
            }
        }

        #region coefficient困难值的控制

        /// <summary>
        /// 困难值下拉框关闭， 需对问题级别部分内容进行控制
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void coefficientComboBox_DropDownClosed(object sender, EventArgs e) {
            // When a coefficient is chosen while a system code with a level is selected, the
            // displayed issue level becomes the coefficient level plus the system level. For
            // example, 2 and "3" show 5.
            var selectedForm = coefficientComboBox.SelectedItem as ProductCoefficientInfo;
            if (null != selectedForm && showIssueDifficultyLevel && systemCodeComboBox.SelectedValue != null)
            {
                // The lookup uses GetFilterErpSystemCodeSelection, so the cached entry for the
                // product must exist.
                ErpSystemCodeData erpData = GetFilterErpSystemCodeSelection().Find(x => x.ErpSystemCode == systemCodeComboBox.SelectedValue.ToString());
                if (erpData != null && erpData.level != null && erpData.level != "")
                {
                    if (Int32.TryParse(coefficientComboBox.SelectedValue.ToString(), out int coefficientSelect))
                    {
                        ProductCoefficientInfo proCoefficient = _productCoefficientInfoList.Find(x => x.id == coefficientSelect);
                        if (proCoefficient != null && proCoefficient.level != null)
                        {
                            int erpLevel;
                            if (int.TryParse(erpData.level, out erpLevel))
                            {
                                issuelevel.Text = (proCoefficient.level + erpLevel).ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 系统代码,下拉框关闭后控制
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void systemCodeComboBox_DropDownClosed(object sender, EventArgs e)
        {
            // When the chosen system code has no level, an error is shown and the selection and
            // level text are cleared; clearing the selection also empties the program list through
            // SelectionChanged. Otherwise the level shown is recomputed from the current
            // coefficient.
            if (showIssueDifficultyLevel && systemCodeComboBox.SelectedValue != null)
            {
                ErpSystemCodeData erpData = GetFilterErpSystemCodeSelection().Find(x => x.ErpSystemCode == systemCodeComboBox.SelectedValue.ToString());
                if (erpData == null || erpData.level == null || erpData.level == "")
                {
                    ScpMessageBox.Show(TryFindResource("coefficientError01") as String, MessageBoxImage.Error);
                    systemCodeComboBox.SelectedValue = null;
                    issuelevel.Text = null;
                    return;
                }
                else
                {
                    if (coefficientComboBox.SelectedValue != null)
                    {
                        if (Int32.TryParse(coefficientComboBox.SelectedValue.ToString(),out int coefficientSelect))
                        {
                            ProductCoefficientInfo proCoefficient = _productCoefficientInfoList.Find(x => x.id == coefficientSelect);
                            if (proCoefficient != null && proCoefficient.level != null)
                            {
                                int erpLevel;
                                if (int.TryParse(erpData.level, out erpLevel))
                                {
                                    // Shows the same sum that CheckSetData stores as issueLevel on
                                    // save.
                                    issuelevel.Text = (proCoefficient.level + erpLevel).ToString();
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
