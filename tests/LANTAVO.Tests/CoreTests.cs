/*
 * Tests the per-user config services, the service-language manager, the time-zone JSON converter,
 * the type-checking JSON serializer and session persistence. All of them work against a temporary
 * profile folder. The constructor points the static ApplicationParameter.ProfilePath at a fresh
 * folder and signs in as "u1". Dispose clears the session, puts the old path back and deletes the
 * folder, so no test sees another's files. Converter tests open the memory-mapped session, write a
 * UserSession with the wanted time zone, and then deserialize under it.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using LANTAVO.Common;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Communication.SharedMemory;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Configuration.ServiceLanguage;
using LANTAVO.Desktop.Core.Serializer;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.Domain.Model;
using RestSharp;
using Xunit;

namespace LANTAVO.Tests
{
    /// <summary>
    /// Config files go under a temporary ApplicationParameter.ProfilePath (the Documents\Zentelix\SCP root);
    /// the signed-in user is "u1".
    /// </summary>
    public class CoreTests : IDisposable
    {
        /// <summary>
        /// A GUID per instance; xUnit builds a new instance for each test, so every test gets its
        /// own folder.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "CoreTests_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Captured before the constructor overwrites the static path, so Dispose can restore it.
        /// </summary>
        private readonly string _savedProfilePath = ApplicationParameter.ProfilePath;
        private readonly ApplicationContext _context = BackendFixture.EnsureApplicationContext();

        public CoreTests()
        {
            ApplicationParameter.ProfilePath = _root;
            // The user id picks the subfolder, so "u1" writes to Config/u1 under the root.
            _context.UserId = "u1";
        }

        public void Dispose()
        {
            // The session is cleared before the path is restored, while the test's profile is
            // still in place.
            _context.ClearSession();
            ApplicationParameter.ProfilePath = _savedProfilePath;
            // The folder only exists if a test wrote something.
            if (Directory.Exists(_root))
                Directory.Delete(_root, true);
        }

        [Fact]
        public void ShellConfigService_DefaultsWhenMissing_SavesUnderTheUser_AndReloads()
        {
            // No file exists yet, so Read returns the defaults asserted below.
            var config = new ShellConfigService().Read();
            Assert.Equal(34865, config.CommunicationPort);
            Assert.Equal(34866, config.IssuePort);
            Assert.True(config.IsAutoStart);
            Assert.Equal(@"C:\ZentelixDownload", config.DownloadPath);

            config.UserName = "alice";
            config.CommunicationPort = 40000;
            config.IsAutoStart = false;
            // Write also records the current user as last login, which is checked below.
            new ShellConfigService().Write(config);

            // Layout: root, then Config, then the user id, then the file name.
            Assert.True(File.Exists(Path.Combine(_root, "Config", "u1", "SCP.desktop.shell.xml")));
            Assert.Equal("u1", new LastLoginConfigService().Read().LastLoginUserId);
            var reloaded = new ShellConfigService().Read();
            Assert.Equal("alice", reloaded.UserName);
            Assert.Equal(40000, reloaded.CommunicationPort);
            Assert.False(reloaded.IsAutoStart);
        }

        [Fact]
        public void ShellConfigService_ANewUsersFirstSave_GoesToTheirFolder_AndLeavesThePreviousUsersFile()
        {
            var first = new ShellConfigService().Read();
            first.UserName = "alice";
            new ShellConfigService().Write(first);

            // Switching the user moves reads and writes to Config/u2. u2 has no file yet, so its
            // Read starts from defaults.
            _context.UserId = "u2";
            var second = new ShellConfigService().Read();
            second.UserName = "bob";
            new ShellConfigService().Write(second);

            Assert.Equal("u2", new LastLoginConfigService().Read().LastLoginUserId);
            Assert.Equal("bob", new ShellConfigService().Read().UserName);
            // u1's file still holds "alice", so u2's first save left it untouched.
            Assert.Contains("alice", File.ReadAllText(Path.Combine(_root, "Config", "u1", "SCP.desktop.shell.xml")));
        }

        [Fact]
        public void ServiceLanguageManager_UpdateAfterAUserChange_KeepsTheNewUsersSettings()
        {
            // Fresh random ids keep the singleton manager and any earlier files from matching
            // these users.
            string a = "sa-" + Guid.NewGuid().ToString("N"), b = "sb-" + Guid.NewGuid().ToString("N");
            _context.UserId = b;
            // b's settings are written straight to b's file before the manager handles another
            // user.
            new ServiceLanguageConfigService().Write(new ServiceLanguageConfig
            {
                ServiceLanguageInfoList = { new ServiceLanguageInfo { ServiceRegion = "TW", SelectedProductLanguageList = { new SelectedProductLanguageInfo { ProductCode = "P2", Language = "en-US" } } } }
            });
            _context.UserId = a;
            // Updates a's settings while the manager serves a.
            ServiceLanguageManager.Instance.UpdateConfig("TW", "P1", "zh-TW");

            _context.UserId = b;
            // The manager must reload b's file here. Otherwise b would get a's P1 entry and lose
            // its own P2.
            ServiceLanguageManager.Instance.UpdateConfig("TW", "P3", "ja-JP");

            Assert.Equal("en-US", ServiceLanguageManager.Instance.GetServiceLanguage("TW", "P2", true));
            // An empty string means b's config has no P1 entry.
            Assert.Equal("", ServiceLanguageManager.Instance.GetServiceLanguage("TW", "P1", true));
        }

        private class Dated
        {
            /// <summary>
            /// The converter is applied to both a string and a DateTime property, so both paths are
            /// covered.
            /// </summary>
            [Newtonsoft.Json.JsonConverter(typeof(TimeZoneTransferConverter))]
            public string Note { get; set; }

            [Newtonsoft.Json.JsonConverter(typeof(TimeZoneTransferConverter))]
            public DateTime When { get; set; }
        }

        [Fact]
        public void TimeZoneTransferConverter_NullStringAndEmptyDate_ReadAsNullAndMinValue()
        {
            // A client east of the server's time zone.
            using (MappedFileServer.CreateMappedFile(UserSession.SessionKey))
            {
                // A session at +09:00 is written into the mapped file the converter reads the
                // client zone from.
                BackendFixture.WriteSession(new UserSession { TimeZone = TimeZoneInfo.CreateCustomTimeZone("east", TimeSpan.FromHours(9), "east", "east") });
                // A null string stays null. An empty date string reads as DateTime.MinValue and
                // does not throw.
                var read = Newtonsoft.Json.JsonConvert.DeserializeObject<Dated>("{\"Note\":null,\"When\":\"\"}");

                Assert.Null(read.Note);
                Assert.Equal(DateTime.MinValue, read.When);
            }
        }

        [Fact]
        public void TimeZoneTransferConverter_ClientInDaylightSaving_ReadsAtTheSummerOffset()
        {
            // A client at +01:00 whose daylight saving (+1 hour) is in force all year, so now too.
            var rule = TimeZoneInfo.AdjustmentRule.CreateAdjustmentRule(DateTime.MinValue.Date, DateTime.MaxValue.Date, TimeSpan.FromHours(1),
                TimeZoneInfo.TransitionTime.CreateFixedDateRule(new DateTime(1, 1, 1, 0, 0, 0), 1, 1),
                TimeZoneInfo.TransitionTime.CreateFixedDateRule(new DateTime(1, 1, 1, 23, 59, 59, 999), 12, 31));
            // Base offset +1. The rule adds one hour for the whole year, so the zone is at +2 now.
            var zone = TimeZoneInfo.CreateCustomTimeZone("summer", TimeSpan.FromHours(1), "summer", "winter", "summer", new[] { rule });
            using (MappedFileServer.CreateMappedFile(UserSession.SessionKey))
            {
                BackendFixture.WriteSession(new UserSession { TimeZone = zone });
                var read = Newtonsoft.Json.JsonConvert.DeserializeObject<Dated>("{\"When\":\"2020-01-15 10:00:00\"}");

                // The reading shifts 10:00 to 04:00. Because it uses the +2 summer offset, the +1
                // standard offset would have given 03:00.
                Assert.Equal(new DateTime(2020, 1, 15, 4, 0, 0), read.When);
            }
        }

        [Fact]
        public void ContactInfoConfigService_KeepsEachUsersFile_AndMovesTheOldNamedFileIntoPlace()
        {
            // No file for u2, so defaults come back: ChatTransmission "0" and a single contact.
            var defaults = new ContactInfoConfigService("u2").Read();
            Assert.Equal("0", defaults.ChatTransmission);
            Assert.Single(defaults.ContactInfos);

            defaults.ChatTransmission = "1";
            defaults.ContactInfos[0].ContactName = "Bob";
            new ContactInfoConfigService("u2").Write(defaults);
            var reloaded = new ContactInfoConfigService("u2").Read();
            Assert.Equal("1", reloaded.ChatTransmission);
            Assert.Equal("Bob", reloaded.ContactInfos[0].ContactName);
            // u3 reads its own defaults, unaffected by u2's save.
            Assert.Equal("0", new ContactInfoConfigService("u3").Read().ChatTransmission);

            // Files of the old layout were named Config\contactInfo.<userId>.xml.
            var oldFile = Path.Combine(_root, "Config", "contactInfo.u4.xml");
            // A minimal document in the old layout carrying only ChatTransmission.
            File.WriteAllText(oldFile, "<ExcuteRecords><ChatTransmission>2</ChatTransmission></ExcuteRecords>");
            Assert.Equal("2", new ContactInfoConfigService("u4").Read().ChatTransmission);
            // The old file is moved to Config/u4/contactInfo.xml on read, not copied.
            Assert.False(File.Exists(oldFile));
            Assert.True(File.Exists(Path.Combine(_root, "Config", "u4", "contactInfo.xml")));

            // Text that is not XML makes Read fall back to defaults instead of throwing.
            File.WriteAllText(Path.Combine(_root, "Config", "u4", "contactInfo.xml"), "not xml");
            Assert.Equal("0", new ContactInfoConfigService("u4").Read().ChatTransmission);
        }

        [Fact]
        public void ZentelixJsonSerializer_WithDerivedTypes_ReadsBackTheSuitesTypes_AndRefusesAnyOtherNamedType()
        {
            var serializer = ZentelixJsonSerializer.CreateInstance(true);
            var info = new ServiceLanguageInfo { ServiceRegion = "CN" };
            info.SelectedProductLanguageList.Add(new SelectedProductLanguageInfo { ProductCode = "P1", Language = "zh-CN" });

            // Deserializing as object returns the concrete ServiceLanguageInfo from the type name
            // in the JSON.
            var read = Assert.IsType<ServiceLanguageInfo>(serializer.Deserialize<object>(new RestResponse { Content = serializer.Serialize(info) }));
            Assert.Equal("zh-CN", Assert.Single(read.SelectedProductLanguageList).Language);

            // A $type outside the types this serializer accepts ends in a SerializationException.
            Assert.Throws<SerializationException>(() => serializer.Deserialize<object>(new RestResponse { Content = "{\"$type\":\"System.Version, mscorlib\"}" }));
        }

        [Fact]
        public void PersistUserSession_IsReadBackByUserSessionCurrent()
        {
            _context.AccessToken = "token-1";
            _context.Language = "zh-TW";
            _context.ServiceRegion = "TW";
            _context.Eid = 7;
            _context.UserBasicInfo = new UserBasicInfo { UserName = "alice", NickName = "Al", Mail = "a@example.org" };
            // Customer info supplies the ServiceCode and IsOutOfDate that the session exposes.
            _context.CustomerBasicInfo = new CustomerBasicInfo { CustomerServiceCode = "S100", IsOutOfDate = true };
            // The shell holds the named map open for its child programs (under Mono the map is seen
            // within this process only).
            _context.MemoryMappedFile = MappedFileServer.CreateMappedFile("scp_session");
            try
            {
                _context.PersistUserSession();

                var session = UserSession.Current;
                Assert.Equal("u1", session.UserId);
                Assert.Equal("u1", session.LastLoginUserId);
                Assert.Equal("token-1", session.AccessToken);
                Assert.Equal("zh-TW", session.Language);
                // IsTWArea follows from ServiceRegion "TW".
                Assert.True(session.IsTWArea);
                Assert.Equal(7, session.Eid);
                Assert.Equal("Al", session.UserNickName);
                Assert.Equal("a@example.org", session.UserMail);
                Assert.Equal("S100", session.ServiceCode);
                Assert.True(session.IsOutOfDate);
                Assert.Equal("S100", session.CustomerBasicInfo.CustomerServiceCode);
            }
            finally
            {
                // The map is released and its field cleared so it does not outlive this test.
                _context.MemoryMappedFile.Dispose();
                _context.MemoryMappedFile = null;
            }
        }
    }
}
