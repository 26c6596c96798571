/*
 * Event data carrying the ShellConfig to use when switching user.
 */
using System;
using LANTAVO.Desktop.Core.Configuration;

namespace LANTAVO.Desktop.Core.Events
{
    public class SwitchUserByWindowArgs : EventArgs
    {
        public ShellConfig ShellConfig { get; set; }
    }
}
