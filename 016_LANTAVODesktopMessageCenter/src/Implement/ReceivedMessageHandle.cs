/*
 * Base of the received-message handles: each subclass fixes T, its ESMessageType, its log name and
 * Describe through the constructor and the abstract method. Handle deserializes the JSON to T and
 * offers the message to BeforeHandle subscribers. A cancelled message is logged under the
 * subclass's log name; any other is raised through OnMessage as Received with the subclass's type.
 */
using LANTAVO.Common;
using System;
using System.Text;

namespace LANTAVO.Desktop.MessageCenter.Implement
{
    /// <summary>
    /// 接收消息处理基类: a message raised as received, unless a BeforeHandle subscriber cancels it,
    /// which is logged.
    /// </summary>
    internal abstract class ReceivedMessageHandle<T> : IMessageHandle where T : MessageBase
    {
        /// <summary>
        /// Passed on in each OnMessage event, so the shell knows which kind of message arrived.
        /// </summary>
        private readonly ESMessageType _messageType;
        /// <summary>
        /// The log a cancelled message is written to, e.g. "FilteredMessage" for chats or
        /// "IssueEvaluation" for issue pushes.
        /// </summary>
        private readonly string _logName;

        protected ReceivedMessageHandle(ESMessageType messageType, string logName)
        {
            _messageType = messageType;
            _logName = logName;
        }

        public event EventHandler<BeforeHandleEventArgs> BeforeHandle;

        public event EventHandler<ConfirmRequestEventArgs> ConfirmRequest;

        public event EventHandler<IqMessageEventArgs> OnIqMessage;

        public event EventHandler<MessageDisplayedEventArgs> OnMessage;

        public event EventHandler<SpecialEventArgs> SpecialHandle;

        /// <summary>
        /// How the log names a filtered message, e.g. "Chat message id:" and its id.
        /// </summary>
        protected abstract string Describe(T message);

        public void Handle(string messageData)
        {
            var msgData = JsonHelper.DeserializeJsonToObject<T>(messageData, false);

            BeforeHandleEventArgs eventArgs = new BeforeHandleEventArgs(msgData);
            if (BeforeHandle != null)
            {
                BeforeHandle(this, eventArgs);
            }

            // A ChatMessageHandle cancelling id 42 logs "Filter Chat message id:42 handle cancel."
            // and then the reason, under "FilteredMessage".
            if (eventArgs.IsCancel)
            {
                StringBuilder eventArgsLog = new StringBuilder("Filter ");
                eventArgsLog.Append(Describe(msgData));
                eventArgsLog.AppendLine(" handle cancel.");
                eventArgsLog.Append(eventArgs.CancelReason);
                LogHelper.OperationLog(_logName, eventArgsLog.ToString());
                return;
            }

            if (OnMessage != null)
            {
                OnMessage(this, new MessageDisplayedEventArgs(msgData, DisplayType.Received, _messageType));
            }
        }
    }
}
