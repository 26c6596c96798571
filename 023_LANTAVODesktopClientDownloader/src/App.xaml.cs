/*
 * Decides at startup whether this process becomes the downloader or hands its command line to a
 * copy that is already running. A named mutex that already exists marks a running instance. The
 * first instance, or any instance started with fn=Esclient, installs crash handlers, sets the
 * global proxy and opens MainWindow.xaml. Any other instance loads language resources, finds the
 * running window by its localized title, sends it the joined arguments with WM_COPYDATA, brings it
 * to the front and shuts down. Both crash handlers show an error box on the dispatcher thread and
 * then kill the process.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;
using LANTAVO.Common;
using LANTAVO.Common.Command;
using System.Runtime.InteropServices;
using LANTAVO.Common.NativeMethods;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Services.File;
using LANTAVO.Desktop.Components.Core.Control;


namespace LANTAVO.Desktop.Client.Downloader
{	
	public partial class App : Application
	{
        /// <summary>
        /// Sequential ANSI layout in which the string is marshalled inline as a fixed buffer of 100
        /// characters.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct My_lParam
        {
            public int i;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
            public string s;
        }

		#region Fields

        /// <summary>
        /// Held in a field so the handle, and so the named mutex, lives as long as the application.
        /// </summary>
        private Mutex mutex;
      
        /// <summary>
        /// Stays null when the process starts without arguments, which is why the fn lookup checks
        /// it first.
        /// </summary>
        public static CommandArgs My_CommandArg;

        public const int SW_SHOWMAXIMIZED = 3;//{最大化窗口}
        private const int WM_CLOSE = 0x0010;
        private const int WM_SYSCOMMAND = 0x0112; 
        /// <summary>
        /// Also passed as the wParam of WM_SYSCOMMAND when restoring the running instance.
        /// </summary>
        public const int SW_RESTORE = 9;//{调用默认方式显示窗口}
        
		#endregion

		#region Properties

		/// <summary>
		/// Owner window for the error boxes shown by both crash handlers.
		/// </summary>
		public static Window MainWindow { get; set; }

		#endregion

		#region Methods

		#region Methods - Application Event Handlers

        private void Application_Startup(object sender, StartupEventArgs e)
        {
                                    
            // Both WinForms settings must come before any WinForms window exists;
            // SetCompatibleTextRenderingDefault throws once one has been created.
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);

            BootStrapper.Initialise();
            if (e.Args.Length > 0)
                My_CommandArg = CommandLine.Parse(e.Args);

            // Stays empty unless the arguments contain an fn key, so only an explicit fn=Esclient
            // takes the second-instance window path.
            var LauncherType=string.Empty;
            if (My_CommandArg != null && My_CommandArg.ArgPairs.ContainsKey("fn"))
                LauncherType = My_CommandArg.ArgPairs["fn"];

            Boolean ret;
            // ret is true only if this call created the mutex, meaning no other process currently
            // holds a handle to it.
            mutex = new Mutex(true, "LANTAVO_DOWNLOADER", out ret);
            if (ret)
            {
                // Ownership is given up at once, but the named object stays alive while this field
                // keeps its handle, so later launches still see ret as false.
                mutex.ReleaseMutex();
                Application.Current.DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(App_OnDispatcherUnhandledException);
                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

                ProxySetHelper.SetGlobalProxy();
                StartupUri = new Uri("MainWindow.xaml", UriKind.Relative);
            }
            else
            {
                // A launch tagged Esclient opens its own window even when another instance is
                // running.
                if ("Esclient".Equals(LauncherType))
                {
                    Application.Current.DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(App_OnDispatcherUnhandledException);
                    AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

                    ProxySetHelper.SetGlobalProxy();
                    StartupUri = new Uri("MainWindow.xaml", UriKind.Relative);
                }
                else
                {
                    // The language resources must load before the DownloaderTitle lookup below,
                    // because FindWindow matches the exact caption text.
                    var service = new ShellConfigService();
                    var shellConfig = service.Read();
                    var lang = string.Empty;
                    if (shellConfig != null)
                        lang = shellConfig.Language;
                    LoadLanguageHelper.TryLoadCurrentLanguage(lang, new string[] { "LANTAVO.Desktop.Client.Downloader" });

                    IntPtr runningWindow ;
                    runningWindow = User32.FindWindow(null,TryFindResource("DownloaderTitle") as string);
                    string argText = "";
                    // Arguments are joined with single spaces, so ["-fn", "x"] becomes "-fn x" and
                    // any quoting around an argument is lost.
                    foreach (string str in e.Args)
                    {
                        argText = argText == "" ? str : argText + " " + str;
                    }

                    if (runningWindow != IntPtr.Zero)
                    {
                        User32.CopyDataStruc cds = new User32.CopyDataStruc();
                        cds.lpData = argText;
                        cds.dwData = IntPtr.Zero;
                        // Counts bytes in the system default code page plus one for a terminating
                        // null, so "ab" gives 3.
                        cds.cbData = System.Text.Encoding.Default.GetByteCount(cds.lpData) + 1;
                        // SendMessage is synchronous and returns only after the running window has
                        // handled the copied text.
                        User32.SendMessage(runningWindow, User32.WM_COPYDATA, 0, ref cds);
                    }

                    ShowWindow(runningWindow, App.SW_RESTORE);
                    PostMessage(runningWindow, WM_SYSCOMMAND, SW_RESTORE, 0);
                    // Restores and focuses the running window before this process exits.
                    SetForegroundWindow(runningWindow);
                    // 关闭自身
                    Current.Shutdown();
                }
            }
        }

        [DllImport("user32.dll ", EntryPoint = "PostMessage", CharSet = CharSet.Unicode)]
        public static extern IntPtr PostMessage(IntPtr hwnd, int wMsg, int wParam, int lParam);

        [DllImport("User32.dll ", EntryPoint = "FindWindow")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int ShowWindow(IntPtr hwnd, int nCmdShow);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

		/// <summary>
		/// Shows the error box synchronously, logs the message and stack trace, then exits with
		/// code 1; if any of that throws, it skips logging and kills the process.
		/// </summary>
		void App_OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
            try
            {
                Dispatcher.Invoke(new Action(()=>{
                    ScpMessageBox.Show(MainWindow, TryFindResource("App_Error1") as string,TryFindResource("App_Error2") as string, ScpMessageButtonType.OK, System.Windows.MessageBoxImage.Exclamation);
                }));
                LogHelper.ExceptionLog("App_Downloader", TryFindResource("AppLog_Error1") as string, e.Exception.Message + e.Exception.StackTrace);
                e.Handled = true;
                Environment.Exit(1);
                Process.GetCurrentProcess().Kill();
            }
            catch (Exception)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    ScpMessageBox.Show(MainWindow, TryFindResource("App_Error1") as string,TryFindResource("App_Error2") as string, ScpMessageButtonType.OK, System.Windows.MessageBoxImage.Exclamation);
                }));
                Process.GetCurrentProcess().Kill();
            }
		}
        /// <summary>
        /// If ExceptionObject is not an Exception, nothing is shown or logged and the process is
        /// simply killed.
        /// </summary>
        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                var ex = e.ExceptionObject as Exception;
                if (ex != null)
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        ScpMessageBox.Show(MainWindow, TryFindResource("App_Error1") as string,TryFindResource("App_Error2") as string, ScpMessageButtonType.OK, System.Windows.MessageBoxImage.Exclamation);
                    }));
                    LogHelper.ExceptionLog("App_Downloader", TryFindResource("AppLog_Error2") as string, ex.Message + ex.StackTrace);
                }
                Process.GetCurrentProcess().Kill();
            }
            catch (Exception)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    ScpMessageBox.Show(MainWindow, TryFindResource("App_Error1") as string,TryFindResource("App_Error2") as string, ScpMessageButtonType.OK, System.Windows.MessageBoxImage.Exclamation);
                }));
                Process.GetCurrentProcess().Kill();
            }
        }

		#endregion

		#endregion
	}
}
