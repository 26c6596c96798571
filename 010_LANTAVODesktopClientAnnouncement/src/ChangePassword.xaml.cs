/*
 * Runs a change-password dialog: it checks the three password boxes, sends the change to the user
 * service in the background, and reports the outcome in message boxes. Clicking OK runs
 * CheckPassword first, and only input that passes it reaches ModifyPassword. The request's outcome
 * comes back through one of two callbacks. UserPasswordResponseHandler handles a parsed reply and
 * RequestErrorHandler handles a failed request. Both move their UI work onto the window's
 * dispatcher. On a success code the dialog re-saves the remembered password in the shell
 * configuration before closing.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.Core.Services.File;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Account.Implement;
using LANTAVO.Desktop.WPF.Utility;
using SCP.Encryption;
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using LANTAVO.Desktop.Core.Configuration;

namespace LANTAVO.Desktop.Client.Announcement
{
    /// <summary>
    /// ChangePassword.xaml 的交互逻辑
    /// </summary>
    public partial class ChangePassword : Components.Core.WindowBase
    {
        /// <summary>
        /// The user id and email start as empty strings and stay that way when only the
        /// parameterless constructor runs; both are sent with the update request and written into
        /// failure logs.
        /// </summary>
        private string _userId = "";
        private string _email = "";
        private IUserService _userService;
        /// <summary>
        /// The token is copied from the session once, at construction, so a later change to the
        /// session token does not reach this dialog.
        /// </summary>
        private string _accessToken;

        public ChangePassword()
        {
            InitializeComponent();
            this.pwdbOriPwd.Focus();
        }

        /// <summary>
        /// ModifyPassword needs this constructor, because it is the only place that sets the user
        /// service and the access token.
        /// </summary>
        public ChangePassword(string userId, string email)
            : this()
        {
            this._userId = userId;
            this._email = email;
            this._accessToken = UserSession.Current.AccessToken;
            this._userService = new UserService();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            string oriPwd = this.pwdbOriPwd.Password;
            string newPwd = this.pwdbNewPwd.Password;
            string newPwdAgain = this.pwdbNewPwdAgain.Password;
            // Validation shows its own message box on failure, so a rejected input just leaves the
            // dialog open for another try.
            if (CheckPassword(oriPwd, newPwd, newPwdAgain))
            {
                ModifyPassword(oriPwd, newPwd);
            }

        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Every failing rule adds its resource text on its own line before one combined box is
        /// shown. For example, a blank original password together with two unequal new passwords
        /// gives both the PasswordError1 and PasswordError4 lines.
        /// </summary>
        private bool CheckPassword(string oriPwd, string newPwd, string newPwdAgain)
        {
            StringBuilder strResult = new StringBuilder();
            bool isValid = true;

            if (string.IsNullOrWhiteSpace(oriPwd))
            {
                strResult.Append(this.TryFindResource("PasswordError1") + "\n");
                isValid = false;
            }

            if (string.IsNullOrWhiteSpace(newPwd) || string.IsNullOrWhiteSpace(newPwdAgain))
            {
                strResult.Append(this.TryFindResource("PasswordError2") + "\n");
                isValid = false;
            }

            if (!RegexUtil.IsPasswordLimit(newPwd) || !RegexUtil.IsPasswordLimit(newPwdAgain))
            {
                strResult.Append(this.TryFindResource("PasswordError6") + "\n");
                isValid = false;
            }

            // The match and reuse checks run only when both new passwords are non-blank; blank
            // ones are already reported by the earlier rule.
            if (!string.IsNullOrWhiteSpace(newPwd) && !string.IsNullOrWhiteSpace(newPwdAgain))
            {
                if (newPwd.CompareTo(newPwdAgain) != 0)
                {
                    strResult.Append(this.TryFindResource("PasswordError4") + "\n");
                    isValid = false;
                }
                else
                {
                    // This rule is reached only when the two new passwords match, and it rejects a
                    // new password equal to the non-blank original.
                    if (!string.IsNullOrWhiteSpace(oriPwd) && oriPwd.CompareTo(newPwd) == 0)
                    {
                        strResult.Append(this.TryFindResource("PasswordError5") + "\n");
                        isValid = false;
                    }
                }
            }

            if (!isValid)
            {
                Components.Core.Control.ScpMessageBox.Show(strResult.ToString(), MessageBoxImage.Asterisk);
            }

            return isValid;
        }

        /// <summary>
        /// The try block covers only exceptions thrown while the request is being built and
        /// started. Outcomes of the request itself arrive through the response and error handlers
        /// passed into the chain.
        /// </summary>
        private void ModifyPassword(string oriPwd, string newPwd)
        {
            try
            {
                Spinner spinner = new Spinner();
                spinner.Owner = this;

                new AsyncRequestExecuter<SimpleResponse>()
                 .UseSpinner(spinner)
                 .ConfigureRequest(
                     this._userService.UpdateUserPassword(this._accessToken, _userId, _email, null, oriPwd, newPwd, true, UserSession.Current.ServiceRegion, String.Empty))
                 .UseResponseHander(this.UserPasswordResponseHandler)
                 .Error(this.RequestErrorHandler)
                 .Execute();
            }
            catch (Exception e)
            {
                LogHelper.ExceptionLog("ChangePassword", "Change password fail.", e.ToString());
                Components.Core.Control.ScpMessageBox.Show(TryFindResource("ChangePasswordFail2").ToString(), MessageBoxImage.Asterisk);
            }
        }

        private void UserPasswordResponseHandler(SimpleResponse response)
        {
            // The UI work is wrapped in Dispatcher.Invoke so that controls are touched on the
            // window's thread, whatever thread the executer calls back on.
            Dispatcher.Invoke(new Action(() =>
            {
                if (response != null)
                {
                    string code = response.Code;
                    // Code "0" is the only code handled as success. Code "2" shows
                    // ChangePasswordFail1, and any other code or a null response shows
                    // ChangePasswordFail2.
                    if (code == "0")
                    {
                        // This must run before Close, because SavePasswordToXml reads the new
                        // password straight from the window's password box.
                        SavePasswordToXml();
                        LogHelper.OperationLog("ChangePassword", "Change Password Success.");
                        Components.Core.Control.ScpMessageBox.Show(this.TryFindResource("ChangePasswordSuccess").ToString(), MessageBoxImage.Asterisk);
                        this.Close();
                    }else if (code == "2")
                    {
                        LogHelper.ExceptionLog("ChangePassword", "userId:"+_userId+"  email:"+_email, response.ErrMsg);
                        Components.Core.Control.ScpMessageBox.Show(this.TryFindResource("ChangePasswordFail1").ToString(), MessageBoxImage.Asterisk);
                    }
                    else
                    {
                        LogHelper.ExceptionLog("ChangePassword", "userId:" + _userId + "  email:" + _email, response.ErrMsg);
                        Components.Core.Control.ScpMessageBox.Show(this.TryFindResource("ChangePasswordFail2").ToString(), MessageBoxImage.Asterisk);
                    }
                }
                else
                {
                    LogHelper.ExceptionLog("ChangePassword", "Change password fail.", string.Empty);
                    Components.Core.Control.ScpMessageBox.Show(this.TryFindResource("ChangePasswordFail2").ToString(), MessageBoxImage.Asterisk);
                }
            }));
        }

        /// <summary>
        /// The exception, if there is one, and the raw response content are both logged. The
        /// message shown comes from the general error analysis, or from the response's own
        /// ErrorMessage when that analysis does not apply.
        /// </summary>
        private void RequestErrorHandler(RestSharp.IRestResponse<SimpleResponse> response)
        {
            if (response.ErrorException != null)
            {
                LogHelper.ExceptionLog("ChangePassword", "ChangePassword error", response.ErrorException);
            }

            LogHelper.ExceptionLog("ChangePassword", "ChangePassword error", response.Content);
            Dispatcher.Invoke(new Action(() =>
            {
                string errorMessage;
                if (!ResponseErrorHelper.TryAnalysisGeneralError<SimpleResponse>(response, out errorMessage, this.TryFindResource("ChangePassword") as string))
                {
                    errorMessage = response.ErrorMessage;
                }

                Components.Core.Control.ScpMessageBox.Show(errorMessage, MessageBoxImage.Hand);
            }));
        }

        /// <summary>
        /// 修改密码后将新密码保存至配置文件中
        /// </summary>
        private void SavePasswordToXml()
        {
            // The stored configuration is changed only when the user chose to be remembered. The
            // new password is trimmed and DES-encrypted into the ESCloud field when UserType is
            // "ESCloud", and into the EService field for any other type. The configuration is then
            // written back.
            IShellConfigService shellConfigService = new ShellConfigService();
            var shellConfig = shellConfigService.Read();

            if (shellConfig.IsRemember == true)
            {
                if (shellConfig.UserType == "ESCloud")
                {
                    shellConfig.EsCloudUserPwd = DESEncrypt.Encrypt((this.pwdbNewPwd.Password).Trim());
                }
                else
                {
                    shellConfig.EServiceUserPwd = DESEncrypt.Encrypt((this.pwdbNewPwd.Password).Trim());
                }
                shellConfigService.Write(shellConfig);
            }
        }
    }
}
