using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using LANTAVO.Common;
using LANTAVO.Common.Command;
using LANTAVO.Common.NativeMethods;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Command;
using LANTAVO.Desktop.Core.Communication.SharedMemory;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Session;

namespace LANTAVO.Desktop.Shell
{
    /// <summary>
    /// The shell's start. One copy runs (mutex SCP_SHELL); a later start hands its command line to
    /// the running main window by WM_COPYDATA. Started without --ignoreUpdate, the shell first hands
    /// over to the updater, which starts it again as "--ignoreUpdate true &lt;the same arguments&gt;".
    /// </summary>
    public partial class App
    {
        private const string UPDATE_EXE = "LANTAVO.Desktop.Update.exe";
        private const int SW_RESTORE = 9;

        private Mutex mutex;

        /// <summary>The start arguments joined with spaces; MainWindow runs them as a command line once loaded.</summary>
        public static string My_Args { get; set; }
        /// <summary>The -m module of the start line, navigated to once MainWindow is loaded.</summary>
        public static string StartModule { get; set; }
        /// <summary>
        /// Run at the first Profile load when no saved account logs in automatically. The start
        /// line itself runs from My_Args, so the start leaves this empty.
        /// </summary>
        public static Command StartCommand { get; set; }
        /// <summary>True when the start line says -s WEB.</summary>
        public static bool StartByWEB { get; set; }
        public static Window MainWindow { get; set; }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
            BootStrapper.Initialise();

            CommandArgs commandArg = CommandLine.Parse(e.Args);
            string line = string.Join(" ", e.Args);
            bool createdNew;
            mutex = new Mutex(true, "SCP_SHELL", out createdNew);
            if (createdNew)
            {
                string updater = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "Update", UPDATE_EXE);
                if (!commandArg.ArgPairs.ContainsKey("ignoreUpdate") && File.Exists(updater))
                {
                    // The updater reads its first bare parameter as the shell's arguments in Base64 (UTF-8).
                    mutex.ReleaseMutex();
                    mutex.Close();
                    Process.Start(new ProcessStartInfo(updater, e.Args.Length == 0 ? string.Empty : Base64Helper.EncodeBase64(Encoding.UTF8, line))
                    {
                        WorkingDirectory = Path.GetDirectoryName(updater)
                    });
                    Current.Shutdown();
                    return;
                }

                My_Args = line;
                StartModule = commandArg.ArgPairs.ContainsKey("m") ? commandArg.ArgPairs["m"] : null;
                StartByWEB = commandArg.ArgPairs.ContainsKey("s") && commandArg.ArgPairs["s"] == "WEB";
                mutex.ReleaseMutex();
                ProxySetHelper.SetGlobalProxy();

                // The child programs read the user from this shared memory; the shell keeps it open while it runs.
                UserSession.SessionKey = "scp_session";
                ApplicationContext.Current.MemoryMappedFile = MappedFileServer.CreateMappedFile(UserSession.SessionKey);
                StartupUri = new Uri("MainWindow.xaml", UriKind.Relative);
            }
            else
            {
                // The running window is found by its title, which comes from the language pack.
                var config = new ShellConfigService().Read();
                LoadLanguageHelper.TryLoadCurrentLanguage(config == null ? string.Empty : config.Language, "LANTAVO.Desktop.Shell");
                IntPtr handle = User32.FindWindow(null, TryFindResource("MainTitle") as string);
                if (handle != IntPtr.Zero)
                {
                    User32.CopyDataStruc cds = new User32.CopyDataStruc();
                    cds.lpData = line;
                    cds.dwData = IntPtr.Zero;
                    cds.cbData = Encoding.Default.GetByteCount(cds.lpData) + 1;
                    User32.SendMessage(handle, User32.WM_COPYDATA, 0, ref cds);
                    User32.ShowWindow(handle, SW_RESTORE);
                    User32.SetForegroundWindow(handle);
                }
                Current.Shutdown();
            }
        }
    }
}
