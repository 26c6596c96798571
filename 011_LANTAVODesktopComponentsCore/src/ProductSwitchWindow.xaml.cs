/*
 * Lets the user switch the active product. On load it lists the current product first and
 * selected, then adds the other products the server returns for this staff user or customer.
 * Picking a different item hides the window and asks to close any open sub-processes. It then
 * saves the choice as the user's default on the server, refreshes the customer info and local
 * shell config, persists the session and raises ProductChanged. The window closes on success; a
 * refusal or a failure shows it again and rebuilds the list, and staff mode, fixed at
 * construction, picks the service call, config service and session name used.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core.Control;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Account.Implement;
using LANTAVO.Desktop.WPF.Utility;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Domain.Model;
using System.Threading.Tasks;
using LANTAVO.Desktop.Core.Services.File;
using LANTAVO.Desktop.RestfulService.Account.Model;
using LANTAVO.Desktop.Core.Services.Process;
using LANTAVO.Desktop.RestfulService.Record;
using LANTAVO.Desktop.Core.Session;
using RestSharp;

namespace LANTAVO.Desktop.Components.Core
{
    /// <summary>
    /// ProductSwitchWindow.xaml 的互動邏輯
    /// </summary>
    public partial class ProductSwitchWindow : WindowBase
    {
        /// <summary>
        /// Log category passed to every LogHelper and operation-log call in this window.
        /// </summary>
        private const string LOG_NAME = "Shell";

        /// <summary>
        /// Set once in the constructor; selects the staff product query, the Zentelix config
        /// service and the named session instead of the customer ones.
        /// </summary>
        private bool _isStaff;

        /// <summary>
        /// Raised after a successful switch, before the window closes, with the
        /// SelectionChangedEventArgs of the triggering selection as its arguments.
        /// </summary>
        public EventHandler ProductChanged;

        #region fields

        /// <summary>
        /// Cache for ParentWindow; stays null until that property finds a host window.
        /// </summary>
        Window _parentWindow = null;

        /// <summary>
        /// Backing fields for the lazily created services below; each is built on its first use and
        /// then reused for the window's lifetime.
        /// </summary>
        IShellConfigService _shellConfigSrv;

        IZentelixShellConfigService _zentelixShellConfigSrv;

        ICustomerService _customerSrv;

        IUserProductService _userProductSrv;

        #endregion

        #region constructor

        /// <summary>
        /// The parameterless constructor opens the window in customer (non-staff) mode.
        /// </summary>
        public ProductSwitchWindow()
            : this(false)
        {
        }

        public ProductSwitchWindow(bool isStaff)
            : base()
        {
            InitializeComponent();
            this._isStaff = isStaff;
        }

        #endregion

        #region properties

        /// <summary>
        /// Looks up the window hosting this element on the dispatcher thread and caches it; if none
        /// is found, the lookup runs again on the next read.
        /// </summary>
        Window ParentWindow
        {
            get
            {
                if (_parentWindow == null)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                        {
                            _parentWindow = Window.GetWindow(this);
                        }));
                }
                return _parentWindow;
            }
        }

        IShellConfigService ShellConfigSrv
        {
            get
            {
                if (_shellConfigSrv == null)
                {
                    _shellConfigSrv = new ShellConfigService();
                }
                return _shellConfigSrv;
            }
        }

        IZentelixShellConfigService ZentelixShellConfigSrv
        {
            get
            {
                if (_zentelixShellConfigSrv == null)
                {
                    _zentelixShellConfigSrv = new ZentelixShellConfigService();
                }
                return _zentelixShellConfigSrv;
            }
        }

        ICustomerService CustomerSrv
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

        IUserProductService UserProductSrv
        {
            get
            {
                if (_userProductSrv == null)
                {
                    _userProductSrv = new UserProductService();
                }
                return _userProductSrv;
            }
        }

        #endregion

        #region event

        /// <summary>
        /// The list is rebuilt each time the window loads.
        /// </summary>
        private void WindowBase_Loaded(object sender, RoutedEventArgs e)
        {
            InitializeListItems();
        }

        /// <summary>
        /// Fills lstProductList with the current product first and selected, then the other
        /// products from the server. It skips the current product a second time and, for customers,
        /// trial products outside their contract dates. With no customer or product info the list
        /// is left empty; a current product without a category shows txbTip and no items. It is
        /// also called after a cancelled or failed switch to restore the list.
        /// </summary>
        private void InitializeListItems()
        {
            lstProductList.BeginInit();
            // Clearing first keeps repeated calls from stacking duplicate items.
            lstProductList.Items.Clear();
            ApplicationContext currentApp = ApplicationContext.Current;
            CustomerBasicInfo customerBasicInfo = currentApp.CustomerBasicInfo;
            if (customerBasicInfo == null)
            {
                return;
            }
            ProductInfo currentProductInfo = customerBasicInfo.ProductInfo;
            if (currentProductInfo == null)
            {
                return;
            }
            if (string.IsNullOrWhiteSpace(currentProductInfo.ProductCategory))
            {
                txbTip.Visibility = System.Windows.Visibility.Visible;
                return;
            }
            else
            {
                txbTip.Visibility = System.Windows.Visibility.Hidden;
                // The current product goes first with IsSelected set; any selection change this
                // raises stops early in lstProductList_SelectionChanged because its code matches
                // the current product, so no switch starts.
                ListBoxItem firstItem = new ListBoxItem
                    {
                        Content = currentProductInfo.ProductCategory,
                        Tag = currentProductInfo,
                        Style = FindResource("tabheader") as Style,
                        Margin = new Thickness(10, 10, 10, 5),
                        IsSelected = true
                    };
                lstProductList.Items.Add(firstItem);
            }
            ICustomerProductService customerProductSrv = new CustomerProductService();
            string condition = string.Empty;
            bool isStaff = this._isStaff;
            Task<RestSharp.IRestResponse<List<ProductInfo>>> task;
            // Staff users are queried by user id with the access token, customers by customer
            // service code with the UI language; condition also prefixes the log messages below.
            if (isStaff)
            {
                condition = currentApp.UserId;
                task = customerProductSrv.GetStaffProductInfos(condition,
                    currentApp.AccessToken);
            }
            else
            {
                condition = customerBasicInfo.CustomerServiceCode;
                task = customerProductSrv.GetProductInfos(condition,
                    currentApp.Language);
            }
            new AsyncRequestExecuter<List<ProductInfo>>()
                .ConfigureRequest(task)
                .UseResponseHander((List<ProductInfo> res) =>
                {
                    // A missing or empty list is only logged; the list keeps just the current
                    // product.
                    if (res == null || res.Count == 0)
                    {
                        LogHelper.ExceptionLog(LOG_NAME,
                            string.Concat(condition, " get product infos fail, response is empty."),
                            new StackTrace().ToString());
                        return;
                    }
                    // Today as an eight-digit year-month-day string, for comparing with the
                    // contract dates below.
                    string currentDate = DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                    foreach (ProductInfo pi in res)
                    {
                        // The current product is already first in the list.
                        if (pi.ProductCode == currentProductInfo.ProductCode)
                        {
                            continue;
                        }
                        // Only customer trial products with both dates non-empty are date-checked;
                        // staff see every product, and a trial with an empty date is always
                        // listed.
                        if (!isStaff && pi.IsTrial && pi.ContractStartDate != "" && pi.ContractExprityDate != "")
                        {
                            // Compares as strings, so it orders correctly only when both contract
                            // dates use the same eight-digit form; a trial is hidden when today is
                            // before its start or after its expiry, and both end days count as
                            // inside.
                            if (currentDate.CompareTo(pi.ContractStartDate) < 0 || currentDate.CompareTo(pi.ContractExprityDate) > 0)
                            {
                                continue;
                            }
                        }
                        ListBoxItem item = new ListBoxItem
                        {
                            Content = pi.ProductCategory,
                            Tag = pi,
                            Style = FindResource("tabheader") as Style,
                            Margin = new Thickness(10)
                        };
                        lstProductList.Items.Add(item);
                    }
                }).Error((IRestResponse<List<ProductInfo>> response) =>
                {
                    // Request errors log the exception, when there is one, followed by the raw
                    // response body.
                    StringBuilder sb = new StringBuilder();
                    Exception ex = response.ErrorException;
                    if (ex != null)
                    {
                        sb.AppendLine(ex.ToString());
                    }
                    sb.Append(response.Content);
                    LogHelper.ExceptionLog(LOG_NAME,
                        string.Concat(condition, " get product infos error."),
                        sb.ToString());
                }).ExecuteSynch(true);
            lstProductList.EndInit();
        }

        /// <summary>
        /// Marks double and later clicks as handled in the tunnelling phase, so they do not reach
        /// the window's content as mouse-down events.
        /// </summary>
        private void WindowBase_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount >= 2)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Runs the switch when the user picks another product. It needs a logged-in user id, a
        /// selected ListBoxItem whose Tag holds a ProductInfo, and a product code different from
        /// the current one. Otherwise it does nothing, which also covers the selection changes
        /// caused by clearing and rebuilding the list.
        /// </summary>
        private void lstProductList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBoxItem listBoxItem = null;
            ApplicationContext currentApp = ApplicationContext.Current;
            string userId = currentApp.UserId;
            if (string.IsNullOrEmpty(userId))
            {
                return;
            }
            if ((listBoxItem = lstProductList.SelectedItem as ListBoxItem) == null)
            {
                return;
            }
            ProductInfo selectedProduct = listBoxItem.Tag as ProductInfo;
            if (selectedProduct == null)
            {
                return;
            }
            string currentProductCode = currentApp.CustomerBasicInfo.ProductInfo.ProductCode;
            if (selectedProduct.ProductCode == currentProductCode)
            {
                return;
            }
            // Read in the finally block to choose between closing and reshowing; every early
            // return inside the try leaves it false.
            bool isClose = false;
            try
            {
                // The window stays hidden while the confirmation box and the server calls run.
                this.Visibility = System.Windows.Visibility.Hidden;
                ISubProcessService subProcessSrv = SubProcessService.Instance;
                IList<string> processTitles;
                bool has = subProcessSrv.TryGetSubProcessTitle(out processTitles);
                StringBuilder sbMessage = new StringBuilder();
                // With open sub-processes the prompt is Msg1, then the titles joined by full-width
                // commas, then Msg2; for example titles "A", "" and "B" give Msg1 + "A，B" + Msg2,
                // with blank titles skipped.
                if (has)
                {
                    sbMessage.Append(this.TryFindResource("SelectProductInfoMsg1") as string);
                    bool hasAny = false;
                    foreach (string item in processTitles)
                    {
                        if (!string.IsNullOrWhiteSpace(item))
                        {
                            hasAny = true;
                            sbMessage.Append(item);
                            sbMessage.Append("，");
                        }
                    }
                    if (hasAny)
                    {
                        // Drops the trailing separator left by the loop; skipped when no title was
                        // added, so text from Msg1 is not cut.
                        sbMessage.Remove(sbMessage.Length - 1, 1);
                    }
                    sbMessage.Append(this.TryFindResource("SelectProductInfoMsg2") as string);
                }
                // Proceeds at once when there are no sub-processes, otherwise only on Yes;
                // answering No leaves isClose false.
                if (!has || ScpMessageBox.Show(this, sbMessage.ToString(),
                    this.TryFindResource("SelectProductInfoTitle") as string,
                    ScpMessageButtonType.YesNo, MessageBoxImage.Question)
                    == MessageBoxResult.Yes)
                {
                    try
                    {
                        // Sub-processes are closed before anything is saved; if closing throws,
                        // the user sees an error and the product stays unchanged.
                        subProcessSrv.CloseAll();
                    }
                    catch (Exception ex)
                    {
                        string error = this.TryFindResource("SelectProductInfoError") as string;
                        ScpMessageBox.Show(this, error, MessageBoxImage.Error);
                        LogHelper.ExceptionLog(LOG_NAME, error, ex);
                        return;
                    }
                    string productCode = selectedProduct.ProductCode;
                    // The server must accept the new default before any local state changes.
                    if (!SaveDefaultProductInfo(userId, productCode))
                    {
                        ScpMessageBox.Show(this, this.TryFindResource("SwitchProductError") as string,
                            MessageBoxImage.Error);
                        return;
                    }
                    // The local product is swapped first, so the session still points at the
                    // chosen product even if the refresh below fails.
                    currentApp.CustomerBasicInfo.ProductInfo = selectedProduct;
                    bool isStaff = this._isStaff;
                    // On success GetCustomerBasicInfo has already replaced CustomerBasicInfo and
                    // written ServiceCode and ProductType to config; on failure only ProductType
                    // is written here, to the staff or the customer config.
                    if (!GetCustomerBasicInfo(currentApp.AccessToken, userId, productCode))
                    {
                        if (isStaff)
                        {
                            IZentelixShellConfigService cfgSrv = ZentelixShellConfigSrv;
                            ZentelixShellConfig cfgModel =
                                cfgSrv.Read();
                            cfgModel.ProductType = selectedProduct.ProductCategory;
                            cfgSrv.Write(cfgModel);
                        }
                        else
                        {
                            IShellConfigService cfgSrv = ShellConfigSrv;
                            ShellConfig cfgModel = cfgSrv.Read();
                            cfgModel.ProductType = selectedProduct.ProductCategory;
                            cfgSrv.Write(cfgModel);
                        }
                    }
                    // Staff sessions are saved under a separate session name.
                    if (isStaff)
                    {
                        currentApp.PersistUserSession("scp_session_zentelix");
                    }
                    else
                    {
                        currentApp.PersistUserSession();
                    }
                    if (ProductChanged != null)
                    {
                        ProductChanged(this, e);
                    }
                    // Records the old and new product codes, separated by a space, as a
                    // SwitchProductPrinter operation.
                    RecordLogWriteHelper.AddOperationLog(
                        string.Concat(currentProductCode, " ", productCode), OperateType.SwitchProductPrinter.ToString(),
                        LOG_NAME, null, true);
                    isClose = true;
                }
            }
            finally
            {
                // Success closes the window; otherwise it is shown again and the list is rebuilt,
                // which also reselects the current product.
                if (isClose)
                {
                    this.Close();
                }
                else
                {
                    this.Visibility = System.Windows.Visibility.Visible;
                    InitializeListItems();
                }
            }
        }

        /// <summary>
        /// Asks the server to store switchedProductCode as the user's default product. The result
        /// is true only when the response handler gets a non-null response whose Code is "3"; a
        /// null response, any other code or a request error is logged and gives false. The log text
        /// grows from a shared prefix naming the user and the product.
        /// </summary>
        private bool SaveDefaultProductInfo(string userId, string switchedProductCode)
        {
            StringBuilder sbContentLog = new StringBuilder("userId:");
            sbContentLog.Append(userId);
            sbContentLog.Append(" productCode:");
            sbContentLog.Append(switchedProductCode);
            sbContentLog.Append(" save default product info");
            bool isSuccess = false;
            new AsyncRequestExecuter<RestfulService.ResponseBase>()
                .ConfigureRequest(UserProductSrv.SaveDefaultProductInfo(
                    userId, switchedProductCode))
                .UseResponseHander((RestfulService.ResponseBase res) =>
                {
                    if (res == null)
                    {
                        sbContentLog.Append(" fail, response is empty.");
                        LogHelper.ExceptionLog(LOG_NAME, sbContentLog.ToString(),
                            new StackTrace().ToString());
                        return;
                    }
                    string resCode = res.Code;
                    if (resCode != "3")
                    {
                        sbContentLog.Append(" fail, code is ");
                        sbContentLog.Append(resCode);
                        LogHelper.ExceptionLog(LOG_NAME, sbContentLog.ToString(),
                            res.ErrMsg);
                        return;
                    }
                    isSuccess = true;
                }).Error((RestSharp.IRestResponse<RestfulService.ResponseBase> response) =>
                {
                    StringBuilder sb = new StringBuilder();
                    Exception ex = response.ErrorException;
                    if (ex != null)
                    {
                        sb.AppendLine(ex.ToString());
                    }
                    sb.Append(response.Content);
                    sbContentLog.Append(" error.");
                    LogHelper.ExceptionLog(LOG_NAME, sbContentLog.ToString(),
                    sb.ToString());
                }).ExecuteSynch(true);
            return isSuccess;
        }

        /// <summary>
        /// Shows the template's txbSwitch text while the pointer is over an unselected item; the
        /// selected item is left unchanged.
        /// </summary>
        private void ListBoxItemMouseEnter(object sender, MouseEventArgs e)
        {
            ListBoxItem item = sender as ListBoxItem;
            if (item == null)
            {
                return;
            }
            if (item.IsSelected)
            {
                return;
            }
            TextBlock txbSwitch = item.Template.FindName("txbSwitch", item) as TextBlock;
            if (txbSwitch != null)
            {
                txbSwitch.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Hides txbSwitch again under the same rules as ListBoxItemMouseEnter.
        /// </summary>
        private void ListBoxItemMouseLeave(object sender, MouseEventArgs e)
        {
            ListBoxItem item = sender as ListBoxItem;
            if (item == null)
            {
                return;
            }
            if (item.IsSelected)
            {
                return;
            }
            TextBlock txbSwitch = item.Template.FindName("txbSwitch", item) as TextBlock;
            if (txbSwitch != null)
            {
                txbSwitch.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        #endregion

        #region Function

        /// <summary>
        /// 調用获取customerBasicInfo并保存到本地
        /// </summary>
        /// <param name="userId">用户ID</param>
        /// <param name="productCode">产品代碼</param>
        public bool GetCustomerBasicInfo(string token, string userId,
            string productCode)
        {
            // Fetches customer info for productCode with a request timeout of 5000. Success needs
            // a non-null response, Code "0" and a non-null CustomerBasicInfo; only then are
            // ServiceCode and ProductType written to the staff or customer config and the
            // application context updated. Any other outcome is logged and returns false without
            // touching local state.
            ApplicationContext appCurrent = ApplicationContext.Current;
            StringBuilder sbContentLog = new StringBuilder("userId:");
            sbContentLog.Append(userId);
            sbContentLog.Append(" productCode:");
            sbContentLog.Append(productCode);
            sbContentLog.Append(" get customer basic info");
            bool isSuccess = false;
            new AsyncRequestExecuter<CustomerInfoGetResponse>()
                .SetRequestTimeOut(5000)
                .ConfigureRequest(CustomerSrv.GetCustomerInfoByUserId(appCurrent.AccessToken,
                    appCurrent.UserId, productCode, appCurrent.Language))
                .UseResponseHander((CustomerInfoGetResponse res) =>
            {
                if (res == null)
                {
                    sbContentLog.Append(" fail, response is empty.");
                    LogHelper.ExceptionLog(LOG_NAME, sbContentLog.ToString(),
                        new StackTrace().ToString());
                    return;
                }
                string resCode = res.Code;
                if (resCode != "0")
                {
                    sbContentLog.Append(" fail, code is ");
                    sbContentLog.Append(resCode);
                    LogHelper.ExceptionLog(LOG_NAME, sbContentLog.ToString(),
                        res.ErrMsg);
                    return;
                }
                CustomerBasicInfo customerBasicInfo = res.CustomerBasicInfo;
                if (customerBasicInfo == null)
                {
                    sbContentLog.Append(" fail, customer basic info is empty.");
                    LogHelper.ExceptionLog(LOG_NAME, sbContentLog.ToString(),
                        res.ErrMsg);
                    return;
                }
                if (_isStaff)
                {
                    IZentelixShellConfigService cfgSrv = ZentelixShellConfigSrv;
                    ZentelixShellConfig cfgModel = cfgSrv.Read();
                    cfgModel.ServiceCode = customerBasicInfo.CustomerServiceCode;
                    // Here ProductType comes from the returned info, not from the item the user
                    // clicked.
                    cfgModel.ProductType = customerBasicInfo.ProductInfo.ProductCategory;
                    cfgSrv.Write(cfgModel);
                }
                else
                {
                    IShellConfigService cfgSrv = ShellConfigSrv;
                    ShellConfig cfgModel = cfgSrv.Read();
                    cfgModel.ServiceCode = customerBasicInfo.CustomerServiceCode;
                    cfgModel.ProductType = customerBasicInfo.ProductInfo.ProductCategory;
                    cfgSrv.Write(cfgModel);
                }
                appCurrent.CustomerBasicInfo = customerBasicInfo;
                isSuccess = true;
            }).Error((IRestResponse<CustomerInfoGetResponse> response) =>
            {
                StringBuilder sb = new StringBuilder();
                Exception ex = response.ErrorException;
                if (ex != null)
                {
                    sb.AppendLine(ex.ToString());
                }
                sb.Append(response.Content);
                sbContentLog.Append(" error.");
                LogHelper.ExceptionLog(LOG_NAME, sbContentLog.ToString(), sb.ToString());
            }).ExecuteSynch(true);
            return isSuccess;
        }
        #endregion
    }
}
