/*
 * Registration-success page that finishes the sign-in after the user registers. On Loaded it waits
 * 1.5 seconds on a worker thread, then on the UI thread runs LoginCommand in register mode with
 * three handlers: navigation requests call RefreshClicked, popup requests show a notification, and
 * coupon requests show a tip whose click launches the announcement program with the user id and
 * access token. GetRegisterCouponInfo separately fetches the user's registration coupons and
 * reports how many there are. Outside the CN area the success text is replaced by another resource
 * string.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;

using LANTAVO.Common;
using LANTAVO.Desktop.Components.Common;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Components.Notify;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Events;
using LANTAVO.Desktop.Core.Services.Process;
using LANTAVO.Desktop.Shell.Commands;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Promotion;
using LANTAVO.Desktop.WPF.Utility;
namespace LANTAVO.Desktop.Shell.Account.Share
{
    /// <summary>
    /// Interaction logic for Success.xaml
    /// </summary>
    public partial class Success : CNavPage
    {
        /// <summary>
        /// Replaced by a new NotificationService each time the login command requests a popup.
        /// </summary>
        public INotificationService _notificationWindowService;

        /// <summary>
        /// Replaced by a new TipService on each coupon event; its MessageClicked event is routed to
        /// MessageClicked.
        /// </summary>
        public ITipService _tipService;
        private ISubProcessService _subProcessSrv = null;

        /// <summary>
        /// Takes the shared SubProcessService.Instance on first use and caches it for later
        /// launches.
        /// </summary>
        private ISubProcessService SubProcessSrv
        {
            get
            {
                if (_subProcessSrv == null)
                {
                    _subProcessSrv = SubProcessService.Instance;
                }
                return _subProcessSrv;
            }
        }

        /// <summary>
        /// Subfolder of the application base directory that holds the announcement executable and
        /// serves as its working directory.
        /// </summary>
        private const string SHARED_FOLDER_NAME = "Shared";
        private const string ANNOUNCEMENT_EXE = "LANTAVO.Desktop.Client.Announcement.exe";
        public Success()
        {
            InitializeComponent();
            if (!ApplicationContext.Current.IsCNArea)
            {
                this.txbSuccess.Text = this.TryFindResource("RegistrationSuccess1") as string;
            }
            this.Loaded += new RoutedEventHandler(Success_Loaded);
        }

        /// <summary>
        /// 获取用户优惠券数量
        /// </summary>
        public void GetRegisterCouponInfo()
        {
            ApplicationContext context = ApplicationContext.Current;
            IPromotionService couponProxy = new PromotionService();
            // The request uses the current context's access token, user id and customer service
            // code; the handler marshals the message box through the Dispatcher, so it can run
            // from whichever thread delivers the response.
            new AsyncRequestExecuter<CouponNoListResponse>()
                .ConfigureRequest(couponProxy.GetRegisterCouponNoList(
                context.AccessToken, context.UserId, context.CustomerBasicInfo.CustomerServiceCode))
                .UseResponseHander(res =>
                {
                    // Only a "200" code with a non-empty coupon list produces a message; a null
                    // response, any other code or an empty list is ignored silently.
                    if (res != null && res.Code == "200" && res.Coupons != null && res.Coupons.Count > 0)
                    {
                        int couponCount = res.Coupons.Count;
                        this.Dispatcher.Invoke(new Action(
                        () =>
                        {
                            // The message is a prefix resource, the count and a suffix resource,
                            // e.g. 3 coupons gives prefix + "3" + suffix; a missing suffix
                            // resource concatenates as empty text.
                            ScpMessageBox.Show(Window.GetWindow(this), 
                                (this.TryFindResource("UserRegisterGetCoupon1") as string) 
                                + couponCount.ToString() + (this.TryFindResource("UserGetCoupon2")), MessageBoxImage.Asterisk);
                        }));

                    }

                })
                .Error(res =>
                {
                    // Failures are only logged, under "shell" with the tag GetLoginCouponInfo; the
                    // user sees nothing.
                    LogHelper.ExceptionLog("shell",
                    "GetLoginCouponInfo", res.ErrorException);
                })
                .Execute();
        }

        private void CouponRegisterRequired(object sender, EventArgs e)
        {
            GetRegisterCouponInfo();
        }

        //消息弹出后点击
        public void MessageClicked(object sender, EventArgs e)
        {
            // With user "u1" and token "t9" this builds "-u u1 -at t9 -et C"; an empty user id
            // leaves the string starting with " -at", and an empty token drops that pair.
            StringBuilder paramArgs = new StringBuilder();
            if (!string.IsNullOrEmpty(ApplicationContext.Current.UserId))
            {
                paramArgs = new StringBuilder("-u ");
                paramArgs.Append(ApplicationContext.Current.UserId);
            }
            if (!string.IsNullOrEmpty(ApplicationContext.Current.AccessToken))
            {
                paramArgs.Append(" -at ");
                paramArgs.Append(ApplicationContext.Current.AccessToken);
            }
            paramArgs.Append(" -et C");
            string workPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SHARED_FOLDER_NAME);
            string errorMessage;
            // On launch failure the service's error text is shown with the Hand icon; success
            // needs no further action here.
            if (!SubProcessSrv.OpenWithParams(
                    Path.Combine(workPath, ANNOUNCEMENT_EXE),
                    paramArgs.ToString(),
                    workPath,
                    out errorMessage))
            {
                ScpMessageBox.Show(errorMessage, MessageBoxImage.Hand);
            }
        }

        void Success_Loaded(object sender, RoutedEventArgs e)
        {
            // The delay runs on a separate thread so the page stays responsive and visible for
            // 1500 ms before login starts; all later work is dispatched back to the UI thread.
            Thread th = new Thread(() =>
            {
                Thread.Sleep(1500);
                this.Dispatcher.Invoke(new Action(() =>
                {
                    // All three handlers are attached before ExcuteAfterRegister, so events raised
                    // during that call are received.
                    LoginCommand login = new LoginCommand();
                    login.ModuleNavigateRequired += new EventHandler<ModuleNavigateEventArgs>((o, ex) =>
                        {
                            // Each handler dispatches again because the command may raise its
                            // events from a non-UI thread.
                            this.Dispatcher.Invoke(new Action(() =>
                                {
                                    RefreshClicked(this, new EventArgs());
                                }));
                        });
                    login.MessagePopupRequired += new EventHandler<MessagePopupEventArgs>((o, ex) =>
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            _notificationWindowService = new NotificationService();
                            _notificationWindowService.Show(ex.Title, ex.Message, "");
                        }));

                    });
                    login.CouponRegisterRequired += new EventHandler<RegisterCouponEventArgs>((o, ex) =>
                         {
                             this.Dispatcher.Invoke(new Action(() =>
                             {
                                 _tipService = new TipService();
                                 _tipService.MessageClicked += new EventHandler<EventArgs>(MessageClicked);
                                 _tipService.Show(ex.TipTitle, ex.Theme, 300);
                             }));
                         });
                    // Register mode must be set before ExcuteAfterRegister, which receives the
                    // hosting window as its owner.
                    login.IsRegister = true;
                    login.ExcuteAfterRegister(Window.GetWindow(this));
                }));
            });
            th.Start();
        }
    }
}
