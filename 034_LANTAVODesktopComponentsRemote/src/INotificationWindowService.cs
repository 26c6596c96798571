/*
 * Declares how to show a notification from a title and message, or from a prepared window.
 */
using LANTAVO.Desktop.Components.Core.Control;

namespace LANTAVO.Desktop.Components.Remote
{
    public interface INotificationWindowService
    {
        // 通知窗口
        void Show(string title, string msg);

        void Show(NotificationWindow win);
    }
}
