/*
 * Contract for objects exposing settable handlers for confirm requests, announcements and chat
 * messages, so callers can replace handlers.
 */
using System;
using LANTAVO.Desktop.Core.Events;

namespace LANTAVO.Desktop.Core
{
    public interface IComfirm
    {
        EventHandler<ConfirmRequestEventArgs> ConfirmRequest { get; set; }

        EventHandler<AnnouncementMessageEventArgs> AnnouncementMessage { get; set; }

        EventHandler<ChatMessageEventArgs> ChatMessage { get; set; }
    }
}
