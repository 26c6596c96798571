/*
 * Shows a toast-style announcement window built from command-line arguments: "id" names the
 * announcement, and "ti", "th", "cu" and "sr" give the title, theme, cover URL and service region
 * for the item control. The constructor parks the window off-screen at zero size.
 * OnContentRendered sizes it, plays a sound, slides it in from the right of the work area and
 * starts a one-shot timer whose length in minutes comes from the announcement service. Detail
 * opens an AnnouncementViewWindow for a numeric id, and detail, ignore and the timer all slide the
 * window out and close it when the animation ends.
 */
using RestSharp;
using LANTAVO.Common.Command;
using LANTAVO.Desktop.Components.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService.Announcement;
using System;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Timer = System.Timers.Timer;
namespace LANTAVO.Desktop.Client.Announcement
{
    /// <summary>
    /// Interaction logic for NotificationWindow.xaml
    /// </summary>
    public partial class NotificationWindow : WindowBase
    {
        /// <summary>
        /// One-shot timer made by StartTimer. Elapsed fires on a thread-pool thread, so the close
        /// path goes through the dispatcher.
        /// </summary>
        private Timer _timer = null;
        /// <summary>
        /// Title
        /// </summary>
        public string _title;
        /// <summary>
        /// Theme
        /// </summary>
        public string _theme;
        ///<summary>
        /// Pictures URL
        /// </summary>
        public string _coverUrl;
        /// <summary>
        /// Announcement Id
        /// </summary>
        public string _id;
        /// <summary>
        /// Access token
        /// </summary>
        private string _accessToken;
        /// <summary>
        /// User Id
        /// </summary>
        private string _userId;
        /// <summary>
        /// Service Region
        /// </summary>
        private string _serviceRegion;
        private CommandArgs _args = null;

        private IAnnouncementService _announcementSrv;
        private const string LOG_NAME = "AnnouncementLog";
        public double TopFrom { get; set; }


        public Window MainWindow { get; set; }
        private string _deviceId = "";


        /// <summary>
        /// Constructor
        /// </summary>
        public NotificationWindow()
        {
            LoadLanguageHelper.TryLoadCurrentLanguage(UserSession.Current.Language,
                "LANTAVO.Desktop.RestfulService",
                "LANTAVO.Desktop.WPF.Utility",
                "LANTAVO.Desktop.Core",
                "LANTAVO.Desktop.Components.Core",
             "LANTAVO.Desktop.Client.Announcement");
            InitializeComponent();
            _accessToken = UserSession.Current.AccessToken;
            _userId = UserSession.Current.UserId;
            _deviceId = UserSession.Current.DeviceId;
            _args = App.My_CommandArg;
            // Any missing key leaves its field null, and that null is passed on to the item
            // control below.
            if (App.My_CommandArg != null && App.My_CommandArg.ArgPairs.Count > 0)
            {
                if (_args.ArgPairs.ContainsKey("id"))
                {
                    _id = _args.ArgPairs["id"];
                }
                if (App.My_CommandArg.ArgPairs.ContainsKey("ti"))
                {
                    _title = _args.ArgPairs["ti"];
                }
                if (App.My_CommandArg.ArgPairs.ContainsKey("th"))
                {
                    _theme = _args.ArgPairs["th"];
                }
                if (App.My_CommandArg.ArgPairs.ContainsKey("cu"))
                {
                    _coverUrl = _args.ArgPairs["cu"];
                }
                if (App.My_CommandArg.ArgPairs.ContainsKey("sr"))
                {
                    _serviceRegion = _args.ArgPairs["sr"];
                }
            }
            // Off-screen at (-5000, -5000) with zero size, the window stays invisible until
            // OnContentRendered places it.
            this.Top = -5000;
            this.Left = -5000;
            this.Width = 0;
            this.Height = 0;

            this.notificationListItemControl.Title = _title;
            this.notificationListItemControl.Theme = _theme;
            this.notificationListItemControl.CoverUrl = _coverUrl;
            this.notificationListItemControl.ServiceRegion = _serviceRegion;
            this._announcementSrv = new AnnouncementService();
        }
        /// <summary>
        /// When the window content is rendered
        /// </summary>
        /// <param name="e"></param>
        protected override void OnContentRendered(EventArgs e)
        {

            base.OnContentRendered(e);

            // UpdateLayout after the fixed 330 by 210 size makes ActualWidth and ActualHeight
            // current for the placement below.
            this.Width = 330;
            this.Height = 210;
            this.ShowInTaskbar = true;
            this.UpdateLayout();
            System.Media.SystemSounds.Exclamation.Play();
            var screenWith = SystemParameters.WorkArea.Right;

            // Example: a work area bottom of 1040 and a height of 210 give TopFrom 1030 and Top
            // 820.
            TopFrom = SystemParameters.WorkArea.Bottom - 10;
            this.Top = TopFrom - this.ActualHeight;
            // Left goes from the work area's right edge to that edge minus the width in 500 ms.
            // With Right at 1920 and a width of 330, it moves from 1920 to 1590.
            DoubleAnimation GoToLeft = new DoubleAnimation();
            GoToLeft.Duration = new System.Windows.Duration(TimeSpan.FromMilliseconds(500));
            GoToLeft.From = screenWith;
            GoToLeft.To = screenWith - this.ActualWidth;
            this.BeginAnimation(Window.LeftProperty, GoToLeft);

            // The first StartTimer call waits on the UI thread for up to 5 seconds while the limit
            // is fetched.
            StartTimer();
        }

        /// <summary>
        /// Synchronous: the calling thread waits until the action has run on the window's
        /// dispatcher.
        /// </summary>
        private static void Invoke(Window win, Action a)
        {
            win.Dispatcher.Invoke(a);
        }
        /// <summary>
        /// Rid html tag
        /// </summary>
        /// <param name="html"></param>
        /// <returns></returns>
        public static string ReplaceHtmlTag(string html, int length = 0)
        {
            // Tags go first, then entities are deleted rather than decoded. "<p>x&nbsp;y</p>"
            // gives "x&nbsp;y" and then "xy", and with length 1 the result is "x". A length of 0
            // or less keeps the whole text.
            string str = Regex.Replace(html, @"<[^>]+>", "");
            str = Regex.Replace(str, @"&[^;]+;", "");
            if (length > 0 && str.Length > length)
            {
                return str.Substring(0, length);
            }

            return str;
        }
        /// <summary>
        /// btnDetail click
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event</param>
        private void btnDetail_Click(object sender, RoutedEventArgs e)
        {
            // The detail window opens only when the "id" argument is present and numeric; the
            // slide-out below runs either way.
            long annId;
            if (long.TryParse(_id, out annId))
            {
                // No Owner is set on the new window, so it stays open after this notification
                // closes.
                new AnnouncementViewWindow() { AnnId = annId, WindowStartupLocation = WindowStartupLocation.CenterScreen }.Show();
            }

            var screenWith = SystemParameters.WorkArea.Right;
            // Close runs in the animation's Completed handler, after the 500 ms slide-out.
            Task.Factory.StartNew(() =>
            {
                Invoke(this, () =>
                {
                    DoubleAnimation GoToLeft = new DoubleAnimation();
                    GoToLeft.Duration = new System.Windows.Duration(TimeSpan.FromMilliseconds(500));
                    GoToLeft.Completed += (s, a) => { this.Close(); };
                    GoToLeft.From = screenWith - this.ActualWidth;
                    GoToLeft.To = screenWith;
                    this.BeginAnimation(Window.LeftProperty, GoToLeft);
                });
            });
        }
        private void notificationListItemControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the item itself behaves like the detail button.
            btnDetail_Click(this, null);
        }
        private void btnIgnore_Click(object sender, RoutedEventArgs e)
        {
            WindowBase_Closed(this, null);
        }


        private void WindowBase_Closed(object sender, EventArgs e)
        {
            var screenWith = SystemParameters.WorkArea.Right;
            // Can be reached from the timer's thread-pool thread because the task hands the
            // animation to the window's dispatcher. Left moves back to the work area's right edge
            // over 500 ms, then Close runs.
            Task.Factory.StartNew(() =>
            {
                Invoke(this, () =>
                {
                    DoubleAnimation GoToLeft = new DoubleAnimation();
                    GoToLeft.Duration = new System.Windows.Duration(TimeSpan.FromMilliseconds(500));
                    GoToLeft.Completed += (s, a) => { this.Close(); };
                    GoToLeft.From = screenWith - this.ActualWidth;
                    GoToLeft.To = screenWith;
                    this.BeginAnimation(Window.LeftProperty, GoToLeft);
                });
            });
        }

        private void imgIgnore_MouseDown(object sender, MouseButtonEventArgs e)
        {
            WindowBase_Closed(this, null);
        }

        private void imgDetail_MouseDown(object sender, MouseButtonEventArgs e)
        {
            btnDetail_Click(this, null);
        }
        public double GetShowLimitTime()
        {
            // The value is in minutes. It stays 5 on a timeout, a null result, a code other than
            // "0", or an exception, and a timeout and a null result share the "Error" log entry.
            double ShowLimitTime = 5.0;
            try
            {
                var getAnnShowLimitTime = _announcementSrv.GetAnnShowLimitTime();
                // Blocks for at most 5 seconds; if the task has not finished by then, the default
                // is kept.
                if (getAnnShowLimitTime.Wait(5000) && getAnnShowLimitTime.Result != null)
                {
                    if (getAnnShowLimitTime.Result.Data.Code == "0")
                    {
                        ShowLimitTime = Convert.ToDouble(getAnnShowLimitTime.Result.Data.Data.ToString() == "0" ? "5" : getAnnShowLimitTime.Result.Data.Data.ToString());
                    }
                    else
                    { LANTAVO.Common.LogHelper.ExceptionLog(LOG_NAME, "get show limit time fail.", getAnnShowLimitTime.Result.Data.ErrMsg); }
                }
                else
                { LANTAVO.Common.LogHelper.ExceptionLog(LOG_NAME, "get show limit time fail.", "Error"); }
            }
            catch (Exception ex)
            {

                LANTAVO.Common.LogHelper.ExceptionLog(LOG_NAME, "get show limit time error.", ex.Message);
            }
            return ShowLimitTime;
        }

        /// <summary>
        /// Start the timer that closes the window after the display time
        /// </summary>
        private void StartTimer()
        {
            if (this._timer == null)
            {
                // Fires once because AutoReset is false. Example: 5 minutes gives 300000 ms.
                this._timer = new Timer() { AutoReset = false, Interval = TimeSpan.FromMinutes(GetShowLimitTime()).TotalMilliseconds};
                this._timer.Elapsed += new ElapsedEventHandler(this._timer_Elapsed);

            }

            // Later calls restart the existing timer with its original interval and do not ask the
            // service again.
            this._timer.Start();
        }

        /// <summary>
        /// Close the window when the display time is up
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (this._timer == null)
            {
                return;
            }
            WindowBase_Closed(this, null);

        }

    }
}
