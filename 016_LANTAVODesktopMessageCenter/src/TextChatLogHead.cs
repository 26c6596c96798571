namespace LANTAVO.Desktop.MessageCenter
{
    /// <summary>
    /// Log names the message centre writes under.
    /// </summary>
    public static class TextChatLogHead
    {
        public const string Chat = "Chat";

        public const string FilteredAnnouncement = "FilteredAnnouncement";
    }
}
