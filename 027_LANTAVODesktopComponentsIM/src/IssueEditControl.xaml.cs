/*
 * Drives the case form in two modes, chosen by radio buttons, and fills IssueInfo from it.
 * InitData loads the customer's products. Selecting a product starts three independent loads:
 * categories and systems, both cached per product in ChatConst, and difficulty coefficients,
 * fetched in two steps. In related mode the chosen case is loaded synchronously into RelateIssue.
 * The window must set IssueInfo before a product is selected, since the system and coefficient
 * loads read its service region. It then calls SetData or SetRelateData before submitting, and
 * ClearData afterwards. Response handlers reach the controls through Dispatcher.Invoke.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Domain.Model;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.RestfulService.Issue.Model;
using LANTAVO.Desktop.WPF.Utility;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// The case form of AddIssueWindow. A new case takes product, system, category, program,
    /// difficulty, contact, description and attachments; a related case takes an open case of the
    /// same customer (picked in RelatedIssueListWindow) and submits the chat as its progress.
    /// SetData / SetRelateData write the form into IssueInfo, which the window then checks and
    /// submits.
    /// </summary>
    public partial class IssueEditControl : UserControl
    {
        private const string LOG_NAME = "IssueEditControl";

        private readonly IIssueService _issueService = new IssueService();
        private readonly ICustomerProductService _customerProductSrv = new CustomerProductService();
        /// <summary>
        /// The chosen files, in order and without duplicates; this order gives each attachment its
        /// sequence number.
        /// </summary>
        private readonly List<string> _attachmentFileNames = new List<string>();

        /// <summary>
        /// Raised when the user switches between a new and a related case, or picks another related
        /// case.
        /// </summary>
        public event EventHandler ChangeCreateIssueType;

        /// <summary>
        /// Id of the related case; empty when none is chosen.
        /// </summary>
        public string _selectRelateIssueId = "";

        /// <summary>
        /// Whether the product asks for a difficulty value (and so an issue level).
        /// </summary>
        public bool showIssueDifficultyLevel;

        /// <summary>
        /// Coefficients of the selected product; replaced with a new list on each product change
        /// and filled only when the difficulty row is shown.
        /// </summary>
        public List<ProductCoefficientInfo> _productCoefficientInfoList = new List<ProductCoefficientInfo>();

        /// <summary>
        /// System codes of the product; the first entry is a blank one meaning "no system".
        /// </summary>
        public List<ErpSystemCodeData> _erpSystemCodeInfoList = new List<ErpSystemCodeData>();

        public IssueEditControl()
        {
            InitializeComponent();
            // Binds each combo box to property names of its item type, so SelectedValue yields the
            // code and SelectedItem the whole item.
            comBoProduct.DisplayMemberPath = "DisplayText";
            comBoProduct.SelectedValuePath = "ProductCode";
            categoryComboBox.DisplayMemberPath = "IssueClassificationDisplayDesc";
            categoryComboBox.SelectedValuePath = "IssueClassification";
            systemCodeComboBox.DisplayMemberPath = "ErpSystemName";
            systemCodeComboBox.SelectedValuePath = "ErpSystemCode";
            coefficientComboBox.DisplayMemberPath = "coefficientName";
            coefficientComboBox.SelectedValuePath = "id";
        }

        public Window ParentWindow { get; set; }

        public UserChatRecord ChatRecord { get; set; }

        /// <summary>
        /// The case being built; set by the window before InitData and after each submit.
        /// </summary>
        public Issue IssueInfo { get; set; }

        /// <summary>
        /// The chosen related case with its progresses; null until one is loaded.
        /// </summary>
        public Issue RelateIssue { get; private set; }

        public IEnumerable<string> AttachmentFileNames
        {
            get { return _attachmentFileNames; }
        }

        /// <summary>
        /// Fills the contact from the customer, the description from IssueInfo and loads the
        /// customer's products; selecting a product loads its categories, systems and difficulty.
        /// </summary>
        public void InitData()
        {
            UserInfo receiver = ChatRecord == null ? null : ChatRecord.ReceiverInfo;
            if (receiver != null)
            {
                tbContactName.Text = receiver.Name;
                tbContactEmail.Text = receiver.Email;
                // An empty office phone falls back to the cell phone.
                tbContactPhone.Text = string.IsNullOrEmpty(receiver.Phone) ? receiver.CellPhone : receiver.Phone;
            }
            if (IssueInfo != null)
            {
                tbDescription.Text = IssueInfo.issueDescription;
            }

            string serviceCode = IssueInfo == null ? null : IssueInfo.serviceCode;
            // The product list is requested without waiting; the combo box is filled through
            // Dispatcher.Invoke once the response arrives.
            new AsyncRequestExecuter<List<ProductInfo>>()
                .ConfigureRequest(_customerProductSrv.GetProductInfos(serviceCode))
                .UseResponseHander(res =>
                {
                    if (res == null || res.Count == 0)
                    {
                        // An empty list is logged and leaves the product box empty, so no category
                        // or system loads start.
                        LogHelper.ExceptionLog(LOG_NAME, "get product list fail, response is empty.", serviceCode);
                        return;
                    }
                    Dispatcher.Invoke(new Action(() =>
                    {
                        comBoProduct.ItemsSource = res;
                        string productCode = ChatRecord == null ? null : ChatRecord.ProductCode;
                        int index = res.FindIndex(x => x.ProductCode == productCode);
                        // Selects the chat's product if it is listed, else the first: for products
                        // A, B, C and chat product B, index 1 is selected. Setting the index
                        // raises SelectionChanged, which starts the dependent loads.
                        comBoProduct.SelectedIndex = index >= 0 ? index : 0;
                    }));
                })
                .Error(response => LogHelper.ExceptionLog(LOG_NAME, "get product list error.", response.ErrorException != null ? response.ErrorException.ToString() : response.Content))
                .Execute();
        }

        #region 建立方式
        /// <summary>
        /// Shows the new-case form.
        /// </summary>
        public void rbtNewIssueCheck()
        {
            dpRelateIssue.Visibility = Visibility.Collapsed;
            grIssueInfo.Visibility = Visibility.Visible;
            tbDescription.IsReadOnly = false;
            // Restores the text saved when the user last switched to a related case.
            tbDescription.Text = IssueInfo == null ? "" : IssueInfo.issueDescription;
        }

        /// <summary>
        /// Shows the related-case line and loads the case in _selectRelateIssueId, so RelateIssue is
        /// current when this returns.
        /// </summary>
        public void rbtRelatedIssueCheck()
        {
            // Only an editable box holds new-case text; this check keeps a second call in related
            // mode from saving the related case's description.
            if (!tbDescription.IsReadOnly && IssueInfo != null)
            {
                // Keeps the new-case text for when the user switches back.
                IssueInfo.issueDescription = tbDescription.Text;
            }
            dpRelateIssue.Visibility = Visibility.Visible;
            grIssueInfo.Visibility = Visibility.Collapsed;
            tbDescription.IsReadOnly = true;
            LoadRelateIssue();
        }

        private void LoadRelateIssue()
        {
            // Clears the old case first, so a failed or empty load leaves RelateIssue null and
            // SetRelateData refuses to submit.
            RelateIssue = null;
            tbRelateIssueId.Text = "";
            tbDescription.Text = "";
            if (string.IsNullOrEmpty(_selectRelateIssueId))
            {
                return;
            }
            string issueId = _selectRelateIssueId;
            new AsyncRequestExecuter<IssueProgressGetResponse>()
                .ConfigureRequest(_issueService.GetIssueProgress(issueId, ChatConst.CurrentUser.UserId, ChatConst.CurrentUser.AccessToken))
                .UseResponseHander(res =>
                {
                    if (res == null || res.Issue == null)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get relate issue fail, response is empty.", issueId);
                        return;
                    }
                    // RelateIssue is set only when the response carries a case.
                    RelateIssue = res.Issue;
                })
                .Error(response => LogHelper.ExceptionLog(LOG_NAME, "get relate issue error.", response.ErrorException != null ? response.ErrorException.ToString() : response.Content))
                .ExecuteSynch(true);
            // The fields are filled after the request has finished, from the result the handler
            // stored.
            if (RelateIssue != null)
            {
                tbRelateIssueId.Text = RelateIssue.crmId;
                tbDescription.Text = RelateIssue.issueDescription;
            }
        }

        private void rbtNewIssue_Click(object sender, RoutedEventArgs e)
        {
            rbtNewIssueCheck();
            // The mode is switched before the event fires, so listeners see the new form and, in
            // related mode, the loaded RelateIssue.
            OnChangeCreateIssueType();
        }

        private void rbtRelatedIssue_Click(object sender, RoutedEventArgs e)
        {
            rbtRelatedIssueCheck();
            OnChangeCreateIssueType();
        }

        private void btnSelectRelateIssue_Click(object sender, RoutedEventArgs e)
        {
            // IssueInfo must be set here; its service code and region are passed to the dialog.
            RelatedIssueListWindow window = new RelatedIssueListWindow(IssueInfo.serviceCode, IssueInfo.serviceRegion);
            window.Owner = ParentWindow;
            window.ShowDialog();
            // Closing the dialog without a choice keeps the previous related case and raises no
            // event.
            if (string.IsNullOrEmpty(window._selectIssueId))
            {
                return;
            }
            _selectRelateIssueId = window._selectIssueId;
            LoadRelateIssue();
            OnChangeCreateIssueType();
        }

        private void OnChangeCreateIssueType()
        {
            // Copies the delegate first, so a handler removed on another thread cannot turn it
            // null between the check and the call.
            EventHandler handler = ChangeCreateIssueType;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
        #endregion

        #region 产品资料
        private void comBoProduct_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ProductInfo product = comBoProduct.SelectedItem as ProductInfo;
            // No item is selected while the list is cleared or not yet filled.
            if (product == null)
            {
                return;
            }
            GetIssueClassification(product.ProductCode);
            GetErpSystemCode(product.ProductCode);
            GetCoefficientSettingProduct(product.ProductCode);
        }

        private void GetIssueClassification(string productCode)
        {
            List<IssueClassificationData> classList;
            // A cached list is used at once and no request is sent.
            if (ChatConst.CacheIssueClassificationList.TryGetValue(productCode, out classList))
            {
                categoryComboBox.ItemsSource = classList;
                return;
            }
            // Clears the old product's categories while the new ones load.
            categoryComboBox.ItemsSource = null;
            new AsyncRequestExecuter<IssueResponse<List<IssueClassificationData>>>()
                .ConfigureRequest(_issueService.GetIssueClassification(productCode, ChatConst.CurrentUser.AccessToken))
                .UseResponseHander(res =>
                {
                    if (res == null || res.Result == null)
                    {
                        return;
                    }
                    // Only non-empty lists are cached, so an empty answer is requested again next
                    // time. TryAdd keeps the first list if two loads for the same product overlap.
                    if (res.Result.Count > 0)
                    {
                        ChatConst.CacheIssueClassificationList.TryAdd(productCode, res.Result);
                    }
                    Dispatcher.Invoke(new Action(() => categoryComboBox.ItemsSource = res.Result));
                })
                .Error(response => LogHelper.ExceptionLog(LOG_NAME, "get issueClassificationData error", response.ErrorException != null ? response.ErrorException.ToString() : response.Content))
                .Execute();
        }

        private void GetErpSystemCode(string productCode)
        {
            List<ErpSystemCodeData> codeList;
            if (ChatConst.CacheErpSystemCodeList.TryGetValue(productCode, out codeList))
            {
                SetErpSystemCodeList(codeList);
                return;
            }
            // Leaves just the blank entry while the product's systems load.
            SetErpSystemCodeList(null);
            // The request also carries IssueInfo.serviceRegion; the cache key is the product code
            // alone.
            new AsyncRequestExecuter<IssueResponse<List<ErpSystemCodeData>>>()
                .ConfigureRequest(_issueService.GetErpSystemCode(productCode, ChatConst.CurrentUser.AccessToken, IssueInfo.serviceRegion))
                .UseResponseHander(res =>
                {
                    if (res == null || res.Result == null)
                    {
                        return;
                    }
                    if (res.Result.Count > 0)
                    {
                        ChatConst.CacheErpSystemCodeList.TryAdd(productCode, res.Result);
                    }
                    Dispatcher.Invoke(new Action(() => SetErpSystemCodeList(res.Result)));
                })
                .Error(response => LogHelper.ExceptionLog(LOG_NAME, "get issueErpSystemCodeData error", response.ErrorException != null ? response.ErrorException.ToString() : response.Content))
                .Execute();
        }

        private void SetErpSystemCodeList(List<ErpSystemCodeData> codeList)
        {
            // Builds a new list each time, so the combo box is given a fresh collection rather
            // than one changed in place.
            _erpSystemCodeInfoList = new List<ErpSystemCodeData>();
            _erpSystemCodeInfoList.Add(new ErpSystemCodeData { ErpSystemCode = "", ErpSystemName = "" });
            if (codeList != null)
            {
                _erpSystemCodeInfoList.AddRange(codeList);
            }
            systemCodeComboBox.ItemsSource = _erpSystemCodeInfoList;
            // Systems S1 and S2 give [blank, S1, S2] with the blank selected, so by default
            // SetData sends an empty system code.
            systemCodeComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// The difficulty row is shown only for a product and service region named in the
        /// coefficient settings that also has coefficients.
        /// </summary>
        private void GetCoefficientSettingProduct(string productCode)
        {
            // The region and the two context ids are read once and used by both requests.
            string serviceRegion = IssueInfo.serviceRegion;
            string sid = ApplicationContext.Current.Sid.ToString();
            string eid = ApplicationContext.Current.Eid.ToString();
            // Hides the row and empties the list before asking, so a product without coefficients
            // never shows the previous product's choices.
            showIssueDifficultyLevel = false;
            _productCoefficientInfoList = new List<ProductCoefficientInfo>();
            coefficientComboBox.ItemsSource = null;
            rowCoefficient.Height = new GridLength(0);

            // Set by the first request's handler and read in its finally handler, which decides
            // whether to ask for the coefficients.
            bool inSetting = false;
            new AsyncRequestExecuter<ResBase>()
                .ConfigureRequest(_issueService.GetCoefficientSettingProduct(serviceRegion, productCode, sid, eid, ChatConst.CurrentUser.Token))
                .UseResponseHander(res =>
                {
                    if (res != null && "0".Equals(res.Code) && res.Data != null)
                    {
                        // Data arrives as a loose object; it is serialized and read again as a
                        // typed list.
                        List<ProductSettingInfo> settings = JsonHelper.DeserializeJsonToList<ProductSettingInfo>(JsonHelper.SerializeObject(res.Data));
                        // The product counts only if an entry matches both product code and
                        // service region: product P1 in region CN needs an entry for P1 with CN.
                        inSetting = settings != null && settings.FindIndex(x => x.productCode == productCode && x.serviceRegion == serviceRegion) >= 0;
                    }
                })
                .Error(response => LogHelper.ExceptionLog(LOG_NAME, "Get Coefficient SettingProduct error", response.ErrorException != null ? response.ErrorException.ToString() : response.Content))
                .SetFinallyHandler(() =>
                {
                    // When the first request failed or matched nothing, inSetting is false and no
                    // second request is made.
                    if (!inSetting)
                    {
                        return;
                    }
                    new AsyncRequestExecuter<ResBase>()
                        .ConfigureRequest(_issueService.GetProductCoefficientInfo(serviceRegion, productCode, ApplicationContext.Current.Language, sid, eid, ChatConst.CurrentUser.Token))
                        .UseResponseHander(res =>
                        {
                            // Code "0" means success here, as in the first request; any other code
                            // leaves the row hidden.
                            if (res == null || !"0".Equals(res.Code) || res.Data == null)
                            {
                                return;
                            }
                            List<ProductCoefficientInfo> list = JsonHelper.DeserializeJsonToList<ProductCoefficientInfo>(JsonHelper.SerializeObject(res.Data));
                            // An empty coefficient list keeps the row hidden.
                            if (list == null || list.Count == 0)
                            {
                                return;
                            }
                            Dispatcher.Invoke(new Action(() =>
                            {
                                _productCoefficientInfoList = list;
                                coefficientComboBox.ItemsSource = list;
                                showIssueDifficultyLevel = true;
                                // Shows the row at 34 px and sets the flag that SetData checks,
                                // both on the control's thread.
                                rowCoefficient.Height = new GridLength(34);
                            }));
                        })
                        .Error(response => LogHelper.ExceptionLog(LOG_NAME, "Get ProductCoefficientInfo error", response.ErrorException != null ? response.ErrorException.ToString() : response.Content))
                        .Execute();
                })
                .Execute();
        }
        #endregion

        #region 附件
        private void btnAddAttachment_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Multiselect = true;
            // Files are added only on an explicit OK; ShowDialog returns null or false otherwise.
            if (dialog.ShowDialog(ParentWindow) != true)
            {
                return;
            }
            foreach (string fileName in dialog.FileNames)
            {
                // Paths are compared as exact strings, so a file picked twice is listed once.
                if (!_attachmentFileNames.Contains(fileName))
                {
                    _attachmentFileNames.Add(fileName);
                    lbAttachments.Items.Add(fileName);
                }
            }
        }

        private void btnRemoveAttachment_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens when no file is selected.
            string fileName = lbAttachments.SelectedItem as string;
            if (fileName != null)
            {
                // Removes the file from the list and the list box together, keeping both in step
                // for GetAttachments.
                _attachmentFileNames.Remove(fileName);
                lbAttachments.Items.Remove(fileName);
            }
        }

        /// <summary>
        /// A file that cannot be read is left out here; the window's occupied-file check names it
        /// and stops the submit.
        /// </summary>
        private List<IssueAttachment> GetAttachments()
        {
            List<IssueAttachment> results = new List<IssueAttachment>();
            // Sequence numbers count only files that were read, so they stay consecutive: with a,
            // b, c and b unreadable, a gets 0 and c gets 1.
            int i = 0;
            foreach (string fileName in _attachmentFileNames)
            {
                // Only IOException is caught; other exceptions from reading go to the caller of
                // SetData or SetRelateData.
                try
                {
                    FileInfo file = new FileInfo(fileName);
                    // Each file is read whole into memory here.
                    results.Add(new IssueAttachment
                    {
                        sequeceNum = i,
                        attachment = File.ReadAllBytes(fileName),
                        fileType = file.Extension,
                        fileName = file.Name
                    });
                    i++;
                }
                catch (IOException ex)
                {
                    LogHelper.ExceptionLog(LOG_NAME, "read attachment fail: " + fileName, ex);
                }
            }
            return results;
        }
        #endregion

        #region 资料
        /// <summary>
        /// Writes the new-case form into IssueInfo. The issue level is the coefficient level plus
        /// the system level when both are set.
        /// </summary>
        public bool SetData()
        {
            // Needs IssueInfo, its userContact and its issueCasedetail to be set, because all
            // three are written to directly.
            Issue issue = IssueInfo;
            ProductInfo product = comBoProduct.SelectedItem as ProductInfo;
            // With no product selected, the product fields become empty strings.
            issue.productCode = product == null ? "" : product.ProductCode;
            issue.productCategory = product == null ? "" : product.ProductCategory;
            issue.productVersion = product == null ? "" : product.ProductVersion;
            // The description is taken as typed, not trimmed, unlike the contact and program
            // fields.
            issue.issueDescription = tbDescription.Text;

            issue.userContact.userId = issue.userId;
            issue.userContact.name = tbContactName.Text.Trim();
            issue.userContact.email = tbContactEmail.Text.Trim();
            issue.userContact.phone01 = tbContactPhone.Text.Trim();

            IssueCasedetailSpec casedetail = issue.issueCasedetail;
            // Through SelectedValuePath, SelectedValue is the category code.
            casedetail.issueClassification = categoryComboBox.SelectedValue == null ? "" : categoryComboBox.SelectedValue.ToString();
            ErpSystemCodeData systemCode = systemCodeComboBox.SelectedItem as ErpSystemCodeData;
            casedetail.erpSystemCode = systemCode == null ? "" : systemCode.ErpSystemCode;
            casedetail.programCode = tbProgramCode.Text.Trim();
            // Cleared first, so values from an earlier submit do not remain when no coefficient
            // applies now.
            casedetail.coefficientId = null;
            casedetail.issueLevel = null;
            ProductCoefficientInfo coefficient = coefficientComboBox.SelectedItem as ProductCoefficientInfo;
            if (showIssueDifficultyLevel && coefficient != null)
            {
                casedetail.coefficientId = (int)coefficient.id;
                int systemLevel;
                // Coefficient level 2 with system level "3" gives issue level 5. The blank system
                // entry, whose level is unset, or a level that is not a number leaves issueLevel
                // null.
                if (coefficient.level.HasValue && systemCode != null && int.TryParse(systemCode.level, out systemLevel))
                {
                    casedetail.issueLevel = coefficient.level + systemLevel;
                }
            }

            issue.issueAttachments = GetAttachments();
            // Always reports success; checking the form is left to the window.
            return true;
        }

        /// <summary>
        /// Takes product, description, contact and case details of the related case into IssueInfo.
        /// Fails when the related case could not be loaded.
        /// </summary>
        public bool SetRelateData()
        {
            Issue relate = RelateIssue;
            // RelateIssue is null when no case was chosen or its load failed; the user is told and
            // nothing is written.
            if (relate == null)
            {
                ScpMessageBox.Show(TryFindResource("NoRelatedIssue") as string, MessageBoxImage.Hand);
                return false;
            }
            Issue issue = IssueInfo;
            issue.productCode = relate.productCode;
            issue.productCategory = relate.productCategory;
            issue.productVersion = relate.productVersion;
            issue.issueDescription = relate.issueDescription;
            // A related case without contact or case details leaves IssueInfo's own values in
            // place.
            if (relate.userContact != null)
            {
                issue.userContact = relate.userContact;
            }
            if (relate.issueCasedetail != null)
            {
                issue.issueCasedetail = relate.issueCasedetail;
            }
            // Attachments come from this form, not from the related case.
            issue.issueAttachments = GetAttachments();
            return true;
        }

        /// <summary>
        /// Empties the form after a submit; the contact and the product list stay.
        /// </summary>
        public void ClearData()
        {
            // Resets the related choice, so the next related submit needs a new pick.
            _selectRelateIssueId = "";
            RelateIssue = null;
            tbRelateIssueId.Text = "";
            tbDescription.Text = IssueInfo == null ? "" : IssueInfo.issueDescription;
            tbProgramCode.Text = "";
            // The product selection, the loaded lists and the difficulty flag are kept; only the
            // choices made in them are cleared.
            categoryComboBox.SelectedIndex = -1;
            // Selects the blank system entry once the list has been built; before any product has
            // loaded the list is empty and nothing is selected.
            systemCodeComboBox.SelectedIndex = _erpSystemCodeInfoList.Count > 0 ? 0 : -1;
            coefficientComboBox.SelectedIndex = -1;
            _attachmentFileNames.Clear();
            lbAttachments.Items.Clear();
        }
        #endregion
    }
}
