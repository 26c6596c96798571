/*
 * Event data carrying an announcement's title, content and id to handlers.
 */
using System;
namespace LANTAVO.Desktop.Core.Events
{
    public class AnnouncementMessageEventArgs:EventArgs
    {
        public string Title { get; set; }

        public string Content { get; set; }

        public string Id { get; set; }
    }
}
