/*
 * Starts the announcement client and allows one running instance per window kind, using a named
 * mutex whose name carries the "s" argument when it begins with NotifiWin or
 * IssueEvaluationNotifiWin. A first launch installs the global exception handlers, sets the proxy
 * and picks its startup window from the same "s" prefix test. A later launch loads the language
 * resources, finds the running window by its localized title, sends it the joined command line
 * through WM_COPYDATA, brings it to the front and shuts down. Both unhandled-exception handlers
 * show the same error box, log when they can and then kill the process.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using LANTAVO.Common;
using LANTAVO.Common.Command;
using LANTAVO.Common.NativeMethods;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;

namespace LANTAVO.Desktop.Client.Announcement
{
    public partial class App
    {
        /// <summary>
        /// Held for the life of the process so its name stays registered; the name scopes the
        /// single-instance check, e.g. s=NotifiWin_1 gives LANTAVO_ANNOUNCEMENT_NotifiWin_1, so
        /// notification windows with different keys can run side by side.
        /// </summary>
        Mutex mutex = null;                                 // 互斥体
        public const int SW_SHOWMAXIMIZED = 3;
        private const int WM_CLOSE = 0x10;              // 关闭命令
        private const int WM_SYSCOMMAND = 0x0112;
        public const int SW_RESTORE = 9;

        /// <summary>
        /// Passed as the owner of the error message boxes in the exception handlers.
        /// </summary>
        public static Window MainWindow { get; set; }

        /// <summary>
        /// Stays null when the process starts with no arguments, which is why every branch checks
        /// it for null before reading ArgPairs.
        /// </summary>
        public static CommandArgs My_CommandArg = null;

        [DllImport("user32.dll ", CharSet = CharSet.Unicode)]
        public static extern IntPtr PostMessage(IntPtr hwnd, int wMsg, int wParam, int lParam);

        [DllImport("User32.dll ")]
        private static extern IntPtr FindWindow(String lpClassName, String lpWindowName);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int ShowWindow(IntPtr hwnd, int nCmdShow);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        public struct My_lParam
        {
            public int i;
            public string s;
        }

        /// <summary>
        /// The mutex test has to come before StartupUri is set, because a second instance must shut
        /// down without ever opening a window of its own.
        /// </summary>
        void Application_Startup(object sender, StartupEventArgs e)
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);

            BootStrapper.Initialise();

            string[] arg = e.Args;
            if (e.Args.Length != 0) My_CommandArg = CommandLine.Parse(arg);

            bool createdNew;
            // Each branch requests initial ownership of the mutex; createdNew comes back true only
            // when no other process already has a mutex with that name.
            if (My_CommandArg != null && My_CommandArg.ArgPairs.ContainsKey("s") && My_CommandArg.ArgPairs["s"].StartsWith("NotifiWin"))
            {
                string s_key = My_CommandArg.ArgPairs["s"];
                mutex = new Mutex(true, "LANTAVO_ANNOUNCEMENT_" + s_key, out createdNew);
            }
            else if (My_CommandArg != null && My_CommandArg.ArgPairs.ContainsKey("s") && My_CommandArg.ArgPairs["s"].StartsWith("IssueEvaluationNotifiWin"))
            {
                string s_key = My_CommandArg.ArgPairs["s"];
                mutex = new Mutex(true, "LANTAVO_ANNOUNCEMENT_" + s_key, out createdNew);
            } 
            else
            {
                mutex = new Mutex(true, "LANTAVO_ANNOUNCEMENT", out createdNew);
            }
            if (createdNew)
            {
                //启动应用程序程序
                if (e.Args.Length != 0) My_CommandArg = CommandLine.Parse(arg);
                // Releasing ownership does not remove the named mutex. The field keeps the handle
                // open, so later launches still see it as existing and get createdNew false.
                mutex.ReleaseMutex();
                Application.Current.DispatcherUnhandledException += App_OnDispatcherUnhandledException;
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
                ProxySetHelper.SetGlobalProxy();
                // These are the same prefix tests that built the mutex name, so the chosen window
                // type always matches the instance key.
                if (My_CommandArg != null && My_CommandArg.ArgPairs.ContainsKey("s") && My_CommandArg.ArgPairs["s"].StartsWith("NotifiWin"))
                {
                    StartupUri = new Uri("NotificationWindow.xaml", UriKind.Relative);
                }
                else if (My_CommandArg != null && My_CommandArg.ArgPairs.ContainsKey("s") && My_CommandArg.ArgPairs["s"].StartsWith("IssueEvaluationNotifiWin"))
                {
                    StartupUri = new Uri("IssueEvaluationNotificationWindow.xaml", UriKind.Relative);
                }
                else
                {

                    StartupUri = new Uri("MainWindow.xaml", UriKind.Relative);
                }
            }
            else
            {
                //搜索正在运行的程序集
                LoadLanguagePackage();
                // The language package is loaded first because each running window is located by
                // its localized title resource.
                IntPtr runningWindow;
                //传递参数
                if (My_CommandArg != null && My_CommandArg.ArgPairs.ContainsKey("s") && My_CommandArg.ArgPairs["s"].StartsWith("NotifiWin"))
                {
                    runningWindow = User32.FindWindow(null, TryFindResource("AnnouncementTitle") as string);
                }
                else if (My_CommandArg != null && My_CommandArg.ArgPairs.ContainsKey("s") && My_CommandArg.ArgPairs["s"].StartsWith("IssueEvaluationNotifiWin"))
                {
                    runningWindow = User32.FindWindow(null, TryFindResource("IssueEvaluationTitle") as string);
                }
                else
                {
                    runningWindow = User32.FindWindow(null, TryFindResource("Title") as string);
                }
                // Joins the raw arguments with single spaces, e.g. {"-s", "NotifiWin1"} becomes
                // "-s NotifiWin1"; the whitespace test keeps a leading space off the first item.
                string s_other = "";
                foreach (var iArg in arg)
                {
                    s_other = string.IsNullOrWhiteSpace(s_other) ? iArg : s_other + " " + iArg;
                }
                if (runningWindow != IntPtr.Zero)
                {
                    var data = new User32.CopyDataStruc() { lpData = s_other, dwData = IntPtr.Zero };
                    // cbData is the byte count of the text in the system default encoding plus one
                    // for the terminating null.
                    data.cbData = System.Text.Encoding.Default.GetByteCount(data.lpData) + 1;
                    // SendMessage is synchronous, so the running instance has handled the copied
                    // arguments before it is restored and brought forward below.
                    User32.SendMessage(runningWindow, User32.WM_COPYDATA, 0, ref data);
                }
                //如果程序处于启动状态那么不做任何操作，如果不在屏幕上显示则显示该程序
                ShowWindow(runningWindow, SW_RESTORE); //不管是不是最小化程序切换回来 
                PostMessage(runningWindow, WM_SYSCOMMAND, SW_RESTORE, 0);
                SetForegroundWindow(runningWindow);     //把Name的程序界面切换回来显示出来
                // Ends this second instance; StartupUri was never set on this path, so no window
                // opens.
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// 加载语言包
        /// </summary>
        private void LoadLanguagePackage()
        {
            // When no configuration can be read, the language name stays empty and the helper
            // receives that empty name.
            var sConfig = new Desktop.Core.Configuration.ShellConfigService().Read();
            string string_LanguageName = string.Empty;

            if (sConfig != null)
            {
                string_LanguageName = sConfig.Language;
            }

            Desktop.Core.LoadLanguageHelper.TryLoadCurrentLanguage(string_LanguageName, new[] { "LANTAVO.Desktop.Client.Announcement" });
        }

        #region 全局异常处理

        /// <summary>
        /// Shows a message, logs the exception with its stack trace and kills the process; the
        /// catch repeats the message and the kill, so a failure while logging still ends the
        /// process.
        /// </summary>
        private void App_OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                // Dispatcher.Invoke runs synchronously, so the logging and the kill below wait
                // until Show returns.
                Dispatcher.Invoke(new Action(() =>
                {
                    ScpMessageBox.Show(MainWindow, TryFindResource("App_Error1") as string, TryFindResource("App_Error2") as string, ScpMessageButtonType.Ok, MessageBoxImage.Exclamation);
                }));

                LogHelper.ExceptionLog("App_Announcement", TryFindResource("AppLog_Error1") as string, e.Exception.Message + e.Exception.StackTrace);

                e.Handled = true;
                //用当前进程杀死整个应用程序
                Process.GetCurrentProcess().Kill();
            }
            catch (Exception ex)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    ScpMessageBox.Show(MainWindow, TryFindResource("App_Error1") as string, TryFindResource("App_Error2") as string, ScpMessageButtonType.Ok, MessageBoxImage.Exclamation);
                }));

                Process.GetCurrentProcess().Kill();
            }
        }

        /// <summary>
        /// Raised for exceptions on any thread; if ExceptionObject is not an Exception, nothing is
        /// shown or logged, but the process is still killed.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                var exception = e.ExceptionObject as Exception;
                if (exception != null)
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        ScpMessageBox.Show(MainWindow, TryFindResource("App_Error1") as string, TryFindResource("App_Error2") as string, ScpMessageButtonType.Ok, MessageBoxImage.Exclamation);
                    }));

                    LogHelper.ExceptionLog("App_Announcement", TryFindResource("AppLog_Error2") as string, exception.Message + exception.StackTrace);
                }

                Process.GetCurrentProcess().Kill();
            }
            catch (Exception ex)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    ScpMessageBox.Show(MainWindow, TryFindResource("App_Error1") as string, TryFindResource("App_Error2") as string, ScpMessageButtonType.Ok, MessageBoxImage.Exclamation);
                }));

                Process.GetCurrentProcess().Kill();
            }
        }

        #endregion
    }
}
