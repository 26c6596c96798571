/*
 * Carries one announcement through the message pipeline: its type, numeric id, expiry time and a
 * mark flag. The constructor sets the source to System.
 */
using LANTAVO.Desktop.RestfulService.Announcement;
using System;
using System.ComponentModel;

namespace LANTAVO.Desktop.MessageCenter
{
    public class AnnouncementMessage : MessageBase
    {
        public AnnouncementMessage(string sessionId)
            : base(sessionId)
        {
            this.SourceType = MessageCenter.SourceType.System;
        }

        public AnnMessageType AnnMessageType { get; set; }

        public long AnnId { get; set; }

        [Description("公告失效时间，前端目前不显示，且判断时是以服务器时间判断，因此不须标记TimeZoneTransferConverter")]
        public DateTime? LoseEffectTime { get; set; }

        public bool MarkTag { get; set; }
    }
}
