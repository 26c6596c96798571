/*
 * Event data naming the user to switch to, with service-code details.
 */
using System;

namespace LANTAVO.Desktop.Core.Events
{
    public class SwitchUserEventArgs : EventArgs
    {
        public string UserId { get; set; }
        public bool IsMutiServicecode { get; set; }
        public string ServiceCode { get; set; }
    }
}
