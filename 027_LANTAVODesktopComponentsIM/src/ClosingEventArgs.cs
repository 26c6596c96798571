/*
 * Event data with a key and a Cancel flag that a handler can set.
 */
using System;

namespace LANTAVO.Desktop.Components.IM
{
    public class ClosingEventArgs : EventArgs
    {
        public string Key { get; set; }

        public bool Cancel { get; set; }
    }
}
