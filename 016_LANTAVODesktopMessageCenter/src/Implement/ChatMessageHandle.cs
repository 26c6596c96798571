namespace LANTAVO.Desktop.MessageCenter.Implement
{
    /// <summary>
    /// 聊天消息处理类: a chat message is raised as received.
    /// </summary>
    internal class ChatMessageHandle : ReceivedMessageHandle<MessageBase>
    {
        public ChatMessageHandle() : base(ESMessageType.Chat, "FilteredMessage")
        {
        }

        protected override string Describe(MessageBase message)
        {
            return "Chat message id:" + message.MessageId;
        }
    }
}
