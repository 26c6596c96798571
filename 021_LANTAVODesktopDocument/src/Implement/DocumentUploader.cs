/*
 * Uploads one local file to a cloud drive bucket over HTTP and reports progress, speed, completion
 * and failure through events. A file of up to 8 MiB goes in a single POST that carries its
 * metadata in a header and is retried whole on failure. A larger file first gets a file id if it
 * has none, then is sent as byte-range parts on a background task, and each part is retried on its
 * own. Progress is kept both in the status object and in the local file record, so Reset can ask
 * the server where a file stopped and resume from there. Pause, continue and cancel reach the part
 * loop through the shared state field and an AutoResetEvent, and each request carries a drive
 * token header.
 */
using System;
using System.IO;
using System.Net;
using System.Web;
using System.Text;
using System.Windows;
using Newtonsoft.Json;
using System.Diagnostics;
using LANTAVO.Common;
using LANTAVO.Desktop.Document.Model;
using LANTAVO.Desktop.RestfulService.CloudDrive;
using System.Threading.Tasks;
using System.Threading;

namespace LANTAVO.Desktop.Document.Implement
{
    public class DocumentUploader : IDocumentUploader
    {
        /// <summary>
        /// Size limit for the single-request path: 8 × 1024 × 1024 = 8,388,608 bytes. A file of
        /// exactly that length still goes in one POST; one byte more switches to the part upload.
        /// </summary>
        private const int SLICE_UPLOAD_FILE_SIZE = 1024 * 1024 * 8;

        /// <summary>
        /// Progress sent with events. Its CompletedBytes moves with each chunk or part, and Reset
        /// may replace the whole object with the server's answer.
        /// </summary>
        private TransmissionStatus _transmissionStatus;
        private ProcessState _state;
        /// <summary>
        /// Gate for pausing the part loop, created unsignaled. The loop blocks on WaitOne while
        /// paused, and ContinueUpload or CancelUpload signal it.
        /// </summary>
        private AutoResetEvent _signal;
        private DriveConfiguration _driveConfiguration;
        private LocalUploaderFile _localFile;
        private NetworkOptions _networkOptions;
        /// <summary>
        /// Times one upload attempt. Its elapsed milliseconds become the Completed message and
        /// SpeedChanged.SpentTime.
        /// </summary>
        private Stopwatch _timingWatch;

        /// <summary>
        /// Built on first use and cached by GetDriveAuthRequest.
        /// </summary>
        private DriveAuthRequest _driveAuthRequest;

        public DocumentUploader(DriveConfiguration driveConfiguration, LocalUploaderFile localFile)
            : base()
        {
            _driveConfiguration = driveConfiguration;
            _localFile = localFile;

            this._transmissionStatus = new TransmissionStatus();
            // Seeding CompletedBytes from the record lets a part upload resume where a saved
            // record stopped. TotalBytes is the cloud metadata length.
            this._transmissionStatus.CompletedBytes = localFile.CompletedBytes;
            this._transmissionStatus.TotalBytes = localFile.CloudFileMetadata.Length;

            this._state = ProcessState.NotStarted;
            _signal = new AutoResetEvent(false);

            // Retry count, retry interval in seconds and package size are read once here and used
            // by each attempt of this instance.
            _networkOptions = ConfigManager.GetNetworkOption();
            _timingWatch = new Stopwatch();
        }

        public ProcessState ProcessState
        {
            get { return _state; }
            private set { _state = value; }
        }

        public void Reset()
        {
            // Asks the server how far the file got. On any request error GetUploadStatus returns
            // null, and the upload then starts over from byte 0.
            this._transmissionStatus = this.GetUploadStatus(this._localFile.CloudFileMetadata.FileId);
            if (this._transmissionStatus != null)
            {
                _localFile.CompletedBytes = _transmissionStatus.CompletedBytes;
            }
            else
            {
                this._transmissionStatus = new TransmissionStatus();
                _localFile.CompletedBytes = 0;
            }
            // Back to NotStarted so that Upload, AsynUpload or AsynMultiPartUpload can be called
            // again; each of them throws in any other state.
            this._state = ProcessState.NotStarted;
        }

        public event EventHandler<UploadEventArgs> GetTokenFailed;
        public event EventHandler<UploadEventArgs> Creating;
        public event EventHandler<UploadEventArgs> Canceled;
        public event EventHandler<UploadEventArgs> Completed;
        public event EventHandler<UploadEventArgs> Failed;
        public event EventHandler<UploadEventArgs> Paused;
        public event EventHandler<ProgressEventArgs> ProgressChanged;
        public event EventHandler<SpeedEventArgs> SpeedChanged;

        /// <summary>
        /// 上传文件的主要方法，同步发送
        /// </summary>
        /// <returns></returns>
        public void Upload()
        {
            // Only one start per instance: any other state, including Completed or Error, throws
            // until Reset is called.
            if (this.ProcessState != ProcessState.NotStarted)
            {
                throw new InvalidOperationException(System.Windows.Application.Current.TryFindResource("UploadMSG") as string);
            }

            if (Creating != null)
                Creating(this, new UploadEventArgs() { LocalUploaderFile = this._localFile });

            // The large branch leaves the state alone because AsynMultiPartUpload checks for
            // NotStarted itself and would throw if Processing were set first. That branch returns
            // at once, so Upload blocks until done only for small files.
            if (_localFile.CloudFileMetadata.Length <= SLICE_UPLOAD_FILE_SIZE)
            {
                this.ProcessState = ProcessState.Processing;
                ReUploadCore();
            }
            else
                AsynMultiPartUpload();
        }

        /// <summary>
        /// 在完成文档的上传时如果因为网络等原因出现上传失败，需要重新发送。
        /// </summary>
        /// <returns></returns>
        private void ReUploadCore()
        {
            // Runs the whole single-request upload once, then up to RetryTimes more times. For
            // example, RetryTimes 3 and RetryInterval 2 give at most four attempts with 2-second
            // sleeps between them, all on the calling thread.
            Exception ex = null;
            bool uploaded = this.UploadCore(out ex);
            if (!uploaded) //上传失败重新发送.
            {
                int index = 0;
                while (!uploaded && index < _networkOptions.RetryTimes)
                {
                    Thread.Sleep(_networkOptions.RetryInterval * 1000);
                    // Each retry resends the file from its first byte, so progress goes back to
                    // zero.
                    this._transmissionStatus.CompletedBytes = 0;
                    index++;
                    uploaded = this.UploadCore(out ex);
                }
            }

            if (uploaded)
            {
                _state = ProcessState.Completed;
                // Forces progress to the total so that the final ProgressChanged shows a full
                // status even after retries.
                this._transmissionStatus.CompletedBytes = this._transmissionStatus.TotalBytes;
                //通知进度完成
                if (ProgressChanged != null)
                {
                    ProgressEventArgs progress = new ProgressEventArgs();
                    progress.Percentage = 1;
                    progress.TransmissionStatus = this._transmissionStatus;
                    ProgressChanged(this, progress);
                }

                // The Completed message carries only the last attempt's time, because UploadCore
                // restarts the stopwatch on each attempt.
                this.OnCompleted(false);
            }
            else
            {
                _state = ProcessState.Error;

                if (Failed != null)
                {
                    // ex holds the exception of the last attempt; every false return from
                    // UploadCore sets it.
                    Failed(this, new UploadEventArgs() { IsSegment = false, LocalUploaderFile = this._localFile, Message = ex.Message });
                }
            }
        }

        /// <summary>
        /// 上传文件的主要方法，异步发送
        /// </summary>
        /// <returns></returns>
        public void AsynUpload()
        {
            if (this.ProcessState != ProcessState.NotStarted)
            {
                throw new InvalidOperationException(System.Windows.Application.Current.TryFindResource("UploadMSG") as string);
            }

            if (Creating != null)
                Creating(this, new UploadEventArgs() { LocalUploaderFile = this._localFile });
            if (_localFile.CloudFileMetadata.Length <= SLICE_UPLOAD_FILE_SIZE)
            {
                this.ProcessState = ProcessState.Processing;

                // The continuation runs only when ReUploadCore itself throws, for example from an
                // event handler outside UploadCore's try block. Ordinary upload failures are
                // reported by ReUploadCore through Failed.
                Task.Factory.StartNew(() => ReUploadCore()).ContinueWith(task =>
                {
                    _state = ProcessState.Error;
                    LogHelper.ExceptionLog("Document", string.Format("Upload error：{0}", this._localFile.LocalPath), task.Exception);
                    if (Failed != null)
                    {
                        Failed(this, new UploadEventArgs() { IsSegment = false, LocalUploaderFile = this._localFile, Message = task.Exception.Message });
                    }
                }, TaskContinuationOptions.OnlyOnFaulted);
            }
            else
                AsynMultiPartUpload();
        }

        /// <summary>
        /// 上传文档的主要方法
        /// </summary>
        private bool UploadCore(out Exception ex)
        {
            ex = null;
            // Restarted on each attempt so the timing covers only this attempt; the finally block
            // stops it on every exit.
            _timingWatch.Restart();

            LocalUploaderFile localFile = this._localFile;
            if (localFile == null)
            {
                // Precondition failures are returned through ex, not thrown, so ReUploadCore
                // counts them as failed attempts and retries them as well.
                ex = new Exception("localFile is null.");
                return false;
            }

            CloudFileMetadata cloudFileMetadata = localFile.CloudFileMetadata;
            if (cloudFileMetadata == null)
            {
                ex = new Exception("cloudFileMetadata is null.");
                return false;
            }

            DriveConfiguration driveConfiguration = _driveConfiguration;

            if (driveConfiguration == null)
            {
                ex = new Exception("driveConfiguration is null.");
                return false;
            }

            try
            {
                // The request target is UploadResourceUrl/Bucket/files. The file bytes are the
                // request body, and the metadata travels separately in a header.
                StringBuilder sb = new StringBuilder(driveConfiguration.UploadResourceUrl);
                sb.Append("/");
                sb.Append(driveConfiguration.Bucket);
                sb.Append("/files");

                WebRequest httpWebRequest = WebRequest.Create(sb.ToString());
                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "application/json";
                AddTokenHeader(httpWebRequest);
                FileInfoObj fileInfoObj = new FileInfoObj()
                {
                    FileId = cloudFileMetadata.FileId,
                    FileName = cloudFileMetadata.Name,
                    Description = cloudFileMetadata.Description,
                    Size = cloudFileMetadata.Length,
                    DisplayName = cloudFileMetadata.DisplayName,
                    DirectoryId = cloudFileMetadata.DirectoryId
                };

                fileInfoObj.MataData.Extension = cloudFileMetadata.Extension;
                fileInfoObj.MataData.DirectoryId = cloudFileMetadata.DirectoryId;
                fileInfoObj.MataData.DisplayName = cloudFileMetadata.DisplayName;  
                fileInfoObj.MataData.ExtensionProperties = cloudFileMetadata.ExtensionProperties;                

                // The metadata is serialized to JSON and URL-encoded because it goes into a header
                // value rather than the body.
                httpWebRequest.Headers.Add(HttpConstants.HttpHeaderApiArgKey, HttpUtility.UrlEncode(JsonConvert.SerializeObject(fileInfoObj)));

                using (Stream newStream = httpWebRequest.GetRequestStream())
                {
                    using (var fs = new FileStream(_localFile.LocalPath, FileMode.Open, FileAccess.Read))
                    {
                        int completedBytes = 0;
                        // The cast to int holds on this path, since only files of at most 8 MiB
                        // reach it.
                        int total = (int)fs.Length;

                        // Chunks are PackageSize bytes, capped at the file length. A zero-length
                        // file makes a zero-size buffer, and the loop below is skipped.
                        int packageSize = _networkOptions.PackageSize;
                        if (packageSize > total)
                        {
                            packageSize = total;
                        }

                        byte[] buffer = new byte[packageSize];
                        // Reads and writes one chunk per pass and reports progress after each. For
                        // example, a 3,000,000-byte file with a 1,000,000-byte package reports
                        // 1/3, 2/3 and then 1.
                        while (completedBytes < total)
                        {
                            var readedCount = fs.Read(buffer, 0, packageSize);
                            newStream.Write(buffer, 0, readedCount);
                            completedBytes += readedCount;
                            if (ProgressChanged != null)
                            {
                                //进度信息
                                ProgressEventArgs progress = new ProgressEventArgs();
                                progress.Percentage = (decimal)completedBytes / total;
                                this._transmissionStatus.CompletedBytes = completedBytes;

                                progress.TransmissionStatus = this._transmissionStatus;
                                ProgressChanged(this, progress);
                            }
                        }
                    }
                }

                // The upload counts as done only once the response arrives. Its JSON gives the
                // file id the server assigned, which is written back to the record's metadata.
                using (WebResponse webResponse = httpWebRequest.GetResponse())
                {
                    using (Stream stream = webResponse.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            FileObj fileObj = JsonConvert.DeserializeObject<FileObj>(reader.ReadToEnd());
                            this._localFile.CloudFileMetadata.FileId = fileObj.FileId;
                            // Both the status and the record are set to the full length, so later
                            // resumes and the reported status agree.
                            this._transmissionStatus.CompletedBytes
                                = this._localFile.CompletedBytes
                                = this._localFile.CloudFileMetadata.Length;
                            _timingWatch.Stop();
                            if (ProgressChanged != null)
                            {
                                ProgressEventArgs progress = new ProgressEventArgs();
                                progress.Percentage = 1;
                                progress.TransmissionStatus = this._transmissionStatus;
                                ProgressChanged(this, progress);
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception le)
            {
                // Identity may be null on this path. Some other paths dereference it without
                // a check.
                var user = driveConfiguration.Identity;
                if (user != null)
                {
                    DocumentUtils.CheckException(le, user.UserName);
                }
                // The exception goes back through ex. A token failure also raises GetTokenFailed
                // before ReUploadCore retries.
                ex = le;
                if (le is GetDocUserTokenException)
                {
                    this.OnGetTokenFailed(localFile);
                    LogHelper.ExceptionLog("Document", string.Format("get document user token error：{0}", localFile.LocalPath), le);
                }
                else
                {
                    LogHelper.ExceptionLog("Document", string.Format("Upload error：{0}", localFile.LocalPath), le);
                }
                return false;
            }
            finally
            {
                _timingWatch.Stop();
            }
        }

        /// <summary>
        /// Raises GetTokenFailed for the given record. It is called on token errors in both upload
        /// paths and whenever the background part-upload task faults.
        /// </summary>
        private void OnGetTokenFailed(LocalUploaderFile localUploaderFile)
        {
            if (this.GetTokenFailed != null)
            {
                GetTokenFailed(this, new UploadEventArgs() { LocalUploaderFile = localUploaderFile });
            }
        }

        /// <summary>
        /// Starts the part upload. It requires NotStarted, gets a file id synchronously when the
        /// record has none, then runs MultiPartUploadCore on a background task and returns.
        /// </summary>
        public void AsynMultiPartUpload()
        {
            if (this.ProcessState != ProcessState.NotStarted)
            {
                throw new InvalidOperationException(System.Windows.Application.Current.TryFindResource("UploadMSG") as string);
            }
            _timingWatch.Restart();

            this.ProcessState = ProcessState.Processing;

            LocalUploaderFile localFile = this._localFile;
            if (localFile == null)
            {
                throw new ArgumentNullException("localFile");
            }

            CloudFileMetadata cloudFileMetadata = localFile.CloudFileMetadata;
            if (cloudFileMetadata == null)
            {
                throw new ArgumentNullException("cloudFileMetadata");
            }
            try
            {
                // An empty FileId means a fresh upload. A record that already has an id is resumed
                // with it and skips both the id request and Creating.
                if (string.IsNullOrEmpty(cloudFileMetadata.FileId))
                {
                    GetUploadId();
                    if (Creating != null)
                        Creating(this, new UploadEventArgs() { LocalUploaderFile = this._localFile });
                }

                // MultiPartUploadCore catches its own errors and reports them through Failed, so
                // this continuation runs only if that catch block throws. It then logs, raises
                // GetTokenFailed and raises Failed with IsSegment true.
                Task.Factory.StartNew(() => MultiPartUploadCore()).ContinueWith(task =>
                {
                    var exception = task.Exception;
                    string msg;
                    if (exception == null)
                    {
                        msg = "exception is null.";
                    }
                    else
                    {
                        LogHelper.ExceptionLog("Document", string.Format("Segment upload error：{0}", localFile.LocalPath), exception);
                        msg = exception.Message;
                        OnGetTokenFailed(localFile);
                    }

                    if (Failed != null)
                    {
                        Failed(this, new UploadEventArgs() { IsSegment = true, LocalUploaderFile = localFile, Message = msg });
                    }

                }, TaskContinuationOptions.OnlyOnFaulted);
            }
            catch (Exception e)
            {
                // Errors from GetUploadId or from starting the task are logged, also raise
                // GetTokenFailed when they are token errors, and are rethrown to the caller. The
                // state stays at Processing.
                var user = this._driveConfiguration.Identity;
                if (user != null)
                {
                    DocumentUtils.CheckException(e, user.UserName);
                }
                LogHelper.ExceptionLog("Document", string.Format("Upload error：{0}", this._localFile.LocalPath), e);

                if (e is GetDocUserTokenException)
                {
                    this.OnGetTokenFailed(localFile);
                }
                throw e;
            }
        }

        /// <summary>
        /// 获取： uploadId
        /// </summary>
        /// <returns></returns>
        private void GetUploadId()
        {
            // Opens an upload at UploadStartUrl. The metadata JSON is the UTF-8 body, with
            // ContentLength set to its byte count, and the response supplies the file id that each
            // later part URL contains.
            WebRequest httpWebRequest = WebRequest.Create(this._driveConfiguration.UploadStartUrl);
            httpWebRequest.Method = "POST";
            httpWebRequest.ContentType = "application/json";
            AddTokenHeader(httpWebRequest);
            FileInfoObj fileInfoObj = new FileInfoObj();
            fileInfoObj.FileId = this._localFile.CloudFileMetadata.FileId;
            fileInfoObj.FileName = this._localFile.CloudFileMetadata.Name;
            fileInfoObj.Description = this._localFile.CloudFileMetadata.Description;
            fileInfoObj.Size = this._localFile.CloudFileMetadata.Length;
            fileInfoObj.DisplayName = this._localFile.CloudFileMetadata.DisplayName;
            fileInfoObj.MataData.Size = this._localFile.CloudFileMetadata.Length;
            fileInfoObj.MataData.Extension = this._localFile.CloudFileMetadata.Extension;
            fileInfoObj.MataData.DirectoryId = this._localFile.CloudFileMetadata.DirectoryId;
            fileInfoObj.MataData.DisplayName = this._localFile.CloudFileMetadata.DisplayName;
            fileInfoObj.MataData.ExtensionProperties = this._localFile.CloudFileMetadata.ExtensionProperties;
            fileInfoObj.DirectoryId = this._localFile.CloudFileMetadata.DirectoryId;
            byte[] byteArray = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(fileInfoObj));

            httpWebRequest.ContentLength = byteArray.Length;

            Stream newStream = httpWebRequest.GetRequestStream();
            newStream.Write(byteArray, 0, byteArray.Length);
            newStream.Close();

            using (WebResponse webResponse = httpWebRequest.GetResponse())
            {
                using (Stream stream = webResponse.GetResponseStream())
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        UploadFileObj uploadFileObj = JsonConvert.DeserializeObject<UploadFileObj>(reader.ReadToEnd());
                        // Stored on the record, so a later resume reuses this id instead of
                        // opening a new upload.
                        this._localFile.CloudFileMetadata.FileId = uploadFileObj.FileId;
                    }
                }
            }
        }

        /// <summary>
        /// Sends the file in parts of PackageSize bytes, starting at the record's CompletedBytes.
        /// It stops when all bytes are sent, when the state becomes Canceled or Completed, when a
        /// part still fails after its retries, or when a pause ends in any state other than
        /// Processing.
        /// </summary>
        private void MultiPartUploadCore()
        {
            int packageSize = _networkOptions.PackageSize;
            if (packageSize > this._localFile.CloudFileMetadata.Length)
            {
                packageSize = (int)this._localFile.CloudFileMetadata.Length;
            }
            Byte[] inputBuffer = new Byte[packageSize];
            // sw times only the current speed sample. It is stopped while paused so that waiting
            // does not lower the reported speed.
            Stopwatch sw = new Stopwatch();
            sw.Start();
            try
            {
                using (FileStream fileStream = new FileStream(_localFile.LocalPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    long bytesReaded = this._localFile.CompletedBytes;
                    long totalBytes = this._localFile.CloudFileMetadata.Length;
                    int tBytesReadedPerSeconds = 0;

                    // Seeking to the saved offset resumes a part upload. The same offset starts
                    // bytesReaded, so part ranges line up with the file position.
                    fileStream.Seek(_localFile.CompletedBytes, SeekOrigin.Begin);
                    Exception exception;
                    bool issuccess;
                    while (true)
                    {
                        // Checked first, so a record that is already complete finishes at once
                        // with a final ProgressChanged and Completed.
                        if (bytesReaded >= totalBytes)
                        {
                            sw.Stop();
                            if (ProgressChanged != null)
                            {
                                ProgressEventArgs progress = new ProgressEventArgs();
                                progress.Percentage = 1;
                                progress.TransmissionStatus = this._transmissionStatus;
                                ProgressChanged(this, progress);
                            }
                            this.OnCompleted(true);
                            break;
                        }

                        if (this.ProcessState == ProcessState.Canceled)
                        {
                            sw.Stop();
                            break;
                        }
                        else if (this.ProcessState == ProcessState.Paused)
                        {
                            sw.Stop();
                            // Blocks this background thread until ContinueUpload or CancelUpload
                            // signals the event.
                            _signal.WaitOne();//暂停直到收到新的信号

                            // After waking, any state other than Processing ends the loop with
                            // Error. A cancel that arrives during a pause therefore leaves the
                            // state as Error, not Canceled.
                            if (this.ProcessState == ProcessState.Paused || this.ProcessState == ProcessState.Canceled)
                            {
                                this.ProcessState = ProcessState.Error;
                                break;
                            }
                            sw.Start();
                        }

                        if (this.ProcessState == ProcessState.Completed)
                        {
                            break;
                        }

                        // The last read may be shorter than packageSize. For example, a
                        // 20,971,520-byte file with 8,388,608-byte packages sends 8,388,608, then
                        // 8,388,608, then 4,194,304 bytes.
                        int currentBytes = fileStream.Read(inputBuffer, 0, packageSize);

                        exception = null;
                        issuccess = PartUpload(inputBuffer, bytesReaded, totalBytes, currentBytes, ref exception);

                        if (!issuccess)
                        {
                            int index = 0;
                            // Retries resend the same buffer and offset without rereading the
                            // file. exception keeps the error from the last failed try.
                            while (!issuccess && index < _networkOptions.RetryTimes)
                            {
                                Thread.Sleep(_networkOptions.RetryInterval * 1000);
                                index++;
                                issuccess = this.PartUpload(inputBuffer, bytesReaded, totalBytes, currentBytes, ref exception);
                            }

                        }

                        if (issuccess)
                        {
                            bytesReaded += currentBytes;

                            this._transmissionStatus.CompletedBytes = bytesReaded;
                            // The record is updated along with the status, so Reset, or a new
                            // uploader on the same record, can resume after this part.
                            this._localFile.CompletedBytes = bytesReaded;
                            tBytesReadedPerSeconds += currentBytes;

                            if (ProgressChanged != null)
                            {
                                //进度信息
                                ProgressEventArgs progress = new ProgressEventArgs();
                                progress.Percentage = (decimal)bytesReaded / totalBytes;
                                progress.TransmissionStatus = this._transmissionStatus;
                                ProgressChanged(this, progress);
                            }
                        }
                        else
                        {
                            // A part that fails after all retries stops the whole upload. The
                            // offset saved so far lets a later resume start at this part.
                            _state = ProcessState.Error;
                            if (Failed != null)
                            {
                                Failed(this, new UploadEventArgs() { IsSegment = true, LocalUploaderFile = _localFile, Message = exception.Message });
                            }
                            break;
                        }                        

                        if (sw.ElapsedMilliseconds >= 1000)
                        {
                            // This holds KiB sent since the last sample, and dividing by elapsed
                            // seconds gives KiB/s. For example, 2048 KiB sent in 1.6 seconds gives
                            // a speed of 1280.
                            double kBytesReaded = (tBytesReadedPerSeconds / 1024.0);
                            double totalSeconds = (sw.ElapsedMilliseconds / 1000.0);

                            long speed = (long)Math.Round((kBytesReaded / totalSeconds), 0);
                            sw.Restart();
                            tBytesReadedPerSeconds = 0;
                            if (SpeedChanged != null)
                            {
                                // Skipping a zero speed avoids a division by zero below. speed
                                // rounds to 0 when less than half a KiB per second was measured.
                                if (speed != 0)
                                {
                                    SpeedEventArgs eventArgs = new SpeedEventArgs();
                                    eventArgs.Speed = speed;
                                    eventArgs.SpentTime = _timingWatch.Elapsed;
                                    // Estimated seconds for the whole file, in whole-number long
                                    // arithmetic: 20,971,520 bytes is 20,480 KiB, and at 1,280
                                    // KiB/s that gives 16.
                                    eventArgs.TotalTime = totalBytes / 1024 / speed;
                                    SpeedChanged(this, eventArgs);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Catches file open or read errors and exceptions thrown by event handlers in the
                // loop. It reports them through Failed with IsSegment true instead of faulting the
                // task.
                DocumentUtils.CheckException(e, this._driveConfiguration.Identity.UserName);
                LogHelper.ExceptionLog("Document", string.Format("Segment upload error：{0}", this._localFile.LocalPath), e);
                if (Failed != null)
                {
                    Failed(this, new UploadEventArgs() { IsSegment = true, LocalUploaderFile = this._localFile, Message = e.Message });
                }
            }
            finally
            {
                sw.Stop();
                _timingWatch.Stop();
            }

        }

        /// <summary>
        /// Sends one part and reports success as a bool; on failure ex receives the exception. The
        /// URL ends in FileId/first byte/last byte inclusive/total, so 8,388,608 bytes at offset
        /// 8,388,608 of a 20,971,520-byte file gives /8388608/16777215/20971520.
        /// </summary>
        private bool PartUpload(Byte[] inputBuffer, long bytesReaded, long totalBytes, long currentBytes, ref Exception ex)
        {
            HttpWebRequest httpWebRequest = null;
            try
            {
                string uploadUrl = this._driveConfiguration.UploadResourceUrl
                    + "/" + this._driveConfiguration.Bucket
                    + "/files";
                uploadUrl += "/" + this._localFile.CloudFileMetadata.FileId + "/" + bytesReaded + "/" + (bytesReaded + currentBytes - 1) + "/" + totalBytes;

                httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(uploadUrl);
                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "application/octet-stream";
                // Lifts the per-host connection limit of the ServicePoint this request uses.
                httpWebRequest.ServicePoint.ConnectionLimit = int.MaxValue;
                AddTokenHeader(httpWebRequest);

                using (Stream newStream = httpWebRequest.GetRequestStream())
                {
                    // Only currentBytes of the buffer are sent, so the shorter final part does not
                    // carry bytes left over from the previous part.
                    newStream.Write(inputBuffer, 0, (int)currentBytes);
                }

                using (WebResponse webResponse = httpWebRequest.GetResponse())
                {

                    using (Stream stream = webResponse.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            // The response body is read and thrown away. An error status makes
                            // GetResponse throw a WebException, and that is what marks the part as
                            // failed.
                            var content = reader.ReadToEnd();
                        }
                        bytesReaded += currentBytes;
                    }
                    webResponse.Close();
                }

                try
                {
                    if (httpWebRequest != null)
                    {
                        // After its response is read, the request is aborted and a garbage
                        // collection is forced before success is returned.
                        httpWebRequest.Abort();
                    }
                    GC.Collect();
                }
                catch (Exception)
                {
                    throw;
                }
                return true;
            }
            catch (Exception e)
            {
                var user = this._driveConfiguration.Identity;
                if (user != null)
                {
                    DocumentUtils.CheckException(e, user.UserName);
                }

                ex = e;
                LogHelper.ExceptionLog("Document", "Upload file error", ex);
                return false;
            }
        }

        /// <summary>
        /// Sets the final state and raises Completed with the stopwatch's elapsed milliseconds as
        /// the message text.
        /// </summary>
        private void OnCompleted(bool isSegment)
        {
            this.ProcessState = ProcessState.Completed;
            if (Completed != null)
            {
                Completed(this, new UploadEventArgs() { IsSegment = isSegment, LocalUploaderFile = this._localFile, Message = _timingWatch.ElapsedMilliseconds.ToString() });
            }
        }

        /// <summary>
        /// 取消传输
        /// </summary>
        public void CancelUpload(bool needSendMsg = true)
        {
            // The state is set before signaling, so a loop woken from a pause sees the cancel; a
            // running loop sees it before its next part. The single-request path never checks the
            // state and keeps running.
            this.ProcessState = ProcessState.Canceled;
            _signal.Set();

            // Canceled is raised even when no upload is running.
            if (Canceled != null)
            {
                Canceled(this, new UploadEventArgs() { IsSegment = true, LocalUploaderFile = this._localFile, NeedSendMsg = needSendMsg });
            }
        }

        /// <summary>
        /// 继续传输
        /// </summary>
        public void ContinueUpload()
        {
            // Processing must be set before the signal, because the woken loop checks the state at
            // once and would end with Error if it still read Paused.
            this.ProcessState = ProcessState.Processing;
            _signal.Set();
        }

        /// <summary>
        /// 暂停传输
        /// </summary>
        public void PauseUpload()
        {
            // Resetting first clears any signal left over from an earlier Continue or Cancel.
            // Without it, the next WaitOne could return without waiting.
            _signal.Reset();
            this.ProcessState = ProcessState.Paused;
            if (Paused != null)
            {
                Paused(this, new UploadEventArgs() { IsSegment = true, LocalUploaderFile = this._localFile });
            }
        }

        /// <summary>
        /// Asks UploadResourceUrl/Bucket/files/{fileId}/status for the server's progress record and
        /// returns it deserialized. Any error is logged and becomes null, which Reset reads as no
        /// progress.
        /// </summary>
        public TransmissionStatus GetUploadStatus(string fileId)
        {
            try
            {
                WebRequest httpWebRequest = WebRequest.Create(this._driveConfiguration.UploadResourceUrl
                    + "/" + this._driveConfiguration.Bucket
                    + "/files/" + fileId + "/status");
                httpWebRequest.Method = "GET";
                httpWebRequest.ContentType = "application/json";
                httpWebRequest.ContentLength = 0;
                AddTokenHeader(httpWebRequest);

                using (WebResponse webResponse = httpWebRequest.GetResponse())
                {
                    if (webResponse == null)
                        new Exception("Response is null");

                    using (StreamReader reader = new StreamReader(webResponse.GetResponseStream()))
                    {
                        return JsonConvert.DeserializeObject<TransmissionStatus>(reader.ReadToEnd());
                    }
                }
            }
            catch (Exception e)
            {
                var user = this._driveConfiguration.Identity;
                if (user != null)
                {
                    DocumentUtils.CheckException(e, user.UserName);
                }
                LogHelper.ExceptionLog("Document", string.Format("Upload error：{0}", this._localFile.LocalPath), e);
                return null;
            }
        }  

        /// <summary>
        /// 获取权限信息
        /// </summary>
        /// <returns></returns>
        private DriveAuthRequest GetDriveAuthRequest()
        {
            // Built once and reused: a single Write item on the bucket's directories, with no
            // object id.
            if (_driveAuthRequest != null)
            {
                return _driveAuthRequest;
            }
            _driveAuthRequest = new DriveAuthRequest();
            _driveAuthRequest.Items.Add(new DriveAuthItem()
            {
                Bucket = _driveConfiguration.Bucket,
                ActionName = DriveAuthRequestAction.Write,
                ObjectType = DriveAuthRequestObjectType.Directory,
                ObjectId = null
            });
            return _driveAuthRequest;
        }

        /// <summary>
        /// 添加token头
        /// </summary>
        /// <param name="request"></param>
        private void AddTokenHeader(WebRequest request)
        {
            // A token is requested from the TokenProvider instance on every call and sent in the
            // user token header.
            var token = TokenProvider.GetInstance().GetDriveToken(_driveConfiguration);
            request.Headers.Add(HttpConstants.HttpHeaderUserTokenKey, token);
        }
    }
}
