/*
 * Runs the document manager's upload and download paths end to end against the backend fixture's
 * server and record store. Each test instance gets a fresh temp folder, which becomes the profile
 * path, and a config file in the working directory; Dispose removes both and restores the profile
 * path. Test files get seeded random bytes and carry this user's id and a personal source. An
 * uploader comes from TryGetDocumentUploader, and an upload or download is handed to Run with its
 * transfer. Assertions read the server's request log, the store's tables and ListDocument.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using BackendStandIn;
using LANTAVO.Common;
using LANTAVO.Desktop.Document;
using LANTAVO.Desktop.Document.Implement;
using LANTAVO.Desktop.RestfulService.CloudDrive;
using Xunit;
using static LANTAVO.Tests.TestRuns;

namespace LANTAVO.Tests
{
    /// <summary>
    /// 021's transfer engine as the cloud-drive screens drive it, against the stand-in: the
    /// clouddrive record service and the document server whose address it hands out.
    /// </summary>
    [Collection(BackendFixture.Collection)]
    public class DocumentTests : IDisposable
    {
        /// <summary>
        /// The segmented theory case sizes its file from this constant, so two and a half packages
        /// give exactly three segments.
        /// </summary>
        private const int PackageSize = 1024 * 1024;
        private readonly BackendFixture _backend;
        /// <summary>
        /// A new Guid per test instance keeps each test's files and resume records apart; Dispose
        /// deletes the folder recursively.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "DocumentTests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Written into the process's current directory rather than the temp folder, so every test
        /// of the collection writes and deletes the same file; xUnit runs tests of one collection
        /// one at a time.
        /// </summary>
        private readonly string _configPath = Path.Combine(Environment.CurrentDirectory, DocumentConst.ConfigName);
        /// <summary>
        /// ProfilePath is process-wide; the original value is kept here so Dispose can put it back
        /// after the constructor redirects it.
        /// </summary>
        private readonly string _profilePath = ApplicationParameter.ProfilePath;
        private readonly UserRecord _user;
        private readonly DocumentManager _manager;

        public DocumentTests(BackendFixture backend)
        {
            _backend = backend;
            // The fixture and its server outlive each test, so they are reset before this test
            // adds its user and makes requests.
            backend.Server.Reset();
            Directory.CreateDirectory(_folder);
            // The resume records (FileUpload.xml, FileDownload.xml) go under the profile folder.
            ApplicationParameter.ProfilePath = _folder;
            // The manager reads PackageSize and RetryTimes from this appSettings file; the package
            // size comes from the same constant the tests use to size their files.
            File.WriteAllText(_configPath, "<?xml version=\"1.0\"?><configuration><appSettings>"
                + "<add key=\"PackageSize\" value=\"" + PackageSize + "\"/><add key=\"RetryTimes\" value=\"1\"/></appSettings></configuration>");
            _user = backend.Store.AddUser("drive.user", "Pa55word!");
            // The manager is bound to this user's id, a token the store issues for that user, and
            // region "CN".
            _manager = new DocumentManager(_user.UserId, backend.Store.IssueToken(_user), "CN");
        }

        public void Dispose()
        {
            // The process-wide profile path is restored before the folder it pointed to is deleted
            // with everything in it.
            File.Delete(_configPath);
            ApplicationParameter.ProfilePath = _profilePath;
            Directory.Delete(_folder, true);
        }

        private LocalUploaderFile NewFile(string name, int size)
        {
            var bytes = new byte[size];
            // Seeding with the size makes the content depend only on the size, so a file of a
            // given size always has the same bytes.
            new Random(size).NextBytes(bytes);
            var path = Path.Combine(_folder, name);
            File.WriteAllBytes(path, bytes);
            return Local(path);
        }

        private LocalUploaderFile Local(string path)
        {
            // FromUserId and FileSource are set before an uploader is requested, since the manager
            // receives only this object.
            var file = new LocalUploaderFile(path);
            file.CloudFileMetadata.FromUserId = _user.UserId;
            file.CloudFileMetadata.FileSource = FileSource.Personal;
            return file;
        }

        private void Upload(LocalUploaderFile file, bool segmented)
        {
            IDocumentUploader uploader;
            // TryGetDocumentUploader answers false for content already stored (see
            // SameContentAgain), so true confirms this is a new upload.
            Assert.True(_manager.TryGetDocumentUploader(file, out uploader));
            Run(uploader, segmented ? uploader.AsynMultiPartUpload : uploader.AsynUpload);
        }

        [Theory]
        [InlineData(false, 200 * 1024)]
        [InlineData(true, 2 * PackageSize + PackageSize / 2)]
        public void Upload_ListsTheFile_AndDownloadsItBackByteForByte(bool segmented, int size)
        {
            var file = NewFile("report.bin", size);
            Upload(file, segmented);

            var fileId = file.CloudFileMetadata.FileId;
            // Counts POST requests whose path holds "/files/{fileId}/". For 2 621 440 bytes at 1
            // 048 576 per package that is 2.5 packages, giving 3 segments; the whole-file upload
            // sends none.
            var segments = _backend.Server.RequestLog.Count(l => l.StartsWith("POST") && l.Contains("/files/" + fileId + "/"));
            Assert.Equal(segmented ? 3 : 0, segments);
            // The single listed entry must be complete and carry the file id and MD5 the upload
            // left in the local metadata.
            var listed = _manager.ListDocument(_user.UserId, 10, 1).Single();
            Assert.Equal(FileStatus.Complete, listed.Status);
            Assert.Equal(fileId, listed.FileId);
            Assert.Equal(file.CloudFileMetadata.Md5, listed.Md5);

            var record = new FileDownloadRecord { CloudFileId = listed.Id, FileId = listed.FileId, FileName = listed.Name, LocalPath = Path.Combine(_folder, "back.bin"), MD5 = listed.Md5 };
            // The downloader is told the size from the listing's Length, which the next test
            // deliberately overstates.
            record.TransmissionStatus.TotalBytes = listed.Length;
            var downloader = _manager.GetDocumentDownloader(record);
            Run(downloader, downloader.AsynMultiPartDownload);
            // Byte-for-byte comparison of the original and the downloaded file.
            Assert.Equal(File.ReadAllBytes(file.LocalPath), File.ReadAllBytes(record.LocalPath));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void DownloadWhoseRecordedSizeExceedsTheStoredBytes_FailsInsteadOfSpinning(bool segmented)
        {
            var file = NewFile("short.bin", 3000);
            Upload(file, false);
            var listed = _manager.ListDocument(_user.UserId, 10, 1).Single();

            var record = new FileDownloadRecord { CloudFileId = listed.Id, FileId = listed.FileId, FileName = listed.Name, LocalPath = Path.Combine(_folder, "short-back.bin"), MD5 = listed.Md5 };
            // Claims 100 bytes more than the server holds; the test passes only if the transfer
            // raises Failed and Run returns.
            record.TransmissionStatus.TotalBytes = listed.Length + 100;
            var downloader = _manager.GetDocumentDownloader(record);
            var failed = false;
            downloader.Failed += (s, e) => failed = true;
            // The cast to Action gives the conditional operator a type, since two method groups
            // alone have none.
            Run(downloader, segmented ? (Action)downloader.AsynMultiPartDownload : downloader.AsynDownload);
            Assert.True(failed);
        }

        [Fact]
        public void WholeFileDownloadOverAPartialLocalFile_GivesExactlyTheStoredBytes()
        {
            var file = NewFile("whole.bin", 3000);
            Upload(file, false);
            var listed = _manager.ListDocument(_user.UserId, 10, 1).Single();

            var record = new FileDownloadRecord { CloudFileId = listed.Id, FileId = listed.FileId, FileName = listed.Name, LocalPath = Path.Combine(_folder, "whole-back.bin"), MD5 = listed.Md5 };
            record.TransmissionStatus.TotalBytes = listed.Length;
            // Leaves the first 1000 of the 3000 bytes at the target; the whole-file download must
            // replace them so the result is exactly 3000 bytes.
            File.WriteAllBytes(record.LocalPath, File.ReadAllBytes(file.LocalPath).Take(1000).ToArray());
            var downloader = _manager.GetDocumentDownloader(record);
            Run(downloader, downloader.AsynDownload);
            Assert.Equal(File.ReadAllBytes(file.LocalPath), File.ReadAllBytes(record.LocalPath));
        }

        [Fact]
        public void SameContentAgain_IsRegisteredWithoutSendingItsBytes()
        {
            var first = NewFile("first.txt", 3000);
            Upload(first, false);
            var copyPath = Path.Combine(_folder, "copy.txt");
            // Same bytes under a second name.
            File.Copy(first.LocalPath, copyPath);
            var copy = Local(copyPath);

            IDocumentUploader uploader;
            // For content already stored no uploader is given, and the copy's metadata is marked
            // Complete instead.
            Assert.False(_manager.TryGetDocumentUploader(copy, out uploader));
            Assert.Equal(FileStatus.Complete, copy.CloudFileMetadata.Status);
            // UploadFileFast, with null as its first argument, registers the copy without a byte
            // transfer.
            _manager.UploadFileFast(null, copy);

            var listed = _manager.ListDocument(_user.UserId, 10, 1);
            // Two listed names, the copy first.
            Assert.Equal(new[] { "copy.txt", "first.txt" }, listed.Select(f => f.Name));
            Assert.All(listed, f => Assert.Equal(first.CloudFileMetadata.FileId, f.FileId));
            // Both entries share one file id and the docFiles table has one row, so the bytes are
            // stored once.
            Assert.Equal(1, _backend.Store.Table("docFiles").Count);
        }

        [Fact]
        public void UploadCancelledAfterItsFirstSegment_RemovesTheStoredBytesAndTheRecord()
        {
            // One byte past two packages gives three segments, so a cancel after the first leaves
            // work still pending.
            var file = NewFile("cancel.bin", 2 * PackageSize + 1);
            IDocumentUploader uploader;
            Assert.True(_manager.TryGetDocumentUploader(file, out uploader));
            using (var canceled = new ManualResetEventSlim())
            {
                uploader.Canceled += (s, e) => canceled.Set();
                // Cancels on the first progress event seen while Processing; Canceled may be
                // raised on another thread, hence the event wait.
                uploader.ProgressChanged += (s, e) => { if (uploader.ProcessState == ProcessState.Processing) uploader.CancelUpload(); };
                uploader.AsynMultiPartUpload();
                Assert.True(canceled.Wait(60000), "the upload was not cancelled");
            }

            // Cancelling must remove both the stored segments and the listed record.
            Assert.Equal(0, _backend.Store.Table("docFiles").Count);
            Assert.Empty(_manager.ListDocument(_user.UserId, 10, 1));
        }

        [Fact]
        public void UploadPausedAgainAfterAQuickResume_StaysPaused_AndCompletesWhenContinued()
        {
            var file = NewFile("pause.bin", 2 * PackageSize + 1);
            IDocumentUploader uploader;
            Assert.True(_manager.TryGetDocumentUploader(file, out uploader));
            var parts = 0;
            using (var paused = new ManualResetEventSlim())
            {
                // After the first part the user pauses and resumes at once; after the second, pauses again.
                uploader.ProgressChanged += (s, e) =>
                {
                    // The counter is touched only in this handler, once per progress event.
                    parts++;
                    if (parts == 1) { uploader.PauseUpload(); uploader.ContinueUpload(); }
                    else if (parts == 2) { uploader.PauseUpload(); paused.Set(); }
                };
                // The whole pause-resume sequence runs inside Run, so Run also covers the
                // completion after the final ContinueUpload.
                Run(uploader, () =>
                {
                    uploader.AsynMultiPartUpload();
                    Assert.True(paused.Wait(60000), "the upload was not paused");
                    // Half a second for the pause to take effect before the state is checked.
                    Thread.Sleep(500);
                    Assert.Equal(ProcessState.Paused, uploader.ProcessState);
                    uploader.ContinueUpload();
                });
            }

            Assert.Equal(FileStatus.Complete, _manager.ListDocument(_user.UserId, 10, 1).Single().Status);
        }

        [Fact]
        public void LoginRefusedByTheDocumentServer_RaisesGetTokenFailed_AndMarksTheRecordError()
        {
            var file = NewFile("refused.txt", 5000);
            IDocumentUploader uploader;
            Assert.True(_manager.TryGetDocumentUploader(file, out uploader));
            // The document server no longer knows the account the record service hands out.
            var accounts = _backend.Store.Table("docAccounts");
            // Single asserts there was exactly one account, and removing it makes the document
            // server's login fail.
            accounts.Remove(accounts.All().Single());
            var tokenFailures = 0;
            uploader.GetTokenFailed += (s, e) => tokenFailures++;

            // The failure surfaces as an exception from AsynMultiPartUpload itself, not only
            // through an event.
            var error = Assert.ThrowsAny<Exception>(() => uploader.AsynMultiPartUpload());
            Assert.Contains("can't get user Token", error.Message);
            // GetTokenFailed is raised once for the one refused login.
            Assert.Equal(1, tokenFailures);
            // The record stays listed but marked Error, and no bytes reach docFiles.
            Assert.Equal(FileStatus.Error, _manager.ListDocument(_user.UserId, 10, 1).Single().Status);
            Assert.Equal(0, _backend.Store.Table("docFiles").Count);
        }
    }
}
