/*
 * Collects and checks a user's registration details on one page of a multi-step registration flow,
 * then hands a filled-in register request to the next step through the application-wide Properties
 * dictionary and the NextClicked event. The constructor sets up the layout by region, starts
 * loading the job competency lists and, outside the CN area, loads the internal service-code list
 * and optionally pre-fills the form from stored properties (perfect-message mode). Asynchronous
 * lookups fill the service-code combo, the product combo and the two job competency combos, always
 * updating controls through the Dispatcher. Clicking Next runs one long validation chain that
 * stops at the first failing field, including a blocking server-side check with a 3 second limit,
 * before building either the overseas or the CN request.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Enums;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Account.Implement;
using LANTAVO.Desktop.RestfulService.Authentication;
using LANTAVO.Common;
using RestSharp;
using System.Diagnostics;
using System.Windows.Threading;
using LANTAVO.Desktop.Domain.Model;
using IUserService = LANTAVO.Desktop.RestfulService.Account.IUserService;
using UserService = LANTAVO.Desktop.RestfulService.Account.Implement.UserService;
using System.Windows.Controls.Primitives;
using LANTAVO.Desktop.WPF.Utility;
using LANTAVO.Desktop.RestfulService.JobCompetency;
using LANTAVO.Desktop.Components.Common;

namespace LANTAVO.Desktop.Shell.Account.ESCloud
{
    /// <summary>
    /// ESCloudBaseInformationPage.xaml 的交互逻辑
    /// </summary>
    public partial class ESCloudBaseInformationPage : CNavPage
    {
        /// <summary>
        /// Passed as the source name to every LogHelper.ExceptionLog call made by this page.
        /// </summary>
        private const string LOG_NAME = "ESCloudBaseInfomationPage";
        private OpenBrowser _openBrowser;
        /// <summary>
        /// Created on first use by OpenUrl and reused for every later link opened from this page.
        /// </summary>
        private OpenBrowser OpenBrowser
        {
            get { return _openBrowser ?? (_openBrowser = new OpenBrowser()); }
        }
        public EventHandler<EventArgs> UserBindRequired;
        /// <summary>
        /// True only when the application property "isPerfectMessage" is the string "True". In that
        /// mode the service code comes from cbServiceCode instead of tbxServiceCode, the GUI number
        /// is neither shown nor validated nor sent, and RegisterUser passes "1" instead of "0".
        /// </summary>
        public bool isPerfectMessage = false;
        /// <summary>
        /// Filled only outside the CN area, in the constructor; stays null in the CN area.
        /// isZentelixServiceCode and the internal-account rule in btnNext treat null and empty
        /// alike and then skip the check.
        /// </summary>
        public List<InnerZentelixInfoServiceCode> innerZentelixInfoServiceCodeList;
        /// <summary>
        /// Both lists are filled from the same JobCompetencyInfoList in LoadJobCompetencyList and
        /// serve as ItemsSource for the two combos, so a combo's SelectedIndex is also an index
        /// into its list.
        /// </summary>
        private List<JobCompetencyInfo> _jobCompetencyList;//工作类型
        private List<JobCompetencyInfo> _jobCompetencyOfInterestList;//工作类型(感兴趣)
        /// <summary>
        /// InitializeComponent must run first because every later step reads or writes named
        /// controls. LoadJobCompetencyList only starts an asynchronous request; the combos are
        /// filled later on the UI thread.
        /// </summary>
        public ESCloudBaseInformationPage()
        {
            InitializeComponent();
            LoadDispalyLocation();
            LoadJobCompetencyList();

            #region
            this.cbxProduct.DisplayMemberPath = "ProductCategory";
            this.cbxProduct.SelectedValuePath = "ProductCode";
            #endregion
            // Default scroll height; it is reduced to 370 further down when a valid stored
            // password lets the two password rows be hidden.
            this.scrPerfectMessage.Height = 430;
            if (!ApplicationContext.Current.IsCNArea)
            {
                ApplicationContext appCurrent = ApplicationContext.Current;
                // Fetched once per page instance with the current token, sid and region; btnNext
                // and isZentelixServiceCode read it later without reloading.
                innerZentelixInfoServiceCodeList = InnerZentelixInfoHelper.GetInnerZentelixServiceCode(appCurrent.AccessToken, appCurrent.Sid, appCurrent.ServiceRegion);
                tbxUserNameWatermark.Text = this.TryFindResource("EnterMail") as String;
                tbUserName.Text = this.TryFindResource("TWUserName") as String;
                tbxCellphone.Width = 148;
                tbxCellphoneWatermark.Width = 135;
                tbDivider.Visibility = Visibility.Visible;
                gridExtensionTw.Visibility = Visibility.Visible;
                gridCellPhoneTw.Visibility = Visibility.Visible;

                gridGUINumber.Visibility = Visibility.Visible;
                gridMail.Visibility = Visibility.Collapsed;
                if (Application.Current.Properties.Contains("isPerfectMessage"))
                {
                    // A missing entry or a value that is not a string compares unequal, so the
                    // mode stays off. The comparison is case-sensitive, so "true" does not turn it
                    // on.
                    isPerfectMessage = Application.Current.Properties["isPerfectMessage"] as string == "True";
                    if (isPerfectMessage)
                    {
                        // Hidden here because btnNext skips the GUI number check and sends an
                        // empty GUINumber in this mode.
                        gridGUINumber.Visibility = Visibility.Collapsed;
                        var props = Application.Current.Properties;
                        if (props.Contains("eservicemail"))
                        {
                            var eservicemail = props["eservicemail"] as string;
                            // The stored mail becomes the read-only user name, and LoadServiceCode
                            // fills cbServiceCode with the codes the server returns for that mail.
                            tbxUserName.Text = eservicemail;
                            tbxUserName.IsReadOnly = true;
                            LoadServiceCode(tbxUserName.Text);
                        }
                        if (props.Contains("serviceCode"))
                        {
                            cbServiceCode.SelectedItem = props["serviceCode"] as string;
                        }
                        if (props.Contains("eservicenickname"))
                        {
                            tbxNickName.Text = props["eservicenickname"] as string;
                        }
                        if (props.Contains("eservicephone"))
                        {
                            // SplitPhone separates the stored number into phone and extension,
                            // which go into the phone box and the extension box; btnNext joins
                            // them back with "#".
                            PhoneAndPhoneExt tel = PhoneSplitHelper.SplitPhone(props["eservicephone"] as string);
                            tbxCellphone.Text = tel.Phone;
                            tbxExtensionTw.Text = tel.PhoneExt;
                        }
                        if (props.Contains("eservicepassword"))
                        {
                            // The stored password is Base64-decoded and copied into both password
                            // boxes so that the confirm-password check in btnNext passes without
                            // user input.
                            var psw = Base64Helper.DecodeBase64(props["eservicepassword"] as string);
                            tbxConfirmPassword.Password = tbxPassword.Password = psw;
                            tbxPasswordWatermark.Visibility = Visibility.Collapsed;
                            tbxConfirmPasswordWatermark.Visibility = Visibility.Collapsed;
                            // An empty password, or one that fails IsPasswordLimit, is cleared so
                            // the user must type a new one. Only a valid one hides both password
                            // rows, which shrinks the scroll area by 60, from 430 to 370.
                            if (string.IsNullOrWhiteSpace(psw) || !RegexUtil.IsPasswordLimit(psw))
                            {
                                tbxConfirmPassword.Password = tbxPassword.Password = "";
                            }
                            else
                            {
                                gridPassword.Visibility = Visibility.Collapsed;
                                gridConfirmPassword.Visibility = Visibility.Collapsed;
                                this.scrPerfectMessage.Height = 370;
                            }
                        }
                        // In this mode the user picks a service code from the combo box, and
                        // btnNext reads cbServiceCode.Text instead of the text box.
                        cbServiceCode.Visibility = Visibility.Visible;
                        tbxServiceCode.Visibility = Visibility.Collapsed;
                        tbxServiceCodeWatermark.Visibility = Visibility.Collapsed;

                    }
                }
            }

        }
        /// <summary>
        /// 加载显示位置
        /// </summary>
        private void LoadDispalyLocation()
        {
            #region 改变显示的方式
            // An empty language, zh-CN or zh-TW lays out the policy links horizontally with a left
            // margin of 125; any other language stacks them vertically with a margin of 135.
            if (string.IsNullOrWhiteSpace(ApplicationContext.Current.Language) || "zh-CN".Equals(ApplicationContext.Current.Language) || "zh-TW".Equals(ApplicationContext.Current.Language))
            {
                spPolicy.Orientation = Orientation.Horizontal;
                spPolicy.Margin = new Thickness(125, 0, 10, 0);
            }
            else
            {
                spPolicy.Orientation = Orientation.Vertical;
                spPolicy.Margin = new Thickness(135, 0, 10, 0);
            }
            #endregion
            #region
            // Only the exact region "CN" labels the number field as a cellphone; every other
            // region, including an empty one, gets the telephone label and watermark.
            if ("CN".Equals(ApplicationContext.Current.ServiceRegion))
            {
                this.tbxCellphoneTitle.Text = this.TryFindResource("CellPhone") as String;
                this.tbxCellphoneWatermark.Text = this.TryFindResource("EnterCellPhone") as String;
            }
            else
            {
                this.tbxCellphoneTitle.Text = this.TryFindResource("TelPhone") as String;
                this.tbxCellphoneWatermark.Text = this.TryFindResource("EnterTelPhone") as String;
            }
            #endregion

        }

        #region 基本资料编辑事件处理
        /// <summary>
        /// Each LostFocus handler writes the trimmed text back, so a value the user typed with
        /// padding is shown as it will be validated.
        /// </summary>
        private void tbxUserName_LostFocus(object sender, RoutedEventArgs e)
        {
            this.tbxUserName.Text = this.tbxUserName.Text.Trim();//去除空格
        }
        private void tbxNickName_LostFocus(object sender, RoutedEventArgs e)
        {
            this.tbxNickName.Text = this.tbxNickName.Text.Trim();//去除空格
        }

        private void tbxCellphone_LostFocus(object sender, RoutedEventArgs e)
        {
            this.tbxCellphone.Text = this.tbxCellphone.Text.Trim();//去除空格
        }
        private void tbxMail_LostFocus(object sender, RoutedEventArgs e)
        {
            this.tbxMail.Text = this.tbxMail.Text.Trim();//去除空格
        }

        private void tbxCellPhoneTw_LostFocus(object sender, RoutedEventArgs e)
        {
            this.tbxCellPhoneTw.Text = this.tbxCellPhoneTw.Text.Trim();//去除空格
        }
        private void tbxExtensionTw_LostFocus(object sender, RoutedEventArgs e)
        {
            this.tbxExtensionTw.Text = this.tbxExtensionTw.Text.Trim();//去除空格
        }

        /// <summary>
        /// The password watermarks are hidden on focus and shown again on losing focus only while
        /// the box is empty.
        /// </summary>
        private void tbxPassword_GotFocus(object sender, RoutedEventArgs e)
        {
            this.tbxPasswordWatermark.Visibility = Visibility.Collapsed;
        }

        private void tbxPassword_LostFocus(object sender, RoutedEventArgs e)
        {
            var tbx = sender as PasswordBox;
            if (null == tbx)
            {
                return;
            }
            if (string.IsNullOrEmpty(tbx.Password)) //密码为空时显示水印
            {
                this.tbxPasswordWatermark.Visibility = Visibility.Visible;
            }
        }

        private void tbxConfirmPassword_GotFocus(object sender, RoutedEventArgs e)
        {
            this.tbxConfirmPasswordWatermark.Visibility = Visibility.Collapsed;
        }

        private void tbxConfirmPassword_LostFocus(object sender, RoutedEventArgs e)
        {
            var tbx = sender as PasswordBox;
            if (null == tbx)
            {
                return;
            }
            if (string.IsNullOrEmpty(tbx.Password)) //密码为空时显示水印
            {
                this.tbxConfirmPasswordWatermark.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// A blank code clears both the box and the product list, so cbxProduct.SelectedIndex
        /// becomes -1 and btnNext reports the product error. Any other value triggers a product
        /// reload.
        /// </summary>
        private void tbxServiceCode_LostFocus(object sender, RoutedEventArgs e)
        {
            String serviceCode = this.tbxServiceCode.Text;
            if (string.IsNullOrWhiteSpace(serviceCode))
            {
                this.tbxServiceCode.Text = string.Empty;
                cbxProduct.Items.Clear();
            }
            else
            {

                ReloadDefaultProduct(serviceCode);
            }
        }
        /// <summary>
        /// Runs asynchronously with a spinner owned by the page's window. Success goes to
        /// GetAllServiceCodeInfosResponseHandler and failure to RequestServiceCodeErrorHandler.
        /// </summary>
        private void LoadServiceCode(string mail)
        {
            Spinner spinner = new Spinner { Owner = Window.GetWindow(this) };
            IUserService userService = new UserService();
            new AsyncRequestExecuter<List<string>>()
                .UseSpinner(spinner)
                .ConfigureRequest(userService.GetAllServiceCode(mail))
                .UseResponseHander(GetAllServiceCodeInfosResponseHandler)
                .Error(RequestServiceCodeErrorHandler)
                .Execute();
        }
        /// <summary>
        /// The trimmed code is written back so the box shows exactly the code that was sent.
        /// Products are requested with an empty second argument and handled by
        /// GetProductInfosResponseHandler, with failures going to RequestErrorHandler.
        /// </summary>
        private void ReloadDefaultProduct(string serviceCode)
        {
            serviceCode = serviceCode.Trim();
            this.tbxServiceCode.Text = serviceCode;
            Spinner spinner = new Spinner { Owner = Window.GetWindow(this) };
            ICustomerProductService customerProductService = new CustomerProductService();

            #region 获取产品情列表
            AsyncRequestExecuter<List<ProductInfo>> requestGetProducts =
                new AsyncRequestExecuter<List<ProductInfo>>();
            requestGetProducts
                .UseSpinner(spinner)
                .ConfigureRequest(customerProductService.GetProductInfos(serviceCode, String.Empty))
                .UseResponseHander(GetProductInfosResponseHandler)
                .Error(RequestErrorHandler)
                .Execute();
            #endregion
        }
        /// <summary>
        /// Dispatcher.Invoke runs the update on the page's UI thread, whichever thread the executer
        /// calls back on. Items are cleared before the checks, so a null or empty result leaves the
        /// combo empty and shows an error.
        /// </summary>
        private void GetAllServiceCodeInfosResponseHandler(List<string> servicecode)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                ItemCollection itemCollection = this.cbServiceCode.Items;
                itemCollection.Clear();
                if (servicecode == null)
                {
                    ScpMessageBox.Show(ResponseCode.INTERNAL_ERROR.Msg, MessageBoxImage.Error);
                    return;
                }
                if (servicecode.Count == 0)
                {
                    ScpMessageBox.Show(Window.GetWindow(this), this.TryFindResource("CustomerServiceCodeERROR") as String, MessageBoxImage.Error);
                    return;
                }
                foreach (var product in servicecode)
                {
                    itemCollection.Add(product);
                }
            }), new object[0]);
        }
        /// <summary>
        /// Same flow as the service-code handler. A null result shows the internal-error text, and
        /// an empty list shows the CustomerProductERROR resource.
        /// </summary>
        private void GetProductInfosResponseHandler(List<ProductInfo> products)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                ItemCollection itemCollection = this.cbxProduct.Items;
                itemCollection.Clear();
                if (products == null)
                {
                    ScpMessageBox.Show(ResponseCode.INTERNAL_ERROR.Msg, MessageBoxImage.Error);
                    return;
                }
                if (products.Count == 0)
                {
                    ScpMessageBox.Show(Window.GetWindow(this), this.TryFindResource("CustomerProductERROR") as String, MessageBoxImage.Error);
                    return;
                }
                foreach (var product in products)
                {
                    itemCollection.Add(product);
                    // Setting the index inside the loop keeps it at 0 on every pass, so with three
                    // products the first one ends up selected.
                    this.cbxProduct.SelectedIndex = 0;
                }
            }), new object[0]);
        }
        /// <summary>
        /// The general error parser is tried first and the raw transport ErrorMessage is the
        /// fallback; the message box is shown on the UI thread.
        /// </summary>
        private void RequestServiceCodeErrorHandler(IRestResponse<List<string>> response)
        {
            string errorMsg;
            if (!ResponseErrorHelper
                .TryAnalysisGeneralError(response, out errorMsg))
            {
                errorMsg = response.ErrorMessage;
            }

            Action action = () => ScpMessageBox.Show
                                    (errorMsg, MessageBoxImage.Error);

            Dispatcher.Invoke(action);
        }
        /// <summary>
        /// Same as RequestServiceCodeErrorHandler but typed for the product-list request.
        /// </summary>
        private void RequestErrorHandler(IRestResponse<List<ProductInfo>> response)
        {
            string errorMsg;
            if (!ResponseErrorHelper
                .TryAnalysisGeneralError(response, out errorMsg))
            {
                errorMsg = response.ErrorMessage;
            }

            Action action = () => ScpMessageBox.Show
                                    (errorMsg, MessageBoxImage.Error);

            Dispatcher.Invoke(action);
        }

        #endregion 基本许可编辑事件处理

        #region 下一步点击事件处理

        /// <summary>
        /// Validates in a fixed order: agreement, service code, GUI number, user name,
        /// internal-account rule, nick name, phone, mail, password, confirmation, directory check,
        /// product, job competency, server check. The first failure shows a message and returns.
        /// Only when all pass is a request stored and NextClicked raised.
        /// </summary>
        private void btnNext_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            bool? isAgree = this.cbkAgree.IsChecked;
            // Only an explicit false stops here; a null (indeterminate) IsChecked continues into
            // validation.
            if (isAgree == false)
                return;

            //客服代号
            int maxLength = 0;
            string tooLong = this.TryFindResource("SomethingTooLong") as string;
            int minLength = 6;
            string tooShort = this.TryFindResource("SomethingTooShort") as string;
            //trim
            string serviceCode = isPerfectMessage ? cbServiceCode.Text : tbxServiceCode.Text;
            if (string.IsNullOrWhiteSpace(serviceCode))
            {
                ScpMessageBox.Show(this.TryFindResource("ServiceCodeNotNull") as String, MessageBoxImage.Error);
                return;
            }
            serviceCode = serviceCode.Trim();
            // A MaxLength of 0 means no limit, so the check is skipped. Otherwise the assignment
            // inside the condition keeps the limit for the message. For example, with MaxLength 20
            // a 25-character code shows tooLong formatted with 20.
            if ((maxLength = this.tbxServiceCode.MaxLength) != 0 && serviceCode.Length > maxLength)
            {
                // If the SomethingTooLong resource is missing or blank, the error box is shown
                // with an empty message rather than formatting a null pattern.
                ScpMessageBox.Show(string.IsNullOrWhiteSpace(tooLong) ? string.Empty : string.Format(tooLong, this.TryFindResource("UserName"), maxLength), MessageBoxImage.Error);
                return;
            }


            #region UserName trim and validation
            string guiNumber = this.tbxGUINumber.Text;
            // The GUI number is required only outside the CN area and outside perfect-message
            // mode. Elsewhere it is neither trimmed nor checked.
            if (!ApplicationContext.Current.IsCNArea && !isPerfectMessage)
            {
                if (string.IsNullOrWhiteSpace(guiNumber))
                {
                    ScpMessageBox.Show(this.TryFindResource("GUINumberNotNull") as String, MessageBoxImage.Error);
                    return;
                }
                guiNumber = guiNumber.Trim();
                if ((maxLength = this.tbxGUINumber.MaxLength) != 0 && guiNumber.Length > maxLength)
                {
                    ScpMessageBox.Show(string.IsNullOrWhiteSpace(tooLong) ? string.Empty : string.Format(tooLong, this.TryFindResource("Mail"), maxLength), MessageBoxImage.Error);
                    return;
                }
            }
            string userName = this.tbxUserName.Text;
            if (string.IsNullOrWhiteSpace(userName))
            {
                ScpMessageBox.Show(this.TryFindResource("UserNameNotNull") as String, MessageBoxImage.Error);
                return;
            }
            userName = userName.Trim();
            if ((maxLength = this.tbxUserName.MaxLength) != 0 && userName.Length > maxLength)
            {
                ScpMessageBox.Show(string.IsNullOrWhiteSpace(tooLong) ? string.Empty : string.Format(tooLong, this.TryFindResource("UserName"), maxLength), MessageBoxImage.Error);
                return;
            }
            // minLength is 6, so "abcde" (5 characters) is rejected and "abcdef" passes.
            if (userName.Length < minLength)
            {
                ScpMessageBox.Show(string.IsNullOrWhiteSpace(tooShort) ? string.Empty : string.Format(tooShort, this.TryFindResource("UserName"), minLength), MessageBoxImage.Error);
                return;
            }
            if (!RegexUtil.IsAccountLimit(userName))
            {
                ScpMessageBox.Show(this.TryFindResource("EnterRightAccount") as String, MessageBoxImage.Error);
                return;
            }
            //mail id verify
            if (!ApplicationContext.Current.IsCNArea && !RegexUtil.IsEmail(userName))
            {
                ScpMessageBox.Show(this.TryFindResource("EnterRightMail") as String, MessageBoxImage.Error);
                return;
            }
            #endregion

            #region 内部账号的客服代号必须使用内部客服代号
            // Runs only when the internal code list loaded with entries. A non-internal email with
            // an internal code is rejected, and so is an internal email with a non-internal code.
            // Matching pairs and pairs where neither side is internal pass.
            if (!ApplicationContext.Current.IsCNArea && !isPerfectMessage && innerZentelixInfoServiceCodeList != null && innerZentelixInfoServiceCodeList.Count > 0)
            {
                if (!RegexUtil.IsZentelixEmail(userName) && isZentelixServiceCode(serviceCode))
                {
                    ScpMessageBox.Show(this.TryFindResource("IsZentelixServiceCode") as String, MessageBoxImage.Error);
                    return;
                }
                if (RegexUtil.IsZentelixEmail(userName) && !isZentelixServiceCode(serviceCode))
                {
                    ScpMessageBox.Show(this.TryFindResource("IsZentelixUserName") as String, MessageBoxImage.Error);
                    return;
                }
            }
            #endregion



            #region NickName trim and validation
            string nickName = this.tbxNickName.Text;
            if (string.IsNullOrWhiteSpace(nickName))
            {
                ScpMessageBox.Show(this.TryFindResource("NickNameNotNull") as String, MessageBoxImage.Error);
                return;
            }
            nickName = nickName.Trim();
            if ((maxLength = this.tbxNickName.MaxLength) != 0 && nickName.Length > maxLength)
            {
                ScpMessageBox.Show(string.IsNullOrWhiteSpace(tooLong) ? string.Empty : string.Format(tooLong, this.TryFindResource("NickName"), maxLength), MessageBoxImage.Error);
                return;
            }
            #endregion

            #region Cellphone trim and validation
            string cellphone = this.tbxCellphone.Text;

            // In the CN area the cellphone is required and must pass IsPhone. Outside it, the
            // cellphone may be blank as long as the second number box is not.
            if (string.IsNullOrWhiteSpace(cellphone) && ApplicationContext.Current.IsCNArea)
            {
                ScpMessageBox.Show(this.TryFindResource("CellPhoneNotNull") as String, MessageBoxImage.Error);
                return;
            }
            cellphone = cellphone.Trim();
            if ((maxLength = this.tbxCellphone.MaxLength) != 0 && cellphone.Length > maxLength)
            {
                ScpMessageBox.Show(string.IsNullOrWhiteSpace(tooLong) ? string.Empty : string.Format(tooLong, this.TryFindResource("CellPhone"), maxLength), MessageBoxImage.Error);
                return;
            }

            if (!RegexUtil.IsPhone(cellphone) && ApplicationContext.Current.IsCNArea)
            {
                ScpMessageBox.Show(this.TryFindResource("EnterRightCellPhone") as String, MessageBoxImage.Error);
                return;
            }
            // This reads the raw Text of both boxes, so whitespace in both counts as empty and is
            // rejected.
            if (!ApplicationContext.Current.IsCNArea && (string.IsNullOrWhiteSpace(tbxCellphone.Text) && string.IsNullOrWhiteSpace(tbxCellPhoneTw.Text)))
            {
                ScpMessageBox.Show(this.TryFindResource("EnterTelPhoneOrCellPhoneTW") as String, MessageBoxImage.Error);
                return;
            }
            #endregion

            #region mail trim and validation
            // The mail box is validated only in the CN area; elsewhere the user name serves as the
            // mail.
            string mail = this.tbxMail.Text;
            if (ApplicationContext.Current.IsCNArea)
            {
                if (string.IsNullOrWhiteSpace(mail))
                {
                    ScpMessageBox.Show(this.TryFindResource("MailNotNull") as String, MessageBoxImage.Error);
                    return;
                }
                mail = mail.Trim();
                if ((maxLength = this.tbxMail.MaxLength) != 0 && mail.Length > maxLength)
                {
                    ScpMessageBox.Show(string.IsNullOrWhiteSpace(tooLong) ? string.Empty : string.Format(tooLong, this.TryFindResource("Mail"), maxLength), MessageBoxImage.Error);
                    return;
                }
                if (!RegexUtil.IsEmail(mail))
                {
                    ScpMessageBox.Show(this.TryFindResource("EnterRightMail") as String, MessageBoxImage.Error);
                    return;
                }
                // This specific code is refused in the CN area. It reads tbxServiceCode directly,
                // not the serviceCode chosen above.
                if (tbxServiceCode.Text.Trim() == "99990000")
                {
                    ScpMessageBox.Show("不能使用该客服代号[99990000]！", MessageBoxImage.Error);
                    return;
                }
                // In the CN area, mail containing "@zentelix" is refused here, which also makes it
                // fail the condition in the password check below.
                if (mail.Contains("@zentelix"))
                {
                    ScpMessageBox.Show("不能使用鼎捷内部员工邮箱！", MessageBoxImage.Error);
                    return;
                }
            }
            #endregion

            #region password trim and validation
            // The password is not trimmed, and IsNullOrEmpty lets a whitespace-only password past
            // this check, leaving it to IsPasswordLimit.
            string password = this.tbxPassword.Password;
            if (string.IsNullOrEmpty(password))
            {
                ScpMessageBox.Show(this.TryFindResource("PasswordNotNull") as String, MessageBoxImage.Error);
                return;
            }
            // The strength rule IsPasswordLimit applies to every account that is not internal.
            // Internal email accounts outside the CN area skip it and are checked by
            // ZentelixAdCheck below instead.
            if ((!ApplicationContext.Current.IsCNArea && !RegexUtil.IsZentelixEmail(userName))
                || (ApplicationContext.Current.IsCNArea && !mail.Contains("@zentelix")))
            {
                if (!RegexUtil.IsPasswordLimit(password))
                {
                    ScpMessageBox.Show(this.TryFindResource("PassWordLengthError") as String, MessageBoxImage.Error);
                    return;
                }
            }
            #endregion

            #region confirm password verify
            string confirmPassword = this.tbxConfirmPassword.Password;
            // This is an exact, case-sensitive comparison of the raw passwords.
            if (password != confirmPassword)
            {
                ScpMessageBox.Show(this.TryFindResource("PasswordDiffer") as String, MessageBoxImage.Error);
                return;
            }
            #endregion

            #region 进行Ad账号密码验证
            if (!ApplicationContext.Current.IsCNArea && RegexUtil.IsZentelixEmail(userName))  //国际区进行AD密码验证
            {
                // Runs only outside the CN area for internal email user names. Only the code "0"
                // lets validation continue.
                string adcheckCode = InnerZentelixInfoHelper.ZentelixAdCheck(ApplicationContext.Current.AccessToken, userName, password);
                if (!"0".Equals(adcheckCode))
                {
                    // Codes "3", "-1", "5" and any unlisted code show the message prefixed with
                    // "Error <code>:"; only "30" shows the message without the code.
                    if ("3".Equals(adcheckCode) || "-1".Equals(adcheckCode) || "5".Equals(adcheckCode))
                    {
                        ScpMessageBox.Show("Error " + adcheckCode + ":" + this.TryFindResource("AdAccountPwdError"), MessageBoxImage.Error);
                        return;
                    }
                    else if ("30".Equals(adcheckCode))
                    {
                        ScpMessageBox.Show(this.TryFindResource("AdAccountPwdError") as String, MessageBoxImage.Error);
                        return;
                    }
                    else
                    {
                        ScpMessageBox.Show("Error " + adcheckCode + ":" + this.TryFindResource("AdAccountPwdError"), MessageBoxImage.Error);
                        return;
                    }
                }
            }
            #endregion

            #region product verify
            // SelectedIndex stays -1 when the product list was never loaded, came back empty or
            // was cleared by a blank service code.
            if (this.cbxProduct.SelectedIndex < 0)
            {
                ScpMessageBox.Show(this.TryFindResource("ProductERROR") as String, MessageBoxImage.Error);
                return;
            }
            #endregion

            #region 工作类型
            // A job competency is required only outside the CN area and only when the combo has
            // items, so a failed list load lets the user continue without one.
            string jobcompetencyId = JobCompetencyShowId();
            if (!ApplicationContext.Current.IsCNArea && this.cbxJobCompetency != null
                    && this.cbxJobCompetency.Items.Count > 0 && string.IsNullOrEmpty(jobcompetencyId))
            {
                ScpMessageBox.Show(this.TryFindResource("JobCompetencyERROR") as String, MessageBoxImage.Error);
                return;
            }
            #endregion

            #region 用户基本信息check
            IUserBindService service
                = new UserBindService();
            cellphone = cellphone.Trim();
            // The server checks the user name together with a cellphone and a mail: in the CN area
            // these are the typed cellphone and mail, elsewhere an empty cellphone and the user
            // name as mail.
            var response = service.CheckUserInfoInput(
                new UserInfoInputCheckRequest()
                {
                    UserName = userName,//邮件账号作为帐号！！！
                    Cellphone = ApplicationContext.Current.IsCNArea ? cellphone : string.Empty,
                    Mail = ApplicationContext.Current.IsCNArea ? mail : userName//邮件账号作为帐号！！！
                }
            );
            // Wait blocks the UI thread for up to 3 seconds. If the check has not finished by
            // then, it is reported as an internal error.
            try
            {
                // The AggregateException from a faulted task is swallowed here so the fault can be
                // reported through response.Exception below.
                if (!response.Wait(3000))
                {
                    ScpMessageBox.Show(ResponseCode.INTERNAL_ERROR.Msg, MessageBoxImage.Error);
                    return;
                }
            }
            catch (AggregateException)
            {
            }
            // The failure checks run from outermost to innermost: task fault, then transport
            // error, then missing body, then a non-success business code.
            if (response.Exception != null)
            {
                ScpMessageBox.Show(response.Exception.Message, MessageBoxImage.Error);
                return;
            }
            if (response.Result.ErrorException != null)
            {
                ScpMessageBox.Show(response.Result.ErrorException.Message, MessageBoxImage.Error);
                return;
            }
            if (response.Result.Data == null)
            {
                ScpMessageBox.Show(ResponseCode.INTERNAL_ERROR.Msg, MessageBoxImage.Error);
                return;
            }
            // The body's Code string is compared with SUCCESS.ToString(); any other code is turned
            // into text by ResponseCode.GetMsg.
            if (response.Result.Data.Code != ResponseCode.SUCCESS.ToString())
            {
                ScpMessageBox.Show(
                    ResponseCode.GetMsg(response.Result.Data.Code),
                    MessageBoxImage.Error);
                return;
            }

            #endregion

            //当用户验证无误后，跳转下一页面
            serviceCode = serviceCode.Trim();
            #region 判断是否海外，获取必要信息
            ApplicationContext ac = ApplicationContext.Current;
            if (!ac.IsCNArea)//for 海外版
            {
                #region Set create user request——국제區
                EServiceUserRegisterRequest eServiceUserRegisterRequest =
                    new EServiceUserRegisterRequest();
                eServiceUserRegisterRequest.EServiceUserName = userName;
                // The second number box goes to Cellphone, while tbxCellphone together with the
                // extension goes to Telephone.
                eServiceUserRegisterRequest.Cellphone = string.IsNullOrWhiteSpace(tbxCellPhoneTw.Text) ? "" : tbxCellPhoneTw.Text.Trim();
                eServiceUserRegisterRequest.Mail = userName;

                eServiceUserRegisterRequest.NickName = nickName;
                eServiceUserRegisterRequest.Password = password;
                // The extension is appended after "#", with any leading "#" typed by the user
                // removed. "0212345678" with "#123" becomes "0212345678#123". A blank extension
                // leaves just the number, and a blank number gives "" even when an extension was
                // typed.
                eServiceUserRegisterRequest.Telephone = string.IsNullOrWhiteSpace(cellphone) ? "" : cellphone + (string.IsNullOrWhiteSpace(tbxExtensionTw.Text) ? "" : "#" + tbxExtensionTw.Text.TrimStart('#').Trim());

                eServiceUserRegisterRequest.UserName = userName;
                eServiceUserRegisterRequest.ServiceCode = serviceCode;
                // SelectedValue is the ProductCode because of the SelectedValuePath set in the
                // constructor, and the combo Text supplies the category.
                eServiceUserRegisterRequest.ProductCode = this.cbxProduct.SelectedValue.ToString();
                eServiceUserRegisterRequest.ProductCategory = this.cbxProduct.Text;
                eServiceUserRegisterRequest.ProductVersion = string.Empty;
                // Empty in perfect-message mode, where no GUI number is entered; otherwise it is
                // the trimmed number checked above.
                eServiceUserRegisterRequest.GUINumber = (ac.IsCNArea ? string.Empty : (isPerfectMessage ? string.Empty : guiNumber));
                eServiceUserRegisterRequest.ServiceRegion = ac.ServiceRegion;
                eServiceUserRegisterRequest.TimeZone = ac.TimeZoneString;
                //角色类型
                eServiceUserRegisterRequest.JobCompetencyId = jobcompetencyId;
                eServiceUserRegisterRequest.JobCompetencyOfInterestId = JobCompetencyOfInterestShowId();

                #region Bind 事件
                // Any earlier value is removed before Add, because Add would fail on a key that is
                // already present. This branch also records the register mode alongside the
                // request.
                if (Application.Current.Properties.Contains("registerMode"))
                {
                    Application.Current.Properties.Remove("registerMode");
                }
                Application.Current.Properties.Add("registerMode", EnumUserType.EService.ToString());
                if (Application.Current.Properties.Contains("eServiceUserRegisterRequest"))
                {
                    Application.Current.Properties.Remove("eServiceUserRegisterRequest");
                }
                Application.Current.Properties.Add("eServiceUserRegisterRequest", eServiceUserRegisterRequest);
                // NextClicked is raised only when a handler is attached; the request is already
                // stored in the properties either way.
                if (null != NextClicked)
                {
                    NextClicked(this, e);
                }
                #endregion
                #endregion
            }
            else
            {
                #region Set create user request——國內
                // In the CN request the single cellphone fills both Cellphone and Telephone, and
                // the job IDs are read again from the combos.
                EsCloudUserRegisterRequest esCloudUserRegisterRequest =
                new EsCloudUserRegisterRequest()
                {
                    Cellphone = cellphone,
                    Mail = mail,
                    NickName = nickName,
                    Password = password,
                    Telephone = cellphone,
                    UserName = userName,
                    ServiceCode = serviceCode,
                    ProductCode = this.cbxProduct.SelectedValue.ToString(),
                    ProductCategory = this.cbxProduct.Text,
                    ProductVersion = string.Empty,
                    ServiceRegion = ac.ServiceRegion,
                    TimeZone = ac.TimeZoneString,

                    JobCompetencyId = JobCompetencyShowId(),
                    JobCompetencyOfInterestId = JobCompetencyOfInterestShowId()
                };

                #region Bind 事件
                // Only the request is stored under its own key; the CN branch does not write
                // "registerMode".
                if (Application.Current.Properties.Contains("esCloudUserRegisterRequest"))
                {
                    Application.Current.Properties.Remove("esCloudUserRegisterRequest");
                }
                Application.Current.Properties.Add("esCloudUserRegisterRequest", esCloudUserRegisterRequest);
                if (null != NextClicked)
                {
                    NextClicked(this, e);
                }
                #endregion
                #endregion
            }
            #endregion
        }
        #endregion

        /// <summary>
        /// The progress control's width is taken from the panel's ActualWidth, which is known only
        /// after layout, hence the Loaded event. Both areas use three steps with step 1 current and
        /// differ only in the last label.
        /// </summary>
        private void CNavPage_Loaded(object sender, RoutedEventArgs e)
        {
            ProgressDisplayControl progressDisplay = new ProgressDisplayControl();
            progressDisplay.Width = this.progress.ActualWidth - 20;
            progressDisplay.Height = 100;
            if (!ApplicationContext.Current.IsCNArea)
            {
                progressDisplay.StepCount = 3;
                progressDisplay.ProgressStepCompletionTime = new List<string>() { this.TryFindResource("PerfectInformation") as string, this.TryFindResource("VerifyInformation") as string, this.TryFindResource("RegistrationSuccess") as string };
            }
            else
            {
                progressDisplay.StepCount = 3;
                progressDisplay.ProgressStepCompletionTime = new List<string>() { this.TryFindResource("PerfectInformation") as string, this.TryFindResource("VerifyInformation") as string, this.TryFindResource("BindingSuccess") as string };
            }
            progressDisplay.CurrentStepNum = 1;
            progressDisplay.FontSize = 16;
            this.progress.Children.Add(progressDisplay);
            progressDisplay.LoadProgress();
            #region 判断国内产品修改绑定页面元素显示
            if (ApplicationContext.Current.IsCNArea)
            {
                // In the CN area any service code text is cleared when the page loads.
                this.tbxServiceCode.Text = "";
            }
            #endregion
            // Initialises the Next cursor from the agreement box the same way cbkAgree_Click does.
            bool? check = cbkAgree.IsChecked;
            if (check.HasValue && check.Value)
            {
                tbl.Cursor = btnNext.Cursor = Cursors.Hand;
            }
            else
            {
                tbl.Cursor = btnNext.Cursor = Cursors.No;
            }
        }

        private void tbxGUINumber_LostFocus(object sender, RoutedEventArgs e)
        {
            this.tbxGUINumber.Text = this.tbxGUINumber.Text.Trim();
        }

        /// <summary>
        /// Posts the overseas request with "1" in perfect-message mode and "0" otherwise. On
        /// success NextClicked is raised with empty EventArgs; on failure the error is logged and
        /// shown on the UI thread.
        /// </summary>
        private void RegisterUser(EServiceUserRegisterRequest eServiceUserRegisterRequest)
        {
            IUserBindService service = new UserBindService();

            #region 获取开通绑定码
            Spinner spinner = new Spinner { Owner = Window.GetWindow(this) };
            AsyncRequestExecuter<UserBindResponse> requestUserRegister =
                new AsyncRequestExecuter<UserBindResponse>();
            requestUserRegister
                .UseSpinner(spinner)
                .ConfigureRequest(service.RegisterByEServiceUser(eServiceUserRegisterRequest, isPerfectMessage ? "1" : "0"))
                .UseResponseHander(res =>
                {
                    bool isSuccess;
                    ResponseCode retCode;
                    string code = res.Code;
                    string errorMsg = string.Empty;
                    // A code known to ResponseCode counts as success only if it is SUCCESS. An
                    // unknown code counts as success unless it starts with "E": "E100" fails and
                    // shows ErrMsg, while "W01" is treated as success.
                    if (ResponseCode.TryFindResponseCode(res.Code, out retCode))
                    {
                        if (!(isSuccess = ResponseCode.SUCCESS == retCode))
                        {
                            errorMsg = retCode.Msg;
                        }
                    }
                    else
                    {
                        if (!(isSuccess = !code.StartsWith("E")))
                        {
                            errorMsg = res.ErrMsg;
                        }
                    }

                    if (isSuccess)
                    {
                        NextClicked(this, new EventArgs());
                    }
                    else
                    {
                        LogHelper.ExceptionLog(LOG_NAME, errorMsg, new StackTrace().ToString());
                        Action action = () => ScpMessageBox.Show
                                            (errorMsg, MessageBoxImage.Error);
                        Dispatcher.Invoke(action);
                    }
                })
                .Error(res =>
                {
                    Action action = () =>
                    {
                        string errorMsg;
                        if (!ResponseErrorHelper
                            .TryAnalysisGeneralError(res, out errorMsg))
                        {
                            errorMsg = res.ErrorMessage;
                        }
                        ScpMessageBox.Show
                            (errorMsg, MessageBoxImage.Error);
                    };

                    Dispatcher.Invoke(action);
                })
                .Execute();
            #endregion
        }
        /// <summary>
        /// Only top-row digits, keypad digits and Backspace reach the box; every other key,
        /// including Tab, Delete and the arrows, is marked handled and has no effect.
        /// </summary>
        private void tbxGUINumber_KeyDown(object sender, KeyEventArgs e)
        {
            bool isNumber = false;
            if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) || e.Key == Key.Back)
            {
                isNumber = true;
            }
            if (!isNumber)
            {
                e.Handled = true;
                return;
            }
            e.Handled = false;
        }

        private void cbServiceCode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The index is -1 when the items are cleared, for example by
            // GetAllServiceCodeInfosResponseHandler, and then no products are reloaded.
            if (cbServiceCode.SelectedIndex != -1)
            {
                ReloadDefaultProduct(cbServiceCode.SelectedItem.ToString());
            }
        }

        #region 加载工作类型
        //加载工作类型
        private void LoadJobCompetencyList()
        {
            // 加载工作类型
            IJobCompetencyService service = new JobCompetencyService();
            // Runs without a spinner. A null response, a code other than "0" or an empty list is
            // only logged, leaving both combos empty, which also lifts the job requirement in
            // btnNext.
            new AsyncRequestExecuter<JobCompetencyResponse>()
                .ConfigureRequest(service.GetJobCompetencyList(ApplicationContext.Current.AccessToken, ApplicationContext.Current.Language))
                .UseResponseHander(res =>
                {
                    if (res == null)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get job competency list fail, response is empty.", new StackTrace().ToString());
                        return;
                    }
                    var code = res.Code;
                    if (code != "0")
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get job competency list fail, code is " + code, res.ErrMsg);
                        return;
                    }
                    // A null list from the server becomes an empty list, which then reaches the
                    // empty-list log branch below.
                    _jobCompetencyList = new List<JobCompetencyInfo>(res.JobCompetencyInfoList ?? Enumerable.Empty<JobCompetencyInfo>());
                    _jobCompetencyOfInterestList = new List<JobCompetencyInfo>(res.JobCompetencyInfoList ?? Enumerable.Empty<JobCompetencyInfo>());
                    if (_jobCompetencyList == null || _jobCompetencyList.Count == 0)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get job competency list fail, job competency list is empty.", new StackTrace().ToString());
                        return;
                    }
                    else
                    {
                        Dispatcher.Invoke(new Action(() =>
                            {
                                // No item is selected and the text is blank, so the combo text
                                // only ever shows the names of checked items written by the
                                // display-name methods.
                                this.cbxJobCompetency.ItemsSource = _jobCompetencyList;
                                this.cbxJobCompetency.SelectedValuePath = "CompetencyId";
                                this.cbxJobCompetency.SelectedIndex = -1;
                                this.cbxJobCompetency.Text = "";

                                this.cbxJobCompetencyOfInterest.ItemsSource = _jobCompetencyOfInterestList;
                                this.cbxJobCompetencyOfInterest.SelectedValuePath = "CompetencyId";
                                this.cbxJobCompetencyOfInterest.SelectedIndex = -1;
                                this.cbxJobCompetencyOfInterest.Text = "";
                            }), new object[0]);
                    } 
                })
                .Error(response =>
                {
                    // The log gets the exception text and the response content. The shown message
                    // comes from the general error parser with a context label, or from
                    // JobCompetencyListLoadFail when parsing fails.
                    string errorMsg;
                    StringBuilder logError = new StringBuilder();
                    Exception innerEx = response.ErrorException;
                    if (innerEx != null)
                    {
                        logError.AppendLine(innerEx.ToString());
                    }
                    logError.Append(response.Content);
                    if (!ResponseErrorHelper
                            .TryAnalysisGeneralError(response, out errorMsg, this.TryFindResource("LoadJobCompetencyList") as string))
                    {
                        errorMsg = this.TryFindResource("JobCompetencyListLoadFail") as string;
                    }
                    LogHelper.ExceptionLog(LOG_NAME, errorMsg, logError.ToString());
                    Action action = () => {
                        ScpMessageBox.Show
                            (errorMsg, MessageBoxImage.Error);
                    };
                    Dispatcher.Invoke(action);
                })
                .Execute();
        }
        //加载工作类型-ShowID
        private string JobCompetencyShowId()
        {
            // Joins the CompetencyId of every checked item with commas, so items 3 and 7 checked
            // give "3,7". No checked items, or no items at all, give "".
            string ret = "";
            if (this.cbxJobCompetency == null || this.cbxJobCompetency.Items == null || this.cbxJobCompetency.Items.Count == 0)
            {
                return ret;
            }
            StringBuilder sb = new StringBuilder();
            foreach (JobCompetencyInfo item in this.cbxJobCompetency.Items)
            {
                if (item.IsCheck)
                {
                    // A comma is added only once something has been written, so the result never
                    // starts with a separator.
                    if (!string.IsNullOrWhiteSpace(sb.ToString()))
                    {
                        sb.Append(",");
                    }
                    sb.Append(item.CompetencyId);
                }

            }
            ret = sb.ToString();
            return ret;
        }
        //加载工作类型(感兴趣)-ShowID
        private string JobCompetencyOfInterestShowId()
        {
            // Same as JobCompetencyShowId but reads the JobCompetencyOfInterestIsCheck flag of the
            // interest combo.
            string ret = "";
            if (this.cbxJobCompetencyOfInterest == null || this.cbxJobCompetencyOfInterest.Items == null || this.cbxJobCompetencyOfInterest.Items.Count == 0)
            {
                return ret;
            }
            StringBuilder sb = new StringBuilder();
            foreach (JobCompetencyInfo item in this.cbxJobCompetencyOfInterest.Items)
            {
                if (item.JobCompetencyOfInterestIsCheck)
                {
                    if (!string.IsNullOrWhiteSpace(sb.ToString()))
                    {
                        sb.Append(",");
                    }
                    sb.Append(item.CompetencyId);
                }

            }
            ret = sb.ToString();
            return ret;
        }
        //加载工作类型-ShowName
        private void cbxJobCompetencyCheckBox_Click(object sender, RoutedEventArgs e)
        {
            JobCompetencyShowDisplayName();
        }
        /// <summary>
        /// Writes the comma-joined DisplayName of every checked item into the combo text, for
        /// example "Sales,Support".
        /// </summary>
        private void JobCompetencyShowDisplayName()
        {
            if (this.cbxJobCompetency == null)
            {
                this.cbxJobCompetency.Text = "";
                return;
            }
            StringBuilder sb = new StringBuilder();
            foreach (JobCompetencyInfo item in this.cbxJobCompetency.Items)
            {
                if (item.IsCheck)
                {
                    if (!string.IsNullOrWhiteSpace(sb.ToString()))
                    {
                        sb.Append(",");
                    }
                    sb.Append(item.DisplayName);
                }

            }
            this.cbxJobCompetency.Text = sb.ToString();
        }
        /// <summary>
        /// Turns a single-select combo into a multi-select. Picking an item toggles its IsCheck
        /// flag, and resetting ItemsSource to null and back refreshes the rows and clears the
        /// selection, which re-enters this handler with index -1. The display names are written
        /// through BeginInvoke so they land after the rebinding has finished.
        /// </summary>
        private void cbxJobCompetency_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            if (comboBox.SelectedIndex == -1)
            {
                //重新绑定事件，用于显示工作类型
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    JobCompetencyShowDisplayName();
                }), new object[0]);
                return;
            }
            // SelectedIndex indexes _jobCompetencyList directly, which holds because that list is
            // the combo's ItemsSource.
            _jobCompetencyList[comboBox.SelectedIndex].IsCheck = !_jobCompetencyList[comboBox.SelectedIndex].IsCheck;
            this.cbxJobCompetency.ItemsSource = null;
            this.cbxJobCompetency.ItemsSource = _jobCompetencyList;
            //重新绑定事件，用于显示工作类型
            Dispatcher.BeginInvoke(new Action(() =>
            {
                JobCompetencyShowDisplayName();
            }), new object[0]);
        }
        private void cbxJobCompetencyOfInterestCheckBox_Click(object sender, RoutedEventArgs e)
        {
            JobCompetencyOfInterestShowDisplayName();
        }
        private void JobCompetencyOfInterestShowDisplayName()
        {
            if (this.cbxJobCompetencyOfInterest == null)
            {
                this.cbxJobCompetencyOfInterest.Text = "";
                return;
            }
            StringBuilder sb = new StringBuilder();
            foreach (JobCompetencyInfo item in this.cbxJobCompetencyOfInterest.Items)
            {
                if (item.JobCompetencyOfInterestIsCheck)
                {
                    if (!string.IsNullOrWhiteSpace(sb.ToString()))
                    {
                        sb.Append(",");
                    }
                    sb.Append(item.DisplayName);
                }

            }
            this.cbxJobCompetencyOfInterest.Text = sb.ToString();
        }
        /// <summary>
        /// Same toggle-and-rebind approach as cbxJobCompetency_SelectionChanged, using
        /// JobCompetencyOfInterestIsCheck on the interest list.
        /// </summary>
        private void cbxJobCompetencyOfInterest_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            if (comboBox.SelectedIndex == -1)
            {
                //重新绑定事件，用于显示工作类型
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    JobCompetencyOfInterestShowDisplayName();
                }), new object[0]);
                return;
            }
            _jobCompetencyOfInterestList[comboBox.SelectedIndex].JobCompetencyOfInterestIsCheck = !_jobCompetencyOfInterestList[comboBox.SelectedIndex].JobCompetencyOfInterestIsCheck;
            this.cbxJobCompetencyOfInterest.ItemsSource = null;
            this.cbxJobCompetencyOfInterest.ItemsSource = _jobCompetencyOfInterestList;
            //重新绑定事件，用于显示工作类型
            Dispatcher.BeginInvoke(new Action(() =>
            {
                JobCompetencyOfInterestShowDisplayName();
            }), new object[0]);
        }
        #endregion

        #region 用户条款&隐私权政策
        private void txtUserAgreement_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The region suffix is added by mergeUrl, so in region "MY" this becomes the base plus
            // "/policy/user/my".
            string url = ApplicationParameter.EsYgjZentelixcloud + "/policy/user/";
            url = mergeUrl(url);
            var ac = ApplicationContext.Current;
            OpenUrl(url);
        }

        private void txtPrivatePolicy_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string url = ApplicationParameter.EsYgjZentelixcloud + "/policy/";
            url = mergeUrl(url);
            var ac = ApplicationContext.Current;
            OpenUrl(url);
        }
        /// <summary>
        /// The five listed regions map to their lower-case code; any other region, including null,
        /// falls to the default "cn".
        /// </summary>
        private string mergeUrl(string url)
        {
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
        /**
         * 打开默认浏览器
         */
        private void OpenUrl(string url)
        {
            //打开默认浏览器
            string msg = "";
            // When no supported browser opens the link, the user sees an information box with the
            // detail from OpenLinkByBrowser placed between two resource strings.
            if (!OpenBrowser.OpenLinkByBrowser(url, out msg))
            {
                //在客户端显示提示："请先安装支援浏览器...。并显示系统安装了的浏览器名称"
                StringBuilder sbMsg = new StringBuilder(TryFindResource("NotInstallSupportBorwser1") as string);
                sbMsg.Append(msg);
                sbMsg.Append(TryFindResource("NotInstallSupportBorwser2") as string);
                ScpMessageBox.Show(sbMsg.ToString(), MessageBoxImage.Information);
            }
        }
        #endregion

        /// <summary>
        /// Only the cursor changes here; btnNext itself ignores clicks while the box is unchecked.
        /// </summary>
        private void cbkAgree_Click(object sender, RoutedEventArgs e)
        {
            bool? check = cbkAgree.IsChecked;
            if (check.HasValue && check.Value)
            {
                tbl.Cursor = btnNext.Cursor = Cursors.Hand;
            }
            else
            {
                tbl.Cursor = btnNext.Cursor = Cursors.No;
            }
        }
        /// <summary>
        /// 当服务代号存在时，是内部的服务代号
        /// </summary>
        /// <returns></returns>
        private bool isZentelixServiceCode(string inputServiceCode)
        {
            // True only when the list has entries and one of them matches both the given code and
            // the current ServiceRegion exactly, with case-sensitive Equals. Code "A1" listed only
            // for "MY" returns false in region "TW".
            if (innerZentelixInfoServiceCodeList != null && innerZentelixInfoServiceCodeList.Count > 0)
            {
                var appCurrent = ApplicationContext.Current;
                if (innerZentelixInfoServiceCodeList.FindIndex(x => inputServiceCode.Equals(x.serviceCode) && appCurrent.ServiceRegion.Equals(x.serviceRegion)) >= 0)
                {
                    return true;
                }
                return false;
            }
            return false;
        }
    }
}
