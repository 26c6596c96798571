/*
 * Downloads one package named by Base64-encoded command-line arguments, shows its progress,
 * extracts the zip to a target folder and can then launch an executable. TakeArgs reads the
 * arguments when the window is built, and again when another process forwards a new argument
 * string through WM_COPYDATA. If the package file is already on disk it goes straight to
 * completion; otherwise StartDownload creates the Downloader and runs SetProgress on a background
 * thread. SetProgress calls Download in a loop under a lock until the download finishes or is
 * paused, and sends each progress value to the UI through the dispatcher. When the download
 * finishes, DownloadCompletedEvent waits two seconds, runs DoInstall on the UI thread and then
 * exits the process. Every later stage reads the fields that TakeArgs fills in.
 */
using ICSharpCode.SharpZipLib.Zip;
using LANTAVO.Common;
using LANTAVO.Common.Command;
using static LANTAVO.Common.NativeMethods.User32;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Services.File;
using LANTAVO.Desktop.Core.Services.Process;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService.Record;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace LANTAVO.Desktop.Client.Downloader
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : WindowBase
    {
        #region Constants

        /// <summary>
        /// Category name passed to every LogHelper call in this window.
        /// </summary>
        private const string LOG_NAME = "Downloader";

        /// <summary>
        /// Standard Win32 message that another process uses to pass a new argument string; WndProc
        /// handles it.
        /// </summary>
        private const int WM_COPYDATA = 0x004A;

        /// <summary>
        /// Private window message; WndProc treats it as a request to run the completion and install
        /// path at once.
        /// </summary>
        private const int WM_WINDOWSHOW = 0x0403;

        #endregion

        #region Variables

        //下载器Key
        private static string _sessionKey = "scp_session";
        public static string SessionKey
        {
            get { return _sessionKey; }
            set { _sessionKey = value; }
        }

        /// <summary>
        /// Created only when it is null, so a resume after a pause keeps using the same instance;
        /// SetProgress disposes it and clears it once it reports finished.
        /// </summary>
        private Downloader dl;

        /// <summary>
        /// Filled by TakeArgs from the Base64 arguments dl, df, uf, se and sp: package URL,
        /// download folder, extraction folder, program to start and its parameters.
        /// </summary>
        private string _downloadUrl = string.Empty;
        private string _downloadDir = string.Empty;
        private string _unZipFile = string.Empty;
        private string _startExe = string.Empty;
        private string _startParam = string.Empty;
        /// <summary>
        /// Full local path of the package: the download folder joined with the last segment of the
        /// URL.
        /// </summary>
        private string _downloadFile = string.Empty;
        /// <summary>
        /// Both values come from the "lg" argument, split on '$'; DoInstall writes an operation
        /// record only when both are non-empty.
        /// </summary>
        private string _logContent = string.Empty;
        private string _logType = string.Empty;

        //是否立即执行
        private bool _isImmediateExecute = true;

        //暂停
        internal bool IsPause;

        //setup窗口
        private IntPtr hwndMain;

        //DispatcherTimer就是使用这个时间这个计数器  
        private System.Windows.Threading.DispatcherTimer dispatcherTimer;

        //上次下载大小
        private long lastSize = 0;

        private CommandArgs _args;

        /// <summary>
        /// Set from the "bg" argument. It hides the window from the taskbar, starts it minimised,
        /// and makes a download error end the process with exit code 1 instead of showing a
        /// message.
        /// </summary>
        private bool _isBackground = false;

        private ISubProcessService _subProcessSrv;

        /// <summary>
        /// Only one SetProgress loop can run at a time; a thread started by a resume waits here
        /// until the earlier loop has returned.
        /// </summary>
        private readonly object _downloadLock = new object();

        #endregion

        #region Properties

        /// <summary>
        /// Gets the shared SubProcessService instance on first use and then reuses it.
        /// </summary>
        private ISubProcessService SubProcessSrv
        {
            get
            {
                if (_subProcessSrv == null)
                {
                    _subProcessSrv = SubProcessService.Instance;
                }
                return _subProcessSrv;
            }
        }

        #endregion

        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        public MainWindow()
        {
            // InitializeComponent has to run first, because TakeArgs may write to lbCurrent and
            // progressBar and may show a message box.
            this.InitializeComponent();
            TakeArgs(App.My_CommandArg);

            // Runs after TakeArgs, so it uses the background flag that TakeArgs parsed.
            this.ShowInTaskbar = !_isBackground;
            this.WindowState = _isBackground ? WindowState.Minimized : WindowState.Normal;
        }

        /// <summary>
        /// 读取参数并开始下载（启动时与再次启动转交参数时）
        /// </summary>
        private void TakeArgs(CommandArgs args)
        {
            // If decoding, language loading or starting the work throws anything, the error is
            // logged and shown, and the application shuts down.
            try
            {
                // A key missing from the arguments leaves its field unchanged. When this runs
                // again from WndProc, values from the earlier call therefore carry over.
                _args = args;
                if (_args != null && _args.ArgPairs.Count > 0)
                {
                    if (_args.ArgPairs.ContainsKey("sessionKey"))
                    {
                        UserSession.SessionKey = _args.ArgPairs["sessionKey"];
                    }

                    if (_args.ArgPairs.ContainsKey("dl"))
                    {
                        _downloadUrl = Base64Helper.DecodeBase64(_args.ArgPairs["dl"]);
                    }

                    if (_args.ArgPairs.ContainsKey("df"))
                    {
                        _downloadDir = Base64Helper.DecodeBase64(_args.ArgPairs["df"]);
                    }

                    if (_args.ArgPairs.ContainsKey("uf"))
                    {
                        _unZipFile = Base64Helper.DecodeBase64(_args.ArgPairs["uf"]);
                    }

                    if (_args.ArgPairs.ContainsKey("se"))
                    {
                        _startExe = Base64Helper.DecodeBase64(_args.ArgPairs["se"]);
                    }

                    if (_args.ArgPairs.ContainsKey("sp"))
                    {
                        _startParam = Base64Helper.DecodeBase64(_args.ArgPairs["sp"]);
                    }

                    if (_args.ArgPairs.ContainsKey("lg"))
                    {
                        // Example: a decoded value "Installed$Setup" sets the content to
                        // "Installed" and the type to "Setup". A value without '$' leaves both
                        // fields unchanged.
                        string[] logArgs = Base64Helper.DecodeBase64(_args.ArgPairs["lg"]).Split('$');
                        if (logArgs.Length >= 2)
                        {
                            _logContent = logArgs[0];
                            _logType = logArgs[1];
                        }
                    }

                    if (_args.ArgPairs.ContainsKey("bg"))
                    {
                        // If the value cannot be parsed, for example "yes", background mode stays
                        // off.
                        if (!bool.TryParse(_args.ArgPairs["bg"], out _isBackground))
                        {
                            _isBackground = false;
                        }
                    }

                    if (_args.ArgPairs.ContainsKey("ie"))
                    {
                        // A failed TryParse writes false to the field, so the explicit reset puts
                        // back the default of true.
                        if (!bool.TryParse(_args.ArgPairs["ie"], out _isImmediateExecute))
                        {
                            _isImmediateExecute = true;
                        }
                    }
                }

                // Runs before the first TryFindResource lookup below, including the ParamError
                // text.
                LoadLanguageHelper.TryLoadCurrentLanguage(GetConfigLanguage(_args), "LANTAVO.Desktop.WPF.Utility",
                                               "LANTAVO.Desktop.Core", "LANTAVO.Desktop.Client.Downloader", "LANTAVO.Desktop.Components.Core");

                // The URL, download folder and extraction folder are always required. The program
                // to start is required only when immediate execution is on.
                if ((!_isImmediateExecute && !string.IsNullOrWhiteSpace(_downloadUrl) && !string.IsNullOrWhiteSpace(_downloadDir) && !string.IsNullOrWhiteSpace(_unZipFile))
                    || (_isImmediateExecute && !string.IsNullOrWhiteSpace(_downloadUrl) && !string.IsNullOrWhiteSpace(_downloadDir) && !string.IsNullOrWhiteSpace(_unZipFile) && !string.IsNullOrWhiteSpace(_startExe)))
                {
                    // Example: for a URL ending in /pkg/app.zip the file name is app.zip, which is
                    // then joined to the download folder.
                    string fileName = _downloadUrl.Substring(_downloadUrl.LastIndexOf('/') + 1);
                    _downloadFile = System.IO.Path.Combine(_downloadDir, fileName);
                    // A file that already exists at the target path counts as a finished download:
                    // the progress is shown as 100% and the install path runs without downloading.
                    if (System.IO.File.Exists(_downloadFile))
                    {
                        LogHelper.OperationLog(LOG_NAME, "InstallFile=" + fileName);
                        lbCurrent.Content = "100%";
                        this.progressBar.Value = 100;
                        DownloadCompletedEvent(null, null);
                    }
                    else
                    {
                        // Goes through the Start button handler so that the Start and Pause
                        // buttons are switched as well.
                        bdStart_MouseLeftButtonUp(null, null);
                    }
                }
                else
                {
                    // One of the required arguments is missing or blank.
                    ScpMessageBox.Show(this.TryFindResource("ParamError") as string, MessageBoxImage.Error);
                    Application.Current.Shutdown();
                }
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, "Initializ error. ", ex);
                ScpMessageBox.Show(ex.Message, MessageBoxImage.Error);
                Application.Current.Shutdown();
            }
        }

        #endregion

        #region Event

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The window handle exists only once the source is initialised, so the message hook is
            // added here and not in the constructor.
            this.hwndMain = new WindowInteropHelper(this).Handle;  //获取当前窗体的Hwnd
            HwndSource source = HwndSource.FromHwnd(this.hwndMain);
            if (source != null) source.AddHook(WndProc);  //接收消息
        }

        /// <summary>
        /// 根据登录类型读取配置文件中的语言
        /// </summary>
        /// <param name="commandArgs">命令行参数</param>
        /// <param name="sessionKey">登录的类型KEY</param>
        /// <returns>返回客户端和财税配置文件中的语言</returns>
        protected static string GetConfigLanguage(CommandArgs commandArgs, string sessionKey = null)
        {
            // When no key is given, as in the call from TakeArgs, any non-empty "sessionKey"
            // argument selects the alternate shell configuration, whatever its value. Example:
            // sessionKey=abc gives "scp_session_zentelix"; no argument gives "scp_session".
            if (string.IsNullOrEmpty(sessionKey))
            {
                Dictionary<string, string> argPairs = commandArgs != null ? commandArgs.ArgPairs : null;
                if (argPairs != null && argPairs.TryGetValue("sessionKey", out sessionKey) && !string.IsNullOrEmpty(sessionKey))
                {
                    sessionKey = "scp_session_zentelix";
                }
                else
                {
                    sessionKey = "scp_session";
                }
            }

            string language;

            if (sessionKey.Equals("scp_session_zentelix", StringComparison.InvariantCulture))
            {
                var zentelixShellConfig = new ZentelixShellConfigService().Read();
                language = zentelixShellConfig == null ? null : zentelixShellConfig.Language;
            }
            else
            {
                var shellConfig = new ShellConfigService().Read();
                language = shellConfig == null ? null : shellConfig.Language;
            }

            // If the configuration is missing or has no language, the language of the application
            // context is used.
            if (string.IsNullOrEmpty(language))
            {
                language = ApplicationContext.Current.Language;
            }

            return language;
        }
        #endregion

        #region 下载

        private void StartDownload()
        {
            if (dl == null)
            {
                // Combine with a single element returns that same path. The folder is created
                // before the Downloader is built.
                var dlDir = System.IO.Path.Combine(new string[] { _downloadDir });
                if (!System.IO.Directory.Exists(dlDir)) System.IO.Directory.CreateDirectory(dlDir);
                dl = new Downloader(this, _downloadUrl, dlDir);
                // Step is set to 409,600 (400 × 1024).
                dl.Step = 1024 * 400;
            }
            // A resume clears the pause flag so that the new loop runs.
            if (IsPause) IsPause = false;
            System.Threading.ParameterizedThreadStart pts = new System.Threading.ParameterizedThreadStart(this.SetProgress);
            // A background thread does not keep the process alive when it exits.
            System.Threading.Thread thread = new System.Threading.Thread(pts) { IsBackground = true };
            thread.Start();
        }

        private void SetProgress(object state)
        {
            // The total stays at 100 and the current value is taken from CurrentProgress, so
            // ShowProgress uses a maximum of 100.
            object[] arrParam = new object[2] { 100, 0 };

            lock (_downloadLock)
            {
                // A previous loop may have finished and cleared dl while this thread was waiting
                // for the lock.
                if (dl == null) return;

                try
                {
                    // Each pass makes one Download call and then sleeps 200 ms. The pause flag is
                    // checked only between passes, so a pause takes effect after the current call.
                    while (!dl.IsFinished && !IsPause)
                    {
                        dl.Download();
                        System.Threading.Thread.Sleep(200);
                        arrParam[1] = (int)dl.CurrentProgress;
                        // Invoke blocks until the UI has shown the progress, so updates cannot
                        // pile up.
                        this.Dispatcher.Invoke(new ShowProgressDelegate(ShowProgress), arrParam);
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.ExceptionLog(LOG_NAME, "SetProgress error. ", ex);
                    // In background mode nothing is shown, so the process ends with exit code 1.
                    if (_isBackground)
                    {
                        System.Environment.Exit(1);
                        Application.Current.Shutdown();
                    }
                    else
                    {
                        // Shows the Start button again so the user can retry; dl is kept, so the
                        // retry continues with the same instance.
                        this.Dispatcher.BeginInvoke(new System.Action(() =>
                        {
                            this.bdStart.Visibility = System.Windows.Visibility.Visible;
                            this.bdPause.Visibility = System.Windows.Visibility.Hidden;
                            ScpMessageBox.Show(ex.Message, MessageBoxImage.Error);
                        }));
                    }
                }
                finally
                {
                    // This also runs after a pause or an error, but only a finished download
                    // triggers completion. Invoke is synchronous, so the completion handler starts
                    // before dl is disposed.
                    if (dl.IsFinished)
                    {
                        this.Dispatcher.Invoke(new System.Action(() =>
                        {
                            DownloadCompletedEvent(null, null);
                        }));
                        dl.Dispose();
                        dl = null;
                    }
                }
            }
        }

        /// <summary>
        /// 显示进度
        /// </summary>
        /// <param name="totalStep">总步骤</param>
        /// <param name="currentStep">当前步骤</param>
        internal void ShowProgress(int totalStep, int currentStep)
        {
            // Called on the UI thread through the dispatcher; the status text follows the current
            // pause flag.
            if (IsPause)
            {
                this.lbStatus.Content = this.TryFindResource("Paused") as string;
            }
            else
            {
                this.lbStatus.Content = this.TryFindResource("Downloading") as string;
            }
            lbInstall.Visibility = Visibility.Hidden;
            progressBar.Maximum = totalStep;
            progressBar.Value = currentStep;
            // Example: a Value of 37 with a Maximum of 100 shows "37%".
            lbCurrent.Content = (this.progressBar.Value * 100 / this.progressBar.Maximum) + "%";
        }

        /// <summary>
        /// 下载完成事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DownloadCompletedEvent(object sender, EventArgs e)
        {
            // Hides both buttons so the download cannot be started again while the install runs.
            bdStart.Visibility = System.Windows.Visibility.Hidden;
            bdPause.Visibility = System.Windows.Visibility.Hidden;
            lbInstall.Visibility = _isImmediateExecute ? Visibility.Visible : Visibility.Hidden;
            lbStatus.Content = this.TryFindResource("Downloaded") as string;
            try
            {
                // Sleeps 2 s on a pool thread so the Downloaded state stays visible, then queues
                // the install and exit back onto the UI thread.
                System.Threading.Tasks.Task.Factory.StartNew(new System.Action(() =>
                {
                    System.Threading.Thread.Sleep(2000);
                    this.Dispatcher.BeginInvoke(new System.Action(() =>
                    {
                        DoInstall();

                        // The process exits with code 0 whether DoInstall returned true or false.
                        System.Environment.Exit(0);
                        Application.Current.Shutdown();
                    }));
                }));
            }
            catch (Exception ex)
            {
                ScpMessageBox.Show(ex.InnerException.ToString(), MessageBoxImage.Information);
            }
        }

        private bool DoInstall()
        {
            try
            {
                // The package is extracted in both modes; without immediate execution the method
                // returns right after extraction.
                ExtractPackage(_downloadFile, _unZipFile);

                if (!_isImmediateExecute)
                {
                    return true;
                }

                // If the program file does not exist, it is not started and no operation record is
                // written, and the method still returns true.
                if (System.IO.File.Exists(_startExe))
                {
                    LogHelper.OperationLog(LOG_NAME, "DoInstall:" + _startExe);
                    string errorMsg;

                    // The program starts in its own folder as the working directory. A failed
                    // start is logged and shown, but the method still returns true.
                    if (!SubProcessSrv.OpenWithParamsNoPid(_startExe, _startParam, System.IO.Path.GetDirectoryName(_startExe), out errorMsg))
                    {
                        LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("InstallError") as string, errorMsg);
                        ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
                    }

                    // The operation record is written only after a start attempt, and only when
                    // both parts of "lg" were present.
                    if (!string.IsNullOrEmpty(_logContent) && !string.IsNullOrEmpty(_logType))
                    {
                        RecordLogWriteHelper.AddOperationLog(_logContent, _logType, LOG_NAME, null);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("InstallError") as string, ex);
                ScpMessageBox.Show(this.TryFindResource("InstallError") as string, MessageBoxImage.Error);
                return false;
            }
        }

        private static void ExtractPackage(string zipFileName, string targetDirectory)
        {
            // The target folder gets exactly one trailing separator so that the prefix check below
            // cannot match a sibling folder. Example: with a base of C:\out\, the path
            // C:\outside\a.dll fails the check.
            string baseDir = System.IO.Path.GetFullPath(targetDirectory).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar)
                             + System.IO.Path.DirectorySeparatorChar;
            ZipFile zip = new ZipFile(zipFileName);
            try
            {
                byte[] buffer = new byte[4096];
                foreach (ZipEntry entry in zip)
                {
                    // Directory entries are skipped; folders are created from the paths of the
                    // file entries instead.
                    if (!entry.IsFile) continue;

                    // Zip names use '/', which is converted here. GetFullPath resolves ".."
                    // segments, so the check below sees the real destination.
                    string target = System.IO.Path.GetFullPath(System.IO.Path.Combine(baseDir, entry.Name.Replace('/', System.IO.Path.DirectorySeparatorChar)));
                    // An entry such as "../x.dll" resolves outside the base folder and throws,
                    // which stops the extraction.
                    if (!target.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new System.IO.InvalidDataException("Zip entry is outside the target directory: " + entry.Name);
                    }

                    string dir = System.IO.Path.GetDirectoryName(target);
                    if (!System.IO.Directory.Exists(dir)) System.IO.Directory.CreateDirectory(dir);

                    using (System.IO.Stream input = zip.GetInputStream(entry))
                    using (System.IO.FileStream output = System.IO.File.Create(target))
                    {
                        int read;
                        // Copies in 4 KB chunks; the same buffer is reused for every entry.
                        while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            output.Write(buffer, 0, read);
                        }
                    }
                }
            }
            finally
            {
                // Closes the zip file even when an entry throws.
                zip.Close();
            }
        }

        #endregion

        private IntPtr WndProc(IntPtr hWnd, int msg, IntPtr wideParam, IntPtr longParam, ref bool handled)
        {
            switch (msg)
            {
                case WM_COPYDATA:
                    // The forwarded string is split on spaces and parsed as a new command line;
                    // TakeArgs then starts the whole flow again in this window.
                    CopyDataStruc data = (CopyDataStruc)System.Runtime.InteropServices.Marshal.PtrToStructure(longParam, typeof(CopyDataStruc));
                    if (data.lpData != "")
                    {
                        TakeArgs(CommandLine.Parse(data.lpData.Split(' ')));
                    }
                    break;

                case WM_WINDOWSHOW:
                    this.DownloadCompletedEvent(null, null);
                    break;
            }
            // Returns zero and leaves handled unset, so every message still goes on to default
            // handling.
            return IntPtr.Zero;
        }

        /// <summary>
        /// Starts a one-second timer that measures download speed; the starting size is taken from
        /// the ".tmp" file next to the download path.
        /// </summary>
        private void ShowDownLoadSpeed()
        {
            lbCurrent.Content = "";
            lbSpeed.Content = "";
            lbCurrent.Visibility = Visibility.Visible;
            lbSpeed.Visibility = Visibility.Visible;
            dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
            dispatcherTimer.Tick += new System.EventHandler(this.dispatcherTimer_Tick);
            dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
            dispatcherTimer.Start();
            lastSize = GetCurrentSize(dl.FilePath + ".tmp");
        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            if (dl != null && !dl.IsFinished)
            {
                long currentSize = GetCurrentSize(dl.FilePath + ".tmp");
                // The speed label is hidden whenever the ".tmp" file did not grow during the last
                // second.
                lbSpeed.Visibility = currentSize > lastSize ? Visibility.Visible : Visibility.Collapsed;
                // Example: growth of 512,000 bytes in one tick shows "500kb/s".
                int current = (int)(currentSize - lastSize) / 1024;
                lbSpeed.Content = current.ToString() + "kb/s";
                lastSize = currentSize;
            }
            else
            {
                // The timer stops itself once dl is cleared or the download has finished.
                lbSpeed.Visibility = Visibility.Hidden;
                dispatcherTimer.Stop();
                dispatcherTimer = null;
            }
        }

        /// <summary>
        /// Returns 0 when the file does not exist yet.
        /// </summary>
        private long GetCurrentSize(string filePath)
        {
            long size = 0;
            if (System.IO.File.Exists(filePath))
            {
                System.IO.FileInfo fileinfo = new System.IO.FileInfo(filePath);
                size = fileinfo.Length;
            }
            return size;
        }

        /// <summary>
        /// Used both to start and to resume; StartDownload reuses an existing dl.
        /// </summary>
        private void bdStart_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            StartDownload();
            this.bdStart.Visibility = System.Windows.Visibility.Hidden;
            this.bdPause.Visibility = System.Windows.Visibility.Visible;
        }

        private void bdPause_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only sets the flag. The loop returns after its current pass, and its finally block
            // does nothing because the download is not finished.
            IsPause = true;
            this.bdStart.Visibility = System.Windows.Visibility.Visible;
            this.bdPause.Visibility = System.Windows.Visibility.Hidden;
        }
    }
}
