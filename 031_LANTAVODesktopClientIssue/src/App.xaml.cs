/*
 * Runs a single-instance WPF application. Startup sets up the shared bootstrap and checks whether
 * the first argument is erpeasycheck. It then tries to create a named mutex. The first process
 * installs the exception handlers, proxy settings and debug logging, then opens MainWindow.xaml. A
 * later process finds the running window by its localized title, sends it its arguments through
 * WM_COPYDATA, brings it to the front and shuts down. Both exception handlers show an error box,
 * log the exception and kill the process.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Diagnostics;


using System.Threading;
using LANTAVO.Common;
using LANTAVO.Desktop.Core;
using System.Windows;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Services.File;
using LANTAVO.Desktop.Domain.Model;

namespace LANTAVO.Desktop.Client.Issue
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The named mutex "SCP_ISSUE" decides whether this process is the first instance.
        /// </summary>
        Mutex mutex;

        /// <summary>
        /// Holds the parsed arguments when the first argument is erpeasycheck or, in the first
        /// instance, whenever any argument is given. Otherwise it is null.
        /// </summary>
        public static LANTAVO.Common.Command.CommandArgs My_CommandArg;

        public struct My_lParam
        {
            public int i;
            public string s;
        }
        public const int SW_SHOWMAXIMIZED = 3;
        private const int WM_CLOSE = 0x0010;
        private const int WM_SYSCOMMAND = 0x112;
        public const int SW_RESTORE = 9;
        [DllImport("user32.dll ", EntryPoint = "PostMessage", CharSet = CharSet.Unicode)]
        public extern static IntPtr PostMessage(IntPtr hwnd, int wMsg, int wParam, int lParam);
        //查找目标窗体
        [DllImport("User32.dll ", EntryPoint = "FindWindow")]
        private extern static IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public extern static int ShowWindow(IntPtr hwnd, int nCmdShow);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// The exception handlers pass this as the owner of their error box. It stays null unless
        /// set through the setter.
        /// </summary>
        public static Window MainWindow { get; set; } = null;
        public static bool erpEasyCheck { get; set; } = false;
        void Application_Startup(object sender, StartupEventArgs e)
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
            BootStrapper.Initialise();
            erpEasyCheck = false;
            My_CommandArg = null;
            // The match ignores case, so "ErpEasyCheck" also turns on the check mode.
            if (e.Args.Length > 0 && "erpeasycheck".Equals(e.Args[0], StringComparison.InvariantCultureIgnoreCase))
            {
                erpEasyCheck = true;
                My_CommandArg = LANTAVO.Common.Command.CommandLine.Parse(e.Args);
            }
            bool ret;
            // ret is true only when this call created the mutex, so it is false whenever another
            // process already holds the name.
            this.mutex = new System.Threading.Mutex(true, "SCP_ISSUE", out ret);

            if (ret)
            {


                // When launched in erpeasycheck mode and no instance is running, this requests
                // application shutdown.
                if (erpEasyCheck)
                {
                    Current.Shutdown();
                }
                if (e.Args.Length > 0)
                {


                    // Parses again so that ordinary launches with arguments also fill
                    // My_CommandArg.
                    My_CommandArg = LANTAVO.Common.Command.CommandLine.Parse(e.Args);



                }
                ;

                // Releasing ownership does not close the handle kept in the field. The named mutex
                // still exists, so later launches still get ret false.
                this.mutex.ReleaseMutex();
                Current.DispatcherUnhandledException += App_OnDispatcherUnhandledException;
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
                LANTAVO.Common.ProxySetHelper.SetGlobalProxy();
                LogHelper.NeedLogsDelegate nlogs = new LogHelper.NeedLogsDelegate(LogHelper.NeedLogs);
                // Turns debug logging on or off according to the system configuration flag.
                nlogs(LANTAVO.Desktop.Core.Configuration.SystemConfigManager.Instance.SystemConfig.NeedDebugLog);
                StartupUri = new System.Uri("MainWindow.xaml", System.UriKind.Relative);


                ;
            }
            else
            {

                // The language resources must be loaded first, because the running window is found
                // by its localized "IssueTitle" text.
                LoadLanguagePackage();
                IntPtr winptr = LANTAVO.Common.NativeMethods.User32.FindWindow(null, TryFindResource("IssueTitle") as string);
                string startupargs = "";
                // Joins the arguments with single spaces, e.g. ["open","42"] gives "open 42".
                foreach(string msg in e.Args)
                {
                    if (startupargs == "")
                    {
                        startupargs = msg;
                    }
                    else
                    {
                        startupargs += " " + msg;
                    }
                }
                if (winptr != IntPtr.Zero)
                {
                    LANTAVO.Common.NativeMethods.User32.CopyDataStruc myDataStruct = new LANTAVO.Common.NativeMethods.User32.CopyDataStruc();
                    // In erpeasycheck mode the receiver gets the parsed arguments as JSON;
                    // otherwise it gets the joined argument text.
                    myDataStruct.lpData = erpEasyCheck ? JsonHelper.SerializeObject(My_CommandArg) : string.Join(" ",startupargs);
                    myDataStruct.dwData = IntPtr.Zero;
                    // The size is the byte count in the system default encoding plus one for the
                    // terminating null, e.g. "open 42" gives 7 + 1 = 8.
                    myDataStruct.cbData = System.Text.Encoding.Default.GetByteCount(myDataStruct.lpData) + 1;
                    LANTAVO.Common.NativeMethods.User32.SendMessage(winptr, LANTAVO.Common.NativeMethods.User32.WM_COPYDATA, 0, ref myDataStruct);
                }

                // Restores the running window and brings it to the front before this second
                // process shuts down.
                ShowWindow(winptr, SW_RESTORE);
                PostMessage(winptr, WM_SYSCOMMAND, SW_RESTORE, 0);
                SetForegroundWindow(winptr);
                Current.Shutdown();
            }
        }


        private void LoadLanguagePackage()
        {
            // When no shell configuration is read, an empty language code is passed on.
            var language = new ShellConfigService().Read();
            var langCode = string.Empty;
            if (language != null)
            {
                langCode = language.Language;
            }
            // 加载当前语言包
            LoadLanguageHelper.TryLoadCurrentLanguage(langCode,
                new[]
                {
                        "LANTAVO.Desktop.Client.Issue"
                });
        }

        //最低层异常捕捉
        private void App_OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Shows the error box on the UI thread, logs the message and stack trace, marks the
            // exception handled and kills the process. If any of these steps throws, the catch
            // still shows the box and kills the process.
            try
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    ScpMessageBox.Show(MainWindow, TryFindResource("App_Error1") as string, TryFindResource("App_Error2") as string, ScpMessageButtonType.OK, MessageBoxImage.Exclamation);
                }));
                LogHelper.ExceptionLog("App_Issue", TryFindResource("AppLog_Error1") as string, e.Exception.Message + e.Exception.StackTrace);
                e.Handled = true;
                Process.GetCurrentProcess().Kill();
            }
            catch (Exception)
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    ScpMessageBox.Show(MainWindow, TryFindResource("App_Error1") as string, TryFindResource("App_Error2") as string, ScpMessageButtonType.OK, MessageBoxImage.Exclamation);
                }));
                Process.GetCurrentProcess().Kill();
            }
        }
        //捕捉无法忽视的异常，弹出提示并退出程序。
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                // ExceptionObject need not be an Exception. In that case nothing is shown or
                // logged, but the process is still killed.
                Exception em = e.ExceptionObject as Exception;
                if (em != null)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        ScpMessageBox.Show(MainWindow, TryFindResource("App_Error1") as string, TryFindResource("App_Error2") as string, ScpMessageButtonType.OK, MessageBoxImage.Exclamation);
                    }));
                    LogHelper.ExceptionLog("App_Issue", TryFindResource("AppLog_Error2") as string, em.Message + em.StackTrace);
                }
                Process.GetCurrentProcess().Kill();
            }
            catch (Exception)
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    ScpMessageBox.Show(MainWindow, TryFindResource("App_Error1") as string, TryFindResource("App_Error2") as string, ScpMessageButtonType.OK, MessageBoxImage.Exclamation);
                }));
                Process.GetCurrentProcess().Kill();
            }
        }
    }
}
