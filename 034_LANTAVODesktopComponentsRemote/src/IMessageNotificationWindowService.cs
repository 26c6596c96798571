/*
 * Declares the two ways to show a message notification: from plain strings, or from a window built
 * beforehand.
 */
using LANTAVO.Desktop.Components.Core;

namespace LANTAVO.Desktop.Components.Remote
{
    public interface IMessageNotificationWindowService
    {
        // 通知窗口
        void Show(string title, string msg, string type, string userId = "");

        void Show(MessageNotificationWindow win);
    }
}
