/*
 * Carries the announcement list returned by the list endpoints, plus SumPage and AllCount, with
 * every value stored through the plain property setters when the response is deserialized.
 */
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.Announcement.Model
{
    public class AnnListResponse : ResponseBase
    {
        /// <summary>
        /// Null until set, so a response without a list leaves it null rather than empty.
        /// </summary>
        virtual public List<AnnouncementInfo> AnnouncementInfo
        {
            get
            {
                return announcementInfo;
            }
            set
            {
                this.announcementInfo = value;
            }
        }

        private int sumPage;
        public int SumPage
        {
            get { return sumPage; }
            set { sumPage = value; }
        }
        public int AllCount
        {
            get { return allCount; }
            set { allCount = value; }
        }
        private int allCount;
         private List<AnnouncementInfo> announcementInfo;
    }
}
