/*
 * Presents the available login methods in a picker window and hands control to the one the user
 * chooses. The constructor shows either the WeChat entry (CN area) or the ES headquarters entry
 * (other areas), reading the area flag from ApplicationContext, while the ERP and cloud handlers
 * read UserSession's flag instead. Each window-based choice hides this picker, opens the chosen
 * login window as a modal dialog owned by it, and closes the picker once that dialog returns. The
 * ERP choice instead checks for a readable cached login file and raises ERPLogin. Hover handlers
 * swap a border's background and resize one icon.
 */
using System;
using System.IO;
using System.Windows;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Shell.Account.Wechat;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.Shell.Account.EService;
using LANTAVO.Desktop.Shell.Account.ESCloud;
using LANTAVO.Desktop.Core.Services.LogBin;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;

namespace LANTAVO.Desktop.Shell.Account
{
    public partial class LoginWindow : WindowBase
    {
        /// <summary>
        /// Raised by ERP_Login with this window as sender and null args, after the window is
        /// hidden; a subscriber must be attached before that point, since the delegate is invoked
        /// directly.
        /// </summary>
        public EventHandler<EventArgs> ERPLogin;
        /// <summary>
        /// Loaded once per window from the resource assembly and reused as the hover background by
        /// Border_MouseEnter.
        /// </summary>
        BitmapImage borderImage = new BitmapImage(new Uri(@"pack://application:,,,/LANTAVO.Desktop.Resource;component/Images/imgFrame.png", System.UriKind.RelativeOrAbsolute));

        public LoginWindow()
        {
            InitializeComponent();

            if (ApplicationContext.Current.IsCNArea)
            {
                LoginES.Visibility = System.Windows.Visibility.Collapsed;
                LoginWeChat.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                LoginES.Visibility = System.Windows.Visibility.Visible;
                LoginWeChat.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 微信扫描登录
        /// </summary>
        private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Hiding first and closing only after ShowDialog returns means the picker is never
            // visible again while or after the chosen login window runs.
            this.Hide();
            WechatLoginWindow wechat = new WechatLoginWindow();
            wechat.Owner = Window.GetWindow(this);

            wechat.ShowDialog();
            this.Close();
        }

        public void ERP_Login()
        {
            // Non-CN users get a "function not open" warning and the picker stays open.
            if (!UserSession.Current.IsCNArea)
            {
                ScpMessageBox.Show((TryFindResource("FunctionNotOpen") as string), (TryFindResource("Warning") as string), ScpMessageButtonType.OK, System.Windows.MessageBoxImage.Asterisk);
                return;
            }
            LogBin logBin;
            ILogBinReadService lb = new LogBinReadService();
            // Reads e.g. %TEMP%\SCP\Users\login.bin; only whether parsing succeeds matters here,
            // and on failure the ERPLoginMsg prompt is shown without raising ERPLogin.
            if (!lb.TryParseLogBin(Path.Combine(Path.GetTempPath(), "SCP", "Users", "login.bin"),
                                   out logBin))
            {
                ScpMessageBox.Show((TryFindResource("ERPLoginMsg") as string), System.Windows.MessageBoxImage.Exclamation);
                return;
            }
            this.Hide();
            ERPLogin(this, null);
            this.Close();
        }

        /// <summary>
        /// ERP登录
        /// </summary>
        private void Image_MouseLeftButtonUp_1(object sender, MouseButtonEventArgs e)
        {
            ERP_Login();
        }

        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            (sender as Border).Background = new ImageBrush(borderImage);
        }

        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as Border).Background = (SolidColorBrush)new BrushConverter().ConvertFromString("#00000000");
        }

        /// <summary>
        /// ES总部登录
        /// </summary>
        private void Image_MouseLeftButtonUp_ESLogin(object sender, MouseButtonEventArgs e)
        {
            // Same hide, modal dialog, close sequence as the WeChat path, with no area check.
            this.Hide();
            EServiceLoginWindow es = new EServiceLoginWindow();
            es.Owner = Window.GetWindow(this);
            es.ShowDialog();
            this.Close();
        }

        /// <summary>
        /// ES云协同登录
        /// </summary>
        private void Image_MouseLeftButtonUp_CloudLogin(object sender, MouseButtonEventArgs e)
        {
            // Same area gate as ERP_Login: cloud login is offered only when the session is in the
            // CN area.
            if (!UserSession.Current.IsCNArea)
            {
                ScpMessageBox.Show((TryFindResource("FunctionNotOpen") as string), (TryFindResource("Warning") as string), ScpMessageButtonType.OK, System.Windows.MessageBoxImage.Asterisk);
                return;
            }
            this.Hide();
            ESCloudLoginWindow es = new ESCloudLoginWindow();
            es.Owner = Window.GetWindow(this);
            es.ShowDialog();
            this.Close();
        }

        private void Border_MouseEnter_1(object sender, MouseEventArgs e)
        {
            // Hover enlarges the icon from 36 to 42 pixels; Border_MouseLeave_1 restores 36.
            imgZentelix.Width = 42;
        }

        private void Border_MouseLeave_1(object sender, MouseEventArgs e)
        {
            imgZentelix.Width = 36;
        }
    }
}
