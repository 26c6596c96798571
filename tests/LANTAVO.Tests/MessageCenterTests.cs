using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Text;
using System.Threading;
using BackendStandIn.Areas;
using LANTAVO.Common;
using LANTAVO.Desktop.Core.Communication.SharedMemory;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Desktop.MessageCenter.Entity.Message;
using LANTAVO.Desktop.MessageCenter.Implement;
using LANTAVO.Desktop.Remote;
using LANTAVO.Desktop.RestfulService.Announcement;
using Xunit;

namespace LANTAVO.Tests
{
    /// <summary>
    /// 016: the message centre as the shell joins it (MessageCenterServiceBase), against prosody and the
    /// REST stand-in. The XMPP socket goes through the program's proxy setting: CONNECT to the stand-in,
    /// which tunnels to prosody. Config files go under a temporary ProfilePath.
    /// </summary>
    [Collection(BackendFixture.Collection)]
    public class MessageCenterTests : IClassFixture<XmppFixture>, IDisposable
    {
        /// <summary>
        /// Name of the shared-memory session that every centre is constructed with; the mapped file
        /// is created under it for the lifetime of the test instance.
        /// </summary>
        private const string SessionKey = "scp_session";
        private readonly BackendFixture _backend;
        private readonly XmppFixture _xmpp;
        /// <summary>
        /// A new Guid per test instance, so config files written by one test are never read by
        /// another; Dispose deletes the folder recursively.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "MessageCenterTests_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Captured before the constructor overwrites the global ProfilePath, so that Dispose can
        /// put it back.
        /// </summary>
        private readonly string _savedProfilePath = ApplicationParameter.ProfilePath;
        private readonly MemoryMappedFile _session = MappedFileServer.CreateMappedFile(SessionKey);
        /// <summary>
        /// Eight hex characters from a new Guid, appended to every chat user name so that each test
        /// uses accounts the XMPP server has not seen before.
        /// </summary>
        private readonly string _id = Guid.NewGuid().ToString("N").Substring(0, 8);
        /// <summary>
        /// Holds every centre Centre made, including ones a test has already disconnected; Dispose
        /// waits for at least as many logout records as this bag holds.
        /// </summary>
        private readonly ConcurrentBag<MessageCenterServiceBase> _centres = new ConcurrentBag<MessageCenterServiceBase>();

        public MessageCenterTests(BackendFixture backend, XmppFixture xmpp)
        {
            _backend = backend;
            _xmpp = xmpp;
            // Set before any centre or config service runs, so that ShellConfigService and
            // OpenfireConnectionConfigService read and write under the temporary folder.
            ApplicationParameter.ProfilePath = _root;
            backend.Server.Reset();
            // A proxy CONNECT to host:port is handed, with the client's stream, to the fixture's
            // Tunnel; the key must match the host and port that UseChatServer stores.
            backend.Server.RegisterTunnel(xmpp.Host + ":" + xmpp.Port, t => xmpp.Tunnel(t.Stream));
        }

        public void Dispose()
        {
            // DisConnect is called on every centre, even one that a test has already disconnected.
            foreach (var centre in _centres) centre.DisConnect();
            // The logout records are posted after DisConnect returns: wait for them here, so that they
            // do not land in the next test's store.
            var until = DateTime.Now.AddSeconds(5);
            while (Table("chatConnectLogs").All().Count(r => (string)r["kind"] == "logout") < _centres.Count && DateTime.Now < until) Thread.Sleep(50);
            _session.Dispose();
            ApplicationParameter.ProfilePath = _savedProfilePath;
            // The recursive delete also removes the config and data files the centres wrote.
            if (Directory.Exists(_root)) Directory.Delete(_root, true);
        }

        private void UseChatServer(int port, int subPort)
        {
            OpenfireArea.UseChatServer(_backend.Store, _xmpp.Host, XmppFixture.Domain, port, subPort, (user, password) => _xmpp.CreateUser(user, password));
        }

        /// <summary>A message centre for user on device, connected as SubscribeManager connects it, once online; online events counted.</summary>
        private MessageCenterServiceBase Centre(string user, string device, out Func<int> onlineCount)
        {
            var centre = new MessageCenterServiceBase(SessionKey);
            _centres.Add(centre);
            int online = 0;
            // Interlocked because StatusOnLine can be raised off the test thread; a second
            // increment means the centre reconnected, which the reconnection tests wait for
            // through onlineCount.
            centre.StatusOnLine += (s, e) => Interlocked.Increment(ref online);
            onlineCount = () => online;
            // The ChatLogInfo's UserId and IsCustomer come back as the userId and isCustomer
            // columns of the chatConnectLogs records.
            Assert.True(centre.Connect(new UserSession { UserId = user, UserName = user }, device, 5, new ChatLogInfo { UserId = user, IsCustomer = true }));
            // A true result from Connect is not enough: callers receive the centre only after its
            // first StatusOnLine event.
            WaitFor(() => online == 1);
            return centre;
        }

        private static void WaitFor(Func<bool> condition, int seconds = 20)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                // Fails inside the loop rather than returning, so a condition that never holds
                // fails the test with "timed out" instead of hanging it.
                Assert.True(DateTime.Now < until, "timed out");
                Thread.Sleep(50);
            }
        }

        private BackendStandIn.RecordTable Table(string name) { return _backend.Store.Table(name); }

        [Fact]
        public void Connect_RegistersTheChatAccount_GoesOnline_AndRecordsLoginAndLogout()
        {
            UseChatServer(_xmpp.Port, _xmpp.Port);
            var user = "mc-a-" + _id;
            var centre = Centre(user, "dev1", out _);

            Assert.True(centre.IsOnline);
            Assert.NotNull(Table("openfireAccounts").Find(user, "username"));
            // Registering the chat account also sets IsRegisterOf in the shell config file under
            // the temporary ProfilePath.
            Assert.True(new ShellConfigService().Read().IsRegisterOf);
            WaitFor(() => Table("chatConnectLogs").Find("login", "kind") != null);

            centre.DisConnect();
            WaitFor(() => Table("chatConnectLogs").Find("logout", "kind") != null);
            Assert.False(centre.IsOnline);
            // The customer flag is stored as the string "True", taken from IsCustomer = true in
            // Centre.
            Assert.All(Table("chatConnectLogs").All(), r => Assert.Equal(new[] { user, "dev1", "True" }, new[] { (string)r["userId"], (string)r["resourceKey"], (string)r["isCustomer"] }));
        }

        [Fact]
        public void IncomingMessages_AreRoutedBySubject_ToTheirHandlersAndEvents()
        {
            UseChatServer(_xmpp.Port, _xmpp.Port);
            string user = "mc-b-" + _id, peer = "mc-p-" + _id;
            _xmpp.CreateUser(peer);
            var centre = Centre(user, "devB", out _);
            // The peer gets its own centre and acts as the sender; its XMPP account was created
            // just above.
            var sender = Centre(peer, "devP", out _);

            // Handlers may run off the test thread; the queue keeps arrival order, which the
            // assertions below compare.
            var seen = new ConcurrentQueue<Tuple<string, MessageDisplayedEventArgs>>();
            centre.MessageDisplayed += (s, e) => seen.Enqueue(Tuple.Create("MessageDisplayed", e));
            centre.AnnouncementMessageDisplayed += (s, e) => seen.Enqueue(Tuple.Create("AnnouncementMessageDisplayed", e));
            centre.IssuePushMessageDisplayed += (s, e) => seen.Enqueue(Tuple.Create("IssuePushMessageDisplayed", e));
            centre.ReceiptMessageDisplayed += (s, e) => seen.Enqueue(Tuple.Create("ReceiptMessageDisplayed", e));

            var to = user + "@" + XmppFixture.Domain + "/devB";
            var from = peer + "@" + XmppFixture.Domain + "/devP";
            MessageBase[] messages =
            {
                new MessageBase("s1") { Content = "hello" },
                new ImageMessage("s1") { FileName = "a.png" },
                new AnnouncementMessage("s1") { AnnId = 42, AnnMessageType = AnnMessageType.System },
                new IssuePushMessage("s1") { issuePushType = "issueEvaluation", CrmId = "CRM-1" },
                new DocMessage("s1") { DocMessageType = DocMessageType.Upload, FileName = "b.txt" }
            };
            // Paired with messages by index: the i-th message is sent under the i-th type, which
            // becomes its subject.
            ESMessageType[] types = { ESMessageType.Chat, ESMessageType.Image, ESMessageType.Announcement, ESMessageType.IssuePush, ESMessageType.Document };
            for (int i = 0; i < messages.Length; i++)
            {
                messages[i].FromUserJid = from;
                messages[i].ToUserJid = to;
                Assert.True(sender.SendMessage(messages[i], types[i], RequestType.None));
            }
            // Waits for all five events; the order check below relies on delivery in send order
            // over the one connection.
            WaitFor(() => seen.Count == messages.Length);

            var got = seen.ToArray();
            // Chat and Image both surface as MessageDisplayed, while a Document message surfaces
            // as ReceiptMessageDisplayed.
            Assert.Equal(new[] { "MessageDisplayed", "MessageDisplayed", "AnnouncementMessageDisplayed", "IssuePushMessageDisplayed", "ReceiptMessageDisplayed" }, got.Select(g => g.Item1));
            Assert.Equal(types, got.Select(g => g.Item2.ESMessageType).ToArray());
            Assert.Equal(messages.Select(m => m.MessageId), got.Select(g => g.Item2.Message.MessageId));
            Assert.Equal(peer, got[0].Item2.Message.FromUserId);
            Assert.Equal("hello", got[0].Item2.Message.Content);
            // The received chat message asks for a receipt, although IsNeedReceipt was not set
            // when it was built.
            Assert.True(got[0].Item2.Message.IsNeedReceipt);
            Assert.Equal("a.png", ((ImageMessage)got[1].Item2.Message).FileName);
            Assert.Equal(42, ((AnnouncementMessage)got[2].Item2.Message).AnnId);
            Assert.Equal("CRM-1", ((IssuePushMessage)got[3].Item2.Message).CrmId);
            Assert.Equal(DocMessageType.Upload, ((DocMessage)got[4].Item2.Message).DocMessageType);
        }

        [Fact]
        public void RemoteControlRequest_ReachesTheRemoteHandler_AndTheRefusalIsSentBackToThePeer()
        {
            // Outside the CN area the remote engine is VNC (029), made but not started here.
            BackendFixture.WriteSession(new UserSession { ServiceRegion = "TW" });
            UseChatServer(_xmpp.Port, _xmpp.Port);
            string user = "mc-r-" + _id, peer = "mc-q-" + _id;
            _xmpp.CreateUser(peer);
            var centre = Centre(user, "devR", out _);
            var master = Centre(peer, "devQ", out _);

            ConfirmRequestEventArgs asked = null;
            // Setting Confirmed to false refuses the request; the centre then sends a
            // RequestRefused message back, which reaches the master as ReceiptMessageDisplayed.
            centre.RemoteConfirmRequest += (s, e) => { asked = e; e.Confirmed = false; };
            var replies = new ConcurrentQueue<RemoteMessage>();
            master.ReceiptMessageDisplayed += (s, e) => replies.Enqueue((RemoteMessage)e.Message);
            try
            {
                Assert.True(master.SendMessage(new RemoteMessage("s2")
                {
                    RemoteCommand = RemoteCommand.ControlRequest,
                    RsessionId = "rs-1",
                    Content = "May I help?",
                    FromUserJid = peer + "@" + XmppFixture.Domain + "/devQ",
                    ToUserJid = user + "@" + XmppFixture.Domain + "/devR"
                }, ESMessageType.Remote, RequestType.None));
                WaitFor(() => replies.Count == 1);
            }
            finally
            {
                // The remotes made for both users are removed from the single RemoteServiceManager
                // instance even if the wait fails, so none carries over into another test.
                RemoteServiceManager.GetInstance().RemoveRemote(user);
                RemoteServiceManager.GetInstance().RemoveRemote(peer);
            }

            Assert.Equal(peer, asked.ToUserId);
            Assert.Equal("May I help?", asked.Message);
            RemoteMessage reply;
            replies.TryDequeue(out reply);
            Assert.Equal(RemoteCommand.RequestRefused, reply.RemoteCommand);
            // The reply keeps the request's session id, carries the display code "RefuseRemote1",
            // and comes from the refusing user.
            Assert.Equal(new[] { "rs-1", "RefuseRemote1", user }, new[] { reply.RsessionId, reply.DisplayMessageCode, reply.FromUserId });
        }

        [Fact]
        public void AudioDisconnectFromThePeer_IsShown_AndNotSentBack()
        {
            UseChatServer(_xmpp.Port, _xmpp.Port);
            string user = "mc-v-" + _id, peer = "mc-w-" + _id;
            _xmpp.CreateUser(peer);
            var centre = Centre(user, "devV", out _);
            var master = Centre(peer, "devW", out _);
            // shown counts displays on the receiver; echoed counts anything that comes back to the
            // sender.
            int shown = 0, echoed = 0;
            centre.ReceiptMessageDisplayed += (s, e) => Interlocked.Increment(ref shown);
            master.ReceiptMessageDisplayed += (s, e) => Interlocked.Increment(ref echoed);

            Assert.True(master.SendMessage(new AudioMessage("s3")
            {
                AudioMessageType = AudioMessageType.RequestDisconnect,
                RoomId = "room-1",
                FromUserJid = peer + "@" + XmppFixture.Domain + "/devW",
                ToUserJid = user + "@" + XmppFixture.Domain + "/devV"
            }, ESMessageType.Audio, RequestType.None));
            WaitFor(() => shown > 0);
            // Gives any echo or repeated display two seconds to arrive before both counts are
            // checked.
            Thread.Sleep(2000);

            Assert.Equal(1, shown);
            Assert.Equal(0, echoed);
            // Both logouts are recorded before the next test starts.
            centre.DisConnect();
            master.DisConnect();
            // Waits for exactly these two logouts, so Dispose's wait is met at once.
            WaitFor(() => Table("chatConnectLogs").All().Count(r => (string)r["kind"] == "logout") == 2);
        }

        [Fact]
        public void ServerDroppingTheConnection_IsReconnected_SwitchingToTheSubPortUntilOneWorks_AndKeepingIt()
        {
            // The main port's server opens the stream and drops the connection; prosody listens on the sub port.
            int mainPort = _xmpp.Port + 1, dropped = 0;
            _backend.Server.RegisterTunnel(_xmpp.Host + ":" + mainPort, t =>
            {
                // Each connection to the main port is counted, then the client's opening is read
                // and answered with a stream header before the handler returns.
                Interlocked.Increment(ref dropped);
                t.Stream.Read(new byte[4096], 0, 4096);
                var header = Encoding.UTF8.GetBytes("<?xml version='1.0'?><stream:stream xmlns='jabber:client' xmlns:stream='http://etherx.jabber.org/streams' id='dropped' version='1.0'>");
                t.Stream.Write(header, 0, header.Length);
            });
            UseChatServer(mainPort, _xmpp.Port);
            var user = "mc-c-" + _id;
            Func<int> online;
            var centre = Centre(user, "devC", out online);

            // The centre connected to the main port three times before it came online through the
            // sub port.
            Assert.Equal(3, dropped);
            // StatusOnLine is raised before the login handler saves the port that worked.
            WaitFor(() => new OpenfireConnectionConfigService().Read().IsUseSubport != null);
            // After success on the sub port, the saved connection config records that the sub port
            // is in use.
            Assert.True(new OpenfireConnectionConfigService().Read().IsUseSubport);

            // Kick ends the session from the server side; a second online event shows the
            // reconnection, and dropped staying at 3 shows it went straight to the sub port.
            _xmpp.Kick(user);
            WaitFor(() => online() == 2);
            Assert.True(centre.IsOnline);
            Assert.Equal(3, dropped);
        }

        [Fact]
        public void ChatMessageSayingConflict_LeavesTheReconnectionOn()
        {
            UseChatServer(_xmpp.Port, _xmpp.Port);
            string user = "mc-e-" + _id, peer = "mc-f-" + _id;
            _xmpp.CreateUser(peer);
            Func<int> online;
            var centre = Centre(user, "devE", out online);
            var sender = Centre(peer, "devF", out _);
            int shown = 0;
            centre.MessageDisplayed += (s, e) => Interlocked.Increment(ref shown);

            // The chat body contains the word "conflict"; after it is shown, the centre must still
            // reconnect when kicked.
            Assert.True(sender.SendMessage(new MessageBase("s5")
            {
                Content = "No conflict with Friday's meeting",
                FromUserJid = peer + "@" + XmppFixture.Domain + "/devF",
                ToUserJid = user + "@" + XmppFixture.Domain + "/devE"
            }, ESMessageType.Chat, RequestType.None));
            WaitFor(() => shown == 1);

            _xmpp.Kick(user);
            WaitFor(() => online() == 2);
            Assert.True(centre.IsOnline);
        }

        [Fact]
        public void MessageWhoseSubjectIsANumberNamingNoType_IsDroppedWithoutAnError()
        {
            UseChatServer(_xmpp.Port, _xmpp.Port);
            string user = "mc-i-" + _id, peer = "mc-j-" + _id;
            _xmpp.CreateUser(peer);
            var centre = Centre(user, "devI", out _);
            var sender = Centre(peer, "devJ", out _);
            int shown = 0;
            centre.MessageDisplayed += (s, e) => Interlocked.Increment(ref shown);
            // Trace output is captured so the warning text can be looked for after the messages
            // are handled.
            var log = new StringWriter();
            var listener = new System.Diagnostics.TextWriterTraceListener(log);
            System.Diagnostics.Trace.Listeners.Add(listener);
            try
            {
                // 42 is cast to ESMessageType; a Chat message follows it, so waiting for the
                // chat's display also lets the earlier message be handled, given in-order
                // delivery.
                foreach (var type in new[] { (ESMessageType)42, ESMessageType.Chat })
                {
                    Assert.True(sender.SendMessage(new MessageBase("s6")
                    {
                        Content = "hello",
                        FromUserJid = peer + "@" + XmppFixture.Domain + "/devJ",
                        ToUserJid = user + "@" + XmppFixture.Domain + "/devI"
                    }, type, RequestType.None));
                }
                WaitFor(() => shown == 1);
            }
            finally
            {
                System.Diagnostics.Trace.Listeners.Remove(listener);
            }
            // Dropping the message must not write the missing-handler warning to the trace.
            Assert.DoesNotContain("please add message handle", log.ToString());
        }

        [Fact]
        public void CheckUserOnLine_IsTrueForAnAvailableUser_AndFalseForAnUnavailableOne()
        {
            string available = "mc-g-" + _id + "@" + XmppFixture.Domain;
            _backend.Server.Get("/openfireapi/plugins/presence/status", r => BackendStandIn.BackendResponse.Text(r.Q("jid") == available ? "Available" : "Unavailable"));
            var service = new UserChatStatusService();

            Assert.True(service.CheckUserOnLine(available));
            Assert.False(service.CheckUserOnLine("mc-h-" + _id + "@" + XmppFixture.Domain));
        }

        [Fact]
        public void RobotTlsCertificate_IsTakenForAHostItNames_AndRefusedForAnother()
        {
            var structure = Org.BouncyCastle.Security.DotNetUtilities.FromX509Certificate(_backend.Server.Certificate).CertificateStructure;
            var certificate = new Org.BouncyCastle.Crypto.Tls.Certificate(new[] { structure });

            // No exception is thrown for a host the certificate names, while the IP address, which
            // it does not name, raises TlsFatalAlert.
            new ZentelixTlsClient("robot.partner-bot.example").GetAuthentication().NotifyServerCertificate(certificate);
            Assert.Throws<Org.BouncyCastle.Crypto.Tls.TlsFatalAlert>(() => new ZentelixTlsClient("127.0.0.1").GetAuthentication().NotifyServerCertificate(certificate));
        }

        [Fact]
        public void LoginLogoutRecords_ReachTheUserService_AndTheOpenLoginIsKeptUntilLogout()
        {
            var user = "mc-d-" + _id;
            var records = LoginLogoutRecordManager.Instance;
            records.AddLoginRecord(user, "devD");
            // Adding the same user and device twice still yields one record in the store.
            records.AddLoginRecord(user, "devD");
            WaitFor(() => Table("loginLogoutRecords").Count == 1);
            // While a login is open, the record is also kept in this file under the data folder.
            var file = Path.Combine(new LANTAVO.Desktop.Core.Services.Folder.FolderService().GetDataFolder(), "LoginLogoutRecordData.xml");
            Assert.Contains(user, File.ReadAllText(file));

            // Removing the login posts the logout after the login and deletes the file.
            records.RemoveLoginRecord(user, "devD", false);
            var rows = Table("loginLogoutRecords").All();
            Assert.Equal(new[] { "login", "logout" }, rows.Select(r => (string)r["kind"]));
            Assert.All(rows, r => Assert.Equal(new[] { user, "devD" }, new[] { (string)r["userId"], (string)r["deviceId"] }));
            Assert.False(File.Exists(file));
        }
    }
}
