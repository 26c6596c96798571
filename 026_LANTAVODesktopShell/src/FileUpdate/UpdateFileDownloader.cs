using Zentelix.Mars.AutoUpdate;
using System.IO;

namespace LANTAVO.Desktop.Shell.FileUpdate
{
    /// <summary>
    /// 文件升级数据下载器。
    /// </summary>
    class UpdateFileDownloader : ProgramDownloader
    {
        private string _targetPath;
        private string _downloadPath;

        public UpdateFileDownloader(string sourceURL, string targetPath, string downloadPath)
            : base(sourceURL, null)
        {
            this._targetPath = targetPath;
            this._downloadPath = downloadPath;
        }

        protected override string GetLocalConslutPath()
        {
            return this._targetPath;
        }

        protected override string GetLocalVersion()
        {
            // A missing manifest yields the lowest possible version, so any remote version
            // compares as newer.
            if (!File.Exists(Path.Combine(this._targetPath, "VersionManifest.xml")))
            {
                return "0.0.0.0";
            }

            string versionManifestContent = File.ReadAllText(Path.Combine(this._targetPath, "VersionManifest.xml"));
            VersionManifest versionManifest = AutoUpdateUtils.Deserialize<VersionManifest>(versionManifestContent);
            return versionManifest.LastVersion;
        }

        public bool CheckForUpdate(out string localVersion, out string remoteLastVersion)
        {
            return base.CheckUpdate(out localVersion, out remoteLastVersion);
        }

        /// <summary>
        /// The version argument is ignored, so every download goes into the one staging folder.
        /// </summary>
        protected override string GetTargetPath(string version)
        {
            return this._downloadPath;
        }

        protected override string GetRemoteLastVersion()
        {
            VersionManifest manifest = this.GetVersionManifest();
            if (manifest != null)
            {
                return manifest.LastVersion;
            }
            return null;
        }

        private VersionManifest GetVersionManifest()
        {
            // With a source URL ending in "update" this requests "…/update/VersionManifest.xml".
            string remoteFilePath = string.Format("{0}/{1}", this.SourceUrl, "VersionManifest.xml");
            string localFilePath = Path.Combine(_downloadPath, "VersionManifest.xml");
            FileDownloader fileDownloader = this.CreateFileDownloader(remoteFilePath, this.ProxyAddress, localFilePath, null, null);
            // The manifest is downloaded into the staging folder, read, then deleted so it does
            // not remain among the staged files.
            fileDownloader.Start();

            string versionManifestContent = File.ReadAllText(localFilePath);
            File.Delete(localFilePath);

            return AutoUpdateUtils.Deserialize<VersionManifest>(versionManifestContent);
        }
    }
}
