/*
 * Event data pairing a message with the text to use for an AI search.
 */
using LANTAVO.Desktop.MessageCenter;
using System;

namespace LANTAVO.Desktop.Components.IM
{
    public class AiSearchEventArgs : EventArgs
    {
        public MessageBase MessageData { get; set; }
        public string SearchText { get; set; }
    }
}
