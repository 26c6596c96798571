using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using LANTAVO.Common;
using LANTAVO.Common.Command;
using LANTAVO.Common.Model;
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
            var args = CommandLine.Parse(new[] { "-s", "ERP", "/m=Issue", "--ignoreUpdate", "-u", "42", "extra", "-last" });

            Assert.Equal("ERP", args.ArgPairs["s"]);
            Assert.Equal("Issue", args.ArgPairs["m"]);
            Assert.Equal("true", args.ArgPairs["ignoreUpdate"]);
            Assert.Equal("42", args.ArgPairs["u"]);
            Assert.Equal("true", args.ArgPairs["last"]);
            Assert.Equal(new List<string> { "extra" }, args.Params);

            Assert.Throws<ArgumentException>(() => CommandLine.Parse(new[] { "-u", "1", "-u", "2" }));
        }

        [Fact]
        public void ProxySetHelper_AppliesTheManualProxyFromTheRegistry_AndDropsAnUnparsableType()
        {
            var keys = new[] { ProxySetHelper.PROXYTYPE, ProxySetHelper.PROXYIP, ProxySetHelper.PROXYPORT,
                ProxySetHelper.PROXYUSERNAME, ProxySetHelper.PROXYPWD, ProxySetHelper.PROXYDOMAIN };
            var saved = WebRequest.DefaultWebProxy;
            try
            {
                RegistryReadWriteHelper.WriteHKLMCurrentValue(ProxySetHelper.PROXYTYPE, "ByManual");
                RegistryReadWriteHelper.WriteHKLMCurrentValue(ProxySetHelper.PROXYIP, "127.0.0.1");
                RegistryReadWriteHelper.WriteHKLMCurrentValue(ProxySetHelper.PROXYPORT, "18080");
                RegistryReadWriteHelper.WriteHKLMCurrentValue(ProxySetHelper.PROXYUSERNAME, "proxyUser");
                RegistryReadWriteHelper.WriteHKLMCurrentValue(ProxySetHelper.PROXYPWD, DESEncrypt.Encrypt("s3cret"));
                RegistryReadWriteHelper.WriteHKLMCurrentValue(ProxySetHelper.PROXYDOMAIN, "corp");

                ProxySetHelper.SetGlobalProxy();

                var proxy = Assert.IsType<WebProxy>(WebRequest.DefaultWebProxy);
                Assert.Equal(new Uri("http://127.0.0.1:18080/"), proxy.Address);
                var credential = (NetworkCredential)proxy.Credentials;
                Assert.Equal("proxyUser", credential.UserName);
                Assert.Equal("s3cret", credential.Password);
                Assert.Equal("corp", credential.Domain);

                RegistryReadWriteHelper.WriteHKLMCurrentValue(ProxySetHelper.PROXYTYPE, "Manual");
                ProxySetHelper.SetGlobalProxy();
                Assert.Null(WebRequest.DefaultWebProxy);
            }
            finally
            {
                foreach (var key in keys)
                    RegistryReadWriteHelper.DeleteHKLMCurrentValue(key);
                WebRequest.DefaultWebProxy = saved;
            }
        }

        [Fact]
        public void FileHashCheckHelper_KeepsMatchingFiles_RedownloadsChangedOnes_AndDeletesStrays()
        {
            var root = Path.Combine(Path.GetTempPath(), "lantavo-hash-" + Guid.NewGuid().ToString("N"));
            var app = Path.Combine(root, "app");
            var cloud = Path.Combine(root, "cloud");
            Directory.CreateDirectory(app);
            Directory.CreateDirectory(cloud);
            try
            {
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
                var cloudUrl = new Uri(cloud + Path.DirectorySeparatorChar).AbsoluteUri;

                FileHashCheckResult result;
                Assert.True(FileHashCheckHelper.Check(app, manifestPath, cloudUrl, cloudUrl, null, null, null, null, out result));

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
    }
}
