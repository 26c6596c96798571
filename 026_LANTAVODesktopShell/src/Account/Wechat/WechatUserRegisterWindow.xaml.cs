/*
 * Hosts the WeChat registration flow in a sliding navigation frame. Initialization records the
 * WechatMP register mode in the application properties. It then lists the three pages in order
 * (base information, verification, success) and opens the first one. Each navigation attaches
 * handlers: the base information page can hand over to a modal bind window, and a refresh on the
 * success page closes this window.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Core.Enums;
using LANTAVO.Desktop.Shell.Account.Share;

namespace LANTAVO.Desktop.Shell.Account.Wechat
{
    /// <summary>
    /// WechatUserRegisterWindow.xaml 的交互逻辑
    /// </summary>
    public partial class WechatUserRegisterWindow : WindowBase
    {
        public WechatUserRegisterWindow()
        {
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            if (System.Windows.Application.Current.Properties.Contains("registerMode"))
            {
                // Remove and then Add, since Properties.Add throws if the key already exists.
                System.Windows.Application.Current.Properties.Remove("registerMode");
            }
            System.Windows.Application.Current.Properties.Add("registerMode", EnumUserType.WechatMP.ToString());
            // Runs before base.OnInitialized, so the frame is configured by the time the window
            // finishes initializing.
            InitNavigationFrame();
            base.OnInitialized(e);
        }

        /// <summary>
        /// 初始化导航框架信息.
        /// </summary>
        private void InitNavigationFrame()
        {
            this.frm.SlideOrientation = Orientation.Horizontal;

            // The list order sets the navigation sequence; the Source below opens its first entry.
            List<string> Pages = new List<string>()
            {                
                "LANTAVO.Desktop.Shell;component/account/Wechat/WechatBaseInformationPage.xaml",
                "LANTAVO.Desktop.Shell;component/account/Share/VerifyPage.xaml",
                "LANTAVO.Desktop.Shell;component/account/Share/Success.xaml"
            };

            this.frm.NavPages = Pages;
            this.frm.Source = new Uri("pack://application:,,,/LANTAVO.Desktop.Shell;component/account/Wechat/WechatBaseInformationPage.xaml");           
        }


        private void frm_Navigated(object sender, NavigationEventArgs e)
        {
            if(e.Content is WechatBaseInformationPage)
            {
               (e.Content as WechatBaseInformationPage).UserBindRequired += delegate(object o, EventArgs ex)
               {
                   // The window is hidden and dropped from the taskbar while the bind window runs
                   // modally; ShowDialog returns when that window closes, and this window then
                   // closes too.
                   Hide();
                   ShowInTaskbar = false;
                   var wnd = new Bind.UserBindWindow();
                   wnd.ShowDialog();
                   Close();
               };
               return;
            }

            if(e.Content is Success)
            {
                (e.Content as Success).RefreshClicked += delegate(object o, EventArgs ex)
                {                       
                    // The success page's refresh ends the flow by hiding and closing the
                    // registration window.
                    Hide();   
                    Close();                                                                                                            
                };
            }
        }

    }
}
