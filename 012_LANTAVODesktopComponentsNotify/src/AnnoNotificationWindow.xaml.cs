/*
 * Shows a small announcement toast that slides in from the right edge of the work area and slides
 * back out when the user opens it. The three-argument constructor fills the title and an
 * HTML-stripped message, stores the announcement id and session values, and hooks Loaded and
 * Closed. On Loaded the window is placed so its bottom sits at TopFrom, and its Left is animated
 * in over 500 ms. Clicking the message or the detail button asks the announcement service to mark
 * the id read, then animates the window off to the right and closes it when the animation
 * completes.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Announcement;
using LANTAVO.Desktop.RestfulService.Record;
using LANTAVO.Desktop.WPF.Utility;
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace LANTAVO.Desktop.Components.Notify
{
    /// <summary>
    /// AnnoNotificationWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AnnoNotificationWindow : WindowBase
    {
        /// <summary>
        /// Source name passed to the operation log and to each exception log written by this
        /// window.
        /// </summary>
        private const string LOG_NAME = "AnnoNotificationWindow";
        #region Prop
        /// <summary>
        /// Title
        /// </summary>
        public string _Title;

        /// <summary>
        /// Message
        /// </summary>
        public string _Msg;

        /// <summary>
        /// Announcement id sent to the service when the detail button marks the announcement read.
        /// </summary>
        private string _annId;

        //访问公告服务需要的参数
        private string _accessToken;

        private string _userId;

        /// <summary>
        /// Only the parameterless constructor fills this field; the three-argument constructor
        /// leaves it null.
        /// </summary>
        private EsCloudDateTimeService _esCloudDateTimeSrv;

        /// <summary>
        /// 距离任务栏顶部的距离
        /// </summary>
        public double TopFrom { get; set; }

        /// <summary>
        /// 公告服务
        /// </summary>
        private IAnnouncementService _announcementSrv;
        /// <summary>
        /// Creates the service on first use, so a window that is never clicked never builds one.
        /// </summary>
        private IAnnouncementService AnnouncementSrv
        {
            get
            {
                if (this._announcementSrv == null)
                {
                    this._announcementSrv = new AnnouncementService();
                }

                return this._announcementSrv;
            }
        }

        /// <summary>
        /// Main widnow handle.
        /// </summary>
        public Window MainWindow { get; set; }
        #endregion

        /// <summary>
        /// Unlike the other constructor, this one does not fill the text blocks and does not hook
        /// Loaded or Closed itself.
        /// </summary>
        public AnnoNotificationWindow()
        {
            InitializeComponent();
            _esCloudDateTimeSrv = EsCloudDateTimeService.Instence();
        }

        public AnnoNotificationWindow(string title, string msg, string id)
        {
            this.InitializeComponent();

            tblTitle.ToolTip = tblTitle.Text = title;

            // Tags and entities are stripped with no length cap (0), while the raw HTML is still
            // kept in _Msg. For example, "<p>Hi&nbsp;all</p>" is shown as "Hiall".
            var message = ReplaceHtmlTag(msg, 0).Trim();
            tblMsg.ToolTip= tblMsg.Text = message;

            _Title = title;
            _Msg = msg;
            _annId = id;

            //访问公告服务需要的参数
            _userId = UserSession.Current.UserId;
            _accessToken = UserSession.Current.AccessToken;

            this.Loaded += this.AnnoNotificationWindow_Loaded;
            this.Closed += new EventHandler(WindowBase_Closed);

        }
        private void AnnoNotificationWindow_Loaded(object sender, RoutedEventArgs e)
        {
            RecordLogWriteHelper.AddOperationLog("Announcement","MessageNotification",LOG_NAME, null, true);
            // Positioning runs only when the sender is this window type, which it is when the
            // constructor above hooks the handler.
            AnnoNotificationWindow annoNotifWin = sender as AnnoNotificationWindow;
            if (annoNotifWin != null)
            {

                // Forces a layout pass so that ActualWidth and ActualHeight reflect the content
                // before they are used to place the window.
                this.UpdateLayout();

                System.Media.SystemSounds.Exclamation.Play();

                var Right = SystemParameters.WorkArea.Right;

                // The creator must set TopFrom before showing the window; if it stays at its
                // default of 0, Top goes negative and the window sits above the top of the screen.
                annoNotifWin.Top = annoNotifWin.TopFrom - annoNotifWin.ActualHeight;

                DoubleAnimation daLeft = new DoubleAnimation();
                daLeft.Duration = new Duration(TimeSpan.FromMilliseconds(500));
                daLeft.From = Right;
                // Slides the window from fully off-screen to flush with the right edge; for
                // example, Right 1920 and width 300 animate Left from 1920 to 1620.
                daLeft.To = Right - annoNotifWin.ActualWidth;

                annoNotifWin.BeginAnimation(AnnoNotificationWindow.LeftProperty, daLeft);
            }
        }

        /// <summary>
        /// Dispatcher.Invoke blocks the caller until the action has run on the window's UI thread;
        /// when called from that thread itself, it runs the action at once.
        /// </summary>
        static void Invoke(Window win, Action a)
        {
            win.Dispatcher.Invoke(a);
        }
        /// <summary>  
        /// 替换HTML标记  
        /// </summary>  
        /// <returns>已经去除后的文字</returns>  
        public static string ReplaceHtmlTag(string html, int length = 0)
        {
            // The first pass drops anything between < and >, and the second drops &...; sequences;
            // a lone < with no closing > is left in place.
            string strText = System.Text.RegularExpressions.Regex.Replace(html, "<[^>]+>", "");
            strText = System.Text.RegularExpressions.Regex.Replace(strText, "&[^;]+;", "");
            // A length of 0 or less means no cap; for example, length 5 on "Hello world" returns
            // "Hello".
            if (length > 0 && strText.Length > length)
                return strText.Substring(0, length);
            return strText;
        }

        private void tblMsg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the message text behaves like the detail button; the null event args are
            // never read there.
            btnDetail_Click(this, null);
        }
        /// <summary>
        /// 查看按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDetail_Click(object sender, RoutedEventArgs e)
        {
            var r = SystemParameters.WorkArea.Right;
            // The read mark is sent with the current session and the Normal message type, and the
            // handlers below only log, so a success leads to no further action.
            new AsyncRequestExecuter<SimpleResponse>()
                .ConfigureRequest(this.AnnouncementSrv.SetAnnouncementRead(this._annId, AnnMessageType.Normal, UserSession.Current))
                .UseResponseHander(res =>
                {
                    if (res == null)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "set announcement read error", "response is empty.");
                        return;
                    }
                })
                .Error((response) =>
                {
                    // Combines the exception text, when there is one, with the raw response body
                    // into a single log entry.
                    StringBuilder errMsg = new StringBuilder();
                    Exception ex = response.ErrorException;
                    if (ex != null)
                    {
                        errMsg.Append(ex);
                    }
                    errMsg.Append(response.Content);
                    LogHelper.ExceptionLog(LOG_NAME, "set announcement read error", errMsg.ToString());
                })
                .Execute();

                // The slide-out does not depend on the response handlers, which only log.
                Invoke(this, () =>
                {
                    DoubleAnimation daLeft = new DoubleAnimation();
                    daLeft.Duration = new Duration(TimeSpan.FromMilliseconds(500));
                    daLeft.Completed += new EventHandler((s, a) => 
                    {
                        // Close runs only when the 500 ms slide-out completes, so the window stays
                        // visible while it moves off-screen.
                        this.Close();
                    });
                    daLeft.From = r - this.ActualWidth;
                    daLeft.To = r;

                    this.BeginAnimation(WindowBase.LeftProperty, daLeft);
                });
        }

        /// <summary>
        /// 窗口关闭时滑出
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WindowBase_Closed(object sender, EventArgs e)
        {
            // Runs the same slide-out from a pool task that marshals back onto the window's
            // dispatcher.
            var r = SystemParameters.WorkArea.Right;
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                Invoke(this, () =>
                {
                    DoubleAnimation daLeft = new DoubleAnimation();
                    daLeft.Duration = new Duration(TimeSpan.FromMilliseconds(500));
                    daLeft.Completed += new EventHandler((s, a) =>
                    {
                        this.Close();
                    });
                    daLeft.From = r - this.ActualWidth;
                    daLeft.To = r;

                    this.BeginAnimation(WindowBase.LeftProperty, daLeft);
                });
            });
        }
    }
}
