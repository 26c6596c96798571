/*
 * Makes the app single-instance through a named mutex. The first process parses its arguments into
 * My_CommandArg, hooks the unhandled-exception handlers and lets MainWindow.xaml start. Any later
 * process finds the running window by its localized title and forwards its arguments as
 * WM_COPYDATA, which MainWindow.WndProc reads. It then restores that window, brings it to the
 * front and shuts itself down. Both exception handlers show a warning box, log the exception and
 * kill the process, using the static MainWindow as the owner of the box.
 */
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using System;
using System.Text;
using System.Diagnostics;
using System.Windows;
using LANTAVO.Common;
using System.Runtime.InteropServices;
using System.Threading;
using LANTAVO.Desktop.Core.Services.File;
using LANTAVO.Common.Command;
using LANTAVO.Common.NativeMethods;
using LANTAVO.Desktop.Core.Configuration;

namespace LANTAVO.Desktop.Client.CloudDrive {
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application {

        private Mutex mutex;

        /// <summary>
        /// Stays null when the first process starts without arguments. MainWindow.GetArgs reads
        /// "sessionKey" from it, and MainWindow.WndProc replaces it with the arguments that each
        /// later launch forwards.
        /// </summary>
        public static LANTAVO.Common.Command.CommandArgs My_CommandArg;

        public struct My_lParam {
            public int i;
            public string s;
        }

        [DllImport("user32.dll ", CharSet = CharSet.Unicode)]
        public static extern IntPtr PostMessage(IntPtr hwnd, int wMsg, int wParam, int lParam);

        [DllImport("User32.dll ")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        public const int SW_SHOWMAXIMIZED = 3;

        private const int WM_CLOSE = 0x0010;

        private const int WM_SYSCOMMAND = 0x0112;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int ShowWindow(IntPtr hwnd, int nCmdShow);
        public const int SW_RESTORE = 9;

        /// <summary>
        /// A static property separate from the instance Application.MainWindow. It is set in
        /// MainWindow.WindowBase_Loaded and is null before that, so an early exception box has no
        /// owner.
        /// </summary>
        public static Window MainWindow { get; set; }

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        private void Application_Startup(object sender, StartupEventArgs e) {
            // Enables WinForms visual styles because the app opens WinForms dialogs, such as the
            // OpenFileDialog in MainWindow. These calls must run before any WinForms window is
            // created.
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
            BootStrapper.Initialise();
            bool createdNew;
            // Only the first copy gets true here. The check depends on the named mutex existing,
            // not on who owns it, so the handle is kept in the field "mutex" for the life of the
            // process.
            mutex = new Mutex(true, "LANTAVO_CloudDrive", out createdNew);
            if (createdNew == true) {
                if (e.Args.Length > 0) {
                    My_CommandArg = LANTAVO.Common.Command.CommandLine.Parse(e.Args);
                }
                // Releasing ownership still keeps the named mutex alive while "mutex" holds it, so
                // later launches still see an existing instance.
                mutex.ReleaseMutex();
                // The handlers are registered only in the first process; later processes exit
                // before they could be needed.
                Current.DispatcherUnhandledException += App_OnDispatcherUnhandledException;
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
                ProxySetHelper.SetGlobalProxy();
                // StartupUri is set here rather than in XAML, so only the first process ever
                // creates the main window.
                this.StartupUri = new Uri("MainWindow.xaml", UriKind.Relative);
            }
            else {
                // Loads the saved language first, so the title resource matches the localized
                // title of the running window; FindWindow needs an exact match.
                LoadLanguagePackage();
                var TitleText = this.TryFindResource("CloudDriveTitle") as string;
                // A null class name matches a window of any class. FindWindow returns IntPtr.Zero
                // when no window has that title.
                IntPtr hwnd = User32.FindWindow(null, TitleText);
                string argStr = "";     //保存所有参数字符串
                foreach (string str in e.Args) {
                    // Joins the arguments with single spaces, so {"a","b"} gives "a b". The
                    // receiver splits on ' ', so an argument that contains spaces arrives as
                    // several.
                    argStr = argStr == "" ? str : argStr + " " + str;
                }
                if (hwnd != IntPtr.Zero) {
                    User32.CopyDataStruc cds = new User32.CopyDataStruc();
                    cds.lpData = argStr;
                    cds.dwData = IntPtr.Zero;
                    // Counts the bytes in the system default code page, plus one for the
                    // terminator.
                    cds.cbData = System.Text.Encoding.Default.GetByteCount(cds.lpData) + 1;
                    // SendMessage waits until the running window's WndProc has handled the data,
                    // and only then does this process continue.
                    User32.SendMessage(hwnd, (uint)User32.WindowsMessages.WM_COPYDATA, 0, ref cds);
                }
                ShowWindow(hwnd, SW_RESTORE);
                PostMessage(hwnd, WM_SYSCOMMAND, SW_RESTORE, 0);
                SetForegroundWindow(hwnd);
                // Ends this process without creating any window.
                Current.Shutdown();
            }
        }

        private void LoadLanguagePackage()
        {
            IConfigFileService<ShellConfig> service = new ShellConfigService();
            var config = service.Read();
            var languageAssemblies = new string[]{
                "LANTAVO.Desktop.Client.CloudDrive"
            };
            // Uses the language from the saved shell configuration, because no user session exists
            // in this process.
            LoadLanguageHelper.TryLoadCurrentLanguage(config.Language, languageAssemblies);
        }

        /// <summary>
        /// Shows a warning, logs the message and stack trace, then kills the process, so e.Handled
        /// is never needed. If showing or logging throws, the catch shows the box again and kills
        /// the process without logging.
        /// </summary>
        private void App_OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e) {
            try {
                this.Dispatcher.Invoke(new Action(() => ScpMessageBox.Show(MainWindow, this.TryFindResource("App_Error1") as string, this.TryFindResource("App_Error2") as string, ScpMessageButtonType.OK, MessageBoxImage.Warning)));
                LANTAVO.Common.LogHelper.ExceptionLog("App_CloudDrive", this.TryFindResource("AppLog_Error1") as string, e.Exception.Message + e.Exception.StackTrace);
                Process.GetCurrentProcess().Kill();
            }
            catch (Exception) {
                this.Dispatcher.Invoke(new Action(() => ScpMessageBox.Show(MainWindow, this.TryFindResource("App_Error1") as string, this.TryFindResource("App_Error2") as string, ScpMessageButtonType.OK, MessageBoxImage.Warning)));
                Process.GetCurrentProcess().Kill();
            }
        }

        /// <summary>
        /// An ExceptionObject that is not an Exception gets no box and no log, but the process is
        /// still killed.
        /// </summary>
        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e) {
            try {
                Exception ex = e.ExceptionObject as Exception;

                if (ex != null) {
                    // This event can fire on any thread, so the box is shown through the
                    // Dispatcher on the UI thread.
                    this.Dispatcher.Invoke(new Action(() => ScpMessageBox.Show(MainWindow, this.TryFindResource("App_Error1") as string, this.TryFindResource("App_Error2") as string, ScpMessageButtonType.OK, MessageBoxImage.Warning)));
                    LANTAVO.Common.LogHelper.ExceptionLog("App_CloudDrive",this.TryFindResource("AppLog_Error2") as string, ex.Message + ex.StackTrace);
                }
                Process.GetCurrentProcess().Kill();
            }
            catch (Exception) {
                this.Dispatcher.Invoke(new Action(() => ScpMessageBox.Show(MainWindow, this.TryFindResource("App_Error1") as string, this.TryFindResource("App_Error2") as string, ScpMessageButtonType.OK, MessageBoxImage.Warning)));
                Process.GetCurrentProcess().Kill();
            }
        }
    }
}
