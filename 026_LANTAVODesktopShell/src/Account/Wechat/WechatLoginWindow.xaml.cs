/*
 * Hosts the WeChat sign-in flow in a frame that slides vertically between two pages, a QR code
 * page and a scan-result page. Each time the frame navigates to a scan-result page, this window
 * subscribes to that page's three outcomes. A new user goes on to registration, an unbound user
 * goes on to rebinding, and a successful login closes the window.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.RestfulService.Authentication;
using LANTAVO.Desktop.Shell.Account.Bind;

namespace LANTAVO.Desktop.Shell.Account.Wechat
{
    public partial class WechatLoginWindow : WindowBase
    {
        public WechatLoginWindow()
        {
            InitializeComponent();
        }

        private void WindowBase_Loaded(object sender, RoutedEventArgs e)
        {
        }

        protected override void OnInitialized(EventArgs e)
        {
            // The frame gets its pages and orientation before the base call, so they are in place
            // when initialization continues.
            this.InitNavigationFrame();
            base.OnInitialized(e);
        }

        private void InitNavigationFrame()
        {
            frm.SlideOrientation = Orientation.Vertical;
            // Pack URIs into this assembly, with the QR code page listed first and the scan result
            // second.
            frm.NavPages = new List<string>
            {
                "LANTAVO.Desktop.Shell;component/account/wechat/QRCode.xaml",
                "LANTAVO.Desktop.Shell;component/account/wechat/WechatScanResult.xaml"
            };
        }

        private void frm_Navigated(object sender, NavigationEventArgs e)
        {
            if (e.Content is WechatScanResult)
            {
                var wechatScanResult = e.Content as WechatScanResult;
                wechatScanResult.UserRegisterRequired += (o, ex) =>
                {
                    // Dispatcher.Invoke runs this work on the window's thread and blocks whoever
                    // raised the event until it finishes, including the modal dialog.
                    this.Dispatcher.Invoke(
                        new Action(() =>
                        {
                            ScpMessageBox.Show(this.TryFindResource("WechatScanResult") as string,
                                MessageBoxImage.Warning);
                            // The window stays hidden while the modal registration dialog is open,
                            // and it closes only after that dialog returns.
                            this.Hide();
                            var window = new WechatUserRegisterWindow();
                            window.ShowDialog();
                            this.Close();
                        }));
                };

                wechatScanResult.UserRebindRequired += (o, ex) =>
                {
                    this.Dispatcher.Invoke(
                        new Action(() =>
                        {
                            // The warning text comes from the User_Not_Bind response code rather
                            // than from a resource lookup.
                            ScpMessageBox.Show(ResponseCode.User_Not_Bind.Msg,
                                MessageBoxImage.Warning);
                            this.Hide();
                            var window = new UserRebindWindow();
                            window.ShowDialog();
                            this.Close();
                        }));
                };

                wechatScanResult.LoginSuccess += (o, ex) =>
                {
                    this.Dispatcher.Invoke(
                        new Action(() =>
                        {
                            // On success no follow-up dialog is shown, so the window just hides
                            // and closes.
                            this.Hide();
                            this.Close();
                        }));
                };
            }
        }
    }
}
