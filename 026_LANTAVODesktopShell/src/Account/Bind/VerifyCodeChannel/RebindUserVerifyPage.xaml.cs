/*
 * Runs the first step of a three-step rebinding flow. The user names an account, has a
 * verification code sent by phone or mail, and must pass that code before the page raises
 * NextClicked. Sending the code stores the server's request id in _requestId, and both verify
 * paths do nothing until that id exists. The code is checked when the code box loses focus, which
 * only marks success and shows an icon, and again on the next button, which advances at once if
 * _verifySuccess is already set and otherwise verifies first. After a successful send, a
 * DispatcherTimer counts down and keeps the send button disabled.
 */
namespace LANTAVO.Desktop.Shell.Account.Bind.VerifyCodeChannel
{
    #region 命名空间
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using LANTAVO.Desktop.Components.Core;
    using LANTAVO.Desktop.Components.Core.Control;
    using LANTAVO.Desktop.RestfulService.Account.Implement;
    using LANTAVO.Desktop.WPF.Utility;
    using LANTAVO.Desktop.RestfulService.Account;
    using System.Windows.Threading;
    using LANTAVO.Desktop.Core;
    using LANTAVO.Common;
    using System.Windows.Media.Animation;
    using RestSharp;

    #endregion

    /// <summary>
    /// RebindUserVerifyPage.xaml 的交互逻辑
    /// </summary>
    public partial class RebindUserVerifyPage : CNavPage
    {
        /// <summary>
        /// Set true only by a successful Verify response and reset to false just before each new
        /// verify request; while true, the next button advances without calling the server.
        /// </summary>
        private bool _verifySuccess = false;
        private RestfulService.Account.IUserVerifyService _userVerifyService;
        private RestfulService.Account.IUserBindService _userBindService;
        private WPF.Utility.IWindowService _windowService;
        private string _userId = string.Empty;
        /// <summary>
        /// Empty until a send-code response arrives. It is filled on success and also on failures
        /// that are not the user-lookup codes, and it is echoed back in every Verify request.
        /// </summary>
        private string _requestId = string.Empty;
        /// <summary>
        /// Countdown length in seconds, passed to SetContorlTimer after each successful send.
        /// </summary>
        int _countSecond = 300;//倒计时

        /// <summary>
        /// 构造页面
        /// </summary>
        public RebindUserVerifyPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 重载初始化操作
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInitialized(EventArgs e)
        {
            // Outside the CN area the phone option is collapsed and mail is preselected, so every
            // request built here carries VerifyMode "m".
            if (!ApplicationContext.Current.IsCNArea)
            {
                rbtCellPhone.IsChecked = false;
                rbtCellPhone.Visibility = Visibility.Collapsed;
                rbtMail.IsChecked = true;
            }

            // The handlers below use these services, so they rely on OnInitialized having run
            // before any click.
            _userVerifyService = new UserVerifyService();
            _userBindService = new UserBindService();
            _windowService = new WPF.Utility.Implement.WindowService();

            base.OnInitialized(e);
        }

        /// <summary>
        /// 下一步
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            //如果验证成功，直接进入下一步
            if (_verifySuccess)
            {
                // A success already recorded, by leaving the code box or by an earlier click, lets
                // the page advance without another request.
                NextClicked(this, new EventArgs());
                return;
            }

            string verifyCode = tbxVerifyCode.Text;

            // Whitespace-only input is cleared and nothing is sent; any other code is trimmed
            // before use.
            if (string.IsNullOrWhiteSpace(verifyCode))
            {
                tbxVerifyCode.Text = string.Empty;
                return;
            }
            verifyCode = verifyCode.Trim();

            // With no request id no code has been sent yet, so the click does nothing and shows no
            // message.
            if (!String.IsNullOrEmpty(_requestId))
            {
                _verifySuccess = false;

                #region 设置遮罩控件

                //设置遮罩控件
                Spinner spinner = new Spinner();
                // The spinner is owned by the page's host window and handed to the executer for
                // the duration of the request.
                spinner.Owner = Window.GetWindow(this);
                #endregion
                // Uses the same "changepassword" scenario string and VerifyMode rule ("p" when the
                // phone radio is checked, else "m") as the send request.
                new AsyncRequestExecuter<VerifyResponse>()
                .UseSpinner(spinner)
                .ConfigureRequest(_userVerifyService.Verify(new VerifyRequest()
                {
                    RequestId = _requestId,
                    VerifyCode = verifyCode,
                    VerifyMode = (bool)rbtCellPhone.IsChecked ? "p" : "m",
                    Account = tbxUserName.Text.Trim()
                }, "changepassword"))
                .UseResponseHander((o) =>
                {
                    // On success the flag is set before NextClicked is raised; any other code is
                    // mapped to text shown in sendMsg while userMsg is hidden.
                    if (o.Code == RestfulService.Authentication.ResponseCode.SUCCESS.ToString())
                    {
                        _verifySuccess = true;
                        NextClicked(this, new EventArgs());
                        return;
                    }
        
                    Dispatcher.Invoke(new Action(() =>
                    {
                        userMsg.Visibility = Visibility.Collapsed;
                        sendMsg.Text = RestfulService.Authentication.ResponseCode.GetMsg(o.Code);
                    }), null);
                })
                .Error((IRestResponse<VerifyResponse> res) =>
                {
                    string errorMsg;
                    // Prefers a general error parsed from the response and falls back to the
                    // transport's ErrorMessage; the popup is shown through the Dispatcher.
                    if (!RestfulService.ResponseErrorHelper.TryAnalysisGeneralError(res, out errorMsg))
                    {
                        errorMsg = res.ErrorMessage;
                    }
                    Dispatcher.Invoke(new Action(() =>
                    {
                        ScpMessageBox.Show(errorMsg, MessageBoxImage.Hand);
                    }), null);
                })
                .Execute();
            }
        }

        /// <summary>
        /// 倒计时绑定Text
        /// </summary>
        public void SetContorlTimer(int time, int interval = 1)
        {
            // nTime is captured by the tick handler and drops by one on each tick. The first tick
            // comes only after one interval, so for time 3 and interval 1 the text reads Send(3),
            // Send(2) and Send(1) at 1, 2 and 3 seconds, and at 4 seconds it is restored and the
            // timer stops. A count of 300 therefore keeps the button disabled for about 301
            // seconds.
            int nTime = time;
            // The Send resource string is read once and reused both as the countdown prefix and as
            // the restored label.
            string sText = this.TryFindResource("Send") as string;
            DispatcherTimer aTimer = new DispatcherTimer();
            aTimer.Tick += new EventHandler((object sender, EventArgs e) =>
            {
                if (nTime > 0)
                {
                    tblSend.Text = string.Format("{0}({1})", sText, nTime);
                    bdSend.IsEnabled = false;
                    tblSend.IsEnabled = false;
                    bdSend.Background = (Brush)new BrushConverter().ConvertFromString("#FFBDC1CD");
                    nTime--;
                }
                else
                {
                    tblSend.Text = sText;
                    bdSend.IsEnabled = true;
                    tblSend.IsEnabled = true;
                    bdSend.Background = (Brush)new BrushConverter().ConvertFromString("#FF7485B7");
                    // Ticks stop here. The page keeps no reference to the timer, so each call
                    // creates an independent one.
                    aTimer.Stop();
                    aTimer = null;
                }
            });
            // The TimeSpan takes whole seconds only, so interval cannot go below one second except
            // at zero.
            aTimer.Interval = new TimeSpan(0, 0, interval);
            aTimer.Start();
        }

        private void bdSend_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // This checks the untrimmed text; tbxUserName_LostFocus trims it once focus leaves the
            // box.
            if(String.IsNullOrEmpty(tbxUserName.Text))
            {
                ScpMessageBox.Show(this.TryFindResource("EnterUserName1") as string, MessageBoxImage.Exclamation);
                return;
            }

            // The button shows the Sending resource and stays disabled while the request runs.
            // Every path except success re-enables it, while success leaves it disabled until the
            // countdown ends.
            tblSend.Text = this.TryFindResource("Sending") as string;
            bdSend.IsEnabled = false;
            tblSend.IsEnabled = false;
            bdSend.Background = (Brush)new BrushConverter().ConvertFromString("#FFBDC1CD");

            new AsyncRequestExecuter<VerifyMessageSendedResponse>()
            .ConfigureRequest(_userVerifyService.SendVerifyCode0(new VerifyMessageRequest()
            {
                UserName = tbxUserName.Text.Trim(),
                VerifyMode = (bool)rbtCellPhone.IsChecked ? "p" : "m",
                CustomerCode = ""
            }, "changepassword"))
            .UseResponseHander((o) =>
            {
                // An unknown user or an account with no phone or no mail gets an inline message
                // under the user name, and no request id is stored.
                if (o.Code == RestfulService.Authentication.ResponseCode.User_Not_Found.ToString() || o.Code == RestfulService.Authentication.ResponseCode.UserPhone_Empty.ToString() || o.Code == RestfulService.Authentication.ResponseCode.UserMail_Empty.ToString())
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        userMsg.Text = RestfulService.Authentication.ResponseCode.GetMsg(o.Code);
                        userMsg.Visibility = Visibility.Visible;
                        tblSend.Text = this.TryFindResource("Send") as string;
                        bdSend.IsEnabled = true;
                        tblSend.IsEnabled = true;
                        bdSend.Background = (Brush)new BrushConverter().ConvertFromString("#FF7485B7");
                    }), null);
                }
                else if (o.Code != RestfulService.Authentication.ResponseCode.SUCCESS.ToString())
                {
                    // Other failures still keep the returned request id and user data, then show a
                    // popup and restore the send button.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        userMsg.Visibility = Visibility.Collapsed;
                        _requestId = o.RequestId;
                        _userId = o.Data;
                        ScpMessageBox.Show(RestfulService.Authentication.ResponseCode.GetMsg(o.Code), MessageBoxImage.Hand);
                        tblSend.Text = this.TryFindResource("Send") as string;
                        bdSend.IsEnabled = true;
                        tblSend.IsEnabled = true;
                        bdSend.Background = (Brush)new BrushConverter().ConvertFromString("#FF7485B7");
                    }), null);
                }
                else
                {
                    // On success the returned o.Data is passed through FuzzyPhone or FuzzyMail,
                    // chosen by the phone radio, appended to the matching resource text, and the
                    // countdown is started.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        userMsg.Visibility = Visibility.Collapsed;
                        sendMsg.Visibility = Visibility.Visible;
                        _requestId = o.RequestId;
                        _userId = o.Data;
                        if ((bool)rbtCellPhone.IsChecked)
                        {
                            sendMsg.Text = this.TryFindResource("SendMsgToPhone") as string + FuzzyHelper.FuzzyPhone(o.Data);
                        }
                        else
                        {
                            sendMsg.Text = this.TryFindResource("SendMsgToMail") as string + FuzzyHelper.FuzzyMail(o.Data);
                        }
                        SetContorlTimer(_countSecond, 1);
                    }), null);
                }
            })
            .SetFinallyHandler(new Action(() =>
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    
                }), null);
            }))
            .Error((IRestResponse<VerifyMessageSendedResponse> res) =>
            {
                // Same error handling as the verify calls, plus restoring the send button so
                // another attempt is possible.
                string errorMsg;
                if (!RestfulService.ResponseErrorHelper.TryAnalysisGeneralError(res, out errorMsg))
                {
                    errorMsg = res.ErrorMessage;
                }
                Dispatcher.Invoke(new Action(() =>
                {
                    ScpMessageBox.Show(errorMsg, MessageBoxImage.Hand);
                    tblSend.Text = this.TryFindResource("Send") as string;
                    bdSend.IsEnabled = true;
                    tblSend.IsEnabled = true;
                    bdSend.Background = (Brush)new BrushConverter().ConvertFromString("#FF7485B7");
                }), null);
            })
            .Execute();
        }

        /// <summary>
        /// 加载基本样式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CNavPage_Loaded(object sender, RoutedEventArgs e)
        {
            //加载步骤条
            var control = new ProgressDisplayControl();
            // ActualWidth of the container is available by the time Loaded fires, and 20 is
            // subtracted from it. The bar has three resource-labelled steps and marks step 1 as
            // current.
            control.Width = progress.ActualWidth - 20;
            control.Height = 100;
            control.StepCount = 3;
            control.CurrentStepNum = 1;
            control.ProgressStepCompletionTime = new List<string> { 
                    this.TryFindResource("VerifyInformation") as string, 
                    this.TryFindResource("FillInServiceCode") as string, 
                    this.TryFindResource("BindingSuccess") as string 
                };
            progress.Children.Add(control);
            control.LoadProgress();

            // When application properties hold oldUserBasicInfo, its UserName fills the box and
            // the box is locked, so codes can only be sent for that account.
            if (Application.Current.Properties.Contains("oldUserBasicInfo"))
            {
                var oldUserBasicInfo = Application.Current.Properties["oldUserBasicInfo"] as Desktop.Domain.Model.UserBasicInfo;
                tbxUserName.Text = oldUserBasicInfo.UserName;
                tbxUserName.IsEnabled = false;
            }
        }

        private void tbxUserName_LostFocus(object sender, RoutedEventArgs e)
        {
            // Trimming here turns a whitespace-only name into an empty one, so the send check
            // rejects it.
            tbxUserName.Text = tbxUserName.Text.Trim();
        }

        private void tbxVerifyCode_LostFocus(object sender, RoutedEventArgs e)
        {
            // Same checks as the next button, but without a spinner. Success sets the flag and
            // shows imgVerifyCode without advancing, and failure writes the message into sendMsg.
            string verifyCode = tbxVerifyCode.Text;

            if (string.IsNullOrWhiteSpace(verifyCode))
            {
                tbxVerifyCode.Text = string.Empty;
                return;
            }
            verifyCode = verifyCode.Trim();

            if (!String.IsNullOrEmpty(_requestId))
            {
                _verifySuccess = false;

                new AsyncRequestExecuter<VerifyResponse>()
                .ConfigureRequest(_userVerifyService.Verify(new VerifyRequest()
                {
                    RequestId = _requestId,
                    VerifyCode = verifyCode,
                    VerifyMode = (bool)rbtCellPhone.IsChecked ? "p" : "m",
                    Account = tbxUserName.Text.Trim()
                }, "changepassword"))
                .UseResponseHander((o) =>
                {
                    if (o.Code != RestfulService.Authentication.ResponseCode.SUCCESS.ToString())
                    {
                        Dispatcher.Invoke(new Action(() =>
                        {
                            userMsg.Visibility = Visibility.Collapsed;
                            sendMsg.Text = RestfulService.Authentication.ResponseCode.GetMsg(o.Code);
                        }), null);
                        return;
                    }

                    // The flag is set before the icon is shown, so a next click made after this
                    // point skips the server.
                    _verifySuccess = true;
                    Dispatcher.Invoke(new Action(() =>
                    {
                        imgVerifyCode.Visibility = Visibility.Visible;
                    }), null);
                })
                .Error((IRestResponse<VerifyResponse> res) =>
                {
                    string errorMsg;
                    if (!RestfulService.ResponseErrorHelper.TryAnalysisGeneralError(res, out errorMsg))
                    {
                        errorMsg = res.ErrorMessage;
                    }
                    Dispatcher.Invoke(new Action(() =>
                    {
                        ScpMessageBox.Show(errorMsg, MessageBoxImage.Hand);
                    }), null);
                })
                .Execute();
            }
        }

        /// <summary>
        /// 隐藏ToolTip
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StackPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Moving focus to btn at Render priority lets the current click finish first. If a
            // text box held focus, this raises its LostFocus handler, which trims the name or
            // verifies the code.
            Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() =>
            {
                btn.Focus();
            }));
        }
    }
}
