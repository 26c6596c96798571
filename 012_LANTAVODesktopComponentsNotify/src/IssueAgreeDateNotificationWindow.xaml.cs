/*
 * Shows a toast listing the issue ids due today and tomorrow; it slides in at the bottom-right of
 * the work area and closes itself after a time set by the server. The constructor loads language
 * resources, reads session values and parks the window off-screen at zero size. initData then
 * fills the two lists on the dispatcher and builds the encrypted account and id parameters.
 * OnContentRendered sizes, positions and slides the window in, then starts a one-shot timer whose
 * length comes from GetShowLimitTime. Clicking a list opens a case page in a supported browser
 * with those parameters, while the ignore controls, the detail button and the timer slide the
 * window out and close it.
 */
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.RestfulService.Issue.Model;
using LANTAVO.Desktop.RestfulService.Record;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace LANTAVO.Desktop.Components.Notify
{
    /// <summary>
    /// IssueAgreeDateNotificationWindow.xaml 的交互逻辑
    /// </summary>
    public partial class IssueAgreeDateNotificationWindow : WindowBase
    {
        /// <summary>
        /// A one-shot timer created by the first StartTimer call; its Elapsed event is raised on a
        /// thread-pool thread, not the UI thread.
        /// </summary>
        private Timer _timer;
        #region Prop
        /// <summary>
        /// Id
        /// </summary>
        public string _id;

        //访问公告服务需要的参数
        private string _accessToken;

        private string _userId;

        private string _deviceId = "";

        /// <summary>
        /// Encrypted text before the @ in the user's mail address; initData sets it, and it is sent
        /// as the account parameter of the case page link.
        /// </summary>
        public String Acc = "";
        /// <summary>
        /// Encrypted comma-joined list of at most 19 of today's ids; it stays empty when today has
        /// no ids, and the link is then built with an empty value.
        /// </summary>
        public String today_BQ001 = "";
        /// <summary>
        /// Same as today_BQ001, built from tomorrow's ids.
        /// </summary>
        public String tomorrow_BQ001 = "";

        private string _serviceRegion;

        /// <summary>
        /// 距离任务栏顶部的距离
        /// </summary>
        public double TopFrom { get; set; }
        private IIssueService _issueSrv;

        private const string LOG_NAME = "IssueAgreeDateNotificationLog";

        /// <summary>
        /// 市场默认浏览器
        /// Key:基础信息中维护的键值
        /// value:浏览器基本信息-版本,显示名称
        /// </summary>
        private IDictionary<string, BrowserInfo> _dicMarketBrowser;
        /// <summary>
        /// Builds the supported-browser table on first use; the table is handed to the browser
        /// helper, and its values give the name and version listed in the not-installed message.
        /// </summary>
        private IDictionary<string, BrowserInfo> DicMarketBrowser
        {
            get
            {
                if (this._dicMarketBrowser == null)
                {
                    this._dicMarketBrowser = new Dictionary<string, BrowserInfo>();
                    this._dicMarketBrowser.Add("Google Chrome", new BrowserInfo(new Version("49.0"), "Chrome"));
                    this._dicMarketBrowser.Add("Microsoft Edge", new BrowserInfo(new Version("42.0"), "Edge"));
                    this._dicMarketBrowser.Add("FIREFOX", new BrowserInfo(new Version("52.9"), "FireFox"));
                    this._dicMarketBrowser.Add("OperaStable", new BrowserInfo(new Version("36.0"), "Opera"));
                }
                return this._dicMarketBrowser;
            }
        }

        private LANTAVO.Desktop.Core.Services.Process.ISubProcessService _subProcessSrv;
        private LANTAVO.Desktop.Core.Services.Process.ISubProcessService SubProcessSrv
        {
            get
            {
                if (this._subProcessSrv == null)
                {
                    this._subProcessSrv = LANTAVO.Desktop.Core.Services.Process.SubProcessService.Instance;
                }
                return this._subProcessSrv;
            }
        }

        /// <summary>
        /// EncryptDES uses the ASCII bytes of these strings as key and IV; DES accepts only 8-byte
        /// values, so any other length makes EncryptDES fall back to returning its input.
        /// </summary>
        private static string key = "CHANGEME";
        private static string iv = "CHANGEIV";
        /// <summary>
        /// Main widnow handle.
        /// </summary>
        public Window MainWindow { get; set; }
        #endregion

        public IssueAgreeDateNotificationWindow()
        {
            // Loads this assembly's language resources for the session language before the XAML is
            // built; TryFindResource in initData and openCrmService reads them.
            LoadLanguageHelper.TryLoadCurrentLanguage(UserSession.Current.Language, new[] { "LANTAVO.Desktop.Components.Notify" });
            InitializeComponent();
            //访问公告服务需要的参数
            _accessToken = UserSession.Current.AccessToken;
            _userId = UserSession.Current.UserId;
            _deviceId = UserSession.Current.DeviceId;

            // Parks the window off-screen at zero size, so nothing is visible until
            // OnContentRendered gives it its real size and position.
            this.Top = -5000;
            this.Left = -5000;
            this.Width = 0;
            this.Height = 0;
            this.TopFrom = SystemParameters.WorkArea.Bottom - 10;
            this.Top = this.TopFrom - this.ActualHeight;

            // The service that GetShowLimitTime queries.
            this._issueSrv = new IssueService();
        }

        /// <summary>
        /// All the work is queued with BeginInvoke, so the method returns before the lists are
        /// filled and before Acc, today_BQ001 and tomorrow_BQ001 are set; a click before that work
        /// runs sees the old values.
        /// </summary>
        public void initData(LANTAVO.Desktop.RestfulService.Issue.Model.IssueLeaveMessage issueLeaveMessage)
        {
            StringBuilder issueCombine_today = new StringBuilder();
            StringBuilder issueCombine_tomorrow = new StringBuilder();
            int today_crmIdsCount = 0;
            int tomorrow_crmIdsCount = 0;
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Nothing is shown or encrypted when the message is missing, when both lists are
                // missing or when both are empty; Acc then stays empty.
                if (issueLeaveMessage == null ||
                    (issueLeaveMessage.today_crmIds == null && issueLeaveMessage.tomorrow_crmIds == null))
                {
                    return;
                }
                if (issueLeaveMessage.today_crmIds == null)
                    today_crmIdsCount = 0;
                else
                    today_crmIdsCount= issueLeaveMessage.today_crmIds.Count;
                if (issueLeaveMessage.tomorrow_crmIds == null)
                    tomorrow_crmIdsCount = 0;
                else
                    tomorrow_crmIdsCount = issueLeaveMessage.tomorrow_crmIds.Count;

                if(today_crmIdsCount <= 0 && tomorrow_crmIdsCount <= 0)
                {
                    return;
                }
                // Suffix placed after each count; for example, 3 ids today give the today title,
                // then "-3", then this suffix.
                string tNumString = TryFindResource("pieces") as string;

                if (today_crmIdsCount <= 0)
                {
                    // A list with no ids hides its whole section instead of showing an empty box.
                    bd_today.Visibility = Visibility.Collapsed;
                }
                else
                {
                    txtTitle_today.Text = (TryFindResource("TodayIssueTitle") as string) 
                        + "-" + issueLeaveMessage.today_crmIds.Count.ToString() + tNumString;
                }
                if (tomorrow_crmIdsCount <= 0)
                {
                    bd_tomorrow.Visibility = Visibility.Collapsed;
                }
                else
                {
                    txtTitle_tomorrow.Text =  (TryFindResource("TomorrowIssueTitle") as string)
                        + "-" + issueLeaveMessage.tomorrow_crmIds.Count.ToString() + tNumString;
                }

                int i = 0;  
                // Every id is added to the panel, but only ids handled while i is below j go into
                // the link string. Because i is incremented first, a j of 20 joins the first 19
                // ids; for example, ids A, B and C give "A,B,C".
                int j = 20; //預設要顯示前20筆 

                try {
                    if (today_crmIdsCount > 0)
                    {
                        foreach (string issueDate in issueLeaveMessage.today_crmIds)
                        {
                            TextBlock display = new TextBlock();
                            tbDefine(display);
                            display.Text = issueDate;
                            wp_today.Children.Add(display);
                            i++;
                            if (i < j)
                            {
                                // A comma is added before every id except the first.
                                if (!"".Equals(issueCombine_today.ToString()))
                                {
                                    issueCombine_today.Append(",");
                                }                              
                                issueCombine_today.Append(issueDate);
                            }
                        }
                    }
                    if (tomorrow_crmIdsCount > 0)
                    {
                        // The counter restarts so that tomorrow's list gets its own 19-id limit.
                        i = 0;  
                        foreach (string issueDate in issueLeaveMessage.tomorrow_crmIds)
                        {
                            TextBlock display = new TextBlock();
                            tbDefine(display);
                            display.Text = issueDate;
                            wp_tomorrow.Children.Add(display);
                            i++;
                            if (i < j)
                            {
                                if (!"".Equals(issueCombine_tomorrow.ToString()))
                                {
                                    issueCombine_tomorrow.Append(",");
                                }
                                issueCombine_tomorrow.Append(issueDate);
                            }
                        }
                    }
                }
                finally
                {
                    // Because this is in a finally block, the parameters are still encrypted from
                    // whatever ids were joined, even if building the text blocks throws.
                    // Split('@')[0] keeps the text before the first @, or the whole string when
                    // there is no @.
                    Acc = EncryptDES(UserSession.Current.UserMail.Split('@')[0]);
                    // An empty join leaves the field at its previous value instead of encrypting
                    // an empty string.
                    if (!"".Equals(issueCombine_today.ToString()))
                    {
                        today_BQ001 = EncryptDES(issueCombine_today.ToString());
                    }
                    if (!"".Equals(issueCombine_tomorrow.ToString()))
                    {
                        tomorrow_BQ001 = EncryptDES(issueCombine_tomorrow.ToString());
                    }
                }
            }));

        }

        private void tbDefine(TextBlock tb)
        {
            // Fixed styling for each id block; the 10 px right and 5 px bottom margins space the
            // blocks apart in their panel.
            tb.Foreground = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString("#2F2F2F");
            tb.FontSize = 14;
            tb.FontFamily = new FontFamily("Microsoft YaHei");
            tb.Margin = new Thickness(0, 0, 10, 5);
        }

        /// <summary>
        /// The real size is set only here, so ActualHeight is measured after UpdateLayout. The
        /// bottom edge ends 10 px above the work-area bottom; for example, bottom 1040 and height
        /// 339 give Top 691.
        /// </summary>
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            this.Width = 330d;
            this.Height = 339d;
            this.ShowInTaskbar = true; //在任务栏显示

            this.UpdateLayout();

            System.Media.SystemSounds.Exclamation.Play();

            var Right = SystemParameters.WorkArea.Right;

            this.TopFrom = SystemParameters.WorkArea.Bottom - 10;
            this.Top = this.TopFrom - this.ActualHeight;

            DoubleAnimation daLeft = new DoubleAnimation();
            daLeft.Duration = new Duration(TimeSpan.FromMilliseconds(500));
            daLeft.From = Right;
            daLeft.To = Right - this.ActualWidth;

            // Slides Left from the right edge to the right edge minus the width over 500 ms.
            this.BeginAnimation(LeftProperty, daLeft);

            // GetShowLimitTime runs synchronously here, so the timer starts only after the limit
            // request returns or its 5 s wait ends.
            this.StartTimer();
        }
        /// <summary>
        /// Dispatcher.Invoke blocks the caller until the action has run on the window's thread; the
        /// callers in this file run it from pool tasks.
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
            // Removes <...> tags and then &...; entities; a length above 0 caps the result.
            string strText = System.Text.RegularExpressions.Regex.Replace(html, "<[^>]+>", "");
            strText = System.Text.RegularExpressions.Regex.Replace(strText, "&[^;]+;", "");
            if (length > 0 && strText.Length > length)
                return strText.Substring(0, length);
            return strText;
        }

       
        /// <summary>
        /// Opens nothing; it only slides the window out from a pool task and closes it when the 500
        /// ms animation completes.
        /// </summary>
        private void btnDetail_Click(object sender, RoutedEventArgs e)
        {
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
        /// <summary>
        /// 系统公告点击公告
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void issueEvaluationNotificationItemControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the item area behaves like the detail button.
            btnDetail_Click(this, null);
        }
        private void btnIgnore_Click(object sender, RoutedEventArgs e)
        {
            // The ignore button takes the same slide-out path as the timer.
            this.WindowBase_Closed(this, null);
        }


        /// <summary>
        /// Shared exit path for the ignore controls and the timer; marshalling through Invoke lets
        /// the timer's pool-thread callback touch the window.
        /// </summary>
        private void WindowBase_Closed(object sender, EventArgs e)
        {
            var Right = SystemParameters.WorkArea.Right;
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
                    daLeft.From = Right - this.ActualWidth;
                    daLeft.To = Right;

                    this.BeginAnimation(WindowBase.LeftProperty, daLeft);
                });
            });
        }

        private void imgIgnore_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.WindowBase_Closed(this, null);
        }

        /// <summary>
        /// 取得顯示停留時間
        /// </summary>
        public double GetShowLimitTime()
        {
            // The value is in minutes; 0.5 means 30 s and is kept on timeout, failure or
            // exception, or when the server returns "0".
            double limitTime = 0.5;
            try
            {
                Task<IRestResponse<SimpleResponse>> limitTimeTask = 
                    this._issueSrv.ShowLimitTime("AgreeDate");
                // A request still running after 5 seconds keeps the default.
                if (limitTimeTask.Wait(5000) && limitTimeTask.Result != null)
                {
                    // Code "0" marks success, and Data is parsed as a number of minutes; for
                    // example, "2" gives a 120000 ms timer. A non-numeric value throws and is
                    // caught below, which keeps 0.5.
                    if ("0".Equals(limitTimeTask.Result.Data.Code))
                    {
                        limitTime = Convert.ToDouble(("0".Equals(limitTimeTask.Result.Data.Data.ToString()) ? "0.5" : limitTimeTask.Result.Data.Data.ToString()));
                    }
                    else
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get show limit time fail.", limitTimeTask.Result.Data.ErrMsg);
                    }
                }
                else
                {
                    LogHelper.ExceptionLog(LOG_NAME, "get show limit time fail.", "Error");
                }
            }
            catch (Exception e)
            {
                LogHelper.ExceptionLog(LOG_NAME, "get show limit time error.", e.Message);
            }
            return limitTime;
        }
        /// <summary>
        /// 計時器
        /// </summary>
        private void StartTimer()
        {
            if (this._timer == null)
            {
                // AutoReset false makes the timer fire once. The interval is fixed when the timer
                // is first created, so later calls restart it with the same length.
                this._timer = new Timer() { AutoReset = false, Interval = TimeSpan.FromMinutes(this.GetShowLimitTime()).TotalMilliseconds};
                this._timer.Elapsed += this._timer_Elapsed;
            }
            this._timer.Start();
        }
        /// <summary>
        /// 計時器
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

        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="original"></param>
        /// <returns></returns>
        public static string EncryptDES(string original)
        {
            try
            {
                // Uses DES with the provider's default CBC mode and PKCS7 padding.
                // Encoding.Default is the system code page, so non-ASCII text can encrypt to
                // different bytes on machines with different code pages.
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                des.Key = Encoding.ASCII.GetBytes(key);
                des.IV = Encoding.ASCII.GetBytes(iv);
                byte[] inputByte = Encoding.Default.GetBytes(original);
                MemoryStream mStream = new MemoryStream();
                CryptoStream cStream = new CryptoStream(mStream, des.CreateEncryptor(), CryptoStreamMode.Write);
                cStream.Write(inputByte, 0, inputByte.Length);
                // FlushFinalBlock writes the padded last block before the buffer is read out as
                // Base64.
                cStream.FlushFinalBlock();
                return Convert.ToBase64String(mStream.ToArray());
            }
            catch
            {
                // Any failure returns the plain input, so a caller cannot tell encrypted output
                // from unencrypted output.
                return original;
            }
        }

        private void openCrmService(String BQ001)
        {
            // Both parameters are URL-escaped, and a null becomes an empty value.
            String url = "http://crm.example/CALI12_CaseManag?AC=" + Uri.EscapeDataString(Acc ?? "") + "&BQ001=" + Uri.EscapeDataString(BQ001 ?? "");
            var supportBrowser = this.DicMarketBrowser;
            String browserFullName;
            // When no supported browser is found, the user gets a message listing each entry's
            // display name and version instead of the link.
            if (!UrlOpenBrowserHelper.TryGetOpenBrowser(supportBrowser, out browserFullName))
            {
                StringBuilder supportInfo = new StringBuilder(this.TryFindResource("NotInstallSupportBorwser1") as string);
                bool isPlus = false;
                foreach (var item in supportBrowser.Values)
                {
                    supportInfo.Append(item.DisplayName);
                    supportInfo.Append(":");
                    supportInfo.Append(item.Version.ToString());
                    // Each entry ends with a separator, and the last one is removed below; for
                    // example, two entries give "A:1.0、B:2.0".
                    supportInfo.Append("、");
                    isPlus = true;
                }
                int strLength = supportInfo.Length;
                if (isPlus && strLength > 0)
                {
                    supportInfo.Remove(strLength - 1, 1);//Delete "、"
                    supportInfo.Append(this.TryFindResource("NotInstallSupportBorwser2") as string);
                }
                ScpMessageBox.Show(supportInfo.ToString(), MessageBoxImage.Information);
            }
            else
            {
                // Opens the URL as a separate process of the browser that was found, then logs the
                // full link.
                System.Diagnostics.Process.Start(browserFullName, url);
                LogHelper.OperationLog(LOG_NAME, "overTimeIssueLink: " + url);
            }
        }

        private void listIssue_tomorrow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The tomorrow list links with tomorrow's parameter, and the today list uses today's.
            this.openCrmService(this.tomorrow_BQ001);
        }

        private void listIssue_today_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.openCrmService(this.today_BQ001);
        }
    }
}
