/*
 * Profile page that reads the current user's id, access token and nickname from the application
 * context when it is built, shows a greeting chosen by the hour, and shows either a sign-in prompt
 * or a personal welcome. Clicking the prompt raises LoginClicked to the host. The logout menu item
 * calls the logout service for the current user, clears the session, removes the stored login
 * record and then raises LogoutClicked.
 */
using System.Windows.Media.Effects;
using System.Windows.Input;
using System.Windows;  
using System.Windows.Controls;
using System;
using System.Threading.Tasks;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Authentication;
using LANTAVO.Desktop.RestfulService.Authentication.Implement;


namespace LANTAVO.Desktop.Module.Profile.Zentelix
{
    /// <summary>
    /// ProfilePage.xaml 的交互逻辑
    /// </summary>
    public partial class ProfilePage : Page
    {
        private static readonly object writeLock = new object();
        /// <summary>
        /// Created in the constructor and used only by the logout menu handler.
        /// </summary>
        private ISCPUserLogoutService _scpUserLogoutService;

        /// <summary>
        /// These cached values start as empty strings, so the string checks in the constructor work
        /// when the context has no user.
        /// </summary>
        private string _userId = "";
        private string _accessToken = "";
        private string _userName = "";

        /// <summary>
        /// Public delegate fields that the host sets; the page invokes them from its mouse and menu
        /// handlers.
        /// </summary>
        public EventHandler<EventArgs> LoginClicked;
        public EventHandler<EventArgs> LogoutClicked;


        public ProfilePage()
        {
            InitializeComponent();
            _scpUserLogoutService = new SCPUserLogoutService();
            this._userId = LANTAVO.Desktop.Core.ApplicationContext.Current.UserId;
            this._accessToken = LANTAVO.Desktop.Core.ApplicationContext.Current.AccessToken;
            if (LANTAVO.Desktop.Core.ApplicationContext.Current.UserBasicInfo != null)
            {
                // A null nickname becomes "", so the Trim call below cannot throw.
                this._userName = LANTAVO.Desktop.Core.ApplicationContext.Current.UserBasicInfo.NickName ?? "";
            }

            this.txtHello.Text = this.GetHelloStr();
            if (string.IsNullOrEmpty(this._userId))
            {
                this.txtUnLogin.Visibility = Visibility.Visible;
                this.txtLoginSuccess.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.txtUnLogin.Visibility = Visibility.Collapsed;
                this.txtLoginSuccess.Visibility = Visibility.Visible;
                // With nickname "Ann" this gives "Ann，" plus the HelloMSG text; with a blank
                // nickname the separator is left out and only HelloMSG remains.
                this.txtLoginSuccess.Text = _userName + (_userName.Trim() == "" ? "" : "，") + this.TryFindResource("HelloMSG");
            }
        }

        private string GetHelloStr()
        {
            // Integer division maps hours 0–5 to 0, 6–11 to 1, 12–17 to 2 and 18–23 to 3; at
            // 14:30, 14 / 6 = 2 selects Hello3.
            int quarterOfDay = DateTime.Now.Hour / 6;
            if (quarterOfDay == 0)
            {
                // The as cast gives null when the resource is missing or is not a string.
                return (this.TryFindResource("Hello1") as string);
            }
            else if (quarterOfDay == 1)
            {
                return (this.TryFindResource("Hello2") as string);
            }
            else if (quarterOfDay == 2)
            {
                return (this.TryFindResource("Hello3") as string);
            }
            else if (quarterOfDay == 3)
            {
                return (this.TryFindResource("Hello4") as string);
            }
            else
            {
                return (this.TryFindResource("Hello") as string);
            }
        }
        private void CButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void txtUnLogin_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The login event is raised only when a handler is attached.
            if (LoginClicked != null)
            {
                LoginClicked(this, e);
            }
        }

        private void MenuItem1_Click(object sender, RoutedEventArgs e)
        {
            LANTAVO.Desktop.Core.ApplicationContext context = LANTAVO.Desktop.Core.ApplicationContext.Current;
            // The id is captured before ClearSession runs, so RemoveLoginRecord still receives it
            // afterwards.
            string userId = context.UserId;
            if (!string.IsNullOrEmpty(context.UserId))
            {
                
                Task<RestSharp.IRestResponse<ResponseBase>> task = _scpUserLogoutService.Logout(context.AccessToken, userId);
                try
                {
                    // A faulted task makes Wait throw, and the catch below handles it. After a
                    // five-second timeout Wait returns false and Exception stays null, so the else
                    // branch runs.
                    task.Wait(5000); 
                    if (task.Exception != null)
                    {
                        LANTAVO.Desktop.Components.Core.Control.ScpMessageBox.Show(task.Exception.Message, MessageBoxImage.Error);
                    }
                    else
                    {
                        // The session is cleared and the login record removed before the host is
                        // told about the logout.
                        context.ClearSession();
                        LANTAVO.Desktop.MessageCenter.LoginLogoutRecordManager.Instance.RemoveLoginRecord(userId,context.DeviceId,true);
                        LogoutClicked(this,new EventArgs());
                    }
                }
                catch (Exception ex)
                {
                    LANTAVO.Desktop.Components.Core.Control.ScpMessageBox.Show(ex.Message, MessageBoxImage.Error);
                }
            }
        }      
    }
}
