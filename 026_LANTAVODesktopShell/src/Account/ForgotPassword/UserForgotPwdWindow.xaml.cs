/*
 * Hosts the password reset flow in a frame that slides horizontally between three pages, starting
 * at the verification page. On each navigation it wires up the page that arrives. The verification
 * page gets a reference back to this window, and the window height becomes 350 for the
 * new-password page. When the success page raises RefreshClicked, the window hides and closes.
 */
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using System.Windows.Threading;

namespace LANTAVO.Desktop.Shell.Account.ForgotPassword
{
    /// <summary>
    /// UserForgotPwdWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UserForgotPwdWindow : WindowBase
    {
        public UserForgotPwdWindow()
        {
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            InitNavigationFrame();
            base.OnInitialized(e);
        }

        /// <summary>
        /// The order of NavPages sets the step order: verify, new password, success. Source must
        /// point at the first entry so the flow starts at step one. Both region branches assign the
        /// same three pages in the same order, so the region does not change the flow.
        /// </summary>
        private void InitNavigationFrame()
        {
            //导航方向
            frm.SlideOrientation = Orientation.Horizontal;

            if (ApplicationContext.Current.IsCNArea)
            {
                frm.NavPages = new List<String>()
                { 
                    "LANTAVO.Desktop.Shell;component/account/ForgotPassword/ForgotPwdVerifyPage.xaml",
                    "LANTAVO.Desktop.Shell;component/account/ForgotPassword/NewPasswordPage.xaml",
                    "LANTAVO.Desktop.Shell;component/account/ForgotPassword/ChangePasswordSuccess.xaml"
                };
            }
            else
            {
                frm.NavPages = new List<String>()
                { 
                    "LANTAVO.Desktop.Shell;component/account/ForgotPassword/ForgotPwdVerifyPage.xaml",
                    "LANTAVO.Desktop.Shell;component/account/ForgotPassword/NewPasswordPage.xaml",
                    "LANTAVO.Desktop.Shell;component/account/ForgotPassword/ChangePasswordSuccess.xaml"
                };
            }
            //导航起始页
            frm.Source = new Uri("pack://application:,,,/LANTAVO.Desktop.Shell;component/account/ForgotPassword/ForgotPwdVerifyPage.xaml",UriKind.RelativeOrAbsolute);
        }

        /// <summary>
        /// Runs on every arrival at a page, so the RefreshClicked handler is attached again each
        /// time the success page is navigated to. Hide runs before Close inside that handler.
        /// </summary>
        private void frm_Navigated(object sender, NavigationEventArgs e)
        {
            if (e.Content is ForgotPwdVerifyPage)
            {
                (e.Content as ForgotPwdVerifyPage)._userForgotPwdWindow = this;              
            }
            if (e.Content is NewPasswordPage)
            {
                this.Height = 350;
            }
            if (e.Content is ChangePasswordSuccess)
            {
                (e.Content as ChangePasswordSuccess).RefreshClicked += (o, ex) => 
                {
                    this.Hide();
                    this.Close();
                };
            }
        }
    }
}
