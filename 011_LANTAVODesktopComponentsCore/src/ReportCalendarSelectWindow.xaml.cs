/*
 * Lets the user pick a report date range, either one of three fixed spans ending today or a custom
 * span, and then opens the report in an external browser. The constructor reads the shell
 * configuration, applies the saved search type through changeSearchType, and for a custom span
 * restores the saved dates. changeSearchType fills the two date pickers, and
 * changeSearchTypeButtonColor marks the active button. On search, btnSearchReport_Click normalizes
 * both dates, records the operation and writes the choices back to the same configuration object.
 * It then passes a CALDATRO to ShowBrower, which builds the query URL and starts a browser chosen
 * from the DicMarketBrowser table.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Services.File;
using LANTAVO.Desktop.RestfulService.Record;
using System.Windows.Navigation;

namespace LANTAVO.Desktop.Components.Core
{
    /// <summary>
    /// ReportCalendarSelectWindow.xaml 的交互逻辑 
    /// </summary>
    public partial class ReportCalendarSelectWindow : WindowBase
    {
        IDictionary<string, BrowserInfo> _dicMarketBrowser;
        /// <summary>
        /// 现在支持的浏览器信息
        /// </summary>
        private IDictionary<string, BrowserInfo> DicMarketBrowser
        {
            get
            {
                // Built once on first access. ShowBrower hands these four entries, each a key
                // paired with a BrowserInfo of version and display name, to UrlOpenBrowserHelper,
                // and lists them in its message when no browser is found.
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

        IShellConfigService _shellConfigSrv;
        private IShellConfigService ShellConfigSrv
        {
            get
            {
                // Created lazily, so the constructor's Read and the search button's Write go
                // through the same service instance.
                if (this._shellConfigSrv == null)
                {
                    this._shellConfigSrv = new ShellConfigService();
                }
                return this._shellConfigSrv;
            }
        }

        /// <summary>
        /// Loaded once in the constructor, then changed and written back on search, so the last
        /// chosen type and dates become the defaults for the next window.
        /// </summary>
        private ShellConfig _config;

        private const string LOG_NAME = "ReportCalendarSelect";

        private string serviceCode = "";

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="serviceCode"></param>
        /// <param name="parentWindow"></param>
        public ReportCalendarSelectWindow(string serviceCode, Window parentWindow, string userId = "", string roleId = "", string accessToken = "", string userAccount = "")
        {
            InitializeComponent();
            if (parentWindow != null)
            {
                this.ParentWindow = parentWindow;
                this.Owner = parentWindow;
            }
            this.serviceCode = serviceCode;
            this.userId = userId;
            this.roleId = roleId;
            this.accessToken = accessToken;
            this.userAccount = userAccount;

            this._config = ShellConfigSrv.Read();

            // An empty saved type falls back to one year. Any other unknown text is normalized by
            // the default branch of changeSearchType.
            if (string.IsNullOrEmpty(this._config.CaldatroViewSearchType))
            {
                this.searchType = "nearly a year";
            }
            else
            {
                this.searchType = this._config.CaldatroViewSearchType;
            }

            // changeSearchType runs first so the presets fill the pickers. For a custom span it
            // leaves them untouched and the saved dates are applied below. If either saved date is
            // empty, the pickers keep whatever they already held.
            changeSearchType();
            if ("self define" == this.searchType)
            {
                if (!String.IsNullOrEmpty(this._config.CaldatroViewStartDate) && !String.IsNullOrEmpty(this._config.CaldatroViewEndDate))
                {
                    this.dpSearchStartDate.SelectedDate = DateTime.Parse(this._config.CaldatroViewStartDate);
                    this.dpSearchEndDate.SelectedDate = DateTime.Parse(this._config.CaldatroViewEndDate);
                }
            }
        }

        public Window ParentWindow { get; set; }

        void Owner_StateChanged(object sender, EventArgs e)
        {
            // Setting Topmost to true and then false raises this window above others once, without
            // keeping it pinned on top.
            this.Topmost = true;
            this.Topmost = false;
        }

        void Owner_Activated(object sender, EventArgs e)
        {
            this.Topmost = true;
            this.Topmost = false;
        }

        /// <summary>
        /// 显示窗口
        /// </summary>
        public void ShowWindow()
        {
            // Runs on the window's dispatcher so callers on other threads can open it. ShowDialog
            // blocks until the window closes.
            this.Dispatcher.Invoke(new Action(() =>
            {
                Window ownerWindow = this.ParentWindow;
                this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // Centers on the owner by hand: with owner Left 100, Width 800 and ActualWidth
                // 400, Left becomes 100 + (800 - 400) / 2 = 300. Top is computed the same way from
                // the heights.
                this.Left = ownerWindow.Left + (ownerWindow.Width - this.ActualWidth) / 2;
                this.Top = ownerWindow.Top + (ownerWindow.Height - this.ActualHeight) / 2;
                this.ShowDialog();
            }));
        }

        private void LinkClickHandler(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            string url;
            // Absolute URIs use AbsoluteUri, and relative ones keep their text as written.
            if (e.Uri.IsAbsoluteUri)
            {
                url = e.Uri.AbsoluteUri;
            }
            else
            {
                url = e.Uri.OriginalString;
            }
            Process.Start(new ProcessStartInfo(url));
            // Marking the event handled stops the routed event from travelling further once the
            // external process has been started.
            e.Handled = true;
        }

        /// <summary>
        /// 日期STARTからENDを設定する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dpSearchStartDate_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            DatePicker datePicker = (DatePicker)sender;
            // Keeps end from falling before start: picking a start on day 10 while end is on day 5
            // moves end to day 10. DisplayDateStart then hides the earlier days in the end
            // calendar. A null on either side makes the comparison false, so nothing is moved.
            if (this.dpSearchEndDate.SelectedDate != null && this.dpSearchEndDate.SelectedDate < datePicker.SelectedDate)
            {
                this.dpSearchEndDate.SelectedDate = datePicker.SelectedDate;
            }
            this.dpSearchEndDate.DisplayDateStart = datePicker.SelectedDate;
        }

        /// <summary>
        /// 日期ENDからSTARTを設定する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dpSearchEndDate_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            DatePicker datePicker = (DatePicker)sender;
            // Mirror rule: an end earlier than the current start pulls start back to the end date,
            // so start <= end holds whichever picker changes.
            if (this.dpSearchStartDate.SelectedDate != null && this.dpSearchStartDate.SelectedDate > datePicker.SelectedDate)
            {
                this.dpSearchStartDate.SelectedDate = datePicker.SelectedDate;
            }
        }

        private string searchType = "";
        private string userId = "";
        private string roleId = "";
        private string accessToken = "";
        private string userAccount = "";

        private void btnSearchReport_Click(object sender, RoutedEventArgs e)
        {
            // Reads the picker's displayed text rather than SelectedDate, parses it with the
            // current culture through Convert.ToDateTime, and rewrites it as yyyy-MM-dd with en-US
            // formatting. A locally formatted short date therefore becomes a fixed year-month-day
            // string.
            String startDate = dpSearchStartDate.Text.ToString();
            if (!String.IsNullOrEmpty(startDate))
            {
                System.Globalization.DateTimeFormatInfo preferDateFormat = new System.Globalization.CultureInfo("en-US").DateTimeFormat;
                startDate = Convert.ToDateTime(startDate).ToString("yyyy-MM-dd", preferDateFormat);
            }
            else
            {
                // An empty picker logs, shows the ShowDateError resource and returns before
                // anything is recorded, saved or opened. The end date below follows the same rule.
                LogHelper.ExceptionLog(LOG_NAME, "select date error.", "date not finish");
                ScpMessageBox.Show(this.TryFindResource("ShowDateError").ToString(), MessageBoxImage.Information);
                return;
            }
            String endDate = dpSearchEndDate.Text.ToString();
            if (!String.IsNullOrEmpty(endDate))
            {
                System.Globalization.DateTimeFormatInfo preferDateFormat = new System.Globalization.CultureInfo("en-US").DateTimeFormat;
                endDate = Convert.ToDateTime(endDate).ToString("yyyy-MM-dd", preferDateFormat);
            }
            else
            {
                LogHelper.ExceptionLog(LOG_NAME, "select date error.", "date not finish");
                ScpMessageBox.Show(this.TryFindResource("ShowDateError").ToString(), MessageBoxImage.Information);
                return;
            }
            StringBuilder sb = new StringBuilder();
            // The record text has the form "search nearly a year:start~end", built from the
            // current searchType and the normalized dates.
            sb.Append("search ");
            sb.Append(searchType);
            sb.Append(":");
            sb.Append(startDate + "~" + endDate);
            RecordLogWriteHelper.AddOperationRecordLog("CaldatroView", sb.ToString(), roleId, "LANTAVOMain", userId, true, true);

            // Saved before the browser is launched, so the chosen type and dates persist even if
            // ShowBrower fails.
            this._config.CaldatroViewSearchType = this.searchType;
            this._config.CaldatroViewStartDate = startDate;
            this._config.CaldatroViewEndDate = endDate;
            this.ShellConfigSrv.Write(this._config);

            CALDATRO caldatro = new CALDATRO();
            caldatro.serviceCode = serviceCode;
            caldatro.startDate = startDate;
            caldatro.endDate = endDate;
            caldatro.userAccount = userAccount;
            // The JSON only feeds the operation log; ShowBrower reads the object's fields
            // directly.
            string js = JsonHelper.SerializeObject(caldatro, true, false, "yyyy-MM-dd HH:mm:ss");
            LogHelper.OperationLog(LOG_NAME, "js:" + js);
            ShowBrower(caldatro);
            this.Close();
        }

        /// <summary>
        /// 打开浏览器
        /// </summary>
        /// <param name="caldatro"></param>
        private void ShowBrower(CALDATRO caldatro)
        {
            // Query order is accessToken, userAccount, startDate, endDate. Token and account are
            // escaped, and a null becomes an empty value. The dates are appended as they are,
            // since they contain only digits and hyphens.
            StringBuilder sbUrl = new StringBuilder(ApplicationParameter.CaldatroViewURL);
            sbUrl.Append("?accessToken=");
            sbUrl.Append(Uri.EscapeDataString(accessToken ?? ""));
            sbUrl.Append("&userAccount=");
            sbUrl.Append(Uri.EscapeDataString(caldatro.userAccount ?? ""));
            sbUrl.Append("&startDate=");
            sbUrl.Append(caldatro.startDate);
            sbUrl.Append("&endDate=");
            sbUrl.Append(caldatro.endDate);

            try
            {
                IDictionary<string, BrowserInfo> dicMarketBrowsers = this.DicMarketBrowser;
                string appName;
                // When the helper yields a program name, that program is started with the full URL
                // as its argument.
                if (UrlOpenBrowserHelper.TryGetOpenBrowser(dicMarketBrowsers, out appName))
                {
                    Process.Start(appName, sbUrl.ToString());
                }
                else
                {
                    /*提示 操作：根据以下浏览器信息，安装指定浏览器。\n	浏览器名称1：版本：\n	浏览器名称2：版本：*/
                    StringBuilder infoMessage = new StringBuilder(this.TryFindResource("NotInstallSupportBorwser1") as string);
                    bool hasBrowser = false;
                    // The message is the first resource text, then DisplayName:Version for each
                    // entry followed by 、, then the second resource text.
                    foreach (var item in dicMarketBrowsers.Values)
                    {
                        infoMessage.Append(item.DisplayName);
                        infoMessage.Append(":");
                        infoMessage.Append(item.Version.ToString());
                        infoMessage.Append("、");
                        hasBrowser = true;
                    }
                    // Removes the trailing 、 left by the loop. With an empty table there is no
                    // separator to remove, so the suffix is not appended either.
                    int messageLength = infoMessage.Length;
                    if (hasBrowser && messageLength > 0)
                    {
                        infoMessage.Remove(messageLength - 1, 1);
                        infoMessage.Append(this.TryFindResource("NotInstallSupportBorwser2") as string);
                    }

                    ScpMessageBox.Show(infoMessage.ToString(), MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog("ToolboxPage", "Browser Start URL error", ex);
                // Any failure above is logged, and the URL string itself is then handed to
                // Process.Start as a fallback.
                Process.Start(sbUrl.ToString());
            }
        }

        /// <summary>
        /// Each of the four buttons sets a fixed searchType text and re-runs changeSearchType.
        /// These texts must match the switch cases below and the values saved in the configuration.
        /// </summary>
        private void btnSearchType1_Click(object sender, RoutedEventArgs e)
        {
            this.searchType = "nearly a year";
            changeSearchType();
        }

        private void btnSearchType2_Click(object sender, RoutedEventArgs e)
        {
            this.searchType = "nearly half a year";
            changeSearchType();
        }

        private void btnSearchType3_Click(object sender, RoutedEventArgs e)
        {
            this.searchType = "nearly three months";
            changeSearchType();
        }

        private void btnSearchType4_Click(object sender, RoutedEventArgs e)
        {
            this.searchType = "self define";
            changeSearchType();
        }

        private void changeSearchType()
        {
            // Preset spans end on today's date, and their start is the current time minus 3, 6 or
            // 12 months. Self define keeps the picker values. Any other text falls into the
            // default branch and is rewritten to nearly a year, so the saved value and the button
            // highlight stay consistent.
            switch (this.searchType)
            {
                case "nearly three months":
                    this.dpSearchStartDate.SelectedDate = DateTime.Now.AddMonths(-3);
                    this.dpSearchEndDate.SelectedDate = DateTime.Now.Date;
                    break;
                case "nearly half a year":
                    this.dpSearchStartDate.SelectedDate = DateTime.Now.AddMonths(-6);
                    this.dpSearchEndDate.SelectedDate = DateTime.Now.Date;
                    break;
                case "self define":
                    break;
                case "nearly a year":
                default:
                    this.searchType = "nearly a year";
                    this.dpSearchStartDate.SelectedDate = DateTime.Now.AddMonths(-12);
                    this.dpSearchEndDate.SelectedDate = DateTime.Now.Date;
                    break;
            }
            changeSearchTypeButtonColor();
        }

        private void changeSearchTypeButtonColor()
        {
            string cindition = this.searchType;
            // Resets all four buttons to the normal brushes and disables the date panel first. The
            // switch then highlights exactly one button, and only self define re-enables manual
            // date entry.
            spDateSelect.IsEnabled = false;
            this.btnSearchType1.Background = new BrushConverter().ConvertFromString("#FFDDDDDD") as SolidColorBrush;
            this.btnSearchType1.Foreground = new BrushConverter().ConvertFromString("#FF000000") as SolidColorBrush;
            this.btnSearchType2.Background = new BrushConverter().ConvertFromString("#FFDDDDDD") as SolidColorBrush;
            this.btnSearchType2.Foreground = new BrushConverter().ConvertFromString("#FF000000") as SolidColorBrush;
            this.btnSearchType3.Background = new BrushConverter().ConvertFromString("#FFDDDDDD") as SolidColorBrush;
            this.btnSearchType3.Foreground = new BrushConverter().ConvertFromString("#FF000000") as SolidColorBrush;
            this.btnSearchType4.Background = new BrushConverter().ConvertFromString("#FFDDDDDD") as SolidColorBrush;
            this.btnSearchType4.Foreground = new BrushConverter().ConvertFromString("#FF000000") as SolidColorBrush;
            switch (cindition)
            {
                case "self define":
                    spDateSelect.IsEnabled = true;
                    this.btnSearchType4.Background = new BrushConverter().ConvertFromString("#FF0090f3") as SolidColorBrush;
                    this.btnSearchType4.Foreground = new BrushConverter().ConvertFromString("#FFFFFFFF") as SolidColorBrush;
                    break;
                case "nearly three months":
                    this.btnSearchType3.Background = new BrushConverter().ConvertFromString("#FF0090f3") as SolidColorBrush;
                    this.btnSearchType3.Foreground = new BrushConverter().ConvertFromString("#FFFFFFFF") as SolidColorBrush;
                    break;
                case "nearly half a year":
                    this.btnSearchType2.Background = new BrushConverter().ConvertFromString("#FF0090f3") as SolidColorBrush;
                    this.btnSearchType2.Foreground = new BrushConverter().ConvertFromString("#FFFFFFFF") as SolidColorBrush;
                    break;
                case "nearly a year":
                default:
                    this.btnSearchType1.Background = new BrushConverter().ConvertFromString("#FF0090f3") as SolidColorBrush;
                    this.btnSearchType1.Foreground = new BrushConverter().ConvertFromString("#FFFFFFFF") as SolidColorBrush;
                    break;
            }
        }

        private void searchTypeBtnColor(bool isClick)
        {
        }
    }

    /// <summary>
    /// TBBの送信情報を取得する、クラス
    /// </summary>
    public class CALDATRO
    {
        /// <summary>
        /// The date properties hold yyyy-MM-dd strings set by btnSearchReport_Click, and ShowBrower
        /// copies them into the URL unchanged.
        /// </summary>
        public String serviceCode { set; get; }
        public String startDate { set; get; }
        public String endDate { set; get; }
        public String userAccount { set; get; }
    }

}
