/*
 * Collects and checks the details needed to register and bind an ERP user, starting from the
 * LogBin stored under the "logBin" key of Application.Current.Properties. The constructor lays out
 * the policy links and starts loading the job competency list into two multi-select combo boxes.
 * OnInitialized fills the form from LogBin and decides whether the service code row is shown.
 * Leaving the service code box looks up its products. The Next click validates each field in turn
 * and runs a blocking server check. It then resolves the product from the "productInfos" property,
 * stores an ERPUserRegisterRequest under "erpUserRegisterRequest" and raises NextClicked.
 */
#pragma warning disable 1591

namespace LANTAVO.Desktop.Shell.Account.ERP
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Net.NetworkInformation;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Threading.Tasks;
    using RestSharp;
    using LANTAVO.Common;
    using LANTAVO.Desktop.Components.Core;
    using LANTAVO.Desktop.Components.Core.Control;
    using LANTAVO.Desktop.Core;
    using LANTAVO.Desktop.Core.Services.LogBin;
    using LANTAVO.Desktop.Domain.Model;
    using LANTAVO.Desktop.RestfulService;
    using LANTAVO.Desktop.RestfulService.Account;
    using LANTAVO.Desktop.RestfulService.Account.Implement;
    using LANTAVO.Desktop.RestfulService.Authentication;
    using LANTAVO.Desktop.RestfulService.JobCompetency;
    using LANTAVO.Desktop.WPF.Utility;
    using System.Text;
    using ShellMessageBox = LANTAVO.Desktop.Components.Core.Control.ScpMessageBox;
    public partial class ERPBaseInformationPage : CNavPage
    {
        /// <summary>
        /// Raised by the bind button with this page as sender; it is invoked directly, so a handler
        /// must be attached before that button can be clicked.
        /// </summary>
        public EventHandler<EventArgs> UserBindRequired;

        /// <summary>
        /// Set from the "logBin" application property in OnInitialized; it supplies the ERP user,
        /// product category, account set, version and license code used by the Next click.
        /// </summary>
        LogBin logBin = null;

        List<ProductInfo> _productInfos = new List<ProductInfo>();

        #region Serial

        /// <summary>
        /// License entries read from the "CustomerLicenseInfo" property, only for E10 and YiFei
        /// products with a duplicated license; the Next click requires the entered service code to
        /// match one entry's ServiceCode.
        /// </summary>
        List<CustomerLicenseInfo> infos;

        /// <summary>
        /// True only when the "LicenseDuplicated" key is present; its stored value is never read,
        /// only the key's presence.
        /// </summary>
        bool licenseDuplicated;

        /// <summary>
        /// Last service code whose product lookup returned a non-empty list; leaving the box with
        /// this same code sends no new request, while a failed lookup leaves it unchanged so the
        /// next focus loss retries.
        /// </summary>
        string _oldServiceCode = "";

        /// <summary>
        /// Backing field for the OpenBrowser property; stays null until a policy link is first
        /// clicked.
        /// </summary>
        OpenBrowser _openBrowser;

        #endregion


        #region Init

        /// <summary>
        /// OpenBrowser获取或创建
        /// </summary>
        /// <value>The open browser.</value>
        OpenBrowser OpenBrowser
        {
            get
            {
                // Created on first use and reused for every later link click.
                if (_openBrowser == null)
                {
                    _openBrowser = new OpenBrowser();
                }

                return _openBrowser;
            }
        }

        public ERPBaseInformationPage()
        {
            // Must run first, because LoadDispalyLocation sets spPolicy and the job competency
            // response fills the two combo boxes defined in XAML.
            this.InitializeComponent();
            this.LoadDispalyLocation();

            // The request is started from the constructor, so its reply may arrive after the page
            // is shown; the handler therefore fills the combo boxes through the Dispatcher.
            this.LoadJobCompetencyList();
        }
        /// <summary>
        /// Source tag passed to LogHelper.ExceptionLog for every job competency failure logged
        /// here.
        /// </summary>
        const string LOG_NAME = "ERPBaseInfomationPage";
        /// <summary>初始化</summary>
        /// <param name="e">事件对象</param>
        protected override void OnInitialized(EventArgs e)
        {
            // Application.Current.Properties is a Hashtable, so a missing key yields null here
            // rather than throwing.
            object tempLogBin = Application.Current.Properties["logBin"];
            if (tempLogBin != null)
            {
                this.logBin = tempLogBin as LogBin;
                this.tbxUserName.Text = this.logBin.User;
                this.tbxNickName.Text = this.logBin.Name;
                if (logBin.Email != null)
                {
                    this.tbxMail.Text = this.logBin.Email;
                }
                // The phone is prefilled only when it is 11 characters long and starts with "1";
                // any other stored value leaves the box as the XAML defines it.
                if (logBin.Telephone != null && logBin.Telephone.StartsWith("1") && logBin.Telephone.Length == 11)
                {
                    this.tbxCellphone.Text = this.logBin.Telephone;
                }
            }

            // For E10 and YiFei the service code row and the 660 height are applied only when both
            // the duplicated-license flag and the license list are present; every other category
            // always gets them.
            if (this.logBin.ProductCategory == "E10" || this.logBin.ProductCategory == "YiFei")
            {
                if (Application.Current.Properties.Contains("LicenseDuplicated"))
                {
                    this.licenseDuplicated = true;
                    if (Application.Current.Properties.Contains("CustomerLicenseInfo"))
                    {
                        this.infos = Application.Current.Properties["CustomerLicenseInfo"] as List<CustomerLicenseInfo>;

                        this.gdServiceCode.Visibility = Visibility.Visible;
                        this.Height = 660;
                    }
                }
            }
            else
            {
                this.gdServiceCode.Visibility = Visibility.Visible;
                this.Height = 660;
            }

            base.OnInitialized(e);
        }

        /// <summary>
        /// Loads the dispalyLocation.
        /// </summary>
        private void LoadDispalyLocation()
        {
            //非中文区域
            if (!string.IsNullOrWhiteSpace(ApplicationContext.Current.Language) &&
                !"zh-CN".Equals(ApplicationContext.Current.Language) &&
                !"zh-TW".Equals(ApplicationContext.Current.Language))
            {
                // Any non-blank language other than zh-CN or zh-TW stacks the policy links
                // vertically with a 135 left margin; a blank language falls into the Chinese
                // horizontal layout with 125.
                this.spPolicy.Orientation = Orientation.Vertical;
                this.spPolicy.Margin = new Thickness(135, 0, 10, 0);
            }
            else
            {
                this.spPolicy.Orientation = Orientation.Horizontal;
                this.spPolicy.Margin = new Thickness(125, 0, 10, 0);
            }
        }

        #endregion

        #region Event Handler

        /// <summary>账号失去焦点</summary>
        /// <param name="sender">文本框</param>
        /// <param name="e">事件对象</param>
        private void tbxUserName_LostFocus(object sender, RoutedEventArgs e)
        {
            // Trimming on focus loss shows the user the value as it will be checked; the Next
            // click still trims again because it reads the raw Text.
            this.tbxUserName.Text = this.tbxUserName.Text.Trim();
        }


        private void tbxNickName_LostFocus(object sender, RoutedEventArgs e)
        {
            this.tbxNickName.Text = this.tbxNickName.Text.Trim();
        }

        /// <summary>手机失去焦点</summary>
        /// <param name="sender">文本框</param>
        /// <param name="e">事件对象</param>
        private void tbxCellphone_LostFocus(object sender, RoutedEventArgs e)
        {
            this.tbxCellphone.Text = this.tbxCellphone.Text.Trim();
        }

        /// <summary>邮箱失去焦点</summary>
        /// <param name="sender">文本框</param>
        /// <param name="e">事件对象</param>
        private void tbxMail_LostFocus(object sender, RoutedEventArgs e)
        {
            this.tbxMail.Text = this.tbxMail.Text.Trim();
        }



        /// <summary>服务代号失去焦点</summary>
        /// <param name="sender">文本框</param>
        /// <param name="e">事件对象</param>
        private void tbxServiceCode_LostFocus(object sender, RoutedEventArgs e)
        {
            // A blank or whitespace-only code empties the box and sends no lookup, and
            // _oldServiceCode is left as it was.
            string serviceCode = this.tbxServiceCode.Text;
            if (string.IsNullOrWhiteSpace(serviceCode))
            {
                this.tbxServiceCode.Text = string.Empty;

                return;
            }

            //去掉左右两空格
            serviceCode = serviceCode.Trim();
            this.tbxServiceCode.Text = serviceCode;

            // The comparison uses the trimmed code, so adding only spaces around a code already
            // looked up sends no request.
            if (serviceCode != _oldServiceCode)
            {
                // The spinner is owned by the hosting window and shown by the executer while the
                // lookup runs.
                var spinner = new Spinner();
                spinner.Owner = Window.GetWindow(this);

                ICustomerProductService service = new CustomerProductService();
                // Product infos are requested for the code with an empty second argument; replies
                // go to GetProductInfosResponseHandler and failures to RequestErrorHandler.
                var apiTask = new AsyncRequestExecuter<List<ProductInfo>>()
                    .UseSpinner(spinner)
                    .ConfigureRequest(service.GetProductInfos(serviceCode, ""))
                    .UseResponseHander(this.GetProductInfosResponseHandler)
                    .Error(this.RequestErrorHandler);
                apiTask.Execute();
            }
        }

        /// <summary>Gets the product infos response handler.</summary>
        /// <param name="products">The products.</param>
        private void GetProductInfosResponseHandler(List<ProductInfo> products)
        {
            // All handling runs inside Dispatcher.Invoke, so the message boxes and the read of
            // tbxServiceCode happen on the UI thread.
            this.Dispatcher.Invoke(new Action(() =>
            {
                // A null list is shown as the generic internal error; an empty list shows the
                // CustomerProductERROR resource and leaves _oldServiceCode unchanged.
                if (products == null)
                {
                    ShellMessageBox.Show(ResponseCode.INTERNAL_ERROR.Msg, MessageBoxImage.Error);
                    return;
                }

                if (products.Count == 0)
                {
                    ShellMessageBox.Show(Window.GetWindow(this), this.TryFindResource("CustomerProductERROR") as string, MessageBoxImage.Error);

                    return;
                }


                var matchProducts = products.Find(p => p.ProductType == this.logBin.ProductCategory);
                // Any non-empty list marks the current trimmed code as looked up, so the same code
                // will not be queried again on focus loss.
                this._oldServiceCode = this.tbxServiceCode.Text.Trim();

                return;
            }));
        }
        /// <summary>Requests the error handler.</summary>
        /// <param name="response">The response.</param>
        private void RequestErrorHandler(IRestResponse<List<ProductInfo>> response)
        {
            string errorMsg;
            // A message parsed by ResponseErrorHelper takes priority; when it finds none,
            // RestSharp's ErrorMessage for the response is shown instead.
            if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMsg))
            {
                errorMsg = response.ErrorMessage;
            }

            this.Dispatcher.Invoke(
                new Action(
                    () =>
                    {
                        ShellMessageBox.Show(errorMsg, MessageBoxImage.Error);
                    }));

        }



        /// <summary>
        /// 密码gotfocus
        /// </summary>
        /// <param name="sender">文本框</param>
        /// <param name="e">事件对象</param>
        private void tbxPassword_GotFocus(object sender, RoutedEventArgs e)
        {
            // Hides the placeholder text as soon as the password box gets focus.
            this.tbxPasswordWatermark.Visibility = Visibility.Collapsed;
        }

        /// <summary>密码lostfocus</summary>
        /// <param name="sender">文本框</param>
        /// <param name="e">事件对象</param>
        private void tbxPassword_LostFocus(object sender, RoutedEventArgs e)
        {
            // The placeholder comes back only when the box that lost focus is a PasswordBox and
            // its password is empty.
            PasswordBox textBox = sender as PasswordBox;
            if (textBox == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(textBox.Password))
            {
                this.tbxPasswordWatermark.Visibility = Visibility.Visible;
            }
        }

        /// <summary>确认密码gotfocus</summary>
        /// <param name="sender">文本框</param>
        /// <param name="e">事件对象</param>
        private void tbxConfirmPassword_GotFocus(object sender, RoutedEventArgs e)
        {
            // Same placeholder handling as the password box, for the confirmation box.
            this.tbxConfirmPasswordWatermark.Visibility = Visibility.Collapsed;
        }

        /// <summary>确认密码lostfocus</summary>
        /// <param name="sender">文本框</param>
        /// <param name="e">事件对象</param>
        private void tbxConfirmPassword_LostFocus(object sender, RoutedEventArgs e)
        {
            // Shows the confirmation placeholder again only when nothing was typed.
            PasswordBox textBox = sender as PasswordBox;
            if (textBox == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(textBox.Password))
            {
                this.tbxConfirmPasswordWatermark.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 下一步
        /// </summary>
        /// <param name="sender">图标</param>
        /// <param name="e">事件对象</param>
        private void btnNext_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // IsChecked is nullable, so only an explicit false blocks the click; an indeterminate
            // (null) state lets validation proceed.
            if (this.cbkAgree.IsChecked == false)
            {
                return;
            }

            // Reused for each field and read from that control's MaxLength; a MaxLength of 0 means
            // no limit in WPF, so the too-long check is skipped.
            int lengthLimit = 0;
            // The tip is formatted with the field's name resource and the limit; when the tip
            // resource is missing or blank the message box shows an empty string.
            string tooLongTip = this.TryFindResource("SomethingTooLong") as string;
            int lengthMin = 6;
            string tooShortTip = this.TryFindResource("SomethingTooShort") as string;

            //验证账号
            string userName = this.tbxUserName.Text;
            // Fields are checked in a fixed order: user name, nickname, cellphone, mail, service
            // code and mail domain, password, confirmation. The first failure shows one message
            // and stops the click.
            if (string.IsNullOrWhiteSpace(userName))
            {
                ShellMessageBox.Show(this.TryFindResource("UserNameNotNull") as string, MessageBoxImage.Error);
                return;
            }

            userName = userName.Trim();
            lengthLimit = this.tbxUserName.MaxLength;
            if (lengthLimit != 0 && userName.Length > lengthLimit)
            {
                ShellMessageBox.Show(
                    string.IsNullOrWhiteSpace(tooLongTip)
                        ? string.Empty
                        : string.Format(tooLongTip, this.TryFindResource("UserName"), lengthLimit),
                    MessageBoxImage.Error);
                return;
            }

            // The six-character minimum applies to the user name only; a five-character name is
            // rejected here even if it passes the length limit.
            if (userName.Length < lengthMin)
            {
                ShellMessageBox.Show(
                    string.IsNullOrWhiteSpace(tooShortTip)
                        ? string.Empty
                        : string.Format(tooShortTip, this.TryFindResource("UserName"), lengthMin),
                    MessageBoxImage.Error);
                return;
            }

            // The allowed account pattern is defined by RegexUtil.IsAccountLimit.
            if (!RegexUtil.IsAccountLimit(userName))
            {
                ShellMessageBox.Show(this.TryFindResource("EnterRightAccount") as string, MessageBoxImage.Error);
                return;
            }

            //验证昵称
            string nickName = this.tbxNickName.Text;
            if (string.IsNullOrWhiteSpace(nickName))
            {
                ShellMessageBox.Show(this.TryFindResource("NickNameNotNull") as string, MessageBoxImage.Error);
                return;
            }

            nickName = nickName.Trim();
            lengthLimit = this.tbxNickName.MaxLength;
            if (lengthLimit != 0 && nickName.Length > lengthLimit)
            {
                ShellMessageBox.Show(
                    string.IsNullOrWhiteSpace(tooLongTip)
                        ? string.Empty
                        : string.Format(tooLongTip, this.TryFindResource("NickName"), lengthLimit),
                    MessageBoxImage.Error);
                return;
            }

            //验证手机
            string cellphone = this.tbxCellphone.Text;
            // The cellphone is required only in the CN area; elsewhere it may be blank and is
            // still checked against MaxLength.
            if (string.IsNullOrWhiteSpace(cellphone) && ApplicationContext.Current.IsCNArea)
            {
                ShellMessageBox.Show(this.TryFindResource("CellPhoneNotNull") as string, MessageBoxImage.Error);
                return;
            }

            cellphone = cellphone.Trim();
            lengthLimit = this.tbxCellphone.MaxLength;
            if (lengthLimit != 0 && cellphone.Length > lengthLimit)
            {
                ShellMessageBox.Show(
                    string.IsNullOrWhiteSpace(tooLongTip)
                        ? string.Empty
                        : string.Format(tooLongTip, this.TryFindResource("CellPhone"), lengthLimit),
                    MessageBoxImage.Error);
                return;
            }

            // The phone format is enforced only in the CN area, so outside it any text within
            // MaxLength is accepted.
            if (!RegexUtil.IsPhone(cellphone) && ApplicationContext.Current.IsCNArea)
            {
                ShellMessageBox.Show(this.TryFindResource("EnterRightCellPhone") as string, MessageBoxImage.Error);
                return;
            }

            //验证邮箱
            string mail = this.tbxMail.Text;
            if (string.IsNullOrWhiteSpace(mail))
            {
                ShellMessageBox.Show(this.TryFindResource("MailNotNull") as string, MessageBoxImage.Error);
                return;
            }
            mail = mail.Trim();
            lengthLimit = this.tbxMail.MaxLength;
            if (lengthLimit != 0 && mail.Length > lengthLimit)
            {
                ShellMessageBox.Show(
                    string.IsNullOrWhiteSpace(tooLongTip)
                        ? string.Empty
                        : string.Format(tooLongTip, this.TryFindResource("Mail"), lengthLimit),
                    MessageBoxImage.Error);
                return;
            }

            // The mail format is checked after trimming, with the pattern defined by
            // RegexUtil.IsEmail.
            if (!RegexUtil.IsEmail(mail))
            {
                ShellMessageBox.Show(this.TryFindResource("EnterRightMail") as string, MessageBoxImage.Error);
                return;
            }
            // This one literal service code is rejected for every product category, whether or not
            // the service code row is shown.
            if (this.tbxServiceCode.Text.Trim() == "99990000")
            {
                ShellMessageBox.Show("不能使用该客服代号[99990000]！", MessageBoxImage.Error);
                return;
            }
            // The check is a plain substring test on the trimmed mail, so any address containing
            // this fragment anywhere is refused.
            if (mail.Contains("@zentelix"))
            {
                ShellMessageBox.Show("不能使用示例公司内部员工邮箱！", MessageBoxImage.Error);
                return;
            }


            //验证密码
            string password = this.tbxPassword.Password;
            // The password is not trimmed, so spaces count toward its length; no minimum length is
            // applied.
            if (string.IsNullOrEmpty(password))
            {
                ShellMessageBox.Show(this.TryFindResource("PasswordNotNull") as string, MessageBoxImage.Error);
                return;
            }

            lengthLimit = this.tbxPassword.MaxLength;
            if (lengthLimit != 0 && password.Length > lengthLimit)
            {
                ShellMessageBox.Show(
                    string.IsNullOrWhiteSpace(tooLongTip)
                        ? string.Empty
                        : string.Format(tooLongTip, this.TryFindResource("Password"), lengthLimit),
                    MessageBoxImage.Error);
                return;
            }



            //验证确认密码
            string confirmPassword = this.tbxConfirmPassword.Password;
            // The confirmation must match exactly, including case and any spaces.
            if (password != confirmPassword)
            {
                ShellMessageBox.Show(this.TryFindResource("PasswordDiffer") as string, MessageBoxImage.Error);
                return;
            }

            // Service code rules apply only to E10 and YiFei. With a duplicated license the code
            // must be non-blank and differ from the EnterServiceCodeTrim placeholder resource, and
            // when license entries exist it must equal one entry's ServiceCode exactly.
            if (this.logBin.ProductCategory == "E10" || this.logBin.ProductCategory == "YiFei")
            {
                //序列号重复操作
                if (this.licenseDuplicated)
                {
                    if (this.tbxServiceCode.Text.Trim() == "" || this.tbxServiceCode.Text.Trim() == this.TryFindResource("EnterServiceCodeTrim") as string)
                    {
                        ShellMessageBox.Show(this.TryFindResource("ServiceCodeNotNull") as string, MessageBoxImage.Hand);
                        return;
                    }
                }
                if (this.licenseDuplicated && infos != null && infos.Count > 0)
                {
                    if (infos.Any(or => or.ServiceCode == this.tbxServiceCode.Text.Trim()) == false)
                    {
                        ShellMessageBox.Show(this.TryFindResource("ServiceCodeIsWrong") as string, MessageBoxImage.Hand);
                        return;
                    }
                }
            }

            IUserBindService userBindService = new UserBindService();
            // Server-side check of the entered user name, phone and mail; outside the CN area the
            // phone is sent empty even though the register request later carries it.
            Task<IRestResponse<UserInfoInputCheckResponse>> checkTask = userBindService.CheckUserInfoInput(new UserInfoInputCheckRequest()
            {
                UserName = userName,
                Cellphone = ApplicationContext.Current.IsCNArea ? cellphone : string.Empty,
                Mail = mail
            });
            // The check waits up to 3000 ms, and a timeout is reported as an internal error. The
            // failure branches below cover a faulted task, a transport error, an empty body and a
            // non-success code, in that order.
            try
            {
                if (!checkTask.Wait(3000))
                {
                    ShellMessageBox.Show(ResponseCode.INTERNAL_ERROR.Msg, MessageBoxImage.Error);
                    return;
                }
            }
            catch (AggregateException ex)
            {
                ShellMessageBox.Show(ex.Message, MessageBoxImage.Error);
                return;
            }

            if (checkTask.Exception != null)
            {
                ShellMessageBox.Show(checkTask.Exception.Message, MessageBoxImage.Error);
                return;
            }

            // RestSharp sets ErrorException when the call itself failed, for example on a
            // transport or deserialization error.
            if (checkTask.Result.ErrorException != null)
            {
                ShellMessageBox.Show(checkTask.Result.ErrorException.Message, MessageBoxImage.Error);
                return;
            }

            if (checkTask.Result.Data == null)
            {
                ShellMessageBox.Show(ResponseCode.INTERNAL_ERROR.Msg, MessageBoxImage.Error);
                return;
            }

            // Codes are compared as strings against SUCCESS.ToString(); any other code is turned
            // into a message through ResponseCode.GetMsg.
            if (checkTask.Result.Data.Code != ResponseCode.SUCCESS.ToString())
            {
                ShellMessageBox.Show(ResponseCode.GetMsg(checkTask.Result.Data.Code), MessageBoxImage.Error);
                return;
            }


            string productCode = string.Empty;
            string productCategory = string.Empty;
            // The product is the first entry in the "productInfos" property whose ProductType
            // equals the LogBin category; a missing key or no match leaves both values empty and
            // shows ProductMsg.
            if (Application.Current.Properties.Contains("productInfos"))
            {
                var productInfos = Application.Current.Properties["productInfos"] as List<ProductInfo>;
                ProductInfo product = productInfos.Find(p => p.ProductType == this.logBin.ProductCategory);
                if (product != null)
                {
                    productCode = product.ProductCode;
                    productCategory = product.ProductCategory;
                }
            }

            if (string.IsNullOrEmpty(productCategory) || string.IsNullOrEmpty(productCode))
            {
                ShellMessageBox.Show(this.TryFindResource("ProductMsg") as string, MessageBoxImage.Hand);
                return;
            }


            ApplicationContext context = ApplicationContext.Current;
            // CustomerCode comes from the "customerCode" property when the product code is "08" or
            // "37", and otherwise from the trimmed service code text, which may be empty. The
            // cellphone fills both Cellphone and Telephone, and competency ids are comma-joined
            // strings.
            var erpUserRegisterRequest = new ERPUserRegisterRequest
            {
                AccountSet = this.logBin.AccountSet,
                Cellphone = cellphone,
                CustomerCode = productCode == "08" || productCode == "37" ?
                    Application.Current.Properties["customerCode"].ToString() :
                    this.tbxServiceCode.Text.Trim(),
                ERPUserName = this.logBin.User,
                Mail = mail,
                NickName = nickName,
                Password = password,
                ProductCode = productCode,
                ProductCategory = productCategory,
                ProductVersion = this.logBin.ProductVersion,
                Telephone = cellphone,
                UserName = userName,
                LicenseCode = this.logBin.LicenseCode,
                ServiceRegion = context.ServiceRegion,
                TimeZone = context.TimeZoneString,
                JobCompetencyId = this.JobCompetencyShowId(),
                JobCompetencyOfInterestId = this.JobCompetencyOfInterestShowId()
            };
            // Hashtable.Add throws on an existing key, so an older request is removed first;
            // clicking Next again replaces the stored request.
            if (Application.Current.Properties.Contains("erpUserRegisterRequest"))
            {
                Application.Current.Properties.Remove("erpUserRegisterRequest");
            }
            Application.Current.Properties.Add("erpUserRegisterRequest", erpUserRegisterRequest);



            // Raised only after the request is stored, so a handler of NextClicked can read it
            // from the application properties.
            if (this.NextClicked != null)
            {
                this.NextClicked(this, e);
            }
        }

        #endregion

        #region UserControl Event
        private void CNavPage_Loaded(object sender, RoutedEventArgs e)
        {
            // The progress bar is 20 less than the progress panel's current width and shows the
            // first of three steps, labelled from the PerfectInformation, VerifyInformation and
            // BindingSuccess resources.
            ProgressDisplayControl pdc = new ProgressDisplayControl();
            pdc.Width = this.progress.ActualWidth - 20;
            pdc.Height = 100;
            pdc.StepCount = 3;
            pdc.CurrentStepNum = 1;
            pdc.ProgressStepCompletionTime = new List<string>() { TryFindResource("PerfectInformation") as string, TryFindResource("VerifyInformation") as string, TryFindResource("BindingSuccess") as string };
            this.progress.Children.Add(pdc);
            pdc.LoadProgress();
        }
        private void btnBind_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Forwards the bind click to the UserBindRequired subscriber with the mouse event as
            // arguments.
            this.UserBindRequired(this, e);
        }




        #endregion

        #region ERP 职业能力标签
        /// <summary>
        /// Both lists are copied from the same reply, so they hold the same JobCompetencyInfo
        /// objects; the separate IsCheck and JobCompetencyOfInterestIsCheck flags keep the two
        /// selections apart.
        /// </summary>
        private List<JobCompetencyInfo> _jobCompetencyList;
        private List<JobCompetencyInfo> _jobCompetencyOfInterestList;
        /// <summary>
        /// Requested with the current access token and language and without a spinner; on any
        /// failure the combo boxes stay empty and an empty id string is later sent.
        /// </summary>
        private void LoadJobCompetencyList()
        {
            IJobCompetencyService jobCompetencyService = new JobCompetencyService();
            var jobCompetencyTask = new AsyncRequestExecuter<JobCompetencyResponse>()
                .ConfigureRequest(jobCompetencyService.GetJobCompetencyList(ApplicationContext.Current.AccessToken, ApplicationContext.Current.Language))
                .UseResponseHander((res) =>
                {
                    if (res == null)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get job competency list fail, response is empty.", new StackTrace().ToString());
                        return;
                    }

                    // Only code "0" counts as success; any other code is logged with ErrMsg and
                    // the reply is ignored.
                    var err = res.Code;
                    if (err != "0")
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get job competency list fail, code is " + err, res.ErrMsg);
                        return;
                    }

                    // A null competency list from the server becomes an empty list, which the next
                    // check logs as a failure.
                    this._jobCompetencyList = new List<JobCompetencyInfo>(res.JobCompetencyInfoList ?? Enumerable.Empty<JobCompetencyInfo>());
                    this._jobCompetencyOfInterestList = new List<JobCompetencyInfo>(res.JobCompetencyInfoList ?? Enumerable.Empty<JobCompetencyInfo>());
                    if (this._jobCompetencyList == null || this._jobCompetencyList.Count == 0)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get job competency list fail, job competency list is empty.", new StackTrace().ToString());
                        return;
                    }
                    
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        // Items are bound by CompetencyId and start with no selection and blank
                        // text, so nothing appears chosen until the user toggles items.
                        this.cbxJobCompetency.ItemsSource = this._jobCompetencyList;
                        this.cbxJobCompetency.SelectedValuePath = "CompetencyId";
                        this.cbxJobCompetency.SelectedIndex = -1;
                        this.cbxJobCompetency.Text = "";

                        this.cbxJobCompetencyOfInterest.ItemsSource = this._jobCompetencyOfInterestList;
                        this.cbxJobCompetencyOfInterest.SelectedValuePath = "CompetencyId";
                        this.cbxJobCompetencyOfInterest.SelectedIndex = -1;
                        this.cbxJobCompetencyOfInterest.Text = "";
                    }));
                })
                .Error((response) =>
                {
                    // The log detail combines the exception text, if any, with the raw response
                    // content; the user message is parsed with the LoadJobCompetencyList context,
                    // with JobCompetencyListLoadFail as the fallback.
                    string errorMsg;

                    StringBuilder sb = new StringBuilder();
                    Exception ex = response.ErrorException;
                    if (ex != null)
                    {
                        sb.AppendLine(ex.ToString());
                    }
                    sb.Append(response.Content);
                    if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMsg, this.TryFindResource("LoadJobCompetencyList") as string))
                    {
                        errorMsg = this.TryFindResource("JobCompetencyListLoadFail") as string;
                    }

                    LogHelper.ExceptionLog(LOG_NAME, errorMsg, sb.ToString());

                    this.Dispatcher.Invoke(() =>
                    {
                        ShellMessageBox.Show(errorMsg,
                        MessageBoxImage.Error);
                    });
                });
            jobCompetencyTask.Execute();
        }

        /// <summary>
        /// Joins the CompetencyId of every item with IsCheck set, in list order, with commas: items
        /// with ids 1, 2 and 3 where 1 and 3 are checked give "1,3". No items gives an empty
        /// string.
        /// </summary>
        private string JobCompetencyShowId()
        {
            string jobCompetencyShowId = "";

            if (this.cbxJobCompetency == null || this.cbxJobCompetency.Items == null ||
                this.cbxJobCompetency.Items.Count == 0)
            {
                return jobCompetencyShowId;
            }

            StringBuilder sbIdStrig = new StringBuilder();
            foreach (JobCompetencyInfo info in this.cbxJobCompetency.Items)
            {
                if (info.IsCheck)
                {
                    if (!string.IsNullOrWhiteSpace(sbIdStrig.ToString()))
                    {
                        sbIdStrig.Append(',');
                    }
                    sbIdStrig.Append(info.CompetencyId);
                }
            }

            jobCompetencyShowId = sbIdStrig.ToString();

            return jobCompetencyShowId;
        }


        /// <summary>
        /// Same joining as JobCompetencyShowId, but reads the JobCompetencyOfInterestIsCheck flag
        /// from the interest combo box items.
        /// </summary>
        private string JobCompetencyOfInterestShowId()
        {
            string jobCompetencyOfInterestShowId = "";

            if (this.cbxJobCompetencyOfInterest == null ||
                this.cbxJobCompetencyOfInterest.Items == null ||
                this.cbxJobCompetencyOfInterest.Items.Count == 0)
            {
                return jobCompetencyOfInterestShowId;
            }

            StringBuilder sbIdStrig = new StringBuilder();
            foreach (JobCompetencyInfo info in this.cbxJobCompetencyOfInterest.Items)
            {
                if (info.JobCompetencyOfInterestIsCheck)
                {
                    if (!string.IsNullOrWhiteSpace(sbIdStrig.ToString()))
                    {
                        sbIdStrig.Append(',');
                    }
                    sbIdStrig.Append(info.CompetencyId);
                }
            }

            jobCompetencyOfInterestShowId = sbIdStrig.ToString();

            return jobCompetencyOfInterestShowId;
        }

        /// <summary>
        /// A click on an item's check box updates the combo text straight away.
        /// </summary>
        private void cbxJobCompetencyCheckBox_Click(object sender, RoutedEventArgs e)
        {
            this.JobCompetencyShowDisplayName();
        }
        /// <summary>
        /// Writes the checked items' DisplayName values, joined by commas in list order, into the
        /// combo box Text, so the closed box shows every choice at once.
        /// </summary>
        private void JobCompetencyShowDisplayName()
        {
            if (this.cbxJobCompetency == null)
            {
                this.cbxJobCompetency.Text = "";
                return;
            }
            StringBuilder sbDisplayName = new StringBuilder();
            foreach (JobCompetencyInfo info in this.cbxJobCompetency.Items)
            {
                if (info.IsCheck)
                {
                    if (!string.IsNullOrWhiteSpace(sbDisplayName.ToString()))
                    {
                        sbDisplayName.Append(',');
                    }
                    sbDisplayName.Append(info.DisplayName);
                }
            }
            this.cbxJobCompetency.Text = sbDisplayName.ToString();
        }

        private void cbxJobCompetency_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selecting an item toggles its IsCheck instead of keeping a single selection;
            // SelectedIndex matches the list index because _jobCompetencyList is the ItemsSource.
            ComboBox comboBox = (ComboBox)sender;
            
            // After ItemsSource is reset no item is selected, so a -1 index only refreshes the
            // text.
            if (comboBox.SelectedIndex == -1)
            {
                this.Dispatcher.BeginInvoke(() =>
                {
                    this.JobCompetencyShowDisplayName();
                });
                return;
            }
            this._jobCompetencyList[comboBox.SelectedIndex].IsCheck = !this._jobCompetencyList[comboBox.SelectedIndex].IsCheck;
            // Resetting ItemsSource rebuilds the item views so the changed flag shows, and clears
            // the selection so the same item can be picked again to toggle it back.
            this.cbxJobCompetency.ItemsSource = null;
            this.cbxJobCompetency.ItemsSource = this._jobCompetencyList;
            // Queued with BeginInvoke so the text is written after the current selection change
            // has finished.
            this.Dispatcher.BeginInvoke(() =>
            {
                this.JobCompetencyShowDisplayName();
            });
        }

        private void cbxJobCompetencyOfInterestCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // A click on an interest item's check box updates that combo's text straight away.
            this.JobCompetencyOfInterestShowDisplayName();
        }


        /// <summary>
        /// Same as JobCompetencyShowDisplayName, using the interest flag and the interest combo
        /// box.
        /// </summary>
        private void JobCompetencyOfInterestShowDisplayName()
        {
            if (this.cbxJobCompetencyOfInterest == null)
            {
                this.cbxJobCompetencyOfInterest.Text = "";
                return;
            }
            StringBuilder sbDisplayName = new StringBuilder();
            foreach (JobCompetencyInfo info in this.cbxJobCompetencyOfInterest.Items)
            {
                if (info.JobCompetencyOfInterestIsCheck)
                {
                    if (!string.IsNullOrWhiteSpace(sbDisplayName.ToString()))
                    {
                        sbDisplayName.Append(',');
                    }
                    sbDisplayName.Append(info.DisplayName);
                }
            }
            this.cbxJobCompetencyOfInterest.Text = sbDisplayName.ToString();
        }

        private void cbxJobCompetencyOfInterest_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same toggle scheme as cbxJobCompetency_SelectionChanged, applied to the interest
            // list and its JobCompetencyOfInterestIsCheck flag.
            ComboBox comboBox = (ComboBox)sender;
            
            if (comboBox.SelectedIndex == -1)
            {
                this.Dispatcher.BeginInvoke(() =>
                {
                    this.JobCompetencyOfInterestShowDisplayName();
                });
                return;
            }
            this._jobCompetencyOfInterestList[comboBox.SelectedIndex].JobCompetencyOfInterestIsCheck
                = !this._jobCompetencyOfInterestList[comboBox.SelectedIndex].JobCompetencyOfInterestIsCheck;
            this.cbxJobCompetencyOfInterest.ItemsSource = null;
            this.cbxJobCompetencyOfInterest.ItemsSource = this._jobCompetencyOfInterestList;
            this.Dispatcher.BeginInvoke(() =>
            {
                this.JobCompetencyOfInterestShowDisplayName();
            });
        }
        #endregion

        #region 用户协议和隐私政策
        /// <summary>
        /// 用户协议和服务条款
        /// </summary>
        /// <param name="sender">用户协议和服务条款</param>
        /// <param name="e">事件对象</param>
        private void txtUserAgreement_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The user agreement address is the configured base plus "/policy/user/" and a region
            // suffix.
            string url = ApplicationParameter.EsYgjZentelixcloud + "/policy/user/";
            url = mergeUrl(url);
            OpenUrl(url);
        }

        /// <summary>
        /// 隐私政策
        /// </summary>
        /// <param name="sender">隐私政策</param>
        /// <param name="e">事件对象</param>
        private void txtPrivatePolicy_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The privacy policy address is the configured base plus "/policy/" and a region
            // suffix.
            string url = ApplicationParameter.EsYgjZentelixcloud + "/policy/";
            url = mergeUrl(url);
            OpenUrl(url);
        }
        private string mergeUrl(string url)
        {
            // CN, TW, MY, TH and VN map to their lowercase codes, and any other or null region
            // falls back to "cn"; for example region "MY" gives a base ending "/policy/my".
            switch (ApplicationContext.Current.ServiceRegion)
            {
                case "CN":
                    url += "cn";
                    break;
                case "TW":
                    url += "tw";
                    break;
                case "MY":
                    url += "my";
                    break;
                case "TH":
                    url += "th";
                    break;
                case "VN":
                    url += "vn";
                    break;
                default:
                    url += "cn";
                    break;
            }
            return url;
        }
        private void OpenUrl(string url)
        {
            string strError = "";
            // On failure the warning puts the browser error text between the two
            // NotInstallSupportBorwser resource fragments.
            if (!OpenBrowser.OpenLinkByBrowser(url, out strError))
            {
                StringBuilder sb = new StringBuilder(this.TryFindResource("NotInstallSupportBorwser1") as string);
                sb.Append(strError);
                sb.Append(this.TryFindResource("NotInstallSupportBorwser2") as string);
                ShellMessageBox.Show(sb.ToString(), MessageBoxImage.Warning);
            }
        }
        #endregion

        private void cbkAgree_Click(object sender, RoutedEventArgs e)
        {
            // Only the cursors change here; the Next click checks cbkAgree itself, so a checked
            // box shows a hand and an unchecked one shows the No cursor.
            if (this.cbkAgree.IsChecked == true)
            {
                this.tbl.Cursor = this.btnNext.Cursor = Cursors.Hand;
                return;
            }
            this.tbl.Cursor = this.btnNext.Cursor = Cursors.No;
        }
    }
}
#pragma warning restore 1591
