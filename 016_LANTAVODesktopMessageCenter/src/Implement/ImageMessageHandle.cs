namespace LANTAVO.Desktop.MessageCenter.Implement
{
    /// <summary>
    /// 图片消息处理类: an image message is raised as received.
    /// </summary>
    internal class ImageMessageHandle : ReceivedMessageHandle<ImageMessage>
    {
        public ImageMessageHandle() : base(ESMessageType.Image, "FilteredMessage")
        {
        }

        protected override string Describe(ImageMessage message)
        {
            return "Image message id:" + message.MessageId;
        }
    }
}
