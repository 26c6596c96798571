/*
 * Drives one page of a WeChat account registration flow. It collects user name, nickname,
 * cellphone, mail, password, service code, product and two sets of job competencies, checks them
 * locally and then with a blocking server call, and stores the result as a
 * WechatUserRegisterRequest under "wechatUserRegisterRequest" in Application.Current.Properties
 * before raising NextClicked. Products and competency lists arrive through AsyncRequestExecuter
 * callbacks that push UI changes through the Dispatcher. Entering a service code, or finding one
 * in a stored request at construction, triggers the product lookup that fills combBProduct, which
 * the Next handler needs to have a selection. Text boxes use resource strings as placeholders that
 * the focus handlers swap in and out and that validation treats as empty.
 */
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
using LANTAVO.Desktop.Shell;
using LANTAVO.Desktop.WPF.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using RestSharp;
using System.Diagnostics;
using LANTAVO.Desktop.MessageCenter;

namespace LANTAVO.Desktop.Shell.Account.Wechat
{
    public partial class WechatBaseInformationPage : CNavPage
    {
        /// <summary>
        /// Invoked directly by btnBind_MouseLeftButtonUp, passing the page and the mouse event
        /// args.
        /// </summary>
        public EventHandler<EventArgs> UserBindRequired;
        private LogBin logBin = null;
        /// <summary>
        /// Builds the page in a fixed order: layout by language, the asynchronous competency fetch,
        /// the product combo's member paths, and only then the product reload. Because the paths
        /// are set first, ProductInfo items added later show ProductCategory and yield ProductCode
        /// as SelectedValue.
        /// </summary>
        public WechatBaseInformationPage()
        {
            InitializeComponent();

            LoadDispalyLocation();

            LoadJobCompetencyList();

            combBProduct.DisplayMemberPath = "ProductCategory";
            combBProduct.SelectedValuePath = "ProductCode";

            // A request stored by btnNext_MouseLeftButtonUp on an earlier pass restores the
            // service code. Its products are fetched again because the combo box starts empty.
            WechatUserRegisterRequest wechatUserRegisterRequest = Application.Current.Properties["wechatUserRegisterRequest"] as WechatUserRegisterRequest;
            if (wechatUserRegisterRequest != null)
            {
                this.tbxServiceCode.Text = wechatUserRegisterRequest.ServiceCode;
                ReloadDefaultProduct();
            }
        }

        /// <summary>
        /// Pre-fills the nickname from the WeChat user info kept in application properties; if none
        /// is stored, the box keeps whatever the XAML set.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            WechatUserInfo wechatUserInfo = Application.Current.Properties["wechatUserInfo"] as WechatUserInfo;
            if (wechatUserInfo != null)
            {
                this.tbxNickName.Text = wechatUserInfo.Nickname;
            }

            base.OnInitialized(e);
        }

        #region locationDisplay
        /// <summary>
        /// 界面呈现位置
        /// </summary>
        private void LoadDispalyLocation()
        {
            // Any non-blank language other than zh-CN or zh-TW, e.g. "en-US", stacks the policy
            // links vertically with a 135 left margin. A blank language or either Chinese variant
            // lays them out horizontally with 125.
            if (!string.IsNullOrWhiteSpace(ApplicationContext.Current.Language) && (!ApplicationContext.Current.Language.Equals("zh-CN")) && !ApplicationContext.Current.Language.Equals("zh-TW"))
            {
                spPolicy.Orientation = Orientation.Vertical;
                spPolicy.Margin = new Thickness(135, 0, 10, 0);
            }
            else
            {
                spPolicy.Orientation = Orientation.Horizontal;
                spPolicy.Margin = new Thickness(125, 0, 10, 0);
            }
        }
        #endregion

        #region inputEvent
        /// <summary>
        /// Placeholder pattern shared by the text boxes: losing focus with only whitespace puts the
        /// resource prompt back, and gaining focus while the prompt is shown replaces it with a
        /// single space, which Trim still reads as empty.
        /// </summary>
        private void tbxUserName_LostFocus(object sender, RoutedEventArgs e)
        {
            if (tbxUserName.Text.Trim() == "")
                tbxUserName.Text = this.TryFindResource("EnterUserName") as string;
        }

        private void tbxUserName_GotFocus(object sender, RoutedEventArgs e)
        {
            if (tbxUserName.Text.Trim() == this.TryFindResource("EnterUserName") as string)
                tbxUserName.Text = " ";
        }

        private void tbxNickName_LostFocus(object sender, RoutedEventArgs e)
        {
            if (tbxNickName.Text.Trim() == "")
                tbxNickName.Text = this.TryFindResource("EnterNickName") as string;
        }

        private void tbxNickName_GotFocus(object sender, RoutedEventArgs e)
        {
            // Here the focus check looks up the "EnterNickNameTrim" key, which is also the key
            // btnNext_MouseLeftButtonUp compares against when deciding the nickname is still the
            // prompt.
            if (tbxNickName.Text.Trim() == this.TryFindResource("EnterNickNameTrim") as string)
                tbxNickName.Text = " ";
        }

        private void tbxCellphone_LostFocus(object sender, RoutedEventArgs e)
        {
            if (tbxCellphone.Text.Trim() == "")
                tbxCellphone.Text = this.TryFindResource("EnterCellPhone") as string;
        }

        private void tbxCellphone_GotFocus(object sender, RoutedEventArgs e)
        {
            if (tbxCellphone.Text.Trim() == this.TryFindResource("EnterCellPhoneTrim") as string)
                tbxCellphone.Text = " ";
        }

        private void tbxMail_LostFocus(object sender, RoutedEventArgs e)
        {
            if (tbxMail.Text.Trim() == "")
                tbxMail.Text = this.TryFindResource("EnterMail") as string;
        }

        private void tbxMail_GotFocus(object sender, RoutedEventArgs e)
        {
            if (tbxMail.Text.Trim() == this.TryFindResource("EnterMailTrim") as string)
                tbxMail.Text = " ";
        }

        /// <summary>
        /// Leaving the box empty restores the prompt; leaving it with any text re-queries the
        /// products for that code, so changing the code refreshes combBProduct.
        /// </summary>
        private void tbxServiceCode_LostFocus(object sender, RoutedEventArgs e)
        {
            if (tbxServiceCode.Text.Trim() == "")
                tbxServiceCode.Text = this.TryFindResource("EnterServiceCode") as string;
            else
                ReloadDefaultProduct();     // 更改客服代号后，重新获取该客户有哪些产品。
        }

        /// <summary>
        /// 重新获取客户的产品
        /// </summary>
        private void ReloadDefaultProduct()
        {
            // No request is sent for a null, blank or prompt-only service code, so the previous
            // product list stays.
            if (tbxServiceCode.Text == null || tbxServiceCode.Text.Trim() == "" || tbxServiceCode.Text == this.TryFindResource("EnterServiceCode") as string)
                return;

            // The spinner gets the page's window as owner before UseSpinner hands it to the
            // executer.
            Spinner window = new Spinner();
            window.Owner = Window.GetWindow(this);

            ICustomerProductService service = new CustomerProductService();

            // The second argument to GetProductInfos is passed as an empty string.
            // GetProductInfosResponseHandler receives the list and RequestErrorHandler the failed
            // response.
            new AsyncRequestExecuter<List<ProductInfo>>()
                .UseSpinner(window)
                .ConfigureRequest(service.GetProductInfos(this.tbxServiceCode.Text.Trim(), ""))
                .UseResponseHander(GetProductInfosResponseHandler)
                .Error(RequestErrorHandler)
                .Execute();
        }

        /// <summary>
        /// Runs the update through Dispatcher.Invoke so combBProduct is touched on the page's
        /// thread. A null list shows the generic internal-error message and leaves the old items in
        /// place. An empty list clears the items first and then reports that the customer has no
        /// products. Otherwise each ProductInfo is appended, with nothing selected until the user
        /// picks one.
        /// </summary>
        private void GetProductInfosResponseHandler(List<ProductInfo> products)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                if (products == null)
                {
                    ScpMessageBox.Show(ResponseCode.INTERNAL_ERROR.Msg, MessageBoxImage.Error);
                    return;
                }

                combBProduct.Items.Clear();

                if (products.Count == 0)
                {
                    ScpMessageBox.Show(Window.GetWindow(this), this.TryFindResource("CustomerProductERROR") as string, MessageBoxImage.Error);
                    return;
                }

                foreach (ProductInfo item in products)
                {
                    combBProduct.Items.Add(item);
                }
            }));
        }

        /// <summary>
        /// Prefers a message extracted by ResponseErrorHelper.TryAnalysisGeneralError and falls
        /// back to RestSharp's ErrorMessage, then shows it on the UI thread.
        /// </summary>
        private void RequestErrorHandler(IRestResponse<List<ProductInfo>> response)
        {
            string errorMsg;

            if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMsg))
                errorMsg = response.ErrorMessage;

            Dispatcher.Invoke(new Action(() =>
            {
                ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
            }));
        }
        #endregion

        private void tbxServiceCode_GotFocus(object sender, RoutedEventArgs e)
        {
            if (tbxServiceCode.Text.Trim() == this.TryFindResource("EnterServiceCodeTrim") as string)
                tbxServiceCode.Text = " ";
        }

        private void tbxPassword_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        private void tbxPassword_GotFocus(object sender, RoutedEventArgs e)
        {

        }

        private void tbxConfirmPassword_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        private void tbxConfirmPassword_GotFocus(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Validates in a fixed order and stops at the first failure with a message box, so only
        /// one problem is reported per click. The registration request is built, stored and
        /// announced through NextClicked only after every local check and the server check pass.
        /// </summary>
        private void btnNext_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            #region 输入内容检查

            // With the agreement box unchecked the click does nothing at all; cbkAgree_Click
            // signals this with the No cursor.
            if (this.cbkAgree.IsChecked == false)
            {
                return;
            }

            if (tbxUserName.Text.Trim() == "" || tbxUserName.Text.Trim() == this.TryFindResource("EnterUserNameTrim") as string)
            {
                ScpMessageBox.Show(this.TryFindResource("UserNameNotNull") as string, MessageBoxImage.Error);
                return;
            }

            if (tbxMail.Text.Trim() == "" || tbxMail.Text.Trim() == this.TryFindResource("EnterMailTrim") as string)
            {
                ScpMessageBox.Show(this.TryFindResource("MailNotNull") as string, MessageBoxImage.Error);
                return;
            }

            // This one service code literal is refused outright, before the later empty-code check
            // runs.
            if (tbxServiceCode.Text.Trim() == "99990000")
            {
                ScpMessageBox.Show("不能使用该客服代号[99990000]！", MessageBoxImage.Error);
                return;
            }

            // Addresses containing "@zentelix" are refused.
            if (tbxMail.Text.Trim().Contains("@zentelix"))
            {
                ScpMessageBox.Show("不能使用鼎捷内部员工邮箱！", MessageBoxImage.Error);
                return;
            }

            if (tbxCellphone.Text.Trim() == "" || tbxCellphone.Text.Trim() == this.TryFindResource("EnterCellPhoneTrim") as string)
            {
                ScpMessageBox.Show(this.TryFindResource("CellPhoneNotNull") as string, MessageBoxImage.Error);
                return;
            }

            // A cellphone passes only if its trimmed text starts with 1 and has exactly 11
            // characters: "13800000000" passes, while a 10-character or "2"-prefixed number fails.
            // Digits are not checked here.
            if (!(tbxCellphone.Text.Trim().StartsWith("1") && tbxCellphone.Text.Trim().Length == 11))
            {
                ScpMessageBox.Show(this.TryFindResource("EnterRightCellPhone") as string, MessageBoxImage.Error);
                return;
            }

            // The mail format is checked after the domain rule and the cellphone checks, so an
            // address that is both malformed and on the refused domain gets the domain message.
            if(!RegexUtil.IsEmail(tbxMail.Text.Trim()))
            {
                ScpMessageBox.Show(this.TryFindResource("EnterRightMail") as string, MessageBoxImage.Error);
                return;
            }

            if (tbxNickName.Text.Trim() == "" || tbxNickName.Text.Trim() == this.TryFindResource("EnterNickNameTrim") as string)
            {
                ScpMessageBox.Show(this.TryFindResource("NickNameNotNull") as string, MessageBoxImage.Error);
                return;
            }

            // Passwords are validated after trimming, and the trimmed value is what gets sent, so
            // leading or trailing spaces are dropped silently.
            if (tbxPassword.Password.Trim() == "")
            {
                ScpMessageBox.Show(this.TryFindResource("PasswordNotNull") as string, MessageBoxImage.Error);
                return;
            }

            if (!RegexUtil.IsPasswordLimit(tbxPassword.Password.Trim()))
            {
                ScpMessageBox.Show(this.TryFindResource("PassWordLengthError") as string, MessageBoxImage.Error);
                return;
            }

            // Both boxes are compared after trimming, so "abc123 " and "abc123" count as equal.
            if (tbxPassword.Password.Trim() != tbxConfirmPassword.Password.Trim())
            {
                ScpMessageBox.Show(this.TryFindResource("PasswordDiffer") as string, MessageBoxImage.Error);
                return;
            }

            if (tbxServiceCode.Text.Trim() == "" || tbxServiceCode.Text.Trim() == this.TryFindResource("EnterServiceCodeTrim") as string)
            {
                ScpMessageBox.Show(this.TryFindResource("ServiceCodeNotNull") as string, MessageBoxImage.Error);
                return;
            }

            // A product must be selected, which needs ReloadDefaultProduct to have filled
            // combBProduct from a service code lookup.
            if (combBProduct.SelectedIndex < 0)
            {
                ScpMessageBox.Show(this.TryFindResource("ProductERROR") as string, MessageBoxImage.Error);
                return;
            }

            #region 检查输入长度
            // The user name must have at least 6 characters after trimming, e.g. "alice" (5)
            // fails. The "SomethingTooShort" resource is formatted with the "UserName" label as
            // argument 0 and 6 as argument 1, and a missing resource yields an empty message.
            int minLength = 6;
            string tooShort = this.TryFindResource("SomethingTooShort") as string;
            string fieldValue = "";


            fieldValue = tbxUserName.Text.Trim();
            if (fieldValue.Length < minLength)
            {
                ScpMessageBox.Show(string.IsNullOrWhiteSpace(tooShort) ? string.Empty : string.Format(tooShort, this.TryFindResource("UserName"), minLength), MessageBoxImage.Error);
                return;
            }

            // Character rules come from RegexUtil.IsAccountLimit and are applied only once the
            // length passes.
            if (!RegexUtil.IsAccountLimit(fieldValue))
            {
                ScpMessageBox.Show(this.TryFindResource("EnterRightAccount") as string, MessageBoxImage.Error);
                return;
            }

            #endregion 检查输入长度

            // The server check of user name, cellphone and mail is started here and waited on
            // synchronously, blocking the UI thread for up to 3000 ms.
            Task<IRestResponse<UserInfoInputCheckResponse>> tk = new UserBindService().CheckUserInfoInput(new UserInfoInputCheckRequest()
            {
                UserName = tbxUserName.Text.Trim(),
                Cellphone = tbxCellphone.Text.Trim(),
                Mail = tbxMail.Text.Trim()
            });

            try
            {
                tk.Wait(3000);
            }
            catch (AggregateException)
            {
                // A faulted or cancelled task is reported by the checks below.
            }
            // Outcomes after the wait: a faulted task shows its exception message. A cancelled
            // task, or one still running after 3000 ms because Wait returned false, is not
            // RanToCompletion and shows the internal-error message. A completed response is then
            // checked for a RestSharp transport error, a missing body, and finally a Code other
            // than SUCCESS, whose text comes from ResponseCode.GetMsg.
            if (tk.Exception != null)
            {
                ScpMessageBox.Show(tk.Exception.Message, MessageBoxImage.Error);
                return;
            }

            if (tk.Status != TaskStatus.RanToCompletion)
            {
                ScpMessageBox.Show(ResponseCode.INTERNAL_ERROR.Msg, MessageBoxImage.Error);
                return;
            }

            if (tk.Result.ErrorException != null)
            {
                ScpMessageBox.Show(tk.Result.ErrorException.Message, MessageBoxImage.Error);
                return;
            }

            if (tk.Result.Data == null)
            {
                ScpMessageBox.Show(ResponseCode.INTERNAL_ERROR.Msg, MessageBoxImage.Error);
                return;
            }

            if (tk.Result.Data.Code != ResponseCode.SUCCESS.ToString())
            {
                ScpMessageBox.Show(ResponseCode.GetMsg(tk.Result.Data.Code), MessageBoxImage.Error);
                return;
            }
            #endregion 输入内容检查
            // Requires the WeChat user info stored under "wechatUserInfo"; its Openid and its JSON
            // form go into the request.
            WechatUserInfo wxUserInfo = Application.Current.Properties["wechatUserInfo"] as WechatUserInfo;
            ApplicationContext appContext = ApplicationContext.Current;
            // ProductCode comes from SelectedValue, the ProductCode path set in the constructor,
            // while ProductCategory is the combo's displayed text. The competency fields are
            // comma-joined ids such as "1,3".
            WechatUserRegisterRequest wechatUserRegisterRequest = new WechatUserRegisterRequest()
            {
                Cellphone = tbxCellphone.Text.Trim(),
                Mail = tbxMail.Text.Trim(),
                NickName = tbxNickName.Text.Trim(),
                Password = tbxPassword.Password.Trim(),
                UserName = tbxUserName.Text.Trim(),
                ServiceCode = tbxServiceCode.Text.Trim(),
                ProductCode = combBProduct.SelectedValue.ToString(),
                ProductCategory = combBProduct.Text,
                OpenId = wxUserInfo.Openid,
                WechatUserInfoData = JsonHelper.SerializeObject(wxUserInfo),
                ServiceRegion = appContext.ServiceRegion,
                TimeZone = appContext.TimeZoneString,
                JobCompetencyId = JobCompetencyShowId(),
                JobCompetencyOfInterestId = JobCompetencyOfInterestShowId()
            };

            // Application properties are a dictionary whose Add rejects an existing key, so a
            // request from an earlier pass is removed first. The constructor reads this entry back
            // when the page is built again.
            if (Application.Current.Properties.Contains("wechatUserRegisterRequest"))
            {
                Application.Current.Properties.Remove("wechatUserRegisterRequest");
            }
            Application.Current.Properties.Add("wechatUserRegisterRequest", wechatUserRegisterRequest);

            // NextClicked is raised only when something subscribes; the request is stored either
            // way.
            if (NextClicked != null)
            {
                NextClicked(this, e);
            }
        }

        /// <summary>
        /// Adds a three-step progress display marking step 1, 100 high and as wide as the progress
        /// panel less 20, labelled by three resources. It is created in Loaded because ActualWidth
        /// is only measured once layout has run.
        /// </summary>
        private void CNavPage_Loaded(object sender, RoutedEventArgs e)
        {
            ProgressDisplayControl progressDisplayControl = new ProgressDisplayControl();
            progressDisplayControl.Width = progress.ActualWidth - 20;
            progressDisplayControl.Height = 100;
            progressDisplayControl.StepCount = 3;
            progressDisplayControl.CurrentStepNum = 1;
            progressDisplayControl.ProgressStepCompletionTime = new List<string>() { this.TryFindResource("PerfectInformation") as string, this.TryFindResource("VerifyInformation") as string, this.TryFindResource("BindingSuccess") as string };
            progress.Children.Add(progressDisplayControl);
            progressDisplayControl.LoadProgress();
        }

        private void btnBind_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            UserBindRequired(this, e);
        }
        private OpenBrowser _openBrowser;
        /// <summary>
        /// Created on first use and then reused for every policy link opened from this page.
        /// </summary>
        private OpenBrowser OpenBrowser
        {
            get
            {
                if (_openBrowser == null)
                {
                    _openBrowser = new OpenBrowser();
                }
                return _openBrowser;
            }
        }
        #region 关注职能&职能工作
        /// <summary>
        /// Tag passed to LogHelper.ExceptionLog for each failure logged while loading competencies.
        /// </summary>
        private const string LOG_NAME = "WechatBaseInformationPage";
        /// <summary>
        /// Two separate lists built from the same response items. JobCompetencyInfo must be a
        /// class, since its elements are changed through the list indexer, so both lists hold the
        /// same objects. Each combo box therefore keeps its own flag: IsCheck for the job
        /// competency box and JobCompetencyOfInterestIsCheck for the interest box.
        /// </summary>
        private List<JobCompetencyInfo> _jobCompetencyList;
        private List<JobCompetencyInfo> _jobCompetencyOfInterestList;

        /// <summary>
        /// Fetches the competency list with the current access token and language. A null response
        /// or a Code other than "0" is only logged and leaves both combo boxes unbound; the page
        /// still works, and the id joiners then return an empty string.
        /// </summary>
        private void LoadJobCompetencyList()
        {
            IJobCompetencyService service = new JobCompetencyService();
            new AsyncRequestExecuter<JobCompetencyResponse>()
            .ConfigureRequest(service.GetJobCompetencyList(LANTAVO.Desktop.Core.ApplicationContext.Current.AccessToken, ApplicationContext.Current.Language))
            .UseResponseHander(res =>
            {
                if (res == null)
                {
                    LogHelper.ExceptionLog(LOG_NAME, "get job competency list fail, response is empty.", new StackTrace().ToString());
                    return;
                }

                string code = res.Code;
                if (code != "0")
                {
                    LogHelper.ExceptionLog(LOG_NAME, "get job competency list fail, code is " + code, res.ErrMsg);
                    return;
                }
                // A missing list becomes an empty one, which is then logged as a failure below.
                _jobCompetencyList = new List<JobCompetencyInfo>(res.JobCompetencyInfoList ?? Enumerable.Empty<JobCompetencyInfo>());
                _jobCompetencyOfInterestList = new List<JobCompetencyInfo>(res.JobCompetencyInfoList ?? Enumerable.Empty<JobCompetencyInfo>());
                if (_jobCompetencyList == null || _jobCompetencyList.Count == 0)
                {
                    LogHelper.ExceptionLog(LOG_NAME, "get job competency list fail, job competency list is empty.", new StackTrace().ToString());
                    return;
                }

                // Binding happens on the UI thread; selection index -1 and empty text start each
                // box with nothing chosen.
                Dispatcher.Invoke(new Action(() =>
                {
                    this.cbxJobCompetency.ItemsSource = this._jobCompetencyList;
                    cbxJobCompetency.SelectedValuePath = "CompetencyId";
                    cbxJobCompetency.SelectedIndex = -1;
                    cbxJobCompetency.Text = "";

                    this.cbxJobCompetencyOfInterest.ItemsSource = this._jobCompetencyOfInterestList;
                    cbxJobCompetencyOfInterest.SelectedValuePath = "CompetencyId";
                    cbxJobCompetencyOfInterest.SelectedIndex = -1;
                    cbxJobCompetencyOfInterest.Text = "";
                }));
            })
            .Error(response =>
            {
                // Collects the exception text and raw response body for the log. The user sees
                // either the message extracted by TryAnalysisGeneralError, called with the
                // "LoadJobCompetencyList" resource as extra argument, or the generic
                // "JobCompetencyListLoadFail" text.
                string errorMsg;
                StringBuilder sb = new StringBuilder();
                Exception excetpion = response.ErrorException;

                if (excetpion != null)
                {
                    sb.AppendLine(excetpion.ToString());
                }

                sb.Append(response.Content);
                
                if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMsg, this.TryFindResource("LoadJobCompetencyList") as string))
                {
                    errorMsg = this.TryFindResource("JobCompetencyListLoadFail") as string;
                }

                LogHelper.ExceptionLog(LOG_NAME, errorMsg, sb.ToString());

                Dispatcher.Invoke(new Action(() =>
                {
                    ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
                }));
            })
            .Execute();
        }
        /// <summary>
        ///  拼接职能职务Id集合
        /// </summary>
        /// <returns>1,2,3,4</returns>
        private string JobCompetencyShowId()
        {
            // Walks the items in display order and joins the CompetencyId of each one with IsCheck
            // set: among items 1, 2 and 3, checked ids 1 and 3 give "1,3". An empty or unbound box
            // gives "". A comma is added only once the builder already holds non-whitespace text.
            string result = "";

            if (cbxJobCompetency == null || cbxJobCompetency.Items == null || cbxJobCompetency.Items.Count == 0)
            {
                return result;
            }

            StringBuilder sb = new StringBuilder();

            foreach (JobCompetencyInfo item in cbxJobCompetency.Items)
            {
                if (item.IsCheck)
                {

                    if (!string.IsNullOrWhiteSpace(sb.ToString()))
                    {
                        sb.Append(",");
                    }

                    sb.Append(item.CompetencyId);
                }
            }

            result = sb.ToString();

            return result;
        }
        /// <summary>
        /// 拼接关注职能职务Id集合
        /// </summary>
        /// <returns>1,2,3,4</returns>
        private string JobCompetencyOfInterestShowId()
        {
            // Same joining as JobCompetencyShowId, but driven by JobCompetencyOfInterestIsCheck on
            // the interest box's items.
            string result = "";

            if (cbxJobCompetencyOfInterest == null || cbxJobCompetencyOfInterest.Items == null || cbxJobCompetencyOfInterest.Items.Count == 0)
            {
                return result;
            }

            StringBuilder sb = new StringBuilder();

            foreach (JobCompetencyInfo item in cbxJobCompetencyOfInterest.Items)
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

            result = sb.ToString();

            return result;
        }

        /// <summary>
        /// Refreshes the comma-joined names after a check box inside the list is clicked.
        /// </summary>
        private void cbxJobCompetencyCheckBox_Click(object sender, RoutedEventArgs e)
        {
            JobCompetencyShowDisplayName();
        }

        private void JobCompetencyShowDisplayName()
        {
            if (cbxJobCompetency == null)
            {
                cbxJobCompetency.Text = "";
                return;
            }

            // Builds the box text from the DisplayName of every checked item, e.g. checked "Sales"
            // and "Finance" show "Sales,Finance"; with nothing checked the text becomes empty.
            StringBuilder sb = new StringBuilder();
            foreach (JobCompetencyInfo item in cbxJobCompetency.Items)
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
        /// Selecting a row toggles its IsCheck rather than keeping the selection. Rebinding
        /// ItemsSource afterwards clears the selection, so the same row can be picked again to
        /// toggle it back. That clearing re-enters this handler with index -1, which only refreshes
        /// the text.
        /// </summary>
        private void cbxJobCompetency_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            if (comboBox.SelectedIndex == -1)
            {
                // The text update is queued with BeginInvoke so it runs after the combo box
                // finishes its selection change and is not overwritten by it.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    JobCompetencyShowDisplayName();
                }));

                return;
            }
            // The selected index maps straight into _jobCompetencyList because that list is the
            // bound ItemsSource, in the same order.
            _jobCompetencyList[comboBox.SelectedIndex].IsCheck = !_jobCompetencyList[comboBox.SelectedIndex].IsCheck;
            this.cbxJobCompetency.ItemsSource = null;
            this.cbxJobCompetency.ItemsSource = _jobCompetencyList;

            Dispatcher.BeginInvoke(new Action(() =>
            {
                JobCompetencyShowDisplayName();
            }));
        }

        private void cbxJobCompetencyOfInterestCheckBox_Click(object sender, RoutedEventArgs e)
        {
            JobCompetencyOfInterestShowDisplayName();
        }

        private void JobCompetencyOfInterestShowDisplayName()
        {
            if (cbxJobCompetencyOfInterest == null)
            {
                cbxJobCompetencyOfInterest.Text = "";
                return;
            }

            StringBuilder sb = new StringBuilder();

            foreach (JobCompetencyInfo item in cbxJobCompetencyOfInterest.Items)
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
        /// Same toggle-and-rebind scheme as the job competency box, applied to
        /// JobCompetencyOfInterestIsCheck through _jobCompetencyOfInterestList.
        /// </summary>
        private void cbxJobCompetencyOfInterest_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            if (comboBox.SelectedIndex == -1)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    JobCompetencyOfInterestShowDisplayName();
                }));
                return;
            }

            _jobCompetencyOfInterestList[comboBox.SelectedIndex].JobCompetencyOfInterestIsCheck = !_jobCompetencyOfInterestList[comboBox.SelectedIndex].JobCompetencyOfInterestIsCheck;
            this.cbxJobCompetencyOfInterest.ItemsSource = null;
            this.cbxJobCompetencyOfInterest.ItemsSource = _jobCompetencyOfInterestList;

            Dispatcher.BeginInvoke(new Action(() =>
            {
                JobCompetencyOfInterestShowDisplayName();
            }));
        }
        #endregion

        #region 弹出页面增加用户协议与隐私政策相关的链接

        /// <summary>
        /// Opens the user agreement page for the current service region, e.g. region "TW" opens the
        /// configured base address followed by "/policy/user/tw".
        /// </summary>
        private void txtUserAgreement_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string url = ApplicationParameter.EsYgjZentelixcloud + "/policy/user/";

            url = mergeUrl(url);

            ApplicationContext context = ApplicationContext.Current;

            OpenUrl(url);
        }

        /// <summary>
        /// Privacy policy link: same scheme with "/policy/" before the region suffix.
        /// </summary>
        private void txtPrivatePolicy_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string url = ApplicationParameter.EsYgjZentelixcloud + "/policy/";

            url = mergeUrl(url);

            ApplicationContext context = ApplicationContext.Current;

            OpenUrl(url);
        }

        /// <summary>
        /// Appends a lowercase region suffix: CN, TW, MY, TH and VN map to their own pages. Any
        /// other region, including null, falls back to "cn".
        /// </summary>
        private string mergeUrl(string url)
        {
            switch (ApplicationContext.Current.ServiceRegion)
            {
                case "CN":
                    url = url + "cn";
                    break;
                case "TW":
                    url = url + "tw";
                    break;
                case "MY":
                    url = url + "my";
                    break;
                case "TH":
                    url = url + "th";
                    break;
                case "VN":
                    url = url + "vn";
                    break;
                default:
                    url = url + "cn";
                    break;
            }

            return url;
        }

        /// <summary>
        /// When no browser can be launched, the message from OpenLinkByBrowser is placed between
        /// two resource strings and shown as information rather than as an error.
        /// </summary>
        private void OpenUrl(string url)
        {
            string message = "";
            bool isSuccess = OpenBrowser.OpenLinkByBrowser(url, out message);
            if (!isSuccess)
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder(TryFindResource("NotInstallSupportBorwser1") as string);
                sb.Append(message);
                sb.Append(TryFindResource("NotInstallSupportBorwser2") as string);
                ScpMessageBox.Show(sb.ToString(), MessageBoxImage.Information);
            }
        }

        #endregion

        /// <summary>
        /// Only the cursors change here, with tbl getting the same cursor as the button;
        /// btnNext_MouseLeftButtonUp checks cbkAgree itself and ignores clicks while it is
        /// unchecked.
        /// </summary>
        private void cbkAgree_Click(object sender, RoutedEventArgs e)
        {
            if (this.cbkAgree.IsChecked == true)
            {
                this.tbl.Cursor = this.btnNext.Cursor = Cursors.Hand;
            }
            else
            { 
                this.tbl.Cursor = this.btnNext.Cursor = Cursors.No;
            }
        }
    }
}
