/*
 * Event data raised when a message is displayed, carrying the message, its DisplayType and its
 * ESMessageType.
 */
using System;

namespace LANTAVO.Desktop.MessageCenter
{
    public class MessageDisplayedEventArgs : EventArgs
    {
        public MessageDisplayedEventArgs()
        {

        }

        /// <summary>
        /// IsReceipt is not a constructor argument, so it stays false unless set afterwards; the
        /// empty constructor leaves every property at its default.
        /// </summary>
        public MessageDisplayedEventArgs(MessageBase message, DisplayType displayType, ESMessageType esMessageType)
        {
            this.Message = message;
            this.DisplayType = displayType;
            this.ESMessageType = esMessageType;
        }

        public MessageBase Message
        {
            get;
            set;
        }

        public DisplayType DisplayType
        {
            get;
            set;
        }

        public ESMessageType ESMessageType
        {
            get;
            set;
        }

        /// <summary>
        /// 是否有回执
        /// </summary>
        public bool IsReceipt
        {
            get;
            set;
        }
    }
}
