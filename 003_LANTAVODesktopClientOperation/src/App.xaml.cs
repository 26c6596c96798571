/*
 * Runs startup as a single-instance gate built on a named mutex. The first instance parses the
 * command line into My_CommandArg, hooks both global exception handlers, applies the proxy
 * settings and picks its start window from the "m" argument. A later instance instead loads the
 * language resources, finds the running window by its localized title, sends its own arguments to
 * that window through WM_COPYDATA, brings it to the front and shuts down. Both exception handlers
 * end by killing the process, after showing an error dialog owned by MainWindow when they have an
 * exception to report.
 */
using System;
using System.Text;
using System.Windows;
using System.Runtime.InteropServices;
using System.Diagnostics;
using LANTAVO.Common.Command;
using LANTAVO.Common;
using System.Threading;
using LANTAVO.Common.NativeMethods;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Services.File;
using LANTAVO.Desktop.Components.Core.Control;

namespace LANTAVO.Desktop.Client.Operation
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App
    {
        private Mutex mutex;
        /// <summary>
        /// Parsed command line of this process; stays null when it is started without arguments.
        /// </summary>
        public static CommandArgs My_CommandArg = null;
        /// <summary>
        /// Standard Win32 values: ShowWindow commands 3 (maximize) and 9 (restore), plus the
        /// message codes WM_CLOSE and WM_SYSCOMMAND.
        /// </summary>
        public const int SW_SHOWMAXIMIZED = 3;
        private const int WM_CLOSE = 0x0010;
        private const int WM_SYSCOMMAND = 0x0112;
        public const int SW_RESTORE = 9;

        [DllImport("user32.dll ", CharSet = CharSet.Unicode)]
        public static extern IntPtr PostMessage(IntPtr hwnd, int wMsg, int wParam, int lParam);
        [DllImport("User32.dll", EntryPoint = "FindWindow")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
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
        /// Set by MainWindow when it loads; until then it is null, so error dialogs raised earlier
        /// are passed a null owner.
        /// </summary>
        public static Window MainWindow { get; set; }
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            //界面显示优化
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
            //初始化Ioc
            BootStrapper.Initialise();            

            Boolean isRun;
            // The mutex is requested as initially owned, and isRun reports whether this call
            // created the name; false means another process already has it open, so this process
            // is a second instance.
            mutex = new Mutex(true, "SCP_OPERATION", out isRun);
            if (isRun)
            {
                if (e.Args.Length != 0)
                {
                    My_CommandArg = CommandLine.Parse(e.Args);
                }
                // Only ownership is released here; the handle in mutex stays open.
                mutex.ReleaseMutex();
                // Both handlers are attached only in the first instance, since the second instance
                // shuts down before any window opens.
                Application.Current.DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(App_OnDispatcherUnhandledException);
                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
                //加载代理配置
                ProxySetHelper.SetGlobalProxy();

                // An "m" argument equal to "Version" opens VersionViewWindow; any other value, or
                // no arguments at all, opens MainWindow.
                if (My_CommandArg != null && My_CommandArg.ArgPairs.ContainsKey("m") && My_CommandArg.ArgPairs["m"] == "Version")
                {
                    this.StartupUri = new Uri("VersionViewWindow.xaml", UriKind.Relative);
                }
                else
                {
                    this.StartupUri = new Uri("MainWindow.xaml", UriKind.Relative);
                }

            }
            else
            {
                //若已存在一个界面，直接退出程序

                LoadLanguagePackage();

                // The language package was loaded just above so that TryFindResource below can
                // return the localized titles FindWindow matches against.
                if (e.Args.Length != 0)
                {
                    My_CommandArg = CommandLine.Parse(e.Args);
                }

                IntPtr runningWindow;
                // The title searched for follows this instance's own "m" argument:
                // VersionViewTitle for "Version", Title otherwise.
                if (My_CommandArg != null && My_CommandArg.ArgPairs.ContainsKey("m") && My_CommandArg.ArgPairs["m"] == "Version")
                {
                    runningWindow = FindWindow(null, TryFindResource("VersionViewTitle") as string);
                }
                else
                {
                    runningWindow = FindWindow(null, TryFindResource("Title") as string);
                }

                string cmdArgs = "";
                foreach (string arg in e.Args)
                {
                    // Joins the raw arguments with single spaces, e.g. ["a", "b"] gives "a b"; an
                    // empty first argument leaves cmdArgs empty, so the next argument starts the
                    // string without a leading space.
                    cmdArgs = (cmdArgs == "") ? arg : cmdArgs + " " + arg;
                }

                if (runningWindow != IntPtr.Zero)
                {
                    User32.CopyDataStruc login = new User32.CopyDataStruc();
                    login.lpData = cmdArgs;
                    login.dwData = IntPtr.Zero;
                    // cbData is the byte count of the string in the default encoding plus one for
                    // the terminating null, e.g. "a b" gives 3 + 1 = 4.
                    login.cbData = Encoding.Default.GetByteCount(login.lpData) + 1;
                    // SendMessage blocks until the running window has processed WM_COPYDATA, so
                    // the data stays valid while that window reads it.
                    User32.SendMessage(runningWindow, User32.WM_COPYDATA, 0, ref login);

                }

                ShowWindow(runningWindow, SW_RESTORE);
                PostMessage(runningWindow, WM_SYSCOMMAND, SW_RESTORE, 0);
                SetForegroundWindow(runningWindow);

                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// 加载多语言包
        /// </summary>
        private void LoadLanguagePackage()
        {
            ShellConfigService config = new ShellConfigService();
            // A missing config leaves the language as an empty string, which is passed to the
            // helper as is.
            ShellConfig shell = config.Read();
            string language = string.Empty;
            if (shell != null)
            {
                language = shell.Language;
            }

            LoadLanguageHelper.TryLoadCurrentLanguage(language, new string[] 
            {
                "LANTAVO.Desktop.Client.Operation",
            });
        }

        #region 全局异常处理

        private void App_OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    // Dispatcher.Invoke runs the dialog on the UI thread and waits for it to
                    // return before the exception is logged.
                    ScpMessageBox.Show(MainWindow, this.TryFindResource("App_Error1") as string, this.TryFindResource("App_Error2") as string, ScpMessageButtonType.Close, MessageBoxImage.Exclamation);
                }));
                LogHelper.ExceptionLog("App_Operation", this.TryFindResource("AppLog_Error1") as string, e.Exception.Message + e.Exception.StackTrace);
                e.Handled = true;
                // The exception is marked handled and the process is then killed, so the
                // application never continues after a dispatcher exception.
                Process.GetCurrentProcess().Kill();
            }
            catch (Exception ex)
            {
                // If showing the dialog or logging fails, the dialog is tried once more without
                // logging, and the process is killed.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    ScpMessageBox.Show(MainWindow, this.TryFindResource("App_Error1") as string, this.TryFindResource("App_Error2") as string, ScpMessageButtonType.Close, MessageBoxImage.Exclamation);
                }));
                Process.GetCurrentProcess().Kill();
            }
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                Exception exception = e.ExceptionObject as Exception;
                // An exception object that is not an Exception skips both the dialog and the log,
                // but the process is still killed.
                if (exception != null)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        ScpMessageBox.Show(MainWindow, this.TryFindResource("App_Error1") as string, this.TryFindResource("App_Error2") as string, ScpMessageButtonType.Close, MessageBoxImage.Exclamation);
                    }));
                    LogHelper.ExceptionLog("App_Operation", this.TryFindResource("AppLog_Error2") as string, exception.Message + exception.StackTrace);

                }
                Process.GetCurrentProcess().Kill();
            }
            catch (Exception ex)
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    ScpMessageBox.Show(MainWindow, this.TryFindResource("App_Error1") as string, this.TryFindResource("App_Error2") as string, ScpMessageButtonType.Close, MessageBoxImage.Exclamation);
                }));
                Process.GetCurrentProcess().Kill();
            }
        }
        #endregion
    }
}
