/*
 * Event data for a confirmation request: message text and title, the target user, a dispatcher and
 * owner window for UI work, audio and room details, and a factory for the content element. IsShow
 * starts true and every other flag false, so handlers only set what differs.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace LANTAVO.Desktop.MessageCenter
{
    public class ConfirmRequestEventArgs : EventArgs
    {
        public ConfirmRequestEventArgs()
        {
            IsShow = true;
        }

        public string Message
        {
            get;
            set;
        }

        public string Title
        {
            get;
            set;
        }

        public string ToUserId
        {
            get;
            set;
        }

        public Dispatcher Dispatcher
        {
            get;
            set;
        }

        public Window ParentWindow
        {
            get;
            set;
        }

        public bool IsShow
        {
            get;
            set;
        }

        public bool Confirmed
        {
            get;
            set;
        }

        public bool IsNobody
        {
            get;
            set;
        }

        public string RemoteCode
        {
            get;
            set;
        }

        public bool IsOwner
        {
            get;
            set;
        }

        public bool IsAudio
        {
            get;
            set;
        }

        public string RoomId
        {
            get;
            set;
        }

        public string AudioId
        {
            get;
            set;
        }

        /// <summary>
        /// 下载成功后，调用这个方法，获取实现的UserControl
        /// </summary>
        public UserControlDelegate UserControlCreater
        {
            get;
            set;
        }

        /// <summary>
        /// Takes no arguments and returns the UIElement to host; UserControlCreater stays null
        /// unless a caller assigns one.
        /// </summary>
        public delegate UIElement UserControlDelegate();
    }
}
