/*
 * Unpaged announcement list used by GetStartupAnnList, GetHorseRaceLampAnnList and GetAdAnnList;
 * AnnInfo is a plain wrapper over a field that stays null until assigned.
 */
using System.Collections.Generic;
using LANTAVO.Desktop.RestfulService.Announcement;
using LANTAVO.Desktop.RestfulService.Announcement.Model;

namespace LANTAVO.Desktop.RestfulService.Announcement
{
    public class AnnListGetResponse : ResponseBase
    {
        /// <summary>
        /// 公告列表
        /// </summary>
        private List<AnnouncementInfo> annInfo;

        public virtual List<AnnouncementInfo> AnnInfo
        {
            get { return annInfo; }
            set { annInfo = value; }
        }
    }
}
