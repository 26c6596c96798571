/*
 * Downloads one drive file into a local file, either as one whole-file HTTP GET or as a chain of
 * fixed-size ranged GETs that can be paused, resumed and canceled. Both paths start on a
 * thread-pool thread, write through the one shared file stream and report through Progress, Speed,
 * Completed and Failed events. Progress is kept in the record's TransmissionStatus.CompletedBytes,
 * which the chunked path also uses as the offset of the next chunk. Pause, continue and cancel
 * change the shared state field and the wait handle, which the chunk loop checks between chunks.
 */
using System;
using System.IO;
using System.Net;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using LANTAVO.Common;

namespace LANTAVO.Desktop.Document.Implement
{
    public class DocumentDownloader : IDocumentDownloader, ISupportTransmissionChanged<DownloadingEventArgs>
    {
        /// <summary>
        /// Written by the worker thread and by the pause, continue and cancel calls from other
        /// threads. The chunk loop reads it between chunks to decide whether to go on, wait or
        /// stop.
        /// </summary>
        private ProcessState _state;
        /// <summary>
        /// Auto-reset, so a Set with no thread waiting stays pending and releases the next WaitOne
        /// at once.
        /// </summary>
        private AutoResetEvent _signal;
        /// <summary>
        /// Shared by both download paths. Every finishing path closes it, and Close does not set
        /// the field to null.
        /// </summary>
        private Stream _downloadStream;
        private DriveConfiguration _driveConfiguration;
        private FileDownloadRecord _fileDownloadRecord;
        private NetworkOptions _networkOptions;
        /// <summary>
        /// Times the whole transfer. Pause stops it and continue starts it again without clearing
        /// it, so paused time is left out of SpentTime and of the Completed message.
        /// </summary>
        private Stopwatch _timingWatch;
        private DriveAuthRequest _driveAuthRequest;


        /// <summary>
        /// Opens the local file at once, so the record's CompletedBytes already shows any bytes on
        /// disk before a download starts.
        /// </summary>
        internal DocumentDownloader(DriveConfiguration driveConfiguration, FileDownloadRecord fileMetadata)
        {
            _driveConfiguration = driveConfiguration;
            _fileDownloadRecord = fileMetadata;

            _state = ProcessState.NotStarted;
            _signal = new AutoResetEvent(false);

            _networkOptions = ConfigManager.GetNetworkOption();
            _timingWatch = new Stopwatch();

            InitStream();
        }

        /// <summary>
        /// A null or empty LocalPath leaves the stream null. Both start methods call this again in
        /// that case, so opening the file can be put off until the path is known.
        /// </summary>
        private void InitStream()
        {
            if (string.IsNullOrEmpty(_fileDownloadRecord.LocalPath)) return;
            if (File.Exists(_fileDownloadRecord.LocalPath))
            {
                _downloadStream = File.OpenWrite(_fileDownloadRecord.LocalPath);
                // Resume offset for the chunked path. For example, an existing 8,192-byte file
                // makes the next chunk request start at 8192.
                _fileDownloadRecord.TransmissionStatus.CompletedBytes = (int)_downloadStream.Length;
                // File.OpenWrite starts at position 0, so seeking by Length from the current
                // position lands at the end of the existing bytes; the chunked download resumes
                // after what is already on disk. The whole-file download empties the file first.
                _downloadStream.Seek(_downloadStream.Length, SeekOrigin.Current);
            }
            else
            {
                _downloadStream = new FileStream(_fileDownloadRecord.LocalPath, FileMode.Create);
                // A file that did not exist is created empty, so this sets CompletedBytes to 0.
                _fileDownloadRecord.TransmissionStatus.CompletedBytes = (int)_downloadStream.Length;
            }
        }

        /// <summary>
        /// The Failed, Paused and Canceled events carry the record, IsSegment tells which path
        /// raised them, and Completed puts the elapsed milliseconds in Message.
        /// </summary>
        public event EventHandler<DownloadingEventArgs> Completed;

        public event EventHandler<DownloadingEventArgs> Failed;

        public event EventHandler<ProgressEventArgs> ProgressChanged;

        public event EventHandler<SpeedEventArgs> SpeedChanged;

        public event EventHandler<DownloadingEventArgs> Paused;

        public event EventHandler<DownloadingEventArgs> Canceled;

        /// <summary>
        /// Clears progress and lets a start method run again. It does not touch the stream or the
        /// file on disk.
        /// </summary>
        public void Reset()
        {
            _fileDownloadRecord.TransmissionStatus.CompletedBytes = 0;
            _state = ProcessState.NotStarted;
        }

        #region download a file without reformat
        /// <summary>
        /// The state check here catches a second start on the same object. Download checks the
        /// state again on the worker thread, and it is still NotStarted at that point.
        /// </summary>
        public void AsynDownload()
        {
            if (_state != ProcessState.NotStarted)
            {
                throw new InvalidOperationException(Application.Current.TryFindResource("DownloadMSG") as string);
            }
            if (_downloadStream == null)
            {
                InitStream();
            }
            ThreadPool.QueueUserWorkItem(AsynDownloadCore);
        }

        private void AsynDownloadCore(object state)
        {
            Download();
        }

        #endregion

        #region download a file with breakpoint resume

        /// <summary>
        /// MultiPartDownloadCore sets Processing itself as soon as it runs on the pool thread.
        /// </summary>
        public void AsynMultiPartDownload()
        {
            if (_state != ProcessState.NotStarted)
            {
                throw new InvalidOperationException(Application.Current.TryFindResource("DownloadMSG") as string);
            }
            if (_downloadStream == null)
            {
                InitStream();
            }
            ThreadPool.QueueUserWorkItem(MultiPartDownloadCore);
        }

        /// <summary>
        /// Runs on the calling thread. AsynDownload queues this same method.
        /// </summary>
        public void Download()
        {
            if (_state != ProcessState.NotStarted)
            {
                throw new InvalidOperationException(Application.Current.TryFindResource("DownloadMSG") as string);
            }
            if (_downloadStream == null)
            {
                InitStream();
            }
            _timingWatch.Restart();
            try
            {
                _state = ProcessState.Processing;
                // The whole-file request sends no range in the URL, so the begin argument goes
                // unused; count only sets how many bytes the read loop waits for. The local file is
                // emptied first, so bytes left by an earlier partial download are not kept before it.
                _downloadStream.SetLength(0);
                bool downloadSuccess = DownloadCore(_fileDownloadRecord.TransmissionStatus.CompletedBytes, _fileDownloadRecord.TransmissionStatus.TotalBytes);
                if (!downloadSuccess)
                {
                    // Up to RetryTimes more attempts, each after a pause of RetryInterval seconds.
                    // For example, RetryTimes 3 and RetryInterval 2 give at most four attempts and
                    // six seconds of waiting.
                    int index = 0;
                    while (!downloadSuccess && index < _networkOptions.RetryTimes)
                    {
                        Thread.Sleep(_networkOptions.RetryInterval * 1000);
                        // Each retry resets CompletedBytes to 0 and then asks for the whole file
                        // again, so the next attempt begins its count from zero. The local file is
                        // emptied first, so no bytes from the failed attempt stay in it.
                        Reset();
                        _downloadStream.SetLength(0);
                        index++;
                        downloadSuccess = DownloadCore(_fileDownloadRecord.TransmissionStatus.CompletedBytes, _fileDownloadRecord.TransmissionStatus.TotalBytes);
                    }
                }
                if (downloadSuccess)
                {
                    // Progress is set to the full size instead of the byte count of the last
                    // attempt, so listeners get exactly 100%.
                    _fileDownloadRecord.TransmissionStatus.CompletedBytes = _fileDownloadRecord.TransmissionStatus.TotalBytes;
                    if (ProgressChanged != null)
                    {
                        var args = new ProgressEventArgs
                        {
                            Percentage = 1,
                            TransmissionStatus = _fileDownloadRecord.TransmissionStatus
                        };
                        ProgressChanged(this, args);
                    }
                    OnCompleted(false);
                }
                else
                {
                    // Reached only after every retry failed. DownloadCore logs and swallows its
                    // own exceptions, so this branch and not the catch reports those failures.
                    _state = ProcessState.Error;
                    _downloadStream.Close();
                    if (Failed != null)
                    {
                        Failed(this, new DownloadingEventArgs { FileDownloadRecord = _fileDownloadRecord, IsSegment = false });
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches what DownloadCore does not, for example a failure in SetLength or in an
                // event handler.
                DocumentUtils.CheckException(ex, _driveConfiguration.Identity.UserName);
                LogHelper.ExceptionLog("Document", "Syn download error", ex);
                _downloadStream.Close();
                if (Failed != null)
                {
                    Failed(this, new DownloadingEventArgs { FileDownloadRecord = _fileDownloadRecord, Message = ex.Message, IsSegment = false });
                }
                _state = ProcessState.Error;
            }
            finally
            {
                _timingWatch.Stop();
                _downloadStream.Close();
            }
        }

        /// <summary>
        /// Returns true once count bytes have been written and false on any exception, so Download
        /// can retry. With count 0 the loop is skipped and it returns true without reading the
        /// body.
        /// </summary>
        private bool DownloadCore(long begin, long count)
        {
            string url = _driveConfiguration.FilesResourceUrl;
            // The whole-file address has no range part, so the server is expected to send the
            // entire file body.
            url = url + "/" + _driveConfiguration.Bucket + "/files/" + _fileDownloadRecord.FileId;
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            request.ContentType = "application/json";
            request.ServicePoint.ConnectionLimit = int.MaxValue;
            AddTokenHeader(request);
            Stopwatch speedWatch = new Stopwatch();
            speedWatch.Start();
            try
            {
                var response = request.GetResponse();
                if (response == null)
                    new Exception("Response is null");
                var responseStream = response.GetResponseStream();
                long totalStreamSize = count;
                var localFileStream = _downloadStream;
                int totalBytesReaded = 0;
                byte[] readBytes = new byte[_networkOptions.PackageSize];
                long tempSpeed = 0;
                // The loop ends only after exactly count bytes have been read. If the response
                // ends early, Read returns 0 and the attempt fails, so the retries follow.
                while (totalBytesReaded < totalStreamSize)
                {
                    // Read may return fewer bytes than PackageSize. Only the bytes it returns are
                    // written, and the total decides when the loop ends.
                    var bytesReaded = responseStream.Read(readBytes, 0, _networkOptions.PackageSize);
                    if (bytesReaded == 0) throw new EndOfStreamException();
                    localFileStream.Write(readBytes, 0, bytesReaded);
                    totalBytesReaded += bytesReaded;
                    tempSpeed += bytesReaded;

                    // Speed is sampled about once a second from the bytes counted since the last
                    // sample. For example, 3,145,728 bytes in 1,500 ms give 3072 KB / 1.5 s = 2048
                    // KB/s.
                    if (speedWatch.ElapsedMilliseconds >= 1000)
                    {
                        double kBytesWritten = (double)tempSpeed / 1024;
                        double totalSeconds = (double)speedWatch.ElapsedMilliseconds / 1000;
                        var nowSpeed = (int)Math.Round(kBytesWritten / totalSeconds, 0);
                        speedWatch.Restart();
                        tempSpeed = 0;
                        // The zero check also guards the division in TotalTime below.
                        if (SpeedChanged != null && nowSpeed != 0)
                        {
                            var args = new SpeedEventArgs
                            {
                                Speed = nowSpeed,
                                SpentTime = _timingWatch.Elapsed,
                                TotalTime = totalStreamSize / 1024 / nowSpeed
                            };
                            SpeedChanged(this, args);
                        }
                    }
                    // CompletedBytes here counts only this attempt, which starts on an emptied
                    // file.
                    _fileDownloadRecord.TransmissionStatus.CompletedBytes = totalBytesReaded;
                    if (ProgressChanged != null)
                        ProgressChanged(this, new ProgressEventArgs
                        {
                            Percentage = (decimal)totalBytesReaded / totalStreamSize,
                            TransmissionStatus = _fileDownloadRecord.TransmissionStatus
                        });
                }
                responseStream.Close();
                response.Close();
                return true;
            }
            catch (Exception ex)
            {
                DocumentUtils.CheckException(ex, _driveConfiguration.Identity.UserName);

                LogHelper.ExceptionLog("Document","Download file error", ex);

                return false;
            }
            finally
            {
                speedWatch.Stop();
            }
        }

        /// <summary>
        /// Loops over chunks until the file is complete, a chunk fails for good, or the download is
        /// canceled. Each pass reads the offset again from CompletedBytes, which DownloadPart moves
        /// forward after each chunk that succeeds.
        /// </summary>
        private void MultiPartDownloadCore(object state)
        {
            _state = ProcessState.Processing;
            _timingWatch.Restart();
            Stopwatch speedWatch = new Stopwatch();
            speedWatch.Start();
            long tempSpeed = 0;
            try
            {
                var fileSize = _fileDownloadRecord.TransmissionStatus.TotalBytes;

                while (true)
                {
                    // Pause and cancel are checked only here, between chunks. A chunk that is in
                    // flight always finishes or fails first.
                    var readedSize = _fileDownloadRecord.TransmissionStatus.CompletedBytes;
                    if (_state == ProcessState.Canceled)
                    {
                        // Cancel raises no Completed or Failed event here, since CancelDownload
                        // has already raised Canceled.
                        speedWatch.Stop();
                        break;
                    }
                    if (_state == ProcessState.Paused)
                    {
                        speedWatch.Stop();
                        // Blocks until ContinueDownload or CancelDownload sets the signal. A wake
                        // that still finds Paused, or one that finds Canceled, ends the loop with
                        // state Error.
                        _signal.WaitOne();
                        if (_state == ProcessState.Paused || ProcessState == ProcessState.Canceled)
                        {
                            _state = ProcessState.Error;
                            break;
                        }
                        speedWatch.Start();
                        continue;
                    }
                    // Picks the last chunk. With fileSize 10,000 and PackageSize 4096, offsets 0
                    // and 4096 fetch full chunks, and at 8192 the sum 12,288 reaches the size, so
                    // the last chunk is 1808 bytes. A file already complete sends one chunk of
                    // size 0.
                    if (readedSize + _networkOptions.PackageSize >= fileSize)
                    {
                        bool downloaded = DownloadPart(readedSize, fileSize - readedSize);
                        // When a chunk fails, DownloadPart has already raised Failed and closed
                        // the stream, so the loop only needs to stop.
                        if (!downloaded) break;

                        _fileDownloadRecord.TransmissionStatus.CompletedBytes = fileSize;
                        if (ProgressChanged != null)
                        {
                            var args = new ProgressEventArgs
                            {
                                Percentage = 1,
                                TransmissionStatus = _fileDownloadRecord.TransmissionStatus
                            };
                            ProgressChanged(this, args);
                        }
                        speedWatch.Stop();
                        OnCompleted(true);
                        break;
                    }

                    // Stops the loop if the state has already become Completed.
                    if (ProcessState == ProcessState.Completed) break;
                    if (!DownloadPart(readedSize, _networkOptions.PackageSize)) break;

                    // Counts a full PackageSize per chunk, which is the exact size of every chunk
                    // except the last, and the last one ends the loop before any sample.
                    tempSpeed += _networkOptions.PackageSize;
                    if (speedWatch.ElapsedMilliseconds >= 1000)
                    {
                        double kBytesWritten = (double)tempSpeed / 1024;
                        double totalSeconds = (double)speedWatch.ElapsedMilliseconds / 1000;
                        long nowSpeed = (long)Math.Round(kBytesWritten / totalSeconds, 0);
                        speedWatch.Reset();
                        speedWatch.Start();
                        if (SpeedChanged != null && nowSpeed != 0)
                        {
                            var args = new SpeedEventArgs
                            {
                                Speed = nowSpeed,
                                SpentTime = _timingWatch.Elapsed,
                                TotalTime = _fileDownloadRecord.TransmissionStatus.TotalBytes / 1024 / nowSpeed
                            };
                            SpeedChanged(this, args);
                        }
                        tempSpeed = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches exceptions outside the chunk requests, which TryPartDownloadCore handles
                // itself, such as those thrown by event handlers or by the stream.
                _state = ProcessState.Error;
                LogHelper.ExceptionLog("Document","Asyn segment download error", ex);

                _downloadStream.Close();
                if (Failed != null)
                {
                    Failed(this, new DownloadingEventArgs { FileDownloadRecord = _fileDownloadRecord, IsSegment = true, Message = ex.Message });
                }
            }
            finally
            {
                speedWatch.Stop();
                _timingWatch.Stop();
                 _downloadStream.Close();
            }
        }

        /// <summary>
        /// Called on success by both paths, and IsSegment tells listeners which path it was. The
        /// file is closed before Completed is raised, so handlers can open or move it.
        /// </summary>
        private void OnCompleted(bool isSegment)
        {
            _downloadStream.Close();
            _state = ProcessState.Completed;
            if (Completed != null)
            {
                Completed(this, new DownloadingEventArgs { FileDownloadRecord = _fileDownloadRecord, IsSegment = isSegment, Message = _timingWatch.ElapsedMilliseconds.ToString() });
            }
        }
        /// <summary>
        /// Each chunk gets one try plus up to RetryTimes retries, waiting RetryInterval seconds
        /// between them. A retry asks again for the same offset and moves the local stream back to
        /// it, so a partly written failed try is overwritten by the full chunk.
        /// </summary>
        private bool DownloadPart(long bytesReaded, long size)
        {
            // Holds the exception of the most recent failed try, so Failed can report its message.
            Exception exception = null;
            bool downloaded = TryPartDownloadCore(bytesReaded, size, ref exception);
            if (!downloaded)
            {
                int index = 0;
                while (!downloaded && index < _networkOptions.RetryTimes)
                {
                    Thread.Sleep(_networkOptions.RetryInterval * 1000);
                    index++;
                    // TryPartDownloadCore writes at the stream's current position, so without this
                    // a retry would append after the bytes of the failed try.
                    _downloadStream.Position = bytesReaded;
                    downloaded = TryPartDownloadCore(bytesReaded, size, ref exception);
                }
            }
            if (downloaded)
            {
                // Moves the offset that MultiPartDownloadCore reads on its next pass. For example,
                // 4096 + 4096 gives a next offset of 8192.
                _fileDownloadRecord.TransmissionStatus.CompletedBytes += size;
                if (ProgressChanged != null)
                {
                    var args = new ProgressEventArgs
                                    {
                                        Percentage = (decimal)bytesReaded / _fileDownloadRecord.TransmissionStatus.TotalBytes,
                                        TransmissionStatus = _fileDownloadRecord.TransmissionStatus
                                    };
                    ProgressChanged(this, args);
                }
                return true;
            }

            // All tries failed, so the chunk loop sees false and stops without raising a second
            // event.
            _state = ProcessState.Error;
            _downloadStream.Close();

            if (Failed != null)
            {
                Failed(this, new DownloadingEventArgs { FileDownloadRecord = _fileDownloadRecord, IsSegment = true, Message = exception.Message });
            }
            return false;
        }
        /// <summary>
        /// Fetches count bytes from offset begin and writes them at the stream's current position.
        /// Failures are logged and returned as false, with the exception handed back through the
        /// ref argument.
        /// </summary>
        private bool TryPartDownloadCore(long begin, long count, ref Exception exception)
        {
            string url = _driveConfiguration.FilesResourceUrl;
            // The range goes in the path as offset, then length. For example, begin 4096 and count
            // 1808 give ".../files/{FileId}/4096/1808".
            url = url + "/" + _driveConfiguration.Bucket + "/files/" + _fileDownloadRecord.FileId + "/" + begin + "/" + count;

            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            request.ContentType = "application/octet-stream";
            request.Accept = "application/octet-stream;charset=UTF-8";
            request.ServicePoint.ConnectionLimit = int.MaxValue;
            try
            {              
                AddTokenHeader(request);
                // The using block also disposes the response when a read or write throws.
                using (WebResponse response = request.GetResponse())
                {
                    if (response == null)
                        new Exception("Response is null");
                    Stream responseStream = response.GetResponseStream();
                    long totalStreamSize = count;
                    var localFileStream = _downloadStream;
                    int totalBytesReaded = 0;
                    long bufferSize = _networkOptions.PackageSize;
                    // The buffer is capped at count, so a short last chunk such as 1808 bytes gets
                    // a 1808-byte buffer and each Read asks for no more than the chunk holds.
                    if (bufferSize > count) bufferSize = count;
                    byte[] readBytes = new byte[bufferSize];
                    while (totalBytesReaded < totalStreamSize)
                    {
                        // Checks the field read once before the loop, so a stream closed during
                        // the loop is not caught here. A write to a closed stream throws and fails
                        // the try.
                        if (localFileStream == null) return false;
                        var bytesReaded = responseStream.Read(readBytes, 0, (int)bufferSize);
                        // A response that ends before count bytes fails the try.
                        if (bytesReaded == 0) throw new EndOfStreamException();
                        localFileStream.Write(readBytes, 0, bytesReaded);
                        totalBytesReaded += bytesReaded;
                    }
                    responseStream.Close();
                    response.Close();
                }
                return true;
            }
            catch (Exception ex)
            {
                DocumentUtils.CheckException(ex, _driveConfiguration.Identity.UserName);
                exception = ex;
                LogHelper.ExceptionLog("Document", "Download file error", ex);
                return false;
            }
        }

        #region Delegate

        /// <summary>
        /// Only MultiPartDownloadCore waits on the signal. Calling this with no thread waiting
        /// leaves a pending signal that releases the next pause at once.
        /// </summary>
        public void ContinueDownload()
        {
            _state = ProcessState.Processing;
            _timingWatch.Start();
            _signal.Set();
        }

        /// <summary>
        /// Only sets the state. The chunk loop stops at its next check, and the whole-file Download
        /// never checks the state, so there it only stops the timing watch.
        /// </summary>
        public void PauseDownload()
        {
            _state = ProcessState.Paused;
            _timingWatch.Stop();

            if (Paused != null)
            {
                Paused(this, new DownloadingEventArgs { FileDownloadRecord = _fileDownloadRecord, IsSegment = true });
            }
        }

        /// <summary>
        /// The Set wakes a chunk loop that is waiting while paused, so it can see Canceled and
        /// leave. A running loop sees the new state at its next check.
        /// </summary>
        public void CancelDownload(bool needSendMsg = true)
        {
            _state = ProcessState.Canceled;
            _signal.Set();
            _timingWatch.Stop();

            if (Canceled != null)
            {
                // NeedSendMsg passes the caller's choice on to Canceled listeners.
                Canceled(this, new DownloadingEventArgs { FileDownloadRecord = _fileDownloadRecord, IsSegment = true, NeedSendMsg = needSendMsg });
            }
        }

        #endregion

        #endregion

        public ProcessState ProcessState
        {
            get
            {
                return _state;
            }
        }

        /// <summary>
        /// Builds the request once and caches it in the field, so later calls return the same
        /// object. It holds one item asking for Write on a directory in the configured bucket.
        /// </summary>
        private DriveAuthRequest GetDriveAuthRequest()
        {
            if (_driveAuthRequest != null) return _driveAuthRequest;

            _driveAuthRequest = new DriveAuthRequest();
            _driveAuthRequest.Items.Add(new DriveAuthItem
            {
                Bucket = _driveConfiguration.Bucket,
                ActionName = DriveAuthRequestAction.Write,
                ObjectType = DriveAuthRequestObjectType.Directory,
                ObjectId = null
            });

            return _driveAuthRequest;
        }

        /// <summary>
        /// Called for every request, including each retry, so each attempt gets its token from
        /// TokenProvider again.
        /// </summary>
        private void AddTokenHeader(WebRequest request)
        {
            string token = TokenProvider.GetInstance().GetDriveToken(_driveConfiguration);
            request.Headers.Add(HttpConstants.HttpHeaderUserTokenKey, token);
        }
    }
}
