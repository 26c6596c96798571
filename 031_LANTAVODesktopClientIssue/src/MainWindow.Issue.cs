/*
 * Enforces a per-product and per-region length limit on the issue description, and reconfigures
 * the issue form whenever a product is picked. TextChanged, PastingHandler and PreviewKeyDown
 * share the same three-way limit choice (checkTProduct first, then the "CN" region, then the
 * default) and the isMaxLength flag. Every length is measured with TextLengthHelper.GetBig5Length.
 * cmbProduct_SelectionChanged stores the chosen product in _baseInfo, decides _isCallMe, and then
 * triggers the loaders below. GetCustomerBasicInfo and ShowIssueApp block until they return, while
 * the remaining loaders run asynchronously and marshal their results through the Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using System.Globalization;
using System.Security.Cryptography;

using RestSharp;
using System.Windows.Threading;


using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Account.Implement;
using LANTAVO.Desktop.WPF.Utility;

using System.Xml.XPath;

using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Domain.Model;
using LANTAVO.Common;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Issue.Model;
using LANTAVO.Desktop.RestfulService.Account.Model;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core.Session;
using System.Diagnostics;

namespace LANTAVO.Desktop.Client.Issue
{
    public partial class MainWindow : WindowBase
    {
        /// <summary>
        /// Recomputes the remaining-length counter after every edit and sets isMaxLength, which
        /// PreviewKeyDown reads to block further typing.
        /// </summary>
        private void textIssueDesc_TextChanged(object sender, TextChangedEventArgs e)
        {
            var txtBox = sender as PlaceHolderRichTextBox;
            if (txtBox == null)
                return;
            // The counter control may not exist yet when text changes early, so nothing is updated
            // until it does.
            if (RemainingLength == null) return;

            string descText = txtBox.Text; // 此处对长度进行统计
            int iLen = TextLengthHelper.GetBig5Length(descText);
            // The branch order matters: a product accepted by checkTProduct uses its own limit
            // even when the service region is "CN".
            if (checkTProduct(_baseInfo.ProductCode))
            {
                // Empty text shows this branch's fixed literal count, clears isMaxLength and
                // returns before the timer is touched.
                if (string.IsNullOrEmpty(descText))
                {
                    RemainingLength.Text = 2400.ToString(CultureInfo.InvariantCulture);
                    isMaxLength = false;
                    return;
                }
                else
                {
                    iLen = MAXDESCRIPTIONBYTESLENGTHFORTWT100 - iLen;
                }
            }
            else if (_serviceRegion == "CN")
            {
                if (string.IsNullOrEmpty(descText))
                {
                    RemainingLength.Text = 250.ToString(CultureInfo.InvariantCulture);
                    isMaxLength = false;
                    return;
                }
                else
                {
                    iLen = MAXDESCRIPTIONBYTESLENGTH - iLen;
                }
            }
            else
            {
                if (string.IsNullOrEmpty(descText))
                {
                    RemainingLength.Text = 2500.ToString(CultureInfo.InvariantCulture);
                    isMaxLength = false;
                    return;
                }
                else
                {
                    iLen = MAXDESCRIPTIONBYTESLENGTHFORTW - iLen;
                }
            }

            // Remaining length is clamped at zero, so an over-long text (for example 5 units left
            // minus 7 typed) shows 0 and sets isMaxLength instead of showing a negative number.
            if (iLen <= 0)
            {
                iLen = 0;
                isMaxLength = true;
            }
            else
                isMaxLength = false;
            RemainingLength.Text = iLen.ToString(CultureInfo.InvariantCulture);

            // Every non-empty change sets a two-second interval and starts _timer again.
            _timer.Interval = TimeSpan.FromSeconds(2);
            _timer.Start();
        }

        /// <summary>
        /// Trims pasted text so that the description, after the paste replaces the selection, still
        /// fits the active limit.
        /// </summary>
        private void PastingHandler(object sender, DataObjectPastingEventArgs e)
        {
            var txtBox = sender as PlaceHolderRichTextBox;
            if (txtBox == null)
                return;
            try
            {
                // Only Unicode text is accepted, and any other clipboard format cancels the paste
                // entirely.
                if (!e.DataObject.GetDataPresent(DataFormats.UnicodeText))
                {
                    e.CancelCommand();
                    return;
                }
                else
                {
                    string pasteText = (string)e.DataObject.GetData(DataFormats.UnicodeText); // 此处对长度进行统计 
                    // The selected text is subtracted because the paste will replace it. With 10
                    // units of text, 4 of them selected, the room left is the limit minus 6.
                    int selectionLen = txtBox.Selection != null ? TextLengthHelper.GetBig5Length(txtBox.Selection.Text) : 0;
                    int iLen = TextLengthHelper.GetBig5Length(txtBox.Text);

                    int count = 0;
                    if (checkTProduct(_baseInfo.ProductCode))
                    {
                        count = MAXDESCRIPTIONBYTESLENGTHFORTWT100 - (iLen - selectionLen);
                    }
                    else if (_serviceRegion == "CN")
                    {
                        count = MAXDESCRIPTIONBYTESLENGTH - (iLen - selectionLen);
                    }
                    else
                    {
                        count = MAXDESCRIPTIONBYTESLENGTHFORTW - (iLen - selectionLen);
                    }
                    // Only a room of exactly zero cancels outright, and other values fall through
                    // to the size comparison below.
                    if (count == 0)
                    {
                        e.CancelCommand();
                        return;
                    }
                    int copyLen = TextLengthHelper.GetBig5Length(pasteText);
                    // If the paste is longer than the room, for example 8 units into a room of 5,
                    // the original paste is cancelled and replaced with a copy cut to fit the 5.
                    if (count - copyLen < 0)
                    {
                        e.CancelCommand();
                        string cutString = TextLengthHelper.CutOffByBig5(pasteText, count, false);
                        // The handler is detached before the re-issued Paste so that the trimmed
                        // paste does not re-enter this method, and it is reattached afterwards.
                        DataObject.RemovePastingHandler(txtBox, PastingHandler);
                        // The trimmed text is placed on the clipboard so the Paste command inserts
                        // it, and the user's full text is put back on the clipboard right after.
                        Clipboard.SetData(DataFormats.UnicodeText, cutString);
                        ApplicationCommands.Paste.Execute(cutString, txtBox);
                        Clipboard.SetData(DataFormats.UnicodeText, pasteText);
                        DataObject.AddPastingHandler(txtBox, PastingHandler);
                    }
                    else
                    {
                        // A paste that fits is left to proceed unchanged.
                        return;
                    }
                }
            }
            catch (Exception exp)
            {
                // Clipboard or paste failures are logged and swallowed, so a failure here never
                // propagates out of the event.
                LogHelper.ExceptionLog(LOG_NAME, "PastingHandler", exp);
            }
        }

        /// <summary>
        /// Blocks character-producing keys once the description is full, and lets editing,
        /// navigation and modifier keys through.
        /// </summary>
        private void textIssueDesc_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var txtBox = sender as PlaceHolderRichTextBox;
            if (txtBox == null)
                return;

            var key = e.Key;
            var descText = txtBox.Text;
            // These keys either delete text or do not insert any, so they are never blocked.
            if (key == Key.Delete || key == Key.Back
                || key == Key.Up || key == Key.Down || key == Key.Left || key == Key.Right
                || key == Key.PageUp || key == Key.PageDown || key == Key.Home || key == Key.End
                || key == Key.LeftAlt || key == Key.LeftCtrl || key == Key.LeftShift || key == Key.RightAlt || key == Key.RightCtrl || key == Key.RightShift
                || key == Key.LWin || key == Key.RWin || key == Key.Pause
                || key == Key.Insert || key == Key.CapsLock || key == Key.NumLock || key == Key.Scroll || key == Key.PrintScreen
                || key == Key.Tab || key == Key.Escape)
                return;
            // Ctrl combinations pass through, which lets Ctrl+V reach PastingHandler where pasted
            // length is checked separately.
            if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
                return;
            var textSelection = txtBox.Selection;

            string selectionText = textSelection.Text;

            // Selected text is discounted because the typed character will replace it.
            int selectionLen = textSelection != null ? TextLengthHelper.GetBig5Length(selectionText) : 0;

            if (checkTProduct(_baseInfo.ProductCode))
            {
                // A key is swallowed when isMaxLength is already set or the text, less one and
                // less the selection, exceeds this branch's limit.
                if (isMaxLength || TextLengthHelper.GetBig5Length(descText) - 1 - selectionLen > MAXDESCRIPTIONBYTESLENGTHFORTWT100)
                {
                    e.Handled = true;
                    return;
                }
            }
            else if (_serviceRegion == "CN")
            {
                if (isMaxLength || TextLengthHelper.GetBig5Length(descText) - 1 - selectionLen > MAXDESCRIPTIONBYTESLENGTH)
                {
                    e.Handled = true;
                    return;
                }
            }
            else
            {
                if (isMaxLength || TextLengthHelper.GetBig5Length(descText) - 1 - selectionLen > MAXDESCRIPTIONBYTESLENGTHFORTW)
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// 产品设置
        /// </summary>
        private void cmbProduct_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // Switching product re-enables submit and clears any previous search result before the
            // new product is examined.
            btnSubmit.IsEnabled = true;
            // Starts from the cached customer info, which is replaced below by a fresh per-product
            // lookup.
            CustomerBasicInfo customerBasicInfo = _customerBasicInfo;
            SetSearchResult(false, 0);
            var selectProduct = cmbProduct.SelectedItem as ComboBoxItem;
            // Without a selected item or a ProductInfo tag, the product code and category are
            // cleared and no further loading happens.
            if (selectProduct == null)
            {
                _baseInfo.ProductCode = _baseInfo.ProductCategory = string.Empty;
                return;
            }

            var productInfo = selectProduct.Tag as ProductInfo;
            if (productInfo == null)
            {
                _baseInfo.ProductCode = _baseInfo.ProductCategory = string.Empty;
                return;
            }

            _baseInfo.ProductCode = productInfo.ProductCode;
            _baseInfo.ProductCategory = productInfo.ProductCategory;

            var userSession = UserSession.Current;

            // Outside the CN area, the customer's contract and product decide _isCallMe. In the CN
            // area this block is skipped and _isCallMe keeps its previous value.
            if (!userSession.IsCNArea)
            {
                // This call blocks the UI thread for up to five seconds.
                customerBasicInfo = GetCustomerBasicInfo(productInfo.ProductCode);

                if (customerBasicInfo != null)
                {
                    List<string> contractStateList = ContractStateList;
                    List<string> productCodeList = ProductCodeList;
                    // _isCallMe is true only when the contract state is not in ContractStateList
                    // and the upper-cased product code is in ProductCodeList.
                    if (contractStateList.Contains(customerBasicInfo.ContractState))
                    {
                        _isCallMe = false;
                    }
                    else if (!productCodeList.Contains(customerBasicInfo.ProductInfo.ProductCode.ToUpper()))
                    {
                        _isCallMe = false;
                    }
                    else
                    {
                        _isCallMe = true;
                    }
                }
                else
                {
                    // With no customer info for the product, an error is shown and the whole
                    // application is shut down.
                    string errorMsg = TryFindResource("TrialMessage03") as string;

                    Dispatcher.Invoke(new Action(() =>
                    {
                        ScpMessageBox.Show(errorMsg, MessageBoxImage.Hand);
                    }));
                    Application.Current.Shutdown();
                }
            }
  

            // The normal issue form is used when _isCallMe is false. The else branch further down
            // hides all classification and warning panels instead.
            if (!_isCallMe)
            {
                // 是否是必须选择分类的产品
                if (ShowIssueApp(_baseInfo.ProductCode) || _baseInfo.ProductCode == "801")
                {
                    // For these products the classification combo is filled with issue apps rather
                    // than issue attributes. ShowIssueApp is synchronous and can throw.
                    tbIssueAttributes.Visibility = Visibility.Collapsed;
                    cmbIssueAttributes.Visibility = Visibility.Visible;
                    tbIssueApp.Visibility = Visibility.Visible;
                    imgIssueAttributes.Visibility = Visibility.Visible;
                    LoadIssueApp();
                }
                else
                {
                    tbIssueApp.Visibility = Visibility.Collapsed;
                    LoadIssueAttributes();
                }
                spNorvaza.Visibility = Visibility.Collapsed;

                // Trial products show the trial banner and fetch the remaining submission count
                // asynchronously. IsTrail records which mode is active.
                if (productInfo.IsTrial)
                {
                    GetTrialSubmitIssueLimit();
                    this.borTrial.Visibility = Visibility.Visible;
                    IsTrail = true;
                }
                else
                {
                    this.borTrial.Visibility = Visibility.Collapsed;
                    IsTrail = false;
                }

                if (userSession.IsCNArea)
                {

                    // In the CN area, the customer info is fetched again here to decide the expiry
                    // warning.
                    customerBasicInfo = GetCustomerBasicInfo(productInfo.ProductCode);
                    if (customerBasicInfo != null)
                    {
                        var enddate = System.Convert.ToDateTime(customerBasicInfo.ExprityDate);
                        var serviceDate = _esCloudDateTimeSrv.Now;
                        // TimeSpan.Days truncates toward zero, so 30 days and 23 hours still
                        // counts as 30 and shows the warning, while 31 days does not.
                        if ((enddate - serviceDate).Days <= 30)
                        {
                           
                            // The sales name is appended in parentheses only when it is non-blank.
                            string suffix = string.IsNullOrWhiteSpace(customerBasicInfo.Sale) ? "" : "(" + customerBasicInfo.Sale.Trim() + ")";
                            // The expiry date is always formatted as yyyy-MM-dd between the
                            // localized resource fragments.
                            txtOutOfDate.Text = TryFindResource("OutOfDateSoon2") as string + enddate.ToString("yyyy-MM-dd") + TryFindResource("OutOfDateSoon3") + suffix+ TryFindResource("OutOfDateSoon4");
                            
                            bdOutOfDate.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            bdOutOfDate.Visibility = Visibility.Collapsed;
                        }
                        
                    }
                    else
                    {
                        // When the lookup fails in the CN area, only a message is shown and the
                        // application keeps running, unlike the non-CN branch.
                        string errorMsg = TryFindResource("TrialMessage03") as string;

                        Dispatcher.Invoke(new Action(() =>
                        {
                            ScpMessageBox.Show(errorMsg, MessageBoxImage.Hand);
                        }));
                        
                        bdOutOfDate.Visibility = Visibility.Collapsed;
                    }

                    // The agent warning is hidden first so that a warning left over from a
                    // previously selected product does not stay visible.
                    bdOutOfAgent.Visibility = Visibility.Collapsed;
                    if (IssueAgentHelper.CheckAgent(_baseInfo.ServiceCode, productInfo.ProductCode, _accessToken))
                    {
                        // The quota is fetched only when CheckAgent accepts this service and
                        // product, and the callback updates the UI through the Dispatcher.
                        IssueAgentHelper.GetAgentSubmitIssue(_baseInfo.ServiceCode, productInfo.ProductCode, _accessToken, (AgentIssue agentIssue) =>
                        {
                            if (agentIssue == null) return;

                            decimal useIssue = 0, limitIssue = 0,
                                useRate = 0;

                            StringBuilder sb = new StringBuilder();

                            // Quota warnings are computed only when some requests have been used.
                            // A zero AgentLimitIssueCount gives 0, as the decimal division would throw.
                            if (agentIssue.UsedCount > 0)
                            {
                                useIssue = agentIssue.UsedCount;
                                limitIssue = agentIssue.AgentLimitIssueCount;
                                // The rate is a percentage: 8 used out of a limit of 10 gives 80,
                                // which selects the OutOfAgent80 text.
                                useRate = limitIssue != 0 ? useIssue / limitIssue * 100 : 0;

                                Dispatcher.Invoke(new Action(() =>
                                {
                                    // Thresholds are checked from highest to lowest so that only
                                    // the strongest applicable warning is shown. Rates below 50
                                    // leave the panel hidden.
                                    if (useIssue > 0 && useRate >= 50)
                                    {
                                        if (useRate >= 100)
                                        {
                                            txtOutOAgent.Text = this.TryFindResource("OutOfAgent100") as string;
                                        }
                                        else if (useRate >= 80)
                                        {
                                            txtOutOAgent.Text = this.TryFindResource("OutOfAgent80") as string;
                                        }
                                        else if (useRate >= 50)
                                        {
                                            txtOutOAgent.Text = this.TryFindResource("OutOfAgent50") as string;
                                        }
                                        bdOutOfAgent.Visibility = Visibility.Visible;
                                    }
                                }));
                            }

                        });
                    }
                }
            }
            else
            {
                cmbIssueAttributes.Visibility = Visibility.Collapsed;
                tbIssueAttributes.Visibility = Visibility.Collapsed;
                tbIssueApp.Visibility = Visibility.Collapsed;
                imgIssueAttributes.Visibility = Visibility.Collapsed;
                bdOutOfDate.Visibility = Visibility.Collapsed;
                bdOutOfAgent.Visibility = Visibility.Collapsed;
            }
            // These loaders run for every valid product selection, whichever _isCallMe branch was
            // taken.
            IniIssueCategory();
            LoadT();
            LoadSpecialProduct();
            // Product settings are fetched only once. After that, the cached list is re-checked
            // against the new product.
            if (productSettingInfoList == null || productSettingInfoList.Count <= 0)
            {
                LoadProductSetting();
            }
            else
            {
                CheckProductSettingInfo();
            }
            LoadShowIsEmergency();
            LoadTIssueHistory();
            LoadCustomerServiceVisible(_baseInfo.ProductCode);
            //加载推荐
            if (!isSearchKb)
            {
                if (_isXP)
                {
                    GetSearchCount();
                    GetSearchTop();
                }
                else
                {
                    GetNewSearchTop();
                }

            }
            // If the ERP easy-check condition no longer holds for this product, the check info is
            // reset to its defaults.
            if (!isErpEasyCheckCondition())
            {
                issueErpEasyCheckInfo.DefaultErpEasyCheckInfo();
            }
        }

        /// <summary>
        /// Sets the customer-service label asynchronously from the staff assignment returned for
        /// this user, product and region.
        /// </summary>
        private void LoadCustomerServiceVisible(string productCode)
        {
            IUserService userService = new UserService();

            new AsyncRequestExecuter<ServiceStaffGetResponse>()
                 .ConfigureRequest(userService.GetServiceStaffInfo(_accessToken, _userId, productCode, this._serviceRegion))
                 .UseResponseHander((ServiceStaffGetResponse res) =>
                 {

                     Dispatcher.BeginInvoke(new Action(() =>
                     {
                         if (res != null)
                         {

                             bool hasText = res.HasTextService;
                             bool hasOwner = res.HasOwnerService;
                             var service = res.StaffUserInfo;

                             // An assigned owner takes precedence over a text-service team. An
                             // owner flag with no staff record shows an error and clears the
                             // label.
                             if (hasOwner)
                             {

                                 if (service == null)
                                 {
                                     ScpMessageBox.Show(this.TryFindResource("OwnerStaffSettingError") as string, MessageBoxImage.Asterisk);
                                     txtCustomerName.Text = "";
                                     txtCustomerName.ToolTip = "";
                                     return;
                                 }

                                 var name = service.FullName;
                                 txtCustomerName.Text = (this.TryFindResource("CustomerLable") as string) + " " + name;
                                 txtCustomerName.ToolTip = (this.TryFindResource("CustomerLable") as string) + " " + name;
                                 return;
                             }
                             if (hasText)
                             {
                                 txtCustomerName.Text = this.TryFindResource("CustomerSTeam") as string;
                                 txtCustomerName.ToolTip = this.TryFindResource("CustomerSTeam") as string;
                                 return;
                             }

                             // if not String and owner,clear text
                             txtCustomerName.Text = "";
                             txtCustomerName.ToolTip = "";

                         }
                         else
                         {
                             txtCustomerName.Text = "";
                             txtCustomerName.ToolTip = "";
                         }


                     }));

                 })
                 .Error((RestSharp.IRestResponse<ServiceStaffGetResponse> response) =>
                 {
                     // The exception, error message and response body are logged as separate
                     // entries before the user sees a message.
                     if (response.ErrorException != null)
                     {
                         LogHelper.ExceptionLog(LOG_NAME, "Error getting user information", response.ErrorException);
                     }

                     LogHelper.ExceptionLog(LOG_NAME, "Error getting user information",
                         new Exception(response.ErrorMessage));
                     LogHelper.ExceptionLog(LOG_NAME, "Error getting user information",
                         new Exception(response.Content));

                     string errorMsg;
                     // A recognizable server error message is preferred, and otherwise a generic
                     // connection-failure text is shown.
                     if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMsg))
                     {
                         errorMsg = TryFindResource("ConnectServerFailed") as string;
                     }

                     Dispatcher.Invoke(new Action(() =>
                     {
                         ScpMessageBox.Show(errorMsg, MessageBoxImage.Hand);
                     }));
                 }).Execute();
        }

        /// <summary>
        /// Returns the customer info for a product, or null. A lookup is attempted only when the
        /// session already holds customer info.
        /// </summary>
        private CustomerBasicInfo GetCustomerBasicInfo(string productCode)
        {
            CustomerBasicInfo info = null;
            if (UserSession.Current.CustomerBasicInfo != null)
            {
                var taskCustomer = new CustomerService().GetCustomerInfoByUserId(_accessToken, _userId, productCode, _language);
                // Waits at most five seconds. A faulted task, an empty result or missing Data all
                // lead to null.
                taskCustomer.Wait(5000);
                if (taskCustomer.Exception == null && taskCustomer.Result != null && taskCustomer.Result.Data != null)
                {
                    info = taskCustomer.Result.Data.CustomerBasicInfo;
                }
            }
            return info;
        }

        /// <summary>
        /// Asks the server, synchronously, whether this product uses the issue-app list. It returns
        /// true or false, or throws when no successful answer was recorded.
        /// </summary>
        private bool ShowIssueApp(string productCode)
        {
            bool isShow = false;
            bool isSuccess = false;
            string errorMsg = string.Empty;
            Exception exception = null;
            // ExecuteSynch(true) makes the caller wait here, bounded by the configured
            // ApiWaitMillisecond timeout.
            new AsyncRequestExecuter<ResponseBaseV2<int?>>().SetRequestTimeOut(SystemConfigManager.Instance.SystemConfig.ApiWaitMillisecond).ConfigureRequest(_issueService.ShowIssueApp(productCode, _sid.ToString(), _eid.ToString(), _token))
                .UseResponseHander((ResponseBaseV2<int?> res) =>
                {
                    if (res == null) return;
                    // A code other than "0" returns without setting isSuccess, so the finally
                    // handler below throws.
                    if (res.Code != "0")
                    {
                        return;
                    }
                    // Convert.ToBoolean on the nullable int gives false for null or 0 and true for
                    // any other value.
                    isShow = System.Convert.ToBoolean(res.Data);
                    isSuccess = true;
                })
                .Error((RestSharp.IRestResponse<ResponseBaseV2<int?>> response) =>
                {
                    StringBuilder sblog = new StringBuilder();
                    Exception ex = response.ErrorException;

                    if (ex != null)
                    {
                        // The exception is captured before the cancellation check. A cancelled
                        // request therefore skips logging but is still thrown by the finally
                        // handler.
                        exception = ex;
                        if (ex is OperationCanceledException)
                        {
                            return;
                        }
                        sblog.AppendLine(ex.ToString());
                    }

                    sblog.Append(response.Content);

                    if (exception == null)
                    {
                        exception = new Exception(errorMsg);
                    }

                    LogHelper.ExceptionLog(LOG_NAME, sblog.ToString(), exception);

                })
                .SetFinallyHandler(() =>
                {
                    // The finally handler throws the captured exception, or a new one carrying the
                    // empty errorMsg, whenever success was not recorded, including after a non-"0"
                    // code.
                    if (isSuccess) { return; }

                    if (exception == null)
                    {
                        exception = new Exception(errorMsg);
                    }

                    throw exception;
                }).ExecuteSynch(true);

            return isShow;
        }

        /// <summary>
        /// Fetches how many issues a trial customer may still submit, shows a spinner owned by this
        /// window while waiting, and passes a successful response to SetIssueLimitCount.
        /// </summary>
        private void GetTrialSubmitIssueLimit()
        {
            var spinner = new Spinner();
            spinner.Owner = this;
            new AsyncRequestExecuter<TrialIssueLimitResponse>()
                .UseSpinner(spinner)
                .ConfigureRequest(_issueService.TrialSubmitIssueLimit(UserSession.Current.CustomerBasicInfo.CustomerServiceCode, _baseInfo.ProductCode, _accessToken))
                .UseResponseHander((TrialIssueLimitResponse res) =>
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // An empty response is only logged. A non-"0" code is logged and its
                        // ErrMsg is shown to the user.
                        if (res == null)
                        {
                            LogHelper.ExceptionLog(LOG_NAME, "get Issue Limit count fail!", "response is empty.");
                            return;
                        }
                        else if (res.Code != "0")
                        {
                            LogHelper.ExceptionLog(LOG_NAME, "get Issue Limit count fail!", res.ErrMsg);
                            ScpMessageBox.Show(res.ErrMsg, MessageBoxImage.Hand);
                            return;
                        }

                        SetIssueLimitCount(res);
                    }));
                })
                .Error((RestSharp.IRestResponse<TrialIssueLimitResponse> response) =>
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        string errorMsg;
                        // When no general error can be parsed, the transport's ErrorMessage is
                        // shown instead.
                        if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMsg))
                        {
                            errorMsg = response.ErrorMessage;
                        }

                        StringBuilder sbLog = new StringBuilder();
                        Exception e = response.ErrorException;
                        if (e != null) sbLog.Append(e);
                        sbLog.Append(response.Content);

                        LogHelper.ExceptionLog(LOG_NAME, "get Issue Limit count fail error", sbLog.ToString());
                        ScpMessageBox.Show(errorMsg, MessageBoxImage.Hand);
                    }));

                })
                .Execute();
        }

        /// <summary>
        /// 设置提issue剩余次数
        /// </summary>
        /// <param name="trialIssueLimit"></param>
        private void SetIssueLimitCount(TrialIssueLimitResponse trialIssueLimit)
        {
            // A null response shows 0 in both counters but leaves IsCanSubmit unchanged.
            if (trialIssueLimit == null)
            {
                txtCanSubmitIssueCount1.Text = "0";
                txtCanSubmitIssueCount.Text = "0";
                return;
            }

            // A negative remaining count from the server is shown as 0, and any count of 0 or less
            // disables submission through IsCanSubmit.
            int remaindIssueCount = trialIssueLimit.RemaindIssueCount < 0 ? 0 : trialIssueLimit.RemaindIssueCount;

            txtCanSubmitIssueCount1.Text = remaindIssueCount.ToString();
            txtCanSubmitIssueCount.Text = remaindIssueCount.ToString();

            if (remaindIssueCount <= 0)
            {
                IsCanSubmit = false;
            }
            else
            {
                IsCanSubmit = true;
            }
        }

        /// <summary>
        /// 加载事件属性
        /// </summary>
        private void LoadIssueAttributes()
        {
            // The combo is emptied synchronously before the request, so it stays empty if the
            // request fails or returns null.
            cmbIssueAttributes.Items.Clear();

            // Fills the classification combo with issue attributes, using the description as the
            // display text and the classification code as the Tag.
            IIssueService issueService = new IssueService();
            IssueCasedetail issuecasedetail = new IssueCasedetail();
            Spinner spinner = new Spinner();
            spinner.Owner = this;

            new AsyncRequestExecuter<List<IssueAttributes>>()
                .UseSpinner(spinner)
                 .ConfigureRequest(issueService.GetIssueAttributes(_serviceRegion, UserSession.Current.CustomerBasicInfo.CustomerServiceCode, _baseInfo.ProductCode, _accessToken))
                .UseResponseHander((List<IssueAttributes> res) =>
                {

                    Dispatcher.Invoke(new Action(() =>
                    {
                        // A null result leaves both the combo and its visibility as they were. A
                        // non-null list shows the combo only when it has at least one entry.
                        if (res != null)
                        {
                            foreach (IssueAttributes each in res)
                            {
                                ComboBoxItem item = new ComboBoxItem();
                                item.Content = each.IssueClassificationDesc;
                                item.Tag = each.IssueClassification;
                                cmbIssueAttributes.Items.Add(item);
                            }

                            //取内容数据作为下拉框的初始数据
                            if (cmbIssueAttributes.Items.Count > 0)
                            {
                                cmbIssueAttributes.Visibility = Visibility.Visible;
                                tbIssueAttributes.Visibility = Visibility.Visible;
                                imgIssueAttributes.Visibility = Visibility.Visible;
                                tbIssueApp.Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                cmbIssueAttributes.Visibility = Visibility.Collapsed;
                                tbIssueAttributes.Visibility = Visibility.Collapsed;
                                imgIssueAttributes.Visibility = Visibility.Collapsed;
                                tbIssueApp.Visibility = Visibility.Collapsed;
                            }
                        }
                    }));
                })
                .Error((RestSharp.IRestResponse<List<IssueAttributes>> response) =>
                {
                    if (response.ErrorException != null)
                    {
                        LogHelper.ExceptionLog("Chat", "get issueAttributes error", response.ErrorException);
                    }

                    LogHelper.ExceptionLog("Chat", "get issueAttributes error",
                        response.Content);
                })
                .Execute();
        }

        /// <summary>
        /// 加载事件属性
        /// </summary>
        private void LoadIssueApp()
        {
            // Fills the same classification combo with issue apps, and the caller has already made
            // it visible.
            cmbIssueAttributes.Items.Clear();
            IIssueService issueService = new IssueService();
            IList<LANTAVO.Desktop.RestfulService.Issue.IssueApp> _issueAppList = null;
            Spinner spinner = new Spinner();
            StringBuilder sbContent = new StringBuilder();
            sbContent.Append("LoadIssueApp ");
            spinner.Owner = this;
            new AsyncRequestExecuter<ResponseBaseV2<IList<LANTAVO.Desktop.RestfulService.Issue.IssueApp>>>()
                .UseSpinner(spinner)
                .ConfigureRequest(issueService.GetIssueAppNew(_userId, UserSession.Current.CustomerBasicInfo.CustomerServiceCode, _baseInfo.ProductCode, _serviceRegion, _sid.ToString(), _eid.ToString(), _token))
                .UseResponseHander((ResponseBaseV2<IList<LANTAVO.Desktop.RestfulService.Issue.IssueApp>> res) =>
                {
                    // A null or failed response is logged together with the current stack trace or
                    // error text, and the combo stays empty.
                    if (res == null)
                    {
                        sbContent.Append(" fail, response is empty.");
                        LogHelper.ExceptionLog(LOG_NAME, sbContent.ToString(),new StackTrace().ToString());
                        return;
                    }

                    string resCode = res.Code;
                    string errMsg;
                    if (!res.CheckSuccessGetErrMsg(out errMsg, "0"))
                    {
                        sbContent.Append(" fail, code is ");
                        sbContent.Append(resCode);
                        LogHelper.ExceptionLog(LOG_NAME, sbContent.ToString(), errMsg);
                        return;
                    }

                    _issueAppList = res.Data;
                    Dispatcher.Invoke(new Action(() =>
                    {
                        foreach (LANTAVO.Desktop.RestfulService.Issue.IssueApp each in _issueAppList)
                        {
                            ComboBoxItem item = new ComboBoxItem();
                            // Each item falls back to the ERP system name and code whenever
                            // DisplayName or Code is null.
                            item.Content = each.DisplayName == null ? each.ErpSystemName : each.DisplayName;
                            item.Tag = each.Code == null ? each.ErpSystemCode : each.Code;
                            cmbIssueAttributes.Items.Add(item);
                        }
                    }));
                })
                .Error((RestSharp.IRestResponse<ResponseBaseV2<IList<LANTAVO.Desktop.RestfulService.Issue.IssueApp>>> response) =>
                {
                    if (response.ErrorException != null)
                    {
                        LogHelper.ExceptionLog("Chat", "get issueApp error", response.ErrorException);
                    }
                    LogHelper.ExceptionLog("Chat", "get issueApp error", response.Content);
                })
                .Execute();
        }
    }
}
