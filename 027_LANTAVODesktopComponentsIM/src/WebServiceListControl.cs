/*
 * Supplies ServiceListControl's hooks for WebServiceChatControl and feeds it web chat messages.
 * Each displayed message that carries a chat source id and a sender is handled on the UI thread.
 * The record for that sender and session comes from CreateOrGetChatRecord, is tagged with the
 * message's source and gets a list item if it has none. The message is then shown as received.
 */
using LANTAVO.Desktop.MessageCenter;
using System;
using System.Windows;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// The staff member's web chats (customers from the web site), one WebServiceChatControl each.
    /// </summary>
    public class WebServiceListControl : ServiceListControl<WebServiceChatControl>
    {
        public WebServiceListControl(IMessageCenterService messageCenterService, Window parentWindow)
            : base(messageCenterService, parentWindow)
        {
            messageCenterService.MessageDisplayed += MessageCenterService_MessageDisplayed;
        }

        /// <summary>
        /// Web messages come with a chat source id; each web customer gets a chat.
        /// </summary>
        private void MessageCenterService_MessageDisplayed(object sender, MessageDisplayedEventArgs e)
        {
            MessageBase mb = e.Message;
            // Messages with no chat source id (whitespace counts as none) or no sender are ignored
            // here.
            if (mb == null || string.IsNullOrWhiteSpace(mb.ChatSourceId) || string.IsNullOrEmpty(mb.FromUserId))
            {
                return;
            }
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // The source fields are overwritten by every message, so the record follows the
                // latest message's source.
                TextChatRecord chat = CreateOrGetChatRecord(mb.FromUserId, mb.SessionId);
                chat.ChatSourceId = mb.ChatSourceId;
                chat.ChatSource = mb.ChatSource;
                // A blank ImRecordId keeps the id already on the record.
                if (!string.IsNullOrWhiteSpace(mb.ImRecordId))
                {
                    chat.ImRecordId = mb.ImRecordId;
                }
                // Only a record without a list item gets one, so repeated messages from one chat
                // add no duplicate rows.
                if (!chat.IsCreateListItem)
                {
                    CreateChatRecord(chat, false);
                }
                // Image messages display as images; every other ESMessageType is shown as plain
                // text.
                ShowMessageCore(chat, new DisplayMessageModel(false, 0)
                {
                    SendData = mb,
                    Content = mb.Content,
                    DisplayType = DisplayType.Received,
                    MessageDisplayType = e.ESMessageType == ESMessageType.Image ? MessageDisplayType.Image : MessageDisplayType.PlainText,
                    ESMessageType = e.ESMessageType
                });
            }));
        }

        protected override WebServiceChatControl CreateChatControl(TextChatRecord record)
        {
            // Each chat control shares this list's message center and parent window.
            return new WebServiceChatControl(MessageCenterService, record, ParentWindow);
        }

        protected override void ShowMessage(WebServiceChatControl control, DisplayMessageModel model)
        {
            control.ShowMessage(model);
        }

        protected override void ShowMessages(WebServiceChatControl control, TextChatRecord record)
        {
            // The record's unread and status messages are handed over together in one call.
            control.ShowMessage(record.OutUnreadMessage(), record.OutStatusMessage());
        }

        protected override string GetCloseTip(WebServiceChatControl control)
        {
            return control.GetCloseWindowTipMessage(string.Empty);
        }

        protected override void CloseChat(WebServiceChatControl control)
        {
            control.CloseStaffChat();
        }

        protected override void SetNotTipClose(WebServiceChatControl control, bool value)
        {
            control.IsNotTipClose = value;
        }

        protected override void ScreenShot(WebServiceChatControl control)
        {
            control.CallScreenShot();
        }

        protected override ChatRichTextBox GetInput(WebServiceChatControl control)
        {
            return control.richTextInput;
        }
    }
}
