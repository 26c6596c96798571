using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading;
using BackendStandIn;
using BackendStandIn.Stomp;
using LANTAVO.Desktop.Communication;
using LANTAVO.Desktop.Components.Remote;
using Xunit;

namespace LANTAVO.Tests
{
    /// <summary>
    /// 034's document subscription against the STOMP broker stand-in (reached through the
    /// program's proxy setting, see BackendFixture).
    /// </summary>
    [Collection(BackendFixture.Collection)]
    public class ComponentsRemoteTests : IDisposable
    {
        private const int Wait = 20000;
        private readonly StompBroker _broker;

        public ComponentsRemoteTests(BackendFixture fixture)
        {
            _broker = StompBrokerArea.Of(fixture.Server);
            _broker.ClearReceived();
        }

        public void Dispose()
        {
            CommunicationCenter.CloseCommunicationCenter();
        }

        [Fact]
        public void SubscribeDocument_TheReplyOfAPeerWithAnOpenChat_ReachesThatChatThroughTheRemoteService()
        {
            var remote = new RemoteControl(null);
            remote.ChatList.Add("u2");
            SendTextArgs received = null;
            var arrived = new ManualResetEvent(false);
            remote.TextMsgSended += (s, e) => { received = e; arrived.Set(); };
            // The constructor swaps the application's WPF language dictionary (no WPF under Mono);
            // the subscription does not use it.
            var manager = (SubscribeManager)FormatterServices.GetUninitializedObject(typeof(SubscribeManager));

            manager.SubscribeDocument("u1", remote, null);
            Assert.True(_broker.WaitForSubscriber("/docmessages/u1", Wait));

            // The reply TransmissionPanel sends when the peer has downloaded a file.
            var headers = new Dictionary<string, string> { { "messageType", "Document" }, { "doc_command", "元数据上传成功" }, { "rsessionId", "r1" } };
            Assert.Equal(1, _broker.Publish("/docmessages/u1", "{\"sourceId\":\"u2\",\"content\":\"a.txt received\",\"fileName\":\"a.txt\"}", headers));

            Assert.True(arrived.WaitOne(Wait));
            Assert.Equal("u2", received.SendUser);
            Assert.Equal("a.txt received", received.Msg);
            Assert.True(received.IsDocMessage);
            Assert.Empty(remote.chatNotify);
        }
    }
}
