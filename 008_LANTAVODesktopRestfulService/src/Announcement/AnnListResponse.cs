/*
 * Paged announcement list returned by GetAllAnnouncementMsg, GetUnReceiveAnnouncementMsg,
 * GetLoginAnnList and GetAnnList, carrying the items plus SumPage and AllCount through simple
 * pass-through properties.
 */
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.Announcement
{
    public class AnnListResponse : ResponseBase
    {
        /// <summary>
        /// 公告列表总页数
        /// </summary>
        private int sumPage;

        /// <summary>
        /// 公告列表总数
        /// </summary>
        private int allCount;

        /// <summary>
        /// 公告列表
        /// </summary>
        private List<AnnouncementInfo> _annInfo;
        /// <summary>
        /// No default list is created, so AnnInfo is null until something assigns it, unlike the
        /// Ads list in AdsPublishedGetResponse.
        /// </summary>
        public virtual List<AnnouncementInfo> AnnInfo
        {
            get { return _annInfo; }
            set { _annInfo = value; }
        }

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

    }
}
