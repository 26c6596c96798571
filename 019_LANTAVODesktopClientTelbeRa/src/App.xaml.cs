/*
 * Starts the client as a single instance. The process that creates the named mutex parses its
 * arguments into My_CommandArg, hooks process-wide exception handlers, sets the global proxy and
 * opens MainWindow.xaml. A later copy instead sends its arguments to the window returned by
 * FindWindow using WM_COPYDATA, restores and focuses that window, and shuts itself down. Both
 * unhandled-exception handlers show the same warning dialog, log the error when they can, and then
 * kill the process.
 */
using System;
using System.Threading;
using System.Windows;
using System.Diagnostics;
using LANTAVO.Desktop.Core;
using LANTAVO.Common;
using LANTAVO.Common.Command;
using LANTAVO.Common.NativeMethods;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Threading;

namespace LANTAVO.Desktop.Client.TelbeRa
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        [DllImport("user32.dll ", CharSet = CharSet.Unicode)]
        public static extern IntPtr PostMessage(IntPtr hwnd, Int32 wMsg, Int32 wParam, Int32 lParam);
        [DllImport("User32.dll ")]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int ShowWindow(IntPtr hwnd, int nCmdShow);
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);//设置此窗体为活动窗口
        public const int SW_SHOWMAXIMIZED = 3; //{最大化窗口}
        private const int WM_CLOSE = 0x0010;
        private const int WM_SYSCOMMAND = 0X112;

        public const int SW_RESTORE = 9;

        private Mutex mutex;

        /// <summary>
        /// Application_Startup assigns this only in the first instance and only when at least one
        /// argument was passed, so readers must expect null.
        /// </summary>
        public static CommandArgs My_CommandArg;//传递参数方法

        /// <summary>
        /// Because this is static, it hides the inherited instance property Application.MainWindow.
        /// The exception dialogs below use it as their owner, and it stays null until some code
        /// assigns it.
        /// </summary>
        public static Window MainWindow { get; set; } // 供子窗口使用  

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // The WinForms setup runs in both branches before anything else, because the process
            // also uses WinForms types such as the SaveFileDialog in FileHelper.
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
            BootStrapper.Initialise();
            Boolean isCreatNew = false;
            // isCreatNew is true only in the process that created the named mutex; a copy started
            // while that one runs gets false and takes the else branch.
            mutex = new Mutex(true, "SCP_Mall", out isCreatNew);
            if (isCreatNew)
            {
                if (e.Args.Length != 0)
                {
                    My_CommandArg = CommandLine.Parse(e.Args);
                }

                // Releasing ownership does not close the handle; the field mutex keeps the named mutex
                // in existence, so later copies still find it.
                mutex.ReleaseMutex();

                // The handlers are hooked after CommandLine.Parse, so an exception thrown while
                // parsing reaches neither of them.
                Current.DispatcherUnhandledException += App_OnDispatcherUnhandledException;
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
                ProxySetHelper.SetGlobalProxy();
                // Setting StartupUri inside Startup makes WPF open the main window afterwards; the
                // else branch never sets it, so the second copy shows no window.
                this.StartupUri = new Uri("MainWindow.xaml", UriKind.Relative);
            }
            else
            {
                var handle = FindWindow(null, "");
                string argumentLine = "";
                foreach (var item in e.Args)
                {
                    // Joins the arguments with single spaces and adds no quoting, e.g. ["-a", "x"]
                    // becomes "-a x".
                    argumentLine = argumentLine == "" ? item : argumentLine + " " + item;
                }
                if (handle != IntPtr.Zero)
                {
                    User32.CopyDataStruc cdata = new User32.CopyDataStruc();
                    cdata.lpData = argumentLine;
                    cdata.dwData = IntPtr.Zero;
                    // The byte count uses the system default code page plus one byte; for "-a x"
                    // that is 4 + 1 = 5.
                    cdata.cbData = Encoding.Default.GetByteCount(cdata.lpData) + 1;
                    // SendMessage blocks until the receiving window has handled WM_COPYDATA, so
                    // the arguments are delivered before this copy calls Shutdown.
                    User32.SendMessage(handle, User32.WindowMessage.WM_COPYDATA, 0, ref cdata);
                }
                ShowWindow(handle, SW_RESTORE);
                PostMessage(handle, WM_SYSCOMMAND, SW_RESTORE, 0);
                SetForegroundWindow(handle);
                Current.Shutdown();
            }
        }

        private void App_OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                // This event is raised on the UI thread, so Invoke runs the dialog directly and
                // waits for the user to close it; logging and Kill follow only after that.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    Components.Core.Control.ScpMessageBox.Show(App.MainWindow, TryFindResource("App_Error1") as string,
                                                              TryFindResource("App_Error2") as string,
                                                              Components.Core.Control.ScpMessageButtonType.Ok,
                                                              MessageBoxImage.Warning);
                }));
                LogHelper.ExceptionLog("App_TelbeRa", TryFindResource("AppLog_Error1") as string, e.Exception.Message + e.Exception.StackTrace);
                // Handled is set, but Kill on the next line ends the process anyway, so the app
                // never continues after an unhandled UI exception.
                e.Handled = true;
                Process.GetCurrentProcess().Kill();
            }

            catch (Exception)
            {
                // This fallback runs if showing the dialog, reading a resource or logging throws;
                // it shows the dialog again without logging and still kills the process.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    Components.Core.Control.ScpMessageBox.Show(App.MainWindow, TryFindResource("App_Error1") as string,
                                                              TryFindResource("App_Error2") as string,
                                                              Components.Core.Control.ScpMessageButtonType.Ok,
                                                              MessageBoxImage.Warning);
                }));
                Process.GetCurrentProcess().Kill();
            }
        }

        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                // ExceptionObject need not be an Exception; for any other object there is no
                // dialog and no log entry, but the process is still killed.
                Exception ex = e.ExceptionObject as Exception;
                if (ex != null)
                {
                    // This event can fire on a worker thread, so Invoke marshals the dialog onto
                    // the UI thread and blocks until it closes.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        Components.Core.Control.ScpMessageBox.Show(App.MainWindow, TryFindResource("App_Error1") as string,
                                                                  TryFindResource("App_Error2") as string,
                                                                  Components.Core.Control.ScpMessageButtonType.Ok,
                                                                  MessageBoxImage.Warning);
                    }));
                    LogHelper.ExceptionLog("App_TelbeRa", TryFindResource("AppLog_Error2") as string, ex.Message + ex.StackTrace);
                }
                Process.GetCurrentProcess().Kill();
            }
            catch (Exception)
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    Components.Core.Control.ScpMessageBox.Show(App.MainWindow, TryFindResource("App_Error1") as string,
                                                              TryFindResource("App_Error2") as string,
                                                              Components.Core.Control.ScpMessageButtonType.Ok,
                                                              MessageBoxImage.Warning);
                }));
                Process.GetCurrentProcess().Kill();
            }
        }

        public struct My_lParam
        {
            public Int32 i;
            public string s;
        }
    }
}
