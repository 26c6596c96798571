/*
 * Wraps the AnnouncementCount result of GetAnnouncementCount together with the shared ResponseBase
 * fields.
 */
namespace LANTAVO.Desktop.RestfulService.Announcement.Model
{
    public class AnnouncementCountGetResponse : ResponseBase
    {
        public AnnouncementCount AnnouncementCount
        {
            get { return announcementCount; }
            set { announcementCount = value; }
        }

        /// <summary>
        /// Stays null if the response carries no count object.
        /// </summary>
        private AnnouncementCount announcementCount;
    }
}
