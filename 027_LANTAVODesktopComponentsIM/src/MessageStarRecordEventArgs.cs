/*
 * Event data that carries the message being starred or recorded.
 */
using LANTAVO.Desktop.MessageCenter;
using System;

namespace LANTAVO.Desktop.Components.IM
{
    public class MessageStarRecordEventArgs : EventArgs
    {
        public MessageBase MessageData { get; set; }
    }
}
