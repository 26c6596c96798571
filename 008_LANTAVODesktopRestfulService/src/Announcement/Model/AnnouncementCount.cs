/*
 * Holds the total, read and unread announcement counts that arrive inside
 * AnnouncementCountGetResponse.
 */
namespace LANTAVO.Desktop.RestfulService.Announcement.Model
{
    public class AnnouncementCount
    {
        /// <summary>
        /// All three counts start at 0, so a field missing from the response reads as 0.
        /// </summary>
        public AnnouncementCount()
        {
            this.announcementsCount = 0;
            // The first count is set through its field and these two through their setters; the
            // effect is the same.
            this.ReadAnnouncementCount = 0;
            this.UnReadAnnouncementCount = 0;
        }

        public int AnnouncementsCount
        {
            get { return announcementsCount; }
            set { announcementsCount = value; }
        }

		private int announcementsCount;
        public int ReadAnnouncementCount
        {
            get { return readAnnouncementCount; }
            set { readAnnouncementCount = value; }
        }

		private int readAnnouncementCount;
        public int UnReadAnnouncementCount
        {
            get { return unReadAnnouncementCount; }
            set { unReadAnnouncementCount = value; }
        }

		private int unReadAnnouncementCount;
    }
}
