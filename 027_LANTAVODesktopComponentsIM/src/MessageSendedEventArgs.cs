/*
 * Event data that carries the message that was sent.
 */
using LANTAVO.Desktop.MessageCenter;
using System;

namespace LANTAVO.Desktop.Components.IM
{
    public class MessageSendedEventArgs:EventArgs
    {
        public MessageBase MessageSendData { get; set; }
    }
}
