/*
 * Offers, in a modal window, to fetch and run a setup program. A click starts a BackgroundWorker
 * whose DoWork builds an argument line and launches a separate downloader executable through the
 * sub-process service. It then polls until that child is gone and looks for a running process
 * whose name starts with DotNetName. If it finds one, the current process is killed so the setup
 * can go on; otherwise the link is enabled again for another try. DotNetLimitMessageBox.Show
 * assigns the session key and region before ShowDialog, and they are only read when the download
 * starts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using LANTAVO.Common;
using LANTAVO.Desktop.Core.Services.Process;

namespace LANTAVO.Desktop.Components.Core.Control
{
    /// <summary>
    /// DotNetLimitMessageBoxWindow.xaml 的互動邏輯
    /// </summary>
    public partial class DotNetLimitMessageBoxWindow : WindowBase
    {
        private const string LOG_NAME = "DotNetLimitMessageBoxWindow";
        
        private const string DotNetURL = "https://www.microsoft.com/zh-tw/download/details.aspx?id=48137";
        private const string DotNetURL_EN = "https://www.microsoft.com/en-us/download/details.aspx?id=48137";
        private const string DotNetURL_CN = "https://www.microsoft.com/zh-cn/download/details.aspx?id=48137";

        private const string SHARED = "Shared";
        private const string DOTNET = "DotNet";
        private const string DOWNLOAD_EXE = "LANTAVO.Desktop.Client.Downloader.exe";

        private const string DotNetName = "NDP46-KB3045557-x86-x64-AllOS-ENU";
        private const string DotNet_ZIP = "NDP46-KB3045557-x86-x64-AllOS-ENU.zip";
        private const string DotNet_EXE = "NDP46-KB3045557-x86-x64-AllOS-ENU.exe";
        private const string DotNetDownloadURL = "https://es-update.zentelix.com/installer/SCP/NDP46-KB3045557-x86-x64-AllOS-ENU.zip";
        private const string DotNetDownloadURL_CN = "https://es-update.zentelixcloud.com.cn/installer/NDP46-KB3045557-x86-x64-AllOS-ENU.zip";
        
        /// <summary>
        /// Folder one level above the application base directory. It is the downloader's working
        /// directory and its -uf value, and it holds the setup file named by -se.
        /// </summary>
        private string baseDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "DotNet");

        private ISubProcessService _subProcessSrv;

        /// <summary>
        /// Takes the shared SubProcessService instance on first use and caches it, so launching and
        /// polling go through the same service.
        /// </summary>
        private ISubProcessService SubProcessSrv
        {
            get
            {
                if (this._subProcessSrv == null)
                {
                    this._subProcessSrv = SubProcessService.Instance;
                }

                return this._subProcessSrv;
            }
        }

        /// <summary>
        /// SCP or SIM
        /// </summary>
        public bool IsSCP
        {
            get { return _isSCP; }
            set { _isSCP = value; }
        }

        public string SessionKey
        {
            get { return _sessionKey; }
            set { _sessionKey = value; }
        }

        public string ServiceRegion
        {
            get { return _serviceRegion; }
            set { _serviceRegion = value; }
        }

        public string CurrentLanguage
        {
            get { return _language; }
            set { _language = value; }
        }
        private BackgroundWorker _backgroundWorker = new BackgroundWorker();
        #region EntityProperties
        
        private string _sessionKey = "";
        
        private string _serviceRegion = "";
        
        private string _language = "";
        private bool _isSCP = false;
        #endregion


        public DotNetLimitMessageBoxWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only this constructor fills the two texts and attaches the worker handlers, and it is
        /// the one Show uses. When a resource key is missing, TryFindResource yields null and the
        /// text stays empty.
        /// </summary>
        public DotNetLimitMessageBoxWindow(bool isSCP)
        {
            InitializeComponent();
            IsSCP = isSCP;

            Content_Net01.Text = IsSCP ? TryFindResource("AppLimitContent_Net01") as string : TryFindResource("AppLimitContent_Net01_SIM") as string;
            Content03.Text = IsSCP ? TryFindResource("AppLimitContent03") as string : TryFindResource("AppLimitContent03_SIM") as string;

            _backgroundWorker.WorkerSupportsCancellation = true;
            // DoWork runs on a thread-pool thread, so anything it does to controls has to go
            // through the Dispatcher.
            _backgroundWorker.DoWork += DoWork;
            _backgroundWorker.RunWorkerCompleted += AfterWork;
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Disabling the link before starting keeps repeated clicks from queuing more work;
                // DoWork enables it again when the attempt fails.
                clickNet.IsEnabled = false;
                DownLoadAndInstall();
            }
            catch (System.Exception ex)
            {
                ScpMessageBox.Show(ex.ToString(), MessageBoxImage.Error);
            }

        }

        private void DownLoadAndInstall()
        {
            // RunWorkerAsync throws InvalidOperationException while the worker is still running,
            // so a second start is skipped instead.
            if (!_backgroundWorker.IsBusy)
            {
                _backgroundWorker.RunWorkerAsync();
            }

        }

        private void DoWork(object sender, DoWorkEventArgs e)
        {
            // A true result means a matching setup process is already running, and this process
            // then ends itself at once.
            if (DownLoadDotNet())
            {
                Process.GetCurrentProcess().Kill();
                Application.Current.Shutdown();
                return;
            }

            LogHelper.OperationLog(LOG_NAME, "DoWork: cnacel");
            var worker = _backgroundWorker;
            if (worker.IsBusy)
            {
                worker.CancelAsync();
            }
            
            // Invoke is needed because clickNet belongs to the UI thread; the call blocks the
            // worker until the UI has enabled the link.
            this.Dispatcher.Invoke(new Action(() => { clickNet.IsEnabled = true; }));
        }

        private void AfterWork(object sender, RunWorkerCompletedEventArgs e)
        {
            var worker = sender as BackgroundWorker;
            if (worker == null)
            {
                return;
            }

            worker.CancelAsync();
        }

        /// <summary>
        /// Returns true only when the downloader started, then vanished from the sub-process
        /// service, and a process named like DotNetName is running one second later. Every other
        /// path returns false, including a missing downloader, a failed launch or a thrown
        /// exception.
        /// </summary>
        private bool DownLoadDotNet()
        {
            var downExePath = FindDownLoadEXEPath();

            StringBuilder sb = new StringBuilder();

            // The session key goes in raw, while the URL and paths are Base64-encoded, so each
            // encoded value holds no spaces and stays a single token.
            sb.Append(" -sessionKey ");
            sb.Append(_sessionKey);
            sb.Append(" -dl ");
            //依照服務區碼判斷要叫 .Net 的檔案
            sb.Append(Base64Helper.EncodeBase64("CN".Equals(ServiceRegion) ? DotNetDownloadURL_CN : DotNetDownloadURL));
            sb.Append(" -df ");

            // The download target is an SCP folder under the user's temp path, created here if it
            // does not exist yet.
            var dFilepath = Path.Combine(Path.GetTempPath(), "SCP");
            if (!Directory.Exists(dFilepath))
            {
                Directory.CreateDirectory(dFilepath);
            }

            sb.Append(Base64Helper.EncodeBase64(dFilepath));
            sb.Append(" -uf ");
            sb.Append(Base64Helper.EncodeBase64(Path.Combine(baseDir)));
            sb.Append(" -se ");
            sb.Append(Base64Helper.EncodeBase64(Path.Combine(baseDir, DotNet_EXE)));
            sb.Append(" -sp ");
            sb.Append(Base64Helper.EncodeBase64(""));
            sb.Append(" -bg ");
            sb.Append("false");

            // FindDownLoadEXEPath can return a folder that lacks the downloader, so the file is
            // checked again before launching.
            if (File.Exists(Path.Combine(downExePath, DOWNLOAD_EXE)))
            {
                LogHelper.OperationLog(LOG_NAME, Path.Combine(downExePath, DOWNLOAD_EXE) + " " + sb.ToString());
                string errorMessage;
                if (!this.SubProcessSrv.OpenWithParams(Path.Combine(downExePath, DOWNLOAD_EXE), sb.ToString(), baseDir, out errorMessage, null))
                {
                    return false;
                }

                try
                {
                    //等待下載完成關閉
                    IList<string> subTitles;
                    // Polls every 300 ms for as long as the service still reports the child; a
                    // downloader that runs for 3 s gives about ten passes. The loop has no count
                    // limit, so a child that never exits keeps this worker waiting.
                    do
                    {
                        Thread.Sleep(300);
                    }
                    while (this.SubProcessSrv.TryGetSubProcessTitle(out subTitles));
                    // The process check below only sees a setup program that is running after this
                    // extra one-second pause.
                    Thread.Sleep(1000);

                    if( Process.GetProcesses().FirstOrDefault(p => p.ProcessName.StartsWith(DotNetName)) != null)
                    {
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.ExceptionLog(LOG_NAME, "DownLoad and Install DotNet error.", ex.ToString());
                }


                return false;
            }

            return false;

        }

        /// <summary>
        /// Looks for the downloader first in the base directory, then in a subfolder whose name
        /// equals Shared once its extension is stripped and case is ignored. If neither folder
        /// holds it, this returns the Shared path when such a folder exists, else the base
        /// directory, and the caller's File.Exists check then fails.
        /// </summary>
        private string FindDownLoadEXEPath()
        {
            var currentPath = AppDomain.CurrentDomain.BaseDirectory;
            if (File.Exists(Path.Combine(currentPath, DOWNLOAD_EXE)))
            {
                return currentPath;
            }

            string[] dirs = Directory.GetDirectories(currentPath);
            ArrayList dirlist = new ArrayList();
            foreach (string dir in dirs)
            {
                dirlist.Add(Path.GetFileNameWithoutExtension(dir));
            }

            foreach (object file in dirlist)
            {
                if (SHARED.ToUpper().Equals(file.ToString().ToUpper()))
                {
                    currentPath = Path.Combine(currentPath, SHARED);
                    if (File.Exists(Path.Combine(currentPath, DOWNLOAD_EXE)))
                    {
                        return currentPath;
                    }
                }
            }

            return currentPath;
        }

        /// <summary>
        /// Any close sets DialogResult to true, so Show reports OK whenever the window closes this
        /// way. A busy worker is only flagged for cancellation.
        /// </summary>
        private void WindowBase_Closing(object sender, CancelEventArgs e)
        {
            var worker = _backgroundWorker;
            if (worker == null)
            {
                return;
            }
            if (worker.IsBusy)
            {
                worker.CancelAsync();
            }

            this.DialogResult = true;
        }


        




    }


    /// <summary>
    /// 訊息視閘
    /// </summary>
    public static class DotNetLimitMessageBox
    {
        /// <summary>
        /// 開啟訊息視窗
        /// </summary>
        /// <param name="message">顯示訊息</param>
        /// <param name="sessionKey">登入識別碼</param>
        /// <param name="serviceRegion">服務區碼</param>
        /// <param name="language">語系</param>
        /// <param name="isSCP">SCP or SIM</param>
        /// <returns>選擇按鈕回傳結果</returns>
        public static MessageBoxResult Show(string message, string sessionKey, string serviceRegion, string language, bool isSCP = true)
        {
            try
            {
                // Any exception while building or showing the window is logged and answered with a
                // plain MessageBox of the message text, and the result is Cancel.
                DotNetLimitMessageBoxWindow msgBox = new DotNetLimitMessageBoxWindow(isSCP);
                

                msgBox.SessionKey = sessionKey;
                msgBox.ServiceRegion = serviceRegion;
                msgBox.CurrentLanguage = language;
                msgBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                msgBox.SizeToContent = SizeToContent.Height;
                // Setting Topmost and clearing it right away brings the window to the front
                // without keeping it above other windows.
                msgBox.Topmost = true;
                msgBox.Topmost = false;

                bool? result = msgBox.ShowDialog();

                return result.Value ? MessageBoxResult.OK : MessageBoxResult.Cancel;
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog("DotNetLimitMessageBoxWindow", "show DotNetLimit message box error.", ex);

                MessageBox.Show(message);

                return MessageBoxResult.Cancel;
            }
        }
    }
}
