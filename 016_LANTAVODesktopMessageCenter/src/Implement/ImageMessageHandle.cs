using LANTAVO.Common;
using System;
using System.Text;

namespace LANTAVO.Desktop.MessageCenter.Implement
{
    /// <summary>
    /// 图片消息处理类: an image message is raised as received.
    /// </summary>
    internal class ImageMessageHandle : IMessageHandle
    {
        public event EventHandler<BeforeHandleEventArgs> BeforeHandle;

        public event EventHandler<ConfirmRequestEventArgs> ConfirmRequest;

        public event EventHandler<IqMessageEventArgs> OnIqMessage;

        public event EventHandler<MessageDisplayedEventArgs> OnMessage;

        public event EventHandler<SpecialEventArgs> SpecialHandle;

        public void Handle(string messsageData)
        {
            var msgData = JsonHelper.DeserializeJsonToObject<ImageMessage>(messsageData, false);

            BeforeHandleEventArgs eventArgs = new BeforeHandleEventArgs(msgData);
            if (BeforeHandle != null)
            {
                BeforeHandle(this, eventArgs);
            }

            if (eventArgs.IsCancel)
            {
                StringBuilder eventArgsLog = new StringBuilder("Filter Image message id:");
                eventArgsLog.Append(msgData.MessageId);
                eventArgsLog.AppendLine(" handle cancel.");
                eventArgsLog.Append(eventArgs.CancelReason);
                LogHelper.OperationLog("FilteredMessage", eventArgsLog.ToString());
                return;
            }

            if (OnMessage != null)
            {
                OnMessage(this, new MessageDisplayedEventArgs(msgData, DisplayType.Received, ESMessageType.Image));
            }
        }
    }
}
