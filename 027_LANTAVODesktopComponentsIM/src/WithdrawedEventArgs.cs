using LANTAVO.Desktop.MessageCenter;
using System;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// Carries the message that was withdrawn.
    /// </summary>
    public class WithdrawedEventArgs : EventArgs
    {
        public MessageBase MessageData { get; set; }
    }
}
