using LANTAVO.Desktop.Components.Core.Control;

namespace LANTAVO.Desktop.Components.Remote
{
    /// <summary>
    /// The toast for a message that is not a chat (an announcement): the suite's notification
    /// window, which slides in at TopFrom and closes itself after a few seconds.
    /// </summary>
    public class MessageNotificationWindow : NotificationWindow
    {
        public MessageNotificationWindow(string title, string msg)
            : base(title, msg)
        {
        }
    }
}
