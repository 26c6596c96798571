/*
 * Records a virtual chat's IDs and the local time the record was made.
 */
using System;

namespace LANTAVO.Desktop.Components.IM
{
    public class ReleaseOldVirtualChatData
    {
        public ReleaseOldVirtualChatData()
        {
            // Every instance is stamped with local time at creation, including those built through
            // the three-argument constructor, which chains here.
            this.RecordDateTime = DateTime.Now;
        }
        public ReleaseOldVirtualChatData(string virtualId, string imRecordId, string sessionId) :this()
        {
            this.VirtualId = virtualId;
            this.ImRecordId = imRecordId;
            this.SessionId = sessionId;
        }
        public string VirtualId { get; set; }
        public string ImRecordId { get; set; }
        public string SessionId { get; set; }
        public DateTime RecordDateTime { get; set; }
    }
}
