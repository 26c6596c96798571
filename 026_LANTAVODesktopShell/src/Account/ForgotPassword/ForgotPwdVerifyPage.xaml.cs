/*
 * Runs the first of three forgot-password steps: the user enters a mail address or phone number,
 * asks for a verification code, then submits the code. bdSend_MouseLeftButtonUp checks the input
 * and sends the request. The phone route first checks the account and then calls SendPhoneVerify.
 * A successful send stores the request id, user id and mail in fields, publishes ForgotPwdUserId,
 * ForgotPwdMail and ForgotPwdPhone in Application.Current.Properties, and starts the
 * SetContorlTimer countdown. btnNext_MouseLeftButtonUp only sends a request once a send has
 * produced a request id; on success it stores ForgotPwdVerifyCode and raises NextClicked. Response
 * callbacks reach the controls through Dispatcher.Invoke.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Account.Implement;
using LANTAVO.Desktop.RestfulService.Authentication;
using LANTAVO.Desktop.WPF.Utility;
using LANTAVO.Desktop.Core;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Documents;

namespace LANTAVO.Desktop.Shell.Account.ForgotPassword
{
    /// <summary>
    /// ForgotPwdVerifyPage.xaml 的交互逻辑
    /// </summary>
    public partial class ForgotPwdVerifyPage : CNavPage
    {
        /// <summary>
        /// Created in OnInitialized rather than in the constructor; every send and verify request
        /// in this page goes through it.
        /// </summary>
        IUserVerifyService _userVerifyService;
        /// <summary>
        /// Countdown length in seconds handed to SetContorlTimer; with the default one-second
        /// interval that is 300 counting ticks.
        /// </summary>
        private int _countSecond = 300;
        /// <summary>
        /// Host window whose Height is changed here; it must be assigned before the page loads,
        /// because CNavPage_Loaded and the success handlers set its Height.
        /// </summary>
        public UserForgotPwdWindow _userForgotPwdWindow;
        /// <summary>
        /// Once true, the Next button skips verification and only raises NextClicked.
        /// </summary>
        private bool _verifySuccess = false;
        string _userId;
        /// <summary>
        /// Filled from send responses; while it is null or empty, the Next button sends no verify
        /// request.
        /// </summary>
        string _requestId;
        string _email;
        string _phone;
        /// <summary>
        /// Read in CNavPage_Loaded; it picks the mail send service, the window heights and whether
        /// mail text is format-checked.
        /// </summary>
        bool isCNArea;

        public ForgotPwdVerifyPage()
        {
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            // OnInitialized runs before Loaded and before any click handler, so the service exists
            // when the buttons are used.
            _userVerifyService = new UserVerifyService();

            base.OnInitialized(e);
        }

        /// <summary>
        /// Checks the typed account against the chosen mode, locks the send button and starts the
        /// matching asynchronous request. Every failure path puts the button back in its enabled
        /// state.
        /// </summary>
        private void bdSend_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            string account = tbxUserEmail.Text;

            // Blank input only shows a mode-specific warning; no request is made.
            if (string.IsNullOrWhiteSpace(account))
            {
                if (rbtMail.IsChecked.Value)
                {
                    ScpMessageBox.Show(this.TryFindResource("ForgotPwdEnterMail1") as string, MessageBoxImage.Warning);
                }
                else if (rbtCellPhone.IsChecked.Value)
                {
                    ScpMessageBox.Show(this.TryFindResource("ForgotPwdEnterCellPhone") as string, MessageBoxImage.Warning);
                }
                return;
            }

            account = account.Trim();

            if (rbtMail.IsChecked.Value)
            {
                // When isCNArea is true, mail text gets no client-side format check and is passed
                // straight to the request.
                if (!isCNArea)
                {
                    if (!RegexUtil.IsEmail(account))
                    {
                        ScpMessageBox.Show(this.TryFindResource("MailIsWrong") as string, MessageBoxImage.Error);
                        return;
                    }

                    // A well-formed address can still be refused here by the separate
                    // IsZentelixEmail check.
                    if (RegexUtil.IsZentelixEmail(account))
                    {
                        ScpMessageBox.Show(this.TryFindResource("MailIsZentelix") as string, MessageBoxImage.Warning);
                        return;
                    }
                }
            }
            else if (rbtCellPhone.IsChecked.Value)
            {
                // Phone numbers are pattern-checked in every area.
                if (!RegexUtil.IsPhone(account))
                {
                    ScpMessageBox.Show(this.TryFindResource("CellPhoneIsWrong") as string, MessageBoxImage.Error);
                    return;
                }
            }


            // Locks the button and shows the sending text while the request is in flight, so
            // repeated clicks cannot start parallel sends.
            tblSend.Text = this.TryFindResource("Sending") as string;

            bdSend.IsEnabled = false;
            tblSend.IsEnabled = false;
            bdSend.Background = (Brush)(new BrushConverter().ConvertFromString("#FFBDC1CD"));

            VerifyMessageRequest verifyMessageRequest = new VerifyMessageRequest();
            // "m" marks mail and "p" marks phone; the verify request in btnNext_MouseLeftButtonUp
            // uses the same codes.
            verifyMessageRequest.VerifyMode = rbtMail.IsChecked.Value ? "m" : "p";
            verifyMessageRequest.Data = account;

            // The phone route takes two requests: an account check here, then SendPhoneVerify for
            // the code itself.
            if (rbtCellPhone.IsChecked.Value)
            {
                // Kept so that SendPhoneVerify and the published ForgotPwdPhone property use the
                // trimmed number.
                _phone = account;

                // The phone account check always uses CheckActiveAccountByCellPhoneForCN, whatever
                // isCNArea holds.
                new AsyncRequestExecuter<VerifyMessageSendedResponse>()
                    .ConfigureRequest(_userVerifyService.CheckActiveAccountByCellPhoneForCN(verifyMessageRequest.Data))
                    .UseResponseHander(o =>
                    {

                        // These four account-level codes show their message inline in userMsg
                        // instead of in a dialog, and they restore the send button.
                        if (o.Code == ResponseCode.User_Not_Found.ToString()
                            || o.Code == ResponseCode.UserMail_Empty.ToString()
                            || o.Code == ResponseCode.WEIXIN_User.ToString()
                            || o.Code == ResponseCode.ERP_User.ToString())
                        {
                            // The response handler is marshalled to the UI thread with
                            // Dispatcher.Invoke before any control is touched.
                            this.Dispatcher.Invoke(() =>
                            {
                                userMsg.Text = ResponseCode.GetMsg(o.Code);
                                userMsg.Visibility = System.Windows.Visibility.Visible;
                                tblSend.Text = this.TryFindResource("GetVerificationCode") as string;
                                bdSend.IsEnabled = true;
                                tblSend.IsEnabled = true;
                                bdSend.Background = (Brush)(new BrushConverter().ConvertFromString("#FF7485B7"));
                            });
                            return;
                        }

                        // Any other non-success code gets an error dialog and hides the inline
                        // account message.
                        if (o.Code != ResponseCode.SUCCESS.ToString())
                        {
                            this.Dispatcher.Invoke(() =>
                            {
                                userMsg.Visibility = System.Windows.Visibility.Hidden;
                                ScpMessageBox.Show(ResponseCode.GetMsg(o.Code), MessageBoxImage.Error);
                                tblSend.Text = this.TryFindResource("GetVerificationCode") as string;
                                bdSend.IsEnabled = true;
                                tblSend.IsEnabled = true;
                                bdSend.Background = (Brush)(new BrushConverter().ConvertFromString("#FF7485B7"));
                            });
                            return;
                        }

                        // On success only the user id and the mail returned in Data are kept;
                        // _requestId is filled later by SendPhoneVerify's response.
                        if (o.Code == ResponseCode.SUCCESS.ToString())
                        {
                            this.Dispatcher.Invoke(() =>
                            {
                                _userId = o.UserId;
                                _email = o.Data;
                                SendPhoneVerify(_phone);
                            });
                        }

                    }).Error(res =>
                    {
                        // Transport or HTTP failures land here; the general-error helper supplies
                        // the text when it can, and the raw ErrorMessage is used otherwise.
                        string errorMsg;
                        if (!ResponseErrorHelper.TryAnalysisGeneralError(res, out errorMsg))
                        {
                            errorMsg = res.ErrorMessage;
                        }

                        Dispatcher.Invoke(() =>
                        {
                            ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
                            tblSend.Text = this.TryFindResource("GetVerificationCode") as string;
                            bdSend.IsEnabled = true;
                            tblSend.IsEnabled = true;
                            bdSend.Background = (Brush)(new BrushConverter().ConvertFromString("#FF7485B7"));
                        });
                    }).Execute();
            }
            else if (rbtMail.IsChecked.Value)
            {
                // Cleared so that a number from an earlier phone attempt is not published as
                // ForgotPwdPhone for a mail send.
                _phone = null;
                // Mail codes go through SendVerifyCodeForCN when isCNArea is true and through
                // SendVerifyCodeByMail otherwise, both with the "changepassword" purpose.
                new AsyncRequestExecuter<VerifyMessageSendedResponse>()
                    .ConfigureRequest(!isCNArea? _userVerifyService.SendVerifyCodeByMail(verifyMessageRequest, "changepassword") : _userVerifyService.SendVerifyCodeForCN(verifyMessageRequest, "changepassword"))
                    .UseResponseHander(o =>
                    {
                        if (o.Code == ResponseCode.User_Not_Found.ToString()
                            || o.Code == ResponseCode.UserMail_Empty.ToString()
                            || o.Code == ResponseCode.WEIXIN_User.ToString()
                            || o.Code == ResponseCode.ERP_User.ToString())
                        {
                            this.Dispatcher.Invoke(() =>
                            {
                                userMsg.Text = ResponseCode.GetMsg(o.Code);
                                userMsg.Visibility = System.Windows.Visibility.Visible;
                                tblSend.Text = this.TryFindResource("GetVerificationCode") as string;
                                bdSend.IsEnabled = true;
                                tblSend.IsEnabled = true;
                                bdSend.Background = (Brush)(new BrushConverter().ConvertFromString("#FF7485B7"));
                            });
                            return;
                        }

                        if (o.Code != ResponseCode.SUCCESS.ToString())
                        {
                            this.Dispatcher.Invoke(() =>
                            {
                                userMsg.Visibility = System.Windows.Visibility.Hidden;
                                // On this mail failure path the request id and user id from the
                                // response are still kept.
                                _requestId = o.RequestId;
                                _userId = o.UserId;
                                ScpMessageBox.Show(ResponseCode.GetMsg(o.Code), MessageBoxImage.Error);
                                tblSend.Text = this.TryFindResource("GetVerificationCode") as string;
                                bdSend.IsEnabled = true;
                                tblSend.IsEnabled = true;
                                bdSend.Background = (Brush)(new BrushConverter().ConvertFromString("#FF7485B7"));
                            });
                            return;
                        }

                        // Success: shows the sent-to message, grows the layout, starts the
                        // countdown and publishes the ids.
                        this.Dispatcher.Invoke(() =>
                        {
                            userMsg.Visibility = System.Windows.Visibility.Hidden;
                            sendMsg.Visibility = System.Windows.Visibility.Visible;
                            _requestId = o.RequestId;
                            _userId = o.UserId;
                            _email = o.Data;

                            // The heights are 20 more than those set in CNavPage_Loaded (430 to
                            // 450 and 380 to 400 when isCNArea, otherwise 380 to 400 and 330 to
                            // 350), which leaves room for sendMsg and spRemark.
                            if(isCNArea)
                            {
                                this._userForgotPwdWindow.Height = 450;
                                this.Height = 400;
                            }
                            else
                            {
                                this._userForgotPwdWindow.Height = 400;
                                this.Height = 350;
                            }
                            // The address is shown masked through FuzzyHelper.FuzzyMail, followed
                            // by the time-limit text on a second line.
                            sendMsg.Text = this.TryFindResource("SendMsgToMail") as string + " " + FuzzyHelper.FuzzyMail(o.Data) + "\n" + this.TryFindResource("VerificationTimeLimit");
                            spRemark.Visibility = System.Windows.Visibility.Visible;
                            // The countdown keeps the send button disabled until it runs out.
                            this.SetContorlTimer(_countSecond);

                            // Application.Current.Properties rejects a duplicate key on Add, so
                            // each key is removed before it is added again.
                            if (Application.Current.Properties.Contains("ForgotPwdUserId"))
                            {
                                Application.Current.Properties.Remove("ForgotPwdUserId");
                            }
                            // Both branches add the key, so a null user id is stored as a null
                            // value rather than left out.
                            if (_userId != null)
                            {
                                Application.Current.Properties.Add("ForgotPwdUserId", _userId);
                            }
                            else
                                Application.Current.Properties.Add("ForgotPwdUserId", _userId);


                            if (Application.Current.Properties.Contains("ForgotPwdMail"))
                            {
                                Application.Current.Properties.Remove("ForgotPwdMail");
                            }

                            // As with the user id, ForgotPwdMail is written even when _email is
                            // null.
                            if (_email != null)
                            {
                                Application.Current.Properties.Add("ForgotPwdMail", _email);
                            }
                            else
                                Application.Current.Properties.Add("ForgotPwdMail", _email);

                            if (Application.Current.Properties.Contains("ForgotPwdPhone"))
                            {
                                Application.Current.Properties.Remove("ForgotPwdPhone");
                            }

                            // On the mail route _phone was cleared above, so ForgotPwdPhone is
                            // published with a null value.
                            if (_phone != null)
                            {
                                Application.Current.Properties.Add("ForgotPwdPhone", _phone);
                            }
                            else
                            {
                                Application.Current.Properties.Add("ForgotPwdPhone", _phone);
                            }

                        }
                        );
                    }
                    ).SetFinallyHandler(() =>
                    {
                        Dispatcher.Invoke(() => { });
                    }
                    ).Error(res =>
                    {
                        // Failures get the same message handling and button restore as the phone
                        // account check.
                        string errorMsg;
                        if (!ResponseErrorHelper.TryAnalysisGeneralError(res, out errorMsg))
                        {
                            errorMsg = res.ErrorMessage;
                        }

                        Dispatcher.Invoke(() =>
                        {
                            ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
                            tblSend.Text = this.TryFindResource("GetVerificationCode") as string;
                            bdSend.IsEnabled = true;
                            tblSend.IsEnabled = true;
                            bdSend.Background = (Brush)(new BrushConverter().ConvertFromString("#FF7485B7"));
                        });
                    }).Execute();
            }
        }

        /// <summary>
        /// Second phone step, called on the UI thread from the account-check success handler. It
        /// requests the code for the number, and on success mirrors the mail success path: layout,
        /// countdown and the three published properties.
        /// </summary>
        private void SendPhoneVerify(string phoneNumber)
        {
            new AsyncRequestExecuter<VerifyMessageSendedResponse>()
                    .ConfigureRequest(_userVerifyService.SendPhoneVerifyCode(phoneNumber, "changepassword"))
                    .UseResponseHander(v =>
                    {
                        // A failed send still keeps the request id from the response before it
                        // shows the error and restores the button.
                        if (v.Code != ResponseCode.SUCCESS.ToString())
                        {
                            this.Dispatcher.Invoke(() =>
                            {
                                userMsg.Visibility = System.Windows.Visibility.Hidden;
                                _requestId = v.RequestId;
                                ScpMessageBox.Show(ResponseCode.GetMsg(v.Code), MessageBoxImage.Error);
                                tblSend.Text = this.TryFindResource("GetVerificationCode") as string;
                                bdSend.IsEnabled = true;
                                tblSend.IsEnabled = true;
                                bdSend.Background = (Brush)(new BrushConverter().ConvertFromString("#FF7485B7"));
                            });
                            return;
                        }

                        this.Dispatcher.Invoke(() =>
                        {
                            // The phone route always uses 450 and 400 whatever isCNArea holds.
                            this._userForgotPwdWindow.Height = 450;
                            this.Height = 400;
                            userMsg.Visibility = System.Windows.Visibility.Hidden;
                            sendMsg.Visibility = System.Windows.Visibility.Visible;
                            _requestId = v.RequestId;
                            // The phone number is shown as typed, unmasked, placed straight after
                            // the resource text.
                            sendMsg.Text = this.TryFindResource("SendMsgToPhone") as string + phoneNumber + "\n" + this.TryFindResource("VerificationTimeLimit"); ;
                            this.SetContorlTimer(_countSecond);

                            // Publishes the user id and mail taken from the account check, plus
                            // the phone number, with the same remove-then-add replacement as the
                            // mail route.
                            if (Application.Current.Properties.Contains("ForgotPwdUserId"))
                            {
                                Application.Current.Properties.Remove("ForgotPwdUserId");
                            }
                            if (_userId != null)
                            {
                                Application.Current.Properties.Add("ForgotPwdUserId", _userId);
                            }
                            else
                                Application.Current.Properties.Add("ForgotPwdUserId", _userId);


                            if (Application.Current.Properties.Contains("ForgotPwdMail"))
                            {
                                Application.Current.Properties.Remove("ForgotPwdMail");
                            }

                            if (_email != null)
                            {
                                Application.Current.Properties.Add("ForgotPwdMail", _email);
                            }
                            else
                                Application.Current.Properties.Add("ForgotPwdMail", _email);

                            if (Application.Current.Properties.Contains("ForgotPwdPhone"))
                            {
                                Application.Current.Properties.Remove("ForgotPwdPhone");
                            }

                            if (_phone != null)
                            {
                                Application.Current.Properties.Add("ForgotPwdPhone", _phone);
                            }
                            else
                            {
                                Application.Current.Properties.Add("ForgotPwdPhone", _phone);
                            }


                        }
                        );
                    }).Error(res =>
                    {
                        // Transport failures of the code send restore the send button, so the user
                        // can try again.
                        string errorMsg;
                        if (!ResponseErrorHelper.TryAnalysisGeneralError(res, out errorMsg))
                        {
                            errorMsg = res.ErrorMessage;
                        }

                        Dispatcher.Invoke(() =>
                        {
                            ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
                            tblSend.Text = this.TryFindResource("GetVerificationCode") as string;
                            bdSend.IsEnabled = true;
                            tblSend.IsEnabled = true;
                            bdSend.Background = (Brush)(new BrushConverter().ConvertFromString("#FF7485B7"));
                        });
                    }).Execute();
        }

        /// <summary>
        /// Runs a countdown on the send button with a fresh DispatcherTimer on each call. For
        /// example, with time 3 the ticks show the label with (3), (2) and (1), and the fourth tick
        /// restores the plain label, enables the button and stops the timer. Because the first tick
        /// comes one interval after Start, the sending text stays on the button for that first
        /// interval.
        /// </summary>
        public void SetContorlTimer(int time, int interval = 1)
        {
            // Captured by the tick handler, so each timer counts down its own copy.
            int nTime = time;
            string sText = this.TryFindResource("GetVerificationCode") as string;
            DispatcherTimer K_Timer = new DispatcherTimer();
            K_Timer.Tick += new EventHandler((sender, e) =>
            {
                if (nTime > 0)
                {
                    tblSend.Text = string.Format("{0}({1})", sText, nTime);
                    bdSend.IsEnabled = false;
                    tblSend.IsEnabled = false;
                    // Each tick sets the disabled state again, so the button stays locked for the
                    // whole count.
                    bdSend.Background = (Brush)(new BrushConverter().ConvertFromString("#FFBDC1CD"));
                    nTime--;
                }
                else
                {
                    tblSend.Text = sText;
                    bdSend.IsEnabled = true;
                    tblSend.IsEnabled = true;
                    bdSend.Background = (System.Windows.Media.Brush)(new BrushConverter().ConvertFromString("#FF7485B7"));
                    // Stopping the timer ends the ticks; at time 300 the button comes back after
                    // about 301 intervals.
                    K_Timer.Stop();
                    K_Timer = null;
                }
            }
            );
            // The interval is given in whole seconds through the hours, minutes, seconds TimeSpan
            // constructor.
            K_Timer.Interval = new TimeSpan(0, 0, interval);
            K_Timer.Start();
        }

        /// <summary>
        /// Checks the typed code against the request id from the last send. A success stores the
        /// code application-wide and moves to the next step; a failure shows the server message in
        /// verifyMsg.
        /// </summary>
        private void btnNext_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_verifySuccess)
            {
                this.NextClicked(this, EventArgs.Empty);
            }
            else
            {
                string verifyCode = tbxVerifyCode.Text;
                // Whitespace-only input is cleared with no message shown.
                if (string.IsNullOrWhiteSpace(verifyCode))
                {
                    tbxVerifyCode.Text = string.Empty;
                    return;
                }

                verifyCode = verifyCode.Trim();

                // Without a request id from a send response, the click does nothing.
                if (!string.IsNullOrEmpty(_requestId))
                {
                    _verifySuccess = false;

                    // The spinner is owned by the window holding this page, and the executer shows
                    // it while the verify request runs.
                    var loader = new Spinner();
                    loader.Owner = Window.GetWindow(this);
                    new AsyncRequestExecuter<VerifyResponse>()
                        .UseSpinner(loader)
                        .ConfigureRequest(_userVerifyService.Verify(new VerifyRequest
                        {
                            RequestId = _requestId,
                            VerifyCode = verifyCode,
                            VerifyMode = rbtMail.IsChecked.Value ? "m" : "p",
                            Account = tbxUserEmail.Text.Trim()
                        }, "changepassword"))
                        .UseResponseHander(o =>
                        {
                            // A rejected code is reported inline in verifyMsg; _verifySuccess
                            // stays false, so the user can correct it and click again.
                            if (o.Code != ResponseCode.SUCCESS.ToString())
                            {
                                this.Dispatcher.Invoke(() =>
                                {
                                    userMsg.Visibility = System.Windows.Visibility.Hidden;
                                    verifyMsg.Text = ResponseCode.GetMsg(o.Code);
                                    verifyMsg.Visibility = System.Windows.Visibility.Visible;
                                });
                                return;
                            }

                            // Set before advancing, so a later click on Next skips verification.
                            _verifySuccess = true;
                            if (Application.Current.Properties.Contains("ForgotPwdVerifyCode"))
                            {
                                Application.Current.Properties.Remove("ForgotPwdVerifyCode");
                            }
                            // 成功后 Response data 的值为 verifycode
                            verifyCode = string.IsNullOrEmpty(o.Data) ? verifyCode : o.Data;
                            // Uses remove-then-add like the other keys, so repeated successes do
                            // not collide on the key.
                            Application.Current.Properties.Add("ForgotPwdVerifyCode", verifyCode);
                            this.NextClicked(this, EventArgs.Empty);
                        }
                        ).Error(res =>
                        {
                            // Transport failures only show a dialog; _verifySuccess stays false.
                            string errorMsg;
                            if (!ResponseErrorHelper.TryAnalysisGeneralError(res, out errorMsg))
                            {
                                errorMsg = res.ErrorMessage;
                            }
                            Dispatcher.Invoke(() =>
                            {
                                ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
                            });
                        }).Execute();
                }
            }
        }

        private void tbxUserEmail_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Moves focus to btn at Render priority, which defers it until the current input has been
        /// processed, so any focused text box loses focus.
        /// </summary>
        private void StackPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.Dispatcher.BeginInvoke(
            System.Windows.Threading.DispatcherPriority.Render,
            new Action(
                delegate ()
                {
                    btn.Focus();
                }));
        }

        private void tbxVerifyCode_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void CNavPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Builds a three-step progress display at step 1, 20 narrower than the progress
            // panel's current actual width, with one localized label per step.
            ProgressDisplayControl pdc = new ProgressDisplayControl();
            pdc.Width = progress.ActualWidth - 20;
            pdc.Height = 100;
            pdc.StepCount = 3;
            pdc.CurrentStepNum = 1;
            pdc.FontSize = 16;
            pdc.ProgressStepCompletionTime = new List<String>()
            {
                this.TryFindResource("VerifyInformation") as String,
                this.TryFindResource("ChangePassword") as String,
                this.TryFindResource("ChangePasswordSuccess") as String
            };
            progress.Children.Add(pdc);
            pdc.LoadProgress();

            // Mail is the default verification mode.
            rbtMail.IsChecked = true;

            // isCNArea is only known after this point, so the send handlers depend on Loaded
            // having run.
            isCNArea = ApplicationContext.Current.IsCNArea;
            if(isCNArea)
            {
                // Sets the starting heights, 50 apart between window and page in both areas.
                // VeriftTypeGrid is visible only when isCNArea is true.
                _userForgotPwdWindow.Height = 430;
                this.Height = 380;
                VeriftTypeGrid.Visibility = Visibility.Visible;
            }
            else
            {
                _userForgotPwdWindow.Height = 380;
                this.Height = 330;
                VeriftTypeGrid.Visibility = Visibility.Hidden;
            }

            // Fills the account box from LogInEmail when another part of the application has
            // stored it.
            if (Application.Current.Properties.Contains("LogInEmail"))
            {
                tbxUserEmail.Text = Application.Current.Properties["LogInEmail"] as String;
            }
        }

        /// <summary>
        /// Switches the account label and watermark to match the checked mode. The typed text stays
        /// as it is.
        /// </summary>
        private void Radio_Checked(object sender, RoutedEventArgs e)
        {
            if(rbtMail.IsChecked.Value)
            {
                tbUserEmail.Text = this.TryFindResource("ForgotPwdUserEmail") as string;
                tbxUserEmailWatermark.Text = this.TryFindResource("ForgotPwdEnterUserEmail") as string;
            }
            else if(rbtCellPhone.IsChecked.Value)
            {
                tbUserEmail.Text = this.TryFindResource("ForgotPwdUserPhone") as string;
                tbxUserEmailWatermark.Text = this.TryFindResource("ForgotPwdEnterUserPhone") as string;
            }
        }
    }
}
