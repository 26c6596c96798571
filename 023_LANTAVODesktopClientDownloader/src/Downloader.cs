/*
 * Downloads one file over HTTP in byte ranges into a ".tmp" file, resuming from whatever that file
 * already holds. The constructor opens or creates the temp file and sets currentSize to its
 * length. Each Download() call requests the next range of step bytes, or everything from
 * currentSize onward when the configuration says so, appends it and advances currentSize. Once
 * currentSize reaches TotalSize, the next call closes the stream, replaces any existing target and
 * renames the temp file to the final name. TotalSize is fetched with a separate request and
 * cached, and Dispose closes the temp stream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;
using System.Windows;
using System.Security.Cryptography.X509Certificates;
using LANTAVO.Desktop.Core.Configuration;

namespace LANTAVO.Desktop.Client.Downloader
{
    using LANTAVO.Common;

    public class Downloader : IDisposable
    {
    	#region Fields

        private const string LOG_NAME = "Downloader";

        /// <summary>
        /// Bytes asked for per Read; the BufferSize setter ignores values of zero or less.
        /// </summary>
        private int bufferSize = 1024;

		private static string defaultDirectory;

        /// <summary>
        /// -1 means the size has not been fetched yet; TotalSize then fills this cache.
        /// </summary>
        private long _totalSize = -1;
        private string url;
        private string fileName;
        private string filePath;
        private string directory;
        private long rangeFrom;
        /// <summary>
        /// Chunk length in bytes for the parameterless Download().
        /// </summary>
        private long step;
        /// <summary>
        /// Bytes already in the temp file, which is also the start of the next range.
        /// </summary>
        private long currentSize;
        private bool isFinished;
        private FileStream fs;

        /// <summary>
        /// Null until the configuration value is read once by IsNoTo.
        /// </summary>
        private bool? _isNoTo;

    	private bool disposed = false;

		#endregion

		#region Constructors

        public Downloader(Window owner, string url, string directory)
        {
            this.OwnerWindow = owner;
            Init(url, directory);
        }

		#endregion

		#region Properties

        /// <summary>
        /// 获取或设置缺省下载目录
        /// </summary>
        public static string DefaultDirectory
        {
            get { return defaultDirectory; }
            set { defaultDirectory = value; }
        }

        /// <summary>
        /// 是否已经下载完
        /// </summary>
        public bool IsFinished
        {
            get { return isFinished; }
        }

        /// <summary>
        /// 文件总大小（没有则为0）
        /// </summary>
        public long TotalSize
        {
            // A failed lookup returns 0 and is cached as well, so it is never retried and the
            // download counts as finished.
            get
            {
                long totalSize = _totalSize;
                if (totalSize < 0)
                {
                    totalSize = GetTotalSize();
                    _totalSize = totalSize;
                }

                return _totalSize;
            }
        }

        /// <summary>
        /// 当前下载的大小
        /// </summary>
        public long CurrentSize
        {
            get { return currentSize; }
        }

        /// <summary>
        /// 当前下载完成的可能进度 0~100
        /// </summary>
        public float CurrentProgress
        {
            get { return GetCurrentProgress(currentSize); }
        }

        /// <summary>
        /// 获取指定当前大小的下载进度
        /// </summary>
        /// <param name="currentSize">当前大小，字节数</param>
        /// <returns></returns>
        private float GetCurrentProgress(long currentSize)
        {
            // TotalSize of 0 returns 0 so no division happens; otherwise, for example, 512 of 2048
            // bytes gives 25.
            long totalSize = TotalSize;
            if (totalSize == 0)
                return 0;

            return ((float)currentSize * 100) / totalSize;
        }

        /// <summary>
        /// 下载目录
        /// </summary>
        public string Directory
        {
            get { return directory; }
            set { directory = value; }
        }

        /// <summary>
        /// 文件路径
        /// </summary>
        public string FilePath
        {
            get { return filePath; }
        }

        /// <summary>
        /// 步长
        /// </summary>
        public long Step
        {
            get { return step; }
            set { step = value; }
        }

        public int BufferSize
        {
            get { return bufferSize; }
            set { if (value > 0) bufferSize = value; }
        }

        private byte[] Buffer
        {
            get
            {
                // Falls back to 512 for a non-positive size; each get allocates a fresh array.
                if (bufferSize <= 0)
                    bufferSize = 512;

                return new byte[bufferSize];
            }
        }

        /// <summary>
        /// 是否不支持指定to
        /// to为可选属性
        /// 主要用于兼容IIS HTTP.SYS Kernel落后的keep-alive实现
        /// 升级此方法见：http://forums.iis.net/p/1156225/1896044.aspx
        /// </summary>
        private bool IsNoTo
        {
            get
            {
                // Read from SystemConfig once and reused by every later call.
                if (!_isNoTo.HasValue)
                    _isNoTo = SystemConfigManager.Instance.SystemConfig.DownloadReadNoToValue;

                return _isNoTo.Value;
            }
        }

        /// <summary>
        /// 所属父窗口
        /// </summary>
        private Window OwnerWindow { get; set; }

		#endregion

		#region Methods

		/// <summary>
        /// 初始化
        /// </summary>
        /// <param name="url"></param>
        /// <param name="directory"></param>
        private void Init(string url, string directory)
        {
            // An empty url returns before any file is opened, leaving url, filePath and fs unset.
            if (string.IsNullOrEmpty(url))
                return;

            this.url = url;
            this.directory = directory;

            // Takes the text after the last '/', so ".../files/setup.exe" becomes "setup.exe"; any
            // query string stays in the name.
            fileName = url.Substring(url.LastIndexOf('/') + 1);
            string path = Path.Combine(this.directory, fileName);

            long fileSize = 0;

            if (File.Exists(path + ".tmp"))
            {
                try
                {
                    // The existing temp file is reopened for writing and its length becomes the
                    // resume point; seeking from position 0 puts the stream at its end.
                    fs = File.OpenWrite(path + ".tmp");
                    fileSize = fs.Length;
                    fs.Seek(fileSize, SeekOrigin.Current);
                }
                catch (Exception loadEx)
                {
                }
            }
            else
            {
                // FileMode.Create makes the file or truncates it, so a new download starts at 0.
                fs = new FileStream(path + ".tmp", FileMode.Create);
                fileSize = 0;
            }

            filePath = path;
            // The stream position equals the bytes already saved, which the next range starts
            // from.
            currentSize = fs.Position;
        }

        /// <summary>
        /// 下载
        /// </summary>
        public void Download()
        {
            long from = currentSize;
            if (from < 0)
                from = 0;


            // Asks for step bytes, capped at the last byte: with step 1024 and total 1500, the
            // ranges are 0–1023, then 1024–1499.
            long to = currentSize + step - 1;
            long totalSize = TotalSize;
            if (to >= totalSize && totalSize > 0)  //如果当前已经没有结束位置，表示是传输整个文件
                to = totalSize - 1;

            Download(from, to);
        }

        /// <summary>
        /// 下载
        /// </summary>
        /// <param name="from">起始位置</param>
        /// <param name="to">结束位置</param>
        public void Download(long from, long to)
        {
            var totalSize = TotalSize;
            // Finishing branch; because a failed size lookup yields 0, every call then lands here.
            if (from >= totalSize || currentSize >= totalSize)
            {
                isFinished = true;
                // The temp stream must be closed before the file can be renamed, and an existing
                // target is deleted first because MoveTo will not overwrite it.
                fs.Dispose();
                if (File.Exists(filePath))
                    File.Delete(filePath);
                System.IO.FileInfo info = new FileInfo(filePath + ".tmp");
                info.MoveTo(Path.Combine(new string[] { filePath }));
                return;
            }

            GC.Collect();

            var request = (HttpWebRequest)WebRequest.Create(url);

            // Open mode sends "bytes=from-" and reads the rest of the file in one response;
            // otherwise it sends "bytes=from-to".
            bool isNoTo = IsNoTo;
            if (isNoTo)
            {
                request.AddRange("bytes", from);
            }
            else
            {
                request.AddRange("bytes", from, to);
            }

            // Each chunk uses its own connection, which is closed and aborted in the finally
            // block.
            request.KeepAlive = false;
            request.UseDefaultCredentials = true;
            request.Method = "GET";
            request.UserAgent = "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 5.1; SV1; .NET CLR 2.0.1124)";
            request.ContentType = "application/octet-stream";
            request.Accept = "image/gif, image/jpeg, image/pjpeg, image/pjpeg, application/x-shockwave-flash, application/xaml+xml, application/vnd.ms-xpsdocument, application/x-ms-xbap, application/x-ms-application, application/vnd.ms-excel, application/vnd.ms-powerpoint, application/msword, */*";
            request.Timeout = 60000;
            request.AllowAutoRedirect = true;
            // GetResponse throws a WebException for error statuses, and since the call sits
            // outside the try, that exception reaches the caller without being wrapped.
            var response = (HttpWebResponse)request.GetResponse();

            var mainWin = OwnerWindow as MainWindow;

            // Progress is pushed to the window only every 100 reads, limiting dispatcher round
            // trips.
            int noUIDownloadCount = 100;

            try
            {
                if (response != null)
                {
                    var buffer = Buffer;

                    using (Stream stream = response.GetResponseStream())
                    {
                        long readTotalSize = 0;
                        long currentPos = 0;

                        int readCount = stream.Read(buffer, 0, buffer.Length);

                        bool isBreak = false;
                        while (readCount > 0)
                        {
                            fs.Write(buffer, 0, readCount);

                            // Only in open mode, where a single response may carry the rest of the
                            // file, does the loop report progress and check for pause.
                            if (isNoTo && mainWin != null && noUIDownloadCount <= 0)
                            {
                                // Invoke is synchronous, so isBreak is already set when it is
                                // checked just after.
                                mainWin.Dispatcher.Invoke(new Action(() =>
                                {
                                    if (mainWin.IsPause)    //防止播放过程中点击暂停按钮，停止当前播放
                                    {
                                        isBreak = true;
                                        return;
                                    }
                                    currentPos = currentSize + readTotalSize;
                                    float progress = GetCurrentProgress(currentPos);

                                    mainWin.ShowProgress(100, (Int32)progress);
                                }));
                                if (isBreak)
                                {
                                    // Flushes the stream so the bytes written before the pause are
                                    // on disk and counted by fs.Length.
                                    fs.Flush();
                                    break;
                                }
                                noUIDownloadCount = 100;
                            }

                            readTotalSize += readCount;
                            readCount = stream.Read(buffer, 0, buffer.Length);

                            noUIDownloadCount--;
                        }

                        // Open mode takes the file length, which is right even after a pause;
                        // ranged mode adds the bytes read in this call.
                        if (isNoTo)
                        {
                            currentSize = fs.Length;
                        }
                        else
                        {
                            currentSize += readTotalSize;
                        }
                    }
                }
                else
                {
                    throw new Exception("服务器返回状态失败,StatusCode:" + response.StatusCode);
                }

                // A response without a Content-Range header is treated as carrying the whole file,
                // so the download is marked finished.
                if (response.Headers["Content-Range"] == null)
                {
                    isFinished = true;
                }
            }
            catch (Exception ex)
            {
                // Any error inside the try is printed and rethrown as a generic connection
                // failure, and the original exception is not kept.
                System.Console.WriteLine(ex.Message);
                throw new Exception("无法连接下载地址" );
            }
            finally
            {
                if (response != null)
                    response.Close();

                if (request != null)
                    request.Abort();
            }


        }

        /// <summary>
        /// 获得文件总长度 字节
        /// </summary>
        /// <returns></returns>
        public long GetTotalSize()
        {
            // Opens a GET with WebClient only to read Content-Length, closing the stream without
            // reading the body; a missing header converts to 0, and errors are logged and also
            // return 0.
            long len = 0;
            try
            {
                using (WebClient client = new WebClient())
                using (Stream stream = client.OpenRead(this.url))
                {
                    len = Convert.ToInt64(client.ResponseHeaders["Content-Length"]);
                }
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, "GetTotalSize error.", ex);
                return 0;
            }

            return len;
        }

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Dispose
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Dispose
		/// </summary>
		/// <param name="disposing"></param>
		protected virtual void Dispose(bool disposing)
		{
			// Repeated calls do nothing; fs is set to null so the stream is closed only once.
			if (disposed)
				return;

			if (fs != null)
			{
				fs.Dispose();
				fs = null;
			}

			disposed = true;
		}

		#endregion
	}
}
