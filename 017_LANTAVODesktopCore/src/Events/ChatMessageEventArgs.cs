/*
 * Event data carrying a chat message's text, title and sender user id.
 */
using System;

namespace LANTAVO.Desktop.Core.Events
{
    public class ChatMessageEventArgs : EventArgs
    {
        public string UserId { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
    }
}
