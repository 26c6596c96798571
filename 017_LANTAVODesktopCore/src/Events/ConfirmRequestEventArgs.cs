/*
 * Confirmation request event data; Confirmed is settable, so handlers can write their answer back.
 */
using System;

namespace LANTAVO.Desktop.Core.Events
{
    public class ConfirmRequestEventArgs : EventArgs
    {
        public string Message { get; set; }
        public bool Confirmed { get; set; }
        public string CurrentUserId { get; set; }
    }

}
