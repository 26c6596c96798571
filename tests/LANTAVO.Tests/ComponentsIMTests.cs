/*
 * Checks chat records, chat controls and text bubbles without building any WPF object. The record
 * tests use plain instances. The control tests create objects with
 * FormatterServices.GetUninitializedObject, so no constructor runs. They then set private fields
 * by reflection and invoke private methods directly. The backend fixture supplies the table store
 * that the ad service reads from. The chat-server domain and ChatConst.CurrentUser are
 * process-wide static values. Tests that need them set the domain first, and save and restore the
 * current user around their bodies.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using LANTAVO.Desktop.Components.IM;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Desktop.RestfulService.Announcement;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LANTAVO.Tests
{
    /// <summary>
    /// 027's chat record, built and kept as the chat list controls do it (no WPF object is made).
    /// A message asks the server time when made: the backend collection sends that to the stand-in.
    /// </summary>
    [Collection(BackendFixture.Collection)]
    public class ComponentsIMTests
    {
        /// <summary>
        /// Kept for its Store, where the ad test adds the row that GetAdInfo reads back.
        /// </summary>
        private readonly BackendFixture _backend;

        public ComponentsIMTests(BackendFixture backend)
        {
            _backend = backend;
        }

        /// <summary>
        /// Wraps a message as the chat list does before queuing it. Content is copied from the
        /// message, so each model shows its message's text.
        /// </summary>
        private static DisplayMessageModel Model(MessageBase message)
        {
            return new DisplayMessageModel(false, 0) { SendData = message, Content = message.Content, MessageDisplayType = MessageDisplayType.PlainText };
        }

        [Fact]
        public void ChatRecord_AddressesBothEndsOnTheChatServer()
        {
            // JIDs combine the user id with this domain. The sender also gets the "/ChatWindow"
            // resource and the receiver gets none.
            MessageConst.OpenfireServerInfo.Domain = "im.test";
            var record = new UserChatRecord("customer1", "staff1");

            Assert.Equal("customer1@im.test/ChatWindow", record.FromUserJid);
            Assert.Equal("staff1@im.test", record.ToUserJid);
        }

        [Fact]
        public void ChatRecord_KeepsAMessageOnceUntilTheChatShowsIt()
        {
            var record = new UserChatRecord("customer1", "staff1");
            var message = new MessageBase("apply1") { Content = "hello" };

            // ChatListControl.ShowMessageCore raises UnreadMessage only when the record took it.
            Assert.True(record.PutUnreadMessage(Model(message)));
            // The same MessageBase object is refused on its second put.
            Assert.False(record.PutUnreadMessage(Model(message)));
            // A new message with the same "apply1" is taken, so the apply id alone does not mark a
            // duplicate.
            Assert.True(record.PutUnreadMessage(Model(new MessageBase("apply1") { Content = "again" })));

            // Returns queued messages in the order they were put and empties the queue, so the
            // second call below is empty.
            var shown = record.OutUnreadMessage();
            Assert.Equal(new[] { "hello", "again" }, shown.ConvertAll(m => m.Content));
            Assert.Empty(record.OutUnreadMessage());
        }

        [Fact]
        public void ChatRecord_NewReceiverIsAnnouncedWithTheFormerOne()
        {
            MessageConst.OpenfireServerInfo.Domain = "im.test";
            // Starts with the robot as receiver. The handler then records the ids the chat list
            // would re-key with.
            var record = new UserChatRecord("customer1", "smartrobot", true);
            string oldId = null, newId = null;
            record.DataChanged += (s, e) =>
            {
                // Reads from the sender at the moment the event is raised, so it captures the ids
                // as they stand during the change.
                var r = (UserChatRecord)s;
                oldId = r.OldToUserId;
                newId = r.ToUserId;
            };

            // ChatListControl re-keys its list from OldToUserId to ToUserId in this handler.
            record.ChangeToUserId("staff9", true);

            // In this record the event fires after ToUserId has switched. OldToUserId still holds
            // the robot's id and the JID already uses the new one.
            Assert.Equal("smartrobot", oldId);
            Assert.Equal("staff9", newId);
            Assert.Equal("staff9@im.test", record.ToUserJid);
        }

        [Fact]
        public void TextChatRecord_SavesTheChatBeforeTheStaffChanges()
        {
            var record = new TextChatRecord("customer1", "noRobot", true);
            string seen = null;
            record.DataChanged += (s, e) => seen = ((UserChatRecord)s).ToUserId;

            record.ChangeToUserId("staff9", true);

            // In contrast with the base record, TextChatRecord raises DataChanged while ToUserId
            // still holds the old receiver. This lets a handler save the old chat before the
            // switch.
            Assert.Equal("noRobot", seen);
            Assert.Equal("staff9", record.ToUserId);
        }

        [Fact]
        public void SharedAd_WithATitleButNoLink_TitleClickIsHandled()
        {
            // Ad 7301 has a title but no adUrl, so the link kept later is null.
            _backend.Store.Table("ads").Add(new JObject { ["id"] = 7301, ["adTitle"] = "Spring offer" });

            // A card whose constructor never runs (no WPF member is touched): Loaded asks the ad
            // service for the shared ad, keeps its link and leaves _op at "adshare".
            var card = FormatterServices.GetUninitializedObject(typeof(SharedMessageControl));
            // The private members below are set by hand in place of what the constructor and
            // Loaded would set.
            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            typeof(SharedMessageControl).GetField("_announcementService", flags).SetValue(card, new AnnouncementService());
            // The id is passed as a long. The service reads row 7301 back from the fixture's
            // store.
            var ad = (Ad)typeof(SharedMessageControl).GetMethod("GetAdInfo", flags).Invoke(card, new object[] { 7301L });
            Assert.Equal("Spring offer", ad.AdTitle);
            typeof(SharedMessageControl).GetField("_op", flags).SetValue(card, "adshare");
            typeof(SharedMessageControl).GetField("_shareId", flags).SetValue(card, 7301L);
            // Stores the missing link, which the click handler then finds empty.
            typeof(SharedMessageControl).GetField("_adUrl", flags).SetValue(card, ad.AdUrl);

            // The title click has no link to open and returns.
            typeof(SharedMessageControl).GetMethod("txbTitle_MouseLeftButtonDown", flags).Invoke(card, new object[] { null, null });
        }

        [Fact]
        public void ChatControls_MessageIsMarkedArrivedWhenItsReceiptIsSent()
        {
            // CurrentUser is static and shared by other tests, so it is restored in the finally
            // block.
            UserSession saved = ChatConst.CurrentUser;
            ChatConst.CurrentUser = new UserSession { UserId = "staff1" };
            try
            {
                // A control whose constructor never runs: WriteMessageStatus sends the receipt on a
                // pool thread and touches no WPF member when the send succeeds.
                foreach (var type in new[] { typeof(WebServiceChatControl), typeof(TextServiceChatControl) })
                {
                    // A fresh uninitialized instance for each control type. Only the fields
                    // WriteMessageStatus uses are set.
                    var control = FormatterServices.GetUninitializedObject(type);
                    const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
                    type.GetField("_messageCenterService", flags).SetValue(control, new ReceiptCentre());
                    type.GetField("_textChatRecord", flags).SetValue(control, new TextChatRecord("customer1", "staff1", true));
                    var message = new MessageBase("apply1") { IsNeedReceipt = true };
                    // The receipt is sent on a pool thread, so the status change is not visible
                    // when Invoke returns.
                    type.GetMethod("WriteMessageStatus", flags).Invoke(control, new object[] { message, MessageStatus.Arrived, false });

                    // Polls up to 10 seconds for the pool thread to set Arrived. The type name
                    // labels a failure.
                    Assert.True(SpinWait.SpinUntil(() => message.MessageStatus == MessageStatus.Arrived, 10000), type.Name);
                }
            }
            finally
            {
                ChatConst.CurrentUser = saved;
            }
        }

        /// <summary>A message centre that accepts every status receipt.</summary>
        private class ReceiptCentre : IMessageCenterService
        {
            /// <summary>
            /// Declared only to satisfy the interface; this class never raises any of these events.
            /// </summary>
            public event EventHandler<ConfirmRequestEventArgs> RemoteConfirmRequest, AudioConfirmRequest;
            public event EventHandler<BeforeHandleEventArgs> BeforeHandle;
            public event EventHandler<MessageDisplayedEventArgs> TextServiceMessageDisplayed, MessageDisplayed, ReceiptMessageDisplayed, AnnouncementMessageDisplayed, IssuePushMessageDisplayed, DmpPlanMessageDisplayed;
            public event EventHandler<StatusMessageEventArgs> StatusMessageReceived;
            public event EventHandler<SpecialEventArgs> SpecialHandle;
            public event EventHandler StatusOnLine, StatusOffLine, StatusAutoReconnect, ConnectionLimit;
            public bool IsReConnect { get; set; }
            public DateTime ConnectionTime { get; set; }
            /// <summary>
            /// Every query reports success and every command does nothing, so a status receipt
            /// always counts as sent.
            /// </summary>
            public bool IsOnline => true;
            public void Restart() { }
            public bool Connect(UserSession session, string resourceKey, int priority, ChatLogInfo logInfo = null) => true;
            public void AsyncConnect(UserSession session, string resourceKey, int priority, ChatLogInfo logInfo = null) { }
            public void DisConnect() { }
            public bool IsExistRemoteWindow(string id = null) => false;
            public void RemoteDisConnect(string id = null) { }
            public void CheckAndCreateUser(UserEntity entity) { }
            public bool SendMessage(MessageBase msg, ESMessageType type, RequestType requestType, bool needReconnection = true, bool isBroadcast = false) => true;
            /// <summary>
            /// Accepting the receipt is what lets the control mark the message Arrived.
            /// </summary>
            public bool SendStatusReceipt(StatusMessage messageData) => true;
            public void HandleMessageRecord(string content, ESMessageType eSMessageType) { }
        }

        [Fact]
        public void TextBubbles_AGifNameBeforeAFace_OnlyTheFaceIsStripped()
        {
            // Both bubbles strip faces (no WPF member runs) to tell an emoticon-only message, and
            // the history export strips them from the text it writes.
            foreach (var type in new[] { typeof(TextMessageControlR), typeof(TextMessageControlL), typeof(SelectDateRange) })
            {
                // Each of the three types has its own private RemoveFaceImage, called on an
                // uninitialized instance.
                var bubble = FormatterServices.GetUninitializedObject(type);
                var strip = type.GetMethod("RemoveFaceImage", BindingFlags.NonPublic | BindingFlags.Instance);
                // The face after "[br]" is removed, while the text's own "cat.gif" stays.
                Assert.Equal("see cat.gif", strip.Invoke(bubble, new object[] { "see cat.gif[br]<img>:1.gif" }));
            }
        }
    }
}
