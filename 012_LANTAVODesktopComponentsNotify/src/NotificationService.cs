using LANTAVO.Desktop.Components.Core.Control;
using System;
using System.Windows;

namespace LANTAVO.Desktop.Components.Notify
{
    /// <summary>
    /// Shows each message in a NotificationWindow, which slides in above the taskbar and leaves by
    /// itself after six seconds. Must be called on the UI thread.
    /// </summary>
    public class NotificationService : INotificationService
    {
        public event EventHandler MessageClicked;

        public void Show(string title, string msg, string id)
        {
            NotificationWindow win = new NotificationWindow(title, msg);
            //窗口底边停在任务栏上方
            win.TopFrom = SystemParameters.WorkArea.Bottom - 10;
            win.Left = SystemParameters.WorkArea.Right;
            win.MouseLeftButtonUp += (s, e) =>
            {
                if (MessageClicked != null)
                    MessageClicked(this, EventArgs.Empty);
            };
            win.Show();
        }
    }
}
