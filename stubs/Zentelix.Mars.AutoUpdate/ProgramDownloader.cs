// Stand-in for the auto-update library's ProgramDownloader (no registry serves it). A program's
// update server holds {SourceUrl}/VersionManifest.xml (LastVersion) and, for each version, the
// folder {SourceUrl}/{version}/ with its files and their FileManifest.xml. Start fetches the
// manifest of the newest version and lays the whole version out in GetTargetPath: files whose MD5
// matches the local copy are copied from GetLocalConslutPath, the others are downloaded; a
// cancelled context stops it between files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Zentelix.Mars.AutoUpdate
{
    public class AsyncTaskContext
    {
        internal bool IsCanceled { get; private set; }

        public void Cancel()
        {
            IsCanceled = true;
        }
    }

    public class ProgramDownloadEventArgs : EventArgs
    {
        public string Message { get; set; }
        public int Percent { get; set; }
    }

    public class ProgramDownloadResult
    {
        public bool HasLastVersionAndDownloaded { get; set; }
    }

    public abstract class ProgramDownloader
    {
        protected ProgramDownloader(string sourceUrl, string proxyAddress)
        {
            SourceUrl = sourceUrl;
            ProxyAddress = proxyAddress;
        }

        public string SourceUrl { get; }
        public string ProxyAddress { get; }
        public virtual bool FullDownload { get; set; }

        public event EventHandler<ProgramDownloadEventArgs> ProgramDownloadProgressChanged;

        protected abstract string GetLocalConslutPath();
        protected abstract string GetLocalVersion();
        protected abstract string GetTargetPath(string version);
        protected abstract string GetRemoteLastVersion();

        protected bool CheckUpdate(out string localVersion, out string remoteLastVersion)
        {
            localVersion = GetLocalVersion();
            remoteLastVersion = GetRemoteLastVersion();
            return !string.IsNullOrEmpty(remoteLastVersion) && CompareVersion(remoteLastVersion, localVersion) > 0;
        }

        protected FileDownloader CreateFileDownloader(string sourceUrl, string proxyAddress, string targetPath, string tempPath, string md5,
            bool overwrite = true, int retryCount = 0, int retryInterval = 0)
        {
            return new FileDownloader(sourceUrl, proxyAddress, targetPath, tempPath, md5, !string.IsNullOrEmpty(md5))
            {
                Overwrite = overwrite,
                RetryCount = retryCount,
                RetryInterval = retryInterval
            };
        }

        public ProgramDownloadResult Start(AsyncTaskContext context)
        {
            string localVersion, remoteVersion;
            if (!CheckUpdate(out localVersion, out remoteVersion))
                return new ProgramDownloadResult();

            var versionUrl = SourceUrl.TrimEnd('/') + "/" + remoteVersion + "/";
            var targetPath = GetTargetPath(remoteVersion);
            var localPath = GetLocalConslutPath();
            Directory.CreateDirectory(targetPath);

            var manifestPath = Path.Combine(targetPath, "FileManifest.xml");
            CreateFileDownloader(versionUrl + "FileManifest.xml", ProxyAddress, manifestPath, null, null).Start();
            var manifest = AutoUpdateUtils.Deserialize<FileManifest>(File.ReadAllText(manifestPath));
            var files = manifest.Files ?? new List<FileEntry>();

            var targetRoot = Path.GetFullPath(targetPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            for (int i = 0; i < files.Count; i++)
            {
                if (context != null && context.IsCanceled)
                    return new ProgramDownloadResult();
                var relative = files[i].Path.Replace('\\', Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar);
                var target = Path.GetFullPath(Path.Combine(targetPath, relative));
                if (!target.StartsWith(targetRoot, StringComparison.OrdinalIgnoreCase))
                    throw new InvalidDataException("Manifest entry outside the target folder: " + files[i].Path);
                Directory.CreateDirectory(Path.GetDirectoryName(target));

                var local = localPath == null ? null : Path.Combine(localPath, relative);
                if (!FullDownload && local != null && File.Exists(local)
                    && string.Equals(FileDownloader.Md5Of(local), files[i].MD5, StringComparison.OrdinalIgnoreCase))
                    File.Copy(local, target, true);
                else
                    CreateFileDownloader(versionUrl + relative.Replace(Path.DirectorySeparatorChar, '/'), ProxyAddress, target, null, files[i].MD5).Start();

                Report(files[i].Path, (i + 1) * 100 / (files.Count + 1));
            }

            var versionManifest = Path.Combine(targetPath, "VersionManifest.xml");
            if (!files.Any(f => string.Equals(f.Path, "VersionManifest.xml", StringComparison.OrdinalIgnoreCase)))
                File.WriteAllText(versionManifest, "<VersionManifest><LastVersion>" + System.Security.SecurityElement.Escape(remoteVersion) + "</LastVersion></VersionManifest>");
            Report(remoteVersion, 100);
            return new ProgramDownloadResult { HasLastVersionAndDownloaded = true };
        }

        private void Report(string message, int percent)
        {
            ProgramDownloadProgressChanged?.Invoke(this, new ProgramDownloadEventArgs { Message = message, Percent = percent });
        }

        /// <summary>
        /// Compares dotted versions number by number ("V2.1" is 2.1; a missing number is 0).
        /// </summary>
        internal static int CompareVersion(string a, string b)
        {
            var x = Numbers(a);
            var y = Numbers(b);
            for (int i = 0; i < Math.Max(x.Length, y.Length); i++)
            {
                long p = i < x.Length ? x[i] : 0, q = i < y.Length ? y[i] : 0;
                if (p != q) return p.CompareTo(q);
            }
            return 0;
        }

        private static long[] Numbers(string version)
        {
            return (version ?? "").TrimStart('V', 'v').Split('.')
                .Select(part => { long n; return long.TryParse(part, out n) ? n : 0; }).ToArray();
        }
    }
}
