/*
 * Event data that carries the user view of an added chat.
 */
using System;

namespace LANTAVO.Desktop.Components.IM
{
    public class ChatAddedEventArgs : EventArgs
    {
        public UserView UserView { get; set; }
    }
}
