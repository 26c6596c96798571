/*
 * Hosts the rebind wizard: a fixed sequence of verification, information and success pages in a
 * horizontally sliding frame, started on the verification page. Unlike the bind window, it reads
 * no application properties. It closes itself when RebindSuccessPage raises RefreshClicked.
 */
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Shell.Account.Bind.VerifyCodeChannel;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace LANTAVO.Desktop.Shell.Account.Bind
{
    /// <summary>
    /// UserRebindWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UserRebindWindow : WindowBase
    {
        public UserRebindWindow()
        {
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            // The pages are set up before base initialization, in the same order as the bind
            // window.
            InitNavigationFrame();
            base.OnInitialized(e);
        }

        private void InitNavigationFrame()
        {
            frm.SlideOrientation = Orientation.Horizontal;
            frm.NavPages = new List<string>()
            {
                "LANTAVO.Desktop.Shell;component/account/Bind/VerifyCodeChannel/RebindUserVerifyPage.xaml",
                "LANTAVO.Desktop.Shell;component/account/Bind/VerifyCodeChannel/RebindInformationPage.xaml",
                "LANTAVO.Desktop.Shell;component/account/Bind/VerifyCodeChannel/RebindSuccessPage.xaml"
            };

            // The start source names the first entry of the list above, with the pack application
            // prefix added.
            frm.Source = new Uri("pack://application:,,,/LANTAVO.Desktop.Shell;component/account/Bind/VerifyCodeChannel/RebindUserVerifyPage.xaml", UriKind.RelativeOrAbsolute);
        }

        private void frm_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            // Only RebindSuccessPage gets a handler; a handler is attached on each navigation that
            // lands on it.
            if (e.Content is RebindSuccessPage)
            {
                RebindSuccessPage page = e.Content as RebindSuccessPage;
                page.RefreshClicked += (object o, EventArgs ex) =>
                {
                    this.Hide();
                    this.Close();
                };
            }
        }
    }
}
