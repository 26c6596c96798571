/*
 * A wizard page that checks a phone number or mail address by a one-time code, then binds the
 * current login identity to the account the server found. Clicking Send validates the input and
 * asks the server for a code. The response's request id and user id are kept in `_requestId` and
 * `_userId`. The code is checked either when the code box loses focus or when Next is clicked, and
 * `_verifySuccess` records the outcome. `BindUser` then builds an ERP, EService or chat-account
 * bind request from `Application.Current.Properties` and raises `NextClicked` on success, so a
 * send must come before any verify and a verify before any bind.
 */
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Enums;
using LANTAVO.Desktop.Core.Services.LogBin;
using LANTAVO.Desktop.Domain.Model;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Account.Implement;
using LANTAVO.Desktop.RestfulService.Authentication;
using LANTAVO.Desktop.WPF.Utility;
using LANTAVO.Desktop.WPF.Utility.Implement;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using LANTAVO.Desktop.Shell;
using LANTAVO.Desktop.Domain;

#pragma warning disable 1591

namespace LANTAVO.Desktop.Shell.Account.Bind.VerifyCodeChannel
{
    /// <summary>
    /// 第二步验证用户
    /// </summary>
    public partial class BindUserVerifyPage : CNavPage
    {
        /// <summary>
        /// Countdown length passed to SetContorlTimer after a successful send; with the default
        /// one-second interval it keeps Send disabled for roughly five minutes.
        /// </summary>
        private int _countSecond = 300;
        /// <summary>
        /// Set to true once the server accepts the entered code, so Next can bind without verifying
        /// again; every new send and every verify attempt resets it to false first.
        /// </summary>
        private bool _verifySuccess = false;

        private IUserVerifyService _userVerifyService;
        private IUserBindService _userBindService;
        private IWindowService _windowService;
        /// <summary>
        /// Account id returned by the send response; BindUser passes it as TargetBindUserId.
        /// </summary>
        private string _userId = null;
        /// <summary>
        /// Request id returned by the send response; while it is null or empty, neither the Next
        /// click nor leaving the code box sends a verify request.
        /// </summary>
        private string _requestId = null;

        /// <summary>
        /// 第二步验证用户
        /// </summary>
        public BindUserVerifyPage()
        {
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            // Outside the CN area only mail verification is offered: the phone option is hidden
            // and unchecked, so every VerifyMode below becomes "m".
            if (!ApplicationContext.Current.IsCNArea)
            {
                this.rbtCellPhone.IsChecked = false;
                this.rbtCellPhone.Visibility = Visibility.Collapsed;
                this.rbtMail.IsChecked = true;
            }
            // The services are created before base.OnInitialized, and all click and focus handlers
            // rely on them being set.
            this._userVerifyService = new UserVerifyService();
            this._userBindService = new UserBindService();
            this._windowService = new WindowService();
            base.OnInitialized(e);
        }

        /// <summary>
        /// Sends the bind request matching registerMode and, on a success code, sets _verifySuccess
        /// and advances the wizard through NextClicked; any failure shows a message box and leaves
        /// the page as it is.
        /// </summary>
        private void BindUser(string userId)
        {
            EnumUserType userType;
            // The registerMode entry must exist, because ToString on a missing entry throws; the
            // TryParse result is ignored, so an unparsable value leaves userType at its default
            // and picks the branch from that.
            Enum.TryParse(Application.Current.Properties["registerMode"].ToString(), out userType);

            System.Threading.Tasks.Task<IRestResponse<UserBindResponse>> task = null;
            // Any value other than ERP or EService falls through to the chat-account branch.
            if (userType == EnumUserType.ERP)
            {
                // The ERP branch expects a LogBin under "logBin"; every field of the ERP request
                // is read from it.
                LogBin logBin = Application.Current.Properties["logBin"] as LogBin;
                string productCode = string.Empty;
                // Takes the ProductCode of the first ProductInfo whose ProductType equals the
                // log's ProductCategory; for example, category "E10" matching an entry with
                // ProductType "E10" yields that entry's code.
                if (Application.Current.Properties.Contains("productInfos"))
                {
                    foreach (ProductInfo p in Application.Current.Properties["productInfos"] as List<ProductInfo>)
                    {
                        if (p.ProductType == logBin.ProductCategory)
                        {
                            productCode = p.ProductCode;
                            break;
                        }
                    }
                }
                // With no matching product, an error is shown and the method returns before any
                // request or spinner is created.
                if (String.IsNullOrEmpty(productCode))
                {
                    ScpMessageBox.Show(base.TryFindResource("ProductMsg") as string, MessageBoxImage.Error);
                    return;
                }
                // For categories "E10" and "YiFei" the customer code comes from the "customerCode"
                // application property, which must then be present; every other category sends the
                // log's LicenseCode instead.
                task = this._userBindService.BindERPUser(new ERPUserBindRequest()
                {
                    AccountSet = logBin.AccountSet,
                    CustomerCode = (logBin.ProductCategory == "E10" || logBin.ProductCategory == "YiFei") ? Application.Current.Properties["customerCode"].ToString() : logBin.LicenseCode,
                    ERPUserName = logBin.User,
                    Mail = logBin.Email,
                    NickName = logBin.Name,
                    ProductCode = productCode,
                    ProductVersion = logBin.ProductVersion,
                    TargetBindUserId = userId,
                    Telephone = logBin.Telephone
                });
            }
            else if (userType == EnumUserType.EService)
            {
                // Each EService field falls back to an empty string when its key is absent; a
                // present value that is not a string becomes null through the as cast.
                string eServiceUser = string.Empty;
                if (Application.Current.Properties.Contains("eServiceUserName"))
                {
                    eServiceUser = Application.Current.Properties["eServiceUserName"] as string;
                }
                string serviceCode = string.Empty;
                if (Application.Current.Properties.Contains("serviceCode"))
                {
                    serviceCode = Application.Current.Properties["serviceCode"] as string;
                }

                string nickname = string.Empty;
                if (Application.Current.Properties.Contains("eservicenickname"))
                {
                    nickname = Application.Current.Properties["eservicenickname"] as string;
                }
                string phone = string.Empty;
                if (Application.Current.Properties.Contains("eservicephone"))
                {
                    phone = Application.Current.Properties["eservicephone"] as string;
                }
                string mail = string.Empty;
                if (Application.Current.Properties.Contains("eservicemail"))
                {
                    mail = Application.Current.Properties["eservicemail"] as string;
                }

                // The register request carries the same identity data with empty password and user
                // name, and is stored for use elsewhere rather than sent from here.
                EServiceUserRegisterRequest eServiceUserRegisterRequest = new EServiceUserRegisterRequest()
                {
                    Cellphone = phone,
                    Mail = mail,
                    NickName = nickname,
                    Password = "",
                    Telephone = phone,
                    UserName = "",
                    ServiceCode = serviceCode,
                    EServiceUserName = eServiceUser,
                    ProductCode = string.Empty,
                    ProductVersion = string.Empty,
                    ProductCategory = string.Empty
                };

                // The old entry is removed first because Add on the properties dictionary throws
                // when the key already exists.
                if (Application.Current.Properties.Contains("eServiceUserRegisterRequest"))
                {
                    Application.Current.Properties.Remove("eServiceUserRegisterRequest");
                }
                Application.Current.Properties.Add("eServiceUserRegisterRequest", eServiceUserRegisterRequest);


                task = this._userBindService.BindEServiceUser(
                    new EServiceUserBindRequest()
                    {
                        EServiceUserName = eServiceUser,
                        Mail = mail,
                        NickName = nickname,
                        Telephone = phone,
                        ServiceCode = serviceCode,
                        ProductCode = string.Empty,
                        ProductVersion = string.Empty,
                        TargetBindUserId = userId
                    });
            }
            else
            {
                // The chat-account info is sent as a JSON string with dates formatted as
                // year-month-day hours:minutes:seconds.
                WechatUserInfo wInfo = Application.Current.Properties["wechatUserInfo"] as WechatUserInfo;
                task = this._userBindService.BindWechatUser(new WechatUserBindRequest()
                {
                    TargetBindUserId = userId,
                    WechatUserInfoData = JsonHelper.SerializeObject(wInfo, true, false, "yyyy-MM-dd HH:mm:ss")
                });
            }

            // The spinner is owned by the window that hosts this page, so it appears over that
            // window while the bind request runs.
            Spinner spinner = new Spinner();
            spinner.Owner = Window.GetWindow(this);
            new AsyncRequestExecuter<UserBindResponse>()
                  .UseSpinner(spinner)
                  .ConfigureRequest(task)
                  .UseResponseHander((UserBindResponse o) =>
                  {
                      // A non-success code is turned into its text by ResponseCode.GetMsg and
                      // shown on the UI thread; _verifySuccess stays as it was.
                      if (o.Code != ResponseCode.SUCCESS.ToString())
                      {
                          base.Dispatcher.Invoke(() =>
                          {
                              ScpMessageBox.Show(ResponseCode.GetMsg(o.Code), MessageBoxImage.Error);
                          });
                          return;
                      }

                      // Marking success before raising NextClicked means a later Next click would
                      // call BindUser again without re-verifying.
                      _verifySuccess = true;
                      NextClicked(this, new EventArgs());

                  }).Error((IRestResponse<UserBindResponse> res) =>
                  {
                      // Transport or HTTP failures: a recognised general error message is
                      // preferred, otherwise the raw RestSharp ErrorMessage is shown.
                      base.Dispatcher.Invoke(() =>
                      {
                          string errorMsg;
                          if (!ResponseErrorHelper.TryAnalysisGeneralError<UserBindResponse>(res, out errorMsg))
                          {
                              errorMsg = res.ErrorMessage;
                          }
                          ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
                      });
                  }).Execute();
        }

        #region 下一步点击事件
        /// <summary>
        /// The Next click has three cases: already verified binds directly, an issued request id
        /// verifies the typed code first, and with no request id the click does nothing.
        /// </summary>
        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_verifySuccess)
            {
                // The code was accepted earlier, for example by leaving the code box, so no second
                // verify request is sent.
                this.BindUser(_userId);
            }
            else if (!string.IsNullOrEmpty(_requestId))
            {
                _verifySuccess = false;
                Spinner spinner = new Spinner();
                spinner.Owner = Window.GetWindow(this);

                // Verifies the trimmed code against the stored request id using the
                // "changepassword" scene string, and binds on the UI thread when the server
                // answers with a success code.
                new AsyncRequestExecuter<VerifyResponse>()
                    .UseSpinner(spinner)
                    .ConfigureRequest(this._userVerifyService.Verify(new VerifyRequest()
                                    {
                                        RequestId = _requestId,
                                        VerifyCode = tbxVerifyCode.Text.Trim(),
                                        VerifyMode = rbtCellPhone.IsChecked.Value ? "p" : "m",
                                        Account = tbxUserName.Text.Trim()
                                    }, "changepassword")
                    )
                    .UseResponseHander((VerifyResponse o) =>
                    {
                        // A rejected code replaces the sent-to text in sendMsg with the server's
                        // message and hides the account message; no bind happens.
                        if (o.Code != ResponseCode.SUCCESS.ToString())
                        {
                            base.Dispatcher.Invoke(() =>
                            {
                                userMsg.Visibility = Visibility.Collapsed;
                                sendMsg.Text = ResponseCode.GetMsg(o.Code);
                            });

                            return;
                        }

                        _verifySuccess = true;
                        base.Dispatcher.Invoke(() =>
                        {
                            this.BindUser(_userId);
                        });
                    }).Error((IRestResponse<VerifyResponse> res) =>
                    {
                        base.Dispatcher.Invoke(() =>
                        {
                            string errorMsg;
                            if (!ResponseErrorHelper.TryAnalysisGeneralError<VerifyResponse>(res, out errorMsg))
                            {
                                errorMsg = res.ErrorMessage;
                            }
                            ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
                        });
                    }).Execute();
            }
        }
        #endregion

        #region 倒计时赋值
        /// <summary>
        /// Runs the Send countdown on a DispatcherTimer. For example, time=300 shows "Send(300)"
        /// down to "Send(1)" on successive ticks, and the next tick restores the plain label,
        /// colour and enabled state, then stops the timer.
        /// </summary>
        public void SetContorlTimer(int time, int interval = 1)
        {
            int nTime = time;

            string sText = base.TryFindResource("Send") as string;
            DispatcherTimer dispatcherTimer = new DispatcherTimer();
            // The handler captures both nTime and the timer local, so each call gets its own
            // countdown; the timer is stopped through that captured variable.
            dispatcherTimer.Tick += new EventHandler((sender, e) =>
            {
                if (nTime > 0)
                {
                    tblSend.Text = string.Format("{0}({1})", sText, nTime);

                    bdSend.IsEnabled = false;
                    tblSend.IsEnabled = false;
                    bdSend.Background = new BrushConverter().ConvertFromString(("#FFBDC1CD")) as Brush;

                    nTime--;
                }
                else
                {
                    tblSend.Text = sText;
                    bdSend.IsEnabled = true;
                    tblSend.IsEnabled = true;

                    bdSend.Background = new BrushConverter().ConvertFromString(("#FF7485B7")) as Brush;

                    dispatcherTimer.Stop();
                    dispatcherTimer = null;
                }
            });
            // Only whole seconds are used, so interval is the tick length in seconds.
            dispatcherTimer.Interval = new TimeSpan(0, 0, interval);
            dispatcherTimer.Start();
        }
        #endregion

        #region 点击发送
        /// <summary>
        /// Validates the phone or mail, resets the verify state, disables Send, and asks the server
        /// for a code; every non-success path re-enables Send with its normal label and colour.
        /// </summary>
        private void bdSend_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            string content = tbxUserName.Text;
            // Blank input gets a warning that matches the selected mode and no request is sent.
            if (String.IsNullOrWhiteSpace(content))
            {
                if(rbtCellPhone.IsChecked.Value)
                {
                    ScpMessageBox.Show(base.TryFindResource("EnterCellPhone1") as string, MessageBoxImage.Warning);
                    return;
                }
                else
                {
                    ScpMessageBox.Show(base.TryFindResource("CheckInputMail") as string, MessageBoxImage.Warning);
                    return;
                }
            }

            content = content.Trim();

            // The format check uses the selected mode, and only the trimmed text is validated and
            // sent.
            if (rbtCellPhone.IsChecked.Value)
            {
                if (!RegexUtil.IsPhone(content))
                {
                    ScpMessageBox.Show(base.TryFindResource("CellPhoneIsWrong") as string, MessageBoxImage.Error);
                    return;
                }
            }
            else
            {
                if (!RegexUtil.IsEmail(content))
                {
                    ScpMessageBox.Show(base.TryFindResource("MailIsWrong") as string, MessageBoxImage.Error);
                    return;
                }
            }

            // Clearing the state first means an id from an earlier send cannot be verified or
            // bound after the input changes.
            this._verifySuccess = false;
            this._requestId = null;
            this._userId = null;

            // Send stays disabled and grey while the request runs; it is re-enabled on a failure
            // response, on a transport error, or when the countdown ends.
            tblSend.Text = base.TryFindResource("Sending") as string;
            bdSend.IsEnabled = false;
            tblSend.IsEnabled = false;
            bdSend.Background = new BrushConverter().ConvertFromString(("#FFBDC1CD")) as Brush;

            new AsyncRequestExecuter<VerifyMessageSendedResponse>()
                .ConfigureRequest(this._userVerifyService.SendVerifyCode(new VerifyMessageRequest()
                                {
                                    Data = content,
                                    VerifyMode = rbtCellPhone.IsChecked.Value ? "p" : "m",
                                    CustomerCode = ""
                                }, "changepassword")
                )
                .UseResponseHander((VerifyMessageSendedResponse o) =>
                {
                    // A missing account, phone or mail is shown inline under the user name instead
                    // of in a message box, and the stored ids stay null.
                    if (o.Code == ResponseCode.User_Not_Found.ToString() || o.Code == ResponseCode.UserPhone_Empty.ToString() || o.Code == ResponseCode.UserMail_Empty.ToString())//查无此账号
                    {
                        base.Dispatcher.Invoke(() =>
                        {
                            userMsg.Text = ResponseCode.GetMsg(o.Code);
                            userMsg.Visibility = Visibility.Visible;
                            tblSend.Text = this.TryFindResource("Send") as string;
                            bdSend.IsEnabled = true;
                            tblSend.IsEnabled = true;

                            bdSend.Background = new BrushConverter().ConvertFromString(("#FF7485B7")) as Brush;
                        });
                        return;
                    }
                    // Other failure codes still store the returned request and user ids, so a
                    // verify can use them afterwards.
                    if (o.Code != ResponseCode.SUCCESS.ToString())
                    {
                        base.Dispatcher.Invoke(() =>
                        {
                            userMsg.Visibility = Visibility.Collapsed;
                            _requestId = o.RequestId;
                            _userId = o.UserId;
                            ScpMessageBox.Show(ResponseCode.GetMsg(o.Code), MessageBoxImage.Error);

                            tblSend.Text = this.TryFindResource("Send") as string;
                            bdSend.IsEnabled = true;
                            tblSend.IsEnabled = true;

                            bdSend.Background = new BrushConverter().ConvertFromString(("#FF7485B7")) as Brush;
                        });

                        return;
                    }

                    // On success the masked destination is shown and the countdown starts, keeping
                    // Send disabled for _countSecond ticks.
                    base.Dispatcher.Invoke(() =>
                    {
                        userMsg.Visibility = Visibility.Collapsed;
                        sendMsg.Visibility = Visibility.Visible;

                        _requestId = o.RequestId;
                        _userId = o.UserId;

                        if (rbtCellPhone.IsChecked.Value)
                        {
                            sendMsg.Text = ((this.TryFindResource("SendPhoneMsgToPhone") as string) + " " + FuzzyHelper.FuzzyPhone(o.Data));
                        }
                        else
                        {
                            sendMsg.Text = ((this.TryFindResource("SendMsgToMail") as string) + " " + FuzzyHelper.FuzzyMail(o.Data));
                        }

                        SetContorlTimer(_countSecond);

                    });

                }).SetFinallyHandler(() =>
                {
                    base.Dispatcher.Invoke(() =>
                    {
                    });
                }).Error((IRestResponse<VerifyMessageSendedResponse> res) =>
                {
                    // The error text is worked out on the callback thread; only the UI updates are
                    // dispatched.
                    string errorMsg;
                    if (!ResponseErrorHelper.TryAnalysisGeneralError<VerifyMessageSendedResponse>(res, out errorMsg))
                    {
                        errorMsg = res.ErrorMessage;
                    }

                    base.Dispatcher.Invoke(() =>
                    {
                        ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);

                        tblSend.Text = base.TryFindResource("Send") as string;
                        bdSend.IsEnabled = true;
                        tblSend.IsEnabled = true;

                        bdSend.Background = new BrushConverter().ConvertFromString(("#FF7485B7")) as Brush;
                    });

                }).Execute();
        }
        #endregion

        #region 步骤条初始化
        /// <summary>
        /// Builds the step bar when the page loads, when the progress panel already has an
        /// ActualWidth; the control is 20 units narrower than the panel.
        /// </summary>
        private void CNavPage_Loaded(object sender, RoutedEventArgs e)
        {
            ProgressDisplayControl progressDisplayControl = new ProgressDisplayControl();
            progressDisplayControl.Width = progress.ActualWidth - 20;
            progressDisplayControl.Height = 100;

            // When both license keys are present, the bar shows three steps with this page as step
            // 2 after the service-code step; otherwise it shows two steps with this page first and
            // relabels the user-name caption.
            if (Application.Current.Properties.Contains("LicenseDuplicated") && Application.Current.Properties.Contains("CustomerLicenseInfo"))
            {
                progressDisplayControl.StepCount = 3;
                progressDisplayControl.CurrentStepNum = 2;
                progressDisplayControl.ProgressStepCompletionTime = new List<string>() { TryFindResource("FillInServiceCode") as string, TryFindResource("VerifyInformation") as string, TryFindResource("BindingSuccess") as string };
            }
            else
            {
                progressDisplayControl.StepCount = 2;
                progressDisplayControl.CurrentStepNum = 1;
                progressDisplayControl.ProgressStepCompletionTime = new List<string>() { TryFindResource("VerifyInformation") as string, TryFindResource("BindingSuccess") as string };
                tbUserName.Text = TryFindResource("UserName") as string;
            }

            progress.Children.Add(progressDisplayControl);
            progressDisplayControl.LoadProgress();
        }
        #endregion

        #region 失焦事件
        /// <summary>
        /// Trimming on focus loss keeps the shown account the same as the trimmed text sent in
        /// requests.
        /// </summary>
        private void tbxUserName_LostFocus(object sender, RoutedEventArgs e)
        {
            tbxUserName.Text = tbxUserName.Text.Trim();
        }

        /// <summary>
        /// Leaving the code box verifies the code at once, but only after a send has stored a
        /// request id; whitespace-only input is cleared and not sent.
        /// </summary>
        private void tbxVerifyCode_LostFocus(object sender, RoutedEventArgs e)
        {
            string content = tbxVerifyCode.Text;
            if (String.IsNullOrWhiteSpace(content))
            {
                tbxVerifyCode.Text = string.Empty;
                return;
            }

            content = content.Trim();

            if (!string.IsNullOrEmpty(_requestId))
            {
                // Resetting first means a rejected or failed verify leaves Next to verify again
                // instead of binding.
                _verifySuccess = false;

                new AsyncRequestExecuter<VerifyResponse>()
                    .ConfigureRequest(this._userVerifyService.Verify(new VerifyRequest()
                                    {
                                        RequestId = _requestId,
                                        VerifyCode = content,
                                        VerifyMode = rbtCellPhone.IsChecked.Value ? "p" : "m",
                                        Account = tbxUserName.Text.Trim()
                                    }, "changepassword")
                    )
                    .UseResponseHander((VerifyResponse o) =>
                    {
                        base.Dispatcher.Invoke(() =>
                        {
                            if (o.Code != ResponseCode.SUCCESS.ToString())
                            {
                                userMsg.Visibility = Visibility.Collapsed;
                                sendMsg.Text = ResponseCode.GetMsg(o.Code);
                                return;
                            }

                            // The check image confirms acceptance; a following Next click goes
                            // straight to BindUser.
                            _verifySuccess = true;
                            imgVerifyCode.Visibility = Visibility.Visible;
                        });
                    }).Error((IRestResponse<VerifyResponse> res) =>
                    {
                        string errorMsg;
                        if (!ResponseErrorHelper.TryAnalysisGeneralError<VerifyResponse>(res, out errorMsg))
                        {
                            errorMsg = res.ErrorMessage;
                        }

                        base.Dispatcher.Invoke(() =>
                        {
                            ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
                        });
                    }).Execute();
            }
        }

        /// <summary>
        /// Moving focus to btn at Render priority makes the text boxes lose focus, which runs their
        /// LostFocus trimming and verification.
        /// </summary>
        private void StackPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            base.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, delegate()
            {
                this.btn.Focus();
            });
        }
        #endregion
    }
}
