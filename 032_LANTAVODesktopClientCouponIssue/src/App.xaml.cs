/*
 * Runs the coupon-issue window as a single instance, guarded by a named mutex. The first copy
 * parses its arguments into My_CommandArg, sets the proxy and logging, and opens MainWindow.xaml.
 * A later copy loads the language pack to get the window title and finds that window. It sends the
 * window its joined command line by WM_COPYDATA, restores and focuses it, then shuts down.
 */
using System;
using System.Threading;
using System.Windows;
using LANTAVO.Common;
using LANTAVO.Common.Command;
using LANTAVO.Common.NativeMethods;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Configuration;

namespace LANTAVO.Desktop.Client.CouponIssue
{
    /// <summary>
    /// Starts the coupon-issue window once; a later copy hands its command line to the running
    /// window by WM_COPYDATA and exits.
    /// </summary>
    public partial class App : Application
    {
        Mutex mutex;

        public static CommandArgs My_CommandArg;

        public static Window MainWindow { get; set; } = null;

        void Application_Startup(object sender, StartupEventArgs e)
        {
            BootStrapper.Initialise();
            bool ret;
            // ret is true only when this call created the mutex, which marks this copy as the
            // first one running.
            mutex = new Mutex(true, "SCP_COUPONISSUE", out ret);
            if (ret)
            {
                My_CommandArg = CommandLine.Parse(e.Args);
                mutex.ReleaseMutex();
                ProxySetHelper.SetGlobalProxy();
                LogHelper.NeedLogs(SystemConfigManager.Instance.SystemConfig.NeedDebugLog);
                StartupUri = new Uri("MainWindow.xaml", UriKind.Relative);
            }
            else
            {
                // The running window is found by its title, which comes from the language pack.
                var shellConfig = new ShellConfigService().Read();
                LoadLanguageHelper.TryLoadCurrentLanguage(shellConfig == null ? string.Empty : shellConfig.Language, "LANTAVO.Desktop.Client.CouponIssue");
                IntPtr winptr = User32.FindWindow(null, TryFindResource("IssueTitle") as string);
                if (winptr != IntPtr.Zero)
                {
                    User32.CopyDataStruc cds = new User32.CopyDataStruc();
                    cds.lpData = string.Join(" ", e.Args);
                    cds.dwData = IntPtr.Zero;
                    // cbData counts the string's bytes in the default code page plus one for the
                    // terminating null.
                    cds.cbData = System.Text.Encoding.Default.GetByteCount(cds.lpData) + 1;
                    User32.SendMessage(winptr, User32.WM_COPYDATA, 0, ref cds);
                    // 9 is SW_RESTORE, which brings a minimized window back before it is focused.
                    User32.ShowWindow(winptr, 9);
                    User32.SetForegroundWindow(winptr);
                }
                // Shutdown runs even when no window was found, so a later copy never opens a
                // second window.
                Shutdown();
            }
        }
    }
}
