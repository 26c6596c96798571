/*
 * Builds the profile page in its constructor from the current ApplicationContext. The login state,
 * language, service region (CN, TW or other), contract state and product decide which controls are
 * shown and which labels are set. Several requests run asynchronously, and their callbacks update
 * controls through the page Dispatcher. These cover personal info, issue and announcement counts,
 * agent issue usage, the dynamic entrance flag and user roles. Expiry and agent-usage warnings
 * collect in _horseRaceLampOutMessageList and scroll when there is more than one.
 * Experience-period reminders appear at most once per remaining-day bucket, recorded through a
 * check-then-save pair keyed by user, service code, product and bucket number.
 */
#region 引用
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;
using System.Windows.Media.Imaging;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Common;
using LANTAVO.Desktop.Domain;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.Core.Services.File;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.RestfulService.Evaluation;
using LANTAVO.Desktop.RestfulService.Announcement;
using LANTAVO.Desktop.Domain.Model;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Authentication;
using LANTAVO.Desktop.RestfulService.Authentication.Implement;
using LANTAVO.Desktop.RestfulService.Account.Implement;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Desktop.RestfulService.KnowledgeBase.Implement;
using System.Windows.Media.Animation;
using System.Text;
using LANTAVO.Desktop.WPF.Utility;
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.Core;
using System.Security.Cryptography;
#endregion

namespace LANTAVO.Desktop.Module.Profile
{
    /// <summary>
    /// ProfilePage.xaml 的交互逻辑
    /// </summary>
    public partial class ProfilePage : System.Windows.Controls.Page
    {
        #region 私有变量

        private string _userId = "";
        private string _role = "";
        private string _accessToken = "";
        private string _userName = "";
        private string _product = "";
        private string _serviceRegion = "";
        BitmapImage borderImage = new BitmapImage(new Uri("pack://application:,,,/LANTAVO.Desktop.Resource;component/Images/button_selected_big.png", UriKind.RelativeOrAbsolute));
        bool isContact = true;
        KnowledgeSearchCore knowledgeSearchCore = new KnowledgeSearchCore();
        UserInfoParameter userInfoParameter = new UserInfoParameter();
        private Storyboard _storyboard_imgs = new Storyboard();
        private DoubleAnimationUsingKeyFrames _horseRaceLampAnimation = new DoubleAnimationUsingKeyFrames();
        private List<AnnouncementInfo> _horseRaceLampAnnList = new List<AnnouncementInfo>();
        /// <summary>
        /// Holds the expiry and agent-usage texts. The agent callback clears and refills it, and
        /// more than one entry switches the warning area from the static panel to the scrolling
        /// one.
        /// </summary>
        private List<string> _horseRaceLampOutMessageList = new List<string>();
        private Storyboard _outboard_imgs = new Storyboard();
        private DoubleAnimationUsingKeyFrames _outMessageAnimation = new DoubleAnimationUsingKeyFrames();
        private List<Ad> adList = new List<Ad>();
        private double _adGroupSize = 3;
        private int _adGroupIndex = -1;
        #endregion

        #region 方法
        public ProfilePage()
        {
            // Must run first, because every named control used below (imgChooseServiceRegion,
            // txtUserName and so on) is null until the XAML is loaded.
            InitializeComponent();
            // **初始化变量**
            _esCloudDateTimeSrv = EsCloudDateTimeService.Instence();
            _issueService = new IssueService();
            _announcementService = new AnnouncementService();
            _evaluationService = new EvaluationService();
            _scpUserLogoutService = new SCPUserLogoutService();
            _userService = new UserService();
            _customerService = new CustomerService();
            _kbService = new KnowledgeBaseService();

            ApplicationContext context = ApplicationContext.Current;

            // These copies of the context values are what every later request and branch in this
            // page reads, so they must be set before any of them runs.
            _userId = context.UserId;
            _serviceRegion = context.ServiceRegion;
            _accessToken = context.AccessToken;
            _isMisUser = false;
            // Personal info is requested only for a non-blank user id; an anonymous page never
            // issues that call.
            if (!string.IsNullOrWhiteSpace(_userId))
            {
                GetCustomerUserPersonalInfoAsync();
            }
            // A missing UserBasicInfo still calls SetUserName, with an empty string, so the name
            // field is always given a value.
            UserBasicInfo userBasicInfo = context.UserBasicInfo;
            if (userBasicInfo != null)
            {
                SetUserName(userBasicInfo.NickName);
            }
            else
            {
                SetUserName(string.Empty);
            }
            // For an anonymous user the page shows the region chooser and hides the welcome text.
            // The displayed region comes from the saved config when it is not blank, otherwise
            // from the context. The resource key is "ServiceRegionDisplayName_" plus the region
            // code, and a missing key leaves the text null.
            if (string.IsNullOrEmpty(_userId))
            {
                imgChooseServiceRegion.Visibility = txtServiceRegion.Visibility = txtUnLogin.Visibility = Visibility.Visible;
                txtWelecome.Visibility = txtUserName.Visibility = Visibility.Hidden;
                ServiceRegionConfig serviceRegionConfig = ServiceRegionConfigSrv.Read();
                string serviceRegion = string.IsNullOrWhiteSpace(serviceRegionConfig.ServiceRegion) ? context.ServiceRegion : serviceRegionConfig.ServiceRegion;
                txtServiceRegion.Text = this.TryFindResource("ServiceRegionDisplayName_" + serviceRegion) as string;
            }
            else
            {
                imgChooseServiceRegion.Visibility = txtServiceRegion.Visibility = txtUnLogin.Visibility = Visibility.Hidden;
                txtWelecome.Visibility = txtUserName.Visibility = Visibility.Visible;
            }
            // Any non-blank language other than zh-CN and zh-TW hides the welcome word and caps
            // the name at 400 pixels.
            if (!string.IsNullOrWhiteSpace(context.Language) && (!"zh-CN".Equals(context.Language)) && (!"zh-TW".Equals(context.Language)))
            {
                txtUserName.MaxWidth = 400;
                txtWelecome.Visibility = Visibility.Hidden;
            }
            // Only zh-TW gets the TW service-rights image; zh-CN, every other language and a blank
            // language all use the CN image.
            if (!string.IsNullOrWhiteSpace(context.Language) && ("zh-TW".Equals(context.Language)))
            {
                imgServiceRights.Source = new BitmapImage(new Uri("/LANTAVO.Desktop.Resource;component/Images/profile_serviceRights_TW.png", UriKind.Relative));
            }
            else
            {
                imgServiceRights.Source = new BitmapImage(new Uri("/LANTAVO.Desktop.Resource;component/Images/profile_serviceRights_CN.png", UriKind.Relative));
            }
            GetProcessingIssueCountAsync();

            #region 线上事务

            #region 右侧部分

            isContact = true;

            CustomerBasicInfo customerBasicInfo = context.CustomerBasicInfo;

            // Anonymous users see only the "NotLogin" label on the right side; the staff name,
            // expiry texts, warning panel and service rights are hidden.
            if (string.IsNullOrWhiteSpace(_userId))
            {
                txtOutOfDateSoon.Visibility = Visibility.Hidden;
                txtDate.Visibility = Visibility.Hidden;
                lblCustomerServiceName.Visibility = Visibility.Hidden;
                txtCustomerServiceName.Visibility = Visibility.Hidden;
                lblNotLogin.Visibility = Visibility.Visible;
                lblNotLogin.Text = this.TryFindResource("NotLogin") as string;
                outOfMessageStackPanel.Visibility = Visibility.Hidden;
                borServiceRights.Visibility = Visibility.Hidden;
            }
            else if (customerBasicInfo != null)
            {
                ProductInfo productInfo = customerBasicInfo.ProductInfo;
                string custatomerServiceName = customerBasicInfo.ServiceStaffName;
                string OutOfDate = "";

                //OutOfDate
                if (!string.IsNullOrWhiteSpace(custatomerServiceName))
                {
                    string exprityDate = customerBasicInfo.ExprityDate;
                    // Convert.ToDateTime throws on a string it cannot parse, so ExprityDate must
                    // be a valid date text here.
                    DateTime time = Convert.ToDateTime(exprityDate);
                    DateTime curTime = _esCloudDateTimeSrv.Now;
                    TimeSpan ts = time - curTime;
                    // TimeSpan.Days truncates toward zero, so 2 days 5 hours gives 2 and minus 10
                    // hours gives 0. A day of 0 therefore covers anything less than one day before
                    // or after expiry.
                    int day = ts.Days;
                    // The warning applies only in the CN area and only within 30 days. Later
                    // dates, or other areas, take the else branch with the working-hours texts.
                    if (day <= 30 && context.IsCNArea)
                    {

                        txtOutOfDateSoon.Visibility = Visibility.Visible;
                        OutOfDate = this.TryFindResource("DueDate") as string;
                        // Negative days mean at least one full day past expiry and show
                        // "OutOfDate" with the date appended to txtDate. Day 0 is split by hours,
                        // and positive days show a countdown.
                        if (day <= 0)
                        {
                            if (day == 0)
                            {
                                // Within day 0, ts.Hours lies between -23 and 23.
                                if (ts.Hours + 24 < 0)
                                {
                                    txtOutOfDateSoon.Text = this.TryFindResource("OutOfDate") as string;
                                    txtDate.Text = txtDate.Text + exprityDate;
                                    txtOutOfDateSoon.ToolTip = txtDate.Text;
                                }
                                else if (ts.Hours < 0)
                                {
                                    // Expired less than a day ago: ts.Hours is negative, and
                                    // adding 24 gives the text's number. For example, 5 hours past
                                    // expiry gives Hours -5 and shows 19.
                                    txtOutOfDateSoon.Text = (ts.Hours + 24).ToString() + this.TryFindResource("OutOfDateSoon1");
                                }
                                else
                                {
                                    // Zero or positive hours within day 0 always shows the count
                                    // 1.
                                    txtOutOfDateSoon.Text = "1" + this.TryFindResource("OutOfDateSoon");
                                }
                            }
                            else
                            {
                                txtOutOfDateSoon.Text = this.TryFindResource("OutOfDate") as string;
                                txtDate.Text = txtDate.Text + exprityDate;
                                txtOutOfDateSoon.ToolTip = txtDate.Text;
                            }
                        }
                        else
                        {
                            // The shown count is day + 1, rounding the partial day up. For
                            // example, 5 days 3 hours left gives Days 5 and shows 6.
                            txtOutOfDateSoon.Text = (day + 1).ToString() + this.TryFindResource("OutOfDateSoon");
                        }
                        // A non-blank Sale is trimmed and wrapped in parentheses, for example
                        // "(X)"; a blank one adds nothing.
                        string sale = string.IsNullOrWhiteSpace(customerBasicInfo.Sale.Trim()) ? "" : "(" + customerBasicInfo.Sale.Trim() + ")";
                        // This replaces the "DueDate" text set above. The marquee message joins
                        // three resources, the expiry date as yyyy-MM-dd and the sale text.
                        OutOfDate = (this.TryFindResource("OutOfDateSoon2") as string) + time.ToString("yyyy-MM-dd") + (this.TryFindResource("OutOfDateSoon3")) + sale + (this.TryFindResource("OutOfDateSoon4"));
                        txtCustomerServiceName.Text = custatomerServiceName;
                        lblCustomerServiceName.Visibility = Visibility.Visible;
                        txtCustomerServiceName.Visibility = Visibility.Visible;
                        txtCustomerServiceName.ToolTip = this.TryFindResource("Contactcustomerservice") as string;
                        lblCustomerServiceName.ToolTip = this.TryFindResource("Contactcustomerservice") as string;

                        txtCustomerServiceName.Cursor = Cursors.Hand;
                        // While the expiry warning is shown, the working-hours texts are hidden in
                        // favour of the staff name.
                        txtWorkTime.Visibility = Visibility.Hidden;
                        txtDay.Visibility = Visibility.Hidden;
                        txtTime.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        txtOutOfDateSoon.Visibility = Visibility.Hidden;
                        txtDate.Visibility = Visibility.Hidden;
                        outOfMessageStackPanel.Visibility = Visibility.Hidden;
                        txtCustomerServiceName.Text = custatomerServiceName;
                        lblCustomerServiceName.Visibility = Visibility.Visible;
                        txtCustomerServiceName.Visibility = Visibility.Visible;
                        txtCustomerServiceName.ToolTip = this.TryFindResource("Contactcustomerservice") as string;
                        lblCustomerServiceName.ToolTip = this.TryFindResource("Contactcustomerservice") as string;

                        txtCustomerServiceName.Cursor = Cursors.Hand;
                        isShowStaff = true;
                        lblNotLogin.Visibility = Visibility.Hidden;
                        txtWorkTime.Visibility = Visibility.Visible;
                        txtDay.Visibility = Visibility.Visible;
                        txtTime.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    txtOutOfDateSoon.Visibility = Visibility.Hidden;
                    txtDate.Visibility = Visibility.Hidden;
                    lblCustomerServiceName.Visibility = Visibility.Visible;
                    txtCustomerServiceName.Visibility = Visibility.Visible;
                    txtCustomerServiceName.Text = this.TryFindResource("CustomerServiceTeam") as string;
                    lblNotLogin.Visibility = Visibility.Hidden;
                    lblNotLogin.Text = this.TryFindResource("NotLogin") as string;
                }

                if (productInfo != null)
                {
                    // _product starts as the current product code and may be replaced below if a
                    // switch succeeds.
                    _product = productInfo.ProductCode;

                    // Cleared first so that only the value set by CheckNorvazaContact for this
                    // product can trigger the switch below.
                    newProductInfo = null;
                    CheckNorvazaContact(_product);
                    if (newProductInfo != null)
                    {
                        // The switch is applied only when both the basic-info request and saving
                        // the new default succeed. Then the local object and the context both get
                        // newProductInfo.
                        if (GetCustomerBasicInfo(_accessToken, _userId, newProductInfo.ProductCode))
                        {
                            if (SaveDefaultProductInfo(_userId, newProductInfo.ProductCode))
                            {
                                customerBasicInfo.ProductInfo = context.CustomerBasicInfo.ProductInfo = newProductInfo;
                                _product = newProductInfo.ProductCode;
                                // productInfo still refers to the object read before the switch,
                                // so the message names the old category first and the new one
                                // second.
                                ScpMessageBox.Show(this.TryFindResource("ExpiredMessage04") as string + " " + productInfo.ProductCategory + " " + this.TryFindResource("ExpiredMessage05") + " " + newProductInfo.ProductCategory, MessageBoxImage.Asterisk);
                            }
                        }
                    }
                    bgIssueSubmit.Visibility = Visibility.Visible;

                    // These calls use _product, which is the new code if the switch above
                    // succeeded.
                    GetProductSetting();
                    CheckCustomerServiceVisible(_userId, _accessToken, _product, _serviceRegion);

                    // Both warning panels start hidden. Only the agent callback or the else-if
                    // branch below makes one of them visible again.
                    outOfMessageStackPanel.Visibility = Visibility.Hidden;
                    outOfDateStackPanel.Visibility = Visibility.Hidden;
                    if (productInfo != null)
                    {
                        // The agent check and the service-rights call use the local productInfo,
                        // read before any switch above. Agent usage arrives later in a callback.
                        if (IssueAgentHelper.CheckAgent(customerBasicInfo.CustomerServiceCode, productInfo.ProductCode, _accessToken))
                        {
                            IssueAgentHelper.GetAgentSubmitIssue(customerBasicInfo.CustomerServiceCode, productInfo.ProductCode, _accessToken, (agentIssue) =>
                            {
                                Decimal useIssue = 0, createCount = 0, useRate = 0;
                                // A null usage result returns at once and leaves both warning
                                // panels hidden, including any pending expiry text.
                                if (agentIssue == null)
                                {
                                    return;
                                }
                                // The list is rebuilt on every callback, so stale warnings from an
                                // earlier call are dropped before new ones are added.
                                _horseRaceLampOutMessageList.Clear();
                                StringBuilder str = new StringBuilder();
                                // With UsedCount of zero or less nothing is queued. In the agent
                                // path even a non-empty OutOfDate then stays hidden.
                                if (agentIssue.UsedCount > 0)
                                {
                                    useIssue = agentIssue.UsedCount;
                                    createCount = agentIssue.AgentLimitIssueCount;
                                    // A zero AgentLimitIssueCount gives 0, as decimal division by
                                    // zero throws. For example, 4 used of a limit of 5
                                    // gives 80, which selects OutOfAgent80.
                                    useRate = createCount != 0 ? (useIssue / createCount) * 100 : 0;
                                    // Dispatcher.Invoke runs the block on the page's UI thread,
                                    // which owns the panels and text blocks it changes.
                                    this.Dispatcher.Invoke(new Action(() =>
                                    {
                                        string outOfMessageAgent = "";
                                        // Usage rate bands: 100 or more, 80 to 100, and 50 to 80.
                                        // For example, 3 used of 5 gives 60 and selects
                                        // OutOfAgent50, while 1 of 5 gives 20 and adds no agent
                                        // message.
                                        if (useIssue > 0 && useRate >= 50)
                                        {
                                            if (useRate >= 100)
                                            {
                                                outOfMessageAgent = this.TryFindResource("OutOfAgent100") as string;
                                            }
                                            else if (useRate >= 80)
                                            {
                                                outOfMessageAgent = this.TryFindResource("OutOfAgent80") as string;
                                            }
                                            else if (useRate >= 50)
                                            {
                                                outOfMessageAgent = this.TryFindResource("OutOfAgent50") as string;
                                            }
                                        }
                                        if (!string.IsNullOrEmpty(OutOfDate))
                                        {
                                            _horseRaceLampOutMessageList.Add(OutOfDate);
                                        }
                                        if (!string.IsNullOrEmpty(outOfMessageAgent))
                                        {
                                            _horseRaceLampOutMessageList.Add(outOfMessageAgent);
                                        }
                                        // Two messages, expiry and agent usage, start the
                                        // scrolling panel through InitOutDateMessage. With one
                                        // message the static panel shows it, and with none both
                                        // panels stay hidden.
                                        if (_horseRaceLampOutMessageList.Count > 1)
                                        {
                                            outOfMessageStackPanel.Visibility = Visibility.Visible;
                                            InitOutDateMessage();
                                        }
                                        else
                                        {
                                            if (!string.IsNullOrEmpty(OutOfDate))
                                            {
                                                outOfDateStackPanel.Visibility = Visibility.Visible;
                                                txtOutOfDate.Text = OutOfDate;
                                            }
                                            // With exactly one entry only one of these two
                                            // conditions holds, so txtOutOfDate shows that single
                                            // message.
                                            if (!string.IsNullOrEmpty(outOfMessageAgent))
                                            {
                                                outOfDateStackPanel.Visibility = Visibility.Visible;
                                                txtOutOfDate.Text = outOfMessageAgent;
                                            }
                                        }
                                    }));
                                }
                            });
                        }
                        else if (!string.IsNullOrEmpty(OutOfDate))
                        {
                            outOfDateStackPanel.Visibility = Visibility.Visible;
                            txtOutOfDate.Text = OutOfDate;
                        }

                        CheckServiceRights(customerBasicInfo.CustomerServiceCode, productInfo.ProductCode);
                    }
                }
                else
                {
                    bgTextService.Visibility = Visibility.Hidden;
                    bgSmartService.Visibility = Visibility.Hidden;
                    borServiceRights.Visibility = Visibility.Hidden;//if the product is null, then hide the service right
                }
                // 判断是否为 体验账号
                if (!context.IsCNArea && customerBasicInfo.IsExperience)
                {
                    ShowExperienceDay();
                }
            }
            else
            {
                txtOutOfDateSoon.Visibility = Visibility.Hidden;
                txtDate.Visibility = Visibility.Hidden;
                outOfMessageStackPanel.Visibility = Visibility.Hidden;
                outOfDateStackPanel.Visibility = Visibility.Hidden;
                lblCustomerServiceName.Visibility = Visibility.Hidden;
                txtCustomerServiceName.Visibility = Visibility.Hidden;
                lblNotLogin.Visibility = Visibility.Visible;
                borServiceRights.Visibility = Visibility.Hidden;  //hide the service right location
                lblNotLogin.Text = this.TryFindResource("NotLogin") as string;
            }
            // The count shows 0 until the announcement request below replaces it.
            txtAnnouncementCount.Text = "0 " + this.TryFindResource("AnnouncementCount2");
            GetProcessingAnnouncementCount();
            InitHorseRaceLampAnn();
            InitAdAnns();
            // When no image is to be loaded the main view is initialised. Otherwise a non-empty
            // imageUrl is loaded at 227 by 285 through LoadImageByMemory, and an empty one falls
            // back to the bundled 200 by 200 image.
            if (!isLoadImage)
            {
                InitLantavoMain();
            }
            else
            {
                //Logo图片
                if (imageUrl!="")
                {
                    this.StaticSign.Width = 227;
                    this.StaticSign.Height = 285;
                    this.StaticSign.Margin = new Thickness(80, 58, 586, 136);
                    LoadUIImageHelper.LoadImageByMemory(StaticSign, imageUrl, this.Dispatcher, LOG_NAME);
                }
                else
                {
                    this.StaticSign.Width = 200;
                    this.StaticSign.Height = 200;
                    this.StaticSign.Margin = new Thickness(107, 58, 586, 156);
                    this.StaticSign.Source = new BitmapImage(new Uri("/LANTAVO.Desktop.Resource;component/Images/profile_view.png", UriKind.Relative));
                }
            }
            // These default widths hold for the CN area; outside it they are narrowed to 290 and
            // widened to 600 below.
            gridcol.Width = new GridLength(350, GridUnitType.Pixel);
            sv1.Width = 500;
            if (!context.IsCNArea)
            {
                List<string> statelist = ContractStateList;
                List<string> productlist = ProductCodeList;
                // Outside the CN area, a missing customerBasicInfo or ProductInfo is treated as
                // out of contract with plain issue submission.
                if (customerBasicInfo != null && statelist.Contains(customerBasicInfo.ContractState))
                {
                    tbIssueSubmit.Text = this.TryFindResource("IssueSubmit") as string;
                    bgIssueSubmit.ToolTip = this.TryFindResource("IssueSubmit") as string;
                    _isCallMe = false;
                    _isInContract = true;
                }
                else
                {
                    _isInContract = false;
                    // Out of contract, the product code is upper-cased before the lookup, so "abc"
                    // matches an "ABC" entry. Only a listed product switches the button to
                    // "CallMe" and sets _isCallMe.
                    if (customerBasicInfo == null || customerBasicInfo.ProductInfo == null || !productlist.Contains(customerBasicInfo.ProductInfo.ProductCode.ToUpper()))
                    {
                        tbIssueSubmit.Text = this.TryFindResource("IssueSubmit") as string;
                        bgIssueSubmit.ToolTip = this.TryFindResource("IssueSubmit") as string;
                        _isCallMe = false;
                    }
                    else
                    {
                        tbIssueSubmit.Text = this.TryFindResource("CallMe") as string;
                        bgIssueSubmit.ToolTip = this.TryFindResource("CallMe") as string;
                        _isCallMe = true;
                    }
                }
                gridcol.Width = new GridLength(290, GridUnitType.Pixel);
                sv1.Width = 600;
            }
            // The shopping mall entry stays only in the CN and TW areas.
            if (!context.IsCNArea && !context.IsTWArea)
            {
                bgShoppingMall.Visibility = Visibility.Hidden;
            }
            //digiKnow
            if (context.IsTWArea && context.IsLogin)
            {
                bgDigiKnow.Visibility = Visibility.Visible;
                GetKcDynamicEntranceShow();
                GetVoteActivity();

                GetRobotAw();
            }
            else
            {
                DynamicSign.Visibility = Visibility.Hidden;
                StaticSign.Visibility = Visibility.Visible;
                bgDigiKnow.Visibility = Visibility.Hidden;
            }
            // A user id and an access token are both required. For a logged-in CN-area user this
            // call is made a second time below, so two role requests go out.
            if (_userId != "" && _userId != null && _accessToken != "" && _accessToken != null)
            {
                GetCustomerUserInfo();
            }


            //（未考试隐藏血条和血量）
            imgIssueScoreCount.Visibility = Visibility.Hidden;
            // The score image and count start hidden; only the non-CN, non-TW branch below shows
            // them.
            txtIssueScoreCount.Visibility = Visibility.Hidden;
            #endregion

            #region 中间部分

            if (context.IsCNArea)
            {
                // 本来应该没有"留言或意见反馈"的，结果做成简体第三方出现了，暴力隐藏之！
                btnLeaveMessage.Visibility = Visibility.Hidden;

                // In the CN area the two file-update buttons are always hidden.
                btnUpdateSystemFile.Visibility = System.Windows.Visibility.Hidden;
                btnUpdateAuthFile.Visibility = System.Windows.Visibility.Hidden;
                //点击任务书查看
                if (_userId != "" && _userId != null && _accessToken != "" && _accessToken != null)
                {
                    GetCustomerUserInfo();
                    imgCaldatroView.Visibility = System.Windows.Visibility.Visible;
                    txtCaldatroView.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    imgCaldatroView.Visibility = System.Windows.Visibility.Hidden;
                    txtCaldatroView.Visibility = System.Windows.Visibility.Hidden;
                }
                // In the CN area the DigiAsk entry follows IsLogin only.
                if (context.IsLogin)
                {
                    bgDigiAsk.Visibility = Visibility.Visible;
                }
                else
                {
                    bgDigiAsk.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                //点击任务书查看
                imgCaldatroView.Visibility = System.Windows.Visibility.Hidden;
                txtCaldatroView.Visibility = System.Windows.Visibility.Hidden;

                // Outside both CN and TW the score image and count become visible, and service
                // rights are hidden for every non-CN area.
                if (!context.IsTWArea)
                {
                    //（已考试显示血药 和 血量）
                    imgIssueScoreCount.Visibility = Visibility.Visible;
                    txtIssueScoreCount.Visibility = Visibility.Visible;
                }
                borServiceRights.Visibility = Visibility.Hidden;
            }
            // Compares the set Width values, not rendered widths. An unset sv2.Width is NaN, the
            // comparison is then false, and the scroll button stays hidden.
            if (sv2.Width > sv1.Width)
            {
                bgLeftScroll.Visibility = Visibility.Visible;
                // When the content is wider, sv1 starts scrolled fully right and the left-scroll
                // button lets the user move back.
                sv1.ScrollToRightEnd();
            }
            else
            {
                bgLeftScroll.Visibility = Visibility.Hidden;
            }

            #endregion
            #endregion
            // Runs last, after the login and region branches have set the region controls'
            // visibility.
            LoadServiceRegionList();
        }

        /// <summary>
        /// 获取用户信息
        /// </summary>
        private void GetCustomerUserInfo()
        {
            #region Header
            bool isSuccess = false;
            // Log prefix of the form "userId:<id> GetCustomerUserInfo"; the handlers append the
            // outcome before writing it.
            StringBuilder sbContent = new StringBuilder();
            sbContent.Append("userId:");
            sbContent.Append(_userId);
            sbContent.Append(" GetCustomerUserInfo");
            #endregion

            #region 准备工作
            IUserService userService = new UserService();
            #endregion

            // The executor calls the response handler on success and the Error handler on failure,
            // then the empty finally handler; Execute starts the request.
            new AsyncRequestExecuter<List<CustomerUserInfo>>()
            .ConfigureRequest(userService.GetCustomerUserInfoByUserId(_accessToken, _userId))
            .UseResponseHander(res =>
            {
                // A null or empty list is logged with the current stack trace, and _role keeps its
                // previous value.
                if (res == null || res.Count == 0)
                {
                    sbContent.Append(" fail, response is empty.");
                    LogHelper.ExceptionLog(LOG_NAME, sbContent.ToString(), new StackTrace().ToString());
                    return;
                }
                isSuccess = true;
                // _role is overwritten for each entry. It stops at the first "superUser" or "mis",
                // otherwise it ends as the last RoleId. For example, [a, superUser, mis] leaves
                // superUser, and [a, b] leaves b.
                foreach (CustomerUserInfo c in res)
                {
                    string roleId = c.RoleId;
                    _role = roleId;
                    if ("superUser" == roleId)
                    {
                        break;
                    }
                    else if ("mis" == roleId)
                    {
                        return;
                    }
                }
            })
            .Error(response =>
            {
                // The log text joins the exception (when present) and the raw response content,
                // under the same prefix with " error." appended.
                StringBuilder sbErrorMessage = new StringBuilder();
                Exception ex = response.ErrorException;
                if (ex != null)
                {
                    sbErrorMessage.AppendLine(ex.ToString());
                }
                sbErrorMessage.Append(response.Content);
                sbContent.Append(" error.");
                LogHelper.ExceptionLog(LOG_NAME, sbContent.ToString(), sbErrorMessage.ToString());
            })
            .SetFinallyHandler(() =>
            {
            })
            .Execute();
        }

        private void GetKcDynamicEntranceShow()
        {
            ApplicationContext context = ApplicationContext.Current;
            // Once kcDynamicTask holds an executor, later calls return at once, so the entrance
            // request is not started a second time for this page.
            if (kcDynamicTask != null)
            {
                return;
            }
            kcDynamicTask = new AsyncRequestExecuter<ResponseBase>()
                .ConfigureRequest(_kbService.GetKcDynamicEntranceShow(_accessToken, ApplicationContext.Current.Sid.ToString()))
                .UseResponseHander(res =>
                {
                    // The result is applied through BeginInvoke, so the sign switch runs later on
                    // the UI thread without blocking the callback.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (res == null)
                        {
                            LogHelper.ExceptionLog(LOG_NAME, " get kc dynamic entrance show info fail, response is empty.", new StackTrace().ToString());
                            DynamicSign.Visibility = Visibility.Hidden;
                            StaticSign.Visibility = Visibility.Visible;
                            return;
                        }
                        // Both values are compared with case-sensitive string equality. Only Code
                        // "0" with Data "true" shows the dynamic sign; anything else, such as
                        // "True", keeps the static one.
                        if ("0".Equals(res.Code) && "true".Equals(res.Data))
                        {
                            DynamicSign.Visibility = Visibility.Visible;
                            StaticSign.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            DynamicSign.Visibility = Visibility.Hidden;
                            StaticSign.Visibility = Visibility.Visible;
                        }
                    }));
                })
                .Error(response =>
                {
                    StringBuilder sbErrorMessage = new StringBuilder();
                    Exception ex = response.ErrorException;
                    if (ex != null)
                    {
                        sbErrorMessage.AppendLine(ex.ToString());
                    }
                    sbErrorMessage.Append(response.Content);
                    // Failures are logged under the name "Chat", not LOG_NAME. The static sign is
                    // restored so the page never keeps an undecided state.
                    LogHelper.ExceptionLog("Chat", " get kc dynamic entrance show info error.", sbErrorMessage.ToString());
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        DynamicSign.Visibility = Visibility.Hidden;
                        StaticSign.Visibility = Visibility.Visible;
                    }));
                })
                .Execute(true);
        }

        private void ShowExperienceDay()
        {
            // Reads ExperienceDate from UserSession.Current, not ApplicationContext.
            // Convert.ToDateTime throws on a string it cannot parse.
            var exprityDate = Convert.ToDateTime(UserSession.Current.CustomerBasicInfo.ExperienceDate);
            DateTime curTime = _esCloudDateTimeSrv.Now;
            TimeSpan ts = exprityDate - curTime;
            // Days truncates toward zero, so 10 days 20 hours counts as 10 and falls in the 4 to
            // 10 bucket.
            int day = ts.Days;
            // More than 30 days left shows nothing. Within 30 days each bucket is shown at most
            // once, guarded by CheckIsExperience and recorded by SaveExperienceDay.
            if (day <= 30)
            {
                // The message is fixed traditional Chinese text with the whole-day count inserted,
                // whatever the UI language.
                string txt = "您的雲管家功能體驗期剩餘" + day + "天,請把握使用時間喔!";
                #region 已经验证的不需要修改语言
                // Bucket 5 covers 11 to 30 days. If the reminder was already saved at 20 days, a
                // visit at 15 days shows nothing.
                if (day <= 30 && day > 10)
                {
                    if (!this.CheckIsExperience(_userId, UserSession.Current.ServiceCode, UserSession.Current.CustomerBasicInfo.ProductInfo.ProductCode, 5))
                    {
                        ScpMessageBox.Show(txt, MessageBoxImage.Exclamation);
                        this.SaveExperienceDay(_userId, UserSession.Current.ServiceCode, UserSession.Current.CustomerBasicInfo.ProductInfo.ProductCode, 5);
                    }
                }
                else if (day <= 10 && day > 3)
                {
                    if (!this.CheckIsExperience(_userId, UserSession.Current.ServiceCode, UserSession.Current.CustomerBasicInfo.ProductInfo.ProductCode, 4))
                    {
                        ScpMessageBox.Show(txt, MessageBoxImage.Exclamation);
                        this.SaveExperienceDay(_userId, UserSession.Current.ServiceCode, UserSession.Current.CustomerBasicInfo.ProductInfo.ProductCode, 4);
                    }
                }
                else if (day <= 3 && day > 2)
                {
                    if (!this.CheckIsExperience(_userId, UserSession.Current.ServiceCode, UserSession.Current.CustomerBasicInfo.ProductInfo.ProductCode, 3))
                    {
                        ScpMessageBox.Show(txt, MessageBoxImage.Exclamation);
                        this.SaveExperienceDay(_userId, UserSession.Current.ServiceCode, UserSession.Current.CustomerBasicInfo.ProductInfo.ProductCode, 3);
                    }
                }
                else if (day <= 2 && day > 1)
                {
                    if (!this.CheckIsExperience(_userId, UserSession.Current.ServiceCode, UserSession.Current.CustomerBasicInfo.ProductInfo.ProductCode, 2))
                    {
                        ScpMessageBox.Show(txt, MessageBoxImage.Exclamation);
                        this.SaveExperienceDay(_userId, UserSession.Current.ServiceCode, UserSession.Current.CustomerBasicInfo.ProductInfo.ProductCode, 2);
                    }
                }
                else if (day <= 1)
                {
                    if (!this.CheckIsExperience(_userId, UserSession.Current.ServiceCode, UserSession.Current.CustomerBasicInfo.ProductInfo.ProductCode, 1))
                    {
                        // One day left shows the day text. Zero days with positive hours shows an
                        // hour count instead, for example 0 days 7 hours reads 7 hours.
                        if (day > 0)
                        {
                            ScpMessageBox.Show(txt, MessageBoxImage.Exclamation);
                        }
                        else if (ts.Hours > 0)
                        {
                            ScpMessageBox.Show("您的雲管家功能體驗期剩餘" + ts.Hours + "小時,請把握使用時間喔!", MessageBoxImage.Exclamation);
                        }
                        // Saved even when neither message was shown, for example when the period
                        // is already over. After that bucket 1 never shows a reminder again.
                        this.SaveExperienceDay(_userId, UserSession.Current.ServiceCode, UserSession.Current.CustomerBasicInfo.ProductInfo.ProductCode, 1);
                    }
                }
                #endregion
            }
        }
        #endregion
    }
}
