/*
 * Exercises the shared CommunicationCenter push channel against an in-process STOMP broker reached
 * through the fixture's server. Most tests start a listener or subscription, then either look up
 * frames the broker recorded or publish frames back and wait for the processor's event. The
 * constructor clears the broker's record and sets product code "P1", which decides which
 * announcements get through. Dispose closes the singleton center so the next test starts from a
 * closed one. The collection attribute makes xUnit run these tests one at a time against the same
 * broker. The last two tests call a processor's Handle directly with hand-built frames and no
 * network.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using BackendStandIn;
using BackendStandIn.Stomp;
using LANTAVO.Desktop.Communication;
using LANTAVO.Desktop.Communication.MessageProcessor;
using LANTAVO.Desktop.Components.Remote;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Communication.Websocket;
using LANTAVO.Desktop.Core.Events;
using Xunit;

namespace LANTAVO.Tests
{
    /// <summary>
    /// The push channel against the STOMP broker stand-in, reached at ApplicationParameter.WebSocketURL
    /// through the program's proxy setting (a CONNECT tunnel to the stand-in).
    /// </summary>
    [Collection(BackendFixture.Collection)]
    public class CommunicationTests : IDisposable
    {
        /// <summary>
        /// Timeout in milliseconds for the broker and event waits; it leaves room for the proxied
        /// connect and for a reconnect.
        /// </summary>
        private const int Wait = 20000;
        private readonly StompBroker _broker;
        private readonly ApplicationContext _context = BackendFixture.EnsureApplicationContext();

        public CommunicationTests(BackendFixture fixture)
        {
            _broker = StompBrokerArea.Of(fixture.Server);
            // Frames recorded by earlier tests in the collection would otherwise satisfy this
            // test's WaitForFrame lookups.
            _broker.ClearReceived();
            // Announcements whose productType is "P2" are dropped for this client and "P1" ones
            // delivered, as the first test checks.
            _context.CustomerBasicInfo.ProductInfo.ProductCode = "P1";
        }

        public void Dispose()
        {
            // Closing the singleton means the next test's CommunicationCenter.Instance does not
            // reuse this test's connection or subscriptions.
            CommunicationCenter.CloseCommunicationCenter();
            _context.CustomerBasicInfo = null;
        }

        /// <summary>Listens for announcements and waits until the broker has the subscription.</summary>
        private List<AnnouncementMessageEventArgs> ListenAnnouncements(AutoResetEvent arrived)
        {
            // Filled on the channel's receiving thread, which is why the handler below adds under
            // a lock.
            var received = new List<AnnouncementMessageEventArgs>();
            var processor = new AnnouncementMessageProcessor(CommunicationCenter.Instance, _context);
            // Signals after every add, so a caller can block until the first announcement and then
            // read the list.
            processor.AnnouncementMessage += (s, e) => { lock (received) received.Add(e); arrived.Set(); };
            CommunicationCenter.Instance.Listen(processor);
            // Listen returns before the subscription is on the wire. Waiting for the SUBSCRIBE
            // frame means a later Publish finds a subscriber and returns 1.
            Assert.NotNull(_broker.WaitForFrame("SUBSCRIBE", r => r.Header("destination") == "/acmessages/", Wait));
            return received;
        }

        private static Dictionary<string, string> Announcement(string productType)
        {
            // productType is matched against this client's product. annId becomes the event's Id,
            // so "P1" arrives as Id "a-P1".
            return new Dictionary<string, string> { { "productType", productType }, { "annId", "a-" + productType } };
        }

        [Fact]
        public void Listen_ConnectsThroughTheProxy_AndAnAnnouncementForThisProductReachesItsProcessor()
        {
            var arrived = new AutoResetEvent(false);
            var received = ListenAnnouncements(arrived);

            // A zero wait is enough because the CONNECT came before the SUBSCRIBE that was already
            // seen.
            var connect = _broker.WaitForFrame("CONNECT", null, 0);
            Assert.Equal(_context.UniqueId, connect.Header("uniqueId"));
            // STOMP heart-beat header: both send and receive intervals of 10000 ms.
            Assert.Equal("10000,10000", connect.Header("heart-beat"));

            // Both publishes reach the one subscriber (count 1). Only the P1 one should raise the
            // event.
            Assert.Equal(1, _broker.Publish("/acmessages/", "{\"Title\":\"Other\",\"Content\":\"x\"}", Announcement("P2")));
            Assert.Equal(1, _broker.Publish("/acmessages/", "{\"Title\":\"Maintenance\",\"Content\":\"Tonight\"}", Announcement("P1")));
            Assert.True(arrived.WaitOne(Wait));
            // Gives a wrongly passed P2 message time to land before Assert.Single counts the list.
            Thread.Sleep(300);

            var e = Assert.Single(received);
            Assert.Equal("Maintenance", e.Title);
            Assert.Equal("Tonight", e.Content);
            Assert.Equal("a-P1", e.Id);
        }

        [Fact]
        public void SendToUser_ReachesTheBrokerWithDestinationHeadersAndBody()
        {
            // Starts the listener only to open the connection; its event is never awaited.
            ListenAnnouncements(new AutoResetEvent(false));
            var headers = new Dictionary<string, string> { { "messageType", "Document" }, { "doc_command", "RequestReply" }, { "rsessionId", "r:1" } };

            // Prefix plus user id forms the destination: "/websocket/sendDoc/" and "u2" give
            // "/websocket/sendDoc/u2".
            CommunicationCenter.Instance.SendToUser("/websocket/sendDoc/", "{\"IsAccept\":true}", headers, "u2");
            // Overload without a destination: the frame goes to "/websocket/" plus the user, here
            // "/websocket/u3".
            CommunicationCenter.Instance.SendToUser("{\"Content\":\"refused\"}", new Dictionary<string, string> { { "command", "RequestRefused" } }, "u3");

            var doc = _broker.WaitForFrame("SEND", r => r.Header("destination") == "/websocket/sendDoc/u2", Wait);
            Assert.NotNull(doc);
            Assert.Equal("RequestReply", doc.Header("doc_command"));
            Assert.Equal("r:1", doc.Header("rsessionId"));
            Assert.Equal("{\"IsAccept\":true}", doc.Body);
            var remote = _broker.WaitForFrame("SEND", r => r.Header("destination") == "/websocket/u3", Wait);
            Assert.NotNull(remote);
            Assert.Equal("RequestRefused", remote.Header("command"));
        }

        [Fact]
        public void AfterTheBrokerDropsTheConnection_TheCenterReconnectsAndResubscribes()
        {
            var arrived = new AutoResetEvent(false);
            var received = ListenAnnouncements(arrived);
            // After this clear, the SUBSCRIBE and CONNECT found below can only come from the
            // reconnect.
            _broker.ClearReceived();

            _broker.DropConnections();

            Assert.NotNull(_broker.WaitForFrame("SUBSCRIBE", r => r.Header("destination") == "/acmessages/", Wait));
            // The reconnect's CONNECT precedes its SUBSCRIBE, so a zero wait suffices.
            Assert.NotNull(_broker.WaitForFrame("CONNECT", null, 0));
            // productType "all" is accepted by a "P1" client.
            _broker.Publish("/acmessages/", "{\"Title\":\"Back\",\"Content\":\"again\"}", Announcement("all"));
            Assert.True(arrived.WaitOne(Wait));
            Assert.Equal("Back", received[0].Title);
        }

        [Fact]
        public void DocumentTopic_IsSubscribedWithTheUserIdThatFollowsItsPrefix()
        {
            var center = CommunicationCenter.Instance;
            // The topic for "u7" is "/docmessages/u7", as the SUBSCRIBE lookup below expects.
            center.Subscribe(center.GetPersonalDocumentTopic("u7"), new DocMessageProcessor(new RemoteControl(null), null, _context));

            var subscribe = _broker.WaitForFrame("SUBSCRIBE", r => r.Header("destination") == "/docmessages/u7", Wait);
            Assert.NotNull(subscribe);
            Assert.Equal("u7", subscribe.Header("userId"));
        }

        private static StompFrame Frame(string sourceId, string content, Dictionary<string, string> headers)
        {
            // Builds the JSON body by concatenation with no escaping, so the arguments must
            // contain no quotes or backslashes.
            return new StompFrame(EnumStatusCode.MESSAGE, "{\"sourceId\":\"" + sourceId + "\",\"content\":\"" + content + "\"}", headers);
        }

        [Fact]
        public void ChatMessages_FromTwoSendersWithNoOpenChat_AreQueuedEachUnderItsSender()
        {
            var remote = new RemoteControl(null);
            // RemoteControl(null) starts with no open chat, so incoming messages are queued in
            // chatNotify under their sourceId.
            var processor = new ChatMessageProcessor(remote, null, _context);
            // An empty handler gives ChatMessage a subscriber when the processor raises it.
            processor.ChatMessage += (s, e) => { };

            processor.Handle(Frame("u1", "hello", new Dictionary<string, string>()));
            processor.Handle(Frame("u2", "hi", new Dictionary<string, string>()));

            Assert.Equal(new[] { "hello" }, remote.chatNotify["u1"]);
            Assert.Equal(new[] { "hi" }, remote.chatNotify["u2"]);
        }

        [Fact]
        public void DocumentNotices_FromTwoSendersWithNoOpenChat_AreQueuedEachUnderItsSender()
        {
            var remote = new RemoteControl(null);
            var processor = new DocMessageProcessor(remote, null, _context);
            processor.ChatMessage += (s, e) => { };
            // The same doc_command and rsessionId headers are used for both senders; only sourceId
            // tells them apart.
            var headers = new Dictionary<string, string> { { "doc_command", "ReceiveReply" }, { "rsessionId", "r1" } };

            processor.Handle(Frame("u1", "a.txt received", headers));
            processor.Handle(Frame("u2", "b.txt received", headers));

            Assert.Equal(new[] { "a.txt received" }, remote.chatNotify["u1"]);
            Assert.Equal(new[] { "b.txt received" }, remote.chatNotify["u2"]);
        }
    }
}
