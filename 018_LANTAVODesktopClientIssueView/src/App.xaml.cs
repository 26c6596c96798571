/*
 * Startup logic for a single-instance WPF client that uses a named mutex to tell the first process
 * from later ones. The first process installs handlers for unhandled exceptions, applies proxy and
 * debug-log settings, and sets StartupUri so the main window opens. A later process sends its
 * command line to the running window with WM_COPYDATA, restores that window and brings it to the
 * front, then shuts itself down. Both exception handlers show a warning box, log when they can,
 * and kill the process.
 */
using System;
using System.Diagnostics;
using System.Windows;
using LANTAVO.Common;
using LANTAVO.Common.Command;
using LANTAVO.Common.NativeMethods;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Components.Core.Control;

namespace LANTAVO.Desktop.Client.IssueView
{
    public partial class App
    {
        [System.Runtime.InteropServices.DllImport("user32.dll ", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern IntPtr PostMessage(IntPtr hwnd, int wMsg, int wParam, int lParam);
        [System.Runtime.InteropServices.DllImport("User32.dll ")]
        private static extern IntPtr FindWindow(
         string lpClassName,
         string lpWindowName
        );
        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern int ShowWindow(IntPtr hwnd, int nCmdShow);
        public struct My_lParam
        {
            public int i;
            public string s;
        }

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// ShowWindow command that restores a minimized or maximized window to its normal size and
        /// position.
        /// </summary>
        public const int SW_RESTORE = 9;
        public const int SW_SHOWMAXIMIZED = 3;

        /// <summary>
        /// Kept in a field so the mutex handle stays referenced while the App object lives, which
        /// keeps the named mutex in existence for later instances to detect.
        /// </summary>
        private System.Threading.Mutex mutex;

        private const int WM_CLOSE = 0x0010;
        private const int WM_SYSCOMMAND = 0x0112;
        public static Window MainWindow { get; set; }
        /// <summary>
        /// Parsed command line, or null when no arguments were given.
        /// </summary>
        public static CommandArgs My_CommandArg = null;
        public static bool serviceCloudAdapter { get; set; }

        private void Application_Startup(object sender, StartupEventArgs e)
        {       
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);


            BootStrapper.Initialise();

            // Both statics are reset before the arguments are checked, so only a matching first
            // argument sets them.
            serviceCloudAdapter = false;
            My_CommandArg = null;
            if (e.Args.Length > 0)
            {
                // The keywords are compared case-insensitively, so "Restart" also matches. Only
                // these three keywords make a second instance send the parsed arguments as JSON
                // instead of plain text.
                if ("authinstall".Equals(e.Args[0], StringComparison.InvariantCultureIgnoreCase)||
               "restart".Equals(e.Args[0], StringComparison.InvariantCultureIgnoreCase)||"updateservice".Equals(e.Args[0], StringComparison.InvariantCultureIgnoreCase))
                {
                    serviceCloudAdapter = true;
                    My_CommandArg = CommandLine.Parse(e.Args);
                }
            }
            

            bool createdNew;
            // createdNew is true only if no mutex with this name existed yet, so it decides
            // between the first and a later instance.
            mutex = new System.Threading.Mutex(true, "LANTAVO_ISSUEVIEW", out createdNew);
            LogHelper.NeedLogsDelegate NeedDebug = LogHelper.NeedLogs;

            if (createdNew)
            {
                if (e.Args.Length > 0)
                {
                    // In the first instance any arguments are parsed, whatever the first keyword,
                    // and replace the earlier value.
                    My_CommandArg = CommandLine.Parse(e.Args);
                }              
                // Releasing ownership does not remove the named mutex while this handle is open,
                // so later processes still get createdNew false.
                mutex.ReleaseMutex();
                //为程序绑定全局未处理异常处理方法
                Application.Current.DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(App_OnDispatcherUnhandledException);
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
                ProxySetHelper.SetGlobalProxy();
                NeedDebug.Invoke(SystemConfigManager.Instance.SystemConfig.NeedDebugLog); //设置日志是否需要Debug
                // Set inside Startup so WPF opens MainWindow.xaml after this handler returns. A
                // later instance never sets it, so it opens no window.
                StartupUri = new Uri("MainWindow.xaml", UriKind.Relative);
            }
            else
            {
                // The language has to be loaded first so that the IssueViewTitle resource gives
                // the same localized title that the running window uses for FindWindow.
                LoadLanguagePackage();
                string cmdpara = "";
                foreach (string arg in e.Args)
                {
                    // Joins the arguments with single spaces, e.g. ["open","12"] becomes "open
                    // 12".
                    cmdpara = cmdpara == "" ? arg : cmdpara + " " + arg;
                }
                var intPtr = FindWindow(null, TryFindResource("IssueViewTitle") as string);

                if (intPtr != IntPtr.Zero)
                {
                    var copyData = new User32.CopyDataStruc();
                    copyData.lpData = serviceCloudAdapter ? JsonHelper.SerializeObject(My_CommandArg, true, false, "yyyy-MM-dd HH:mm:ss") : string.Join(" ", cmdpara);
                    copyData.dwData = IntPtr.Zero;
                    // Size in bytes under Encoding.Default, plus one byte for a terminating null.
                    copyData.cbData = System.Text.Encoding.Default.GetByteCount(copyData.lpData) + 1;

                    // SendMessage is synchronous, so this returns after the running window has
                    // handled the data.
                    User32.SendMessage(intPtr, User32.WM_COPYDATA, 0, ref copyData);
                }


                // Restores the running window, then posts a system command and brings the window
                // to the foreground.
                ShowWindow(intPtr, SW_RESTORE);

                PostMessage(intPtr, WM_SYSCOMMAND, 9, 0);


                SetForegroundWindow(intPtr);


                // Ends this duplicate process without opening a window.
                Application.Current.Shutdown();
            }
          
        }


        private void LoadLanguagePackage()
        {
            //设置默认语言
            var shellConfigService = new ShellConfigService();
            // If the config read returns null, an empty language string is passed to the loader.
            var readConfig = shellConfigService.Read();
            string curLan = string.Empty;
            if (readConfig != null)
            {
                curLan = readConfig.Language;
            }
            LoadLanguageHelper.TryLoadCurrentLanguage(curLan, "LANTAVO.Desktop.Client.IssueView");
        }

        /// <summary>
        /// 全局未处理异常处理方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void App_OnDispatcherUnhandledException(object sender,
         System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Shows the warning synchronously on the UI thread, logs the message and stack trace,
            // marks the exception handled, then kills the process. If any of these steps throws,
            // the catch shows the box again and still kills the process.
            try
            {

                Dispatcher.Invoke(new Action(() =>
                {
                    ScpMessageBox.Show(MainWindow, TryFindResource("App_Error1") as string, TryFindResource("App_Error2") as string,
                        ScpMessageButtonType.OK, MessageBoxImage.Warning);
                }));
                LogHelper.ExceptionLog("App_IssueView", TryFindResource("AppLog_Error1") as string,
                    e.Exception.Message + e.Exception.StackTrace);
                e.Handled = true;
                Process.GetCurrentProcess().Kill();
            }
            catch (Exception)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    ScpMessageBox.Show(MainWindow, TryFindResource("App_Error1") as string, TryFindResource("App_Error2") as string, ScpMessageButtonType.OK,
                        MessageBoxImage.Warning);
                }));
                Process.GetCurrentProcess().Kill();
            }
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                // ExceptionObject may not be an Exception. In that case no box is shown and
                // nothing is logged, but the process is still killed.
                var exception = e.ExceptionObject as Exception;
                if (exception != null)
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        ScpMessageBox.Show(MainWindow, TryFindResource("App_Error1") as string, TryFindResource("App_Error2") as string,
                             ScpMessageButtonType.OK, MessageBoxImage.Warning);
                    }));
                    LogHelper.ExceptionLog("App_IssueView", TryFindResource("AppLog_Error2") as string, exception.Message + exception.StackTrace);
                }
                Process.GetCurrentProcess().Kill();
            }
            catch (Exception)
            {
                // Fallback if showing or logging fails: warn once more, then terminate.
                Dispatcher.Invoke(new Action(() =>
                {
                    ScpMessageBox.Show(MainWindow, TryFindResource("App_Error1") as string, TryFindResource("App_Error2") as string, ScpMessageButtonType.OK,
                        MessageBoxImage.Warning);
                }));
                Process.GetCurrentProcess().Kill();
            }
        }
    }
}
