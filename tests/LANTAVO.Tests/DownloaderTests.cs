/*
 * Drives the downloader against a package published on the test backend's download host, checking
 * resume, connection use and unzipping. Zip builds packages in memory and DownloadArea publishes
 * them, and it can also cut the next served range short. Downloader fetches the package in
 * Step-sized ranges into name.tmp, which is gone and replaced by the final file once it finishes.
 * Extract calls the private static ExtractPackage through reflection. Every test gets its own
 * temporary root, and Dispose restores the host's connection limit, since the ServicePoint is
 * shared by the whole process.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using BackendStandIn.Areas;
using ICSharpCode.SharpZipLib.Zip;
using LANTAVO.Desktop.Client.Downloader;
using Xunit;

namespace LANTAVO.Tests
{
    /// <summary>
    /// 023 downloader: its Downloader fetches the URL it is given from the download-host stand-in
    /// (reached through the proxy setting) in byte ranges, as MainWindow.SetProgress drives it, and
    /// MainWindow's static ExtractPackage unzips the result (no window is created).
    /// </summary>
    [Collection(BackendFixture.Collection)]
    public class DownloaderTests : IDisposable
    {
        private const string Url = "http://download.lantavo.example/downloads/pack.zip";
        private readonly BackendFixture _backend;
        /// <summary>
        /// FindServicePoint with the default proxy returns the process-wide ServicePoint for this
        /// URL, which lets its ConnectionLimit be changed and later restored.
        /// </summary>
        private readonly ServicePoint _host = ServicePointManager.FindServicePoint(new Uri(Url), WebRequest.DefaultWebProxy);
        private readonly int _connectionLimit;
        private readonly string _root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "lantavo-downloader-" + Guid.NewGuid().ToString("N"))).FullName;

        public DownloaderTests(BackendFixture backend)
        {
            _backend = backend;
            backend.Server.Reset();
            // The original limit is saved so that Dispose can put it back after the test lowers
            // it.
            _connectionLimit = _host.ConnectionLimit;
        }

        public void Dispose()
        {
            _host.ConnectionLimit = _connectionLimit;
            Directory.Delete(_root, true);
        }

        private static byte[] Zip(params string[] namesAndTexts)
        {
            var memory = new MemoryStream();
            using (var zip = new ZipOutputStream(memory))
            {
                // Level 0 stores the texts without compression, so the 3000-character entry alone
                // makes the package longer than one 1024-byte step.
                zip.SetLevel(0);
                // Names and texts alternate, so the array is read two at a time; an odd count
                // would throw at i + 1.
                for (int i = 0; i < namesAndTexts.Length; i += 2)
                {
                    zip.PutNextEntry(new ZipEntry(namesAndTexts[i]));
                    var bytes = Encoding.UTF8.GetBytes(namesAndTexts[i + 1]);
                    zip.Write(bytes, 0, bytes.Length);
                }
            }
            // The bytes are read after the using block because disposing the ZipOutputStream
            // writes the zip's closing records. MemoryStream.ToArray still works after the stream
            // is closed.
            return memory.ToArray();
        }

        private static void Extract(string zipFile, string folder)
        {
            var method = typeof(MainWindow).GetMethod("ExtractPackage", BindingFlags.NonPublic | BindingFlags.Static);
            // The reflection wrapper is unwrapped so that Assert.Throws sees the
            // InvalidDataException itself instead of a TargetInvocationException.
            try { method.Invoke(null, new object[] { zipFile, folder }); }
            catch (TargetInvocationException ex) { throw ex.InnerException; }
        }

        [Fact]
        public void InterruptedDownload_ResumesFromItsPartialFileAndUnzips()
        {
            var package = Zip("app/setup.exe", new string('x', 3000), "readme.txt", "hello");
            DownloadArea.Publish(_backend.Store, "pack.zip", package);
            // The next range the host serves stops after 700 bytes, so the first run ends partway
            // through its first 1024-byte step.
            DownloadArea.CutNextRange(_backend.Store, 700);
            var downloads = Path.Combine(_root, "dl");
            Directory.CreateDirectory(downloads);

            // The first run drops in its first range and ends (the process is gone), leaving pack.zip.tmp.
            using (var first = new Downloader(null, Url, downloads) { Step = 1024 })
            {
                // The failure from the cut range is swallowed, because this test only cares about
                // what the run leaves on disk.
                try { first.Download(); }
                catch (Exception) { }
            }
            Assert.Equal(700, new FileInfo(Path.Combine(downloads, "pack.zip.tmp")).Length);
            Assert.False(File.Exists(Path.Combine(downloads, "pack.zip")));

            using (var second = new Downloader(null, Url, downloads) { Step = 1024 })
            {
                // A new Downloader starts from the length of the existing .tmp file, so only the
                // bytes from 700 onward are still requested.
                Assert.Equal(700, second.CurrentSize);
                while (!second.IsFinished) second.Download();
            }
            var file = Path.Combine(downloads, "pack.zip");
            // The resumed file must equal the published package byte for byte, which proves the
            // two parts were joined at the right offset.
            Assert.Equal(package, File.ReadAllBytes(file));
            Assert.False(File.Exists(file + ".tmp"));

            var target = Path.Combine(_root, "install");
            // Extraction keeps the folder structure of the entries, so app/setup.exe lands under
            // target\app.
            Extract(file, target);
            Assert.Equal(new string('x', 3000), File.ReadAllText(Path.Combine(target, "app", "setup.exe")));
            Assert.Equal("hello", File.ReadAllText(Path.Combine(target, "readme.txt")));
        }

        [Fact]
        public void SizeLookups_CloseTheirConnection_SoTheHostsTwoConnectionsAreNotUsedUp()
        {
            var package = Zip("readme.txt", "hello");
            DownloadArea.Publish(_backend.Store, "pack.zip", package);
            _host.ConnectionLimit = 2; // what a desktop program gets by default
            var downloads = Directory.CreateDirectory(Path.Combine(_root, "dl")).FullName;

            // The lookups run on a worker so that one stuck waiting for a free connection cannot
            // hang the test. Three lookups against a limit of two would block if the earlier
            // lookups kept their connections.
            var lookups = Task.Run(() =>
            {
                for (int i = 0; i < 3; i++)
                    using (var dl = new Downloader(null, Url, downloads))
                        Assert.Equal(package.Length, dl.TotalSize);
            });
            Assert.True(lookups.Wait(TimeSpan.FromSeconds(20)), "a size lookup waited for a free connection");
        }

        [Fact]
        public void Unzip_RefusesAnEntryThatEscapesTheFolder()
        {
            var file = Path.Combine(_root, "evil.zip");
            // The entry name climbs one level out of the install folder, which would put the file
            // directly in _root.
            File.WriteAllBytes(file, Zip("../outside.txt", "bad"));
            var target = Path.Combine(_root, "install");

            Assert.Throws<InvalidDataException>(() => Extract(file, target));
            // The refusal happens before the escaping entry is written, so nothing appears beside
            // the target folder.
            Assert.False(File.Exists(Path.Combine(_root, "outside.txt")));
        }
    }
}
