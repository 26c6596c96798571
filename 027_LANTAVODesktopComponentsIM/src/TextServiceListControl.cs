/*
 * Routes text-service traffic from the message center into per-customer chat records and their
 * TextServiceChatControl views. The constructor subscribes to two message-center events. Text
 * messages are moved onto the UI dispatcher, merged into the sender's record and handed to
 * ShowMessageCore. Issue pushes are read as JSON and raised again as IssueOverTime or
 * IssueAgreeDate. ShowMainWindowMessage feeds the same text path, and the protected overrides give
 * the base list the control operations it needs: create, show, close tip, close, screenshot and
 * input box.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Issue.Model;
using System;
using System.Collections.Generic;
using System.Windows;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// The text service desk: the customer's chat with the robot or the service team, or a staff
    /// member's list of customer chats (one TextServiceChatControl each).
    /// </summary>
    public class TextServiceListControl : ServiceListControl<TextServiceChatControl>
    {
        public TextServiceListControl(IMessageCenterService messageCenterService, Window parentWindow)
            : base(messageCenterService, parentWindow)
        {
            // The issue handler does not switch to the dispatcher, so IssueOverTime and
            // IssueAgreeDate subscribers run on whatever thread the message center raises on.
            messageCenterService.TextServiceMessageDisplayed += MessageCenterService_TextServiceMessageDisplayed;
            messageCenterService.IssuePushMessageDisplayed += MessageCenterService_IssuePushMessageDisplayed;
        }

        /// <summary>
        /// A chat was transferred to this staff member.
        /// </summary>
        public event EventHandler<WaitingTakeOverArgs> GotTransfer;

        /// <summary>
        /// Issues of the staff member ran over time.
        /// </summary>
        public event EventHandler<IssueOverTimeArgs> IssueOverTime;

        /// <summary>
        /// A customer left a message agreeing a date for an issue.
        /// </summary>
        public event EventHandler<IssueLeaveMessageArgs> IssueAgreeDate;

        /// <summary>
        /// The staff member takes over a customer waiting in the team queue (first of the notify
        /// window's list): the customer's chat is made or found under userId with the waiting
        /// request's apply id and wait time, selected, and taken over.
        /// </summary>
        public void waitingTakeOver(string applyId, string userId, TeamChatNotifyInfo info)
        {
            TextChatRecord record = CreateOrGetChatRecord(userId, applyId);
            // A null info clears WaitTime instead of keeping a value from an earlier wait.
            record.WaitTime = info == null ? null : info.waitTime;
            record.ChatStatus = TextServiceStatus.Waiting;
            TextServiceChatControl control = SelectChat(record);
            // StartTakeOver runs only when SelectChat hands back a control for the record.
            if (control != null)
            {
                control.StartTakeOver();
            }
        }

        /// <summary>
        /// A message the main window received for the text service (the shell passed it on).
        /// </summary>
        public void ShowMainWindowMessage(MessageDisplayedEventArgs e)
        {
            // Passes the base's MessageCenterService as sender, so a forwarded message takes
            // exactly the path of a subscribed one.
            MessageCenterService_TextServiceMessageDisplayed(MessageCenterService, e);
        }

        private void MessageCenterService_TextServiceMessageDisplayed(object sender, MessageDisplayedEventArgs e)
        {
            MessageBase mb = e.Message;
            // A message without a sender id is dropped before any record is touched, because the
            // record is looked up by FromUserId.
            if (mb == null || string.IsNullOrEmpty(mb.FromUserId))
            {
                return;
            }
            // BeginInvoke queues the record update and display on the UI thread and returns at
            // once; the queued work uses the captured mb.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                TextChatRecord chat = CreateOrGetChatRecord(mb.FromUserId, mb.SessionId);
                // Each field is overwritten only by a non-blank value. If one message carries
                // ServiceRegion "A" and a later one has none, the record keeps "A".
                if (!string.IsNullOrWhiteSpace(mb.ImRecordId))
                {
                    chat.ImRecordId = mb.ImRecordId;
                }
                if (!string.IsNullOrWhiteSpace(mb.ProductCode))
                {
                    // ProductCategory is copied together with a non-blank ProductCode, even when
                    // the category itself is blank.
                    chat.ProductCode = mb.ProductCode;
                    chat.ProductCategory = mb.ProductCategory;
                }
                if (!string.IsNullOrWhiteSpace(mb.ServiceRegion))
                {
                    chat.ServiceRegion = mb.ServiceRegion;
                }
                if (!string.IsNullOrWhiteSpace(mb.MachineRegion))
                {
                    chat.MachineRegion = mb.MachineRegion;
                }
                TextServiceMessage tsm = mb as TextServiceMessage;
                // A Transfer command marks the record and raises GotTransfer before the message is
                // shown.
                if (tsm != null && tsm.TextServiceCommand == TextServiceStatus.Transfer)
                {
                    chat.IsTransferChat = true;
                    var handler = GotTransfer;
                    if (handler != null)
                    {
                        handler(this, new WaitingTakeOverArgs(chat));
                    }
                }
                // Only staff get a list row here, and the IsCreateListItem check keeps a record
                // from getting a second row.
                if (!chat.IsCreateListItem && ChatConst.CurrentUserIsStaff)
                {
                    CreateChatRecord(chat, false);
                }
                ShowMessageCore(chat, new DisplayMessageModel(false, 0)
                {
                    SendData = mb,
                    Content = mb.Content,
                    DisplayType = DisplayType.Received,
                    MessageDisplayType = MessageDisplayType.System,
                    ESMessageType = e.ESMessageType
                });
            }));
        }

        /// <summary>
        /// Issue pushes for the staff member: over-time issues and agreed dates.
        /// </summary>
        private void MessageCenterService_IssuePushMessageDisplayed(object sender, MessageDisplayedEventArgs e)
        {
            // A null message or blank content ends the handler before any deserialization.
            string content = e.Message == null ? null : e.Message.Content;
            if (string.IsNullOrWhiteSpace(content))
            {
                return;
            }
            try
            {
                // An agreed_date push carries a single object. Every other ESMessageType is read
                // as a list of over-time issues.
                if (e.ESMessageType == ESMessageType.agreed_date)
                {
                    var leaveMessage = JsonHelper.DeserializeJsonToObject<IssueLeaveMessage>(content, false);
                    var handler = IssueAgreeDate;
                    if (leaveMessage != null && handler != null)
                    {
                        handler(this, new IssueLeaveMessageArgs(leaveMessage));
                    }
                }
                else
                {
                    var overTimes = JsonHelper.DeserializeJsonToObject<List<IssueOverTime>>(content, false);
                    var handler = IssueOverTime;
                    // A null or empty list raises nothing.
                    if (overTimes != null && overTimes.Count > 0 && handler != null)
                    {
                        handler(this, new IssueOverTimeArgs(overTimes));
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from deserializing or from the subscribers is logged here rather
                // than passed back to the message center.
                LogHelper.ExceptionLog("Chat", "read issue push message error.", ex);
            }
        }

        protected override TextServiceChatControl CreateChatControl(TextChatRecord record)
        {
            return new TextServiceChatControl(MessageCenterService, record, ParentWindow);
        }

        protected override void ShowMessage(TextServiceChatControl control, DisplayMessageModel model)
        {
            control.ShowMessage(model);
        }

        protected override void ShowMessages(TextServiceChatControl control, TextChatRecord record)
        {
            // Both queues are taken out of the record, which empties them, and given to the
            // control in one call.
            control.ShowMessage(record.OutUnreadMessage(), record.OutStatusMessage());
        }

        protected override string GetCloseTip(TextServiceChatControl control)
        {
            return control.GetCloseWindowTipMessage(string.Empty);
        }

        protected override void CloseChat(TextServiceChatControl control)
        {
            // Closing a chat from the list ends the staff chat through the control.
            control.CloseStaffChat();
        }

        protected override void SetNotTipClose(TextServiceChatControl control, bool value)
        {
            control.IsNotTipClose = value;
        }

        protected override void ScreenShot(TextServiceChatControl control)
        {
            control.CallScreenShot();
        }

        protected override ChatRichTextBox GetInput(TextServiceChatControl control)
        {
            return control.richTextInput;
        }
    }
}
