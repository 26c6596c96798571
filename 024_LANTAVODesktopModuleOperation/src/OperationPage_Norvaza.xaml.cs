/*
 * Shows the signed-in customer's activated products and, for the superUser and mis roles, tenant
 * alert counts, server counts and per-product warnings from the esclient service. The constructor
 * runs Initial, which lays out labels for the UI language, copies session credentials and sets
 * placeholders, and then LoadData, which stops if the customer state check returns a message.
 * LoadData reads the user's role to set isEndUser and then starts asynchronous requests through
 * AsyncRequestExecuter. Each response or error callback runs on the page's Dispatcher, logs
 * failures and shows a message box. Clicking a product tab re-queries that product's data for
 * admin roles. Clicking the operation button or a warning opens a browser URL carrying the token,
 * account and service code, and the install button raises ITInstall for the host.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.Integration;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Account.Implement;
using LANTAVO.Desktop.RestfulService.Authentication;
using LANTAVO.Desktop.RestfulService.Esclientservice;
using LANTAVO.Desktop.RestfulService.Esclientservice.Implement;
using LANTAVO.Desktop.RestfulService.Esclientservice.Model;
using LANTAVO.Desktop.RestfulService.Record;
using LANTAVO.Desktop.WPF.Utility;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LANTAVO.Desktop.Module.Operation
{
    /// Interaction logic for OperationPage_Norvaza.xaml
    public partial class OperationPage_Norvaza : Page
    {
        /// <summary>
        /// Raised by bgITInstall_MouseLeftButtonDown with this page as sender and EventArgs.Empty;
        /// the page performs no install itself, so the click only takes effect if a host has
        /// subscribed.
        /// </summary>
        public event EventHandler ITInstall;

        /// <summary>
        /// Source name passed to every LogHelper and RecordLogWriteHelper call, so that entries
        /// written from this page can be told apart from others.
        /// </summary>
        private const string LOG_NAME = "OperationPage_Norvaza";
        /// <summary>
        /// These values are copied once from UserSession.Current in Initial. The queries and
        /// redirect URLs read the copies, so a session change after construction is not seen by
        /// this page.
        /// </summary>
        private string _serviceCode = "";
        private string _account = "";
        /// <summary>
        /// Both clients are created in Initial. Every query goes through the esclient service, and
        /// the user service is used only once, to read the role.
        /// </summary>
        private IEsclientserviceBaseService _esclientserviceService;
        private IUserService _userService;
        private string _userId = "";
        private string _accessToken = "";
        /// <summary>
        /// GetCustomerUserInfo replaces this with a new empty CustomerUserInfo before its request.
        /// When the request fails, the role check after the try/catch still has an object to read
        /// RoleId from instead of a null reference.
        /// </summary>
        private CustomerUserInfo _customerUserInfo;
        /// <summary>
        /// Holds the last per-product summary received, stored just before it is handed to
        /// productTabItem. When several tab requests are pending, whichever callback runs last
        /// decides what is kept and shown.
        /// </summary>
        private WarningSummaryTotal _warningSummaryTotalbyProductCode;
        /// <summary>
        /// Holds the last early-warning list received and is overwritten by every successful
        /// per-product request, in the same way as the summary field.
        /// </summary>
        private List<WarningNotificationSimpleData> _warningNotificationSimpleDataList;
        private IDetectInstallConfigService _detectInstallConfigSrv = null;

        /// <summary>
        /// Created lazily on first read. Only CheckQuickInstallButtonVisible reads it, and that
        /// runs during construction.
        /// </summary>
        private IDetectInstallConfigService DetectInstallConfigSrv
        {
            get
            {
                if (_detectInstallConfigSrv == null)
                {
                    _detectInstallConfigSrv = new DetectInstallConfigService();
                }

                return _detectInstallConfigSrv;
            }
        }
        /// <summary>
        /// Hover image painted onto a Border by Image_MouseMove. It is loaded once per page from
        /// the LANTAVO.Desktop.Resource assembly through a pack URI, so each mouse move only wraps
        /// it in a new ImageBrush instead of decoding the file again.
        /// </summary>
        private BitmapImage borderImage = new BitmapImage(new Uri("pack://application:,,,/LANTAVO.Desktop.Resource;component/Images/button_selected_big.png", UriKind.RelativeOrAbsolute));
        //標記 使用者是否為一般使用者
        private bool isEndUser = true;
        /// <summary>
        /// The order is required. InitializeComponent creates the named controls that Initial
        /// writes to, and Initial sets the services and credentials that LoadData's requests use.
        /// LoadData returns while its requests are still pending, so the counts and products appear
        /// later.
        /// </summary>
        public OperationPage_Norvaza()
        {
            InitializeComponent();
            Initial();
            LoadData();
        }
        /// <summary>
        /// 初始化
        /// </summary>
        private void Initial()
        {
            // debug label layout
            if (!string.IsNullOrWhiteSpace(UserSession.Current.Language) && !"zh-CN".Equals(UserSession.Current.Language) && !"zh-TW".Equals(UserSession.Current.Language))
            {
                // Reached only for a non-blank language other than zh-CN and zh-TW. The
                // fatal-error label wraps and gets a margin for th-TH, vi-VN or en-US; any other
                // language, such as ja-JP, wraps but keeps the XAML margin and alignment.
                labFatalErrorStatus.TextWrapping = TextWrapping.Wrap;
                if ("th-TH".Equals(UserSession.Current.Language))
                {
                    labFatalErrorStatus.Margin = new Thickness(35, 24, 35, 0);
                }
                else if ("vi-VN".Equals(UserSession.Current.Language))
                {
                    labFatalErrorStatus.Margin = new Thickness(35, 15, 35, 0);
                    labFatalErrorStatus.TextAlignment = TextAlignment.Center;
                }
                else if ("en-US".Equals(UserSession.Current.Language))
                {
                    labFatalErrorStatus.Margin = new Thickness(35, 22, 35, 0);
                    labFatalErrorStatus.TextAlignment = TextAlignment.Center;
                    // Only en-US also centres the operation label.
                    labITOperation.TextAlignment = TextAlignment.Center;
                }
            }
            else
            {
                // Reached for zh-CN, zh-TW and also for a blank or whitespace language, which is
                // therefore laid out the same as Chinese.
                labFatalErrorStatus.TextWrapping = TextWrapping.NoWrap;
                labFatalErrorStatus.Margin = new Thickness(0, 30, 0, 0);
            }
            // Starts in the end-user view. GetCustomerUserInfo decides the real role later, during
            // LoadData.
            isEndUser = true;
            _esclientserviceService = new EsclientserviceBaseService();
            _userService = new UserService();
            _userId = UserSession.Current.UserId;
            _accessToken = UserSession.Current.AccessToken;
            _serviceCode = UserSession.Current.ServiceCode;
            _account = UserSession.Current.UserName;
            // Starts with the end-user title and the "None" resource in every alert count.
            // LoadData swaps in the admin title only for admin roles. TryFindResource returns null
            // for a missing key, and the as cast keeps that null.
            labTitle.Text = TryFindResource("OperationPageTitle2") as string;
            txtTotalWarningCount.Text = TryFindResource("None") as string;
            txtFatalErrorCount.Text = TryFindResource("None") as string;
            txtErrorCount.Text = TryFindResource("None") as string;
            txtWarningCount.Text = TryFindResource("None") as string;
            txtInfoCount.Text = TryFindResource("None") as string;
            // Server counts stay blank until their own requests succeed; in the end-user view they
            // are never requested.
            txtOnlineServerCount.Text = "";
            txtAbnormalServerCount.Text = "";
            // Stays hidden unless LoadData finds an admin role.
            bgITOperation.Visibility = Visibility.Hidden;
            // The quick install button is shown only to a logged-in user whose install-detection
            // config marks the EsClient item as Matched.
            if (CheckQuickInstallButtonVisible() == false)
            {
                // Hidden rather than Collapsed, so the button keeps its space in the layout.
                bgITInstall.Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// 讀取資料
        /// </summary>
        private void LoadData()
        {
            // CheckCustomerState is treated as returning a non-blank message when the customer
            // cannot proceed. In that case nothing is queried, and the page keeps the placeholders
            // set by Initial.
            if (!string.IsNullOrWhiteSpace(ApplicationContext.Current.CheckCustomerState(false)))
            {
                return;
            }
            // Must run before the branch below, because it sets isEndUser. The request in
            // GetCustomerUserInfo runs inline, so the flag is already set when the asynchronous
            // product callback later reads it.
            GetCustomerUserInfo();
            GetActivatedProduct();
            if (!isEndUser)
            {
                // Only admin roles start these three requests. The title also gets a right margin
                // of 160 instead of 100 and the prompt border is shown.
                GetOnlineServerCount();
                GetAbnormalServerCount();
                GetWarningSummaryTotalCount();
                labTitle.Text = TryFindResource("OperationPageTitle") as string;
                borPrompt.Visibility = Visibility.Visible;
                labTitle.Margin = new Thickness(288, 5, 160, 318);
                bgITOperation.Visibility = Visibility.Visible;
                // Subscribed only for admin roles, so warning-detail clicks raised by the tab item
                // do nothing for end users. LoadData runs once per page, so the handler is
                // attached once.
                productTabItem.ReferenceWarningDetailClick += ProductTabItem_ReferenceWarningDetailClick;
            }
            else
            {
                borPrompt.Visibility = Visibility.Hidden;
                labTitle.Margin = new Thickness(288, 5, 100, 318);
            }
        }
        /// <summary>
        /// Returns true only when the user is logged in and the detect-install config has an item
        /// whose ProgramType string equals the EsClient enum name and whose status equals the
        /// Matched enum name. Both are case-sensitive string compares, so an item typed "esclient"
        /// keeps the button hidden.
        /// </summary>
        private bool CheckQuickInstallButtonVisible()
        {
            if (!ApplicationContext.Current.IsLogin)
            {
                return false;
            }

            DetectInstallConfig detectInstallConfig = DetectInstallConfigSrv.Read();
            string esClientProgramTypeString = InstallProgramType.EsClient.ToString();
            var esClientItem = detectInstallConfig.DetectInstallItems.FirstOrDefault(x => esClientProgramTypeString.Equals(x.ProgramType));
            // Having no EsClient item at all hides the button, the same as any status other than
            // Matched.
            if(esClientItem == null)
            {
                return false;
            }
            return esClientItem.InstallDetectStatus == InstallDetectStatus.Matched.ToString();
        }
        /// <summary>
        /// 取得使用者帳號相關資訊
        /// </summary>
        private void GetCustomerUserInfo()
        {
            _customerUserInfo = new CustomerUserInfo();
            // Any exception is logged and swallowed so that page construction continues. This
            // includes the service error wrapped just below. The role check then runs against
            // whatever _customerUserInfo holds.
            try
            {
                var customUserResponse = _userService.GetCustomerUserInfoByUserId(_accessToken, _userId);
                if (customUserResponse.Result.ErrorException != null)
                {
                    throw new Exception("get customer user Info error.", customUserResponse.Result.ErrorException);
                }
                if (customUserResponse.Result != null && customUserResponse.Result.Data != null)
                {
                    // Only the first entry of the returned data is used.
                    _customerUserInfo = customUserResponse.Result.Data[0];
                }
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, "get customer user Info error.", ex);
            }
            //platformAdmin:平台管理員,superUser:採購端超級管理員,mis:企業
            if ("superUser".Equals(_customerUserInfo.RoleId) || "mis".Equals(_customerUserInfo.RoleId))
            {
                // Only the RoleId values superUser and mis switch to the admin view.
                // platformAdmin, an empty role or any other value keeps the end-user view; for
                // example "mis" gives false and "platformAdmin" gives true.
                isEndUser = false;
            }
            else
            {
                isEndUser = true;
            }
        }
        /// <summary>
        /// 取得開通商品產品
        /// </summary>
        private void GetActivatedProduct()
        {
            // Cleared before the request, so on any failure the label stays blank instead of
            // showing "None".
            labActivatedProduct.Content = "";
            //查詢開通產品
            new AsyncRequestExecuter<ProductSnmpRespons>()
            .ConfigureRequest(
                _esclientserviceService.GetActivatedProduct(_serviceCode)
             )
            .UseResponseHander(
             (res) =>
             {
                 // BeginInvoke queues the handling on the page's Dispatcher and returns without
                 // waiting, so the control updates run on the thread that owns the controls.
                 Dispatcher.BeginInvoke(
                     new Action(() =>
                     {
                         if (res == null)
                         {
                             LogHelper.ExceptionLog(LOG_NAME, "get warning summary total count fail!", "response is empty.");
                             return;
                         }
                         // Success is a string compare of res.Code with the SUCCESS enum name. Any
                         // other code logs the error, shows the server's ErrMsg and leaves the
                         // product label blank and the tabs unbuilt.
                         if (!ResponseCode.SUCCESS.ToString().Equals(res.Code))
                         {
                             LogHelper.ExceptionLog(LOG_NAME, "get warning summary total count fail!", res.ErrMsg);
                             ScpMessageBox.Show(res.ErrMsg, MessageBoxImage.Error);
                             return;
                         }
                         // Only a successful response builds the product tabs. For admin roles it
                         // also starts the first product's queries.
                         SetActivatedProduct(res.productList);
                     }));
             }
           )
           .Error(
             (response) =>
             {
                 // Unlike the response path, Invoke blocks the calling thread until the delegate
                 // has run on the Dispatcher.
                 Dispatcher.Invoke(
                     new Action(() =>
                     {
                         // 伺服物件中發生錯誤
                         string errMsg;
                         // When the helper cannot turn the response into a general error message,
                         // the raw ErrorMessage is shown to the user instead.
                         if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errMsg))
                         {
                             // 發生網路之類錯誤時，亦轉換為顯示給使用者看的訊息，以統一錯誤訊息的呈現。
                             errMsg = response.ErrorMessage;
                         }
                         // debug錯誤原始資訊
                         StringBuilder sb = new StringBuilder();
                         // The log text is the exception, if any, followed directly by the raw
                         // response content, with no separator between them.
                         Exception exception = response.ErrorException;//錯誤異常 
                         if (exception != null)
                             sb.Append(exception);
                         sb.Append(response.Content);//錯誤內容
                         LogHelper.ExceptionLog(LOG_NAME, "get warning summary total count fail error", sb.ToString());
                         ScpMessageBox.Show(errMsg, MessageBoxImage.Error);
                     }));
             }
           )
           .Execute();
        }
        /// <summary>
        /// 查詢租戶告警統計
        /// </summary>
        private void GetWarningSummaryTotalCount()
        {
            // Reset to "None" before each call. A failure leaves them that way, while a success
            // goes through SetWarningSummaryCount, which shows numbers or zeros.
            txtTotalWarningCount.Text = TryFindResource("None") as string;
            txtFatalErrorCount.Text = TryFindResource("None") as string;
            txtErrorCount.Text = TryFindResource("None") as string;
            txtWarningCount.Text = TryFindResource("None") as string;
            txtInfoCount.Text = TryFindResource("None") as string;
            //查詢告警統計
            new AsyncRequestExecuter<WarningSummaryTotalResponse>()
            .ConfigureRequest(
                _esclientserviceService.GetWarningSummaryTotal(_serviceCode,"")
             )
            .UseResponseHander(
             (res) =>
             {
                 Dispatcher.BeginInvoke(
                     new Action(() =>
                     {
                         if (res == null)
                         {
                             LogHelper.ExceptionLog(LOG_NAME, "get warning summary total count fail!", "response is empty.");
                             return;
                         }
                         if (!ResponseCode.SUCCESS.ToString().Equals(res.Code))
                         {
                             LogHelper.ExceptionLog(LOG_NAME, "get warning summary total count fail!", res.ErrMsg);
                             ScpMessageBox.Show(res.ErrMsg, MessageBoxImage.Error);
                             return;
                         }
                         // A successful response with a null summary still updates the view, and
                         // SetWarningSummaryCount then shows zeros.
                         SetWarningSummaryCount(res.WarningSummaryTotal);
                     }));
             }
           )
           .Error(
             (response) =>
             {
                 Dispatcher.Invoke(
                     new Action(() =>
                     {
                        // 伺服物件中發生錯誤
                        string errMsg;
                         if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errMsg))
                         {
                            // 發生網路之類錯誤時，亦轉換為顯示給使用者看的訊息，以統一錯誤訊息的呈現。
                             errMsg = response.ErrorMessage;
                         }
                        // debug錯誤原始資訊
                         StringBuilder sb = new StringBuilder();
                         Exception exception = response.ErrorException;//錯誤異常 
                         if (exception != null)
                             sb.Append(exception);
                         sb.Append(response.Content);//錯誤內容
                         LogHelper.ExceptionLog(LOG_NAME, "get warning summary total count fail error", sb.ToString());
                         ScpMessageBox.Show(errMsg, MessageBoxImage.Error);
                     }));
             }
           )
           .Execute();
        }
        /// <summary>
        /// 查詢租戶產品告警統計
        /// </summary>
        private void GetWarningSummaryTotalCountByProductCode(string productCode)
        {
            //查詢告警統計
            new AsyncRequestExecuter<WarningSummaryTotalResponse>()
            .ConfigureRequest(
                _esclientserviceService.GetWarningSummaryTotal(_serviceCode, productCode)
             )
            .UseResponseHander(
             (res) =>
             {
                 // productCode is captured by the callbacks, so every log entry names the product
                 // whose request failed.
                 Dispatcher.BeginInvoke(
                     new Action(() =>
                     {
                         if (res == null)
                         {
                             LogHelper.ExceptionLog(LOG_NAME, "get warning summary total count fail by productcode " + productCode, "response is empty.");
                             return;
                         }
                         if (!ResponseCode.SUCCESS.ToString().Equals(res.Code))
                         {
                             LogHelper.ExceptionLog(LOG_NAME, "get warning summary total count fail by productcode " + productCode, res.ErrMsg);
                             ScpMessageBox.Show(res.ErrMsg, MessageBoxImage.Error);
                             return;
                         }
                         // Kept in a field and pushed to the tab item only on success. A failure
                         // leaves the tab item as productTabItem.Initial left it.
                         _warningSummaryTotalbyProductCode = res.WarningSummaryTotal;
                         productTabItem.InitialWarningSummaryTotal(_warningSummaryTotalbyProductCode);
                     }));
             }
            )
           .Error(
             (response) =>
             {
                 Dispatcher.Invoke(
                     new Action(() =>
                     {
                         // 伺服物件中發生錯誤
                         string errMsg;
                         if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errMsg))
                         {
                             // 發生網路之類錯誤時，亦轉換為顯示給使用者看的訊息，以統一錯誤訊息的呈現。
                             errMsg = response.ErrorMessage;
                         }
                         // debug錯誤原始資訊
                         StringBuilder sb = new StringBuilder();
                         Exception exception = response.ErrorException;//錯誤異常 
                         if (exception != null)
                             sb.Append(exception);
                         sb.Append(response.Content);//錯誤內容
                         LogHelper.ExceptionLog(LOG_NAME, "get warning summary total count fail error by productcode " + productCode, sb.ToString());
                         ScpMessageBox.Show(errMsg, MessageBoxImage.Error);
                     }));
             }
           )
           .Execute();
        }
        /// <summary>
        /// Fetches one product's early-warning list and, on success, passes
        /// ServerWarningNotificationList to the tab item. Its callbacks follow the same Dispatcher,
        /// logging and message-box pattern as the summary queries.
        /// </summary>
        private void GetEarlyWarningByProductCode(string productCode)
        {
            //查詢預警
            new AsyncRequestExecuter<NewServerWarningCountGetResponse>()
            .ConfigureRequest(
                _esclientserviceService.GetEarlyWarningByProductCode(_serviceCode, productCode)
             )
            .UseResponseHander(
             (res) =>
             {
                 Dispatcher.BeginInvoke(
                     new Action(() =>
                     {
                         if (res == null)
                         {
                             LogHelper.ExceptionLog(LOG_NAME, "get warning summary total count fail by productcode " + productCode, "response is empty.");
                             return;
                         }
                         if (!ResponseCode.SUCCESS.ToString().Equals(res.Code))
                         {
                             LogHelper.ExceptionLog(LOG_NAME, "get warning summary total count fail by productcode " + productCode, res.ErrMsg);
                             ScpMessageBox.Show(res.ErrMsg, MessageBoxImage.Error);
                             return;
                         }
                         // The list is stored and shown as received; an empty or null list is
                         // passed through unchanged.
                         _warningNotificationSimpleDataList = res.ServerWarningNotificationList;
                         productTabItem.InitialEarlyWarning(_warningNotificationSimpleDataList);
                     }));
             }
            )
           .Error(
             (response) =>
             {
                 Dispatcher.Invoke(
                     new Action(() =>
                     {
                         // 伺服物件中發生錯誤
                         string errMsg;
                         if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errMsg))
                         {
                             // 發生網路之類錯誤時，亦轉換為顯示給使用者看的訊息，以統一錯誤訊息的呈現。
                             errMsg = response.ErrorMessage;
                         }
                         // debug錯誤原始資訊
                         StringBuilder sb = new StringBuilder();
                         Exception exception = response.ErrorException;//錯誤異常 
                         if (exception != null)
                             sb.Append(exception);
                         sb.Append(response.Content);//錯誤內容
                         LogHelper.ExceptionLog(LOG_NAME, "get warning summary total count fail error by productcode " + productCode, sb.ToString());
                         ScpMessageBox.Show(errMsg, MessageBoxImage.Error);
                     }));
             }
           )
           .Execute();
        }
        /// <summary>
        /// 設定開通產品內容並建立TabItem
        /// </summary>
        /// <param name="product"></param>
        private void SetActivatedProduct(List<Product> product)
        {
            // A null or empty list shows "None", hides both tab controls and starts no per-product
            // queries.
            if (product != null && product.Count > 0)
            {
                string productname = "";
                foreach (Product p in product)
                {
                    // Names are joined with "、". For example, two codes whose resources are "X"
                    // and "Y" give "X、Y". A code with no resource adds nothing, because
                    // concatenating null adds an empty string, and no separator is added while the
                    // text is still empty.
                    if (!"".Equals(productname))
                    {
                        productname += "、";
                    }
                    productname += TryFindResource(p.ProductCode) as string;
                }
                labActivatedProduct.Content = productname;
                // The menu gets the whole list and the session language. The click handler is
                // attached after the menu is built, once per successful product response.
                productTabControlMenu.Initial(product, UserSession.Current.Language);
                productTabControlMenu.ReferenceProductTabClick += ProductTabControlMenu_ReferenceProductTabClick;
                // Both branches reset the tab item. Admin roles then load the summary and early
                // warnings of the first product in the list.
                if (!isEndUser)
                {
                    productTabItem.Initial();
                    GetWarningSummaryTotalCountByProductCode(product[0].ProductCode);
                    GetEarlyWarningByProductCode(product[0].ProductCode);
                }
                else
                {
                    productTabItem.Initial();
                }
            }
            else
            {
                labActivatedProduct.Content = TryFindResource("None") as string;
                productTabControlMenu.Visibility = Visibility.Hidden;
                productTabItem.Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// 【事件】前往預警明細頁面
        /// </summary>
        private void ProductTabItem_ReferenceWarningDetailClick(object sender, EventArgs e)
        {
            // The tab item sends the clicked TextBlock as sender, and its Tag holds the warning id
            // passed on. ShowEarlyWarningDetail ignores an empty id.
            TextBlock tb = (sender as TextBlock);
            ShowEarlyWarningDetail(tb.Tag.ToString());
        }
        /// <summary>
        /// 【事件】切換產品頁籤
        /// </summary>
        private void ProductTabControlMenu_ReferenceProductTabClick(object sender, EventArgs e)
        {
            // The menu sends the clicked Grid as sender. The product code is read from the Tag of
            // its first TextBlock child; if there is no TextBlock, the tab item is reset but
            // nothing is requested.
            Grid g = (sender as Grid);
            g.Tag = 0.78;
            //取得告警統計
            if (!isEndUser)
            {
                // The reset runs before the new requests, so the previous product's data is
                // cleared while the new responses are pending.
                productTabItem.Initial();
                TextBlock tb = g.Children.OfType<TextBlock>().FirstOrDefault();
                if (tb != null)
                {
                    GetWarningSummaryTotalCountByProductCode(tb.Tag.ToString());
                    GetEarlyWarningByProductCode(tb.Tag.ToString());
                }
            }
            else
            {
                productTabItem.Initial();
            }
        }

        /// <summary>
        /// 告警統計
        /// </summary>
        /// <param name="warningSummaryTotal"></param>
        private void SetWarningSummaryCount(WarningSummaryTotal warningSummaryTotal)
        {
            // A null summary shows "0" in every field, unlike the "None" placeholder that remains
            // when the request failed.
            if (warningSummaryTotal == null)
            {
                txtTotalWarningCount.Text = "0";
                txtFatalErrorCount.Text = "0";
                txtErrorCount.Text = "0";
                txtWarningCount.Text = "0";
                txtInfoCount.Text = "0";
            }
            else
            {

                txtFatalErrorCount.Text = warningSummaryTotal.FatalCount.ToString();
                txtErrorCount.Text = warningSummaryTotal.ErrorCount.ToString();
                txtWarningCount.Text = warningSummaryTotal.WarningCount.ToString();
                txtInfoCount.Text = warningSummaryTotal.InfoCount.ToString();
                // The total is computed here as the sum of the four counts, for example fatal 1,
                // error 2, warning 3 and info 10 give 16.
                txtTotalWarningCount.Text = ((warningSummaryTotal.FatalCount
                    + warningSummaryTotal.WarningCount
                    + warningSummaryTotal.ErrorCount
                    + warningSummaryTotal.InfoCount)
                    .ToString());
            }
        }
        /// <summary>
        /// 查詢線上主機數量
        /// </summary>
        private void GetOnlineServerCount()
        {
            // Cleared before the request. Both the response and error callbacks use the blocking
            // Invoke, and a failed code shows ResponseCode.GetMsg for that code instead of the
            // server's ErrMsg.
            txtOnlineServerCount.Text = "";
            //查詢線上主機數量
            new AsyncRequestExecuter<SimpleResponse>()
            .ConfigureRequest(
                _esclientserviceService.GetCountOnlineServers(_serviceCode)
             )
            .UseResponseHander(
             (responseBody) =>
             {
                 Dispatcher.Invoke(
                     new Action(() =>
                     {
                         if (responseBody == null)
                         {
                             LogHelper.ExceptionLog(LOG_NAME, "get online server count fail!", "response is empty.");
                             return;
                         }
                         if (!ResponseCode.SUCCESS.ToString().Equals(responseBody.Code))
                         {
                             LogHelper.ExceptionLog(LOG_NAME, "get online server count fail!", responseBody.ErrMsg);
                             ScpMessageBox.Show(ResponseCode.GetMsg(responseBody.Code), MessageBoxImage.Error);
                             return;
                         }
                         // Data is displayed through ToString, exactly as the service returned it.
                         txtOnlineServerCount.Text = responseBody.Data.ToString();
                     }));
             }
           )
           .Error(
             (response) =>
             {
                 Dispatcher.Invoke(
                     new Action(() =>
                     {
                         // 伺服物件中發生錯誤
                         string errMsg;
                         if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errMsg))
                         {
                             // 發生網路之類錯誤時，亦轉換為顯示給使用者看的訊息，以統一錯誤訊息的呈現。
                             errMsg = response.ErrorMessage;
                         }
                         // debug錯誤原始資訊
                         StringBuilder sb = new StringBuilder();
                         Exception exception = response.ErrorException;//錯誤異常 
                         if (exception != null)
                             sb.Append(exception);
                         sb.Append(response.Content);//錯誤內容
                         LogHelper.ExceptionLog(LOG_NAME, "get online server count fail error", sb.ToString());


                         ScpMessageBox.Show(errMsg, MessageBoxImage.Error);
                     }));
             }
           )
           .Execute();
        }

        /// <summary>
        /// 查詢異常主機數量
        /// </summary>
        private void GetAbnormalServerCount()
        {
            // Same flow as GetOnlineServerCount, but for the abnormal-server count; a failure
            // leaves the field blank.
            txtAbnormalServerCount.Text = "";
            //查詢異常主機數量
            new AsyncRequestExecuter<SimpleResponse>()
            .ConfigureRequest(
                _esclientserviceService.GetCountAbnormalServers(_serviceCode)
             )
            .UseResponseHander(
             (responseBody) =>
             {
                 Dispatcher.Invoke(
                     new Action(() =>
                     {
                         if (responseBody == null)
                         {
                             LogHelper.ExceptionLog(LOG_NAME, "get abnormal server count fail!", "response is empty.");
                             return;
                         }
                         if (!ResponseCode.SUCCESS.ToString().Equals(responseBody.Code))
                         {
                             LogHelper.ExceptionLog(LOG_NAME, "get abnormal server count fail!", responseBody.ErrMsg);
                             ScpMessageBox.Show(ResponseCode.GetMsg(responseBody.Code), MessageBoxImage.Error);
                             return;
                         }

                         txtAbnormalServerCount.Text = responseBody.Data.ToString();
                     }));
             }
           )
           .Error(
             (response) =>
             {
                 Dispatcher.Invoke(
                     new Action(() =>
                     {
                         // 伺服物件中發生錯誤
                         string errMsg;
                         if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errMsg))
                         {
                             // 發生網路之類錯誤時，亦轉換為顯示給使用者看的訊息，以統一錯誤訊息的呈現。
                             errMsg = response.ErrorMessage;
                         }
                         // debug錯誤原始資訊
                         StringBuilder sb = new StringBuilder();
                         Exception exception = response.ErrorException;//錯誤異常 
                         if (exception != null)
                             sb.Append(exception);
                         sb.Append(response.Content);//錯誤內容
                         LogHelper.ExceptionLog(LOG_NAME, "get abnormal server count fail error", sb.ToString());

                         ScpMessageBox.Show(errMsg, MessageBoxImage.Error);
                     }));
             }
           )
           .Execute();
        }
        /// <summary>
        /// 滑鼠進入時，改變背景顏色
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Image_MouseMove(object sender, MouseEventArgs e)
        {
            (sender as Border).Background = new ImageBrush(borderImage);
        }
        /// <summary>
        /// 滑鼠移出時，恢復背景顏色
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Image_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as Border).Background = null;
        }
        /// <summary>
        /// 前往IT運維
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bgITOperation_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Builds base/#/redirect?token=T&eserviceUserName=U&serviceCode=S from the fields
            // copied in Initial. The values are appended directly without any escaping.
            var url = new StringBuilder(ApplicationParameter.ITOperationURL);
            // The customer state is checked again at click time. A non-blank message is shown as a
            // warning and no browser is opened.
            string issueMessage = ApplicationContext.Current.CheckCustomerState(false);
            if (string.IsNullOrWhiteSpace(issueMessage))
            {
                url.Append("/#/redirect?token=");
                url.Append(_accessToken);
                url.Append("&eserviceUserName=");
                url.Append(_account);
                url.Append("&serviceCode=");
                url.Append(_serviceCode);
            }
            else
            {
                ScpMessageBox.Show(issueMessage, MessageBoxImage.Warning);
                return;
            }
            // The log message uses CustomerBasicInfo.CustomerServiceCode from the application
            // context, not the _serviceCode copied from the session.
            string message = "ZentelixCloud ITOperation " + ApplicationContext.Current.CustomerBasicInfo.CustomerServiceCode;
            // Process.Start is given the URL string, which opens it through the system's default
            // handler. The operation log is written only after Start returns, typed
            // ActiveClientAccess.
            Process.Start(url.ToString());
            RecordLogWriteHelper.AddOperationLog(message, OperateType.ActiveClientAccess.ToString(), LOG_NAME, null);
        }
        private void bgITInstall_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Logged on every click, before the event is raised and whether or not anyone is
            // subscribed.
            RecordLogWriteHelper.AddOperationLog(
                ApplicationContext.Current.CustomerBasicInfo.CustomerServiceCode + "-EsClient Auto Norvaza ITInstall " ,
                "EsClient Auto Install Result",
                LOG_NAME, null);
            // With no subscriber the click does nothing beyond the log entry.
            if (ITInstall != null)
            {
                ITInstall(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// 前往預警明細頁面
        /// </summary>
        /// <param name="warningId"></param>
        private void ShowEarlyWarningDetail(string warningId)
        {
            // An empty warning id returns silently: no state check, no browser and no log entry.
            if ("".Equals(warningId))
            {
                return;
            }
            var url = new StringBuilder(ApplicationParameter.ITOperationURL);
            string issueMessage = ApplicationContext.Current.CheckCustomerState(false);
            if (string.IsNullOrWhiteSpace(issueMessage))
            {
                // Same shape as the operation URL but uses the early-warning route and adds
                // warningId. The entry is logged as Check rather than ActiveClientAccess.
                url.Append("/#/redirectEarlyWarning?token=");
                url.Append(_accessToken);
                url.Append("&eserviceUserName=");
                url.Append(_account);
                url.Append("&serviceCode=");
                url.Append(_serviceCode);
                url.Append("&warningId=");
                url.Append(warningId);
            }
            else
            {
                ScpMessageBox.Show(issueMessage, MessageBoxImage.Warning);
                return;
            }
            string message = "ITOperation " + ApplicationContext.Current.CustomerBasicInfo.CustomerServiceCode + " WarningId " + warningId;
            Process.Start(url.ToString());
            RecordLogWriteHelper.AddOperationLog(message, OperateType.Check.ToString(), LOG_NAME, null);
        }
    }
}
