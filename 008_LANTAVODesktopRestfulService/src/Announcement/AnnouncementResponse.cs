/*
 * Response for GetCurrentAnnouncement, whose AnnInfo getter supplies an empty AnnouncementInfo
 * whenever none is stored.
 */
namespace LANTAVO.Desktop.RestfulService.Announcement
{
    public class AnnouncementResponse : ResponseBase
    {
        /// <summary>
        /// 公告对象
        /// </summary>
        private AnnouncementInfo _annInfo;
        public AnnouncementInfo AnnInfo
        {
            get
            {
                // Because the check runs on every read, even assigning null is followed by a fresh
                // empty object on the next read, so readers never see null.
                if (_annInfo == null)
                {
                    _annInfo = new AnnouncementInfo();
                }
                return _annInfo;
            }
            set { _annInfo = value; }

        }

    }
}
