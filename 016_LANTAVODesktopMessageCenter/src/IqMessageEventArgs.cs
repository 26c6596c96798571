/*
 * Event data pairing a message with its ESMessageType and IqMessageStyle; the parameterless
 * constructor leaves all three at their defaults for use with initializers.
 */
using System;

namespace LANTAVO.Desktop.MessageCenter
{
    public class IqMessageEventArgs : EventArgs
    {
        public IqMessageEventArgs()
        {

        }

        public IqMessageEventArgs(MessageBase data, ESMessageType type, IqMessageStyle style)
        {
            this.Data = data;
            this.ESMessageType = type;
            this.IqMessageStyle = style;
        }

        public MessageBase Data { get; set; }

        public ESMessageType ESMessageType { get; set; }

        public IqMessageStyle IqMessageStyle { get; set; }
    }
}
