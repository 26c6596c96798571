/*
 * Second step of a three-step password reset. It reads the user id, email, phone and verification
 * code stored under the ForgotPwd* keys of Application.Current.Properties, and shows a progress
 * bar at step 2. It checks the two typed passwords and sends an asynchronous password update with
 * those stored values. The response handler sets _changePwdSuccess from the returned code and
 * raises NextClicked only on code "0", while the error handler logs the failure and shows a
 * message. OnInitialized fills the fields that ModifyPassword sends, so it must run before the
 * button can be used.
 */
using RestSharp;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Account.Implement;
using LANTAVO.Desktop.WPF.Utility;
using LANTAVO.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace LANTAVO.Desktop.Shell.Account.ForgotPassword
{
    /// <summary>
    /// NewPasswordPage.xaml 的交互逻辑
    /// </summary>
    public partial class NewPasswordPage : CNavPage
    {
        IUserService _userService;
        private string _userId;
        private string _email;
        private string _phone;
        /// <summary>
        /// Starts as "" and keeps that value only when the key is missing; the other three fields
        /// stay null in that case.
        /// </summary>
        private string _verifyCode = "";
        /// <summary>
        /// Written by both response handlers and read after the dispatcher call in
        /// UserPasswordResponseHandler to decide whether to move on.
        /// </summary>
        private bool _changePwdSuccess;
        private string log_Name = "ForgotPassword";

        public NewPasswordPage()
        {
            InitializeComponent();            
        }

        protected override void OnInitialized(EventArgs e)
        {
            // Each key is checked with Contains before it is read. A value stored under a key that
            // is not a string becomes null through the as cast.
            _userService = new UserService();
            if (Application.Current.Properties.Contains("ForgotPwdUserId"))
            {
                _userId = Application.Current.Properties["ForgotPwdUserId"] as string;
            }

            if (Application.Current.Properties.Contains("ForgotPwdMail"))
            {
                _email = Application.Current.Properties["ForgotPwdMail"] as string;
            }

            if (Application.Current.Properties.Contains("ForgotPwdPhone"))
            {
                _phone = Application.Current.Properties["ForgotPwdPhone"] as string;
            }   

            if (Application.Current.Properties.Contains("ForgotPwdVerifyCode"))
            {
                _verifyCode = Application.Current.Properties["ForgotPwdVerifyCode"] as string;
            }
           
            base.OnInitialized(e);
        }
        /// <summary>
        /// Sizing depends on progress.ActualWidth, which has a real value only after layout, so the
        /// bar is built in Loaded. CurrentStepNum 2 of StepCount 3 matches the second of the three
        /// resource labels.
        /// </summary>
        private void CNavPage_Loaded(object sender, RoutedEventArgs e)
        {          
            
            ProgressDisplayControl progressControl = new ProgressDisplayControl();
            progressControl.Width = progress.ActualWidth - 20;
            progressControl.Height = 100;
            progressControl.StepCount = 3;
            progressControl.CurrentStepNum = 2;
            progressControl.FontSize = 16;
            progressControl.ProgressStepCompletionTime = new List<String>()
            { 
                TryFindResource("VerifyInformation") as String, 
                TryFindResource("ChangePassword") as String,
                TryFindResource("ChangePasswordSuccess") as String
            };

            progress.Children.Add(progressControl);

            progressControl.LoadProgress();
        }

        private void btnNext_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            string newPwd = tbxUserNewPwd.Password;
            string newPwdAgain = tbxUserNewPwdAgain.Password;
            if (CheckPassword(newPwd, newPwdAgain))
            {
                ModifyPassword(newPwd);
            }
        }

        /// <summary>
        /// Runs every rule instead of stopping at the first failure, so one message box lists every
        /// problem; it returns true only when no rule failed.
        /// </summary>
        private bool CheckPassword(string newPwd, string newPwdAgain)
        {
            StringBuilder errmsg = new StringBuilder();

            bool IsempPty = true;

            if (string.IsNullOrWhiteSpace(newPwd) || string.IsNullOrWhiteSpace(newPwdAgain))
            {
                errmsg.Append(TryFindResource("PasswordError2") + "\n");
                IsempPty = false;
            }

            // Both passwords are checked, so a blank pair can report both PasswordError2 and
            // PasswordError6 when RegexUtil rejects blank input.
            if (!RegexUtil.IsPasswordLimit(newPwd) || !RegexUtil.IsPasswordLimit(newPwdAgain))
            {
                errmsg.Append(TryFindResource("PasswordError6") + "\n");
                IsempPty = false;
            }

            //- 密码输入的新密码确认与新密码不一致
            if (!String.IsNullOrWhiteSpace(newPwd) && !String.IsNullOrWhiteSpace(newPwdAgain) && newPwd.CompareTo(newPwdAgain) != 0)
            {
                // The mismatch is reported only when both are non-blank, so blank input is not
                // also reported as a mismatch. For example, "abc123" against "abc124" differs
                // under the culture-sensitive CompareTo and adds PasswordError4.
                errmsg.Append(TryFindResource("PasswordError4") + "\n");
                IsempPty = false;
            }

            if (!IsempPty)
            {
                ScpMessageBox.Show(errmsg.ToString(), MessageBoxImage.Asterisk);
            }

            return IsempPty;
        }

        /// <summary>
        /// Focus moves to btn through BeginInvoke at Render priority, so it happens after the
        /// current mouse event finishes instead of inside it.
        /// </summary>
        private void StackPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {            
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, () =>
            {
                btn.Focus();
            });
        }

        /// <summary>
        /// The catch only covers exceptions thrown while the request is built or started. Failures
        /// reported later reach UserPasswordResponseHandler or RequestErrorHandler instead.
        /// </summary>
        private void ModifyPassword(string newPwd)
        {
            try
            {
                new AsyncRequestExecuter<SimpleResponse>()
                    .ConfigureRequest(_userService.UpdateUserPassword("", _userId, _email, _phone, "", newPwd, false, ApplicationContext.Current.ServiceRegion, _verifyCode))
                    .UseResponseHander(UserPasswordResponseHandler)
                    .Error(RequestErrorHandler)
                    .Execute();
            }
            catch (Exception e)
            {
                LogHelper.ExceptionLog(log_Name, "Change password fail.", e.ToString());
                ScpMessageBox.Show(TryFindResource("ChangePasswordFail2").ToString(), MessageBoxImage.Asterisk);
            }            
        }

        /// <summary>
        /// Dispatcher.Invoke runs the message boxes and resource lookups on the UI thread and
        /// blocks until they finish. This guarantees _changePwdSuccess is already set when the
        /// check below reads it. Code "0" counts as success, "2" shows ChangePasswordFail1, and any
        /// other code or a null response shows ChangePasswordFail2.
        /// </summary>
        private void UserPasswordResponseHandler(SimpleResponse response)
        {
            Dispatcher.Invoke(new Action(delegate()
            {
                 if (response != null)
                 {
                     String retCode = response.Code;

                    if (retCode == "0")
                    {
                        LogHelper.OperationLog(log_Name, "Change Password Success.");
                        _changePwdSuccess = true;
                    }
                    else if (retCode == "2")
                    {
                        _changePwdSuccess = false;
                        LogHelper.ExceptionLog(log_Name, "userId:" + _userId + "  email:" + _email, response.ErrMsg);
                        ScpMessageBox.Show(TryFindResource("ChangePasswordFail1").ToString(), MessageBoxImage.Asterisk);
                    }
                    else
                    {
                        _changePwdSuccess = false;
                        LogHelper.ExceptionLog(log_Name, "userId:" + _userId + "  email:" + _email, response.ErrMsg);
                        ScpMessageBox.Show(TryFindResource("ChangePasswordFail2").ToString(), MessageBoxImage.Asterisk);
                    }                     
                 }
                 else
                 {
                     _changePwdSuccess = false;
                     LogHelper.ExceptionLog(log_Name, "Change password fail.", "Response is null.");
                     ScpMessageBox.Show(TryFindResource("ChangePasswordFail2").ToString(), MessageBoxImage.Asterisk);
                 }
            }));

            // NextClicked is raised on the calling thread, outside the dispatcher call, and only
            // after a "0" code.
            if (_changePwdSuccess)
            {
                NextClicked(this, new EventArgs());                
            }            
        }

        /// <summary>
        /// Logs the exception, if present, and the raw response content. It then shows the text
        /// from TryAnalysisGeneralError, falling back to response.ErrorMessage when that method
        /// returns false.
        /// </summary>
        private void RequestErrorHandler(IRestResponse<SimpleResponse> response)
        {
            _changePwdSuccess = false;
            if (response.ErrorException != null)
            {
                LogHelper.ExceptionLog(log_Name, "ChangePassword error", response.ErrorException);
            }
            LogHelper.ExceptionLog(log_Name, "ChangePassword error", response.Content);

            Dispatcher.Invoke(new Action(delegate()
            {
                string result;

                if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out result, TryFindResource("ChangePassword") as string))
                {
                    result = response.ErrorMessage;
                }

                ScpMessageBox.Show(result, MessageBoxImage.Error);
            }));
        }

    }
}
