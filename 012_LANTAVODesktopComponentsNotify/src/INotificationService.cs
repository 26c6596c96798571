using System;

namespace LANTAVO.Desktop.Components.Notify
{
    /// <summary>
    /// 通知服务: shows a toast at the bottom right of the work area.
    /// </summary>
    public interface INotificationService
    {
        /// <summary>
        /// Raised when a shown toast is clicked.
        /// </summary>
        event EventHandler MessageClicked;

        /// <summary>
        /// Shows a toast with the title and message. The callers pass an empty id.
        /// </summary>
        void Show(string title, string msg, string id);
    }
}
