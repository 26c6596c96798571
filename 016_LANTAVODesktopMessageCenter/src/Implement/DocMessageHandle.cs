/*
 * Turns one document notice from JSON into a DocMessage and offers it to BeforeHandle subscribers.
 * If any subscriber sets IsCancel, it logs the message id and the reason and stops. Otherwise it
 * raises OnIqMessage, not OnMessage, with type Document and style Display.
 */
using LANTAVO.Common;
using System;
using System.Text;

namespace LANTAVO.Desktop.MessageCenter.Implement
{
    /// <summary>
    /// 文档消息处理类: a document notice is shown locally (Display); the shell fetches an uploaded file from it.
    /// </summary>
    internal class DocMessageHandle : IMessageHandle
    {
        public event EventHandler<BeforeHandleEventArgs> BeforeHandle;

        public event EventHandler<ConfirmRequestEventArgs> ConfirmRequest;

        public event EventHandler<IqMessageEventArgs> OnIqMessage;

        public event EventHandler<MessageDisplayedEventArgs> OnMessage;

        public event EventHandler<SpecialEventArgs> SpecialHandle;

        public void Handle(string messageData)
        {
            var msgData = JsonHelper.DeserializeJsonToObject<DocMessage>(messageData, false);

            // One args object goes to every BeforeHandle subscriber, so a cancel set by any one of
            // them holds for the check below.
            BeforeHandleEventArgs eventArgs = new BeforeHandleEventArgs(msgData);
            if (BeforeHandle != null)
            {
                BeforeHandle(this, eventArgs);
            }

            if (eventArgs.IsCancel)
            {
                // For id 42 and reason "busy", the log reads "Filter Document message id:42 handle
                // cancel." with "busy" on the next line.
                StringBuilder eventArgsLog = new StringBuilder("Filter Document message id:");
                eventArgsLog.Append(msgData.MessageId);
                eventArgsLog.AppendLine(" handle cancel.");
                eventArgsLog.Append(eventArgs.CancelReason);
                LogHelper.OperationLog("FilteredMessage", eventArgsLog.ToString());
                return;
            }

            if (OnIqMessage != null)
            {
                // Display asks the receiver to show the notice locally.
                OnIqMessage(this, new IqMessageEventArgs(msgData, ESMessageType.Document, IqMessageStyle.Display));
            }
        }
    }
}
