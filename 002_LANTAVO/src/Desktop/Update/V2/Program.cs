/*
 * Entry point of the updater. It installs process-wide exception handlers, boots the core, parses
 * the command line into a startup mode and allows one instance per distinct argument line. The
 * instance check is a named mutex whose name is the MD5 hash of the joined arguments. The first
 * owner creates the WPF Application and runs an InstallWindow or a MainWindow. A later launch with
 * the same arguments loads the language pack, finds the running window by its localized title,
 * passes it the argument string through WM_COPYDATA, brings it forward and shuts down.
 */
using LANTAVO.Common;
using LANTAVO.Common.NativeMethods;
using LANTAVO.Desktop.Core.Services;
using LANTAVO.Desktop.Update.V2.Command;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.IO;

namespace LANTAVO.Desktop.Update.V2
{
    class Program
    {
        private static Mutex mutex;

        /// <summary>
        /// 执行方法(启动类)
        /// </summary>
        /// <param name="args">命令行参数</param>
        [STAThread]//提供COM组件对象模型中单线程单位(STA)的进入点
        static void Main(string[] args)
        {
            #region 灌入非未处理异常全局事件  和  任务类异常事件
            // Registered before anything else, so startup failures, including the
            // ArgumentException thrown for an unknown mode, show a message and then kill the
            // process.
            AppDomain.CurrentDomain.UnhandledException += delegate(object sender, UnhandledExceptionEventArgs e)
            {
                try
                {
                    Exception exception = e.ExceptionObject as Exception;
                   
                    if (exception != null)
                    {
                        // Application.Current is checked because this can run before any
                        // Application exists; the resource prefix is then null, and only the
                        // message and stack trace appear.
                        MessageBox.Show((Application.Current != null ? Application.Current.TryFindResource("ERROR1") as string : null) + exception.Message + exception.StackTrace);
                        System.Diagnostics.Process.GetCurrentProcess().Kill();
                    }
                }
                catch (Exception)
                {
                    // Reached if showing the first message or killing the process throws.
                    MessageBox.Show(Application.Current != null ? Application.Current.TryFindResource("ERROR2") as string : null);

                }
            };
            #region 启动基座内核 启动依赖
            //部分插件需要加载基座内核中的语言包图片等等资源，故启动基座内核。
            LANTAVO.Desktop.Core.BootStrapper.Initialise();
            #endregion

            // Each unobserved task exception is logged and shown; returning true from Handle marks
            // all of them handled, so none is rethrown.
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (s, eventArgs) =>
                {
                    eventArgs.Exception.Handle(delegate(Exception ex)
                    {
                        //记录日志
                        LoggerUtils.Error("Shell", Application.Current.TryFindResource("ERROR3") as string, ex);
                      
                        MessageBox.Show(ex.Message);
                        return true;
                    });
                };
            #endregion

            ProxySetHelper.SetGlobalProxy();

            CommandArgs commandArgs = CommandLine.Parse(args);
            //命令行个数
            var parmerList = commandArgs.Params;
            //命令行所对应的参数值
            var dictionary = commandArgs.ArgPairs;
            if (parmerList.Count != 0)
            {
                // The first positional argument is stored under the key start next to the
                // name/value pairs, e.g. an argument line whose first positional value is install
                // adds start=install.
                dictionary.Add("start", parmerList[0]);
            }

            StartupMode startupMode = StartupMode.GetStartMode(commandArgs);

            if (startupMode.Mode == EnumStartupMode.Unknown)
            {
                throw new ArgumentException((Application.Current != null ? Application.Current.TryFindResource("ERROR4") as string : null) + string.Join(" ", args));
            }

            MD5CryptoServiceProvider md5Hasher = new MD5CryptoServiceProvider();
            // The joined argument line serves both as the mutex identity and as the payload sent
            // to a running instance, so launches with different arguments each get their own
            // instance.
            string md5Str = string.Join(" ", args);
            bool createdNew;
            // Kept in a static field so the owned mutex stays referenced for the life of the
            // process. createdNew is true only when this call created it.
            mutex = new Mutex(true, MD5Helper.GetMD5HashFromString(md5Str), out createdNew);
            // Created in both branches: the second-instance path also needs it for resource lookup
            // and for Application.Current.Shutdown.
            Application app = new Application();
            //如果没有跑以前则启动,否则把原来启动的唤醒
            //if createdNew为True代表未运行过程序，否则运行过，应当唤醒升级程序主窗口。
            if (createdNew)
            {
                // Setting Handled keeps the dispatcher running after a UI exception, so the window
                // stays open after the message.
                app.DispatcherUnhandledException += delegate(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
                {
                    try
                    {
                        MessageBox.Show(Application.Current.TryFindResource("ERROR5") as string + e.Exception.Message + e.Exception.StackTrace);

                        e.Handled = true;
                    }
                    catch (Exception)
                    {
                        MessageBox.Show(Application.Current.TryFindResource("ERROR2") as string);
                    }
                };
                Window window = null;
                //填充窗体
                if (startupMode.Mode == EnumStartupMode.Install)
                {
                    // Install mode opens InstallWindow; every other known mode opens MainWindow,
                    // and both receive the extra arguments.
                    window = new InstallWindow(startupMode.AddtionalArgs);
                }
                else
                {
                    window = new MainWindow(startupMode.AddtionalArgs);
                }
                // Blocks until the application exits, with the mutex held by this thread the whole
                // time.
                app.Run(window);
            }
            else
            {
                // The language pack is loaded first because the running window is found by its
                // localized UpdateTitle; a SIM key selects the _SIM variant.
                LoadLanguagePackage(dictionary != null && dictionary.ContainsKey("SIM"));
                IntPtr handle = LANTAVO.Common.NativeMethods.User32.FindWindow(null, app.TryFindResource("UpdateTitle") as string);
                // If no window carries that title, nothing is sent and this process just shuts
                // down.
                if (handle != IntPtr.Zero)
                {
                    //唤醒已运行的进程。
                    User32.CopyDataStruc dataStruct = new User32.CopyDataStruc();
                    dataStruct.lpData = md5Str;
                    dataStruct.dwData = IntPtr.Zero;
                    // The byte count uses the default encoding plus one extra byte, room for a
                    // terminating null.
                    dataStruct.cbData = Encoding.Default.GetByteCount(dataStruct.lpData) + 1;
                    // The running window receives the same argument string before it is shown and
                    // brought to the foreground.
                    LANTAVO.Common.NativeMethods.User32.SendMessage(handle, User32.WM_COPYDATA, 0, ref dataStruct);
                    //激活
                    LANTAVO.Common.NativeMethods.User32.ShowWindow(handle, 9);
                    LANTAVO.Common.NativeMethods.User32.SetForegroundWindow(handle);
                }

                //安全退出
                System.Windows.Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// 加载语言包    注意语言顺序必须在前
        /// </summary>
        /// <param name="isSIMUpdate">是否为SIM更新</param>
        private static void LoadLanguagePackage(bool isSIMUpdate)
        {
            //加载用户选择的语言包，没有则加载系统语言。
            var config = new Core.Configuration.ShellConfigService().Read();
            // Example: with no saved language and a zh-CN thread culture, a SIM update loads
            // zh-CN_SIM.
            string cultureName = config.Language;
            if (string.IsNullOrWhiteSpace(cultureName))
            {
                cultureName = System.Threading.Thread.CurrentThread.CurrentCulture.Name;
            }
            if (isSIMUpdate)
            {
                cultureName += "_SIM";
            }
            LANTAVO.Desktop.Core.LoadLanguageHelper.TryLoadCurrentLanguage(cultureName, new string[] { "LANTAVO.Desktop.Update" });
        }
    }
}
