/*
 * Holds three announcement counts as plain integers, stored independently so that setting one
 * never changes the others; nothing here checks how they relate.
 */
namespace LANTAVO.Desktop.RestfulService.Announcement
{
    public class AnnouncementCount
    {
        /// <summary>
        /// 公告总数
        /// </summary>
        private int announcementsCount;
        /// <summary>
        /// 已读公告数
        /// </summary>
        private int readAnnouncementCount;
        /// <summary>
        /// 未读公告数
        /// </summary>
        private int unReadAnnouncementCount;
        /// <summary>
        /// 公告数量对象构造
        /// </summary>
        public AnnouncementCount()
        {
            // The first count is set through its field and the other two through their setters;
            // both routes write the same backing fields, so all three start at 0.
            announcementsCount = 0;
            ReadAnnouncementCount = 0;
            UnReadAnnouncementCount = 0;
        }

        public int AnnouncementsCount
        {
            get { return announcementsCount; }
            set { announcementsCount = value; }
        }

        public int ReadAnnouncementCount
        {
            get { return readAnnouncementCount; }
            set { readAnnouncementCount = value; }
        }

        public int UnReadAnnouncementCount
        {
            get { return unReadAnnouncementCount; }
            set { unReadAnnouncementCount = value; }
        }
    }
}
