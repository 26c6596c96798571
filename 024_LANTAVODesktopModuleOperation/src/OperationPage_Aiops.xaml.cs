/*
 * Shows the state of two local Windows services and warning and offline-device counts fetched from
 * a REST service, and opens web pages or a remote-device window on click. The constructor runs
 * Initial, which sets service status text, resets the counts to the "None" resource, may log in
 * for a token and shows remote control only for the CN area. It then runs LoadData, which asks for
 * the user's roles asynchronously and stores the result in IsMisUser. The IsMisUser setter reloads
 * the counts when the value changes. Callbacks from the asynchronous requests reach the UI only
 * through Dispatcher.Invoke.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Aiopskit;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.Domain.Model;
using LANTAVO.Desktop.Module.Operation.Aiops;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Account.Implement;
using LANTAVO.Desktop.RestfulService.AioItms;
using LANTAVO.Desktop.RestfulService.AioItms.Implement;
using LANTAVO.Desktop.RestfulService.Aiopskit;
using LANTAVO.Desktop.RestfulService.Aiopskit.Implement;
using LANTAVO.Desktop.RestfulService.AioUser;
using LANTAVO.Desktop.RestfulService.Record;
using LANTAVO.Desktop.WPF.Utility;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;


namespace LANTAVO.Desktop.Module.Operation
{
    /// <summary>
    /// OperationPage_Aiops.xaml 的交互逻辑
    /// </summary>
    public partial class OperationPage_Aiops : Page
    {
        #region 常量
        /// <summary>
        /// Log source name passed to every LogHelper, RecordLogWriteHelper and login call in this
        /// page.
        /// </summary>
        private const string LOG_NAME = "OperationPage_Aiopskit";

        /// <summary>
        /// Windows service looked up in Initial; when it is not found, the whole
        /// endpoint-protection grid is collapsed.
        /// </summary>
        private const string ENDPOINT_PROTECT_SERVICE_NAME = "FortiEDR Collector Service";

        /// <summary>
        /// Joined with a ServiceControllerStatus name to form a resource key; for example, Running
        /// gives "WinSrvRunning".
        /// </summary>
        private const string WIN_SRV_PREFIX = "WinSrv";

        private const string UNKNOWN = "unknown";
        #endregion

        #region 依赖属性
        /// <summary>
        /// Only assignments through this CLR wrapper reload the counts. A binding or a direct
        /// SetValue bypasses the wrapper and therefore reloads nothing.
        /// </summary>
        public bool IsMisUser
        {
            get { return (bool)GetValue(IsMisUserProperty); }
            set 
            {
                // The old value is read before SetValue so the change check sees the previous
                // state. At startup, LoadData already loads counts for the default false, so a
                // role lookup that also yields false triggers no second load, while true triggers
                // one.
                var oldValue = IsMisUser;
                SetValue(IsMisUserProperty, value);
                if (oldValue != value)
                    LoadNumber(value);
            }
        }
        public static readonly DependencyProperty IsMisUserProperty =
            DependencyProperty.Register("IsMisUser", typeof(bool), typeof(OperationPage_Aiops),
            new PropertyMetadata(default(bool)));

        /// <summary>
        /// True loads the global warning counts (empty device id) plus the offline total. False
        /// loads warning counts for the configured local device only and leaves the offline count
        /// unchanged.
        /// </summary>
        private void LoadNumber(bool value)
        {
            if (value)
            {
                GetWarningNumber();
                GetOfflineNumber();
            }
            else
            {
                GetLocalWarningNumber();
            }
        }

        #endregion

        #region Service
        /// <summary>
        /// Each service client is created on first use and kept for the life of the page; the
        /// fields hold concrete types while callers see the interfaces.
        /// </summary>
        private IUserService _userSrv;
        private IUserService UserSrv => _userSrv ?? (_userSrv = new UserService());

        private AioItmsService _aioItmsSrv;
        private IAioItmsService AioItmsSrv => _aioItmsSrv ?? (_aioItmsSrv = new AioItmsService());

        private AiopskitService _aiopskitSrv;
        private IAiopskitService AiopskitSrv => _aiopskitSrv ?? (_aiopskitSrv = new AiopskitService());

        #endregion


        /// <summary>
        /// Holds the open remote-device window so repeated clicks reuse it; the window's Closed
        /// handler sets it back to null.
        /// </summary>
        private RemoteDeviceListWindow RemoteDeviceListWin { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="OperationPage_Aiops"/> class.
        /// </summary>
        public OperationPage_Aiops()
        {
            InitializeComponent();
            // Initial must run first: it sets the status texts and the "None" placeholders before
            // LoadData starts requests whose callbacks overwrite them.
            Initial();
            LoadData();
        }

        #region Event Handler
        private void Initial()
        {
            System.ServiceProcess.ServiceController ctrl;
            // The status key comes from the service's current state. When the service exists, the
            // download-trial link is hidden even if the service is stopped.
            if (WindowsServiceHelper.TryGetWinService("aiopskit", out ctrl))
            {
                txbAiopskitStatus.SetResourceReference(TextBlock.TextProperty, GetSrvStatusResourceKey(ctrl.Status));
                txbDownloadTrial.Visibility = Visibility.Collapsed;
                var tips = TryFindResource("WinSrvRunning") as string;
                // The component text becomes a clickable link only when the displayed status
                // equals the "WinSrvRunning" resource string, i.e. the service reported Running.
                if (!string.IsNullOrWhiteSpace(txbAiopskitStatus.Text.Trim()) && txbAiopskitStatus.Text.Trim() == tips)
                {
                    txbAiopskitComponent.TextDecorations = TextDecorations.Underline;
                    txbAiopskitComponent.Cursor = Cursors.Hand;
                    txbAiopskitComponent.MouseLeftButtonDown += txbAiopskitComponent_MouseLeftButtonDown;
                }
            }
            else
            {
                txbAiopskitStatus.SetResourceReference(TextBlock.TextProperty, "ComponentNotInstalled");
            }

            // Reuses ctrl for the second lookup; the first result is no longer needed.
            if (WindowsServiceHelper.TryGetWinService(ENDPOINT_PROTECT_SERVICE_NAME, out ctrl))
            {
                txbEndpointProtectStatus.SetResourceReference(TextBlock.TextProperty, GetSrvStatusResourceKey(ctrl.Status));
            }
            else
            {
                grdEndpintProtection.Visibility = Visibility.Collapsed;
            }

            // Called with the default argument, so the offline count is reset here too, provided
            // it is visible.
            InitCountValue();

            // Logs in only when the session has no token yet.
            if (string.IsNullOrWhiteSpace(UserSession.Current.Token))
            {
                AioUserLoginHelper.LoginIamGetToken(false, LOG_NAME, true);
            }

            // The remote-control entry is visible only when the session reports the CN area.
            if (!UserSession.Current.IsCNArea)
            {
                bdrRemoteControl.Visibility = Visibility.Collapsed;
            }
            else
            {
                bdrRemoteControl.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// For example, ServiceControllerStatus.Stopped gives the key "WinSrvStopped".
        /// </summary>
        private string GetSrvStatusResourceKey(System.ServiceProcess.ServiceControllerStatus status)
        {
            return WIN_SRV_PREFIX + status.ToString();
        }

        private void LoadData()
        {
            GetCustomerUserInfo();

            LoadNumber(IsMisUser);
        }

        /// <summary>
        /// The user counts as IsMisUser if any returned entry has RoleId "superUser" or "mis".
        /// isSuccess is shared by the closures and becomes true only for a non-empty response, so
        /// an empty response or an error ends in the finally handler setting false.
        /// </summary>
        private void GetCustomerUserInfo()
        {
            var userSession = UserSession.Current;
            var userId = userSession.UserId;

            var isSuccess = false;

            StringBuilder sbContent = new StringBuilder("userId:");
            sbContent.Append(userId);
            sbContent.Append($" {nameof(GetCustomerUserInfo)}");

            new AsyncRequestExecuter<List<CustomerUserInfo>>()
                .ConfigureRequest(UserSrv.GetCustomerUserInfoByUserId(userSession.AccessToken, userId))
                .UseResponseHander(res =>
                {
                    if (res == null || res.Count == 0)
                    {
                        sbContent.Append($" fail, response is empty.");
                        // A new StackTrace is logged in place of an exception, since no exception
                        // exists for an empty response.
                        LogHelper.ExceptionLog(LOG_NAME, sbContent.ToString(), new StackTrace().ToString());
                        return;
                    }
                    isSuccess = true;
                    bool isMisUser = false;
                    foreach (var item in res)
                    {
                        var roleId = item.RoleId;
                        if ("superUser" == roleId || "mis" == roleId)
                        {
                            isMisUser = true;
                            break;
                        }
                    }

                    // Assigned on the UI thread because the setter touches the dependency property
                    // and may start loads that update text blocks.
                    Dispatcher.Invoke(() => { IsMisUser = isMisUser; });
                })
                .Error(response =>
                {
                    StringBuilder sbError = new StringBuilder();
                    if (response.ErrorException != null)
                    {
                        sbError.AppendLine(response.ErrorException.ToString());
                    }
                    sbError.Append(response.Content);
                    sbContent.Append($" error.");
                    LogHelper.ExceptionLog(LOG_NAME, sbContent.ToString(), sbError.ToString());
                })
                .SetFinallyHandler(() => {
                    // Since IsMisUser starts false, this fallback normally changes nothing and so
                    // triggers no reload.
                    if (!isSuccess)
                    {
                        Dispatcher.Invoke(() => { IsMisUser = false; });
                    }
                })
                .Execute();
        }

        /// <summary>
        /// Sets each count to the "None" resource. The offline and problem counts are touched only
        /// while visible. Passing false keeps the offline count, so reloading warnings does not
        /// clear it.
        /// </summary>
        private void InitCountValue(bool containOffline = true)
        {
            if (containOffline && txtOfflineServerCount.Visibility == Visibility.Visible)
                txtOfflineServerCount.SetResourceReference(TextBlock.TextProperty, "None");
            txtTotalWarningCount.SetResourceReference(TextBlock.TextProperty, "None");
            if (txtProblemServerCount.Visibility == Visibility.Visible)
                txtProblemServerCount.SetResourceReference(TextBlock.TextProperty, "None");
            txtFatalServerCount.SetResourceReference(TextBlock.TextProperty, "None");
            txtErrorServerCount.SetResourceReference(TextBlock.TextProperty, "None");
        }

        private void GetLocalWarningNumber()
        {
            // Without a device id from config, or with a blank one, no request is made and the
            // counts stay "None".
            InitCountValue(false);
            string deviceId;
            if (AiopskitHelper.TryGetAiopskitDeviceIdByConfig(out deviceId) &&
                !string.IsNullOrWhiteSpace(deviceId))
            {
                GetWarningNumber(deviceId);
            }
        }

        /// <summary>
        /// Called with an empty id from LoadNumber(true) and with the configured device id from
        /// GetLocalWarningNumber. The retry handler gets a delegate so each retry builds a new
        /// request with the token current at that time.
        /// </summary>
        private void GetWarningNumber(string deviceId = "")
        {
            InitCountValue(false);
            new AsyncRequestExecuter<ResponseBaseV2>()
                .SetRetryHandler(3, () => AioItmsSrv.GetWarning4scp(ApplicationContext.Current.Token, deviceId))
                .ConfigureRequest(AioItmsSrv.GetWarning4scp(ApplicationContext.Current.Token, deviceId))
                .UseResponseHander(res =>
                {
                    if (res == null)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, $"GetWarning4scp fail!", $"response is empty.");
                        return;
                    }

                    string failReason;
                    // A response that arrives but reports failure is logged with its ErrMsg, and
                    // the placeholders stay.
                    if (!res.CheckSuccessGetErrMsg(out failReason))
                    {
                        LogHelper.ExceptionLog(LOG_NAME, $"GetWarning4scp fail!", res.ErrMsg);
                        return;
                    }

                    IDictionary<string, object> dic;
                    // Missing or null keys leave an empty string, and empty values keep the "None"
                    // placeholder. For example, {"fatalSum":2,"errorSum":5} shows fatal 2 and
                    // error 5 while problem and total stay "None".
                    if (res.TryParseToDic(out dic))
                    {
                        string fatalValue = string.Empty,
                            errorValue = string.Empty,
                            deviceValue = string.Empty,
                            totalValue = string.Empty;

                        object item;
                        if (dic.TryGetValue("fatalSum", out item))
                        {
                            fatalValue = item == null ? "" : item.ToString();
                        }
                        if (dic.TryGetValue("errorSum", out item))
                        {
                            errorValue = item == null ? "" : item.ToString();
                        }
                        if (dic.TryGetValue("deviceSum", out item))
                        {
                            deviceValue = item == null ? "" : item.ToString();
                        }
                        if (dic.TryGetValue("total", out item))
                        {
                            totalValue = item == null ? "" : item.ToString();
                        }

                        // All four values are gathered first so the UI thread is entered once.
                        Dispatcher.Invoke(()=> 
                        {
                            if (!string.IsNullOrWhiteSpace(fatalValue))
                            {
                                txtFatalServerCount.Text = fatalValue;
                            }
                            if (!string.IsNullOrWhiteSpace(errorValue))
                            {
                                txtErrorServerCount.Text = errorValue;
                            }
                            if (!string.IsNullOrWhiteSpace(deviceValue))
                            {
                                txtProblemServerCount.Text = deviceValue;
                            }
                            if (!string.IsNullOrWhiteSpace(totalValue))
                            {
                                txtTotalWarningCount.Text = totalValue;
                            }
                        });
                    }
                })
                .Error(response =>
                {
                    string failReason;
                    if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out failReason))
                    {
                        failReason = response.ErrorMessage;
                    }

                    // Logs the exception, if any, followed by the raw response body.
                    StringBuilder sbError = new StringBuilder();
                    if (response.ErrorException != null)
                    {
                        sbError.Append(response.ErrorException);
                    }
                    sbError.Append(response.Content);
                    LogHelper.ExceptionLog(LOG_NAME, $"GetWarning4scp fail error", sbError.ToString());
                })
                .Execute();
        }

        private void GetOfflineNumber()
        {
            // Resets only the offline count; warning counts are reset by GetWarningNumber.
            txtOfflineServerCount.SetResourceReference(TextBlock.TextProperty, "None");
            new AsyncRequestExecuter<ResponseBaseV2<long>>()
                .SetRetryHandler(3, () => AioItmsSrv.GetDeviceOfflineTotal(ApplicationContext.Current.Token))
                .ConfigureRequest(AioItmsSrv.GetDeviceOfflineTotal(ApplicationContext.Current.Token))
                .UseResponseHander(res =>
                {
                    if(res == null)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, $"GetOfflineNumber fail!", $"response is empty.");
                        return;
                    }

                    string failReason;
                    if (!res.CheckSuccessGetErrMsg(out failReason))
                    {
                        LogHelper.ExceptionLog(LOG_NAME, $"GetOfflineNumber fail!", res.ErrMsg);
                        return;
                    }
                    
                    // Data is a long, so a zero total shows "0" rather than "None".
                    Dispatcher.Invoke(() => { txtOfflineServerCount.Text = res.Data.ToString(); });
                })
                .Error(response =>
                {
                    string failReason;
                    if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out failReason))
                    {
                        failReason = response.ErrorMessage;
                    }

                    StringBuilder sbError = new StringBuilder();
                    if (response.ErrorException != null)
                    {
                        sbError.Append(response.ErrorException);
                    }
                    sbError.Append(response.Content);
                    LogHelper.ExceptionLog(LOG_NAME, $"GetOfflineNumber fail error", sbError.ToString());
                })
                .Execute();
        }

        /// <summary>
        /// Hover highlight: a Border under the pointer gets the shared image brush; other senders
        /// are ignored.
        /// </summary>
        private void Image_MouseMove(object sender, MouseEventArgs e)
        {
            var border = sender as Border;
            if (border == null)
                return;

            border.Background = _rightBottonBorderFocusBackground;
        }
        private void Image_MouseLeave(object sender, MouseEventArgs e)
        {
            var border = sender as Border;
            if (border == null)
                return;

            // Clearing to null drops the highlight entirely rather than restoring an earlier
            // background.
            border.Background = null;
        }

        /// <summary>
        /// Static fields initialize in textual order, so the image must stay above the brush that
        /// wraps it; both are shared by all page instances.
        /// </summary>
        private static BitmapImage _borderImage = new BitmapImage(new Uri("pack://application:,,,/LANTAVO.Desktop.Resource;component/Images/button_selected_big.png", UriKind.RelativeOrAbsolute));
        private static ImageBrush _rightBottonBorderFocusBackground = new ImageBrush(_borderImage);

        /// <summary>
        /// Opens the Ops download-center route in the default handler and records an operation log.
        /// The service code is empty when no customer basic info is loaded.
        /// </summary>
        private void txbDownloadTrial_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var customerBasicInfo = ApplicationContext.Current.CustomerBasicInfo;
            string serviceCode = string.Empty;
            if (customerBasicInfo != null)
            {
                serviceCode = customerBasicInfo.CustomerServiceCode;
            }

            string url = GetOpsUrl("/download-center/service-cloud");

            var logContent = string.Join(" ", $"SCP serviceCode", serviceCode, " to Ops download-center page.");
            Process.Start(url);

            RecordLogWriteHelper.AddOperationLog(logContent, OperateType.进入OPS.ToString("G"), LOG_NAME); 
        }

        /// <summary>
        /// Result is OpsURL + "/#/login?token=" + token + "&amp;routerLink=" + route; for route
        /// "home" it ends in "&amp;routerLink=home". Both parts are appended as given.
        /// </summary>
        private string GetOpsUrl(string routerLink)
        {
            StringBuilder sbUrl = new StringBuilder(ApplicationParameter.OpsURL);
            sbUrl.Append("/#/login?token=");
            sbUrl.Append(ApplicationContext.Current.Token);
            sbUrl.Append("&routerLink=");
            sbUrl.Append(routerLink);
            return sbUrl.ToString();
        }

        private void bdrOps_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Same flow as the download link, but routed to the Ops home page.
            var customerBasicInfo = ApplicationContext.Current.CustomerBasicInfo;
            string serviceCode = string.Empty;
            if (customerBasicInfo != null)
            {
                serviceCode = customerBasicInfo.CustomerServiceCode;
            }

            string url = GetOpsUrl("home");

            var logContent = string.Join(" ", $"SCP serviceCode", serviceCode, " to Ops home page.");
            Process.Start(url);

            RecordLogWriteHelper.AddOperationLog(logContent, OperateType.进入OPS.ToString("G"), LOG_NAME);
        }

        private void bdrRemoteControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Creates the window only when none is open. Setting Normal afterwards restores it if
            // it was minimized.
            var remoteDeviceListWin = RemoteDeviceListWin ?? (RemoteDeviceListWin = CreateRemoteDeviceListWin());
            remoteDeviceListWin.Show();
            remoteDeviceListWin.WindowState = WindowState.Normal;
        }

        private RemoteDeviceListWindow CreateRemoteDeviceListWin()
        {
            // The owner is the window hosting this page. Clearing the field on Closed is required
            // because WPF cannot show a closed window again.
            var win = new RemoteDeviceListWindow { Owner = Window.GetWindow(this) };
            win.Closed += (s, e) => { RemoteDeviceListWin = null; };
            return win;
        }

        private void txbAiopskitComponent_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Attached in Initial only when the component service was reported Running.
            Process.Start(ApplicationParameter.AiopskitUrl);
        }
        #endregion
    }
}
