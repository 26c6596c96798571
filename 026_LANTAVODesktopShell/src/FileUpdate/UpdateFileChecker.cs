using Zentelix.Mars.AutoUpdate;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace LANTAVO.Desktop.Shell.FileUpdate
{
    /// <summary>
    /// 文件升级检查器。
    /// </summary>
    class UpdateFileChecker
    {
        private const string MINIMUM_UPDATE_VERSION = "1.0.2.0";
        private UpdateFileDownloader _downloader;
        private AsyncTaskContext _asyncTaskContext;
        private Thread _downloadThread;

        public UpdateFileChecker()
        {
            string remoteUrl = ConfigurationManager.AppSettings["remoteUrl"];
            _downloader = new UpdateFileDownloader(remoteUrl + "update", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "Update"), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "Downloads", "Update"));
            _downloader.ProgramDownloadProgressChanged += _downloader_ProgramDownloadProgressChanged;
        }

        private void _downloader_ProgramDownloadProgressChanged(object sender, ProgramDownloadEventArgs e)
        { }

        /// <summary>
        /// 运行文件更新检查
        /// </summary>
        public void Run()
        {
            if (IsLowwerThanSpecificVersion())
            {
                this._asyncTaskContext = new AsyncTaskContext();

                if (Directory.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "Downloads", "Update")))
                {
                    Directory.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "Downloads", "Update"), true);
                }
                if (Directory.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "Update")))
                {
                    Directory.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "Update"), true);
                }

                Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "Update"));

                if (this._downloader.Start(this._asyncTaskContext).HasLastVersionAndDownloaded)
                {
                    foreach (var process in Process.GetProcesses())
                    {
                        if (process.ProcessName.StartsWith("LANTAVO.Desktop.Update"))
                        {
                            process.Kill();
                        }
                    }

                    //备份之前的更新文件
                    if (Directory.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "Backups", "Update")))
                    {
                        DeleteOudatedBackups(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "Backups", "Update"));
                    }
                    else
                    {
                        Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "Backups", "Update"));
                    }

                    System.Threading.Thread.Sleep(500);

                    if (Directory.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "Update")))
                    {
                        string updateProgramVersion = this.GetCurrentUpdateProgramVersion();
                        if (updateProgramVersion != null)
                        {
                            string zipFileName = updateProgramVersion + "-" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + ".zip";
                            FastZip fastZip = new FastZip();
                            fastZip.CreateZip(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "Backups", "Update", zipFileName), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "Update"), true, "");
                        }
                    }
                    
                    System.Threading.Thread.Sleep(500);

                    Directory.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "Update"), true);
                    Directory.Move(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "Downloads", "Update"), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "Update"));

                    System.Threading.Thread.Sleep(500);

                    foreach (string filePath in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".."), "*.*", SearchOption.TopDirectoryOnly))
                    {
                        File.Move(filePath, filePath + ".old");
                    }

                    Process.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "Update", "LANTAVO.Desktop.Update.exe"),"--ignoreSelf true");
                    Process.GetCurrentProcess().Kill();
                }
            }
        }

        /// <summary>
        /// 取消检查、下载
        /// </summary>
        public void Cancel()
        {
            this._asyncTaskContext.Cancel();

            if (this._downloadThread != null)
            {
                this._downloadThread.Join(3000);
                this._downloadThread = null;
            }
        }

        /// <summary>
        /// 是否小于所允许的更新版本，用于判断是否需要进行更新。
        /// </summary>
        private bool IsLowwerThanSpecificVersion()
        {
            if (!File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "LANTAVO.Desktop.Update.exe")))
            {
                return false;
            }

            System.Version currentVersion = new System.Version(FileVersionInfo.GetVersionInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "LANTAVO.Desktop.Update.exe")).FileVersion);
            System.Version updateVersion = new System.Version(MINIMUM_UPDATE_VERSION);

            return currentVersion < updateVersion;
        }

        /// <summary>
        /// 获取当前更新程序的版本
        /// </summary>
        private string GetCurrentUpdateProgramVersion()
        {
            string versionManifestPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "Update", "VersionManifest.xml");

            if (!File.Exists(versionManifestPath))
            {
                return null;
            }

            string versionManifestContent = File.ReadAllText(versionManifestPath);
            var versionManifest = AutoUpdateUtils.Deserialize<VersionManifest>(versionManifestContent);
            return versionManifest.LastVersion;
        }

        private void DeleteOudatedBackups(string folder)
        {
            var fileList = Directory.GetFiles(folder, "*.zip", SearchOption.TopDirectoryOnly);

            var versionFiles = new Dictionary<string, List<string>>();
        }
    }
}
