/*
 * Hosts the application's pages in a frame and opens pages fetched by name from the shared page
 * manager when menu items are clicked. On load it registers itself as the app's main window and
 * with the page manager. It then shows either the login text or the personal menus, depending on
 * whether the session has a user id, and opens the goods list. The course and service menus refuse
 * to navigate without a logged-in user, while the order and cart menus make no such check. Escape
 * asks the video play page to leave full screen, and closing this window shuts down the whole
 * application.
 */
using System;
using System.Windows.Input;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService.Mall;
using System.Windows.Controls;
using LANTAVO.Common;
using System.Windows.Markup;
using LANTAVO.Desktop.WPF.Utility;
using LANTAVO.Desktop.Domain;
using LANTAVO.Desktop.Components.Core.Control;
using System.Windows.Threading;

namespace LANTAVO.Desktop.Client.TelbeRa
{
    /// <summary>
    /// 主窗口
    /// </summary>
    public partial class MainWindow 
    {
        public MainWindow()
        {
            // Namespaces whose language resources are loaded for the session language, before
            // InitializeComponent creates the window's content.
            var langs = new[] { 
                "LANTAVO.Desktop.RestfulService",
                "LANTAVO.Desktop.WPF.Utility",
                "LANTAVO.Desktop.Core",
                "LANTAVO.Desktop.Components.Core",
                "LANTAVO.Desktop.Client.TelbeRa",
            };
            LANTAVO.Desktop.Core.LoadLanguageHelper.TryLoadCurrentLanguage(UserSession.Current.Language, langs);
            InitializeComponent();
        }        

        #region 关闭窗口
        private void WindowBase_Closed(object sender, EventArgs e)
        {
            // Closing this window ends the whole application, not just the window.
            System.Windows.Application.Current.Shutdown();
        }
        #endregion


        #region 蓝光播放器全屏播放相关

        #region 蓝光播放器和全屏区域属性
        /// <summary>
        /// Exposes the grid used as the full-screen area for video playback.
        /// </summary>
        public Grid VideoFullPlayer
        {
            get { return this.gridVideoFullPlayer; }
        }

        /// <summary>
        /// 主区域，存放所显示的组件
        /// </summary>
        public Frame MainFrame
        {
            get { return this.frmMain; }
        }

        #endregion

        #endregion

        #region 登录
        private void WindowBase_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            App.MainWindow = this;
            // Registration comes before the RetrievePage call below, which goes through
            // ServiceFactory.PageManager.
            ServiceFactory.RegisterPageManager(this);
            // A null or empty user id means no one is logged in, so the login prompt is shown and
            // the personal menus are hidden.
            if (string.IsNullOrEmpty(UserSession.Current.UserId))
            {
                loginText.Visibility = System.Windows.Visibility.Visible;
                meMenuPart.Visibility = System.Windows.Visibility.Hidden;
                myMenu.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                loginText.Visibility = System.Windows.Visibility.Hidden;
                meMenuPart.Visibility = System.Windows.Visibility.Visible;
                myMenu.Visibility = System.Windows.Visibility.Visible;
            }
            var goodsListPage = ServiceFactory.PageManager.RetrievePage("goodslist") as GoodsListPage;
            if (goodsListPage != null)
            {
                // Makes the goods list switch to its first tab when it loads.
                goodsListPage.IsReLoad = true;
                this.frmMain.Navigate(goodsListPage);
            }
        }
        #endregion

        #region 我的课程
        /// <summary>
        /// 进入我的课程页面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtMyCourse_MouseDown(object sender, System.Windows.RoutedEventArgs e)
        {
            // Guests get the localized LoginMSG warning instead of the course page.
            if (string.IsNullOrEmpty(UserSession.Current.UserId))
            {
                ScpMessageBox.Show(TryFindResource("LoginMSG") as string, System.Windows.MessageBoxImage.Exclamation);
                return;
            }
            // A null page from the manager means no navigation happens.
            Page tempPage = ServiceFactory.PageManager.RetrievePage("myCourseList");
            if (tempPage != null)
            {
                this.frmMain.Navigate(tempPage);
            }    
        }
        #endregion

        #region 我的购买
        /// <summary>
        /// 进入我的购买页面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void myOrder_MouseDown(object sender, System.Windows.RoutedEventArgs e)
        {
            // No session check happens before opening the order list.
            Page tempPage = ServiceFactory.PageManager.RetrievePage("myOrderList");
            if (tempPage != null)
            {
                this.frmMain.Navigate(tempPage);
            }
        }
        #endregion

        #region 进入购物车
        private void myCart_MouseDown(object sender, System.Windows.RoutedEventArgs e)
        {
            Page tempPage = ServiceFactory.PageManager.RetrievePage("myCartList");
            if (tempPage != null)
            {
                this.frmMain.Navigate(tempPage);
            }
        }
        #endregion

        #region 进入商品列表
        private void homeTitle_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var tempPage = ServiceFactory.PageManager.RetrievePage("goodslist") as GoodsListPage;
            if (tempPage != null)
            {
                // As on load, the goods list is reset to its first tab when shown again.
                tempPage.IsReLoad = true;
                this.frmMain.Navigate(tempPage);
            }
        }
        #endregion

        #region 我的服务
        private void myService_MouseDown(object sender, System.Windows.RoutedEventArgs e)
        {
            // Same login check as the course menu.
            if (string.IsNullOrEmpty(UserSession.Current.UserId))
            {
                ScpMessageBox.Show(TryFindResource("LoginMSG") as string, System.Windows.MessageBoxImage.Exclamation);
                return;
            }
            Page tempPage = ServiceFactory.PageManager.RetrievePage("myServiceList");
            if (tempPage != null)
            {
                this.frmMain.Navigate(tempPage);
            }
        }
        #endregion

        #region 键盘事件
        private void WindowBase_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Only Escape is handled here.
            if (e.Key == Key.Escape)
            {
                // ExitFullScreen is called whenever the video page can be retrieved, whether or
                // not it is the page currently shown.
                var videoPage = ServiceFactory.PageManager.RetrievePage("videoPlayPage") as VideoPlayPage;
                if (videoPage != null)
                {
                    videoPage.ExitFullScreen();
                }
            }
        }
        #endregion
    }
}
