/*
 * Replaces an outdated updater: when the updater executable in the parent folder has a file
 * version below a fixed minimum, a newer updater package is downloaded into a staging folder. The
 * current update folder is zipped into a backup and the staged folder is moved into its place.
 * Every top-level file in the parent folder is renamed with an ".old" suffix, the new updater is
 * launched and this process kills itself. The constructor builds the downloader from the
 * "remoteUrl" app setting. Run calls the downloader's Start with an AsyncTaskContext that Cancel
 * signals.
 */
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
        // The program's parent folder, where the updater and its folders are, whatever the working directory.
        private static readonly string ParentFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..");
        /// <summary>
        /// Update holds the installed updater, Downloads/Update is the staging folder the
        /// downloader writes into, and Backups/Update keeps zipped copies of earlier update
        /// folders.
        /// </summary>
        private static readonly string UpdateFolder = Path.Combine(ParentFolder, "Update");
        private static readonly string DownloadFolder = Path.Combine(ParentFolder, "Downloads", "Update");
        private static readonly string BackupFolder = Path.Combine(ParentFolder, "Backups", "Update");
        private UpdateFileDownloader _downloader;
        private AsyncTaskContext _asyncTaskContext;
        private Thread _downloadThread;

        public UpdateFileChecker()
        {
            string remoteUrl = ConfigurationManager.AppSettings["remoteUrl"];
            _downloader = new UpdateFileDownloader(remoteUrl + "update", UpdateFolder, DownloadFolder);
            _downloader.ProgramDownloadProgressChanged += _downloader_ProgramDownloadProgressChanged;
        }

        private void _downloader_ProgramDownloadProgressChanged(object sender, ProgramDownloadEventArgs e)
        { }

        /// <summary>
        /// 运行文件更新检查
        /// </summary>
        public void Run()
        {
            // Nothing at all happens unless the updater exists and is older than the minimum.
            if (IsLowwerThanSpecificVersion())
            {
                this._asyncTaskContext = new AsyncTaskContext();

                if (Directory.Exists(DownloadFolder))
                {
                    Directory.Delete(DownloadFolder, true);
                }
                if (Directory.Exists(UpdateFolder))
                {
                    Directory.Delete(UpdateFolder, true);
                }

                Directory.CreateDirectory(UpdateFolder);

                // The downloader writes into DownloadFolder, and only a result saying a newer
                // version was downloaded lets the replacement go ahead.
                if (this._downloader.Start(this._asyncTaskContext).HasLastVersionAndDownloaded)
                {
                    // Running updater processes are killed by name prefix so they stop running
                    // from the folder that is deleted and replaced below.
                    foreach (var process in Process.GetProcesses())
                    {
                        if (process.ProcessName.StartsWith("LANTAVO.Desktop.Update"))
                        {
                            process.Kill();
                        }
                    }

                    //备份之前的更新文件
                    if (Directory.Exists(BackupFolder))
                    {
                        DeleteOudatedBackups(BackupFolder);
                    }
                    else
                    {
                        Directory.CreateDirectory(BackupFolder);
                    }

                    System.Threading.Thread.Sleep(500);

                    if (Directory.Exists(UpdateFolder))
                    {
                        string updateProgramVersion = this.GetCurrentUpdateProgramVersion();
                        if (updateProgramVersion != null)
                        {
                            string zipFileName = updateProgramVersion + "-" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + ".zip";
                            FastZip fastZip = new FastZip();
                            // Recursive is true and the empty filter selects every file, so the
                            // whole update folder tree goes into the zip.
                            fastZip.CreateZip(Path.Combine(BackupFolder, zipFileName), UpdateFolder, true, "");
                        }
                    }
                    
                    System.Threading.Thread.Sleep(500);

                    // The old folder is deleted first because Directory.Move fails when the
                    // destination already exists.
                    Directory.Delete(UpdateFolder, true);
                    Directory.Move(DownloadFolder, UpdateFolder);

                    System.Threading.Thread.Sleep(500);

                    // Only files directly in the parent folder are renamed, not subfolders;
                    // File.Move throws if a file with the ".old" name is already there.
                    foreach (string filePath in Directory.GetFiles(ParentFolder, "*.*", SearchOption.TopDirectoryOnly))
                    {
                        File.Move(filePath, filePath + ".old");
                    }

                    // The new updater is started before this process is killed.
                    Process.Start(Path.Combine(UpdateFolder, "LANTAVO.Desktop.Update.exe"),"--ignoreSelf true");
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
            // A missing updater counts as not outdated, so Run does nothing.
            if (!File.Exists(Path.Combine(ParentFolder, "LANTAVO.Desktop.Update.exe")))
            {
                return false;
            }

            // The Version constructor throws if the file has no version resource or an unparsable
            // FileVersion.
            System.Version currentVersion = new System.Version(FileVersionInfo.GetVersionInfo(Path.Combine(ParentFolder, "LANTAVO.Desktop.Update.exe")).FileVersion);
            System.Version updateVersion = new System.Version(MINIMUM_UPDATE_VERSION);

            return currentVersion < updateVersion;
        }

        /// <summary>
        /// 获取当前更新程序的版本
        /// </summary>
        private string GetCurrentUpdateProgramVersion()
        {
            // Reads the manifest in the update folder and returns its LastVersion, or null when no
            // manifest exists, which skips the backup.
            string versionManifestPath = Path.Combine(UpdateFolder, "VersionManifest.xml");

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
