/*
 * Gates remote control behind a mail verification step: the user asks for a code to be sent to the
 * mail account given to the constructor, then enters it. A successful check writes an operation
 * log entry and closes the dialog with a true result. The send handler sets the shared request id
 * and send flag that the confirm handler reads later, so a code can only be checked after a send
 * has succeeded. While no code has been sent, or the box is blank, confirm instead reruns the
 * remote service's inner-user check and closes only if that now passes. A dispatcher timer counts
 * down before the send button can be used again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.Remote;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Account.Implement;
using LANTAVO.Desktop.RestfulService.Authentication;
using LANTAVO.Desktop.RestfulService.Record;
using LANTAVO.Desktop.WPF.Utility;

namespace LANTAVO.Desktop.Components.Core
{
    /// <summary>
    /// InnerUserRemoteControlLimitWindow.xaml 的交互逻辑
    /// </summary>
    public partial class InnerUserRemoteControlLimitWindow : WindowBase
    {
        private const string LOG_NAME = "InnerUserRemoteControlLimitWindow";

        /// <summary>
        /// Length of the resend countdown in seconds, passed to SetContorlTimer after a successful
        /// send.
        /// </summary>
        private int _countSecond = 300;

        /// <summary>
        /// True only after the latest send returned success; the confirm handler takes the
        /// verification path only while it is set.
        /// </summary>
        private bool _sendVerify;

        /// <summary>
        /// Written by the verify response handler and read right after the synchronous verify call
        /// returns.
        /// </summary>
        private bool _verifySuccess;

        private string _userId;

        /// <summary>
        /// Request id from the send response; the verify request carries it, and verification is
        /// skipped while it is empty.
        /// </summary>
        private string _requestId;

        private string _email;

        /// <summary>
        /// Mail account the code is sent to; it is also sent as the verify account and recorded in
        /// the log.
        /// </summary>
        private string _userName;

        public InnerUserRemoteControlLimitWindow(string userName, Window owner)
        {
            InitializeComponent();

            if (owner != null)
            {
                Owner = owner;
            }
            _sendVerify = false;
            _verifySuccess = false;
            _userName = userName;
        }

        /// <summary>
        /// Disables the send button and shows the sending text, then requests a code by mail. Every
        /// outcome except success restores the button, while success starts the countdown that
        /// keeps it disabled.
        /// </summary>
        private void bdSendVerifyCode_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Cleared first so that a code from an earlier send cannot be verified while this
            // request is pending or after it fails.
            _sendVerify = false;
            tblSend.Text = TryFindResource("Sending") as string;
            bdSendVerifyCode.IsEnabled = false;
            tblSend.IsEnabled = false;
            // The grey brush goes with the disabled state; the orange brush set in the handlers
            // goes with the usable state.
            bdSendVerifyCode.Background = (Brush)new BrushConverter().ConvertFromString("#FFBDC1CD");
            VerifyMessageRequest req = new VerifyMessageRequest();
            req.VerifyMode = "m";
            req.Data = _userName;
            IUserVerifyService _service = new UserVerifyService();
            // Executed asynchronously, so each handler marshals its control changes through
            // Dispatcher.Invoke.
            new AsyncRequestExecuter<VerifyMessageSendedResponse>().ConfigureRequest(
               _service.SendVerifyCodeByMail(req, "changepassword")
              ).UseResponseHander(o =>
              {
                  // These account-related codes only restore the button, with no message box,
                  // unlike the other failure codes below.
                  if (o.Code == ResponseCode.User_Not_Found.ToString() ||
                  o.Code == ResponseCode.UserMail_Empty.ToString()
                  || o.Code == ResponseCode.WEIXIN_User.ToString()
                  || o.Code == ResponseCode.ERP_User.ToString())
                  {
                      this.Dispatcher.Invoke(new Action(() =>
                      {
                          tblSend.Text = TryFindResource("SendVerifyCode") as string;
                          bdSendVerifyCode.IsEnabled = true;
                          tblSend.IsEnabled = true;
                          bdSendVerifyCode.Background = (Brush)new BrushConverter().ConvertFromString("#e87028");
                      }));
                  }
                  else if (o.Code != ResponseCode.SUCCESS.ToString())
                  {
                      this.Dispatcher.Invoke(new Action(() =>
                      {
                          _requestId = o.RequestId;
                          _userId = o.UserId;
                          // Any other non-success code shows its mapped message and restores the
                          // button.
                          ScpMessageBox.Show(ResponseCode.GetMsg(o.Code), MessageBoxImage.Error);
                          tblSend.Text = TryFindResource("SendVerifyCode") as string;
                          bdSendVerifyCode.IsEnabled = true;
                          tblSend.IsEnabled = true;
                          bdSendVerifyCode.Background = (Brush)new BrushConverter().ConvertFromString("#e87028");
                      }));
                  }
                  else
                  {
                      this.Dispatcher.Invoke(new Action(() =>
                      {
                          _requestId = o.RequestId;
                          _userId = o.UserId;
                          _email = o.Data;
                          _sendVerify = true;
                          // Starts the countdown that keeps the button disabled; its first tick
                          // comes one interval later.
                          this.SetContorlTimer(this._countSecond, 1);
                      }));
                  }
              }).Error(
                res =>
                {
                    string errorMsg;
                    // Falls back to the raw error message when the helper cannot produce a general
                    // error text.
                    if (!ResponseErrorHelper.TryAnalysisGeneralError(res, out errorMsg, null))
                    {
                        errorMsg = res.ErrorMessage;
                    }
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
                        tblSend.Text = TryFindResource("SendVerifyCode") as string;
                        bdSendVerifyCode.IsEnabled = true;
                        tblSend.IsEnabled = true;
                        bdSendVerifyCode.Background = (Brush)new BrushConverter().ConvertFromString("#e87028");
                    }));
                }
              ).Execute();
        }

        /// <summary>
        /// 异常提示登录
        /// </summary>
        private void btnReConnect_Click(object sender, RoutedEventArgs e)
        {
            // The verification path needs both a successful send and a non-blank code; otherwise
            // the else branch rechecks inner-user status instead.
            if (_sendVerify && !string.IsNullOrWhiteSpace(tbxVerifyCode.Text.Trim()))
            {
                String verifyCode = tbxVerifyCode.Text;
                if (string.IsNullOrWhiteSpace(verifyCode))
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        ScpMessageBox.Show(TryFindResource("VerifyCodeError") as string, MessageBoxImage.Error);
                    }));
                    return;
                }
                verifyCode = verifyCode.Trim();
                if (!string.IsNullOrEmpty(_requestId))
                {
                    _verifySuccess = false;
                    IUserVerifyService _service = new UserVerifyService();
                    var spinner = new Spinner();
                    spinner.Owner = Window.GetWindow(this);
                    new AsyncRequestExecuter<VerifyResponse>().UseSpinner(spinner).ConfigureRequest(
                        _service.Verify(new VerifyRequest
                        {
                            RequestId = _requestId,
                            VerifyCode = verifyCode,
                            VerifyMode = "m",
                            Account = _userName
                        }, "changepassword")
                        ).UseResponseHander(o =>
                        {
                            if (o.Code != ResponseCode.SUCCESS.ToString())
                            {
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    ScpMessageBox.Show(TryFindResource("VerifyCodeError") as string, MessageBoxImage.Error);
                                }));
                            }
                            else
                            {
                                _verifySuccess = true;
                            }
                        }).Error(
                      res =>
                      {
                          string errorMsg;
                          if (!ResponseErrorHelper.TryAnalysisGeneralError(res, out errorMsg, null))
                          {
                              errorMsg = res.ErrorMessage;
                          }
                          this.Dispatcher.Invoke(new Action(() =>
                          {
                              ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
                          }));
                      }
                    ).ExecuteSynch(true);
                    // The flag is read as soon as ExecuteSynch returns, so the dialog closes only
                    // if the response handler has already set it. A failed check leaves the window
                    // open for another try.
                    if (_verifySuccess)
                    {
                        // The log is written before DialogResult is set, because setting it closes
                        // the dialog.
                        saveVerifyLog();
                        this.DialogResult = true;
                    }
                }
            }
            else
            {
                // The current user's remote service supplies the inner-user flag that decides
                // below whether the dialog may close.
                IRemoteService currentRemoteService = RemoteServiceManager.GetInstance().GetRemoteService(ApplicationContext.Current.UserId);
                // Resets the flag before forcing a fresh check, whose outcome is then read from
                // IsZentelixInner.
                currentRemoteService.IsRunCheckZentelixInnerInfo = false;
                // The flag below is read right after this call returns, so it closes the window
                // only if the check has updated it by then.
                currentRemoteService.CheckZentelixInnerInfo(Window.GetWindow(this), true);
                //已经是内部员工了，关闭此窗口
                if (currentRemoteService.IsZentelixInner)
                {
                    this.DialogResult = true;
                }
                else
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        ScpMessageBox.Show(TryFindResource("ReConnectError") as string, MessageBoxImage.Error);
                    }));
                }
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Builds a JSON record of where the verification took place and stores it as a remote
        /// desktop service operation log entry for the current user.
        /// </summary>
        private void saveVerifyLog()
        {
            string logMsg = JsonHelper.SerializeObject(new RemoteViewerVerifyLog
            {
                Ip = IPAddressHelper.GetLocalIp() + "/" + IPAddressHelper.GetExtenalIpAddress(),
                DeviceName = Environment.MachineName + "$" + ApplicationContext.Current.UserName,
                CurrentServiceCode = UserSession.Current.ServiceCode,
                VerifyMail = _userName
            }, true, false, "yyyy-MM-dd HH:mm:ss");

            RecordLogWriteHelper.AddOperationLogV2(logMsg, OperateType.RemoteDesktopService.ToString(), "true", LOG_NAME, ApplicationContext.Current.UserId, true, true);
        }

        /// <summary>
        /// 设置发送验证码按钮的倒计时
        /// </summary>
        /// <param name="time">总时间</param>
        /// <param name="interval">时间间隔</param>
        public void SetContorlTimer(int time, int interval = 1)
        {
            // Counter shared by the tick lambda. With time 300 and interval 1, the first tick
            // after one second shows the label with 300 and decrements. The 300th tick shows 1 and
            // reaches 0, and the 301st restores the plain label, re-enables the button and stops
            // the timer.
            int nTime = time;
            // 间隔  单位：步长为秒    
            int nInter = interval;

            // 默认内容信息
            string sText = this.TryFindResource("SendVerifyCode") as string;
            // DispatcherTimer ticks run on the UI thread, so the handler changes controls without
            // Dispatcher.Invoke.
            DispatcherTimer timer = new DispatcherTimer();
            // While time remains, each tick keeps the button disabled and grey and shows the
            // remaining seconds as label(seconds).
            timer.Tick += new EventHandler((sender, e) => { Action action = () => { if (nTime > 0) { tblSend.Text = String.Format("{0}({1})", sText, nTime); bdSendVerifyCode.IsEnabled = false; tblSend.IsEnabled = false; 
                                bdSendVerifyCode.Background = (Brush)new BrushConverter().ConvertFromString("#FFBDC1CD");
                                nTime--; } else { tblSend.Text = sText; 
                                bdSendVerifyCode.IsEnabled = true; 
                                tblSend.IsEnabled = true; 
                                bdSendVerifyCode.Background = (Brush)new BrushConverter().ConvertFromString("#e87028"); 
                                timer.Stop(); 
                                // The interval argument is taken as whole seconds.
                                timer = null; } }; action.Invoke(); }); timer.Interval = new TimeSpan(0, 0, nInter); timer.Start();
        }
    }
}
