/*
 * Hosts the e-service registration flow in a sliding navigation frame. On initialization it
 * records the register mode in Application.Current.Properties, makes the window taller when both
 * license keys are present, and loads the base-information page, followed by the success page. As
 * each page loads, frm_Navigated hooks its events, either handing over to the user-bind window or
 * closing this one.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Core.Enums;
using LANTAVO.Desktop.Shell.Account.Bind;
using LANTAVO.Desktop.Shell.Account.Share;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.RestfulService.Authentication;

namespace LANTAVO.Desktop.Shell.Account.EService
{
    /// <summary>
    /// EServiceUserRegisterWindow.xaml 的交互逻辑
    /// </summary>
    public partial class EServiceUserRegisterWindow : WindowBase
    {
        public EServiceUserRegisterWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The register mode is set before the frame starts navigating; the key is removed first
        /// because Add throws when the key already exists.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            if (Application.Current.Properties.Contains("registerMode"))
            {
                Application.Current.Properties.Remove("registerMode");
            }
            Application.Current.Properties.Add("registerMode", EnumUserType.EService.ToString());

            if (Application.Current.Properties.Contains("LicenseDuplicated")
                && Application.Current.Properties.Contains("CustomerLicenseInfo"))
            {
                // The window gets this larger height only when both the LicenseDuplicated and
                // CustomerLicenseInfo keys are present.
                this.Height = 670.793; 
            }

            InitNavigationFrame();
            base.OnInitialized(e);
        }

        private void InitNavigationFrame()
        {
            frm.SlideOrientation = Orientation.Horizontal;

            // The order of NavPages gives the slide sequence: base information first, then
            // success.
            frm.NavPages = new List<string>() { 
                "LANTAVO.Desktop.Shell;component/account/EService/EServiceBaseInformationPage.xaml",
                "LANTAVO.Desktop.Shell;component/account/Share/Success.xaml", 
            };

            frm.Source = new Uri("pack://application:,,,/LANTAVO.Desktop.Shell;component/account/EService/EServiceBaseInformationPage.xaml", UriKind.RelativeOrAbsolute);
        }


        private void frm_Navigated(object sender, NavigationEventArgs e)
        {
            if (e.Content is EServiceBaseInformationPage)
            {
                (e.Content as EServiceBaseInformationPage).UserBindRequired += (object o, EventArgs ex) =>
                {
                    this.Hide();
                    this.ShowInTaskbar = false;
                    var userBindWindow = new UserBindWindow();
                    userBindWindow.ShowDialog();
                    this.Close();
                };
            }
            else if (e.Content is Success)
            {
                var success = e.Content as Success;
                // Refresh on the success page closes the registration window.
                success.RefreshClicked += (object o, EventArgs ex) =>
                {
                    this.Hide();
                    this.Close();
                };
            }
        }
    }
}
