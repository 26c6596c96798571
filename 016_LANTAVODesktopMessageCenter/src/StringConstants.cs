namespace LANTAVO.Desktop.MessageCenter
{
    /// <summary>
    /// Session key of the Zentelix shell and the resource keys of the message centre's error texts.
    /// </summary>
    public static class StringConstants
    {
        public const string LANTAVO_SESSION_ZENTELIX = "scp_session_zentelix";

        public const string ConnectFailed = "ConnectFailed";

        public const string SubscribeChatError = "SubscribeChatError";
    }
}
