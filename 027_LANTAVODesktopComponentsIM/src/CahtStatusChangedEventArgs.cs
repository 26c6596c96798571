/*
 * Event data that carries a new text service status, set once through the constructor and
 * read-only afterwards.
 */
using LANTAVO.Desktop.MessageCenter;
using System;

namespace LANTAVO.Desktop.Components.IM
{
    public class CahtStatusChangedEventArgs : EventArgs
    {
        public CahtStatusChangedEventArgs(TextServiceStatus status)
        {
            ChangedStatus = status;
        }

        public TextServiceStatus ChangedStatus { get; private set; }
    }
}
