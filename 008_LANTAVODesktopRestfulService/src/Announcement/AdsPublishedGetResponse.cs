/*
 * Response shape that GetEscloudAds returns, adding an Ads list of Ad entries to the fields
 * inherited from ResponseBase.
 */
using System.Collections.Generic;
using LANTAVO.Desktop.RestfulService.Announcement;
using LANTAVO.Desktop.RestfulService.Announcement.Model;

namespace LANTAVO.Desktop.RestfulService.Announcement
{
    public class AdsPublishedGetResponse : ResponseBase
    {
        public AdsPublishedGetResponse()
        {
            // Starting with an empty list means Ads is not null right after construction.
            this.Ads = new List<Ad>(); 
        }

        /// <summary>
        /// 广告信息列表
        /// </summary>
        public List<Ad> Ads { get; set; }
    }
}
