/*
 * Runs a login dialog that signs the user in against one of two authorization services, chosen by
 * ApplicationContext.Current.IsCNArea, and then saves the session to the per-user shell config.
 * The constructors create the services, size the layout for the current language and prefill the
 * account, and the password when it is remembered, from the saved config. DoLogin sends an
 * authorize request through AsyncRequestExecuter, synchronously when switching users and
 * asynchronously otherwise. For the CN area, ESCloudAuthorizeResponseHandler maps the reply code
 * to a message and finishes the login itself. For other areas, EServiceAuthorizeResponseHandler
 * caches profile values in Application.Current.Properties, then sends AuthorizeNewLock, and
 * AuthorizeResponseHandler finishes the login. Both finishing paths call InitLoginUserInfo, write
 * the config under the user id, subscribe chat, record the login, raise LoggedIn and close the
 * window.
 */
using log4net;
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Enums;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.Domain.Model;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Authentication;
using LANTAVO.Desktop.Shell.Account.AccountVerify;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;


namespace LANTAVO.Desktop.Shell.Account.ESCloud
{
    /// <summary>
    /// ESCloudLoginWindow.xaml 的互動邏輯
    /// </summary>
    public partial class ESCloudLoginWindow : WindowBase
    {
        /// <summary>
        /// Log category passed to every LogHelper.ExceptionLog call in this window, so all login
        /// failures are grouped under one name.
        /// </summary>
        private const string LOG_NAME = "ESCloudLogin";

        public EventHandler<EventArgs> TWESCloudLogin;
        /// <summary>
        /// ESCloud帳號檢核服務
        /// </summary>
        private IESCloudAuthorizeService _escloudAuthorizeService;
        /// <summary>
        /// ESCloud E-Service帳號檢核服務
        /// </summary>
        private IEServiceAuthorizeService _eserviceAuthorizeService;

        /// <summary>
        /// 是否為端內切換用戶
        /// </summary>
        private bool _isSwitchUser;
        /// <summary>
        /// When true, DoLogin and the follow-up AuthorizeNewLock request block through ExecuteSynch
        /// instead of running in the background, and AuthorizeResponseHandler skips the
        /// long-time-not-login verification. It is set from outside before DoLogin is called.
        /// </summary>
        public bool IsSwitchUser
        {
            get { return _isSwitchUser; }
            set { _isSwitchUser = value; }
        }

        /// <summary>
        /// SCP設定檔服務
        /// </summary>
        private IShellConfigService _shellConfigSrv;
        /// <summary>
        /// Created on first use and then reused, so every Read and Write in this window goes
        /// through one ShellConfigService instance.
        /// </summary>
        private IShellConfigService ShellConfigSrv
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

        private OpenBrowser _openBrowser;
        /// <summary>
        /// Created on first use and used only by OpenUrl to open the policy pages.
        /// </summary>
        private OpenBrowser OpenBrowser
        {
            get
            {
                if (_openBrowser == null)
                {
                    _openBrowser = new OpenBrowser();
                }
                return _openBrowser;
            }
        }

        /// <summary>
        /// Backing field for ParentWindow, filled once by Window.GetWindow and then reused when
        /// subscribing chat.
        /// </summary>
        private Window _parentWindow;
        //緩存使用者名稱
        private string loginId = null;
        /// <summary>
        /// Filled only by isLongTimeNotLoginCheck from the reply Data of code "32", and passed to
        /// AccountVerifyWindow. It is reset to empty at the start of each check so an earlier value
        /// is not reused.
        /// </summary>
        private string _longTimeNotLoginEmail = "";
        /// <summary>
        /// Service code loaded from the saved config. The E-Service path sends it in the
        /// AuthorizeNewLock request, and it stays null when the config has none.
        /// </summary>
        private string _serviceCode = null;
        /// <summary>
        /// Access token from the previous successful login. It is loaded from config and sent with
        /// EServiceAuthorizeLock.
        /// </summary>
        private string _accessToken = null;
        private string _esCloudUserName = null;

        /// <summary>
        /// Snapshots of the two check boxes taken in DoLogin. The response handlers write these
        /// values to config, so changing a box after login starts has no effect.
        /// </summary>
        private bool _isAutoLogin = false;
        private bool _isRememberPwd = false;

        /// <summary>
        /// Init must run first because it calls InitializeComponent, which creates the controls
        /// that LoadDispalyLocation and LoadConfigInfo set.
        /// </summary>
        public ESCloudLoginWindow()
        {
            Init();
            LoadDispalyLocation();
            LoadConfigInfo();
        }

        /// <summary>
        /// Same order as the default constructor, but the config passed in is used to prefill the
        /// fields, so the config file is not read here.
        /// </summary>
        public ESCloudLoginWindow(ShellConfig shellConfig)
        {
            Init();
            LoadDispalyLocation();
            LoadConfigInfo(shellConfig);
        }

        /// <summary>
        /// 初始化服務
        /// </summary>
        private void Init()
        {
            _escloudAuthorizeService = new ESCloudAuthorizeService();
            _eserviceAuthorizeService = new EServiceAuthorizeService();
            InitializeComponent();
        }

        /// <summary>
        /// Changes the account label and the layout sizes from the area and the language. An empty
        /// or whitespace language takes the Chinese layout in the else branch, the same as "zh-CN"
        /// or "zh-TW".
        /// </summary>
        private void LoadDispalyLocation()
        {
            //判斷當前地區是否CN，如果不是，帳號標籤改為郵箱
            if (!ApplicationContext.Current.IsCNArea)
            {
                // The resource string replaces the label only when it is found, because
                // TryFindResource returns null for a missing key.
                tbAccount.Text = TryFindResource("AccountEmail") as string;
            }

            //當前語系非簡繁體的加長一行地址欄位的高度
            String strLan = ApplicationContext.Current.Language;
            // For example, "en-US" takes the first branch: the window height is 330, the input
            // fields are narrower, the check boxes are stacked and the register label is
            // collapsed.
            if (!string.IsNullOrWhiteSpace(strLan)
                            && !"zh-CN".Equals(strLan)
                            && !"zh-TW".Equals(strLan))
            {
                this.Height = 330;
                txtLoginId.Width = 195;
                txtLoginIdWatermark.Width = 190;
                txtPwd.Width = 195;
                txtPwdWatermark.Width = 190;
                gridchb.Height = 40;
                gridchb.Margin = new Thickness(115, 0, 0, 5);
                chbAutoLogin.Margin = new Thickness(0, 0, 0, 0);
                chbRememberPwd.Margin = new Thickness(0, 20, 0, 0);
                chbRememberPwd.HorizontalAlignment = HorizontalAlignment.Left;

                labRegister.Visibility = Visibility.Collapsed;
                tbkRegister.Margin = new Thickness(0, 0, 0, 0);

                spPolic.Orientation = System.Windows.Controls.Orientation.Vertical;
            }
            else
            {
                // Chinese layout: the window is 10 units shorter, the input fields are 20 units
                // wider, the check boxes sit side by side and the register label is shown.
                this.Height = 320;
                txtLoginId.Width = 215;
                txtLoginIdWatermark.Width = 210;
                txtPwd.Width = 215;
                txtPwdWatermark.Width = 210;
                gridchb.Height = 30;
                gridchb.Margin = new Thickness(78, 0, 0, 5);
                chbAutoLogin.Margin = new Thickness(18, 0, 0, 10);
                chbRememberPwd.Margin = new Thickness(0, 0, 32, 10);
                chbRememberPwd.HorizontalAlignment = HorizontalAlignment.Right;

                labRegister.Visibility = Visibility.Visible;
                tbkRegister.Margin = new Thickness(10, 0, 0, 0);

                spPolic.Orientation = System.Windows.Controls.Orientation.Horizontal;
            }
        }

        /// <summary>
        /// Prefills the dialog from the saved config and keeps the saved token and service code for
        /// the next request. The CN area uses UserName and EsCloudUserPwd, and other areas use
        /// EServiceUserName and EServiceUserPwd, matching the fields each success path writes.
        /// </summary>
        private void LoadConfigInfo(ShellConfig shellConfig = null)
        {
            // With no config passed in, the default Read() is used, which reads without a user id.
            if (shellConfig == null)
            {
                shellConfig = ShellConfigSrv.Read();
            }

            // Other areas also show the forgot-password panel. In the CN area the panel keeps the
            // visibility set in the markup.
            if (ApplicationContext.Current.IsCNArea)
            {
                if (shellConfig.UserName != null)
                {
                    txtLoginId.Text = shellConfig.UserName;
                }
            }
            else
            {
                spForgotPwd.Visibility = Visibility.Visible;
                if (shellConfig.EServiceUserName != null)
                {
                    txtLoginId.Text = shellConfig.EServiceUserName;
                }
            }

            // A config that has never stored IsRemember defaults to remembering the password, but
            // there is no saved password to fill in yet.
            if (shellConfig.IsRemember == null)
            {
                chbRememberPwd.IsChecked = true;
                _isRememberPwd = true;
            }
            else if ((bool)shellConfig.IsRemember)
            {
                chbRememberPwd.IsChecked = true;
                _isRememberPwd = true;
                // The stored password is decrypted with DESEncrypt, the counterpart of the Encrypt
                // call in the success paths. The watermark is hidden so it does not overlap the
                // filled password box.
                if (ApplicationContext.Current.IsCNArea)
                {
                    if (shellConfig.EsCloudUserPwd != null)
                    {
                        txtPwdWatermark.Visibility = Visibility.Collapsed;
                        txtPwd.Password = SCP.Encryption.DESEncrypt.Decrypt(shellConfig.EsCloudUserPwd);
                    }
                }
                else
                {
                    if (shellConfig.EServiceUserPwd != null)
                    {
                        txtPwdWatermark.Visibility = Visibility.Collapsed;
                        txtPwd.Password = SCP.Encryption.DESEncrypt.Decrypt(shellConfig.EServiceUserPwd);
                    }
                }
            }
            else
            {
                // An explicit false unchecks the box and leaves the password empty, even when a
                // stored password exists.
                chbRememberPwd.IsChecked = false;
                _isRememberPwd = false;
            }

            //得到之前登錄成功的accessToken
            if (shellConfig.AccessToken != null)
            {
                // Kept for EServiceAuthorizeLock, which sends the previous token. A null in the
                // config leaves the field null.
                _accessToken = shellConfig.AccessToken;
            }
            if (shellConfig.ServiceCode != null)
            {
                _serviceCode = shellConfig.ServiceCode;
            }
        }

        /// <summary>
        /// 得到父窗口，用於初始化聊天窗口
        /// </summary>
        private Window ParentWindow
        {
            get
            {
                if (_parentWindow == null)
                {
                    // The lookup runs through Dispatcher.Invoke so it executes on the window's
                    // thread whatever thread reads the property, and the result is cached after
                    // the first read.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        _parentWindow = Window.GetWindow(this);
                    }));
                }
                return _parentWindow;
            }
        }

        /// <summary>
        /// 點擊登入事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnLogin_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            DoLogin();
        }

        /// <summary>
        /// 處理登錄的過程
        /// </summary>
        public void DoLogin()
        {
            // The spinner is created before validation, but it is only handed to the executer when
            // validation passes.
            LANTAVO.Desktop.WPF.Utility.Spinner spinner = new LANTAVO.Desktop.WPF.Utility.Spinner();
            spinner.Owner = this;
            loginId = this.txtLoginId.Text;
            // A blank account stops here with an error box, so no request is sent and the fields
            // keep their values.
            if (string.IsNullOrWhiteSpace(loginId))
            {
                ScpMessageBox.Show(this, TryFindResource("UserNameNotNull") as string,
                    MessageBoxImage.Error);
                return;
            }
            // The trimmed id is stored in loginId and _esCloudUserName, and the response handlers
            // later read both. Surrounding spaces are therefore never sent or saved.
            loginId = loginId.Trim();
            _esCloudUserName = loginId;
            _isAutoLogin = chbAutoLogin.IsChecked == true;
            _isRememberPwd = chbRememberPwd.IsChecked == true;

            //判斷是否為端內切換用戶，如果是，同步調用登入介面
            if (ApplicationContext.Current.IsCNArea)
            {
                // CN-area request: AuthorizeLock is called with empty strings as its first and
                // last arguments. The reply goes to ESCloudAuthorizeResponseHandler, and transport
                // errors go to the AuthorizeResponse overload of RequestErrorHandler.
                var executer = new LANTAVO.Desktop.WPF.Utility.AsyncRequestExecuter<AuthorizeResponse>()
                        .UseSpinner(spinner)
                        .ConfigureRequest(_escloudAuthorizeService.AuthorizeLock("", loginId, txtPwd.Password, ""))
                        .UseResponseHander(ESCloudAuthorizeResponseHandler)
                        .Error(RequestErrorHandler);
                // When switching users, ExecuteSynch(true) blocks until the handler has run.
                // Otherwise Execute returns at once and the handler runs when the reply arrives.
                if (_isSwitchUser)
                {
                    executer.ExecuteSynch(true);
                }
                else
                {
                    executer.Execute();
                }
            }
            else
            {
                // Request for other areas: it sends the account, the typed password and the access
                // token saved from the last login. The EServiceAuthorizeResponse overload of
                // RequestErrorHandler handles transport errors.
                var executer = new LANTAVO.Desktop.WPF.Utility.AsyncRequestExecuter<EServiceAuthorizeResponse>()
                        .UseSpinner(spinner)
                        .ConfigureRequest(_eserviceAuthorizeService.EServiceAuthorizeLock(loginId, txtPwd.Password, _accessToken))
                        .UseResponseHander(EServiceAuthorizeResponseHandler)
                        .Error(RequestErrorHandler);
                if (_isSwitchUser)
                {
                    executer.ExecuteSynch(true);
                }
                else
                {
                    executer.Execute();
                }
            }
        }

        /// <summary>
        /// e-service回調
        /// </summary>
        /// <param name="response"></param>
        private void EServiceAuthorizeResponseHandler(EServiceAuthorizeResponse response)
        {
            // The branches below choose the text, icon and title of the message, whether to show
            // it, and whether to go on to the second request. The specific code checks come before
            // the ResponseCode table lookup.
            string errorMsg = string.Empty;
            ResponseCode responseCode;

            //是否需要彈出窗體提示
            bool isNeedShowMessage = false;
            //是否繼續執行登入動作
            bool isContinue = true;
            MessageBoxImage msgImage = MessageBoxImage.Error;
            string title = TryFindResource("ErrorTitle") as string;

            // A null reply is reported as a connection error and stops the login.
            if (response == null)//統一錯誤碼
            {
                errorMsg = TryFindResource("ConnectError") as string;
                isNeedShowMessage = true;
                isContinue = false;
            }
            else if (response.Code == "1")
            {
                errorMsg = TryFindResource("EServiceAuthorizeError1") as string;
                isNeedShowMessage = true;
                isContinue = false;
            }
            else if (response.Code == "2")
            {
                errorMsg = TryFindResource("EServiceAuthorizeError2") as string;
                isNeedShowMessage = true;
                isContinue = false;
            }
            else if (response.Code == "3")
            {
                errorMsg = TryFindResource("ConnectError2") as string;
                isNeedShowMessage = true;
                // Code "3" also writes the server's ErrMsg to the log next to the localized text.
                if (response != null)
                {
                    LogHelper.ExceptionLog(LOG_NAME, errorMsg, response.ErrMsg);
                }
                isContinue = false;
            }
            else if (response.Code == "28")
            {
                string countString = response.Data;
                // Codes "28" to "30" put the count from response.Data between two resource
                // strings. For example, if Data is "5", the text is the first resource, then "5",
                // then the second. Code "28" switches to the other prefix resource when
                // RegexUtil.IsZentelixEmail matches the login id.
                errorMsg = TryFindResource("UserLoginTryMaxCount") + countString + TryFindResource("UserLoginTryMaxCount02");
                if (RegexUtil.IsZentelixEmail(loginId))
                {
                    errorMsg = TryFindResource("UserAdLoginTryMaxCount") + countString + TryFindResource("UserLoginTryMaxCount02");
                }
                isNeedShowMessage = true;
                isContinue = false;
            }
            else if (response.Code == "29")
            {
                string errorTryCount = response.Data;
                errorMsg = TryFindResource("UserLoginErrorTryCount") + errorTryCount + TryFindResource("times");
                isNeedShowMessage = true;
                isContinue = false;
            }
            else if (response.Code == "30")
            {
                string errorTryCount = response.Data;
                errorMsg = TryFindResource("UserADLoginErrorTryCount") + errorTryCount + TryFindResource("times");
                isNeedShowMessage = true;
                isContinue = false;
            }
            else if (ResponseCode.TryFindResponseCode(response.Code, out responseCode))
            {
                // A code found in the ResponseCode table takes its title, icon, show flag and
                // continue flag from the table entry instead of the defaults set above.
                title = responseCode.Title;
                msgImage = responseCode.MsgImage;

                string data = response.Data;
                // A SUCCESS code that carries Data switches to the duplicate-login warning.
                // HaveOtherDataInfo later fills that warning's format text with the other
                // logged-in devices.
                if (response.Code == ResponseCode.SUCCESS.ToString() && !string.IsNullOrWhiteSpace(data))
                {
                    errorMsg = ResponseCode.USERDUPLICATELOGIN_WARNING.Msg;
                    title = ResponseCode.USERDUPLICATELOGIN_WARNING.Title;
                    msgImage = ResponseCode.USERDUPLICATELOGIN_WARNING.MsgImage;
                }
                else
                {
                    errorMsg = responseCode.Msg;
                }
                isNeedShowMessage = responseCode.NeedShowMessage;
                // Even when the table entry does not ask for a message, one is shown if Data lists
                // other logged-in devices. HaveOtherDataInfo also formats errorMsg in place.
                isNeedShowMessage |= HaveOtherDataInfo(data, ref errorMsg);
                isContinue = responseCode.IsContinue;
            }
            // The show and stop checks apply only when a message text exists. A code with an empty
            // message goes on to the profile caching below.
            if (!string.IsNullOrWhiteSpace(errorMsg))
            {//需要顯示訊息
                if (isNeedShowMessage)
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        ScpMessageBox.Show(errorMsg, title, ScpMessageButtonType.Ok, msgImage);
                    }));
                }
                // A stop after a shown message ends the attempt here, so the profile is not cached
                // and the second request is not sent.
                if (!isContinue)
                {
                    return;
                }
            }

            // Reaching here means the first step was accepted. The reply's login profile is copied
            // into Application.Current.Properties for other windows to read.
            var eServiceLoginResponse = response.EServiceLoginResponse;
            var email = eServiceLoginResponse.email;
            //緩存e-service帳號
            if (Application.Current.Properties.Contains("eServiceUserName"))
            {
                // Each key is removed before Add because Add rejects a key that is already
                // present, which would happen on a second login in the same process.
                Application.Current.Properties.Remove("eServiceUserName");
            }
            // The cached user name is the trimmed login id, not a value from the reply.
            Application.Current.Properties.Add("eServiceUserName", _esCloudUserName);

            var customerId = eServiceLoginResponse.customer_id;
            //緩存e-service的服務代碼
            if (Application.Current.Properties.Contains("serviceCode"))
            {
                Application.Current.Properties.Remove("serviceCode");
            }
            // The customer_id from the reply is cached under "serviceCode". The request below
            // still sends _serviceCode, which was loaded from config.
            Application.Current.Properties.Add("serviceCode", customerId);

            if (Application.Current.Properties.Contains("eservicenickname"))
            {
                Application.Current.Properties.Remove("eservicenickname");
            }
            Application.Current.Properties.Add("eservicenickname", eServiceLoginResponse.name);

            if (Application.Current.Properties.Contains("eservicephone"))
            {
                Application.Current.Properties.Remove("eservicephone");
            }
            Application.Current.Properties.Add("eservicephone", eServiceLoginResponse.phone);

            if (Application.Current.Properties.Contains("eservicemail"))
            {
                Application.Current.Properties.Remove("eservicemail");
            }
            Application.Current.Properties.Add("eservicemail", email);

            if (Application.Current.Properties.Contains("eservicelanguage"))
            {
                Application.Current.Properties.Remove("eservicelanguage");
            }
            Application.Current.Properties.Add("eservicelanguage", eServiceLoginResponse.language);

            if (Application.Current.Properties.Contains("eservicepassword"))
            {
                Application.Current.Properties.Remove("eservicepassword");
            }
            // The typed password is cached Base64-encoded through Base64Helper.
            Application.Current.Properties.Add("eservicepassword", Base64Helper.EncodeBase64(txtPwd.Password));

            // Second step: AuthorizeNewLock with the same id and password.
            // AuthorizeResponseHandler finishes the login, and a user switch again waits for the
            // result.
            if (_isSwitchUser)
            {
                new LANTAVO.Desktop.WPF.Utility.AsyncRequestExecuter<AuthorizeResponse>()
                            .ConfigureRequest(_eserviceAuthorizeService.AuthorizeNewLock("", loginId, _serviceCode, txtPwd.Password))
                            .UseResponseHander(AuthorizeResponseHandler)
                            .Error(RequestErrorHandler)
                            .ExecuteSynch(true);
            }
            else
            {
                new LANTAVO.Desktop.WPF.Utility.AsyncRequestExecuter<AuthorizeResponse>()
                            .ConfigureRequest(_eserviceAuthorizeService.AuthorizeNewLock("", loginId, _serviceCode, txtPwd.Password))
                            .UseResponseHander(AuthorizeResponseHandler)
                            .Error(RequestErrorHandler)
                            .Execute();
            }
        }

        /// <summary>
        /// 端內登入應答
        /// </summary>
        /// <param name="response"></param>
        private void AuthorizeResponseHandler(AuthorizeResponse response)
        {
            // A null reply logs the current stack trace, shows the generic login-failed box and
            // saves nothing.
            if (response == null)
            {
                LogHelper.ExceptionLog(LOG_NAME, "response is empty.", new System.Diagnostics.StackTrace().ToString());
                Dispatcher.Invoke(new Action(() =>
                {
                    ScpMessageBox.Show(TryFindResource("LoginFailed") as string, MessageBoxImage.Error);
                }));
                return;
            }

            string message = string.Empty;
            ResponseCode responseCode;
            bool isContinue = true;
            string code = response.Code;
            string data = response.Data;
            string responseErrMsg = response.ErrMsg;
            // isSuccess and isContinue together decide whether the save block at the end runs.
            // Every error branch below sets both to false.
            bool isSuccess = code == ResponseCode.SUCCESS.ToString();

            //需要完善資料，跳轉註冊介面
            if (code == "10")
            {
                // Code "10" waits 1.5 seconds on the calling thread, then hides this window and
                // opens the registration window as a modal dialog with "isPerfectMessage" set to
                // "True". This window closes when that dialog returns, and no login is saved.
                Thread.Sleep(1500);
                Dispatcher.Invoke(new Action(() =>
                {
                    this.Hide();
                    if (Application.Current.Properties.Contains("isPerfectMessage"))
                    {
                        Application.Current.Properties.Remove("isPerfectMessage");
                    }
                    Application.Current.Properties.Add("isPerfectMessage", "True");
                    var registerWindow = new ESCloudUserRegisterWindow();
                    registerWindow.Owner = Window.GetWindow(this);
                    registerWindow.ShowDialog();
                    this.Close();
                }));
                return;
            }

            // The table lookup is checked before the "E" prefix and before codes 28, 29 and 30, so
            // a code found in the table is always handled here.
            if (ResponseCode.TryFindResponseCode(code, out responseCode))
            {
                string title = responseCode.Title;
                var msgImage = responseCode.MsgImage;
                if (isSuccess && !string.IsNullOrWhiteSpace(data))
                {
                    message = ResponseCode.USERDUPLICATELOGIN_WARNING.Msg;
                    title = ResponseCode.USERDUPLICATELOGIN_WARNING.Title;
                    msgImage = ResponseCode.USERDUPLICATELOGIN_WARNING.MsgImage;
                }
                else
                {
                    message = responseCode.Msg;
                }
                // The single | makes sure HaveOtherDataInfo always runs, so the duplicate-login
                // message gets its device list even when the table already asks for a message.
                if (responseCode.NeedShowMessage | HaveOtherDataInfo(data, ref message))
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        ScpMessageBox.Show(message, title, ScpMessageButtonType.Ok, msgImage);
                    }));
                }
                // A table code that allows continuing keeps isContinue true and falls through to
                // the save block, even when it is not SUCCESS.
                isContinue = responseCode.IsContinue;
                if (!isContinue)
                {
                    return;
                }
            }
            else if (code.StartsWith("E"))
            {
                // A code starting with "E" shows the server's own ErrMsg text rather than a
                // localized resource.
                isContinue = false;
                isSuccess = false;
                Dispatcher.Invoke(new Action(() =>
                {
                    ScpMessageBox.Show(responseErrMsg, MessageBoxImage.Error);
                }));
            }
            else if (code == "28")
            {
                string errorMsg = TryFindResource("UserLoginTryMaxCount") + data + TryFindResource("UserLoginTryMaxCount02");
                if (RegexUtil.IsZentelixEmail(loginId))
                {
                    errorMsg = TryFindResource("UserAdLoginTryMaxCount") + data + TryFindResource("UserLoginTryMaxCount02");
                }
                isContinue = false;
                isSuccess = false;
                Dispatcher.Invoke(new Action(() =>
                {
                    ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
                }));
            }
            else if (code == "29")
            {
                string errorMsg = TryFindResource("UserLoginErrorTryCount") + data + TryFindResource("times");
                isContinue = false;
                isSuccess = false;
                Dispatcher.Invoke(new Action(() =>
                {
                    ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
                }));
            }
            else if (code == "30")
            {
                string errorMsg = TryFindResource("UserADLoginErrorTryCount") + data + TryFindResource("times");
                isContinue = false;
                isSuccess = false;
                Dispatcher.Invoke(new Action(() =>
                {
                    ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
                }));
            }
            else
            {
                // Any code not matched above is logged with the server's error text, and the user
                // sees only the generic login-failed message.
                isContinue = false;
                isSuccess = false;
                LogHelper.ExceptionLog(LOG_NAME, "Login fail, code is " + code, responseErrMsg);
                Dispatcher.Invoke(new Action(() =>
                {
                    ScpMessageBox.Show(TryFindResource("LoginFailed") as string, MessageBoxImage.Error);
                }));
            }

            // Saves the login. Errors have returned early or cleared both flags, so only accepted
            // codes reach this block.
            if (isSuccess || isContinue)
            {
                IDictionary properties = Application.Current.Properties;
                string userId = response.UserId;
                //長時間未登入需先驗證帳號
                if (!_isSwitchUser && isLongTimeNotLoginCheck())
                {
                    // The verification dialog runs through Dispatcher.Invoke, so this thread waits
                    // for it. Cancelling it, or any result other than true, ends the login before
                    // anything is saved.
                    bool isVerifySuccess = false;
                    Dispatcher.Invoke(new Action(() =>
                    {
                        var accountVerifyWindow = new AccountVerifyWindow(loginId, _longTimeNotLoginEmail);
                        accountVerifyWindow.SizeToContent = SizeToContent.Height;
                        if (accountVerifyWindow.ShowDialog() == true)
                        {
                            isVerifySuccess = true;
                        }
                    }));
                    if (!isVerifySuccess)
                    {
                        return;
                    }
                }
                // The "isFirstRegister" flag triggers one background IAM check, and it is removed
                // so later logins skip the check.
                if (properties.Contains("isFirstRegister"))
                {
                    IamCheckApi(userId);
                    properties.Remove("isFirstRegister");
                }
                string accessToken = response.AccessToken;
                var eid = response.Eid;
                var sid = response.Sid;
                IShellConfigService shellService = ShellConfigSrv;
                // The default config is read before the user-specific one so that its
                // IsHideWhenClosed and IsRemember values can fill gaps in a user config that lacks
                // them.
                ShellConfig oldConfig = shellService.Read();
                var isHideWhenClosedOld = oldConfig.IsHideWhenClosed;
                var isRememberOld = oldConfig.IsRemember;//取出記住密碼原始的設定
                // The session is set from the reply before the config is built. AccessToken,
                // UserBasicInfo and CustomerBasicInfo are then read from ApplicationContext, not
                // from the reply.
                Commands.CommandBase commandBase = new Commands.CommandBase();
                commandBase.InitLoginUserInfo(EnumUserType.EService, accessToken, userId, response.CustomerCode, eid, sid);
                // Reads the config stored under this user id. The fields below overwrite it, and
                // it is written back under the same id.
                ShellConfig shellConfig = shellService.Read(userId);
                shellConfig.EServiceUserName = loginId;
                ApplicationContext context = ApplicationContext.Current;
                shellConfig.AccessToken = context.AccessToken;
                shellConfig.IsAutoLogin = _isAutoLogin;
                shellConfig.UserType = EnumUserType.EService.ToString();
                shellConfig.IsRemember = _isRememberPwd;
                // The password is stored encrypted only when the remember box was checked.
                // Otherwise any earlier stored password is cleared.
                if ((bool)shellConfig.IsRemember)
                {
                    shellConfig.EServiceUserPwd = SCP.Encryption.DESEncrypt.Encrypt(txtPwd.Password);
                }
                else
                {
                    shellConfig.EServiceUserPwd = null;
                }
                // The other login type's account and password are cleared, so the config holds
                // credentials for the last type used only. LoadConfigInfo then reads whichever
                // pair matches the area.
                shellConfig.UserName = null;
                shellConfig.EsCloudUserPwd = null;
                UserBasicInfo userBasicInfo = context.UserBasicInfo;
                if (userBasicInfo != null)
                {
                    shellConfig.NickName = userBasicInfo.NickName;
                    shellConfig.Telephone = userBasicInfo.Cellphone;
                    shellConfig.Email = userBasicInfo.Mail;
                }
                // When the context has customer info, its service code is used. Without it, the
                // previous ServiceCode in the user config is kept.
                CustomerBasicInfo customerBasicInfo = context.CustomerBasicInfo;
                if (customerBasicInfo != null)
                {
                    shellConfig.ServiceCode = customerBasicInfo.CustomerServiceCode;
                }
                shellConfig.Eid = eid;
                shellConfig.Sid = sid;
                shellConfig.LastLoginUserId = userId;
                string connectArea = shellConfig.ConnectArea;
                // An empty connect area is filled once from the install registry value, and an
                // empty string is stored if the value cannot be read. A saved value is never
                // replaced.
                if (string.IsNullOrWhiteSpace(connectArea))
                {
                    shellConfig.ConnectArea = connectArea = GetInstallInfo("InstallArea");
                }
                // The language is set only when missing, using the current thread culture name,
                // for example "en-US".
                if (string.IsNullOrWhiteSpace(shellConfig.Language))
                {
                    shellConfig.Language = System.Threading.Thread.CurrentThread.CurrentCulture.Name;
                }
                shellConfig.ServiceRegion = context.ServiceRegion;
                // The user config keeps its own IsHideWhenClosed and falls back to the value from
                // the default config only when it has none.
                if (shellConfig.IsHideWhenClosed == null)
                {
                    shellConfig.IsHideWhenClosed = isHideWhenClosedOld;
                }
                if (shellConfig.IsRemember == null)
                {
                    shellConfig.IsRemember = isRememberOld;
                }
                // The config is written before the context and session change and before LoggedIn
                // is raised, so listeners reading the config see this login.
                shellService.Write(shellConfig, userId);
                context.LastLoginUserId = userId;
                UserSession.Current.LastLoginUserId = userId;
                //聊天訂閱
                SubscribeManager.SubscribeChat(ParentWindow, "scp_session");
                // The login record is tied to the user id and this device's DeviceId, the same id
                // HaveOtherDataInfo uses to leave this machine out of the device list.
                LoginLogoutRecordManager.Instance.AddLoginRecord(userId, context.DeviceId);
                context.RaiseLoggedIn();
                Dispatcher.Invoke(new Action(() =>
                {
                    Close();
                }));
            }
        }

        /// <summary>
        /// IAM帳號檢核
        /// </summary>
        /// <param name="userId"></param>
        private void IamCheckApi(string userId)
        {
            // Starts a background request and does not wait for it. A successful reply is ignored,
            // and failures are only logged, so the login never depends on this check.
            IEServiceAuthorizeService eServiceAuthorizeService = new EServiceAuthorizeService();
            // Errors are logged with the general error text when ResponseErrorHelper can parse it,
            // and with the exception text otherwise.
            new LANTAVO.Desktop.WPF.Utility.AsyncRequestExecuter<string>()
                        .ConfigureRequest(eServiceAuthorizeService.CheckIamAuthorize(userId))
                        .UseResponseHander(
                (res) =>
                {
                })
                        .Error(
                (response) =>
                {
                    string errMsg;
                    if (ResponseErrorHelper.TryAnalysisGeneralError(
                                response,
                                out errMsg))
                    {
                    }
                    else
                    {
                        errMsg = response.ErrorException?.ToString();
                    }
                    LogHelper.ExceptionLog(LOG_NAME, response.ErrorMessage, errMsg);
                })
                        .Execute();
        }

        /// <summary>
        /// 檢查是否長時間未登入
        /// </summary>
        private bool isLongTimeNotLoginCheck()
        {
            // The request runs synchronously, so the handler has set the local flag and the email
            // before the method returns. Any failure leaves the result false, so the login goes
            // ahead without verification.
            bool isLongTimeNotLogin = false;
            _longTimeNotLoginEmail = "";
            // Called from AuthorizeResponseHandler, so loginId is already the trimmed id from
            // DoLogin.
            new LANTAVO.Desktop.WPF.Utility.AsyncRequestExecuter<AuthorizeResponse>()
                        .ConfigureRequest(_eserviceAuthorizeService.LongTimeNotLoginCheck(loginId))
                        .UseResponseHander(
                (AuthorizeResponse res) =>
                {
                    if (res == null)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "Long time not login check fail, response is empty.", new System.Diagnostics.StackTrace().ToString());
                        return;
                    }
                    string code = res.Code;
                    // Code "0" means no verification is needed. Codes "5", "10", "31" and any
                    // unlisted code are logged and also return false.
                    if (code == "0")
                    {
                        return;
                    }
                    else if (code == "5")
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "Long time not login check fail, code is " + code, res.ErrMsg);
                    }
                    else if (code == "10")
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "Long time not login check fail, code is " + code, res.ErrMsg);
                    }
                    else if (code == "31")
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "Long time not login check fail, code is " + code, res.ErrMsg);
                    }
                    else if (code == "32")
                    {
                        // Only code "32" asks for verification, and its Data is kept as the email
                        // shown by AccountVerifyWindow.
                        isLongTimeNotLogin = true;
                        _longTimeNotLoginEmail = res.Data;
                        return;
                    }
                    else
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "Long time not login check fail, code is " + code, res.ErrMsg);
                    }
                })
                        .Error(
                (response) =>
                {
                    string errMsg;
                    if (ResponseErrorHelper.TryAnalysisGeneralError(
                                response,
                                out errMsg))
                    {
                    }
                    else
                    {
                        errMsg = response.ErrorException?.ToString();
                    }
                    LogHelper.ExceptionLog(LOG_NAME, "Long time not login check fail. " + response.ErrorMessage, errMsg);
                })
                        .SetFinallyHandler(
                () =>
                {
                })
                        .ExecuteSynch(true);
            return isLongTimeNotLogin;
        }

        /// <summary>
        /// Handles transport errors for the first E-Service request. The shown text is the general
        /// error text when it can be parsed, and the raw ErrorMessage otherwise. The overload for
        /// AuthorizeResponse falls back to the exception text instead.
        /// </summary>
        private void RequestErrorHandler(IRestResponse<EServiceAuthorizeResponse> response)
        {
            string errorMsg;
            if (ResponseErrorHelper.TryAnalysisGeneralError(
                        response,
                        out errorMsg))
            {
            }
            else
            {
                errorMsg = response.ErrorMessage;
            }
            LANTAVO.Common.LogHelper.ExceptionLog(LOG_NAME, response.ErrorMessage, errorMsg);
            Dispatcher.Invoke(new Action(() =>
            {
                ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
            }));
        }

        /// <summary>
        /// 取安裝信息
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private string GetInstallInfo(string key)
        {
            // Reads one value under the install key in HKLM and returns it as a string. It returns
            // an empty string when the value is absent, and the catch turns any exception into an
            // empty string as well.
            try
            {
                string regStr = "";
                //判断系统是否为32/64位 获取对应的注册表路径 
                bool is64 = System.Environment.Is64BitOperatingSystem;
                string regpath = @"SOFTWARE\RENBELIX\SCP";
                // On a 64-bit OS the Wow6432Node path is used, which is where Windows keeps keys
                // written by 32-bit installers.
                if (is64)
                {
                    regpath = @"SOFTWARE\Wow6432Node\RENBELIX\SCP";
                }
                //设置 RegistryKey   
                Microsoft.Win32.RegistryKey localMachine = Microsoft.Win32.Registry.LocalMachine;
                // The key is opened read-only, because the second argument is false.
                Microsoft.Win32.RegistryKey rk = localMachine.OpenSubKey(regpath, false);
                //判断注册表中是否有指定Key   
                if (rk != null)
                {
                    if (rk.GetValue(key) != null)
                    {
                        regStr = rk.GetValue(key).ToString();
                    }
                }
                rk.Close();
                localMachine.Close();
                return regStr;
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// ESCloud登入應答
        /// </summary>
        /// <param name="response"></param>
        private void ESCloudAuthorizeResponseHandler(AuthorizeResponse response)
        {
            // CN-area reply handler. A null reply shows an error box, and nothing is saved.
            if (response == null)//統一錯誤碼
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    ScpMessageBox.Show(this, TryFindResource("ESCloudAuthorizeError") as string,
                     MessageBoxImage.Error);
                }));
            }
            else
            {
                string errorMsg = string.Empty;
                string code = response.Code;

                ResponseCode responseCode;

                string data = response.Data;
                // For table codes, the message is built as in the other handlers. The message is
                // also logged before it is shown, and the handler returns when the entry does not
                // allow continuing.
                if (ResponseCode.TryFindResponseCode(code, out responseCode))
                {
                    string title = responseCode.Title;
                    var msgImage = responseCode.MsgImage;
                    if (code == ResponseCode.SUCCESS.ToString() && !string.IsNullOrWhiteSpace(data))
                    {
                        errorMsg = ResponseCode.USERDUPLICATELOGIN_WARNING.Msg;
                        title = ResponseCode.USERDUPLICATELOGIN_WARNING.Title;
                        msgImage = ResponseCode.USERDUPLICATELOGIN_WARNING.MsgImage;
                    }
                    else
                    {
                        errorMsg = responseCode.Msg;
                    }
                    if (responseCode.NeedShowMessage | HaveOtherDataInfo(data, ref errorMsg))
                    {
                        LANTAVO.Common.LogHelper.ExceptionLog(LOG_NAME, errorMsg, response.ErrMsg);
                        Dispatcher.Invoke(new Action(() =>
                        {
                            LANTAVO.Desktop.Components.Core.Control.ScpMessageBox.Show(errorMsg, title, ScpMessageButtonType.Ok, msgImage);
                        }));
                    }
                    if (!responseCode.IsContinue)
                    {
                        return;
                    }
                }
                else if (code == "28")
                {
                    // Codes "28" and "29" build a count message from Data, the same way as the
                    // E-Service handler, then stop.
                    string countString = data;
                    string loginTimeOutMessage = TryFindResource("UserLoginTryMaxCount") + countString + TryFindResource("UserLoginTryMaxCount02");
                    Dispatcher.Invoke(new Action(() =>
                    {
                        LANTAVO.Desktop.Components.Core.Control.ScpMessageBox.Show(loginTimeOutMessage, MessageBoxImage.Error);
                    }));
                    return;
                }
                else if (code == "29")
                {
                    string errorTryCount = data;
                    string postMessage = TryFindResource("UserLoginErrorTryCount") + errorTryCount + TryFindResource("times");
                    Dispatcher.Invoke(new Action(() =>
                    {
                        LANTAVO.Desktop.Components.Core.Control.ScpMessageBox.Show(postMessage, MessageBoxImage.Error);
                    }));
                    return;
                }
                else if (code == "609")
                {
                    // Code "609" shows a fixed error about the account, then stops.
                    errorMsg = TryFindResource("UserAccountIsServiceCode") as string;
                    Dispatcher.Invoke(new Action(() =>
                    {
                        ScpMessageBox.Show(errorMsg,
                                MessageBoxImage.Error);
                    }));
                    return;
                }
                // Any code that reaches this point, including codes that are neither in the table
                // nor listed above, goes on to finish the login.
                var userId = response.UserId;
                //沒有服務代碼時讓使用者重新繫結
                Boolean rebindServiceCode = true;
                // With no service code in the reply, a rebind dialog lets the user enter one. The
                // values returned by the dialog overwrite the reply's ServiceCode and CustomerCode
                // before the session is set.
                if (string.IsNullOrWhiteSpace(response.ServiceCode))
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        RebindServiceCodeWindow rebindServiceCodeWindow = new RebindServiceCodeWindow(response.UserId, loginId);
                        rebindServiceCodeWindow.Owner = Window.GetWindow(this);
                        rebindServiceCodeWindow.ShowDialog();
                        // Only a DialogResult of false cancels. The return here only leaves the
                        // lambda, so the flag below is what ends the handler.
                        if (rebindServiceCodeWindow.DialogResult == false)
                        {
                            rebindServiceCode = false;
                            return;
                        }
                        response.ServiceCode = rebindServiceCodeWindow.ServiceCode;
                        response.CustomerCode = rebindServiceCodeWindow.CustomerCode;
                    }));
                }
                if (!rebindServiceCode)
                {
                    return;
                }
                var eid = response.Eid;
                var sid = response.Sid;
                IShellConfigService shellService = ShellConfigSrv;
                ShellConfig oldConfig = shellService.Read();
                var isHideWhenClosedOld = oldConfig.IsHideWhenClosed;
                var isRememberOld = oldConfig.IsRemember;//取出記住密碼原始的設定
                Commands.CommandBase commandBase = new Commands.CommandBase();
                // The session is set as an ESCloud user from the reply, including any codes filled
                // by the rebind dialog.
                commandBase.InitLoginUserInfo(EnumUserType.ESCloud, response.AccessToken, userId, response.CustomerCode, eid, sid);
                ShellConfig shellConfig = shellService.Read(userId);
                shellConfig.UserName = _esCloudUserName;
                shellConfig.IsRemember = _isRememberPwd;
                if ((bool)shellConfig.IsRemember)
                {
                    shellConfig.EsCloudUserPwd = SCP.Encryption.DESEncrypt.Encrypt(txtPwd.Password);
                }
                else
                {
                    shellConfig.EsCloudUserPwd = null;
                }
                // The E-Service account and password are cleared, the mirror of the E-Service
                // path, so the next start prefills the CN-area fields.
                shellConfig.EServiceUserName = null;
                shellConfig.EServiceUserPwd = null;
                ApplicationContext context = ApplicationContext.Current;
                shellConfig.AccessToken = context.AccessToken;
                shellConfig.IsAutoLogin = _isAutoLogin;
                shellConfig.UserType = EnumUserType.ESCloud.ToString();
                // The reply's service code is stored first. When the context has customer info,
                // the line below replaces it with that value.
                shellConfig.ServiceCode = response.ServiceCode;
                UserBasicInfo userBasicInfo = context.UserBasicInfo;
                if (userBasicInfo != null)
                {
                    shellConfig.NickName = userBasicInfo.NickName;
                    shellConfig.Telephone = userBasicInfo.Cellphone;
                    shellConfig.Email = userBasicInfo.Mail;
                }
                CustomerBasicInfo customerBasicInfo = context.CustomerBasicInfo;
                if (customerBasicInfo != null)
                {
                    shellConfig.ServiceCode = customerBasicInfo.CustomerServiceCode;
                }
                shellConfig.Eid = eid;
                shellConfig.Sid = sid;
                shellConfig.LastLoginUserId = userId;
                string connectArea = shellConfig.ConnectArea;
                if (string.IsNullOrWhiteSpace(connectArea))
                {
                    shellConfig.ConnectArea = connectArea = GetInstallInfo("InstallArea");
                }
                if (string.IsNullOrWhiteSpace(shellConfig.Language))
                {
                    shellConfig.Language = System.Threading.Thread.CurrentThread.CurrentCulture.Name;
                }
                shellConfig.ServiceRegion = context.ServiceRegion;
                if (shellConfig.IsHideWhenClosed == null)
                {
                    shellConfig.IsHideWhenClosed = isHideWhenClosedOld;
                }
                if (shellConfig.IsRemember == null)
                {
                    shellConfig.IsRemember = isRememberOld;
                }
                // Same save order as the E-Service path: the config is written under the user id,
                // then the context and session are updated, chat is subscribed, the login is
                // recorded, LoggedIn is raised and the window closes.
                shellService.Write(shellConfig, userId);
                context.LastLoginUserId = userId;
                UserSession.Current.LastLoginUserId = userId;
                //聊天訂閱
                SubscribeManager.SubscribeChat(ParentWindow, "scp_session");
                LoginLogoutRecordManager.Instance.AddLoginRecord(userId, context.DeviceId);
                context.RaiseLoggedIn();
                Dispatcher.Invoke(new Action(() =>
                {
                    Close();
                }));
            }
        }

        /// <summary>
        /// 其他資訊處理
        /// </summary>
        /// <param name="data">其它用戶已登入資訊</param>
        /// <param name="message">登入後提示訊息</param>
        /// <returns></returns>
        private static bool HaveOtherDataInfo(String data, ref String message)
        {
            // Returns true only when Data parses as OtherResponseData and lists at least one
            // non-blank user other than this device. In that case message is replaced by its
            // format string with the list in place of {0}.
            if (string.IsNullOrWhiteSpace(data))
            {
                return false;
            }
            // A parse failure is logged and treated as no data, so the caller's message stays
            // unformatted.
            OtherResponseData otherResponseData = null;
            try
            {
                otherResponseData = LANTAVO.Common.JsonHelper.DeserializeJsonToObject<OtherResponseData>(data, false);
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, "data descrialize json OtherResponseData fail.", ex);
            }
            if (otherResponseData == null)
            {
                return false;
            }
            List<string> alreadyLoginUsers = otherResponseData.AlreadyLoginUsers;
            // An empty list returns false and leaves the message unchanged.
            if (alreadyLoginUsers.Count <= 0)
            {
                return false;
            }
            //判斷使用者清單否有windows
            StringBuilder sbUsers = new StringBuilder();
            var application = Application.Current;
            string windows = application.TryFindResource("WindowsLoginUser") as string;
            string normal = application.TryFindResource("MechineName") as string;
            // This device's own entry is skipped, so a device that is already logged in does not
            // warn about itself.
            string userMacInfo = ApplicationContext.Current.DeviceId;

            foreach (string item in alreadyLoginUsers)
            {
                if (!string.IsNullOrWhiteSpace(item) && !item.Equals(userMacInfo))
                {
                    sbUsers.Append("「");
                    sbUsers.Append(normal);
                    // Each entry becomes 「 + the machine label + the item with "$" replaced by the
                    // Windows-user label + 」, followed by a comma. For example, items "PC1" and
                    // "PC2" give 「<label>PC1」,「<label>PC2」 once the last comma is removed.
                    sbUsers.Append(item.Replace("$", windows));
                    sbUsers.Append("」,");
                }
            }
            // If every entry was skipped, the builder is empty and the method returns false.
            // Otherwise the trailing comma is removed.
            int length = sbUsers.Length;
            if (length > 0)
            {
                sbUsers.Remove(length - 1, 1);
            }
            else
            {
                return false;
            }
            message = string.Format(message, sbUsers.ToString());
            return true;
        }

        /// <summary>
        /// Handles transport errors for AuthorizeResponse requests. It logs and shows the general
        /// error text, or the exception text when that cannot be parsed.
        /// </summary>
        private void RequestErrorHandler(IRestResponse<AuthorizeResponse> response)
        {
            string errorMsg;
            if (ResponseErrorHelper.TryAnalysisGeneralError(
                        response,
                        out errorMsg))
            {
            }
            else
            {
                errorMsg = response.ErrorException?.ToString();
            }
            LogHelper.ExceptionLog(LOG_NAME, response.ErrorMessage, errorMsg);
            Dispatcher.Invoke(new Action(() =>
            {
                ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
            }));
        }

        /// <summary>
        /// 去掉郵箱輸入之前之後的空格
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtLoginId_LostFocus(object sender, RoutedEventArgs e)
        {
            // Trimming on focus loss means the watermark check and the forgot-password handlers
            // see the value without surrounding spaces.
            txtLoginId.Text = txtLoginId.Text.Trim();
        }

        /// <summary>
        /// 點擊註冊打開註冊介面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRegister_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Hides this window, clears "isPerfectMessage" so the registration window does not get
            // the "True" value set by the code "10" path, and opens registration as a modal
            // dialog. This window closes when the dialog returns.
            this.Hide();
            if (Application.Current.Properties.Contains("isPerfectMessage"))
            {
                Application.Current.Properties.Remove("isPerfectMessage");
            }
            var registerWindow = new ESCloudUserRegisterWindow();
            registerWindow.Owner = Window.GetWindow(this);
            registerWindow.ShowDialog();
            this.Close();
        }

        /// <summary>
        /// 輸入框迴車事件處理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void loginId_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the account box moves focus to the next control instead of submitting, and
            // Handled stops the key from reaching that control.
            UIElement element = e.OriginalSource as UIElement;
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        /// <summary>
        /// 密碼框迴車事件處理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtPwd_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the password box starts DoLogin directly. The key is not marked handled.
            if (e.Key == Key.Return)
            {
                DoLogin();
            }
        }

        /// <summary>
        /// 密碼框水印
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtPwd_GotFocus(object sender, RoutedEventArgs e)
        {
            // The watermark is hidden while the password box has focus, and LostFocus shows it
            // again only if the box is still empty.
            txtPwdWatermark.Visibility = Visibility.Collapsed;
        }

        private void txtPwd_LostFocus(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(txtPwd.Password))
            {
                txtPwdWatermark.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 忘記密碼跳轉到忘記密碼介面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnForgotPwd_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Any earlier "LogInEmail" is removed first so a stale account is not passed on. The
            // current text is added only when it is not blank after trimming.
            if (Application.Current.Properties.Contains("LogInEmail"))
            {
                Application.Current.Properties.Remove("LogInEmail");
            }
            if (!string.IsNullOrWhiteSpace(txtLoginId.Text.Trim()))
            {
                Application.Current.Properties.Add("LogInEmail", txtLoginId.Text);
            }
            // This window is hidden while the forgot-password dialog is open, then shown again as
            // a modal dialog after that dialog closes.
            this.Hide();
            var forgotPwdWindow = new ForgotPassword.UserForgotPwdWindow();
            forgotPwdWindow.Owner = Window.GetWindow(this);
            forgotPwdWindow.ShowDialog();
            this.ShowDialog();
        }

        /// <summary>
        /// 忘記密碼跳轉到忘記密碼介面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbkForgotPwd_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Application.Current.Properties.Contains("LogInEmail"))
            {
                Application.Current.Properties.Remove("LogInEmail");
            }
            // This handler passes the account only outside the CN area. The button handler above
            // passes it in every area.
            if (!ApplicationContext.Current.IsCNArea)
            {
                if (!string.IsNullOrWhiteSpace(txtLoginId.Text.Trim()))
                {
                    Application.Current.Properties.Add("LogInEmail", txtLoginId.Text);
                }
            }

            this.Hide();
            var forgotPwdWindow = new ForgotPassword.UserForgotPwdWindow();
            forgotPwdWindow.Owner = Window.GetWindow(this);
            forgotPwdWindow.ShowDialog();
            this.ShowDialog();
        }

        /// <summary>
        /// 點擊註冊打開註冊介面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbkRegister_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Same flow as btnRegister_MouseLeftButtonUp: it clears "isPerfectMessage", shows
            // registration as a modal dialog, then closes this window.
            this.Hide();
            if (Application.Current.Properties.Contains("isPerfectMessage"))
            {
                Application.Current.Properties.Remove("isPerfectMessage");
            }
            var registerWindow = new ESCloudUserRegisterWindow();
            registerWindow.Owner = Window.GetWindow(this);
            registerWindow.ShowDialog();
            this.Close();
        }

        /// <summary>
        /// 使用條款
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtUserAgreement_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The terms page address is the configured base plus "/policy/user/" plus a region
            // suffix. For example, service region "TW" appends "tw".
            string url = LANTAVO.Common.ApplicationParameter.EsYgjZentelixcloud
                + "/policy/user/";
            url = mergeUrl(url);
            OpenUrl(url);
        }

        /// <summary>
        /// 隱私政策
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtPrivatePolicy_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string url = LANTAVO.Common.ApplicationParameter.EsYgjZentelixcloud
                + "/policy/";
            url = mergeUrl(url);
            OpenUrl(url);
        }

        /// <summary>
        /// Maps the service region to a lowercase suffix. "CN", "TW", "MY", "TH" and "VN" get their
        /// own suffix, and any other or null region falls back to "cn", so "JP" gives
        /// ".../policy/cn".
        /// </summary>
        private string mergeUrl(string url)
        {
            switch (ApplicationContext.Current.ServiceRegion)
            {
                case "CN":
                    url = url + "cn";
                    break;
                case "TW":
                    url = url + "tw";
                    break;
                case "MY":
                    url = url + "my";
                    break;
                case "TH":
                    url = url + "th";
                    break;
                case "VN":
                    url = url + "vn";
                    break;
                default:
                    url = url + "cn";
                    break;
            }
            return url;
        }

        /// <summary>
        /// If no supported browser opens the link, an information box is shown that puts the
        /// browser name from OpenLinkByBrowser between two resource strings.
        /// </summary>
        private void OpenUrl(String url)
        {
            String borswername = "";
            bool ret = OpenBrowser.OpenLinkByBrowser(url, out borswername);
            if (!ret)
            {
                StringBuilder content = new StringBuilder(TryFindResource("NotInstallSupportBorwser1") as string);
                content.Append(borswername);
                content.Append(TryFindResource("NotInstallSupportBorwser2") as string);
                ScpMessageBox.Show(content.ToString(), MessageBoxImage.Information);
            }
        }
    }
}
