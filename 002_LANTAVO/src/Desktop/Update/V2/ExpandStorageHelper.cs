/*
 * Defines the updater's command-line argument names and a ProgramDownloader subclass whose
 * overrides point the base update flow at the folders given to it. The base class calls these
 * hooks. GetLocalConslutPath returns the program folder and GetTargetPath returns the download
 * folder. GetLocalVersion reads LastVersion from VersionManifest.xml in the program folder, and
 * GetRemoteLastVersion downloads the same manifest from SourceUrl. CheckForUpdate and
 * GetFileDownloader let callers outside the class reach protected base members.
 */
using ICSharpCode.SharpZipLib.Zip;
using System.Xaml;
using System.IO;
using System.Xml.Serialization;
using Zentelix.Mars.AutoUpdate;
using LANTAVO.Common;

namespace LANTAVO.Desktop.Update.V2
{
    class ArgumentConst
    {
        public static string DEFAULT_ARG = "default";
        public static string IGNORESELF_ARG = "ignoreSelf";
        public static string INSTALL_ARG = "install";
        public static string OLD_ARG = "old";
        public static string NEW_ARG = "new";
        public static string BACKUP_ARG = "backup";
    }
    /// <summary>
    /// 自定义下载器
    /// </summary>
    class CustomDownloader : ProgramDownloader
    {
        private string _targetPath;

        private string _downloadPath;

        public override bool FullDownload { get; set; }

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="sourceURL">源路径</param>
        /// <param name="targetPath">程序路径</param>
        /// <param name="downloadPath">临时路径</param>
        public CustomDownloader(string sourceURL, string targetPath, string downloadPath) : base(sourceURL, null)
        {
            // Set in the constructor, so each instance starts in full-download mode; the property
            // stays writable for callers.
            FullDownload = true;

            _targetPath = targetPath;

            _downloadPath = downloadPath;
        }

        /// <summary>
        /// 获取本地路径
        /// </summary>
        protected override string GetLocalConslutPath()
        {
            return _targetPath;
        }

        /// <summary>
        /// 获取本地版本
        /// </summary>
        protected override string GetLocalVersion()
        {
            //如果是本地没有版本，直接返回0.0.0.0
            if (!File.Exists(Path.Combine(_targetPath, "VersionManifest.xml")))
            {
                return "0.0.0.0";
            }
            return AutoUpdateUtils.Deserialize<VersionManifest>(File.ReadAllText(Path.Combine(_targetPath, "VersionManifest.xml"))).LastVersion;
        }

        /// <summary>
        /// 检测版本是否需要更新
        /// </summary>
        public bool CheckForUpdate(out string localVersion, out string remoteLastVersion)
        {
            // Public wrapper so code outside the class can run the protected base check; both out
            // values come straight from it.
            return this.CheckUpdate(out localVersion, out remoteLastVersion);
        }
        /// <summary>
        /// 获取临时路径
        /// </summary>
        protected override string GetTargetPath(string version)
        {
            return _downloadPath;
        }

        /// <summary>
        /// 创建文件下载器
        /// </summary>
        public FileDownloader GetFileDownloader(string sourceUrl, string proxyAddress, string targetPath)
        {
            // The download goes through the instance's ProxyAddress; the final true and the two
            // nulls are handed to the base factory unchanged.
            return this.CreateFileDownloader(sourceUrl, this.ProxyAddress, targetPath, null, null, true);
        }

        /// <summary>
        /// 获取服务器端最新版本
        /// </summary>
        protected override string GetRemoteLastVersion()
        {
            VersionManifest manifest = GetVersionManifest();
            // A manifest that deserializes to null gives a null remote version instead of throwing
            // here.
            if (manifest != null)
            {
                return manifest.LastVersion;
            }
            return null;

        }

        /// <summary>
        /// 获取服务器端配置文件对象
        /// </summary>
        private VersionManifest GetVersionManifest()
        {
            string remoteVersionManifestFile = string.Format("{0}/{1}", this.SourceUrl, "VersionManifest.xml");
            // GetTempFileName creates an empty file, so it is deleted first and the downloader
            // writes the manifest to a path that does not exist yet.
            string localVersionManifestFile = Path.GetTempFileName();
            if (File.Exists(localVersionManifestFile))
            {
                File.Delete(localVersionManifestFile);
            }

            this.CreateFileDownloader(remoteVersionManifestFile, ProxyAddress, localVersionManifestFile, null, null, true, 5, 1000).Start();
            // The temp file is read as soon as Start returns and is removed right after; if no
            // file was written, ReadAllText throws and no version is returned.
            string fileContents = File.ReadAllText(localVersionManifestFile);

            File.Delete(localVersionManifestFile);
            return AutoUpdateUtils.Deserialize<VersionManifest>(fileContents);

        }
    }
}
