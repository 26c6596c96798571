using System.Windows;
using LANTAVO.Desktop.Communication.DataContract;

namespace LANTAVO.Desktop.Components.Remote
{
    /// <summary>
    /// Shows the toasts for incoming messages at the bottom right of the work area: a chat message
    /// as a ChatNotificationWindow (its Detail opens the chat window), anything else as a
    /// MessageNotificationWindow.
    /// </summary>
    public class MessageNotificationWindowService : IMessageNotificationWindowService
    {
        public void Show(string title, string msg, string type, string userId = "")
        {
            if (type == MessageType.Chat.ToString())
            {
                ChatNotificationWindow win = new ChatNotificationWindow(title, msg, userId);
                win.TopFrom = SystemParameters.WorkArea.Bottom;
                win.Show();
                return;
            }
            Show(new MessageNotificationWindow(title, msg));
        }

        public void Show(MessageNotificationWindow win)
        {
            win.TopFrom = SystemParameters.WorkArea.Bottom;
            win.Show();
        }
    }
}
