using LANTAVO.Common;
using System;
using System.Text;

namespace LANTAVO.Desktop.MessageCenter.Implement
{
    /// <summary>
    /// 公告消息处理类: an announcement message is raised as received; the shell filters and shows it.
    /// </summary>
    internal class AnnouncementMessageHandle : IMessageHandle
    {
        public event EventHandler<BeforeHandleEventArgs> BeforeHandle;

        public event EventHandler<ConfirmRequestEventArgs> ConfirmRequest;

        public event EventHandler<IqMessageEventArgs> OnIqMessage;

        public event EventHandler<MessageDisplayedEventArgs> OnMessage;

        public event EventHandler<SpecialEventArgs> SpecialHandle;

        public void Handle(string messsageData)
        {
            var msgData = JsonHelper.DeserializeJsonToObject<AnnouncementMessage>(messsageData, false);

            BeforeHandleEventArgs eventArgs = new BeforeHandleEventArgs(msgData);
            if (BeforeHandle != null)
            {
                BeforeHandle(this, eventArgs);
            }

            if (eventArgs.IsCancel)
            {
                StringBuilder eventArgsLog = new StringBuilder("Filter announcement id:");
                eventArgsLog.Append(msgData.AnnId);
                eventArgsLog.AppendLine(" handle cancel.");
                eventArgsLog.Append(eventArgs.CancelReason);
                LogHelper.OperationLog(TextChatLogHead.FilteredAnnouncement, eventArgsLog.ToString());
                return;
            }

            if (OnMessage != null)
            {
                OnMessage(this, new MessageDisplayedEventArgs(msgData, DisplayType.Received, ESMessageType.Announcement));
            }
        }
    }
}
