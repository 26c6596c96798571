/*
 * Runs a dialog that mails a verification code for the given account and then checks the code the
 * user types back. The two-argument constructor requests a code at once, and the send button can
 * request it again. A successful send stores the request id and user id from the response, then
 * starts a countdown that keeps the send button disabled. A check needs that stored request id. A
 * successful check sets DialogResult to true, which closes the window when it was shown modally.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Enums;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Account.Implement;
using LANTAVO.Desktop.RestfulService.Authentication;
using LANTAVO.Desktop.WPF.Utility;
using RestSharp;
namespace LANTAVO.Desktop.Shell.Account.AccountVerify
{
    /// <summary>
    /// AccountVerifyWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AccountVerifyWindow : WindowBase
    {        
        /// <summary>
        /// Created in Init and used for both the send request and the verify request.
        /// </summary>
        private IUserVerifyService _userVerifyService;
        /// <summary>
        /// Sent as the request data on every send and as Account on every verify request.
        /// </summary>
        private string _account = "";
        /// <summary>
        /// Used only for display, after FuzzyHelper.FuzzyMail masks it in the sent-to message.
        /// </summary>
        private string _mail = "";
        private string _userId;
        /// <summary>
        /// Set by any send response that reaches the non-success or success branch; a check click
        /// does nothing while it is null or empty.
        /// </summary>
        private string _requestId;
        /// <summary>
        /// Holds the Data field of a successful send response.
        /// </summary>
        private string _email;
        /// <summary>
        /// Countdown length in seconds for SetContorlTimer; with the default one-second interval,
        /// 300 keeps the send button locked for five minutes.
        /// </summary>
        private int _countSecond = 300;
        /// <summary>
        /// Read once in Init from ApplicationContext.
        /// </summary>
        private bool isCNArea;
        /// <summary>
        /// Latched true after a successful check. It makes later check clicks return at once and
        /// lets the finally handler set DialogResult.
        /// </summary>
        private bool _verifySuccess;

        public AccountVerifyWindow()
        {
            Init();
        }

        public AccountVerifyWindow(string account,string email)
        {
            // Init must run first because it resets _account and _mail to empty, which would wipe
            // values assigned before it.
            Init();
            _account = account;
            _mail = email;
            // Requests a code immediately, so the window opens with the send button in its sending
            // state.
            sendVerify();
        }

        private void Init()
        {
            // Builds the named controls, such as tblSend, bdSend, sendMsg and verifyMsg, that
            // every other method touches.
            InitializeComponent();        
            _account = "";
            _mail = "";
            isCNArea = ApplicationContext.Current.IsCNArea;
            _userVerifyService = new UserVerifyService(); 
        }
      
        private void tbxVerifyCode_LostFocus(object sender, RoutedEventArgs e)
        {
        }
    
        private void bdSend_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            sendVerify();
        }

        /// <summary>
        /// Disables the send button and shows the Sending text, then sends the account with the
        /// "changepassword" purpose through AsyncRequestExecuter. The response handler splits
        /// result codes three ways: four account conditions quietly restore the button, other
        /// failures show a message, and success starts the countdown. All control updates go
        /// through Dispatcher.Invoke, so they run on the window's thread whichever thread runs the
        /// handler.
        /// </summary>
        private void sendVerify()
        {
            tblSend.Text = TryFindResource("Sending") as string;
            bdSend.IsEnabled = false;
            tblSend.IsEnabled = false;
            bdSend.Background = (Brush)(new BrushConverter()).ConvertFromString("#FFBDC1CD");

            VerifyMessageRequest verifyMessageRequest = new VerifyMessageRequest();            
            verifyMessageRequest.VerifyMode = "m";
            verifyMessageRequest.Data = _account;                            
            var tsk = isCNArea ? _userVerifyService.SendVerifyCodeForCN(verifyMessageRequest, "changepassword") : _userVerifyService.SendVerifyCodeForCN(verifyMessageRequest, "changepassword");
            new AsyncRequestExecuter<VerifyMessageSendedResponse>()
                .ConfigureRequest(tsk)
                .UseResponseHander(
                    o =>
                    {
                        // These four account states end the attempt without a message: the button
                        // goes back to its idle text, enabled state and background.
                        if (o.Code == ResponseCode.User_Not_Found.ToString() //用户不存在
                            || o.Code == ResponseCode.UserMail_Empty.ToString() // 该用户未绑定邮箱
                            || o.Code == ResponseCode.WEIXIN_User.ToString() // 该用户为微信用户
                            || o.Code == ResponseCode.ERP_User.ToString()  // 该用户为ERP用户
                            )
                        {
                            Dispatcher.Invoke(new System.Action(() =>
                            {
                                tblSend.Text = TryFindResource("GetVerificationCode") as string;
                                bdSend.IsEnabled = true;
                                tblSend.IsEnabled = true;
                                bdSend.Background = (Brush)(new BrushConverter()).ConvertFromString("#FF7485B7");
                            }));
                            return;
                        }
                        else if (o.Code != ResponseCode.SUCCESS.ToString())
                        {
                            // Any other non-success code shows the text mapped by
                            // ResponseCode.GetMsg and re-enables the button. The request id and
                            // user id from the response are still stored here.
                            Dispatcher.Invoke(new System.Action(() =>
                            {
                                _requestId = o.RequestId;
                                _userId = o.UserId;
                                ScpMessageBox.Show(ResponseCode.GetMsg(o.Code), MessageBoxImage.Error);
                                tblSend.Text = TryFindResource("GetVerificationCode") as string;
                                bdSend.IsEnabled = true;
                                tblSend.IsEnabled = true;
                                bdSend.Background = (Brush)(new BrushConverter()).ConvertFromString("#FFe87028");
                            }));
                            return;
                        }

                        // On success the sent message replaces any earlier verify error, and the
                        // countdown begins.
                        Dispatcher.Invoke(new System.Action(() =>
                        {
                             sendMsg.Visibility = Visibility.Visible;
                             verifyMsg.Visibility = Visibility.Hidden;

                            _requestId = o.RequestId;
                            _userId = o.UserId;                            
                            _email = o.Data;
                           // The address shown is the constructor's email, masked by
                           // FuzzyHelper.FuzzyMail, not the response Data.
                           sendMsg.Text = TryFindResource("SendMsgToMail") as string + " " + FuzzyHelper.FuzzyMail(_mail) + " " + TryFindResource("VerificationTimeLimit");
                            // The countdown keeps the button disabled until it reaches zero, which
                            // blocks a new send during that time.
                            SetContorlTimer(_countSecond);
                        }));
                    }
                )
                 .SetFinallyHandler(() =>
                 {
                     Dispatcher.Invoke(new System.Action(() =>
                     {
                     }));
                 }
                )
                .Error((res) =>
                       {
                           string errorMsg;
                           // For transport or HTTP failures, a general error recognised by
                           // ResponseErrorHelper supplies the text; otherwise the RestSharp
                           // ErrorMessage is shown.
                           if (!ResponseErrorHelper
                               .TryAnalysisGeneralError(res, out errorMsg))
                           {
                               errorMsg = res.ErrorMessage;
                           }

                           Dispatcher.Invoke(new System.Action(() =>
                           {
                               ScpMessageBox.Show(errorMsg, System.Windows.MessageBoxImage.Error);
                               tblSend.Text = TryFindResource("GetVerificationCode") as string;
                               bdSend.IsEnabled = true;
                               tblSend.IsEnabled = true;
                               bdSend.Background = (Brush)(new BrushConverter()).ConvertFromString("#FFe87028");
                           }));
                       }
                )
                .Execute();
        }

       

        /// <summary>
        /// Ignores clicks once verified and clears an entry that is only whitespace. It trims the
        /// code and sends a verify request only when a send has produced a request id; otherwise
        /// the click has no effect.
        /// </summary>
        private void brCheckVerifyCode_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_verifySuccess)
            {
                return;
            }
            string verifyCode = tbxVerifyCode.Text;
            if (string.IsNullOrWhiteSpace(verifyCode))
            {
                tbxVerifyCode.Text = string.Empty;
                return;
            }
            verifyCode = verifyCode.Trim();

            if(!string.IsNullOrEmpty(_requestId))
            {
                _verifySuccess = false;
                // The spinner is owned by the containing window and is passed to the executer,
                // which handles it during the request.
                Spinner sw = new Spinner();
                sw.Owner = Window.GetWindow(this);
                var tsk = _userVerifyService.Verify(new VerifyRequest() { RequestId = _requestId, VerifyCode = verifyCode, VerifyMode = "m", Account = _account }, "changepassword");
                new AsyncRequestExecuter<VerifyResponse>()
                    .UseSpinner(sw)
                    .ConfigureRequest(tsk)
                    .UseResponseHander(
                        o =>
                        {
                            // A rejected code hides the sent message and shows the mapped reason
                            // in its place. _verifySuccess stays false, so the dialog stays open
                            // for another try.
                            if (o.Code != ResponseCode.SUCCESS.ToString())
                            {
                                Dispatcher.Invoke(new System.Action(() =>
                                {
                                    sendMsg.Visibility = Visibility.Hidden;
                                    verifyMsg.Text = ResponseCode.GetMsg(o.Code);
                                    verifyMsg.Visibility = Visibility.Visible;
                                }));
                                return;
                            }                           
                            // Set on whichever thread runs the response handler, then read by the
                            // finally handler on the dispatcher.
                            _verifySuccess = true;                            
                        }
                    )
                    .Error((res) =>
                           {
                               string errorMsg;
                               if (!ResponseErrorHelper
                                   .TryAnalysisGeneralError(res, out errorMsg))
                               {
                                   errorMsg = res.ErrorMessage;
                               }
                               Dispatcher.Invoke(new System.Action(() =>
                               {
                                    ScpMessageBox.Show(errorMsg, System.Windows.MessageBoxImage.Error);
                               }));
                               
                           }  
                    )
                    .SetFinallyHandler(() =>
                    {
                        // Runs after either the response or the error path; only a successful
                        // verification sets DialogResult.
                        Dispatcher.Invoke(new System.Action(() =>
                        {
                            if (_verifySuccess)
                            {
                                this.DialogResult = true;
                            }
                        }));
                    }
                    )
                    .Execute();
            }           
        }

       

        //计时器
        /// <summary>
        /// （循环执行）
        /// </summary>
        /// <param name="time">时间</param>
        /// <param name="interval">间隔</param>
        public void SetContorlTimer(int time, int interval = 1)
        {
            // nTime is captured by the Tick closure, so each tick counts down this local and not
            // _countSecond. With time 300 the first tick shows 300 and the 300th shows 1; the
            // 301st tick restores the button and stops the timer.
            var nTime = time; //秒
            var sText = TryFindResource("GetVerificationCode") as string;
            Int32 nInterval = interval; //x秒执行一步
            // A new timer is created for each call and stops itself in its final tick.
            DispatcherTimer timer = new DispatcherTimer();
            timer.Tick += new EventHandler(
                (object sender, EventArgs e) =>
                {
                    if (nTime > 0)
                    {
                        tblSend.Text = string.Format("{0}({1})", sText, nTime);
                        bdSend.IsEnabled = false;
                        tblSend.IsEnabled = false;
                        bdSend.Background = (Brush)(new BrushConverter()).ConvertFromString("#FFBDC1CD");
                        nTime--;
                    }
                    else
                    {
                        tblSend.Text = sText;
                        bdSend.IsEnabled = true;
                        tblSend.IsEnabled = true;
                        bdSend.Background = (Brush)(new BrushConverter()).ConvertFromString("#FFe87028");
                        timer.Stop();
                        timer = null;
                    }
                }
          );

            // interval fills the seconds field of the TimeSpan, so it counts whole seconds; the
            // first Tick fires one interval after Start.
            timer.Interval = new TimeSpan(0, 0, nInterval);
            timer.Start();
        }
     
       
    }
}
