/*
 * Startup logic for a WPF chat client that allows only one running instance. Application_Startup
 * takes a named mutex. The first instance parses the command line into a static field, hooks both
 * unhandled-exception handlers, sets the proxy and logging, and opens the chat main window. A
 * later instance picks a language, loads it so the localized "Title" resource resolves, finds the
 * running window by that title, restores and focuses it, then shuts down. Both exception handlers
 * show a localized warning, log when they can, and kill the process.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using LANTAVO.Common;
using LANTAVO.Common.Command;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Domain;
using System.Windows.Forms;

using System.Threading;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace LANTAVO.Desktop.Client.IM
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Held in a field so the named mutex "SCP_Chat" stays open for the life of this process,
        /// which lets later launches detect it.
        /// </summary>
        private Mutex mutex;

        /// <summary>
        /// Set only by the first instance, and only when arguments were passed; otherwise it stays
        /// null.
        /// </summary>
        public static CommandArgs My_CommandArg;

        /// <summary>
        /// Owner window for the error boxes. This static property is separate from the inherited
        /// instance MainWindow, so it stays null until assigned.
        /// </summary>
        public static Window MainWindow { get; set; }

        /// <summary>
        /// Sends WM_SYSCOMMAND to the window of the instance that is already running.
        /// </summary>
        [DllImport("user32.dll ", EntryPoint = "PostMessage", CharSet = CharSet.Unicode)]
        public static extern IntPtr PostMessage(IntPtr hwnd, int wMsg, int wParam, int lParam);

        /// <summary>
        /// With a null class name, the window is matched by its title alone.
        /// </summary>
        [DllImport("User32.dll ", EntryPoint = "FindWindow")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        public const int SW_SHOWMAXIMIZED = 3;
        const int WM_CLOSE = 0x0010;
        [DllImport("user32.dll", EntryPoint = "ShowWindow", CharSet = CharSet.Auto)]
        public static extern int ShowWindow(IntPtr hwnd, int nCmdShow);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        private const int WM_SYSCOMMAND = 0x0112;
        public const int SW_RESTORE = 9;

        public struct My_lParam
        {
            public int i;
            public string s;
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            System.Windows.Forms.Application.EnableVisualStyles();

            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);

            BootStrapper.Initialise();

            bool createdNew;
            // createdNew is true only when no other process has this named mutex open.
            mutex = new Mutex(true, "SCP_Chat", out createdNew);
            if (createdNew) //mutex doesn't exist so allow program to run
            {

                if (e.Args.Length != 0)
                {
                    // Arguments are parsed only when present, so a launch with no arguments leaves
                    // My_CommandArg null.
                    My_CommandArg = CommandLine.Parse(e.Args);
                }
                // Releasing ownership does not close the handle, so the mutex still exists for
                // later launches to find.
                mutex.ReleaseMutex();

                // These handlers are registered only in the first instance; a second instance
                // exits before they could matter.
                System.Windows.Application.Current.DispatcherUnhandledException += App_OnDispatcherUnhandledException;
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

                //初始化网络代理设置
                ProxySetHelper.SetGlobalProxy();

                //初始化是否需要日志功能
                new LogHelper.NeedLogsDelegate(LogHelper.NeedLogs).Invoke(SystemConfigManager.Instance.SystemConfig.NeedDebugLog);

                // Setting StartupUri inside the Startup event makes WPF open this window after the
                // handler returns.
                StartupUri = new Uri("ChatMainWindow.xaml", UriKind.Relative);
            }
            else//mutex exist
            {
                ///有其它实例运行
                string sessionKey = string.Empty;
                // The language source is ShellConfigService unless a sessionKey argument equals
                // "scp_session_zentelix".
                CommandArgs cm = CommandLine.Parse(e.Args);
                // Example: a parsed sessionKey of "scp_session_zentelix" reads the Zentelix
                // config. Any other key, a missing key, null pairs or a null parse result all read
                // ShellConfigService.
                string language = string.Empty;
                if (cm!=null)
                {
                    Dictionary<string, string> para = cm.ArgPairs;
                    if (para!=null && para.TryGetValue("sessionKey", out sessionKey))
                    {
                        if (!string.IsNullOrEmpty(sessionKey) && sessionKey.Equals("scp_session_zentelix"))
                        {
                            language = new ZentelixShellConfigService().Read().Language;
                        }
                        else
                        {
                            language = new ShellConfigService().Read().Language;
                        }
                    }
                    else
                    {
                         language = new ShellConfigService().Read().Language;
                    }
                }
                else
                {
                     language = new ShellConfigService().Read().Language;
                }

                // The language must be loaded before "Title" is looked up, because the running
                // window's title comes from that localized resource.
                LoadLanguageHelper.TryLoadCurrentLanguage(language, "LANTAVO.Desktop.Client.IM");

                IntPtr MyWinHandle;
                // If no top-level window has this title, the handle is IntPtr.Zero and the calls
                // below have no window to act on.
                MyWinHandle = FindWindow(null, this.TryFindResource("Title") as string);

                // Restores the window if it is minimized, posts a restore request, and brings it
                // to the front.
                ShowWindow(MyWinHandle, SW_RESTORE);
                PostMessage(MyWinHandle, WM_SYSCOMMAND, SW_RESTORE, 0);
                SetForegroundWindow(MyWinHandle);

                // StartupUri was never set on this path, so no window opens before shutdown.
                System.Windows.Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// 加载语言包
        /// </summary>
        /// <param name="e"></param>
        private void LoadLanguagePackage(StartupEventArgs e)
        {
            // Uses the same sessionKey-based config selection as the second-instance branch of
            // Application_Startup.
            string sessionKey = string.Empty;
            CommandArgs cm = CommandLine.Parse(e.Args);
            string language = string.Empty;
            if (cm != null)
            {
                Dictionary<string, string> para = cm.ArgPairs;
                if (para != null && para.TryGetValue("sessionKey", out sessionKey))
                {
                    if (!string.IsNullOrEmpty(sessionKey) && sessionKey.Equals("scp_session_zentelix"))
                    {
                        language = new ZentelixShellConfigService().Read().Language;
                    }
                    else
                    {
                        language = new ShellConfigService().Read().Language;
                    }
                }
                else
                {
                    language = new ShellConfigService().Read().Language;
                }
            }
            else
            {
                language = new ShellConfigService().Read().Language;
            }


            LoadLanguageHelper.TryLoadCurrentLanguage(language, "LANTAVO.Desktop.Client.IM");
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {

        }

        /// <summary>
        /// Setting Handled does not let the app continue, because the process is killed right after
        /// logging.
        /// </summary>
        private void App_OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {

            try
            {
                // Invoke on the UI thread runs synchronously, so the warning blocks until the user
                // closes it, and only then are logging and the kill reached.
                this.Dispatcher.Invoke(new Action(() => ScpMessageBox.Show(MainWindow, this.TryFindResource("App_Error1") as string, this.TryFindResource("App_Error2") as string, ScpMessageButtonType.Ok, System.Windows.MessageBoxImage.Warning)));
                LogHelper.ExceptionLog("App_IM", this.TryFindResource("AppLog_Error1") as string, e.Exception.Message + e.Exception.StackTrace);
                e.Handled = true;
                Process.GetCurrentProcess().Kill();
            }
            catch (Exception)
            {
                // If the box or the logging threw, the warning is tried once more and the process
                // is killed without a log entry.
                this.Dispatcher.Invoke(new Action(() => ScpMessageBox.Show(MainWindow, this.TryFindResource("App_Error1") as string, this.TryFindResource("App_Error2") as string, ScpMessageButtonType.Ok, System.Windows.MessageBoxImage.Warning)));
                Process.GetCurrentProcess().Kill();

            }
        }

        /// <summary>
        /// This event can be raised on any thread; Dispatcher.Invoke moves the warning to the UI
        /// thread.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                var ex = e.ExceptionObject as Exception;

                // A thrown object that is not an Exception skips the warning and the log, but the
                // process is still killed.
                if (ex != null)
                {

                    this.Dispatcher.Invoke(new Action(() => ScpMessageBox.Show(MainWindow, this.TryFindResource("App_Error1") as string, this.TryFindResource("App_Error2") as string, ScpMessageButtonType.Ok, System.Windows.MessageBoxImage.Warning)));
                    LogHelper.ExceptionLog("App_IM", this.TryFindResource("AppLog_Error2") as string, ex.Message + ex.StackTrace);
                }
                Process.GetCurrentProcess().Kill();
            }
            catch (Exception)
            {
                // Fallback used when the warning or the log call itself throws.
                this.Dispatcher.Invoke(new Action(() => ScpMessageBox.Show(MainWindow, this.TryFindResource("App_Error1") as string, this.TryFindResource("App_Error2") as string, ScpMessageButtonType.Ok, System.Windows.MessageBoxImage.Warning)));
                Process.GetCurrentProcess().Kill();
            }
        }
    }
}
