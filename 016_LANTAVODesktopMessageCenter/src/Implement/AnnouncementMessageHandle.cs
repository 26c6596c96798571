namespace LANTAVO.Desktop.MessageCenter.Implement
{
    /// <summary>
    /// 公告消息处理类: an announcement message is raised as received; the shell filters and shows it.
    /// </summary>
    internal class AnnouncementMessageHandle : ReceivedMessageHandle<AnnouncementMessage>
    {
        public AnnouncementMessageHandle() : base(ESMessageType.Announcement, TextChatLogHead.FilteredAnnouncement)
        {
        }

        protected override string Describe(AnnouncementMessage message)
        {
            return "announcement id:" + message.AnnId;
        }
    }
}
