/*
 * Shows knowledge-base search results and single articles in a WPF window, driven by a SearchArgs
 * built from the command line. The constructor parses the startup arguments and loads the
 * language, and the Loaded handler hands them to ShowArgs, which either opens an article or runs a
 * search. A window hook catches WM_COPYDATA from a later launch, replaces the shared
 * App.My_CommandArg and calls ShowArgs again. Searches and detail lookups are async REST requests
 * whose handlers are queued onto the window's dispatcher before they touch controls, and transport
 * errors are only logged.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using LANTAVO.Common;
using LANTAVO.Common.Command;
using LANTAVO.Common.NativeMethods;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.RestfulService.KnowledgeBase.Model;
using LANTAVO.Desktop.WPF.Utility;
using RestSharp;

namespace LANTAVO.Desktop.Client.Search
{
    /// <summary>
    /// The knowledge search window: a search box over the user's product's articles, and the
    /// detail of one article (-showdetail Y -ki id). A second launch forwards its command line
    /// here as WM_COPYDATA (App), and the window shows what that command line asks for.
    /// </summary>
    public partial class MainWindow : WindowBase
    {
        private const string LOG_NAME = "Search";

        /// <summary>
        /// Replaced on every ShowArgs call, so later searches and detail lookups use the token,
        /// user and product of the latest forwarded launch.
        /// </summary>
        private SearchArgs _args;

        public MainWindow()
        {
            _args = SearchArgs.Parse(App.My_CommandArg);
            // The same language the App loads on a second launch, so its FindWindow finds this
            // window by the "SearchTitle" text.
            LoadLanguage(_args.SessionKey);
            InitializeComponent();
            App.MainWindow = this;
        }

        private static void LoadLanguage(string sessionKey)
        {
            // Only the exact key "scp_session_zentelix" reads the Zentelix shell config; any other
            // key, including an empty one, reads the default config.
            string language = "scp_session_zentelix".Equals(sessionKey)
                ? new ZentelixShellConfigService().Read().Language
                : new ShellConfigService().Read().Language;
            LoadLanguageHelper.TryLoadCurrentLanguage(language, "LANTAVO.Desktop.RestfulService", "LANTAVO.Desktop.WPF.Utility",
                "LANTAVO.Desktop.Core", "LANTAVO.Desktop.Components.Core", "LANTAVO.Desktop.Client.Search");
        }

        private void WindowBase_Loaded(object sender, RoutedEventArgs e)
        {
            ShowArgs(_args);
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The window handle exists only from OnSourceInitialized on, so the hook is added here
            // rather than in the constructor.
            var source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            if (source != null)
            {
                source.AddHook(WndProc);
            }
        }

        private IntPtr WndProc(IntPtr hWnd, int msg, IntPtr wideParam, IntPtr longParam, ref bool handled)
        {
            if (msg == User32.WM_COPYDATA)
            {
                // An empty lpData is skipped, but the message is still marked handled.
                var cds = (User32.CopyDataStruc)Marshal.PtrToStructure(longParam, typeof(User32.CopyDataStruc));
                if (!string.IsNullOrEmpty(cds.lpData))
                {
                    // The forwarded text is split on single spaces and replaces the shared
                    // arguments before the window shows what they ask for.
                    App.My_CommandArg = CommandLine.Parse(cds.lpData.Split(' '));
                    ShowArgs(SearchArgs.Parse(App.My_CommandArg));
                }
                handled = true;
            }
            return IntPtr.Zero;
        }

        /// <summary>The detail of -ki when -showdetail is Y, otherwise the search for -st.</summary>
        private void ShowArgs(SearchArgs args)
        {
            _args = args;
            txtSearch.Text = args.SearchText;
            // Detail takes precedence: with -showdetail Y and an id, the -st text only fills the
            // box; with neither an id nor text, nothing is requested.
            if (args.ShowDetail && !string.IsNullOrWhiteSpace(args.KnowledgeBaseId))
            {
                ShowDetail(args.KnowledgeBaseId);
            }
            else if (!string.IsNullOrWhiteSpace(args.SearchText))
            {
                SearchCore(args.SearchText);
            }
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(txtSearch.Text))
            {
                SearchCore(txtSearch.Text.Trim());
            }
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            dpDetail.Visibility = Visibility.Collapsed;
        }

        private void SearchCore(string text)
        {
            // The handler is queued with BeginInvoke because it updates controls, and it keeps the
            // text that was sent so highlighting matches the query even if the box changes
            // meanwhile.
            new AsyncRequestExecuter<KnowledgeBaseGetResponse>()
                .ConfigureRequest(_args.Search(text))
                .UseResponseHander(res => Dispatcher.BeginInvoke(new Action(() => ShowResult(text, res))))
                .Error(response => LogError("knowledge search fail", response))
                .Execute();
        }

        private void ShowResult(string text, KnowledgeBaseGetResponse res)
        {
            // A Code other than "0" is logged, but the list is still drawn from whatever infos the
            // response holds; a null response yields an empty list and the no-result text.
            if (res != null && res.Code != "0")
            {
                LogHelper.ExceptionLog(LOG_NAME, "knowledge search fail", res.ErrMsg);
            }
            var infos = res == null ? new List<KnowledgeBaseInfo>() : res.KnowledgeBaseInfos;
            // The detail panel is hidden first so the refreshed list is what the user sees.
            dpDetail.Visibility = Visibility.Collapsed;
            spResult.Children.Clear();
            foreach (var info in infos)
            {
                var item = new SearchComplexListItemControl
                {
                    KeyWords = text,
                    Title = info.Title ?? string.Empty,
                    Context = info.Content ?? string.Empty,
                    KnowledgeBaseId = info.KnowledgeBaseId,
                    KnowledgeBaseCategory = info.KnowledgeBaseCategory,
                    ApplicableVersion = info.ApplicableVersion,
                    Margin = new Thickness(0, 0, 0, 8)
                };
                // Each item opens its own article through ShowDetail by its id.
                item.TextMouseLeftButtonDownEvent += (s, e) => ShowDetail(((SearchComplexListItemControl)s).KnowledgeBaseId.ToString());
                spResult.Children.Add(item);
            }
            txbNoResult.Visibility = infos.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowDetail(string knowledgeBaseId)
        {
            new AsyncRequestExecuter<KnowledgeBaseGetResponse>()
                .ConfigureRequest(_args.GetDetail(knowledgeBaseId))
                .UseResponseHander(res => Dispatcher.BeginInvoke(new Action(() =>
                {
                    // A null or empty reply shows the no-result message and leaves the current
                    // view unchanged; otherwise only the first article is shown.
                    if (res == null || res.KnowledgeBaseInfos.Count == 0)
                    {
                        ScpMessageBox.Show(this, TryFindResource("Search_NoResult") as string, MessageBoxImage.Asterisk);
                        return;
                    }
                    var info = res.KnowledgeBaseInfos[0];
                    detailControl.Title = info.Title ?? string.Empty;
                    detailControl.Context = info.Content ?? string.Empty;
                    dpDetail.Visibility = Visibility.Visible;
                })))
                .Error(response => LogError("get knowledge detail fail", response))
                .Execute();
        }

        private static void LogError(string title, IRestResponse<KnowledgeBaseGetResponse> response)
        {
            // The log text is the exception, if any, followed directly by the response body with
            // no separator.
            LogHelper.ExceptionLog(LOG_NAME, title, (response.ErrorException == null ? string.Empty : response.ErrorException.ToString()) + response.Content);
        }
    }
}
