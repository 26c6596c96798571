/*
 * Shows a modal prompt whose button launches a separate downloader executable with a
 * Base64-encoded argument line, then briefly waits for it on the UI thread. Unlike the
 * worker-based DotNetLimit window, the wait is capped at ten 300 ms polls. The result depends only
 * on whether the downloader could be started: the dialog closes with true in that case and false
 * otherwise, and Show maps these to OK and Cancel. Session key and service region must be set
 * before ShowDialog, since they are read when the button is pressed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LANTAVO.Common;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using LANTAVO.Desktop.Core.Services.Process;

namespace LANTAVO.Desktop.Components.Core.Control
{
    /// <summary>
    /// InstallDotNetMessageBoxWindow.xaml 的互動邏輯
    /// </summary>
    public partial class InstallDotNetMessageBoxWindow : WindowBase
    {
        private const string LOG_NAME = "InstallDotNetMessageBoxWindow";
        private const string SHARED = "Shared";
        private const string DOTNET = "DotNet";
        private const string DOWNLOAD_EXE = "LANTAVO.Desktop.Client.Downloader.exe";

        private const string DotNetName = "NDP46-KB3045557-x86-x64-AllOS-ENU";
        private const string DotNet_ZIP = "NDP46-KB3045557-x86-x64-AllOS-ENU.zip";
        private const string DotNet_EXE = "NDP46-KB3045557-x86-x64-AllOS-ENU.exe";
        private const string DotNetDownloadURL = "https://es-update.zentelix.com/installer/SCP/NDP46-KB3045557-x86-x64-AllOS-ENU.zip";
        private const string DotNetDownloadURL_CN = "https://es-update.zentelix.com/installer/SCP/NDP46-KB3045557-x86-x64-AllOS-ENU.zip";


        private ISubProcessService _subProcessSrv;

        /// <summary>
        /// Takes the shared SubProcessService instance on first use and reuses it for both
        /// launching and polling.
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

        private string _sessionKey = "";

        public string SessionKey
        {
            get { return _sessionKey; }
            set { _sessionKey = value; }
        }

        private string _serviceRegion = "";

        public string ServiceRegion
        {
            get { return _serviceRegion; }
            set { _serviceRegion = value; }
        }
        private string baseDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "DotNet");

        public InstallDotNetMessageBoxWindow()
        {
            InitializeComponent();
        }

        private void btn01_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Collapsing the button removes it from the layout, so the download cannot be
                // started twice from this window.
                btn01.Visibility = Visibility.Collapsed;
                DownLoadAndInstall();
            }
            catch (System.Exception ex)
            {
                ScpMessageBox.Show(ex.ToString(), MessageBoxImage.Error);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window opened with ShowDialog closes it, and false makes
            // Show return Cancel.
            this.DialogResult = false;
        }


        /// <summary>
        /// Runs synchronously inside the click handler, so the window is unresponsive during the
        /// wait of up to about three seconds. Either outcome closes the dialog.
        /// </summary>
        private void DownLoadAndInstall()
        {
            if (DownLoadDotNet())
            {
                this.DialogResult = true;
                return;
            }

            this.DialogResult = false;

        }

        private bool DownLoadDotNet()
        {
            var downExePath = FindDownLoadEXEPath();

            StringBuilder sb = new StringBuilder();

            // Argument line: the session key goes in raw, while the URL and paths are
            // Base64-encoded so that each holds no spaces and stays one token.
            sb.Append(" -sessionKey ");
            sb.Append(_sessionKey);
            sb.Append(" -dl ");
            //依照服務區碼判斷要叫 .Net 的檔案
            sb.Append(Base64Helper.EncodeBase64("CN".Equals(ServiceRegion) ? DotNetDownloadURL_CN : DotNetDownloadURL));
            sb.Append(" -df ");
            
            // The download target is an SCP folder under the user's temp path, created here if
            // absent.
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

            // FindDownLoadEXEPath can return a folder without the downloader, so its presence is
            // checked again before launching.
            if (File.Exists(Path.Combine(downExePath,DOWNLOAD_EXE)))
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
                    // Counts polls, so the wait ends after ten 300 ms sleeps or as soon as the
                    // service no longer reports the child. For example, a child gone at the third
                    // check ends the wait after about 0.9 s.
                    int count = 0;
                    do
                    {
                        Thread.Sleep(300);
                        if(!this.SubProcessSrv.TryGetSubProcessTitle(out subTitles))
                        {
                            //子程式不存在時結束等待
                            break;
                        }
                        
                        count++;
                    }
                    while (count != 10 );
                }
                catch (Exception ex)
                {
                    LogHelper.ExceptionLog(LOG_NAME, "DownLoad and Install DotNet error.", ex.ToString());
                }


                // Returns true once the downloader has been started, whether it exited, is still
                // running, or the wait threw. Nothing here checks that the setup actually ran.
                return true;
            }

            return false;

        }

        /// <summary>
        /// Same search as the other dialog: the base directory first, then a Shared subfolder
        /// matched case-insensitively. The fallback folder returned may not contain the downloader.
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




    }


    /// <summary>
    /// 訊息視閘
    /// </summary>
    public static class InstallDotNetMessageBox
    {
        /// <summary>
        /// 開啟訊息視窗
        /// </summary>
        /// <param name="message">顯示訊息</param>
        /// <param name="sessionKey">登入識別碼</param>
        /// <param name="serviceRegion">服務區碼</param>
        /// <returns>選擇按鈕回傳結果</returns>
        public static MessageBoxResult Show(string message,string sessionKey, string serviceRegion)
        {
            try
            {
                // Unlike the DotNetLimit dialog, this one keeps the default startup location and
                // is not raised to the front. Failures log and fall back to a plain MessageBox,
                // returning Cancel.
                InstallDotNetMessageBoxWindow msgBox = new InstallDotNetMessageBoxWindow();
                msgBox.SessionKey = sessionKey;
                msgBox.ServiceRegion = serviceRegion;
                msgBox.SizeToContent = SizeToContent.Height;

                bool? result = msgBox.ShowDialog();

                return result.Value ? MessageBoxResult.OK : MessageBoxResult.Cancel;
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog("InstallDotNetMessageBoxWindow", "show InstallDotNet message box error.", ex);

                MessageBox.Show(message);

                return MessageBoxResult.Cancel;
            }
        }
    }


}
