/*
 * Starts the search client as a single instance. The first launch claims a named mutex, keeps its
 * command-line arguments, installs crash handlers, sets a global proxy and opens MainWindow.xaml.
 * A later launch finds the name taken and loads the configured language, so that it can find the
 * running window by its localized title. It then forwards its own arguments to that window through
 * WM_COPYDATA, restores and focuses the window, and shuts itself down. Both unhandled-exception
 * handlers show a warning box, log the exception when they can, and then kill the process
 * outright.
 */
using LANTAVO.Common;
using LANTAVO.Common.Command;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Services.File;
using System;
using System.Windows;
using LANTAVO.Common.NativeMethods;
using System.Security.Permissions;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using System.Runtime.InteropServices;

namespace LANTAVO.Desktop.Client.Search
{
    /// <summary>
    /// App.xaml 的互動邏輯
    /// </summary>
    public partial class App : Application
    {
        /*控制互斥性*/
        Mutex mutex;

        /// <summary>
        /// Posts the message to the window's queue and returns without waiting for the window to
        /// process it.
        /// </summary>
        [DllImport("user32.dll ", CharSet = CharSet.Unicode)]
        public static extern IntPtr PostMessage(IntPtr hwnd,//handle to window  
                    int wMsg,//Message  
                    int wParam,//First message parameter  
                    int lParam);//Second message parameter

        const Int32 WM_SYSCOMMAND = 0x0112;
        public struct My_lParam
        {
            public int i;
            public string s;
        }

        [DllImport("User32.dll ")]
        private static extern IntPtr FindWindow(
        string lpClassName,
        string lpWindowName);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int ShowWindow(IntPtr hwnd, int nCmdShow);
        public const int SW_SHOWMAXIMIZED = 3;
        private const int WM_CLOSE = 0x0010;
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        /// <summary>
        /// Show command that returns a minimized or maximized window to its normal size and
        /// position.
        /// </summary>
        public const int SW_RESTORE = 9;

        #region 变量定义
        /// <summary>
        /// 自定义参数
        /// </summary>
        public static CommandArgs My_CommandArg;
        /// <summary>
        /// This static property hides the inherited instance MainWindow, and it is the owner passed
        /// to every error box below.
        /// </summary>
        public static Window MainWindow { get; set; }
        #endregion

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // 初始化应用程序。
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
            BootStrapper.Initialise();
            #region 判断  避免重复打开
            bool bCreated;
            // The initiallyOwned flag only takes effect when this call creates the mutex; bCreated
            // is false when another process already holds the name.
            mutex = new Mutex(true, "SCP_SEARCH", out bCreated);
            if (bCreated)
            {
                #region 配置自定义参数
                //配置自定义参数 
                if (e.Args.Length > 0)
                {
                    // Arguments are parsed only when some exist, so My_CommandArg stays null for a
                    // launch with none.
                    My_CommandArg = CommandLine.Parse(e.Args);
                }
                #endregion
                // Ownership is released right away, but the mutex object stays referenced in the
                // field mutex, so the name exists while this process runs and later launches see
                // bCreated false.
                mutex.ReleaseMutex();
                Current.DispatcherUnhandledException += App_OnDispatcherUnhandledException;
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
                ProxySetHelper.SetGlobalProxy();
                // Setting StartupUri inside the Startup event lets WPF open the main window after
                // this handler returns; the second-instance branch never sets it, so no window
                // opens there.
                StartupUri = new System.Uri("MainWindow.xaml", UriKind.Relative);
            }
            else
            {
                IntPtr runningWindow = IntPtr.Zero;

                string sessionkey = string.Empty;
                CommandArgs commandArg = CommandLine.Parse(e.Args);
                string language = string.Empty;
                // A "sessionKey" equal to "scp_session_zentelix" selects the Zentelix shell config;
                // any other or missing key falls back to the ordinary shell config.
                if (commandArg != null && commandArg.ArgPairs != null && commandArg.ArgPairs.TryGetValue("sessionKey", out sessionkey)
                    && !string.IsNullOrEmpty(sessionkey) && sessionkey.Equals("scp_session_zentelix"))
                {
                    BaseConfigFileService<ZentelixShellConfig> config = new ZentelixShellConfigService();
                    // Only the Language value is taken from the config; it decides which string
                    // resources are loaded next.
                    language = config.Read().Language;
                }
                else
                {
                    BaseConfigFileService<ShellConfig> config = new ShellConfigService();
                    language = config.Read().Language;
                }

                LoadLanguageHelper.TryLoadCurrentLanguage(language, "LANTAVO.Desktop.Client.Search");
                // The running window is matched by its exact caption, which comes from the
                // language resources loaded just above. That is why the language must load first;
                // a caption mismatch leaves runningWindow zero.
                runningWindow = User32.FindWindow(null, TryFindResource("SearchTitle") as string);
                String str = "";
                foreach (String s in e.Args)
                {
                    // Joins the arguments with single spaces, so a and bc give "a bc"; any quoting
                    // around arguments is not rebuilt.
                    str = str == "" ? s : str + " " + s;
                }
                if (runningWindow != IntPtr.Zero)
                {
                    User32.CopyDataStruc cds = new User32.CopyDataStruc();
                    cds.lpData = str;
                    cds.dwData = new IntPtr(0);
                    // Byte count in the system default encoding plus one for the terminating null;
                    // for "a bc" in a single-byte code page this is 4 + 1 = 5.
                    cds.cbData = Encoding.Default.GetByteCount(cds.lpData) + 1;
                    // SendMessage blocks until the running window has read the data, so the
                    // string stays valid for the whole call.
                    User32.SendMessage(runningWindow, User32.WM_COPYDATA, 0, ref cds);
                }

                // Restore is both shown and posted as a system command, then the window is brought
                // to the front; these calls still run when no window was found and runningWindow is zero.
                ShowWindow(runningWindow, SW_RESTORE);

                PostMessage(runningWindow, WM_SYSCOMMAND, SW_RESTORE, 0);

                SetForegroundWindow(runningWindow);
                //关闭此进程  但会损失一小部分性能
                Current.Shutdown();
            }

        }
        #endregion

        private void App_OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                // Invoke blocks until the warning box is closed, so the logging and the kill wait
                // for the user.
                this.Dispatcher.Invoke(new Action(() => ScpMessageBox.Show(MainWindow, TryFindResource("App_Error1") as string, TryFindResource("App_Error2") as string, ScpMessageButtonType.Ok, MessageBoxImage.Warning)));
                LANTAVO.Common.LogHelper.ExceptionLog("App_Search", TryFindResource("AppLog_Error1") as string, e.Exception.Message + e.Exception.StackTrace);
                // Marking the exception handled changes little, because the next line ends the
                // process without a normal shutdown.
                e.Handled = true;
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }
            catch (Exception)
            {
                // Reached if showing the box or logging throws; the box is tried once more, and if
                // that throws too, the kill below does not run.
                this.Dispatcher.Invoke(new Action(() => ScpMessageBox.Show(MainWindow, TryFindResource("App_Error1") as string, TryFindResource("App_Error2") as string, ScpMessageButtonType.Ok, MessageBoxImage.Warning)));
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                var exception = e.ExceptionObject as Exception;
                // ExceptionObject need not be an Exception; in that case nothing is shown or
                // logged, and the process is killed directly.
                if (exception != null)
                {
                    // This handler can run on a worker thread, so the box is marshalled to the UI
                    // thread through the dispatcher.
                    this.Dispatcher.Invoke(new Action(() => ScpMessageBox.Show(MainWindow, TryFindResource("App_Error1") as string, TryFindResource("App_Error2") as string, ScpMessageButtonType.Ok, MessageBoxImage.Warning)));
                    LANTAVO.Common.LogHelper.ExceptionLog("App_Search", TryFindResource("AppLog_Error2") as string, exception.Message + exception.StackTrace);
                }
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }
            catch (Exception)
            {
                this.Dispatcher.Invoke(new Action(() => ScpMessageBox.Show(MainWindow, TryFindResource("App_Error1") as string, TryFindResource("App_Error2") as string, ScpMessageButtonType.Ok, MessageBoxImage.Warning)));
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }
        }
    }
}
