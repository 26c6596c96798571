/*
 * Hosts the account binding wizard in a horizontally sliding navigation frame and closes itself
 * once the shared success page raises RefreshClicked. When the application properties hold both
 * "LicenseDuplicated" and "CustomerLicenseInfo", the wizard starts on a service-code page ahead of
 * verification. Otherwise it starts directly on verification. These properties are read once while
 * the window initializes, so they must be set before the window is created.
 */
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Shell.Account.Bind.VerifyCodeChannel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace LANTAVO.Desktop.Shell.Account.Bind
{
    /// <summary>
    /// UserBindWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UserBindWindow : WindowBase
    {
        public UserBindWindow()
        {
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            // The frame gets its page list and start source before the base initialization
            // completes.
            InitNavigationFrame();
            base.OnInitialized(e);
        }

        private void InitNavigationFrame()
        {
            frm.SlideOrientation = Orientation.Horizontal;
            // Only the presence of both keys is checked, not their values; if either key is
            // missing, the shorter two-page flow is used.
            if (Application.Current.Properties.Contains("LicenseDuplicated") && Application.Current.Properties.Contains("CustomerLicenseInfo"))
            {
                frm.NavPages = new List<string>()
                {
                    "LANTAVO.Desktop.Shell;component/account/Bind/VerifyCodeChannel/BindInformationPage.xaml",
                    "LANTAVO.Desktop.Shell;component/account/Bind/VerifyCodeChannel/BindUserVerifyPage.xaml",
                    "LANTAVO.Desktop.Shell;component/account/Share/Success.xaml"
                };

                // The start source is the first entry of the list above, with the pack application
                // prefix added.
                frm.Source = new Uri("pack://application:,,,/LANTAVO.Desktop.Shell;component/account/Bind/VerifyCodeChannel/BindInformationPage.xaml", UriKind.RelativeOrAbsolute);
            }
            else
            {
                frm.NavPages = new List<string>()
                {
                    "LANTAVO.Desktop.Shell;component/account/Bind/VerifyCodeChannel/BindUserVerifyPage.xaml",
                    "LANTAVO.Desktop.Shell;component/account/Share/Success.xaml"
                };

                frm.Source = new Uri("pack://application:,,,/LANTAVO.Desktop.Shell;component/account/Bind/VerifyCodeChannel/BindUserVerifyPage.xaml", UriKind.RelativeOrAbsolute);
            }


           
        }

        /// <summary>
        /// Each navigation that lands on the success page attaches a fresh handler, so the window
        /// closes when that page raises RefreshClicked; other pages pass through untouched.
        /// </summary>
        private void frm_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            if (e.Content is LANTAVO.Desktop.Shell.Account.Share.Success)
            {
                LANTAVO.Desktop.Shell.Account.Share.Success page = e.Content as LANTAVO.Desktop.Shell.Account.Share.Success;
                page.RefreshClicked += (object o, EventArgs ex) =>
                {
                    this.Hide();
                    this.Close();
                };
            }
        }

    }
}
