/*
 * Tests for the updater that run against a throwaway update server on disk. Publish writes a
 * product's version and file manifests, with an MD5 for each file, into the served folder.
 * Installed makes a local copy that reports an older or equal version. Each test then drives
 * CustomDownloader and the updater's helpers directly, where UpdateWorker would normally run them.
 * Every instance gets its own GUID-named temp root, which the constructor serves and Dispose
 * deletes.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using BackendStandIn.Areas;
using ICSharpCode.SharpZipLib.Zip;
using LANTAVO.Desktop.Update.V2;
using LANTAVO.Desktop.Update.V2.Command;
using Xunit;
using Zentelix.Mars.AutoUpdate;

namespace LANTAVO.Tests
{
    /// <summary>
    /// 002 updater against the update server stand-in (a file area reached through the proxy
    /// setting at the App.config host). UpdateWorker.Run and InstallWorker.Run read every text
    /// through Application.Current and end by killing their own process, so under Mono the steps
    /// they take are run here one by one through the updater's own classes.
    /// </summary>
    [Collection(BackendFixture.Collection)]
    public class UpdateTests : IDisposable
    {
        /// <summary>
        /// Feeds are this base plus a product name: Url + "scp" reads what Publish writes under
        /// _server/scp.
        /// </summary>
        private const string Url = "http://es-download-cn.example/";
        private readonly BackendFixture _backend;
        /// <summary>
        /// The GUID keeps each test's server, installed, download and backup folders apart from
        /// every other test's.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "lantavo-update-" + Guid.NewGuid().ToString("N"));
        private readonly string _server;

        public UpdateTests(BackendFixture backend)
        {
            _backend = backend;
            // The fixture is shared by the collection, so its server is reset before this test's
            // folder is served.
            backend.Server.Reset();
            _server = Directory.CreateDirectory(Path.Combine(_root, "server")).FullName;
            UpdateServerArea.Serve(backend.Store, _server);
        }

        public void Dispose()
        {
            // Recursive delete removes everything the test created under the root, including zips
            // and moved folders.
            Directory.Delete(_root, true);
        }

        /// <summary>{product}/VersionManifest.xml and {product}/{version}/ with the files and their FileManifest.xml.</summary>
        private void Publish(string product, string version, params string[] pathsAndTexts)
        {
            // Files of one version live in {product}/{version}; the folder is created if it is
            // missing.
            var folder = Directory.CreateDirectory(Path.Combine(_server, product, version)).FullName;
            // Overwritten on each call, so the version of the last Publish for a product is the
            // one the server reports.
            File.WriteAllText(Path.Combine(_server, product, "VersionManifest.xml"), "<VersionManifest><LastVersion>" + version + "</LastVersion></VersionManifest>");
            var entries = new StringBuilder();
            // Arguments come in pairs, path then contents: ("a.exe", "x", "lib/b.dll", "y") makes
            // two files. An odd count throws at i + 1.
            for (int i = 0; i < pathsAndTexts.Length; i += 2)
            {
                var file = Path.Combine(folder, pathsAndTexts[i]);
                // Creates subfolders such as lib for "lib/core.dll".
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, pathsAndTexts[i + 1]);
                // The hash is taken over the bytes as written. BitConverter gives "0A-1B…" and the
                // dashes are removed, giving uppercase hex "0A1B…".
                using (var md5 = MD5.Create())
                    entries.AppendFormat("<File Path=\"{0}\" MD5=\"{1}\" />", pathsAndTexts[i], BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(file))).Replace("-", ""));
            }
            // Only files passed in are listed, so any file added later to the version folder stays
            // out of the manifest.
            File.WriteAllText(Path.Combine(folder, "FileManifest.xml"), "<FileManifest><Files>" + entries + "</Files></FileManifest>");
        }

        /// <summary>An installed folder of the product with its VersionManifest.xml and one file.</summary>
        private string Installed(string name, string version, string file)
        {
            var folder = Directory.CreateDirectory(Path.Combine(_root, name)).FullName;
            File.WriteAllText(Path.Combine(folder, "VersionManifest.xml"), "<VersionManifest><LastVersion>" + version + "</LastVersion></VersionManifest>");
            // Each installed file holds its own version text, so later asserts can tell old
            // contents from new.
            File.WriteAllText(Path.Combine(folder, file), version);
            return folder;
        }

        [Fact]
        public void NewerRuntime_IsDownloadedZippedToBackupsAndSwappedIn()
        {
            Publish("scp", "2.0", "SCP.Desktop.Shell.exe", "shell 2.0", "lib/core.dll", "core 2.0");
            var runtime = Installed("Runtime", "1.0", "old.dll");
            var downloads = Path.Combine(_root, "Downloads", "Runtime");
            var downloader = new CustomDownloader(Url + "scp", runtime, downloads);
            string local, remote;
            // Installed 1.0 against published 2.0 reports an update and returns both versions.
            Assert.True(downloader.CheckForUpdate(out local, out remote));
            Assert.Equal("1.0 2.0", local + " " + remote);
            // Downloads the 2.0 files into the downloads folder, which does not exist until then.
            Assert.True(downloader.Start(new AsyncTaskContext()).HasLastVersionAndDownloaded);

            // UpdateWorker.Run's next steps, in its order: zip the old runtime to Backups, clear it, move the download in (its manifest last).
            var backup = Path.Combine(Directory.CreateDirectory(Path.Combine(_root, "Backups", "Runtime")).FullName, local + "-20240101000000.zip");
            // Recursive zip with an empty filter. Entries are relative to the runtime folder, so
            // old.dll sits at the zip root.
            new FastZip().CreateZip(backup, runtime, true, "");
            IOUtils.DeleteOrMoveDir(runtime, Path.Combine(_root, "OldRuntime"), true);
            // Directory.Move needs the Installers parent to exist and Installers/Runtime to be
            // absent.
            Directory.Move(downloads, Path.Combine(Directory.CreateDirectory(Path.Combine(_root, "Installers")).FullName, "Runtime"));
            IOUtils.MoveDir(Path.Combine(_root, "Installers", "Runtime"), runtime);

            Assert.Equal("core 2.0", File.ReadAllText(Path.Combine(runtime, "lib", "core.dll")));
            Assert.False(File.Exists(Path.Combine(runtime, "old.dll")));
            // A fresh downloader reads the VersionManifest that was moved in, now 2.0, so no
            // update is found.
            Assert.False(new CustomDownloader(Url + "scp", runtime, downloads).CheckForUpdate(out local, out remote));
            using (var zip = new ZipFile(backup))
                Assert.NotNull(zip.GetEntry("old.dll"));
        }

        [Fact]
        public void UnchangedVersion_DownloadsNothing()
        {
            Publish("scp", "2.0", "SCP.Desktop.Shell.exe", "shell 2.0");
            var runtime = Installed("Runtime", "2.0", "SCP.Desktop.Shell.exe");
            var downloads = Path.Combine(_root, "Downloads", "Runtime");
            // Baseline for the shared request log, so only this test's requests are checked.
            var seen = _backend.Server.RequestLog.Count;
            string local, remote;
            var downloader = new CustomDownloader(Url + "scp", runtime, downloads);
            Assert.False(downloader.CheckForUpdate(out local, out remote));
            Assert.False(downloader.Start(new AsyncTaskContext()).HasLastVersionAndDownloaded);
            // Every later request is the version manifest answered 200, so no file manifest or
            // file was fetched.
            Assert.All(_backend.Server.RequestLog.Skip(seen), line => Assert.Contains("/scp/VersionManifest.xml -> 200", line));
            Assert.False(Directory.Exists(downloads));
        }

        [Fact]
        public void DependencyModules_ComeFromTheRuntimeVersionAndUpdateTheirFolders()
        {
            Publish("scp", "2.0", "SCP.Desktop.Shell.exe", "shell 2.0");
            // Written after Publish, so it is served from the 2.0 folder without being listed in
            // its FileManifest.
            File.WriteAllText(Path.Combine(_server, "scp", "2.0", "Dependency.xml"),
                "<Dependency><DependencyModules><DependencyModule><Name>E10</Name></DependencyModule></DependencyModules></Dependency>");
            Publish("E10", "1.1", "MainMenuEx.exe", "menu 1.1");
            // Makes an instance without running any constructor, only so the private method can be
            // invoked on it.
            var worker = FormatterServices.GetUninitializedObject(typeof(UpdateWorker));
            // Private instance method reached by reflection. If it fails, Invoke wraps the error
            // in a TargetInvocationException.
            var dependency = (Dependency)typeof(UpdateWorker).GetMethod("GetDependencyFile", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(worker, new object[] { new CustomDownloader(Url + "scp", _root, _root), Url + "scp/2.0" });
            Assert.Equal("E10", dependency.DependencyModules.Single().Name);

            var downloads = Path.Combine(_root, "Downloads", "E10");
            // Installed E10 is 1.0 and the published one is 1.1, so the module has an update.
            var module = new CustomDownloader(Url + "E10", Installed("E10", "1.0", "MainMenuEx.exe"), downloads);
            string local, remote;
            Assert.True(module.CheckForUpdate(out local, out remote));
            Assert.True(module.Start(new AsyncTaskContext()).HasLastVersionAndDownloaded);
            Assert.Equal("menu 1.1", File.ReadAllText(Path.Combine(downloads, "MainMenuEx.exe")));
        }

        [Fact]
        public void SelfUpdateArguments_StartTheNewCopyInInstallMode()
        {
            // The command line UpdateWorker gives the downloaded updater, as Windows splits it, read as Program.Main reads it.
            var start = Convert.ToBase64String(Encoding.UTF8.GetBytes("-m Issue"));
            // The Base64 text is a bare positional argument, not a --key=value pair.
            var args = new[] { "--install", "true", "--old=" + Path.Combine(_root, "Update"), "--new=" + Path.Combine(_root, "Downloads", "Update"),
                "--backup=" + Path.Combine(_root, "Backups", "Update"), start, "--SIM", "true" };
            var commandArgs = CommandLine.Parse(args);
            // The first positional parameter is stored as "start", as Program.Main does before
            // choosing the mode.
            commandArgs.ArgPairs.Add("start", commandArgs.Params[0]);
            var mode = StartupMode.GetStartMode(commandArgs);

            Assert.Equal(EnumStartupMode.Install, mode.Mode);
            Assert.Equal(Path.Combine(_root, "Downloads", "Update"), mode.AddtionalArgs["new"]);
            Assert.Equal(start, mode.AddtionalArgs["start"]);
            // Only checks that the install worker accepts these arguments when constructed.
            Assert.NotNull(new InstallWorker(mode.AddtionalArgs));
        }

        [Fact]
        public void DeleteDir_RemovesAFolderWithSubfolders()
        {
            var folder = Path.Combine(_root, "Downloads", "E10");
            // Two levels of subfolders with a file, so a non-recursive delete would fail.
            Directory.CreateDirectory(Path.Combine(folder, "lib", "x86"));
            File.WriteAllText(Path.Combine(folder, "lib", "x86", "core.dll"), "core");

            IOUtils.DeleteDir(folder, true);

            Assert.False(Directory.Exists(folder));
        }
    }
}
