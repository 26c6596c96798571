/*
 * Carries the title, message and type for a message popup event; both constructors default the
 * type to Info.
 */
using System;
using System.Windows;
using LANTAVO.Desktop.Core.Enums;

namespace LANTAVO.Desktop.Core.Events
{
    /// <summary>
    /// 消息弹窗事件参数
    /// </summary>
    public class MessagePopupEventArgs : EventArgs
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public EnumMessageType MessageType { get; set; }
        public MessagePopupEventArgs()
        {
            // Looks up the MessageTitle resource from the running WPF application; if the resource
            // is missing or is not a string, the as cast leaves Title null.
            Title = Application.Current.TryFindResource("MessageTitle") as string;
            Message = string.Empty;
            MessageType = EnumMessageType.Info;
        }

        public MessagePopupEventArgs(string title, string message)
        {
            Title = title;
            Message = message;
            MessageType = EnumMessageType.Info;
        }
    }
}
