/*
 * Event data telling handlers whether an executed command needs a refresh.
 */
using System;

namespace LANTAVO.Desktop.Core.Events
{
    public class CommandExecutedEventArgs : EventArgs
    {
        public bool NeedRefresh { get; set; }
    }
}
