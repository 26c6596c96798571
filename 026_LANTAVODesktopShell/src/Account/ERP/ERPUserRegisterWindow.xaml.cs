/*
 * Runs ERP user registration in a horizontally sliding frame of three pages: base information,
 * verification and success. On initialization it records the ERP register mode in the
 * application-wide properties, and makes the window taller when both license-related properties
 * are present. It then loads the first page. Each navigation attaches handlers to the new page, so
 * that a bind request swaps this window for a modal bind window and a refresh click on the success
 * page closes it.
 */
using LANTAVO.Desktop.Core.Enums;
using LANTAVO.Desktop.Shell.Account.Bind;
using LANTAVO.Desktop.Shell.Account.Share;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Components.Core;

namespace LANTAVO.Desktop.Shell.Account.ERP
{
    /// <summary>
    /// ERPUserRegisterWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ERPUserRegisterWindow : WindowBase
    {
        public ERPUserRegisterWindow()
        {
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            //  Set the app status to indicate the register mode.
            if (Application.Current.Properties.Contains("registerMode"))
            {
                // The old entry is removed first because adding a key that already exists to the
                // properties dictionary throws.
                Application.Current.Properties.Remove("registerMode");
            }
            Application.Current.Properties.Add("registerMode", EnumUserType.ERP.ToString());
            // The window is only resized when both keys are present; with either one alone it
            // keeps the height set in XAML.
            if (Application.Current.Properties.Contains("LicenseDuplicated") && Application.Current.Properties.Contains("CustomerLicenseInfo"))
            {
                Height = 650 + 10.793;
            }
            InitNavigationFrame();
            base.OnInitialized(e);
        }
        private void InitNavigationFrame()
        {
            frm.SlideOrientation = Orientation.Horizontal;
            //  Add pages.
            frm.NavPages = new List<string>() { 
                "LANTAVO.Desktop.Shell;component/account/ERP/ERPBaseInformationPage.xaml" ,//0
                "LANTAVO.Desktop.Shell;component/account/Share/VerifyPage.xaml",        //1
                "LANTAVO.Desktop.Shell;component/account/Share/Success.xaml"            //2
            };
            //  Set the Home page.
            frm.Source = new Uri("pack://application:,,,/LANTAVO.Desktop.Shell;component/account/ERP/ERPBaseInformationPage.xaml", UriKind.RelativeOrAbsolute);
        }
        /// <summary>
        /// 处理页面跳转时事件-将ERP用户绑定窗体展开
        /// </summary>
        private void frm_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            // Only the base-information and success pages get handlers; the verification page
            // needs none here.
            if (e.Content is ERPBaseInformationPage)//  Base Inf
            {
                (e.Content as ERPBaseInformationPage).UserBindRequired += (object o, EventArgs ex) =>
                {
                    Hide();
                    ShowInTaskbar = false;
                    UserBindWindow frmUserBind = new UserBindWindow();
                    // ShowDialog blocks until the bind window closes, so Close only runs after
                    // binding ends.
                    frmUserBind.ShowDialog();
                    Close();
                };
            }
            else if (e.Content is Success) //  Success
            {
                (e.Content as Success).RefreshClicked += (object o, EventArgs ex) =>
                {
                    Hide();
                    Close();
                };
            }
        }
    }
}
