namespace LANTAVO.Desktop.Components.Notify
{
    /// <summary>
    /// Toasts for incoming chat messages. The caller sets ToUserId to the sender before each Show,
    /// and reads it back when the toast is clicked to open the chat with that sender.
    /// </summary>
    public class ChatNotificationService : NotificationService
    {
        /// <summary>
        /// 最后一条通知的发送者
        /// </summary>
        public string ToUserId { get; set; }
    }
}
