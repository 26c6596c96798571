// Stand-in for the auto-update library's FileDownloader (no registry serves it): downloads over HTTP to a temporary file, checks the MD5, then moves it into place.
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;

namespace Zentelix.Mars.AutoUpdate
{
    public class FileDownloader
    {
        private readonly string _url;
        private readonly string _proxy;
        private readonly string _targetPath;
        private readonly string _tempPath;
        private readonly string _md5;
        private readonly bool _checkMd5;

        public FileDownloader(string url, string proxyAddress, string targetPath, string tempPath, string md5, bool checkMd5)
        {
            _url = url;
            _proxy = proxyAddress;
            _targetPath = targetPath;
            _tempPath = string.IsNullOrEmpty(tempPath) ? targetPath : tempPath;
            _md5 = md5;
            _checkMd5 = checkMd5;
        }

        public bool Overwrite { get; set; } = true;
        public int RetryCount { get; set; }
        public int RetryInterval { get; set; }

        public void Start()
        {
            if (!Overwrite && File.Exists(_targetPath)) return;
            var dir = Path.GetDirectoryName(Path.GetFullPath(_targetPath));
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            var part = _tempPath + ".download";
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    using (var client = new WebClient())
                    {
                        if (!string.IsNullOrEmpty(_proxy)) client.Proxy = new WebProxy(_proxy);
                        client.DownloadFile(_url, part);
                    }
                    break;
                }
                catch (WebException) when (attempt < RetryCount)
                {
                    System.Threading.Thread.Sleep(RetryInterval);
                }
            }
            if (_checkMd5 && !string.Equals(Md5Of(part), _md5, StringComparison.OrdinalIgnoreCase))
            {
                File.Delete(part);
                throw new InvalidDataException("MD5 mismatch: " + _url);
            }
            if (File.Exists(_targetPath)) File.Delete(_targetPath);
            File.Move(part, _targetPath);
        }

        internal static string Md5Of(string path)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(path))
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
        }
    }
}
