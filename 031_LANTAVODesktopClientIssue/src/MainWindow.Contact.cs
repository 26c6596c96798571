/*
 * Finds the address and customer identity of a local application server, fills in the issue form's
 * contact, product, CC and history inputs, and saves them back to local config. CheckEsClientState
 * asks the service for a customer version and then resolves the server IP. A locally found
 * Default.dcc file takes priority over the returned value. ConnectEsClient then stores the
 * customer code and proxy in _baseInfo. The other methods read the config services (contacts, CC
 * list, T-issue history) into panels and combo boxes. _baseInfo is the shared record that later
 * issue submission reads. SaveContactInfo and SaveCCInfo write the panels back in the format that
 * LoadHistoryContactInfo and LoadCCHistory read.
 */
using Zentelix.EsClient.Appilication;
using Markdig;
using Newtonsoft.Json;
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Services.File;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.Domain.Model;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Account.Model;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.RestfulService.Issue.Model;
using LANTAVO.Desktop.WPF.Utility;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml;

namespace LANTAVO.Desktop.Client.Issue
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : WindowBase
    {
        /// <summary>
        /// Runs only for product code "37"; for any other product _baseInfo.ApServerIp,
        /// CustomerCode and ProxyAddress are not touched here.
        /// </summary>
        private void CheckEsClientState()
        {
            if (_baseInfo.ProductCode == "37")
            {
                // The spinner is owned by this window, so it shows over the main window while the
                // customer version request is pending.
                Spinner spinner = new Spinner();
                spinner.Owner = this;
                // Both the success and the error handler end in ConnectEsClient, so the connection
                // attempt happens whatever the request outcome.
                new AsyncRequestExecuter<CustomerVersionGetResponse>()
                    .UseSpinner(spinner)
                    .ConfigureRequest(_issueService.GetCustomerVersion(_userId, _accessToken))
                    .UseResponseHander(CheckEsClientResponseHandler)
                    .Error(CheckEsClientRequestErrorHandler)
                    .ExecuteSynch(false);
            }
        }

        /// <summary>
        /// Resolves the server IP in priority order: the ServerUrl host from a local Default.dcc
        /// comes first. response.Data is used only when no local value was found and the response
        /// code is "0".
        /// </summary>
        private void CheckEsClientResponseHandler(CustomerVersionGetResponse response)
        {
            _E10Directory = GetE10Directory();
            // GetE10Directory returns "" when no folder with Default.dcc is found, which skips the
            // local IP lookup.
            if (!string.IsNullOrWhiteSpace(_E10Directory))
            {
                _baseInfo.ApServerIp = GetApServerIp();
            }

            // Also true when the local lookup ran but GetApServerIp returned "" because the file
            // could not be parsed.
            if (string.IsNullOrWhiteSpace(_baseInfo.ApServerIp))
            {
                if (response.Code == "0")
                {
                    try
                    {
                        _baseInfo.ApServerIp = response.Data;
                    }
                    catch (Exception ex)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("0007GetAPERROR") as string, ex);
                    }
                }
            }
            ConnectEsClient();
        }

        /// <summary>
        /// Same local Default.dcc lookup as the success handler, but with no server-provided
        /// fallback. If no local file is found, ApServerIp keeps whatever it held before and
        /// ConnectEsClient may log and return.
        /// </summary>
        private void CheckEsClientRequestErrorHandler(IRestResponse<CustomerVersionGetResponse> response)
        {
            _E10Directory = GetE10Directory();
            if (!string.IsNullOrWhiteSpace(_E10Directory))
            {
                _baseInfo.ApServerIp = GetApServerIp();
            }
            ConnectEsClient();
        }

        /// <summary>
        /// Needs _baseInfo.ApServerIp to be set by one of the handlers above. On any failure it
        /// logs and leaves CustomerCode and ProxyAddress as they were.
        /// </summary>
        private void ConnectEsClient()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(_baseInfo.ApServerIp))
                {
                    LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("GetAPERROR") as string,
                        new Exception(this.TryFindResource("GetAPERROR") as string));
                    return;
                }
                string customerCode = "";
                string context = "";
                string proxyAddress = "";
                // Replaces the stored service instance on every call, so later calls use the
                // client bound to the most recently resolved IP.
                _esClientCustomerIssueService = NetworkUtils.GetEsClientCustomerIssueService(_baseInfo.ApServerIp, null);
                // context is filled by the call but not used afterwards; only customerCode and
                // proxyAddress are kept.
                _esClientCustomerIssueService.GetCustomerInfo(out customerCode, out context, out proxyAddress);
                // An empty customer code is treated as a failed lookup, so neither CustomerCode
                // nor ProxyAddress is overwritten.
                if (string.IsNullOrWhiteSpace(customerCode))
                {
                    LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("GetCustomerInfoERROR") as string,
                        new Exception(this.TryFindResource("GetCustomerInfoERROR") as string));
                    return;
                }
                _baseInfo.CustomerCode = customerCode;
                _baseInfo.ProxyAddress = proxyAddress;
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("GetCustomerInfoERROR") as string, ex);
            }
        }

        /// <summary>
        /// Looks for a folder that contains Default.dcc, first the configured product folder and
        /// then the folder of each running process with a fixed name. It returns the first match,
        /// or "" when none is found or an exception is thrown.
        /// </summary>
        private string GetE10Directory()
        {
            try
            {
                string directory = _shellConfig.ProductFolder;
                string dccFile = Path.Combine(directory, "Default.dcc");
                if (File.Exists(dccFile))
                {
                    return directory;
                }
                // Only reached when the configured folder lacks Default.dcc; GetProcessesByName
                // returns an empty array when no such process runs, so the loop is skipped.
                Process[] processes = Process.GetProcessesByName("Digiwin.Client.Start");
                foreach (var process in processes)
                {
                    // Reading MainModule can throw for processes this one may not inspect; the
                    // outer catch then logs and the method returns "".
                    directory = new FileInfo(process.MainModule.FileName).DirectoryName;
                    dccFile = Path.Combine(directory, "Default.dcc");
                    if (File.Exists(dccFile))
                    {
                        return directory;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("GetE10DirectoryERROR") as string, ex);
            }
	        return "";
        }

        /// <summary>
        /// Reads the host part of ServerUrl from _E10Directory\Default.dcc and returns "" when the
        /// file is missing or any step fails. Callers only call it after GetE10Directory returned a
        /// non-empty folder.
        /// </summary>
        private string GetApServerIp()
        {
            string dccFile = Path.Combine(_E10Directory, "Default.dcc");
            if (File.Exists(dccFile))
            {
                var doc = new XmlDocument();
                try
                {
                    doc.Load(dccFile);
                    // Expects a root element LogOnConfiguration with a ServerUrl child; if either
                    // is missing, SelectSingleNode returns null and the resulting exception is
                    // caught below.
                    var server = doc.SelectSingleNode("LogOnConfiguration").SelectSingleNode("ServerUrl").InnerText;
                    var ip = server.Split(new string[] { "//", ":" }, StringSplitOptions.None)[2];
                    return ip;
                }
                catch (Exception ex)
                {
                    LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("GetAPIPERROR") as string, ex);
                }
                return "";
            }
            else
            {
                // The log message includes the full path that was checked.
                LogHelper.ExceptionLog(LOG_NAME,
                    this.TryFindResource("GetAPIPERROR") as string + dccFile + this.TryFindResource("NonExist") as string,
                    new Exception(this.TryFindResource("GetAPIPERROR") as string + dccFile + this.TryFindResource("NonExist") as string));
                return "";
            }
        }

        private void Regist()
        {
        }

        /// <summary>
        /// Fetches the signed-in user's profile and, if the required fields are present, adds it as
        /// the selected, non-deletable contact. It shows a warning listing the missing fields
        /// otherwise.
        /// </summary>
        private void LoadUserContactInfo()
        {
            try
            {
                #region Get User Contact info
                // Fills _userNickName, _userMail, _userCellphone and _userCellphoneTw, which are
                // read right after; on a null or failed response these fields keep their earlier
                // values.
                GetCustomerUserPersonalInfo();
                var name = _userNickName;
                var phone = _userCellphone;
                var cellphoeTw = _userCellphoneTw;
                var email = _userMail;

                StringBuilder promptInfo = new StringBuilder();
                // Missing fields are joined with "、". For example, empty name and email give
                // "DefaultNameIsEmpty、DefaultEmailIsEmpty" (as resource text) before the wrapping
                // text is added.
                if (string.IsNullOrWhiteSpace(name))
                {
                    promptInfo.Append(TryFindResource("DefaultNameIsEmpty"));
                }
                if (string.IsNullOrWhiteSpace(email))
                {
                    if (promptInfo.Length > 0)
                        promptInfo.Append("、");
                    promptInfo.Append(TryFindResource("DefaultEmailIsEmpty"));
                }
                // The CN region requires the phone field itself. Other regions accept either the
                // phone or the Taiwan cellphone.
                if ("CN".Equals(_serviceRegion))
                {
                    if (string.IsNullOrWhiteSpace(phone))
                    {
                        if (promptInfo.Length > 0)
                            promptInfo.Append("、");
                        promptInfo.Append(TryFindResource("DefaultPhoneIsEmpty"));
                    }
                }
                else
                {
                    if (string.IsNullOrWhiteSpace(phone) && string.IsNullOrWhiteSpace(cellphoeTw))
                    {
                        if (promptInfo.Length > 0)
                            promptInfo.Append("、");
                        promptInfo.Append(TryFindResource("DefaultPhoneOrCellPhoneIsEmpty"));
                    }
                }

                if (promptInfo.Length > 0)
                {
                    // The list of missing fields is wrapped between the two DefaultContractIsEmpty
                    // resources, forming one sentence for the message box.
                    promptInfo.Insert(0, TryFindResource("DefaultContractIsEmpty1"));
                    promptInfo.Append(TryFindResource("DefaultContractIsEmpty2"));
                    ScpMessageBox.Show(promptInfo.ToString(), MessageBoxImage.Exclamation);
                    // With any required field missing, no contact box is created for the user.
                    return;
                }

                // When an identical contact is already in the panel, ContactInfoIsExsits marks
                // that box as not deletable and no duplicate is added.
                if (ContactInfoIsExsits(name, email, phone, string.Empty, cellphoeTw, false))
                {
                    return;
                }
                // isChecked true puts the user's box first, unchecks the others and copies its
                // fields into the issuer fields of _baseInfo. isCanDelete false keeps it from
                // being removed.
                CreateAbstractListBox(name, email, phone, string.Empty, true, cellphoeTw, false);
                #endregion
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("0001LoadConfigERROR") as string, ex);
            }
        }

        /// <summary>
        /// Rebuilds the CC suggestion boxes from the ';'-separated CCUserEmail string in the CC
        /// config. The scroll area is hidden when the stored string is empty.
        /// </summary>
        private void LoadCCHistory()
        {
            // Clearing first keeps repeated loads from duplicating boxes.
            ccStackPanel.Children.Clear();
            var configInfo = _ccConfigService.Read();
            if (!string.IsNullOrEmpty(configInfo.CCUserEmail))
            {
                var infos = configInfo.CCUserEmail.Split(new char[] {';'});
                if (infos.Length > 0)
                {
                    this.ccScroll.Visibility = Visibility.Visible;
                    foreach (var info in infos)
                    {
                        // Blank and whitespace-only entries are skipped. Other entries are passed
                        // to CCBox as split, without trimming. For example, "a@x; ;b@x" creates
                        // boxes for "a@x" and "b@x".
                        if (!string.IsNullOrEmpty(info) && !string.IsNullOrEmpty(info.Trim()))
                        {
                            var ccBox = new CCBox(info);
                            ccBox.Margin = new Thickness(10, 0, 0, 0);
                            // Checking a box appends its email to ccUser, and its remove button
                            // takes it out of the panel; see the two handlers below.
                            ccBox.BoxChecked += CCBox_BoxChecked;
                            ccBox.RemoveClickEvent += CCBox_RemoveClickEvent;
                            ccStackPanel.Children.Add(ccBox);
                        }
                    }
                }
                else
                {
                    this.ccScroll.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                this.ccScroll.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Clears the enterprise number and site pickers, then refills them from the saved T-issue
        /// history for the current product. This is done only when checkTProduct accepts the
        /// product code.
        /// </summary>
        private void LoadTIssueHistory()
        {
            this.enterpriseNoSelectItem.Items.Clear();
            this.siteSelectItem.Items.Clear();
            this.txtEnterpriseNo.Text = "";
            this.txtSite.Text = "";
            if (checkTProduct(_baseInfo.ProductCode))
            {
                var tIssueConfigInfo = _tIssueConfigService.Read();
                // With no saved config or no entries the pickers stay empty.
                if (tIssueConfigInfo == null || tIssueConfigInfo.TIssueInfos == null)
                {
                    return;
                }
                this._tIssueInfoList = tIssueConfigInfo.TIssueInfos.ToList();
                // Matches the product code case-insensitively; only the first matching entry is
                // used.
                var tIssueInfo = _tIssueInfoList.Find(x => x.ProductCode.Equals(_baseInfo.ProductCode, StringComparison.InvariantCultureIgnoreCase));
                if (tIssueInfo != null)
                {
                    // Only products "100" and "194" use enterprise numbers; for others the
                    // enterprise picker stays empty.
                    if ("100".Equals(_baseInfo.ProductCode, StringComparison.InvariantCultureIgnoreCase) || "194".Equals(_baseInfo.ProductCode, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Stored values are comma-separated; empty entries are dropped. The last
                        // entry is pre-filled as the current value. For example, "A,B,,C" lists A,
                        // B and C and sets the text to "C".
                        var enterpriseNos = tIssueInfo.EnterpriseNo.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries).ToList();
                        foreach (var str in enterpriseNos)
                        {
                            this.enterpriseNoSelectItem.Items.Add(str);
                        }
                        if (enterpriseNos != null && enterpriseNos.Count > 0)
                        {
                            this.txtEnterpriseNo.Text = enterpriseNos[enterpriseNos.Count - 1];
                        }
                    }
                    // Sites use the same comma-separated format and take the last entry as the
                    // default.
                    var sites = tIssueInfo.Site.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    foreach (var str in sites)
                    {
                        this.siteSelectItem.Items.Add(str);
                    }
                    if (sites != null && sites.Count > 0)
                    {
                        this.txtSite.Text = sites[sites.Count - 1];
                    }
                }
            }
        }

        /// <summary>
        /// Removes only the box that raised the event; the stored CC config is not changed here and
        /// is rewritten by SaveCCInfo.
        /// </summary>
        private void CCBox_RemoveClickEvent(object sender, EventArgs e)
        {
            var box = sender as CCBox;
            if (box == null)
            {
                return;
            }
            ccStackPanel.Children.Remove(box);
            // Hiding the scroll area when the last box goes matches what LoadCCHistory does for an
            // empty list.
            if (ccStackPanel.Children.Count == 0)
            {
                this.ccScroll.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Appends the checked box's email to the CC text with "; " as the separator, or sets it
        /// when the text is blank. For example, "a@x" plus a box for "b@x" gives "a@x; b@x".
        /// </summary>
        private void CCBox_BoxChecked(object sender, EventArgs e)
        {
            var ccbox = sender as CCBox;
            if (ccbox == null)
            {
                return;
            }
            if (!string.IsNullOrEmpty(this.ccUser.Text) && !string.IsNullOrEmpty(this.ccUser.Text.Trim()))
            {
                this.ccUser.Text = this.ccUser.Text + "; " + ccbox.Email;
            }
            else
            {
                this.ccUser.Text = ccbox.Email;
            }
        }

        /// <summary>
        /// Copies the product code and category from _customerBasicInfo and the version from the
        /// shell config into _baseInfo, then takes the service code from the current session.
        /// </summary>
        private void LoadBaseInfo()
        {
            try
            {
                _baseInfo.ProductCode = _customerBasicInfo.ProductInfo.ProductCode;
                _baseInfo.ProductCategory = _customerBasicInfo.ProductInfo.ProductCategory;
                _baseInfo.ProductVersion = _shellConfig.ProductVersion;

                // Without a session customer service code the user is told to contact support and
                // _baseInfo.ServiceCode is not set.
                if (UserSession.Current.CustomerBasicInfo == null || string.IsNullOrEmpty(UserSession.Current.CustomerBasicInfo.CustomerServiceCode))
                {
                    ScpMessageBox.Show(TryFindResource("ContactCC") as string, MessageBoxImage.Hand);
                    // The submit button is disabled only when ServiceCode equals the empty string;
                    // a null ServiceCode does not match this test.
                    if (_baseInfo.ServiceCode == "")
                    {
                        this.txtServiceDesc.Text = this.TryFindResource("ServiceDesc") as string;
                        this.txtServiceDesc.Visibility = Visibility.Visible;
                        this.btnSubmit.IsEnabled = false;
                    }
                    return;
                }
                else
                {
                    _baseInfo.ServiceCode = UserSession.Current.CustomerBasicInfo.CustomerServiceCode;
                }
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("GetCCERROR") as string, ex);
            }
        }

        /// <summary>
        /// Loads the user's profile into the _user* fields. It runs through ExecuteSynch(true), and
        /// LoadUserContactInfo reads those fields as soon as this returns.
        /// </summary>
        private void GetCustomerUserPersonalInfo()
        {
            new AsyncRequestExecuter<UserPersonalInfo>()
                .ConfigureRequest(_userService.GetUserPersonalInfo(_accessToken, _userId))
                .UseResponseHander(res =>
                {
                    // A null body leaves the previous field values in place and logs the call
                    // stack for tracing.
                    if (res == null)
                    {
                        LogHelper.ExceptionLog(LOG_NAME,
                            _userId + " get customer user personal info fail, response is empty.",
                            new StackTrace().ToString());
                        return;
                    }
                    // TelePhone maps to _userCellphone and CellPhone to _userCellphoneTw;
                    // LoadUserContactInfo uses the first as the phone and the second as the Taiwan
                    // cellphone.
                    this._userCellphone = res.TelePhone;
                    this._userMail = res.Email;
                    this._userNickName = res.Name;
                    this._userCellphoneTw = res.CellPhone;
                })
                .Error(response =>
                {
                    // The log gets the exception text, when there is one, followed by the raw
                    // response body.
                    var errorMsg = new StringBuilder();
                    if (response.ErrorException != null)
                    {
                        errorMsg.AppendLine(response.ErrorException.ToString());
                    }
                    errorMsg.Append(response.Content);
                    LogHelper.ExceptionLog(LOG_NAME, _userId + " get customer user personal info error.", errorMsg.ToString());
                })
                .ExecuteSynch(true);
        }

        /// <summary>
        /// 同步加载客户产品
        /// </summary>
        /// <param name="customerServiceCode"></param>
        private void LoadProducts(string customerServiceCode)
        {
            // Stays false unless a product list containing the current product was rendered; the
            // finally block then falls back to a list holding only the placeholder item.
            bool isCreateProductItem = false;
            try
            {
                // An empty service code returns at once, but the finally block still shows the
                // placeholder-only list.
                if (string.IsNullOrWhiteSpace(customerServiceCode))
                {
                    return;
                }

                // Non-CN regions ask for products filtered by the permission "F" and wait up to
                // the configured API timeout. The CN region uses a separate call with a fixed 5000
                // ms wait.
                if (_serviceRegion != "CN")
                {
                    var task = _customerProductService.GetProductInfosByPermission(customerServiceCode,
                        new string[] { "F" }, _language);
                    task.Wait(SystemConfigManager.Instance.SystemConfig.ApiWaitMillisecond);
                    // If the task has not completed within the wait, or faulted, nothing in this
                    // branch runs, no exception is thrown, and the fallback list is shown.
                    if (task.Status == TaskStatus.RanToCompletion)
                    {
                        var response = task.Result;
                        if (response != null)
                        {
                            if (response.StatusCode != HttpStatusCode.OK)
                            {
                                throw response.ErrorException;
                            }
                            var responseData = response.Data;
                            if (responseData != null)
                            {
                                // The API reports its own failures through Code, which must be
                                // "0"; otherwise ErrMsg becomes the logged exception message.
                                if (!responseData.Code.Equals("0"))
                                {
                                    throw new Exception(responseData.ErrMsg);
                                }
                                // Here Data is a JSON string holding the product list, so it is
                                // deserialized before use.
                                var productInfo = responseData.Data;
                                if (!string.IsNullOrWhiteSpace(productInfo))
                                {
                                    var productInfos = JsonHelper.DeserializeJsonToList<ProductInfo>(productInfo);
                                    var currentProductCode = _baseInfo.ProductCode;
                                    var info =
                                        productInfos.Find(
                                            x =>
                                                x.ProductCode.Equals(currentProductCode, StringComparison.InvariantCulture));
                                    // A list that lacks the current product is not shown; the
                                    // combo then holds only the placeholder.
                                    if (info == null)
                                    {
                                        return;
                                    }
                                    CreateProductSelectItem(productInfos, currentProductCode);
                                    isCreateProductItem = true;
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
                else
                {
                    var task = new CustomerProductService().GetProductInfos(customerServiceCode, _language);
                    task.Wait(5000);
                    // In the CN branch Data is already a product list, so no JSON step is needed.
                    if (task.Exception == null && task.Result != null && task.Result.Data != null)
                    {
                        var productInfos = task.Result.Data;
                        var currentProductCode = _baseInfo.ProductCode;
                        var info =
                            productInfos.Find(
                                x => x.ProductCode.Equals(currentProductCode, StringComparison.InvariantCulture));
                        if (info == null)
                        {
                            return;
                        }
                        CreateProductSelectItem(productInfos, currentProductCode);
                        isCreateProductItem = true;
                    }
                    else
                    {
                        throw new Exception("Response data is empty!!");
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, "Get product by permission fail!", ex);
            }
            finally
            {
                // Runs after success, early return or a logged exception alike, so cmbProduct
                // always holds at least the placeholder.
                if (!isCreateProductItem)
                {
                    CreateProductSelectItem(null, null);
                }
            }
        }

        /// <summary>
        /// 读取Product Setting
        /// </summary>
        private void LoadProductSetting()
        {
            Spinner spinner = new Spinner();
            spinner.Owner = this;
            new AsyncRequestExecuter<LANTAVO.Desktop.RestfulService.Account.ProductSettingResponse>()
                .UseSpinner(spinner)
                .ConfigureRequest(_customerProductService.GetProductSetting(_sid.ToString(), _serviceRegion, "", true))
                .UseResponseHander(ProductSettingResponseHandler)
                .Error(ProductSettingRequestErrorHandler)
                .Execute();
        }

        /// <summary>
        /// 异步加载Product Setting
        /// </summary>
        /// <param name="response"></param>
        private void ProductSettingResponseHandler(ProductSettingResponse response)
        {
            // The handler may be called off the UI thread, so the field updates are marshalled
            // through the Dispatcher.
            this.Dispatcher.Invoke(new Action(() =>
            {
                // Resetting to the defaults first means a failed code or a missing list leaves the
                // expert platform visible and all other options off.
                this.isChatfileSearch = false;
                this.isShowOptimumSolution = false;
                this.issueOptSearchOrder = "";
                this.aiSearchOrderList = null;
                this.showIssueOptPlatform = "";
                this.isShowIssueOptPlatform = true;//初始值为true(可查看专家平台)
                if (response != null && response.Code == "0")
                {
                    try
                    {
                        // Stores the list in productSettingInfoList before CheckProductSettingInfo
                        // reads it from that field.
                        if ((productSettingInfoList = response.productSettingInfoList) != null)
                        {
                            CheckProductSettingInfo();
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get product setting fail.", ex);
                    }
                }
            }));
        }//ProductSettingResponseHandler End

        /// <summary>
        /// 检查Product Setting Info
        /// </summary>
        private void CheckProductSettingInfo()
        {
            // Needs productSettingInfoList to be non-null. The product code and service region
            // must both match exactly (case-sensitive), and the first such entry wins.
            ProductSettingInfo productSettingInfo = productSettingInfoList.Find(
                x => x.productCode.Equals(_baseInfo.ProductCode) && x.serviceRegion.Equals(_serviceRegion));
            if (productSettingInfo != null)
            {
                // Comparing with true turns anything other than true into false.
                this.isShowOptimumSolution = productSettingInfo.showOptimumSolution == true;
                this.isChatfileSearch = productSettingInfo.issueOptSolChatFileSearch == true;
                this.checkInvalidKnowledgeNo = productSettingInfo.checkInvalidKnowledgeNo == true;
                this.issueOptSearchOrder = string.IsNullOrEmpty(productSettingInfo.issueOptSearchOrder) ? "" : productSettingInfo.issueOptSearchOrder;
                // The effective AI search order for issue creation is derived from the raw order
                // string; an empty string is passed when no order is configured.
                this.aiSearchOrderList = AiSearchWayUtil.FindEffectiveAISearchWay(issueOptSearchOrder, "CreateIssue");
                this.showIssueOptPlatform = string.IsNullOrEmpty(productSettingInfo.showIssueOptPlatform) ? "" : productSettingInfo.showIssueOptPlatform;
                // For example, a stored value of "1,2" shows the platform and "0" hides it; see
                // CheckShowIssueOptPlatform.
                this.isShowIssueOptPlatform = CheckShowIssueOptPlatform(showIssueOptPlatform);
            }
            else
            {
                this.isShowOptimumSolution = false;
                this.isChatfileSearch = false;
                this.checkInvalidKnowledgeNo = false;
                this.issueOptSearchOrder = "";
                this.aiSearchOrderList = null;
                this.showIssueOptPlatform = "";
                this.isShowIssueOptPlatform = true;//初始值为true(可查看专家平台)
            }
        }//CheckProductSettingInfo End

        /// <summary>
        /// 根据"显示智能专家的使用方式"栏位检查是否使用专家平台(每个option间使用","隔开)
        /// 0->专家平台不显示，1->专家平台显示
        /// </summary>
        /// <param name="showIssueOptPlatform"></param>
        public bool CheckShowIssueOptPlatform(string showIssueOptPlatform)
        {
            if (string.IsNullOrEmpty(showIssueOptPlatform))
            {
                return true; //空值默认为显示
            }
            // A lone "0" is handled before splitting; an untrimmed " 0" reaches the split path,
            // which gives the same result.
            if (showIssueOptPlatform == "0")
            {
                return false;
            }
            // Entries are trimmed and blanks dropped, so " 1 , ,2" becomes ["1", "2"].
            var options = showIssueOptPlatform.Split(',').Select(x => x.Trim()).Where(x => !string.IsNullOrEmpty(x)).ToArray();
            if (options.Length == 0)
            {
                return true; //空值默认为显示
            }
            else
            {
                return options.Contains("1") && !options.Contains("0");
            }
        }//CheckShowIssueOptPlatform End

        /// <summary>
        /// 异步加载Product Setting异常处理
        /// </summary>
        /// <param name="response"></param>
        private void ProductSettingRequestErrorHandler(IRestResponse<LANTAVO.Desktop.RestfulService.Account.ProductSettingResponse> response)
        {
            var errorMsg = new StringBuilder();
            if (response.ErrorException != null)
            {
                errorMsg.AppendLine(response.ErrorException.ToString());
            }
            errorMsg.Append(response.Content);
            LogHelper.ExceptionLog(LOG_NAME, "get product setting error. " + response.ErrorMessage, errorMsg.ToString());
            this.isChatfileSearch = false;
            this.issueOptSearchOrder = "";
            this.isShowOptimumSolution = false;
            this.aiSearchOrderList = null;
            this.showIssueOptPlatform = "";
            this.isShowIssueOptPlatform = true;//初始值为true(可查看专家平台)
        }//ProductSettingRequestErrorHandler End

        /// <summary>
        /// Rebuilds cmbProduct with a placeholder at index 0, selected by default, then one item
        /// per product. Each item shows ProductCategory and keeps the ProductInfo in Tag. The first
        /// item whose code matches currentProductCode becomes the selection.
        /// </summary>
        private void CreateProductSelectItem(List<ProductInfo> productInfos, string currentProductCode)
        {
            // Called from LoadProducts, which may not be on the UI thread, so the combo is changed
            // through the Dispatcher.
            this.Dispatcher.Invoke(new Action(() =>
            {
                var items = cmbProduct.Items;
                items.Clear();
                var cbItem = new ComboBoxItem
                {
                    Style = FindResource("StyleComboBoxItem") as Style,
                    Content = TryFindResource("SelectIssueProduct")
                };
                items.Add(cbItem);
                cmbProduct.SelectedIndex = 0;   //choose the first option

                // A null list, as passed by LoadProducts' fallback, leaves only the selected
                // placeholder.
                if (productInfos == null)
                {
                    return;
                }
                var find = false;
                foreach (var info in productInfos)
                {
                    cbItem = new ComboBoxItem
                    {
                        Style = FindResource("StyleComboBoxItem") as Style,
                        Content = info.ProductCategory,
                        Tag = info
                    };
                    items.Add(cbItem);
                    // find stops later duplicates from moving the selection; a blank
                    // currentProductCode leaves the placeholder selected.
                    if (!find && !string.IsNullOrWhiteSpace(currentProductCode) && info.ProductCode.Equals(currentProductCode, StringComparison.InvariantCulture))
                    {
                        cmbProduct.SelectedItem = cbItem;
                        find = true;
                    }
                }
            }));
        }

        /// <summary>
        /// Reports whether the panel already holds a contact with the same trimmed name, email,
        /// phone and Taiwan cellphone. A null cellphone counts as empty, and qq is not compared. On
        /// a match it sets that box's IsCanDelete to isCanDelete.
        /// </summary>
        private bool ContactInfoIsExsits(string name, string email, string phone, string qq, string cellPhoneTw,
            bool isCanDelete = true)
        {
            foreach (var obj in ContactStackPanel.Children)
            {
                var item = obj as ContactBox;
                if (item != null)
                {
                    if (name.Trim() == item._abstractContext.Name.Trim()
                        && email.Trim() == item._abstractContext.Email.Trim()
                         && phone.Trim() == item._abstractContext.Phone.Trim() &&
                         (cellPhoneTw ?? "").Trim() == (item._abstractContext.CellPhoneTw ?? "").Trim())
                    {
                        item.IsCanDelete = isCanDelete;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Adds a contact box when name, email and at least one of phone or cellPhoneTw are
        /// non-blank. It returns isChecked on success and false when the input is rejected or an
        /// exception is logged.
        /// </summary>
        private bool CreateAbstractListBox(string name, string email, string phone, string qq, bool isChecked,
            string cellPhoneTw, bool isCanDelete = true)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(email) ||
                    (string.IsNullOrWhiteSpace(phone) && string.IsNullOrWhiteSpace(cellPhoneTw)))
                {
                    return false;
                }
                var listbox = new ContactBox(name, email, phone, qq, isChecked, cellPhoneTw);
                listbox.IsCanDelete = isCanDelete;
                listbox.Margin = new Thickness(10.0, 10.0, 0.0, 0.0);
                listbox.ListBoxMouseLeftButtonDownEvent += this.Listbox_ListBoxMouseLeftButtonDownEvent;
                // A checked contact becomes the only checked box, goes to the top of the panel,
                // becomes CurrentContactBox, and its values become the issuer fields in _baseInfo.
                if (isChecked)
                {
                    foreach (var obj in ContactStackPanel.Children)
                    {
                        ((ContactBox)obj).IsChecked = false;
                    }
                    ContactStackPanel.Children.Insert(0, listbox);
                    CurrentContactBox = listbox;
                    this._baseInfo.Issuer = name;
                    this._baseInfo.IssuerMail = email;
                    this._baseInfo.IssuerTelephone = phone;
                    this._baseInfo.IssuerQQ = qq;
                    this._baseInfo.IssuerCellphone = cellPhoneTw;
                }
                else
                {
                    ContactStackPanel.Children.Add(listbox);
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
        /// Adds a box for each saved contact not already shown, while an existing match is made
        /// deletable. The CN region keeps QQ and drops the cellphone; other regions do the
        /// opposite.
        /// </summary>
        private void LoadHistoryContactInfo()
        {
            var contactInfoConfig = _contactInfoConfigService.Read();
            foreach (var config in contactInfoConfig.ContactInfos)
            {
                string contactName = config.ContactName;
                string email = config.Email;
                string telphone = config.Telphone;
                string qq = _serviceRegion == "CN" ? config.QQ : string.Empty;
                string cellphone = _serviceRegion == "CN" ? string.Empty : config.Cellphone;

                // A saved contact that matches one already shown, such as the user's own profile,
                // is not duplicated; that box is made deletable.
                if (ContactInfoIsExsits(contactName, email, telphone, qq, cellphone, true))
                {
                    continue;
                }
                var isLastUsed = config.IsLastUsed;
                // Each entry with IsLastUsed is inserted at the top and unchecks the others, so
                // the last such entry read ends up checked and first.
                CreateAbstractListBox(contactName, email, telphone, qq, isLastUsed, cellphone);
            }
        }

        /// <summary>
        /// Replaces the saved contact list with the panel's boxes in display order. Each box's
        /// checked state is saved as IsLastUsed, which LoadHistoryContactInfo reads back.
        /// </summary>
        private void SaveContactInfo()
        {
            try
            {
                var contactInfo = _contactInfoConfigService.Read();
                // Clearing before the rebuild means removed boxes are dropped from the saved list.
                contactInfo.ContactInfos.Clear();
                foreach (var item in ContactStackPanel.Children)
                {
                    var textblockListbox = item as ContactBox;
                    if (textblockListbox != null)
                    {
                        contactInfo.ContactInfos.Add(
                            new ContactInfo
                            {
                                ContactName = textblockListbox._abstractContext.Name,
                                Telphone = textblockListbox._abstractContext.Phone,
                                Email = textblockListbox._abstractContext.Email,
                                QQ = textblockListbox._abstractContext.QQ,
                                Cellphone = textblockListbox._abstractContext.CellPhoneTw,
                                IsLastUsed = textblockListbox.IsChecked
                            });
                    }
                }
                _contactInfoConfigService.Write(contactInfo);
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("0012SaveContactInfoERROR") as string, ex);
            }
        }

        /// <summary>
        /// Saves the union of the typed CC addresses and the remaining CC boxes as one
        /// ';'-separated string. Entries are trimmed and duplicates dropped, in first-seen order.
        /// </summary>
        private void SaveCCInfo()
        {
            try
            {
                var ccInfo = _ccConfigService.Read();
                var ccLists = new List<string>();
                var ccStrs = "";
                if (!string.IsNullOrEmpty(this.ccUser.Text) && !string.IsNullOrEmpty(this.ccUser.Text.Trim()))
                {
                    // Typed entries come first. For example, "a@x; b@x;a@x" gives [a@x, b@x].
                    var tempccUserStrs = this.ccUser.Text.Split(new char[] { ';' });

                    for (var i = 0; i < tempccUserStrs.Length; i++)
                    {
                        if (!ccLists.Contains(tempccUserStrs[i].Trim()))
                        {
                            ccLists.Add(tempccUserStrs[i].Trim());
                        }
                    }
                }

                // Box emails not already present are added after the typed ones. Continuing the
                // example, boxes b@x and c@x add only c@x.
                foreach (var item in this.ccStackPanel.Children)
                {
                    var textblockListbox = item as CCBox;
                    if (textblockListbox != null && textblockListbox.Email != null && !ccLists.Contains(textblockListbox.Email.Trim()))
                    {
                        ccLists.Add(textblockListbox.Email.Trim());
                    }
                }

                // Joins without spaces, so the example is saved as "a@x;b@x;c@x", the format
                // LoadCCHistory splits on ';'.
                foreach (var info in ccLists)
                {
                    if (string.IsNullOrEmpty(ccStrs))
                    {
                        ccStrs += info;
                    }
                    else
                    {
                        ccStrs = ccStrs + ";" + info;
                    }
                }
                ccInfo.CCUserEmail = ccStrs;
                _ccConfigService.Write(ccInfo);
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("0012SaveContactInfoERROR") as string, ex);
            }
        }
    }
}
