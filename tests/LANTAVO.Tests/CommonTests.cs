/*
 * Tests for the shared Common helpers: command-line parsing, the HKLM-driven proxy setting, the
 * manifest-driven file check and repair, MD5 hashing under concurrency, Base64, encoding lookup,
 * time-zone conversion and reading a service's image path from the registry. The proxy tests write
 * HKLM values and then call SetGlobalProxy, which reads them and replaces the process-wide
 * WebRequest.DefaultWebProxy. So each of them restores the earlier proxy and deletes the values in
 * finally. With assembly parallelization disabled, these writes never overlap the backend
 * fixture's own proxy setting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using LANTAVO.Common;
using LANTAVO.Common.Command;
using LANTAVO.Common.Model;
using Microsoft.Win32;
using SCP.Encryption;
using Xunit;
using Zentelix.Mars.AutoUpdate;

namespace LANTAVO.Tests
{
    public class CommonTests
    {
        [Fact]
        public void CommandLine_ParsesPairsFlagsAndParams_AndRefusesADuplicateKey()
        {
            // Traced: "-s ERP" is a pair, "/m=Issue" splits at '=', "--ignoreUpdate" is followed
            // by a key and so becomes the flag "true", "extra" follows a completed pair and lands
            // in Params, and "-last" ends the line, so it is a flag too.
            var args = CommandLine.Parse(new[] { "-s", "ERP", "/m=Issue", "--ignoreUpdate", "-u", "42", "extra", "-last" });

            Assert.Equal("ERP", args.ArgPairs["s"]);
            Assert.Equal("Issue", args.ArgPairs["m"]);
            Assert.Equal("true", args.ArgPairs["ignoreUpdate"]);
            Assert.Equal("42", args.ArgPairs["u"]);
            Assert.Equal("true", args.ArgPairs["last"]);
            Assert.Equal(new List<string> { "extra" }, args.Params);

            // A key given twice is refused with ArgumentException; the last value does not win.
            Assert.Throws<ArgumentException>(() => CommandLine.Parse(new[] { "-u", "1", "-u", "2" }));
        }

        /// <summary>
        /// Removes all six proxy values, so a later SetGlobalProxy or registry read sees no setting
        /// left by this class.
        /// </summary>
        private static void DeleteProxySetting()
        {
            foreach (var key in new[] { ProxySetHelper.PROXYTYPE, ProxySetHelper.PROXYIP, ProxySetHelper.PROXYPORT,
                ProxySetHelper.PROXYUSERNAME, ProxySetHelper.PROXYPWD, ProxySetHelper.PROXYDOMAIN })
                RegistryReadWriteHelper.DeleteHKLMCurrentValue(key);
        }

        [Fact]
        public void ProxySetHelper_AppliesTheManualProxyFromTheRegistry_AndDropsAnUnparsableType()
        {
            var saved = WebRequest.DefaultWebProxy;
            try
            {
                RegistryReadWriteHelper.WriteHKLMCurrentValue(ProxySetHelper.PROXYTYPE, "ByManual");
                RegistryReadWriteHelper.WriteHKLMCurrentValue(ProxySetHelper.PROXYIP, "127.0.0.1");
                RegistryReadWriteHelper.WriteHKLMCurrentValue(ProxySetHelper.PROXYPORT, "18080");
                RegistryReadWriteHelper.WriteHKLMCurrentValue(ProxySetHelper.PROXYUSERNAME, "proxyUser");
                // The password is stored DES-encrypted; the credential below must hold the plain
                // text, which shows SetGlobalProxy decrypts it.
                RegistryReadWriteHelper.WriteHKLMCurrentValue(ProxySetHelper.PROXYPWD, DESEncrypt.Encrypt("s3cret"));
                RegistryReadWriteHelper.WriteHKLMCurrentValue(ProxySetHelper.PROXYDOMAIN, "corp");

                ProxySetHelper.SetGlobalProxy();

                var proxy = Assert.IsType<WebProxy>(WebRequest.DefaultWebProxy);
                Assert.Equal(new Uri("http://127.0.0.1:18080/"), proxy.Address);
                var credential = (NetworkCredential)proxy.Credentials;
                Assert.Equal("proxyUser", credential.UserName);
                Assert.Equal("s3cret", credential.Password);
                Assert.Equal("corp", credential.Domain);

                // "Manual" is not a ProxyType name ("ByManual" is), so the type does not parse and
                // DefaultWebProxy ends up null.
                RegistryReadWriteHelper.WriteHKLMCurrentValue(ProxySetHelper.PROXYTYPE, "Manual");
                ProxySetHelper.SetGlobalProxy();
                Assert.Null(WebRequest.DefaultWebProxy);
            }
            finally
            {
                DeleteProxySetting();
                WebRequest.DefaultWebProxy = saved;
            }
        }

        [Fact]
        public void FileHashCheckHelper_KeepsMatchingFiles_RedownloadsChangedOnes_AndDeletesStrays()
        {
            // A GUID folder per run keeps leftovers from an earlier run out of the counts.
            var root = Path.Combine(Path.GetTempPath(), "lantavo-hash-" + Guid.NewGuid().ToString("N"));
            var app = Path.Combine(root, "app");
            var cloud = Path.Combine(root, "cloud");
            Directory.CreateDirectory(app);
            Directory.CreateDirectory(cloud);
            try
            {
                // good.dll matches its manifest hash. changed.dll's hash in the manifest is that
                // of the cloud copy. stray.dll has no manifest entry.
                File.WriteAllText(Path.Combine(app, "good.dll"), "good");
                File.WriteAllText(Path.Combine(app, "changed.dll"), "tampered");
                File.WriteAllText(Path.Combine(app, "stray.dll"), "stray");
                File.WriteAllText(Path.Combine(cloud, "changed.dll"), "original");
                var manifest = new FileManifest
                {
                    Files = new List<FileEntry>
                    {
                        new FileEntry { Path = "good.dll", MD5 = MD5Helper.GetMD5HashFromFile(Path.Combine(app, "good.dll")) },
                        new FileEntry { Path = "changed.dll", MD5 = MD5Helper.GetMD5HashFromFile(Path.Combine(cloud, "changed.dll")) },
                    }
                };
                var manifestPath = Path.Combine(app, "FileManifest.xml");
                File.WriteAllText(manifestPath, XmlHelper.Serialize(manifest));
                // The cloud folder as a file URI with a trailing separator, so a manifest path
                // appended to it names the cloud copy; it is passed for both URL arguments.
                var cloudUrl = new Uri(cloud + Path.DirectorySeparatorChar).AbsoluteUri;

                FileHashCheckResult result;
                Assert.True(FileHashCheckHelper.Check(app, manifestPath, cloudUrl, cloudUrl, null, null, null, null, out result));

                // One file per outcome: good.dll passes, changed.dll is fetched again with the
                // cloud content, stray.dll is deleted. The manifest file itself is kept, though it
                // is not listed in itself.
                Assert.Equal(1, result.PassCount);
                Assert.Equal(1, result.FixedCount);
                Assert.Equal(1, result.DeletedCount);
                Assert.True(result.IsSuccess);
                Assert.Equal("original", File.ReadAllText(Path.Combine(app, "changed.dll")));
                Assert.False(File.Exists(Path.Combine(app, "stray.dll")));
                Assert.True(File.Exists(manifestPath));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void FileHashCheckHelper_KeepsAFileWhoseManifestEntryDiffersOnlyInLetterCase()
        {
            var app = Path.Combine(Path.GetTempPath(), "lantavo-hashcase-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(app);
            try
            {
                File.WriteAllText(Path.Combine(app, "good.dll"), "good");
                var manifest = new FileManifest
                {
                    Files = new List<FileEntry>
                    {
                        new FileEntry { Path = "GOOD.DLL", MD5 = MD5Helper.GetMD5HashFromFile(Path.Combine(app, "good.dll")) },
                    }
                };

                FileHashCheckResult result;
                // CheckCore takes the manifest object directly. "GOOD.DLL" must match good.dll, or
                // the file would be counted as a stray and deleted.
                Assert.True(FileHashCheckHelper.CheckCore(app, manifest, null, null, null, null, out result));

                Assert.Equal(0, result.DeletedCount);
                Assert.True(File.Exists(Path.Combine(app, "good.dll")));
            }
            finally
            {
                Directory.Delete(app, true);
            }
        }

        [Fact]
        public void MD5Helper_GivesTheRightHashesWhenThreadsHashAtTheSameTime()
        {
            // Eight strings of different letters and lengths, so each thread has its own expected
            // hash. The expected values use a fresh MD5 instance per string.
            var texts = Enumerable.Range(0, 8).Select(i => new string((char)('a' + i), 20000 + i)).ToArray();
            var expected = texts.Select(t =>
            {
                using (var md5 = MD5.Create())
                    return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(t)).Select(b => b.ToString("x2")));
            }).ToArray();

            var wrong = 0;
            // Eight threads each hash their string 300 times. A wrong hash and a thrown exception
            // (null hash) are both counted as failures.
            Parallel.For(0, 8, new ParallelOptions { MaxDegreeOfParallelism = 8 }, i =>
            {
                for (var n = 0; n < 300; n++)
                {
                    string hash;
                    try
                    {
                        hash = MD5Helper.GetMD5HashFromString(texts[i]);
                    }
                    catch (Exception)
                    {
                        hash = null;
                    }
                    // The counter is shared by all threads, so it is increased with Interlocked.
                    if (hash != expected[i]) System.Threading.Interlocked.Increment(ref wrong);
                }
            });

            Assert.Equal(0, wrong);
        }

        [Fact]
        public void ProxyHelper_ReturnsFalseForAManualProxyWithAnEmptyIp()
        {
            try
            {
                // ByManual with an empty IP, though a port is set.
                RegistryReadWriteHelper.WriteHKLMCurrentValue(ProxySetHelper.PROXYTYPE, "ByManual");
                RegistryReadWriteHelper.WriteHKLMCurrentValue(ProxySetHelper.PROXYIP, "");
                RegistryReadWriteHelper.WriteHKLMCurrentValue(ProxySetHelper.PROXYPORT, "8080");

                ProxyInfo proxyInfo;
                // The setting is refused as a whole: false, and no partial ProxyInfo.
                Assert.False(ProxyHelper.TryGetProxySetting(out proxyInfo));
                Assert.Null(proxyInfo);
            }
            finally
            {
                DeleteProxySetting();
            }
        }

        [Fact]
        public void ProxySetHelper_ByBrowserAfterNoneOrManual_UsesTheSystemProxyWithTheUsersCredentials()
        {
            var saved = WebRequest.DefaultWebProxy;
            var target = new Uri("http://es-api.cloud-cn.example/");
            try
            {
                // None clears the process proxy entirely.
                RegistryReadWriteHelper.WriteHKLMCurrentValue(ProxySetHelper.PROXYTYPE, "None");
                ProxySetHelper.SetGlobalProxy();
                Assert.Null(WebRequest.DefaultWebProxy);

                RegistryReadWriteHelper.WriteHKLMCurrentValue(ProxySetHelper.PROXYTYPE, "ByBrowser");
                ProxySetHelper.SetGlobalProxy();
                Assert.NotNull(WebRequest.DefaultWebProxy);
                // ByBrowser uses the system proxy and the very DefaultNetworkCredentials instance
                // of the logged-on user.
                Assert.Same(CredentialCache.DefaultNetworkCredentials, WebRequest.DefaultWebProxy.Credentials);

                RegistryReadWriteHelper.WriteHKLMCurrentValue(ProxySetHelper.PROXYTYPE, "ByManual");
                RegistryReadWriteHelper.WriteHKLMCurrentValue(ProxySetHelper.PROXYIP, "127.0.0.1");
                RegistryReadWriteHelper.WriteHKLMCurrentValue(ProxySetHelper.PROXYPORT, "18080");
                ProxySetHelper.SetGlobalProxy();
                Assert.Equal(new Uri("http://127.0.0.1:18080/"), WebRequest.DefaultWebProxy.GetProxy(target));

                RegistryReadWriteHelper.WriteHKLMCurrentValue(ProxySetHelper.PROXYTYPE, "ByBrowser");
                ProxySetHelper.SetGlobalProxy();
                // Switching back to ByBrowser must stop using the manual address set just before.
                Assert.NotEqual(new Uri("http://127.0.0.1:18080/"), WebRequest.DefaultWebProxy.GetProxy(target));
            }
            finally
            {
                DeleteProxySetting();
                WebRequest.DefaultWebProxy = saved;
            }
        }

        [Fact]
        public void Base64Helper_DecodeBase64_GivesTheTextBackForTextThatIsNotBase64()
        {
            // Spaces and '!' make the text invalid Base64, and the text comes back unchanged
            // instead of an exception.
            Assert.Equal("plain text!", Base64Helper.DecodeBase64("plain text!"));
        }

        [Fact]
        public void TextLengthHelper_TryGetEncoding_IsFalseForAnEncodingTheRuntimeLacks()
        {
            Encoding encoding;
            // An encoding name the runtime lacks gives false and a null encoding, not an
            // exception.
            Assert.False(TextLengthHelper.TryGetEncoding(out encoding, "x-no-such-encoding"));
            Assert.Null(encoding);
        }

        [Fact]
        public void TimeZoneHelper_ConvertsAUtcDateTimeAndATextWithAnOffsetByTheirOwnOffset()
        {
            DateTime converted;
            // A Utc-kind value ignores the source offset: 04:00 UTC plus the target offset of one
            // hour gives 05:00.
            Assert.True(TimeZoneHelper.TryTransferCurrentTimeZone(new DateTime(2020, 1, 1, 4, 0, 0, DateTimeKind.Utc), TimeSpan.FromHours(8), TimeSpan.FromHours(1), out converted));
            Assert.Equal(new DateTime(2020, 1, 1, 5, 0, 0), converted);

            // A text with its own offset uses that offset: 12:00 at +03:00 is 09:00 UTC, plus one
            // hour gives 10:00.
            Assert.True(TimeZoneHelper.TryTransferCurrentTimeZone("2020-01-01 12:00:00 +03:00", TimeSpan.FromHours(8), TimeSpan.FromHours(1), out converted));
            Assert.Equal(new DateTime(2020, 1, 1, 10, 0, 0), converted);

            // A text without an offset takes the source offset of +08:00: 12:00 is 04:00 UTC, plus
            // one hour gives 05:00.
            Assert.True(TimeZoneHelper.TryTransferCurrentTimeZone("2020-01-01 12:00:00", TimeSpan.FromHours(8), TimeSpan.FromHours(1), out converted));
            Assert.Equal(new DateTime(2020, 1, 1, 5, 0, 0), converted);
        }

        [Fact]
        public void WindowsServiceHelper_ReadsTheQuotedImagePathOfAnInstalledService()
        {
            const string services = @"SYSTEM\CurrentControlSet\Services";
            // The first missing ancestor of the Services key, if any. Deleting it in finally
            // removes every key this test created; if none was missing, only the service key goes.
            var createdKey = new[] { "SYSTEM", @"SYSTEM\CurrentControlSet", services }
                .FirstOrDefault(k => !RegistryReadWriteHelper.CheckRegistry(Registry.LocalMachine, k));
            // A GUID suffix keeps the key from clashing with a real service.
            var serviceKey = services + @"\LantavoTestSvc" + Guid.NewGuid().ToString("N");
            try
            {
                // A quoted path containing spaces, followed by an argument.
                using (var key = Registry.LocalMachine.CreateSubKey(serviceKey))
                    key.SetValue("ImagePath", "\"C:\\Program Files\\Lantavo Svc\\svc.exe\" -k run");

                string path;
                // The helper gets just the service name, the part after "Services\", and must
                // return the path without quotes or arguments.
                Assert.True(WindowsServiceHelper.TryGetWinServiceExecutePath(serviceKey.Substring(services.Length + 1), out path));
                Assert.Equal(@"C:\Program Files\Lantavo Svc\svc.exe", path);
            }
            finally
            {
                // false keeps the call from throwing if the key is already gone.
                Registry.LocalMachine.DeleteSubKeyTree(createdKey ?? serviceKey, false);
            }
        }
    }
}
