using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using BackendStandIn;
using LANTAVO.Common;
using LANTAVO.Desktop.Client.CloudDrive;
using LANTAVO.Desktop.Document;
using LANTAVO.Desktop.Document.Implement;
using LANTAVO.Desktop.RestfulService.CloudDrive;
using Xunit;
using static LANTAVO.Tests.TestRuns;

namespace LANTAVO.Tests
{
    /// <summary>
    /// 009's screens are WPF controls (none can be made under Mono): these tests make the calls its
    /// file list, upload list and download list make on 021, in their order and with their
    /// arguments, against the stand-in, and build the list's rows with 009's own row type.
    /// </summary>
    [Collection(BackendFixture.Collection)]
    public class CloudDriveTests : IDisposable
    {
        private const int PackageSize = 64 * 1024;
        /// <summary>FileListControl pages with its DataPager's defaults: 10 rows, pages counted from 1.</summary>
        private const int PageSize = 10;
        private readonly BackendFixture _backend;
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "CloudDriveTests-" + Guid.NewGuid().ToString("N"));
        private readonly string _configPath = Path.Combine(Environment.CurrentDirectory, DocumentConst.ConfigName);
        private readonly string _profilePath = ApplicationParameter.ProfilePath;
        private readonly UserRecord _user;
        private readonly string _token;

        public CloudDriveTests(BackendFixture backend)
        {
            _backend = backend;
            backend.Server.Reset();
            Directory.CreateDirectory(_folder);
            ApplicationParameter.ProfilePath = _folder;
            File.WriteAllText(_configPath, "<?xml version=\"1.0\"?><configuration><appSettings>"
                + "<add key=\"PackageSize\" value=\"" + PackageSize + "\"/><add key=\"RetryTimes\" value=\"1\"/></appSettings></configuration>");
            _user = backend.Store.AddUser("drive.owner", "Pa55word!");
            _token = backend.Store.IssueToken(_user);
        }

        public void Dispose()
        {
            File.Delete(_configPath);
            ApplicationParameter.ProfilePath = _profilePath;
            Directory.Delete(_folder, true);
        }

        /// <summary>A new start of the program: MainWindow's controls each make their own manager.</summary>
        private DocumentManager Start()
        {
            return new DocumentManager(_user.UserId, _token, "CN");
        }

        /// <summary>UploadFileListControl.UploadFile: the file as the upload button queues it.</summary>
        private IDocumentUploader Queue(DocumentManager manager, string name, int size)
        {
            var bytes = new byte[size];
            new Random(size).NextBytes(bytes);
            var path = Path.Combine(_folder, name);
            File.WriteAllBytes(path, bytes);
            var file = new LocalUploaderFile(path);
            file.CloudFileMetadata.ToUserId = "";
            file.CloudFileMetadata.FromUserId = _user.UserId;
            file.CloudFileMetadata.FileSource = FileSource.Personal;
            file.CloudFileMetadata.FileType = FileType.File;
            IDocumentUploader uploader;
            Assert.True(manager.TryGetDocumentUploader(file, out uploader));
            return uploader;
        }

        /// <summary>Starts the transfer and pauses it after its first part, as the pause button does.</summary>
        private static void RunFirstPart<T>(ISupportTransmissionChanged<T> transfer, Func<ProcessState> state, Action start, Action pause) where T : EventArgs
        {
            using (var paused = new ManualResetEventSlim())
            {
                transfer.Paused += (s, e) => paused.Set();
                transfer.ProgressChanged += (s, e) => { if (state() == ProcessState.Processing) pause(); };
                start();
                Assert.True(paused.Wait(60000), "the transfer did not pause");
            }
        }

        /// <summary>
        /// Ends the worker of a paused transfer as closing the program does: no event is raised and
        /// the saved resume records stay as they are. The state stays Paused, so the worker, whether
        /// already waiting or not, wakes still paused and ends in Error.
        /// </summary>
        private static void CloseProgram(object transfer)
        {
            var flags = BindingFlags.NonPublic | BindingFlags.Instance;
            var type = transfer.GetType();
            ((AutoResetEvent)type.GetField("_signal", flags).GetValue(transfer)).Set();
            var stream = type.GetField("_downloadStream", flags);
            Assert.True(SpinWait.SpinUntil(() => (ProcessState)type.GetProperty("ProcessState").GetValue(transfer) == ProcessState.Error
                && (stream == null || !((Stream)stream.GetValue(transfer)).CanWrite), 10000));
        }

        private int Parts(string method, string fileId)
        {
            return _backend.Server.RequestLog.Count(l => l.StartsWith(method) && l.Contains("/files/" + fileId + "/") && !l.Contains("/status"));
        }

        [Fact]
        public void FileList_ShowsTenNewestFilesAPage_AndDeletingARowUpdatesTheCount()
        {
            var manager = Start();
            for (int i = 0; i < 11; i++)
            {
                var uploader = Queue(manager, "f" + i + ".txt", 100 + i);
                // UploaderControl.Upload: every size goes up in parts.
                Run(uploader, uploader.AsynMultiPartUpload);
            }

            int count;
            Assert.True(manager.TryGetFilesCount(_user.UserId, out count));
            Assert.Equal(11, count);
            var rows = manager.ListDocument(_user.UserId, PageSize, 1).Select(f => new DataGridEntity(f)).ToList();
            Assert.Equal(Enumerable.Range(1, 10).Select(i => "f" + i + ".txt").Reverse(), rows.Select(r => r.FileName));
            Assert.Equal("f0.txt", manager.ListDocument(_user.UserId, PageSize, 2).Single().Name);

            // delete_MouseLeftButtonDown: every cloud file of the row, then the count again.
            foreach (var file in rows[0].ListFile)
            {
                Assert.True(manager.DeleteFile(file.Id));
            }
            Assert.True(manager.TryGetFilesCount(_user.UserId, out count));
            Assert.Equal(10, count);
            Assert.Equal("f9.txt", manager.ListDocument(_user.UserId, PageSize, 1).First().Name);
            Assert.Empty(manager.ListDocument(_user.UserId, PageSize, 2));
        }

        [Fact]
        public void TransfersPausedBeforeTheProgramClosed_ResumeAtTheNextStart_FromWhereTheyStopped()
        {
            var first = Queue(Start(), "big.bin", 2 * PackageSize + PackageSize / 2);
            RunFirstPart(first, () => first.ProcessState, first.AsynMultiPartUpload, first.PauseUpload);
            CloseProgram(first);

            // UploadFileListControl.InitUnuploadFile, UploaderControl.ContinueUpload, then the start button.
            var manager = Start();
            var unfinished = manager.GetAllUnuploadFile(_user.UserId).Single();
            Assert.Equal(MD5Helper.GetMD5HashFromFile(unfinished.LocalPath), unfinished.CloudFileMetadata.Md5);
            IDocumentUploader uploader;
            Assert.True(manager.TryGetDocumentUploader(unfinished, out uploader));
            unfinished.CompletedBytes = uploader.GetUploadStatus(unfinished.CloudFileMetadata.FileId).CompletedBytes;
            Assert.Equal(PackageSize, unfinished.CompletedBytes);
            Run(uploader, uploader.AsynMultiPartUpload);
            Assert.Equal(3, Parts("POST", unfinished.CloudFileMetadata.FileId));
            Assert.Empty(manager.GetAllUnuploadFile(_user.UserId));

            // DownloadFileListControl.DownloadFile, paused after one part.
            var listed = manager.ListDocument(_user.UserId, PageSize, 1).Single();
            Assert.Equal(FileStatus.Complete, listed.Status);
            var record = new FileDownloadRecord { CloudFileId = listed.Id, FileId = listed.FileId, FileName = listed.Name, LocalPath = Path.Combine(_folder, "saved.bin"), MD5 = listed.Md5 };
            record.TransmissionStatus.TotalBytes = listed.Length;
            var download = manager.GetDocumentDownloader(record);
            RunFirstPart(download, () => download.ProcessState, download.AsynMultiPartDownload, download.PauseDownload);
            CloseProgram(download);

            // DownloadFileListControl.InitUndownloadFile, then the start button.
            manager = Start();
            var pending = manager.GetAllUndownloadFile(_user.UserId).Single();
            Assert.True(File.Exists(pending.LocalPath));
            var downloader = manager.GetDocumentDownloader(pending);
            Run(downloader, downloader.AsynMultiPartDownload);
            Assert.Equal(File.ReadAllBytes(unfinished.LocalPath), File.ReadAllBytes(pending.LocalPath));
            Assert.Equal(3, Parts("GET", listed.FileId));
            Assert.Empty(manager.GetAllUndownloadFile(_user.UserId));
        }
    }
}
