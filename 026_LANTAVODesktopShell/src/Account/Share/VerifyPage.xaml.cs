/*
 * Runs the verification step of a multi-step account registration: the user picks phone or mail,
 * asks for a one-time code, types it in, and the page checks it with the server before registering
 * the account through the service that matches the stored register mode. The register mode and the
 * registration requests come from Application.Current.Properties, filled by earlier pages. Sending
 * a code to a phone first needs an image captcha, fetched by GetImageVerifyInfo and checked on the
 * client by CheckImageVerify against an expiry time converted to local time. The fields
 * _requestId, _verifySuccess, _phone and _mail carry state from sending to verifying to
 * registering, and switching the delivery method resets them along with the resend countdown.
 * Network calls go through AsyncRequestExecuter, and handlers that touch controls do so through
 * the Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows.Threading;
using System.Diagnostics;

using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.WPF.Utility;
using LANTAVO.Desktop.Domain.Model;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Common;
using LANTAVO.Desktop.RestfulService.Authentication;
using RestSharp;
using LANTAVO.Desktop.Core.Enums;
using LANTAVO.Desktop.Core.Session;
using System.Globalization;
using LANTAVO.Desktop.RestfulService.Account.Implement;

namespace LANTAVO.Desktop.Shell.Account.Share
{
    public partial class VerifyPage : CNavPage
    {

        /// <summary>
        /// Set to true once the server accepts the code, or once a registration call succeeds.
        /// While it is true, the next-button handler skips verification and calls RegisterUser
        /// directly, so a code already checked on LostFocus is not sent to the server a second
        /// time.
        /// </summary>
        private bool _verifySuccess;

        /// <summary>
        /// Created in OnInitialized. This service sends mail and phone codes, verifies codes and
        /// fetches image captchas.
        /// </summary>
        private IUserVerifyService _userVerifyService;
        /// <summary>
        /// Also created in OnInitialized. This service performs the final registration calls for
        /// the ERP, ESCloud and Wechat modes, while the EService mode creates its own instance.
        /// </summary>
        private IUserBindService _userBindService;


        /// <summary>
        /// Filled from the Data of a mail-send response and cleared on a phone send. Nothing else
        /// on this page reads it.
        /// </summary>
        private string _userId;
        /// <summary>
        /// An empty value means no code has been sent for the current delivery method, and both
        /// verification paths do nothing until it is non-empty. A mail send fills it from the
        /// response. A successful phone send fills it with the fixed marker "register". Switching
        /// the delivery method clears it.
        /// </summary>
        private string _requestId;

        /// <summary>
        /// Resend lockout in seconds, passed to SetContorlTimer after each successful send.
        /// </summary>
        private int _countSecond = 300;

        /// <summary>
        /// Captured from the active registration request on every send click. Verify uses it as the
        /// Account when the mail option is checked.
        /// </summary>
        private string _mail;
        /// <summary>
        /// Captured together with _mail on every send click. Verify uses it as the Account when the
        /// phone option is checked, and the phone send uses it as the target number.
        /// </summary>
        private string _phone;


        /// <summary>
        /// These four requests are read once from Application.Current.Properties in OnInitialized.
        /// Each one stays null when its key is missing or holds another type. The send handler
        /// reads the request that matches the register mode.
        /// </summary>
        ERPUserRegisterRequest erpUserRegisterRequest;
        WechatUserRegisterRequest wechatUserRegisterRequest;
        EsCloudUserRegisterRequest esCloudUserRegisterRequest;
        EServiceUserRegisterRequest eServiceUserRegisterRequest;

        /// <summary>
        /// Holds the current captcha (Sid, Base64 Image, ExpireTime). It is set to null whenever a
        /// fetch fails or returns a non-"0" code, and CheckImageVerify then refuses to send.
        /// </summary>
        private ImageVerifyInfo imageVerifyInfo = new ImageVerifyInfo();
        private string imageVerifySrc = "";

        /// <summary>
        /// Assigned in CNavPage_Loaded. CheckImageVerify reads LocalNow from it, so the page must
        /// have loaded before a phone send.
        /// </summary>
        private EsCloudDateTimeService _esCloudDateTimeService;

        /// <summary>
        /// Holds the active resend countdown, or null when no countdown runs. The timer clears this
        /// field itself when it finishes, and the radio-button handlers clear it when they stop a
        /// countdown early.
        /// </summary>
        private DispatcherTimer dispatcherTimer;

        /// <summary>
        /// Runs before Loaded. Outside the CN area, phone delivery is hidden and mail is
        /// pre-selected, so every later branch that reads rbtCellPhone.IsChecked takes the mail
        /// path.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            var isCNArea = ApplicationContext.Current.IsCNArea;

            if (!isCNArea)
            {
                rbtCellPhone.IsChecked = false;
                rbtCellPhone.Visibility = Visibility.Collapsed;
                rbtMail.IsChecked = true;
            }
            _userVerifyService = new UserVerifyService();
            _userBindService = new UserBindService();

            // Each key is optional here. A missing key leaves its field null, and only the request
            // for the active register mode is needed later.
            if (Application.Current.Properties.Contains("erpUserRegisterRequest"))
            {
                erpUserRegisterRequest = Application.Current.Properties["erpUserRegisterRequest"] as ERPUserRegisterRequest;
            }
            if (Application.Current.Properties.Contains("wechatUserRegisterRequest"))
            {
                wechatUserRegisterRequest = Application.Current.Properties["wechatUserRegisterRequest"] as WechatUserRegisterRequest;
            }

            if (Application.Current.Properties.Contains("esCloudUserRegisterRequest"))
            {
                esCloudUserRegisterRequest = Application.Current.Properties["esCloudUserRegisterRequest"] as EsCloudUserRegisterRequest;
            }
            if (Application.Current.Properties.Contains("eServiceUserRegisterRequest"))
            {
                eServiceUserRegisterRequest = Application.Current.Properties["eServiceUserRegisterRequest"] as EServiceUserRegisterRequest;
            }
            // The base call comes last, after the radio buttons and fields have been set.
            base.OnInitialized(e);
            
        }
        public VerifyPage()
        {
            InitializeComponent();

        }

        /// <summary>
        /// Chooses the registration call by the "registerMode" property. A missing key throws on
        /// ToString, and a value that fails to parse or is not ERP, EService or ESCloud falls
        /// through to the Wechat branch. Each branch resets _verifySuccess before its call.
        /// ESCloud, Wechat and EService set it back to true and raise NextClicked once the server
        /// reports success.
        /// </summary>
        private void RegisterUser()
        {
            EnumUserType rsType;
            Enum.TryParse(Application.Current.Properties["registerMode"].ToString(), out rsType);

            if (rsType == EnumUserType.ERP)
            {
                // The ERP call runs only when a code has been sent. With an empty _requestId the
                // method returns with no message.
                if (!string.IsNullOrEmpty(_requestId))
                {
                    _verifySuccess = false;

                    var spinner = new Spinner();
                    spinner.Owner = System.Windows.Window.GetWindow(this);

                    // Reads the ERP request from Application.Current.Properties again instead of
                    // using the field, so a value replaced there after OnInitialized is the one
                    // sent.
                    new AsyncRequestExecuter<UserBindResponse>()
                        .UseSpinner(spinner)
                        .ConfigureRequest(_userBindService.RegisterByERPUser(Application.Current.Properties["erpUserRegisterRequest"] as ERPUserRegisterRequest))
                        .UseResponseHander(o =>
                        {
                            // Any code other than SUCCESS shows the mapped message and leaves
                            // _verifySuccess false, so the next click verifies the code again
                            // before it retries registration.
                            if (o.Code != ResponseCode.SUCCESS.ToString())
                            {
                                Dispatcher.Invoke(new Action(() => { ScpMessageBox.Show(ResponseCode.GetMsg(o.Code), MessageBoxImage.Error); }));

                                return;
                            }

                            NextClicked(this, new EventArgs());

                        }).Error(res =>
                        {
                            Dispatcher.Invoke(new Action(() =>
                            {
                                string message = string.Empty;

                                // TryAnalysisGeneralError gets the first chance to produce a
                                // message. When it cannot, the transport's ErrorMessage is shown
                                // instead. Every error handler on this page follows this pattern.
                                if (!ResponseErrorHelper.TryAnalysisGeneralError(res, out message))
                                {
                                    message = res.ErrorMessage;
                                }

                                ScpMessageBox.Show(message, MessageBoxImage.Error);
                            }));
                        })
                        .Execute();
                }
            }
            else if (rsType == EnumUserType.EService)
            {

                RegisterEServiceUser();
            }
            else if (rsType == EnumUserType.ESCloud)
            {
                _verifySuccess = false;

                var spinner = new Spinner();
                spinner.Owner = System.Windows.Window.GetWindow(this);

                // The ESCloud branch does not check _requestId, unlike the ERP branch, and
                // registers with the request cached in OnInitialized.
                new AsyncRequestExecuter<UserBindResponse>()
                    .UseSpinner(spinner)
                    .ConfigureRequest(_userBindService.RegisterByEsCloudUser(esCloudUserRegisterRequest))
                    .UseResponseHander(o =>
                    {
                        if (o.Code != ResponseCode.SUCCESS.ToString())
                        {
                            Dispatcher.Invoke(new Action(() => { ScpMessageBox.Show(ResponseCode.GetMsg(o.Code), MessageBoxImage.Error); }));
                            return;
                        }
                        _verifySuccess = true;
                        NextClicked(this, new EventArgs());
                    }).Error(res =>
                    {
                        Dispatcher.Invoke(new Action(() =>
                        {
                            string errorMsg;

                            if (!ResponseErrorHelper.TryAnalysisGeneralError(res, out errorMsg))
                            {
                                errorMsg = res.ErrorMessage;
                            }

                            ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
                        }));
                    })
                    .Execute();
            }
            else
            {
                _verifySuccess = false;

                var spinner = new Spinner();
                spinner.Owner = System.Windows.Window.GetWindow(this);

                new AsyncRequestExecuter<UserBindResponse>()
                    .UseSpinner(spinner)
                    .ConfigureRequest(_userBindService.RegisterByWechatUser(Application.Current.Properties["wechatUserRegisterRequest"] as WechatUserRegisterRequest))
                    .UseResponseHander(o =>
                    {
                        if (o.Code != ResponseCode.SUCCESS.ToString())
                        {
                            Dispatcher.Invoke(new Action(() => { ScpMessageBox.Show(ResponseCode.GetMsg(o.Code), MessageBoxImage.Error); }));

                            return;
                        }

                        // After a successful Wechat registration this block may also save a
                        // default product. It runs the save only when the stored request exists
                        // and its ProductCode is null or empty.
                        WechatUserRegisterRequest wechatUserRegisterRequest = Application.Current.Properties["wechatUserRegisterRequest"] as WechatUserRegisterRequest;
                        if (wechatUserRegisterRequest != null)
                        {
                            if (string.IsNullOrEmpty(wechatUserRegisterRequest.ProductCode))
                            {
                                // Reading task.Result blocks this handler until the save finishes.
                                // The checks on the next line stop the flow when the task, its
                                // exception, its result or its Data shows a failure.
                                var task = new UserProductService().SaveDefaultProductInfo(ApplicationContext.Current.UserId, wechatUserRegisterRequest.ProductCode);
                                if (task == null || task.Exception != null || task.Result == null || task.Result.Data == null)
                                {
                                    // Shows a fixed error message and returns before NextClicked,
                                    // so the page stays where it is even though the account was
                                    // already registered.
                                    Dispatcher.Invoke(new Action(() => { ScpMessageBox.Show("默认产品注册失败!", MessageBoxImage.Error); }));
                                    return;
                                }

                                // A save that returns a non-SUCCESS code shows the mapped message
                                // and also stops before navigation.
                                if (task.Result.Data.Code != ResponseCode.SUCCESS.ToString())
                                {
                                    Dispatcher.Invoke(new Action(() => { ScpMessageBox.Show(LANTAVO.Desktop.RestfulService.Authentication.ResponseCode.GetMsg(task.Result.Data.Code), MessageBoxImage.Error); }));
                                    return;
                                }
                            }
                        }

                        _verifySuccess = true;
                        NextClicked(this, new EventArgs());

                    }).Error(res =>
                    {
                        Dispatcher.Invoke(new Action(() =>
                        {
                            string errorMsg;

                            if (!ResponseErrorHelper.TryAnalysisGeneralError(res, out errorMsg))
                            {
                                errorMsg = res.ErrorMessage;
                            }

                            ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
                        }));
                    })
                    .Execute();
            }
        }


        /// <summary>
        /// Handles the next button. If the code was already verified on LostFocus, it goes straight
        /// to registration. Otherwise it trims the typed code, verifies it, and on success
        /// registers from inside the same UI callback. Blank input clears the box and does nothing
        /// else.
        /// </summary>
        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_verifySuccess)
            {
                RegisterUser();
                return;
            }

            var verifyCode = tbxVerifyCode.Text;
            if (System.String.IsNullOrWhiteSpace(verifyCode))
            {
                tbxVerifyCode.Text = string.Empty;
                return;
            }
            verifyCode = verifyCode.Trim();

            // Without a sent code there is no request to verify against, so the click does
            // nothing.
            if (!string.IsNullOrEmpty(_requestId))
            {
                _verifySuccess = false;

                var spinner = new Spinner();
                spinner.Owner = System.Windows.Window.GetWindow(this);

                // VerifyMode is "p" for phone and "m" for mail, and Account is the matching
                // address captured at send time. The method is read from the radio button at click
                // time, so the user should not switch after sending. Switching also clears
                // _requestId, which blocks this path anyway.
                new AsyncRequestExecuter<VerifyResponse>()
                    .UseSpinner(spinner)
                    .ConfigureRequest(_userVerifyService.Verify(new VerifyRequest() { RequestId = _requestId, VerifyCode = verifyCode, VerifyMode = rbtCellPhone.IsChecked == true ? "p" : "m", Account = rbtCellPhone.IsChecked == true ? _phone : _mail }, "register"))
                    .UseResponseHander(o =>
                    {
                        // A rejected code hides userMsg and reuses the sendMsg line to show the
                        // server's message inline, with no message box.
                        if (o.Code != ResponseCode.SUCCESS.ToString())
                        {
                            Dispatcher.Invoke(new Action(() =>
                            {
                                userMsg.Visibility = Visibility.Collapsed;
                                sendMsg.Text = ResponseCode.GetMsg(o.Code);
                            }));

                            return;
                        }

                        Dispatcher.Invoke(new Action(() =>
                        {
                            // The flag is set before RegisterUser runs, although RegisterUser
                            // clears it again at the start of each registration call.
                            _verifySuccess = true;
                            imgVerifyCode.Visibility = Visibility.Visible;

                            RegisterUser();
                        }));

                    }).Error(res =>
                    {
                        Dispatcher.Invoke(new Action(() =>
                        {
                            string errorMsg;

                            if (!ResponseErrorHelper.TryAnalysisGeneralError(res, out errorMsg))
                            {
                                errorMsg = res.ErrorMessage;
                            }

                            ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
                        }));
                    })
                    .Execute();
            }
        }

        /// <summary>
        /// Starts a countdown on the send button. Trace for time 300 with interval 1: the first
        /// tick comes one second after Start and shows "Send(300)", later ticks show 299 down to 1,
        /// and tick 301 restores the label and enabled state and stops the timer. The lockout
        /// therefore lasts about 301 seconds. Until the first tick, the "Sending" state set by the
        /// caller stays on screen.
        /// </summary>
        public void SetContorlTimer(int time, int interval = 1)
        {
            int nTime = time;

            // The label is looked up once, so every tick reuses the same localized text.
            var sText = TryFindResource("Send") as string;

            // Each call creates a new timer and stores it in the field, replacing any timer
            // reference held before.
            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += (sender, e) =>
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
                    // Clearing the field after stopping lets the radio-button handlers tell that
                    // no countdown is running.
                    dispatcherTimer.Stop();
                    dispatcherTimer = null;
                }

            };

            // The interval is given in whole seconds, and the tick logic counts one unit of time
            // per tick.
            dispatcherTimer.Interval = new TimeSpan(0, 0, interval);

            dispatcherTimer.Start();
        }

        /// <summary>
        /// The same pattern writes the converted captcha expiry and parses it again in
        /// CheckImageVerify, so both sides must stay identical. It uses a 24-hour clock with
        /// seconds.
        /// </summary>
        const string DATETIMESTRINGFORMAT = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// Handles the send button. It picks the phone and mail of the request for the active
        /// register mode and stores them in _phone and _mail for verification. Phone delivery then
        /// goes through the captcha check and CheckImageVerifyCodeAndSendPhoneVerify. Mail delivery
        /// is sent directly below with no captcha.
        /// </summary>
        private void bdSend_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            EnumUserType rsType;
            // As in RegisterUser, a mode that fails to parse or matches no named branch uses the
            // Wechat request. The request field it reads must be non-null, or the property access
            // throws.
            Enum.TryParse(Application.Current.Properties["registerMode"].ToString(), out rsType);
            string phone = "";
            string mail = "";
            if (rsType == EnumUserType.ERP)
            {
                phone = erpUserRegisterRequest.Cellphone;
                mail = erpUserRegisterRequest.Mail;
            }
            else if (rsType == EnumUserType.ESCloud)
            {
                phone = esCloudUserRegisterRequest.Cellphone;
                mail = esCloudUserRegisterRequest.Mail;
            }
            else if (rsType == EnumUserType.EService)
            {

                phone = eServiceUserRegisterRequest.Cellphone;
                mail = eServiceUserRegisterRequest.Mail;
            }
            else
            {
                phone = wechatUserRegisterRequest.Cellphone;
                mail = wechatUserRegisterRequest.Mail;
            }
            _phone = phone;
            _mail = mail;
            // IsChecked.Value throws if the radio button is ever in the indeterminate state. The
            // code assumes it is always true or false.
            if (rbtCellPhone.IsChecked.Value)
            {
                if (CheckImageVerify() == false)
                {
                    return;
                }
                CheckImageVerifyCodeAndSendPhoneVerify();

                return;
            }


            // The mail request is created before the button is disabled and handed to the executer
            // afterwards.
            var task = _userVerifyService.SendMailVerifyCode(mail, "register");
            tblSend.Text = TryFindResource("Sending") as string;
            bdSend.IsEnabled = false;
            tblSend.IsEnabled = false;
            bdSend.Background = (Brush)new BrushConverter().ConvertFromString("#FFBDC1CD");
            new AsyncRequestExecuter<VerifyMessageSendedResponse>()
                .ConfigureRequest(task)
                .UseResponseHander(o =>
                {
                    // These three codes describe a problem with the account itself. They are shown
                    // inline in userMsg, no request id is stored, and the button is enabled again
                    // at once.
                    if (o.Code == ResponseCode.User_Not_Found.ToString() ||
                        o.Code == ResponseCode.UserPhone_Empty.ToString() ||
                        o.Code == ResponseCode.UserMail_Empty.ToString())
                    {
                        Dispatcher.Invoke(new Action(() =>
                        {
                            userMsg.Text = ResponseCode.GetMsg(o.Code);
                            userMsg.Visibility = Visibility.Visible;
                            tblSend.Text = TryFindResource("Send") as string;
                            bdSend.IsEnabled = true;
                            tblSend.IsEnabled = true;
                            bdSend.Background = (Brush)new BrushConverter().ConvertFromString("#FF7485B7");
                        }));
                        return;
                    }
                    else if (o.Code != ResponseCode.SUCCESS.ToString())
                    {
                        Dispatcher.Invoke(new Action(() =>
                        {
                            userMsg.Visibility = Visibility.Collapsed;
                            _requestId = o.RequestId;
                            _userId = o.Data;

                            ScpMessageBox.Show(ResponseCode.GetMsg(o.Code), MessageBoxImage.Error);

                            tblSend.Text = TryFindResource("Send") as string;
                            bdSend.IsEnabled = true;
                            tblSend.IsEnabled = true;
                            bdSend.Background = (Brush)new BrushConverter().ConvertFromString("#FF7485B7");
                        }));
                        return;
                    }

                    Dispatcher.Invoke(new Action(() =>
                    {
                        userMsg.Visibility = Visibility.Collapsed;
                        sendMsg.Visibility = Visibility.Visible;

                        _requestId = o.RequestId;
                        _userId = o.Data;

                        // Usually false on the mail path, but the radio button is read again here,
                        // so the mask follows whichever method is checked when the response
                        // arrives.
                        if (rbtCellPhone.IsChecked.Value)
                        {
                            sendMsg.Text = TryFindResource("SendMsgToPhone") as string + FuzzyHelper.FuzzyPhone(phone);
                        }
                        else
                        {
                            sendMsg.Text = TryFindResource("SendMsgToMail") as string + FuzzyHelper.FuzzyMail(mail);
                        }
                        // A successful send locks resending for _countSecond seconds.
                        SetContorlTimer(_countSecond, 1);
                    }));
                })
                .Error(res =>
                {
                    string errorMsg;

                    if (!ResponseErrorHelper.TryAnalysisGeneralError(res, out errorMsg))
                    {
                        errorMsg = res.ErrorMessage;
                    }

                    Dispatcher.Invoke(new Action(() => { ScpMessageBox.Show(errorMsg, MessageBoxImage.Error); }));
                    // These button updates run on the UI thread through Dispatcher.Invoke.
                    // The phone send's Error handler does the same.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        tblSend.Text = TryFindResource("Send") as string;
                        bdSend.IsEnabled = true;
                        tblSend.IsEnabled = true;
                        bdSend.Background = (Brush)new BrushConverter().ConvertFromString("#FF7485B7");
                    }));

                })
                .SetFinallyHandler(() =>
                {
                    // The finally handler only queues an empty action on the dispatcher and
                    // changes no state.
                    Dispatcher.Invoke(new Action(() =>
                    {
                    }));
                }).Execute();
        }


        /// <summary>
        /// Builds a three-step progress bar positioned on step 2. Its last label reads registration
        /// success outside the CN area and binding success inside it. The handler also fetches the
        /// date-time service that CheckImageVerify needs. The width uses progress.ActualWidth, so
        /// it depends on layout having run before Loaded.
        /// </summary>
        private void CNavPage_Loaded(object sender, RoutedEventArgs e)
        {
            _esCloudDateTimeService = EsCloudDateTimeService.Instence();

            var disControl = new ProgressDisplayControl();

            disControl.Width = progress.ActualWidth - 20;
            disControl.Height = 100;
            disControl.StepCount = 3;
            disControl.CurrentStepNum = 2;
            disControl.FontSize = 16;

            if (!ApplicationContext.Current.IsCNArea)
            {
                disControl.StepCount = 3;
                disControl.ProgressStepCompletionTime = new List<string> { TryFindResource("PerfectInformation") as string, TryFindResource("VerifyInformation") as string, TryFindResource("RegistrationSuccess") as string };
            }
            else
            {
                disControl.StepCount = 3;
                disControl.ProgressStepCompletionTime = new List<string> { TryFindResource("PerfectInformation") as string, TryFindResource("VerifyInformation") as string, TryFindResource("BindingSuccess") as string };
            }

            progress.Children.Add(disControl);
            disControl.LoadProgress();
            // When earlier pages left an existing user's info, the user name is shown and locked,
            // and no longer editable.
            if (Application.Current.Properties.Contains("oldUserBasicInfo"))
            {
                var oldUserBasicInfo = Application.Current.Properties["oldUserBasicInfo"] as UserBasicInfo;
                tbxUserName.Text = oldUserBasicInfo.UserName;
                tbxUserName.IsEnabled = false;
            }
            // Phone delivery starts on the captcha grid with the code grid hidden. A captcha is
            // fetched at once so the user can request a code.
            if (rbtCellPhone.IsChecked.Value)
            {
                gdVerify.Visibility = Visibility.Collapsed;
                gdImageVerify.Visibility = Visibility.Visible;

                GetImageVerifyInfo();
            }
        }

        /// <summary>
        /// Trims leading and trailing spaces so the shown name has none.
        /// </summary>
        private void tbxUserName_LostFocus(object sender, RoutedEventArgs e)
        {
            tbxUserName.Text = tbxUserName.Text.Trim();
        }

        /// <summary>
        /// Verifies the code as soon as the box loses focus, using the same request as the next
        /// button but with no spinner. Success only sets _verifySuccess and shows imgVerifyCode,
        /// and registration waits for the next click. Blank input or a missing _requestId leaves
        /// the state unchanged.
        /// </summary>
        private void tbxVerifyCode_LostFocus(object sender, RoutedEventArgs e)
        {

            var verifyCode = tbxVerifyCode.Text;
            if (System.String.IsNullOrWhiteSpace(verifyCode))
            {
                tbxVerifyCode.Text = string.Empty;
                return;
            }
            verifyCode = verifyCode.Trim();

            if (!string.IsNullOrEmpty(_requestId))
            {
                // Cleared before the call, so a code edited after an earlier success must pass
                // again before the next click can skip verification.
                _verifySuccess = false;

                new AsyncRequestExecuter<VerifyResponse>()
                    .ConfigureRequest(_userVerifyService.Verify(new VerifyRequest() { RequestId = _requestId, VerifyCode = verifyCode, VerifyMode = rbtCellPhone.IsChecked == true ? "p" : "m", Account = rbtCellPhone.IsChecked == true ? _phone : _mail }, "register"))
                    .UseResponseHander(o =>
                    {
                        if (o.Code != ResponseCode.SUCCESS.ToString())
                        {
                            Dispatcher.Invoke(new Action(() =>
                            {
                                userMsg.Visibility = Visibility.Collapsed;
                                sendMsg.Text = ResponseCode.GetMsg(o.Code);
                            }));
                            return;
                        }
                        Dispatcher.Invoke(new Action(() =>
                        {
                            _verifySuccess = true;
                            imgVerifyCode.Visibility = Visibility.Visible;

                        }));
                    }).Error(res =>
                    {
                        string errorMsg;

                        if (!ResponseErrorHelper.TryAnalysisGeneralError(res, out errorMsg))
                        {
                            errorMsg = res.ErrorMessage;
                        }

                        Dispatcher.Invoke(new Action(() =>
                        {
                            ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
                        }));

                    })
                    .Execute();
            }
        }

        /// <summary>
        /// Moves focus to btn at Render priority. If the code box held focus, this raises its
        /// LostFocus handler and so starts verification.
        /// </summary>
        private void StackPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new Action(() => { btn.Focus(); }));

        }

        /// <summary>
        /// Raises the previous-page navigation with the original mouse event arguments.
        /// </summary>
        private void btnPeri_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            PrevClicked(this, e);
        }

        /// <summary>
        /// Registers an EService user. The second argument is "1" when GUINumber equals
        /// string.Empty and "0" otherwise, including when it is null. On success the handler sets
        /// _verifySuccess and raises NextClicked, and on failure it logs and shows the message.
        /// </summary>
        private void RegisterEServiceUser()
        {
            _verifySuccess = false;
            var service = new UserBindService();
            var spinner = new Spinner();
            spinner.Owner = System.Windows.Window.GetWindow(this);

            new AsyncRequestExecuter<UserBindResponse>()
                .UseSpinner(spinner)
                .ConfigureRequest(service.RegisterByEServiceUser(eServiceUserRegisterRequest, (eServiceUserRegisterRequest.GUINumber == string.Empty ? "1" : "0")))
                .UseResponseHander(o =>
                {
                    ResponseCode rs;
                    bool isSuccess = false;
                    var code = o.Code;
                    var errorMsg = string.Empty;
                    // Codes known to ResponseCode count as success only when they equal SUCCESS,
                    // and use the code's own Msg. Unknown codes count as success unless they start
                    // with "E", and use the server's ErrMsg. For example, an unknown "W100" would
                    // navigate on, while "E100" would show ErrMsg.
                    if (ResponseCode.TryFindResponseCode(o.Code, out rs))
                    {
                        if (!(isSuccess = rs == ResponseCode.SUCCESS))
                        {
                            errorMsg = rs.Msg;
                        }
                    }
                    else
                    {
                        if (!(isSuccess = !code.StartsWith("E")))
                        {
                            errorMsg = o.ErrMsg;
                        }
                    }

                    if (isSuccess)
                    {
                        _verifySuccess = true;
                        NextClicked(this, new EventArgs());
                    }
                    else
                    {
                        // Writes the failure to the exception log with the current stack trace
                        // before showing it.
                        LogHelper.ExceptionLog("ESCloudBaseInfomationPage", errorMsg, new StackTrace().ToString());
                        Dispatcher.Invoke(new Action(() => { ScpMessageBox.Show(errorMsg, MessageBoxImage.Error); }));
                    }
                }).Error(res =>
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        string errorMsg;

                        if (!ResponseErrorHelper.TryAnalysisGeneralError(res, out errorMsg))
                        {
                            errorMsg = res.ErrorMessage;
                        }

                        ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
                    }));
                })
                .Execute();
        }

        /// <summary>
        /// Switching to phone puts the page back to its starting phone state: captcha grid visible,
        /// messages hidden, countdown stopped, send button enabled, a new captcha fetched and the
        /// typed code cleared.
        /// </summary>
        private void rbtCellPhone_Click(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                gdVerify.Visibility = Visibility.Collapsed;
                gdImageVerify.Visibility = Visibility.Visible;
                userMsg.Visibility = Visibility.Collapsed;
                sendMsg.Visibility = Visibility.Collapsed;


                // The timer is stopped only while it runs. A finished countdown has already
                // stopped and cleared itself.
                if (dispatcherTimer != null && dispatcherTimer.IsEnabled)
                {
                    dispatcherTimer.Stop();
                    dispatcherTimer = null;
                }
                tblSend.Text = TryFindResource("Send") as string;
                bdSend.IsEnabled = true;
                tblSend.IsEnabled = true;
                bdSend.Background = (Brush)new BrushConverter().ConvertFromString("#FF7485B7");
                GetImageVerifyInfo();
                // Clearing the request id turns off both verification paths until a new code is
                // sent by phone.
                _requestId = "";

                tbxVerifyCode.Text = "";
            }));
        }

        /// <summary>
        /// Switching to mail shows the code grid at once, since mail sending needs no captcha. It
        /// also stops any countdown, enables the send button and clears the old request id and
        /// typed code.
        /// </summary>
        private void rbtMail_Click(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                userMsg.Visibility = Visibility.Collapsed;
                sendMsg.Visibility = Visibility.Collapsed;
                gdImageVerify.Visibility = Visibility.Collapsed;
                gdVerify.Visibility = Visibility.Visible;

                if (dispatcherTimer != null && dispatcherTimer.IsEnabled)
                {
                    dispatcherTimer.Stop();
                    dispatcherTimer = null;
                }


                tblSend.Text = TryFindResource("Send") as string;
                bdSend.IsEnabled = true;
                tblSend.IsEnabled = true;
                bdSend.Background = (Brush)new BrushConverter().ConvertFromString("#FF7485B7");
                _requestId = "";
                tbxVerifyCode.Text = "";
            }));
        }

        #region Phone verification

        /// <summary>
        /// Fetches a new "register" captcha. A response with code "0" and data replaces
        /// imageVerifyInfo and, when ExpireTime looks like a date, rewrites that time from the
        /// server zone into the user's zone. Every other outcome sets imageVerifyInfo to null. The
        /// finally handler always clears the typed captcha and redraws the image, or blanks it when
        /// no captcha is held.
        /// </summary>
        private void GetImageVerifyInfo()
        {
            var service = new UserBindService();
            var spinner = new Spinner();
            spinner.Owner = System.Windows.Window.GetWindow(this);


            new AsyncRequestExecuter<ResponseBaseV2<ImageVerifyInfo>>()
                .UseSpinner(spinner)
                .ConfigureRequest(_userVerifyService.getImageVerifyCode("register"))
                .UseResponseHander(res =>
                {
                    if (res == null)
                    {
                        imageVerifyInfo = null;
                        return;
                    }
                    if ("0".Equals(res.Code))
                    {
                        if (res.Data != null)
                        {
                            imageVerifyInfo = res.Data;
                            // The expiry is converted only when it passes RegexUtil.IsDateFormat.
                            // Otherwise it stays as received and CheckImageVerify decides whether
                            // to accept it.
                            if (imageVerifyInfo != null && !string.IsNullOrWhiteSpace(imageVerifyInfo.ExpireTime)
                               && RegexUtil.IsDateFormat(imageVerifyInfo.ExpireTime))
                            {
                                var userSession = UserSession.Current;
                                TimeSpan severTimeZone = userSession.ServerTimeZone;
                                TimeSpan localTimeZone = userSession.TimeZone.BaseUtcOffset;
                                // Converts the server time to local time. For example, 10:00:00
                                // with a server offset of +08:00 and a local base offset of +01:00
                                // becomes 03:00:00.
                                var expireTime = GetCurrentLocalTimeString(imageVerifyInfo.ExpireTime, severTimeZone, localTimeZone);
                                imageVerifyInfo.ExpireTime = expireTime;
                            }
                        }
                        else
                        {
                            imageVerifyInfo = null;
                        }
                    }
                    else
                    {
                        imageVerifyInfo = null;
                    }
                })
                .Error(res =>
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        string errorMsg;

                        if (!ResponseErrorHelper.TryAnalysisGeneralError(res, out errorMsg))
                        {
                            errorMsg = res.ErrorMessage;
                        }
                        imageVerifyInfo = null;
                        ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
                    }));
                })
                .SetFinallyHandler(() =>
                {
                    // BeginInvoke queues the redraw on the UI thread without waiting for it. The
                    // redraw reads the imageVerifyInfo value left by whichever handler ran.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        tbxImgVerifyCode.Text = "";

                        if (imageVerifyInfo == null || string.IsNullOrEmpty(imageVerifyInfo.Image))
                        {
                            this.imgImgVerifyCode.Source = null;
                        }
                        else
                        {
                            // Convert.FromBase64String throws a FormatException when Image is not
                            // valid Base64.
                            this.imgImgVerifyCode.Source = Base64ToImage(imageVerifyInfo.Image);
                        }
                    }));
                })
                .Execute();
        }

        /// <summary>
        /// Decodes a Base64 image into a bitmap. OnLoad caching makes EndInit read the whole
        /// stream, so the MemoryStream can be disposed when the using block ends. Freeze makes the
        /// bitmap read-only so it can be used from any thread.
        /// </summary>
        public BitmapImage Base64ToImage(string base64String)
        {
            // Convert base 64 string to byte[]

            byte[] imageBytes = Convert.FromBase64String(base64String);

            // Convert byte[] to Image

            using (var ms = new MemoryStream(imageBytes))
            {
                BitmapImage image = new BitmapImage();
                image.BeginInit();

                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = ms;
                image.EndInit();
                image.Freeze();
                return image;
            }
        }

        

        /// <summary>
        /// Clicking the captcha image fetches a new one.
        /// </summary>
        private void imgImgVerifyCode_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            GetImageVerifyInfo();
        }
        /// <summary>
        /// Checks locally that a captcha is held and still valid before a phone code is requested.
        /// It fails, with a warning, when there is no usable Sid, Image and ExpireTime or when no
        /// captcha text was typed. An unparseable or past expiry also fetches a new captcha. True
        /// is returned only when every check passes.
        /// </summary>
        private bool CheckImageVerify()
        {

            // The first test also guarantees a non-null Sid above zero, which
            // CheckImageVerifyCodeAndSendPhoneVerify relies on when it reads Sid.Value.
            if (imageVerifyInfo == null || imageVerifyInfo?.Sid == null || !(imageVerifyInfo.Sid > 0 && !string.IsNullOrEmpty(imageVerifyInfo.Image) && !string.IsNullOrEmpty(imageVerifyInfo.ExpireTime)))
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    ScpMessageBox.Show(TryFindResource("NoImageVerificationInfo") as string, MessageBoxImage.Warning);
                }));
                return false;
            }

            if (string.IsNullOrWhiteSpace(tbxImgVerifyCode.Text))
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    ScpMessageBox.Show(TryFindResource("InputImageVerificationCode") as string, MessageBoxImage.Warning);
                }));
                return false;
            }

            if (!string.IsNullOrWhiteSpace(imageVerifyInfo.ExpireTime))
            {
                if (!RegexUtil.IsDateFormat(imageVerifyInfo.ExpireTime))
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        ScpMessageBox.Show(TryFindResource("ImageVerificationIExpire") as string, MessageBoxImage.Warning);
                        GetImageVerifyInfo();
                    }));
                    return false;
                }

                DateTime tExpireTime;

                // Parsing uses exactly DATETIMESTRINGFORMAT with the invariant culture, matching
                // the string GetCurrentLocalTimeString wrote when the captcha was fetched.
                if (!DateTime.TryParseExact(imageVerifyInfo.ExpireTime, DATETIMESTRINGFORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out tExpireTime))
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        ScpMessageBox.Show(TryFindResource("ImageVerificationIExpire") as string, MessageBoxImage.Warning);
                        GetImageVerifyInfo();
                    }));
                    return false;
                }

                // Compares the service's LocalNow with the converted expiry. A captcha counts as
                // expired at the exact expiry second.
                if (_esCloudDateTimeService.LocalNow >= tExpireTime)
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        ScpMessageBox.Show(TryFindResource("ImageVerificationIExpire") as string, MessageBoxImage.Warning);
                        GetImageVerifyInfo();
                    }));
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Sends the phone number, captcha Sid and typed captcha text to ask for an SMS code. On
        /// success it switches to the code grid, stores the marker "register" as _requestId so
        /// verification can go ahead, and starts the countdown. On failure or error it clears both
        /// ids, shows the captcha grid again and enables the button.
        /// </summary>
        private void CheckImageVerifyCodeAndSendPhoneVerify()
        {

            tblSend.Text = TryFindResource("Sending") as string;
            bdSend.IsEnabled = false;
            tblSend.IsEnabled = false;
            bdSend.Background = (Brush)new BrushConverter().ConvertFromString("#FFBDC1CD");

            var service = new UserBindService();
            // The request is built from _phone, stored by the send handler just before this call.
            new AsyncRequestExecuter<ResponseBase>()
                .ConfigureRequest(_userVerifyService.sendPhoneVerifyCode_image(_phone, imageVerifyInfo.Sid.Value, tbxImgVerifyCode.Text, "register"))
                .UseResponseHander(o =>
                {

                    if (o.Code != ResponseCode.SUCCESS.ToString())
                    {
                        Dispatcher.Invoke(new Action(() =>
                        {
                            userMsg.Visibility = Visibility.Collapsed;
                            _requestId = "";
                            _userId = "";
                            gdImageVerify.Visibility = Visibility.Visible;
                            gdVerify.Visibility = Visibility.Collapsed;

                            // Shows a fixed localized message for any non-success code, without
                            // the server's own code text.
                            ScpMessageBox.Show(TryFindResource("GetPhoneVerificationCodeError") as string, MessageBoxImage.Error);
                            tblSend.Text = TryFindResource("Send") as string;
                            bdSend.IsEnabled = true;
                            tblSend.IsEnabled = true;
                            bdSend.Background = (Brush)new BrushConverter().ConvertFromString("#FF7485B7");
                        }));
                        return;
                    }

                    Dispatcher.Invoke(new Action(() =>
                    {
                        userMsg.Visibility = Visibility.Collapsed;
                        sendMsg.Visibility = Visibility.Visible;
                        gdImageVerify.Visibility = Visibility.Collapsed;
                        gdVerify.Visibility = Visibility.Visible;

                        // A phone send returns no request id, so this fixed non-empty value only
                        // opens the _requestId checks in the two verification paths.
                        _requestId = "register";
                        _userId = "";
                        if (rbtCellPhone.IsChecked.Value)
                        {
                            sendMsg.Text = TryFindResource("SendMsgToPhone") as string + FuzzyHelper.FuzzyPhone(_phone);
                        }

                        SetContorlTimer(_countSecond, 1);
                    }));
                })
                .Error(res =>
                {
                    string errorMsg;

                    if (!ResponseErrorHelper.TryAnalysisGeneralError(res, out errorMsg))
                    {
                        errorMsg = res.ErrorMessage;
                    }

                    Dispatcher.Invoke(new Action(() => { ScpMessageBox.Show(errorMsg, MessageBoxImage.Error); }));

                    Dispatcher.Invoke(new Action(() =>
                    {
                        _requestId = "";
                        _userId = "";
                        gdImageVerify.Visibility = Visibility.Visible;
                        gdVerify.Visibility = Visibility.Collapsed;
                        tblSend.Text = TryFindResource("Send") as string;
                        bdSend.IsEnabled = true;
                        tblSend.IsEnabled = true;
                        bdSend.Background = (Brush)new BrushConverter().ConvertFromString("#FF7485B7");
                    }));
                })
                .Execute();

        }

        /// <summary>
        /// Turns a date-time string into local time as text. A string that carries its own zone is
        /// parsed with that zone. One without a zone is read as server time. The result is moved to
        /// localTimeZone and formatted with DATETIMESTRINGFORMAT.
        /// </summary>
        private string GetCurrentLocalTimeString(string dateTimeString, TimeSpan serverTimeZone, TimeSpan localTimeZone)
        {
            // If the input is blank or neither parse succeeds, MinValue is what gets converted and
            // formatted.
            var dateTimeOffset = DateTimeOffset.MinValue;

            if (!string.IsNullOrWhiteSpace(dateTimeString))
            {
                if (TimeZoneHelper.IsContaintTimeZone(dateTimeString))
                {
                    DateTimeOffset.TryParse(dateTimeString, out dateTimeOffset);
                }
                else
                {
                    DateTime dateTimeInfo;

                    if (DateTime.TryParse(dateTimeString, out dateTimeInfo))
                    {
                        // A string without a zone is parsed with an unspecified Kind, and this
                        // constructor pins it to the server's offset instead of the machine's.
                        dateTimeOffset = new DateTimeOffset(dateTimeInfo, serverTimeZone);
                    }
                }
            }

            // ToOffset changes only the offset and keeps the same moment in time, so the formatted
            // wall-clock time shifts by the difference between the two zones.
            return dateTimeOffset.ToOffset(localTimeZone).ToString(DATETIMESTRINGFORMAT);
        }

        #endregion
    }
}
