/*
 * Wraps an AnnouncementCount in a ResponseBase for GetAnnouncementCount; the field is never
 * initialized, so it is null until assigned.
 */
namespace LANTAVO.Desktop.RestfulService.Announcement
{
    public class AnnouncementCountGetResponse : ResponseBase
    {
        /// <summary>
        /// 公告数量相关对象
        /// </summary>
        private AnnouncementCount announcementCount;

        public AnnouncementCount AnnouncementCount
        {
            get { return announcementCount; }
            set { announcementCount = value; }
        }


    }
}
