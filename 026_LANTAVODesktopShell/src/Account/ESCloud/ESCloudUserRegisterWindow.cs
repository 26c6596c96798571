/*
 * Hosts the user registration wizard: base information, verification and success pages in a
 * horizontally sliding frame. Initialization records the register mode in application properties
 * and picks a starting height. Each later navigation resets the height for the page shown. On the
 * base information page, UserBindRequired replaces this window with a modal UserBindWindow. On the
 * success page, RefreshClicked closes the window.
 */
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Enums;
using LANTAVO.Desktop.Shell.Account.Bind;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LANTAVO.Desktop.Shell.Account.ESCloud
{
    /// <summary>
    /// ESCloudUserRegisterWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ESCloudUserRegisterWindow : WindowBase
    {
        public ESCloudUserRegisterWindow()
        {
            InitializeComponent();
        }


        protected override void OnInitialized(EventArgs e)
        {
            // Removing first lets the register mode be replaced without a duplicate-key error from
            // Add.
            if (Application.Current.Properties.Contains("registerMode"))
            {
                Application.Current.Properties.Remove("registerMode");
            }
            // Later rules override earlier ones: 710 by default, 690 with duplicated license info,
            // 690 in the non-CN perfect-message case, and 590 when that case also carries a stored
            // password that decodes to a non-blank value passing IsPasswordLimit. For example, a
            // non-CN area with "isPerfectMessage" set to "True" and a valid password gives 590.
            this.Height = 710;
            Application.Current.Properties.Add("registerMode", EnumUserType.ESCloud.ToString());
            if (Application.Current.Properties.Contains("LicenseDuplicated") && Application.Current.Properties.Contains("CustomerLicenseInfo"))
            {
                this.Height = 690;
            }
            this.Title = TryFindResource("UserRegister") as string;

            // The property must be the string "True"; a value of any other type becomes null under
            // the as cast and fails the check.
            if (!ApplicationContext.Current.IsCNArea && Application.Current.Properties.Contains("isPerfectMessage") && ((Application.Current.Properties["isPerfectMessage"] as string) == "True"))
            {
                this.Title = TryFindResource("EserviceUserRegisterTitle") as string;
                this.Height = 690;
                if (Application.Current.Properties.Contains("eservicepassword"))
                {

                    // The stored password is Base64 text, decoded here only to test that it is
                    // present and meets the limit.
                    var eservicePassword = LANTAVO.Common.Base64Helper.DecodeBase64(Application.Current.Properties["eservicepassword"] as string);

                    if (!String.IsNullOrWhiteSpace(eservicePassword) && LANTAVO.Common.RegexUtil.IsPasswordLimit(eservicePassword))
                    {
                        this.Height = 590;
                    }
                }
            }

            InitNavigationFrame();
            base.OnInitialized(e);
        }

        private void InitNavigationFrame()
        {
            frm.SlideOrientation = Orientation.Horizontal;

            if (!ApplicationContext.Current.IsCNArea)
            {
                frm.NavPages = new List<string>()
                {
                    "LANTAVO.Desktop.Shell;component/account/ESCloud/ESCloudBaseInformationPage.xaml",
                    "LANTAVO.Desktop.Shell;component/account/Share/VerifyPage.xaml",
                    "LANTAVO.Desktop.Shell;component/account/Share/Success.xaml"
                };
            }
            else
            {
                frm.NavPages = new List<string>()
                {
                    "LANTAVO.Desktop.Shell;component/account/ESCloud/ESCloudBaseInformationPage.xaml",
                    "LANTAVO.Desktop.Shell;component/account/Share/VerifyPage.xaml",
                    "LANTAVO.Desktop.Shell;component/account/Share/Success.xaml"
                };
            }
            // The frame starts on the base information page, which is the first entry in either
            // list.
            frm.Source = new Uri("pack://application:,,,/LANTAVO.Desktop.Shell;component/account/ESCloud/ESCloudBaseInformationPage.xaml",UriKind.RelativeOrAbsolute);
        }

        private void frm_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            if (e.Content is ESCloudBaseInformationPage)
            {
                ESCloudBaseInformationPage page = e.Content as ESCloudBaseInformationPage;
                // Each return to this page starts from 690 rather than the initial 710, then
                // applies the same password rule as initialization. This undoes the 400 set for
                // the verify page.
                this.Height = 690;
                if (!ApplicationContext.Current.IsCNArea && Application.Current.Properties.Contains("isPerfectMessage") && ((Application.Current.Properties["isPerfectMessage"] as string) == "True"))
                {
                    if (Application.Current.Properties.Contains("eservicepassword"))
                    {

                        var eservicePassword = LANTAVO.Common.Base64Helper.DecodeBase64(Application.Current.Properties["eservicepassword"] as string);

                        if (!String.IsNullOrWhiteSpace(eservicePassword) && LANTAVO.Common.RegexUtil.IsPasswordLimit(eservicePassword))
                        {
                            this.Height = 590;
                        }
                    }
                }

                // A new handler is attached on every navigation to this page. The window is hidden
                // and removed from the taskbar while the bind window runs. ShowDialog blocks until
                // that window closes, and only then is this window closed.
                page.UserBindRequired += (object o, EventArgs ex) =>
                    {
                        this.Hide();
                        this.ShowInTaskbar = false;
                        UserBindWindow win = new UserBindWindow();
                        win.ShowDialog();
                        this.Close();
                    };
            }
            else if (e.Content is LANTAVO.Desktop.Shell.Account.Share.Success)
            {
                LANTAVO.Desktop.Shell.Account.Share.Success page = e.Content as LANTAVO.Desktop.Shell.Account.Share.Success;
                // Reaching the success page lets its RefreshClicked close the registration window.
                page.RefreshClicked += (object o, EventArgs ex) =>
                    {
                        this.Hide();
                        this.Close();
                    };
            }
            else if (e.Content is LANTAVO.Desktop.Shell.Account.Share.VerifyPage)
            {
                // The verify page always gets a fixed height of 400, whatever the area or
                // properties.
                this.Height = 400;
            }
        }

    }
}
