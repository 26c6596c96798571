/*
 * Runs the announcement top-push client as a single instance, keyed on a named system mutex. The
 * first process to create the mutex parses its command line into My_CommandArg, installs crash
 * handlers, applies the global proxy and debug-log setting, and opens TopPushWindow. A later
 * launch finds the running window by its localized title, sends its own arguments to it through
 * WM_COPYDATA, restores and focuses it, then shuts down. Either crash handler shows an error box,
 * logs the exception when it has one, and kills the process.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using LANTAVO.Common;
using LANTAVO.Common.NativeMethods;
using LANTAVO.Common.Command;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Services.File;

namespace LANTAVO.Desktop.Client.AnnTopPush
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public struct My_lParam
        {
            //创建用于进程间通信的自定义结构体 
            public int i;
            public string s;

        }

        /// <summary>
        /// Held for the whole life of the process so the named mutex stays in existence while this
        /// instance runs.
        /// </summary>
        private Mutex mutex;
        /// <summary>
        /// Stays null unless the first instance was started with at least one argument.
        /// </summary>
        public static CommandArgs My_CommandArg;

        //使用DLL提供的函数先查找到名称为lpClassName和lpWindowName的窗口，返回该窗口的句柄
        [DllImport("user32.dll ", CharSet = CharSet.Unicode)]
        public static extern IntPtr PostMessage(IntPtr hwnd, int wMsg, int wParam, int lParam);
        [DllImport("User32.dll ")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        /// <summary>
        /// 声明函数ShowWindow 目的是控制当找到已在运行的事件客户端以后 将该窗口置顶显示
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int ShowWindow(IntPtr hwnd, int nCmdShow);
        /// <summary>
        /// 声明函数SetForegroundWindow 
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        public const int SW_SHOWMAXIMIZED = 3;

        const int WM_CLOSE = 0x0010;
        const int WM_SYSCOMMAND = 0x0112;
        public const int SW_RESTORE = 0x09;

        //   窗体加载事件 
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            //如果不加上此两行代码　在有表格的页面切换到其它界面时不能加载表头
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
            BootStrapper.Initialise();
            String[] arr_arg = e.Args;
            bool flag_mutex;
            // flag_mutex is true only when this call created the mutex, which means no other
            // process currently holds it. The initial ownership is released just below.
            mutex = new Mutex(true, "LANTAVO_ANNOUNCEMENT_TOPPUSH", out flag_mutex);
            if (flag_mutex)
            {
                if (e.Args.Length > 0)
                {
                    My_CommandArg = CommandLine.Parse(arr_arg);
                }
                // Releasing ownership does not remove the mutex. The handle kept in mutex keeps it
                // alive for later launches to detect.
                mutex.ReleaseMutex();

                #region 异常捕获处理
                // Both UI-thread and other-thread exceptions are routed to handlers that end the
                // process.
                System.Windows.Application.Current.DispatcherUnhandledException += App_OnDispatcherUnhandledException;
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
                #endregion

                ProxySetHelper.SetGlobalProxy();
                LogHelper.NeedLogsDelegate logNeeded = LogHelper.NeedLogs;
                logNeeded(SystemConfigManager.Instance.SystemConfig.NeedDebugLog);
                // The main window is chosen here rather than in App.xaml, so a second instance,
                // which never reaches this line, opens no window of its own.
                this.StartupUri = new System.Uri("TopPushWindow.xaml", UriKind.Relative);
            }
            else
            {
                // The "Title" resource looked up below comes from the language package, so the
                // package must be loaded first to search for the running window by that title.
                LoadLanguagePackage();
                //服务器启动应用程序 传递进来的数据
                IntPtr runningWindow = User32.FindWindow(null, TryFindResource("Title") as string);
                string arg = "";
                foreach (var str in e.Args)
                {
                    // Joins the arguments with single spaces, so {"-x", "1"} becomes "-x 1". Any
                    // quoting around an argument that contained spaces is not kept.
                    arg = string.IsNullOrWhiteSpace(arg) ? str : arg + " " + str;
                }
                if (runningWindow != IntPtr.Zero)
                {
                    User32.CopyDataStruc cd = new User32.CopyDataStruc();
                    cd.lpData = arg;
                    cd.dwData = IntPtr.Zero;
                    // The length is the byte count in the system default code page plus one for a
                    // terminating null. For example, "-x 1" gives 4 + 1 = 5.
                    cd.cbData = Encoding.Default.GetByteCount(cd.lpData) + 1;
                    // SendMessage blocks until the running window has handled the argument text.
                    User32.SendMessage(runningWindow, User32.WM_COPYDATA, 0, ref cd);
                }
                // Brings the existing window out of the minimized state and to the front, so the
                // user sees it instead of a second copy.
                ShowWindow(runningWindow, SW_RESTORE);
                PostMessage(runningWindow, WM_SYSCOMMAND, SW_RESTORE, 0);
                SetForegroundWindow(runningWindow);
                // This process exits without ever setting a startup window.
                Current.Shutdown();
            }
        }

        /// <summary>
        /// 加载语言包
        /// </summary>
        private void LoadLanguagePackage()
        {
            ShellConfigService shellConfigService = new ShellConfigService();
            ShellConfig shellConfig = shellConfigService.Read();
            string language = string.Empty;
            if (shellConfig != null)
                language = shellConfig.Language;
            LoadLanguageHelper.TryLoadCurrentLanguage(language, new string[] { "LANTAVO.Desktop.Client.AnnTopPush" });
        }

        private void App_OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                // Invoke runs the message box on the application's UI thread and waits for it to
                // return before the error is logged.
                Dispatcher.Invoke(
                    new Action(
                        () =>
                        ScpMessageBox.Show(this.MainWindow, this.TryFindResource("App_Error1") as string, this.TryFindResource("App_Error2") as string,
                                           ScpMessageButtonType.OK, MessageBoxImage.Exclamation)), null);

                LogHelper.ExceptionLog("App_AnnTopPush", TryFindResource("AppLog_Error1") as string, e.Exception.Message + e.Exception.StackTrace);
                //处理完成后，自己结束自己。
                e.Handled = true;
                // Killing the process ends it at once, so the application never carries on after
                // an unhandled UI exception.
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }
            catch (Exception ex)
            {
                // If showing the box or logging fails, the box is tried once more and the process
                // is still killed.
                Dispatcher.Invoke(
                    new Action(
                        () =>
                        ScpMessageBox.Show(this.MainWindow, this.TryFindResource("App_Error1") as string, this.TryFindResource("App_Error2") as string,
                                           ScpMessageButtonType.OK, MessageBoxImage.Exclamation)), null);
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }
        }

        /// <summary>
        /// 异常处理
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                // ExceptionObject need not be an Exception. In that case the box and the log entry
                // are skipped, but the process is still killed.
                Exception ex = e.ExceptionObject as Exception;
                if (ex != null)
                {

                    Dispatcher.Invoke(
                        new Action(
                            () =>
                            ScpMessageBox.Show(this.MainWindow, this.TryFindResource("App_Error1") as string, this.TryFindResource("App_Error2") as string,
                                               ScpMessageButtonType.OK, MessageBoxImage.Exclamation)), null);
                    LogHelper.ExceptionLog("App_AnnTopPush", TryFindResource("AppLog_Error2") as string, ex.Message + ex.StackTrace);
                }
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }
            catch (Exception ex)
            {
                Dispatcher.Invoke(
                    new Action(
                        () =>
                        ScpMessageBox.Show(this.MainWindow, this.TryFindResource("App_Error1") as string, this.TryFindResource("App_Error2") as string,
                                           ScpMessageButtonType.OK, MessageBoxImage.Exclamation)), null);
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }
        }
    }
}
