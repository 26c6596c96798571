/*
 * Runs the e-service sign-in window, which starts a two-step login. The constructor fills in the
 * login id, and the decrypted saved password when remembering was chosen, from the shell config.
 * dologlin sends the credentials and the previous access token through an asynchronous request
 * with a spinner, and EServiceAuthorizeResponseHandler turns the returned code into an optional
 * message box. When the code allows it, the handler copies the returned profile into
 * Application.Current.Properties and waits on a second Authorize call. A user id from that call
 * sets up the session, rewrites the config, subscribes chat and closes the window; without one, a
 * general error is shown or the register window opens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LANTAVO.Desktop.RestfulService.Authentication;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Enums;
using LANTAVO.Desktop.Core.Services.File;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Common;
using SCP.Encryption;
using LANTAVO.Desktop.Core.Configuration;
using System.Threading;
using LANTAVO.Desktop.WPF.Utility;
using LANTAVO.Desktop.RestfulService;
using RestSharp;
using LANTAVO.Desktop.Components.Core.Control;
using System.Collections.Concurrent;
using Zentelix.EsClient.Appilication;

namespace LANTAVO.Desktop.Shell.Account.EService
{
    /// <summary>
    /// EServiceLoginWindow.xaml 的交互逻辑
    /// </summary>
    public partial class EServiceLoginWindow : WindowBase
    {
        /// <summary>
        /// Log category passed to every LogHelper.ExceptionLog call in this window.
        /// </summary>
        private const string LOG_NAME = "EServiceLogin";

        private readonly IEServiceAuthorizeService _eserviceAuthorizeService = null;

        /// <summary>
        /// Access token read from the saved config at construction and sent with each EService
        /// authorize request.
        /// </summary>
        private string _oldAccessToken = null;

        private Window _parentWindow;
        
        /// <summary>
        /// Trimmed login id set by dologlin before the request starts; the response handler reads
        /// it later for application properties, the second Authorize call and the config.
        /// </summary>
        private string _eserviceUserName = null;   

        /// <summary>
        /// Checkbox states captured when login is pressed, not live; they are written to the config
        /// only after a successful login.
        /// </summary>
        private bool _isAutoLogin = false;

        private bool _isRememberPwd = false;

        public EServiceLoginWindow()
        {
            _eserviceAuthorizeService = new EServiceAuthorizeService();
            InitializeComponent();

            var config = new ShellConfigService().Read();
            if (config.EServiceUserName != null)
            {
                txtLoginId.Text = config.EServiceUserName;
            }

            // A null IsRemember means no choice was ever saved, so remembering defaults to on, but
            // a stored password is loaded only when IsRemember is explicitly true.
            if (config.IsRemember == null)
            {
                chbRememberPwd.IsChecked = true;
                _isRememberPwd = true;
            }
            else if (config.IsRemember.Value == true)
            {
                chbRememberPwd.IsChecked = true;
                _isRememberPwd = true;
                if (config.EServiceUserPwd != null)
                {
                    // The watermark is hidden by hand because filling Password in code does not
                    // raise the GotFocus handler that normally hides it.
                    txtPwdWatermark.Visibility = System.Windows.Visibility.Collapsed;
                    txtPwd.Password = DESEncrypt.Decrypt(config.EServiceUserPwd);
                }
            }
            else
            {
                chbRememberPwd.IsChecked = false;
                _isRememberPwd = false;
            }

            _oldAccessToken = config.AccessToken;
        }

        /// <summary>
        /// Resolves the hosting window once and caches it; the lookup goes through
        /// Dispatcher.Invoke so the property can also be read off the UI thread, as the response
        /// handler does.
        /// </summary>
        private Window ParentWindow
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

        /// <summary>
        /// Maps the first response to a message and a continue/stop decision, then runs the second
        /// Authorize step and chooses between finishing login, showing an error and opening
        /// registration.
        /// </summary>
        private void EServiceAuthorizeResponseHandler(EServiceAuthorizeResponse response)
        {
            // Defaults are an error icon, the error title, no message and continuing; each branch
            // below overrides only what it needs.
            ResponseCode matchedCode = null;
            string errorMsg = string.Empty;
            var isContinue = true;
            var needShowMessage = false;
            var msgImage = MessageBoxImage.Error;
            var title = this.TryFindResource("ErrorTitle") as string;

            // A null response means no answer arrived, so a connection error is shown and
            // processing stops.
            if (response == null)
            {
                errorMsg = this.TryFindResource("ConnectError") as string;
                needShowMessage = true;
                isContinue = false;
            }
            else
            {
                var code = response.Code;
                // Codes "1", "2" and "3" are checked before the ResponseCode table and always
                // stop; "3" also logs the server's ErrMsg.
                if (code == "1")
                {
                    errorMsg = this.TryFindResource("EServiceAuthorizeError1") as string;
                    needShowMessage = true;
                    isContinue = false;
                }
                else if (code == "2")
                {
                    errorMsg = this.TryFindResource("EServiceAuthorizeError2") as string;
                    needShowMessage = true;
                    isContinue = false;
                }  
                else if (code == "3")
                {
                    errorMsg = this.TryFindResource("ConnectError2") as string;
                    needShowMessage = true;
                    if (response != null)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, errorMsg, response.ErrMsg);
                    }
                    isContinue = false;
                }            
                else if (ResponseCode.TryFindResponseCode(code, out matchedCode))
                {
                    title = matchedCode.Title;
                    msgImage = matchedCode.MsgImage;
                    var data = response.Data;

                    // A success code that carries data means other logins exist, so the text
                    // becomes the duplicate-login warning, whose placeholder HaveOtherDataInfo
                    // fills below.
                    if (code == ResponseCode.SUCCESS.ToString() && !string.IsNullOrWhiteSpace(data))
                    {
                        var duplicateLoginCode = ResponseCode.USERDUPLICATELOGIN_WARNING;
                        errorMsg = duplicateLoginCode.Msg;
                        title = duplicateLoginCode.Title;
                        msgImage = duplicateLoginCode.MsgImage;
                    }
                    else
                    {
                        errorMsg = matchedCode.Msg;
                    }

                    needShowMessage = matchedCode.NeedShowMessage;
                    // OR-ing forces the box to appear whenever HaveOtherDataInfo lists other
                    // logins, even if the code's NeedShowMessage is false.
                    needShowMessage |= HaveOtherDataInfo(data, ref errorMsg);
                    isContinue = matchedCode.IsContinue;
                }
            }

            // An empty message skips both the box and the stop check, so processing continues; a
            // code not found in ResponseCode leaves errorMsg empty and takes this path.
            if (!string.IsNullOrWhiteSpace(errorMsg))
            {
                if (needShowMessage)
                {
                    // Dispatcher.Invoke blocks this thread until the delegate on the UI thread
                    // returns.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        ScpMessageBox.Show(errorMsg, title, ScpMessageButtonType.AllCancel, msgImage, null, true);
                    }));
                }

                if (!isContinue)
                {
                    return;
                }
            }

            // Each profile value is published under a fixed key in Application.Current.Properties;
            // the key is removed first because Add on that dictionary throws when the key already
            // exists.
            var eservicemsg = response.EServiceLoginResponse;

            var eservicemail = eservicemsg.email;  
            if (Application.Current.Properties.Contains("eServiceUserName"))
            {
                Application.Current.Properties.Remove("eServiceUserName");
            }
            Application.Current.Properties.Add("eServiceUserName", _eserviceUserName);

            // The customer_id is stored as "serviceCode" and is also the third argument of the
            // Authorize call below.
            var eServiceCode = eservicemsg.customer_id;
            if (Application.Current.Properties.Contains("serviceCode"))
            {
                Application.Current.Properties.Remove("serviceCode");
                
            }
            Application.Current.Properties.Add("serviceCode", eServiceCode);

            if (Application.Current.Properties.Contains("eservicenickname"))
            {
                Application.Current.Properties.Remove("eservicenickname");
            }
            Application.Current.Properties.Add("eservicenickname", eservicemsg.name);

            if (Application.Current.Properties.Contains("eservicephone"))
            {
                Application.Current.Properties.Remove("eservicephone");
            }
            Application.Current.Properties.Add("eservicephone", eservicemsg.phone);

            if (Application.Current.Properties.Contains("eservicemail"))
            {
                Application.Current.Properties.Remove("eservicemail");
            }
            Application.Current.Properties.Add("eservicemail", eservicemail);

            if (Application.Current.Properties.Contains("eservicelanguage"))
            {
                Application.Current.Properties.Remove("eservicelanguage");
            }
            Application.Current.Properties.Add("eservicelanguage", eservicemsg.language);
            

            // Second step: Wait blocks this thread until the authorize task finishes, so
            // everything after it runs in order on the handler's thread.
            var task = _eserviceAuthorizeService.Authorize("",_eserviceUserName, eServiceCode);
            task.Wait();
            IRestResponse<AuthorizeResponse> authorityResponse = null;
            if (task.Exception == null)
            {
                authorityResponse = task.Result;
                if (authorityResponse != null)
                {
                    var authorizeData = authorityResponse.Data;
                    if (authorizeData != null)
                    {
                        var loginUserId = authorizeData.UserId;
                        // Only a non-null UserId counts as success; a missing response, data or
                        // user id falls through to the error and registration path below.
                        if (loginUserId != null)
                        {
                            var accessToken = authorizeData.AccessToken;
                            var eid = authorizeData.Eid;
                            var sid = authorizeData.Sid;

                            // The config values written below come from
                            // ApplicationContext.Current, read after this call, rather than from
                            // authorizeData.
                            var commandbase = new LANTAVO.Desktop.Shell.Commands.CommandBase();
                            commandbase.InitLoginUserInfo(EnumUserType.EService, accessToken, loginUserId, authorizeData.CustomerCode, eid, sid);

                            IConfigFileService<ShellConfig> shellConfigService = new ShellConfigService();
                            // The config is re-read here so fields this method does not set keep
                            // their stored values when it is written back.
                            var config = shellConfigService.Read();

                            config.EServiceUserName = _eserviceUserName;

                            var appContext = ApplicationContext.Current;
                            config.AccessToken = appContext.AccessToken;
                            config.IsAutoLogin = _isAutoLogin;
                            config.UserType = EnumUserType.EService.ToString();
                            config.IsRemember = _isRememberPwd;
                            // The password is stored encrypted only when remembering is on;
                            // otherwise it is overwritten with an empty string so an earlier saved
                            // password is dropped.
                            if (config.IsRemember.Value)
                            {
                                config.EServiceUserPwd = DESEncrypt.Encrypt(txtPwd.Password);
                            }
                            else
                            {
                                config.EServiceUserPwd = string.Empty;
                            }

                            var userBasicInfo = appContext.UserBasicInfo;
                            if (userBasicInfo != null)
                            {
                                config.NickName = userBasicInfo.NickName;
                                config.Telephone = userBasicInfo.Cellphone;
                                config.Email = userBasicInfo.Mail;
                            }

                            var customerBasicInfo = appContext.CustomerBasicInfo;
                            if (customerBasicInfo != null)
                            {
                                config.ServiceCode = customerBasicInfo.CustomerServiceCode;
                            }

                            config.Eid = eid;
                            config.Sid = sid;
                            config.LastLoginUserId = loginUserId;

                            // The config is written before the chat subscription, login record and
                            // logged-in event.
                            shellConfigService.Write(config);

                            appContext.LastLoginUserId = loginUserId;
                            LANTAVO.Desktop.Core.Session.UserSession.Current.LastLoginUserId = loginUserId;

                            //订阅消息
                            SubscribeManager.SubscribeChat(this.ParentWindow, "scp_session");
                            LoginLogoutRecordManager.Instance.AddLoginRecord(loginUserId, appContext.DeviceId);

                            // The logged-in event is raised before the window closes.
                            appContext.RaiseLoggedIn();
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                this.Close();
                            }));
                            return;
                        }
                    }
                }
            }

            // On failure, a general error that ResponseErrorHelper recognizes is shown and the
            // user stays in this window.
            if (authorityResponse != null)
            {
                if (ResponseErrorHelper.TryAnalysisGeneralError(authorityResponse, out errorMsg))
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
                    }));
                    return;
                }
            }

            // In every other failure case, after a 1.5 s pause on this thread, the window hides
            // and opens the register window modally, then closes when that dialog returns.
            Thread.Sleep(1500);
            this.Dispatcher.Invoke(new Action(() =>
            {  
                this.Hide();
                this.ShowInTaskbar = false;
                var userBindWindow = new EServiceUserRegisterWindow();
                userBindWindow.ShowDialog();
                this.Close();
            }));
        }

        /// <summary>
        /// Turns the response's Data JSON into a list of other logins substituted into message, and
        /// returns true only when at least one entry remains. For example, with AlreadyLoginUsers
        /// ["A$b", this device id], the own id is skipped and the message's {0} becomes 「 + machine
        /// label + "A" + user label + "b" + 」.
        /// </summary>
        private static bool HaveOtherDataInfo(string data, ref string message)
        {
            if (string.IsNullOrWhiteSpace(data))
            {
                return false;
            }

            OtherResponseData otherData = null;
            try
            {
                otherData = JsonHelper.DeserializeJsonToObject<OtherResponseData>(data);
            }
            catch (Exception exception)
            {
                // A parse failure is only logged; otherData stays null and the method returns
                // false, leaving message unchanged.
                LogHelper.ExceptionLog(LOG_NAME, "data descrialize json OtherResponseData fail.", exception);
            }

            if (otherData == null)
            {
                return false;
            }

            var users = otherData.AlreadyLoginUsers;
            var len = users.Count;
            if (len <= 0)
            {
                return false;
            }

            var builder = new StringBuilder();
            var resources = Application.Current;
            var wsUser = resources.TryFindResource("WindowsLoginUser") as string;
            var mechine = resources.TryFindResource("MechineName") as string;
            var deviceId = ApplicationContext.Current.DeviceId;

            foreach (var user in users)
            {
                // Blank entries and this machine's own device id are left out of the list.
                if (string.IsNullOrWhiteSpace(user) || user.Equals(deviceId))
                {
                    continue;
                }

                builder.Append("「");
                builder.Append(mechine);
                // Each "$" in an entry is replaced by the localized Windows-user label.
                builder.Append(user.Replace("$", wsUser));
                builder.Append("」,");
            }

            // Removes the trailing comma from the last entry; if every entry was skipped the
            // builder is empty and the method returns false.
            len = builder.Length;
            if (len > 0)
            {
                builder.Remove(len - 1, 1);
            }
            else
            {
                return false;
            }

            // The incoming message is used as a format string, so its {0} receives the joined
            // list.
            message = string.Format(message, builder.ToString());
            return true;
        }
        
        private void btnLogin_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            dologlin();
        }

        /// <summary>
        /// Checks only that the login id is not blank, then trims and stores it, captures both
        /// checkbox states and sends the request. An empty password is still sent, and the response
        /// and request-error handlers receive the result.
        /// </summary>
        private void dologlin()
        {
            var spinner = new Spinner();
            // The spinner is owned by this window, so it appears over it while the request runs.
            spinner.Owner = this;
            var username = txtLoginId.Text;
            if (string.IsNullOrWhiteSpace(username))
            {
                ScpMessageBox.Show(this, this.TryFindResource("UserNameNotNull") as string, MessageBoxImage.Error);
                return;
            }
            _eserviceUserName = username = username.Trim();
            this._isAutoLogin = chbAutoLogin.IsChecked ?? false;
            this._isRememberPwd = chbRememberPwd.IsChecked ?? false;
            new AsyncRequestExecuter<EServiceAuthorizeResponse>().UseSpinner(spinner)
                .ConfigureRequest(_eserviceAuthorizeService.EServiceAuthorize(username, txtPwd.Password,
                    _oldAccessToken))
                .UseResponseHander(EServiceAuthorizeResponseHandler)
                .Error(RequestErrorHandler)
                .Execute();
        }

        /// <summary>
        /// Handles request-level failures: logs them, then shows ResponseErrorHelper's general
        /// error text if it recognizes one, or the raw ErrorMessage otherwise.
        /// </summary>
        private void RequestErrorHandler(IRestResponse<EServiceAuthorizeResponse> response)
        {
            LogHelper.ExceptionLog(LOG_NAME, response.ErrorMessage, response.ErrorException);

            string errorMsg;
            if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMsg))
            {
                errorMsg = response.ErrorMessage;
            }

            this.Dispatcher.Invoke(new Action(() =>
            {
                ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
            }));
        }

        /// <summary>
        /// Keeps the box trimmed as the user leaves it; dologlin trims again, since Enter in the
        /// password box can submit without this running.
        /// </summary>
        private void txtLoginId_LostFocus(object sender, RoutedEventArgs e)
        {
            txtLoginId.Text = txtLoginId.Text.Trim();
        }



        /// <summary>
        /// Shows the exception's type, source, message and stack trace through the ERRORFormat
        /// resource, then logs it under the ERROR resource text.
        /// </summary>
        private void ShowErrror(Exception item)
        {
            var mess = string.Format(this.TryFindResource("ERRORFormat") as string, item.GetType(), Environment.NewLine,
                                  item.Source, Environment.NewLine, item.Message + item.StackTrace);
            MessageBox.Show(this, mess);
            LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("ERROR") as string, item);
        }

       


        /// <summary>
        /// Enter in the login id moves focus to the next control instead of submitting; marking it
        /// handled stops other handlers from acting on that key.
        /// </summary>
        private void loginId_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            UIElement element = e.OriginalSource as UIElement;
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        /// <summary>
        /// Enter in the password box submits directly; the key is not marked handled.
        /// </summary>
        private void txtPwd_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                dologlin();
            }
        }

        private void txtPwd_GotFocus(object sender, RoutedEventArgs e)
        {
            txtPwdWatermark.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// The watermark returns only when the box is left empty.
        /// </summary>
        private void txtPwd_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtPwd.Password))
            {
                txtPwdWatermark.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Shows an information notice, then opens the external e-service login page through the
        /// shell.
        /// </summary>
        private void btnRegister_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ScpMessageBox.Show(this, this.TryFindResource("ChangeEffectiveDelay") as string, MessageBoxImage.Information);
            System.Diagnostics.Process.Start("http://eservice.example/service_login");
        }
    }
}
