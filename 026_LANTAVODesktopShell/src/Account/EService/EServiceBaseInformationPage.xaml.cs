/*
 * Collects the details for registering an e-service user: service code, user name, nickname, phone
 * with extension, mail, product and job competencies. Fields are prefilled from
 * Application.Current.Properties. Typing in the service code box triggers a product lookup, either
 * at once or after a 2-second pause, through tbxServiceCode_TextChanged, timer_Tick and
 * GetProductInfos, and the lookup result fills cbxProduct. Clicking Next validates each field
 * locally, runs a blocking server input check and stores the built request under
 * "eServiceUserRegisterRequest". It then calls RegisterUser, which raises NextClicked on success.
 * The two job-competency combos act as multi-select lists: selecting an item toggles a flag in
 * _jobCompetencyList or _jobCompetencyOfInterestList, and the checked ids are later joined into
 * the request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core.Enums;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Account.Implement;
using LANTAVO.Desktop.RestfulService.Authentication;
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.WPF.Utility;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.RestfulService.JobCompetency;
using System.Diagnostics;
using System.Text;
using LANTAVO.Desktop.Domain.Model;
using System.Windows.Threading;
using System.Security.Cryptography;

namespace LANTAVO.Desktop.Shell.Account.EService
{
    /// <summary>
    /// EServiceBaseInformationPage.xaml 的交互逻辑
    /// </summary>
    public partial class EServiceBaseInformationPage : CNavPage
    {
        /// <summary>
        /// EServiceBaseInformationPage构造函数
        /// </summary>
        public EServiceBaseInformationPage()
        {
            // Named controls such as tbxServiceCode exist only after InitializeComponent, so it
            // must run before any of the prefill below.
            InitializeComponent();
            // The timer field is initialised at its declaration, before this body runs, so it can
            // be wired here; timer_Tick fires the delayed product lookup started by
            // tbxServiceCode_TextChanged.
            timer.Tick += new EventHandler(timer_Tick);

            if (Application.Current.Properties.Contains("serviceCode"))
            {
                this.tbxServiceCode.Text = Application.Current.Properties["serviceCode"] as string; ;
            }
            if (Application.Current.Properties.Contains("eservicenickname"))
            {
                this.tbxNickName.Text = Application.Current.Properties["eservicenickname"] as string;
            }
            if (Application.Current.Properties.Contains("eservicephone"))
            {
                // The stored phone holds number and extension together; it is split across two
                // boxes here, and btnNext_MouseLeftButtonUp joins them again with MergePhone
                // before sending.
                var phoneAndExt = PhoneSplitHelper.SplitPhone(Application.Current.Properties["eservicephone"] as string);
                tbxPhoneExt.Text = phoneAndExt.PhoneExt;
                tbxCellphone.Text = phoneAndExt.Phone;
            }
            if (Application.Current.Properties.Contains("eservicemail"))
            {
                var rawMail = Application.Current.Properties["eservicemail"] as string;
                // The same stored mail prefills both the mail box and the user name box; the two
                // can be edited independently afterwards.
                tbxMail.Text = tbxUserName.Text = rawMail;
            }

            // The combo shows each ProductInfo's ProductCategory while SelectedValue yields its
            // ProductCode; the Next handler sends both, taking the category from cbxProduct.Text.
            this.cbxProduct.DisplayMemberPath = "ProductCategory";
            this.cbxProduct.SelectedValuePath = "ProductCode";

            // This instance is used only by RegisterUser; the input check in the Next handler
            // creates its own UserBindService.
            this._userBindService = new UserBindService();
        }


        /// <summary>
        /// GetProductInfos 请求成功后回调
        /// </summary>
        /// <param name="products"></param>
        private void GetProductInfosResponseHandler(List<ProductInfo> products)
        {
            // Marshals onto the UI thread because the handler touches controls.
            this.Dispatcher.Invoke(new Action(() =>
            {
                var items = this.cbxProduct.Items;
                // The old products are cleared before any check, so a failed or empty lookup
                // leaves the combo empty and the Next handler then stops with the ProductERROR
                // message.
                items.Clear();

                // A null list and an empty list give different messages: null shows the generic
                // internal error text, and an empty list shows the CustomerProductERROR resource.
                if (products == null)
                {
                    this.gdServiceCodeError.Visibility = System.Windows.Visibility.Visible;
                    this.txtServiceCodeError.Text = ResponseCode.INTERNAL_ERROR.Msg;
                    return;
                }

                if (products.Count == 0)
                {
                    this.gdServiceCodeError.Visibility = System.Windows.Visibility.Visible;
                    this.txtServiceCodeError.Text = this.TryFindResource("CustomerProductERROR") as string;
                    return;
                }

                this.gdServiceCodeError.Visibility = System.Windows.Visibility.Collapsed;

                foreach (var item in products)
                {
                    items.Add(item);
                    // Setting the index inside the loop leaves the first product selected once the
                    // loop ends.
                    this.cbxProduct.SelectedIndex = 0;
                }
            }));
        }

        /// <summary>
        /// Lookup failures are only logged; the user gets no message box, and the product combo
        /// keeps whatever was there before the request.
        /// </summary>
        private static void ProductRequestErrorHandler(IRestResponse<List<ProductInfo>> response)
        {
            LoggerUtils.ExceptionLog("shell", response.ErrorMessage, response.ErrorException);
            
        }

        /// <summary>
        /// Shows the raw transport error text of a product request to the user.
        /// </summary>
        private static void RequestErrorHandler(IRestResponse<List<ProductInfo>> response)
        {
            ScpMessageBox.Show(response.ErrorMessage, System.Windows.MessageBoxImage.Information);
        }

        /// <summary>
        /// tbxServiceCode 失去焦点时发生
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbxServiceCode_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            var serviceCode = this.tbxServiceCode.Text;

            // Clearing the text and the products means a blank service code leaves nothing to
            // select.
            if (string.IsNullOrWhiteSpace(serviceCode))
            {
                this.tbxServiceCode.Text = string.Empty;
                this.cbxProduct.Items.Clear();
                return;
            }

            // Assigning Text raises TextChanged when the trimmed value differs, so trimming can
            // itself schedule a product lookup.
            this.tbxServiceCode.Text = serviceCode.Trim();
        }

        /// <summary>
        /// tbxUserName 失去焦点时发生
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbxUserName_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // Trims on leaving the field; the Next handler trims again anyway, so this only tidies
            // what the user sees.
            tbxUserName.Text = tbxUserName.Text.Trim();
        }

        /// <summary>
        /// tbxNickName 失去焦点时发生
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbxNickName_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            tbxNickName.Text = tbxNickName.Text.Trim();
        }        

        /// <summary>
        /// tbxCellPhone 失去焦点时发生
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbxCellphone_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            tbxCellphone.Text = tbxCellphone.Text.Trim();
        }

        /// <summary>
        /// tbxPhoneExt 失去焦点时发生
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbxPhoneExt_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            tbxPhoneExt.Text = tbxPhoneExt.Text.Trim();
        }

        /// <summary>
        /// tbxMail 失去焦点时发生
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbxMail_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            tbxMail.Text = tbxMail.Text.Trim();
        }

        /// <summary>
        /// tbxPassword 失去焦点时发生
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbxPassword_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
        }
        
        /// <summary>
        /// tbxPassword 获得焦点时发生
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbxPassword_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        /// <summary>
        /// tbxConfirmPassword 失去焦点时发生
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbxConfirmPassword_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        /// <summary>
        /// tbxConfirmPassword 获得焦点时发生
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbxConfirmPassword_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        /// <summary>
        /// btnNext 鼠标左键单击时发生
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnNext_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // tmpLength is reused for every field; a MaxLength of 0 means the TextBox has no
            // limit, so the length check is skipped in that case.
            int tmpLength = 0;
            // The pattern is formatted with the field label as {0} and the limit as {1}; if the
            // resource is missing or blank, an empty message is shown instead.
            string longStringTipsPattern = this.TryFindResource("SomethingTooLong") as string;
            #region 服务代码
            var serviceCode = this.tbxServiceCode.Text;
            if (string.IsNullOrWhiteSpace(serviceCode))
            {
                ScpMessageBox.Show(this.TryFindResource("ServiceCodeNotNull") as string, MessageBoxImage.Hand);
                return;
            }
            // Checks run in the order of the fields on the form, and the first failure shows one
            // message and stops, so the user fixes fields one at a time.
            serviceCode = serviceCode.Trim();
            tmpLength = this.tbxServiceCode.MaxLength;
            if (tmpLength != 0 && serviceCode.Length > tmpLength)
            {
                ScpMessageBox.Show(string.IsNullOrWhiteSpace(longStringTipsPattern) ? string.Empty : string.Format(longStringTipsPattern, this.TryFindResource("UserName"), tmpLength), MessageBoxImage.Hand);
                return;
            }
            #endregion
            #region 用户名
            var userName = tbxUserName.Text;
            if (string.IsNullOrWhiteSpace(userName))
            {
                ScpMessageBox.Show(this.TryFindResource("UserNameNotNull") as string, MessageBoxImage.Hand);
                return;
            }
            userName = userName.Trim();
            tmpLength = this.tbxUserName.MaxLength;
            if (tmpLength != 0 && userName.Length > tmpLength)
            {
                ScpMessageBox.Show(string.IsNullOrWhiteSpace(longStringTipsPattern) ? string.Empty : string.Format(longStringTipsPattern, this.TryFindResource("UserName"), tmpLength), MessageBoxImage.Hand);
                return;
            }
            #endregion
            #region 昵称
            var nickName = tbxNickName.Text;
            if (string.IsNullOrWhiteSpace(nickName))
            {
                ScpMessageBox.Show(this.TryFindResource("NickNameNotNull") as string, MessageBoxImage.Hand);
                return;
            }
            nickName = nickName.Trim();
            tmpLength = this.tbxNickName.MaxLength;
            if (tmpLength != 0 && nickName.Length > tmpLength)
            {
                ScpMessageBox.Show(string.IsNullOrWhiteSpace(longStringTipsPattern) ? string.Empty : string.Format(longStringTipsPattern, this.TryFindResource("NickName"), tmpLength), MessageBoxImage.Hand);
                return;
            }
            #endregion
            #region 手机
            var phone = tbxCellphone.Text;
            // The phone is required and must match RegexUtil.IsPhone only in the CN area;
            // elsewhere an empty or free-form number passes, though the length limit still
            // applies.
            if (string.IsNullOrWhiteSpace(phone) && ApplicationContext.Current.IsCNArea)
            {
                ScpMessageBox.Show(this.TryFindResource("CellPhoneNotNull") as string, MessageBoxImage.Hand);
                return;
            }
            phone = phone.Trim();
            tmpLength = this.tbxCellphone.MaxLength;
            if (tmpLength != 0 && phone.Length > tmpLength)
            {
                ScpMessageBox.Show(string.IsNullOrWhiteSpace(longStringTipsPattern) ? string.Empty : string.Format(longStringTipsPattern, this.TryFindResource("CellPhone"), tmpLength), MessageBoxImage.Hand);
                return;
            }
            if (!RegexUtil.IsPhone(phone) && ApplicationContext.Current.IsCNArea)
            {
                ScpMessageBox.Show(this.TryFindResource("EnterRightCellPhone") as string, MessageBoxImage.Hand);
                return;
            }
            // From here on, phone holds the number merged with the extension text, and that merged
            // value is sent as both Cellphone and Telephone.
            phone = PhoneSplitHelper.MergePhone(phone, this.tbxPhoneExt.Text);
            #endregion
            #region 邮箱
            var mail = this.tbxMail.Text;
            if (string.IsNullOrWhiteSpace(mail))
            {
                ScpMessageBox.Show(this.TryFindResource("MailNotNull") as string, MessageBoxImage.Hand);
                return;
            }
            mail = mail.Trim();
            tmpLength = this.tbxMail.MaxLength;
            if (tmpLength != 0 && mail.Length > tmpLength)
            {
                ScpMessageBox.Show(string.IsNullOrWhiteSpace(longStringTipsPattern) ? string.Empty : string.Format(longStringTipsPattern, this.TryFindResource("Mail"), tmpLength), MessageBoxImage.Hand);
                return;
            }
            if (!RegexUtil.IsEmail(mail))
            {
                ScpMessageBox.Show(this.TryFindResource("EnterRightMail") as string, MessageBoxImage.Hand);
                return;
            }
            #endregion
            // An index below zero means no product is loaded, for example after a blank service
            // code or a failed lookup.
            if (this.cbxProduct.SelectedIndex < 0)
            {
                ScpMessageBox.Show(this.TryFindResource("ProductERROR") as string, MessageBoxImage.Hand);
                return;
            }

            #region Input Check
            // Asks the server to check the user name, mail and, only in the CN area, the cellphone
            // before registering; outside CN an empty cellphone is sent.
            IUserBindService service = new UserBindService();
            var checkTask = service.CheckUserInfoInput(new UserInfoInputCheckRequest
            { 
                UserName = userName,
                Cellphone =  !ApplicationContext.Current.IsCNArea ? string.Empty : phone,
                Mail = mail
            });
            try
            {
                // Blocks the UI thread for up to 3 seconds. A faulted task throws
                // AggregateException here, which is swallowed so the state can be inspected below,
                // and a timeout just returns false.
                checkTask.Wait(3000);
            }
            catch (AggregateException)
            {
            }
            // The fault check must come before any use of Result, because reading Result on a
            // faulted task throws.
            if (checkTask.Exception!=null)
            {
                ScpMessageBox.Show(checkTask.Exception.Message, MessageBoxImage.Hand);
                return;
            }
            // Covers the timeout case, where Wait returned before the task finished, and
            // cancellation.
            if (!checkTask.IsCompleted || checkTask.IsCanceled)
            {
                ScpMessageBox.Show(ResponseCode.INTERNAL_ERROR.Msg, MessageBoxImage.Hand);
                return;
            }

            // Result is the REST response; a transport-level exception is reported before the body
            // is examined.
            if (checkTask.Result.ErrorException!=null)
            {
                ScpMessageBox.Show(checkTask.Result.ErrorException.Message, MessageBoxImage.Hand);
                return;
            }

            if (checkTask.Result.Data == null)
            {
                ScpMessageBox.Show(ResponseCode.INTERNAL_ERROR.Msg, MessageBoxImage.Hand);
                return;
            }

            // The response code is compared as a string with ResponseCode.SUCCESS, and any other
            // code is turned into text through ResponseCode.GetMsg.
            if (checkTask.Result.Data.Code!=ResponseCode.SUCCESS.ToString())
            {
                ScpMessageBox.Show(ResponseCode.GetMsg(checkTask.Result.Data.Code), MessageBoxImage.Hand);
                return;
            }
            #endregion

            // The request carries a freshly generated 8-digit password and the comma-joined job
            // competency ids. ProductCode is safe to read because the selected index was checked
            // above.
            var properties = System.Windows.Application.Current.Properties;
            var request = new EServiceUserRegisterRequest()
            {
                Cellphone = phone,
                Mail = mail,
                NickName = nickName,
                Password = GenerateInitialPassword(),
                Telephone = phone,
                UserName = userName,
                ServiceCode = serviceCode,
                EServiceUserName = properties["eServiceUserName"] as string,
                ProductCode = cbxProduct.SelectedValue.ToString(),
                ProductVersion = string.Empty,
                ProductCategory = cbxProduct.Text,
                JobCompetencyId = this.JobCompetencyShowId(),
                JobCompetencyOfInterestId = this.JobCompetencyOfInterestShowId()
            };

            // IDictionary.Add throws on an existing key, so the old entry is removed first;
            // repeated clicks on Next therefore replace the stored request instead of failing.
            if (properties.Contains("eServiceUserRegisterRequest"))
            {
                properties.Remove("eServiceUserRegisterRequest");
            }
            properties.Add("eServiceUserRegisterRequest", request);

            if (properties.Contains("isFirstRegister"))
            {
                properties.Remove("isFirstRegister");
            }
            // Only the presence of this key is set here; its value is an empty string.
            properties.Add("isFirstRegister", string.Empty);

            // Registration runs asynchronously, so this handler returns before the server answers;
            // the outcome is handled inside RegisterUser.
            RegisterUser(request);
        }

        /// <summary>
        /// Builds an 8-character string of decimal digits from a cryptographic random source, one
        /// byte at a time.
        /// </summary>
        private static string GenerateInitialPassword()
        {
            var sb = new StringBuilder(8);
            var buffer = new byte[1];
            using (var rng = new RNGCryptoServiceProvider())
            {
                // Loops until 8 digits are kept, because some bytes are thrown away.
                while (sb.Length < 8)
                {
                    rng.GetBytes(buffer);
                    // Bytes 250 to 255 are rejected so that the 250 kept values map evenly onto
                    // the digits 0 to 9, 25 each. For example, 137 gives '7', while 252 is
                    // discarded and another byte is drawn.
                    if (buffer[0] < 250)
                    {
                        sb.Append((char)('0' + buffer[0] % 10));
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Builds the step indicator when the page loads; the container's ActualWidth is only known
        /// after layout, which is why the width is computed here.
        /// </summary>
        private void CNavPage_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            var uiProgress = new ProgressDisplayControl();
            uiProgress.Width = this.progress.ActualWidth - 20;
            uiProgress.Height = 100;
            // Two steps are declared with step 1 current, while three labels are supplied for the
            // stages.
            uiProgress.StepCount = 2;
            uiProgress.CurrentStepNum = 1;
            uiProgress.ProgressStepCompletionTime = new List<string>()
            {
                this.TryFindResource("PerfectInformation") as string,
                this.TryFindResource("VerifyInformation") as string,
                this.TryFindResource("BindingSuccess") as string
            };
            this.progress.Children.Add(uiProgress);

            // 进度指示器
            uiProgress.LoadProgress();
        }

        /// <summary>
        /// btnBind 鼠标左键单击时发生
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnBind_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // UserBindRequired is a public delegate field; a handler must be assigned before this
            // button is used, since invoking a null delegate throws.
            UserBindRequired.Invoke(this, e);
        }

        /// <summary>
        /// 服务代码修改
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbxServiceCode_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Debounces the product lookup. If more than 2 seconds have passed since the previous
            // change, the lookup runs at once; otherwise the 2-second timer is re-armed. Example:
            // a change at t=0 after a long pause looks up immediately, a change at t=0.5 arms the
            // timer, and the timer fires at t=2.5 with the full text.
            DateTime curTime = DateTime.Now;

            if (((curTime - _lastInputTime).TotalSeconds)>2)
            {
                timer.Stop();
                GetProductInfos();                
            }
            else 
            {
                timer.Interval = TimeSpan.FromSeconds(2);
                timer.Start();            
            }
            // The timestamp is updated after the comparison, so the gap is always measured between
            // this change and the previous one; it starts at DateTime.MinValue, making the first
            // change an immediate lookup.
            _lastInputTime = curTime;
            
        }

        //检测时间计时器
        private void timer_Tick(object sender, EventArgs e)
        {          
            // DispatcherTimer ticks on the UI thread; stopping it makes each armed timer fire only
            // one lookup.
            GetProductInfos();
            timer.Stop();
        }


        #region 获取产品
        private void GetProductInfos()
        {
            // The text box is read through the dispatcher, so the method can be called from either
            // path of the debounce.
            this.Dispatcher.Invoke(new Action(() =>
            {
                var serviceCode = this.tbxServiceCode.Text;

                if (!string.IsNullOrWhiteSpace(serviceCode))
                {
                    // A blank code sends no request, so the combo keeps its current items until a
                    // non-blank code is looked up.
                    serviceCode = serviceCode.Trim();
                    ICustomerProductService _customerProductService = new CustomerProductService();
                    // The request runs asynchronously; GetProductInfosResponseHandler fills the
                    // combo on success and ProductRequestErrorHandler logs any failure.
                    new AsyncRequestExecuter<List<ProductInfo>>()
                        .ConfigureRequest(_customerProductService.GetProductInfos(serviceCode, ""))
                        .UseResponseHander(this.GetProductInfosResponseHandler)
                        .Error(ProductRequestErrorHandler)
                        .Execute();
                }
            }));
        }
        #endregion

        #region  注册

        private void RegisterUser(EServiceUserRegisterRequest eServiceUserRegisterRequest)
        {
            EnumUserType userType;
            Enum.TryParse<EnumUserType>(Application.Current.Properties["registerMode"].ToString(), out userType);

            // The spinner is owned by the page's window, so it is shown over that window while the
            // request runs.
            var spinner = new Spinner()
            {
                Owner = Window.GetWindow(this)
            };

            new AsyncRequestExecuter<UserBindResponse>()
                .UseSpinner(spinner)
                .ConfigureRequest(_userBindService.RegisterByEServiceUser(eServiceUserRegisterRequest))
                .UseResponseHander(o =>
                {             
                    // Any code other than SUCCESS shows its message on the UI thread and keeps the
                    // user on this page; success raises NextClicked, which needs a subscriber.
                    if (o.Code != ResponseCode.SUCCESS.ToString())
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            ScpMessageBox.Show(ResponseCode.GetMsg(o.Code), MessageBoxImage.Hand);
                        }));
                    }
                    else
                    {
                        NextClicked.Invoke(this, new EventArgs());
                    }
                })
                .Error(res =>
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        string errMsg;
                        // TryAnalysisGeneralError tries to produce a readable message from the
                        // response; if it cannot, the raw ErrorMessage is shown.
                        if (!ResponseErrorHelper.TryAnalysisGeneralError(res, out errMsg))
                        {
                            errMsg = res.ErrorMessage;
                        }
                        ScpMessageBox.Show(errMsg, MessageBoxImage.Hand);
                    }));
                })
                .Execute();
        }
        #endregion

        #region 岗位类型

        /// <summary>
        /// Fetches the job competency list with the current access token and language, then binds
        /// it to both competency combos.
        /// </summary>
        private void LoadJobCompetencyList()
        {
            IJobCompetencyService jobCompetencyService = new JobCompetencyService();

            new AsyncRequestExecuter<JobCompetencyResponse>()
                .ConfigureRequest(jobCompetencyService.GetJobCompetencyList(ApplicationContext.Current.AccessToken, ApplicationContext.Current.Language))
                .UseResponseHander(res =>
                {
                    // A null response, a non-"0" code or an empty list is only logged, leaving
                    // both combos unbound and both id strings empty at submit.
                    if (res == null)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get job competency list fail, response is empty.", new StackTrace().ToString());
                        return;
                    }

                    var code = res.Code;
                    // This service reports success as the string "0", not through
                    // ResponseCode.SUCCESS.
                    if (code != "0") // 说明获取失败，要么是网络问题，要么是服务器问题
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get job competency list fail, code is " + code, res.ErrMsg);
                        return;
                    }

                    // 增加复选框列表
                    _jobCompetencyList = new List<JobCompetencyInfo>(res.JobCompetencyInfoList ?? Enumerable.Empty<JobCompetencyInfo>());
                    //岗位感兴趣列表
                    _jobCompetencyOfInterestList = new List<JobCompetencyInfo>(res.JobCompetencyInfoList ?? Enumerable.Empty<JobCompetencyInfo>());

                    // Both lists are filled from the same response, each as its own List, so each
                    // combo has its own ItemsSource and tracks its picks through a different flag.
                    if (_jobCompetencyList == null || _jobCompetencyList.Count == 0)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get job competency list fail, job competency list is empty.", new StackTrace().ToString());
                        return;
                    }

                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        // comboBox绑定
                        cbxJobCompetency.ItemsSource = _jobCompetencyList;
                        cbxJobCompetency.SelectedValuePath = "CompetencyId";
                        // No item is shown as selected and the text is cleared; selection here
                        // toggles check flags rather than choosing a single value.
                        cbxJobCompetency.SelectedIndex = -1;
                        cbxJobCompetency.Text = "";

                        //岗位感兴趣绑定
                        cbxJobCompetencyOfInterest.ItemsSource = _jobCompetencyOfInterestList;
                        cbxJobCompetencyOfInterest.SelectedValuePath = "CompetencyId";
                        cbxJobCompetencyOfInterest.SelectedIndex = -1;
                        cbxJobCompetencyOfInterest.Text = "";
                    }));
                })
                .Error(response =>
                {
                    string errorMsg;
                    // The log detail gets the exception text, if any, followed by the raw response
                    // body, while the user sees only the shorter message.
                    var sb = new StringBuilder();
                    var error = response.ErrorException;
                    if (error != null)
                    {
                        sb.AppendLine(error.ToString());
                    }
                    sb.Append(response.Content);
                    if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMsg, this.TryFindResource("LoadJobCompetencyList") as string))
                    {
                        // Falls back to a fixed resource message when the response gives no
                        // general error.
                        errorMsg = this.TryFindResource("JobCompetencyListLoadFail") as string;
                    }
                    LogHelper.ExceptionLog(LOG_NAME, errorMsg, sb.ToString());
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        ScpMessageBox.Show(errorMsg, System.Windows.MessageBoxImage.Hand);
                    }));
                })
                .Execute();
        }
        //岗位类型集合
        private string JobCompetencyShowId()
        {
            // Returns the CompetencyId of each item whose IsCheck is set, joined by commas in list
            // order. For example, checked ids 3 and 5 give "3,5"; with nothing checked, or an
            // empty combo, the result is an empty string.
            string competencyId = string.Empty;

            if (this.cbxJobCompetency == null || this.cbxJobCompetency.Items == null || this.cbxJobCompetency.Items.Count == 0)
            {
                return competencyId;
            }
            StringBuilder id = new StringBuilder();
            foreach (JobCompetencyInfo info in this.cbxJobCompetency.Items)
            {
                if (info.IsCheck)
                {
                    // A comma goes in only once something is already in the builder, so there is
                    // no leading separator.
                    if (!string.IsNullOrWhiteSpace(id.ToString()))
                    {
                        id.Append(",");
                    }
                    id.Append(info.CompetencyId);
                }
            }
            competencyId = id.ToString();
            return competencyId;
        }
        //岗位感兴趣的集合
        private string JobCompetencyOfInterestShowId()
        {
            // Same as JobCompetencyShowId, but it reads the JobCompetencyOfInterestIsCheck flag of
            // the second combo.
            string competencyId = string.Empty;

            if (this.cbxJobCompetencyOfInterest == null || this.cbxJobCompetencyOfInterest.Items == null || this.cbxJobCompetencyOfInterest.Items.Count == 0)
            {
                return competencyId;
            }
            StringBuilder id = new StringBuilder();
            foreach (JobCompetencyInfo info in this.cbxJobCompetencyOfInterest.Items)
            {
                if (info.JobCompetencyOfInterestIsCheck)
                {
                    if (!string.IsNullOrWhiteSpace(id.ToString()))
                    {
                        id.Append(",");
                    }
                    id.Append(info.CompetencyId);
                }
            }
            competencyId = id.ToString();
            return competencyId;
        }
        /// <summary>
        /// Clicking an item's checkbox changes its flag, so the combo text is rebuilt to match.
        /// </summary>
        private void cbxJobCompetencyCheckBox_Click(object sender, RoutedEventArgs e)
        {
            JobCompetencyShowDisplayName();
        }

        //显示岗位类型符号名称
        private void JobCompetencyShowDisplayName()
        {
            // Rebuilds the combo text as the comma-joined DisplayName of every item whose IsCheck
            // is set, so the closed combo shows all picks.
            if (this.cbxJobCompetency == null)
            {
                this.cbxJobCompetency.Text = "";
                return;
            }
            StringBuilder sName = new StringBuilder();
            foreach (JobCompetencyInfo info in this.cbxJobCompetency.Items)
            {
                if (info.IsCheck)
                {
                    if (!string.IsNullOrWhiteSpace(sName.ToString()))
                    {
                        sName.Append(",");
                    }
                    sName.Append(info.DisplayName);
                }
            }
            this.cbxJobCompetency.Text = sName.ToString();
        }
        private void cbxJobCompetency_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cbxJobCompetencySelect = (ComboBox)sender;
            // Index -1 happens when the selection is cleared, including by the ItemsSource reset
            // below, so nothing is toggled and only the text is refreshed.
            if (cbxJobCompetencySelect.SelectedIndex == -1)
            {
                // Deferred so the text is set after the combo finishes its own selection handling,
                // which would otherwise overwrite it.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    JobCompetencyShowDisplayName();
                }));
                return;
            }
            // SelectedIndex indexes _jobCompetencyList directly because that list is the
            // ItemsSource; selecting an item flips its IsCheck, so choosing it again unchecks it.
            _jobCompetencyList[cbxJobCompetencySelect.SelectedIndex].IsCheck = !_jobCompetencyList[cbxJobCompetencySelect.SelectedIndex].IsCheck;

            // 绑定数据
            cbxJobCompetency.ItemsSource = null;
            // Resetting ItemsSource to null and back redraws the item templates with the new flag
            // and clears the selection, so picking the same item again raises SelectionChanged
            // again.
            cbxJobCompetency.ItemsSource = _jobCompetencyList;
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                JobCompetencyShowDisplayName();
            }));
        }
        /// <summary>
        /// Same as cbxJobCompetencyCheckBox_Click, but for the combo of jobs of interest.
        /// </summary>
        private void cbxJobCompetencyOfInterestCheckBox_Click(object sender, RoutedEventArgs e)
        {
            JobCompetencyOfInterestShowDisplayName();
        }

        //显示感兴趣岗位名称
        private void JobCompetencyOfInterestShowDisplayName()
        {
            // Mirrors JobCompetencyShowDisplayName, using JobCompetencyOfInterestIsCheck.
            if (this.cbxJobCompetencyOfInterest == null)
            {
                this.cbxJobCompetencyOfInterest.Text = "";
                return;
            }
            StringBuilder sName = new StringBuilder();
            foreach (JobCompetencyInfo info in this.cbxJobCompetencyOfInterest.Items)
            {
                if (info.JobCompetencyOfInterestIsCheck)
                {
                    if (!string.IsNullOrWhiteSpace(sName.ToString()))
                    {
                        sName.Append(",");
                    }
                    sName.Append(info.DisplayName);
                }
            }
            this.cbxJobCompetencyOfInterest.Text = sName.ToString();
        }
        private void cbxJobCompetencyOfInterest_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cbxJobCompetencyOfInterestSelect = (ComboBox)sender;
            if (cbxJobCompetencyOfInterestSelect.SelectedIndex == -1)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    JobCompetencyOfInterestShowDisplayName();
                }));
                return;
            }
            // Toggles the interest flag of the picked item, indexed through
            // _jobCompetencyOfInterestList, the combo's ItemsSource.
            _jobCompetencyOfInterestList[cbxJobCompetencyOfInterestSelect.SelectedIndex].JobCompetencyOfInterestIsCheck = !_jobCompetencyOfInterestList[cbxJobCompetencyOfInterestSelect.SelectedIndex].JobCompetencyOfInterestIsCheck;

            // 绑定数据
            cbxJobCompetencyOfInterest.ItemsSource = null;
            // Rebinding redraws the items and clears the selection, the same as for
            // cbxJobCompetency.
            cbxJobCompetencyOfInterest.ItemsSource = _jobCompetencyOfInterestList;
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                JobCompetencyOfInterestShowDisplayName();
            }));
        }
        #endregion
        
        #region Fields

        /// <summary>
        /// Raised by btnBind_MouseLeftButtonUp; as a plain field, the owner assigns it directly and
        /// it stays null until then.
        /// </summary>
        public EventHandler<EventArgs> UserBindRequired;

        /// <summary>
        /// 最后输入时间
        /// </summary>
        private DateTime _lastInputTime;

        /// <summary>
        /// 服务代码输入延时查询定时器
        /// </summary>
        private DispatcherTimer timer=new DispatcherTimer();

        /// <summary>
        /// Assigned in the constructor and used only by RegisterUser.
        /// </summary>
        private IUserBindService _userBindService;

        /// <summary>
        /// Tag passed to LogHelper for the job competency log entries.
        /// </summary>
        private const string LOG_NAME = "EServiceBaseInfomationPage";

        //岗位类型集合
        private List<JobCompetencyInfo> _jobCompetencyList;

        //岗位感兴趣集合        
        private List<JobCompetencyInfo> _jobCompetencyOfInterestList;
        #endregion

       
       
    }
}
