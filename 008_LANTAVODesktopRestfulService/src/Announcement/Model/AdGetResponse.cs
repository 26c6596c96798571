/*
 * Response of GetEscloudAd; the constructor creates an empty Ad, so Ad is not null right after
 * construction.
 */
namespace LANTAVO.Desktop.RestfulService.Announcement.Model
{
    /// <summary>
    /// 根据ID获取广告详情
    /// </summary>
    public class AdGetResponse : ResponseBase
    {
        public AdGetResponse()
        {
            this.Ad = new Ad();
        }

        public Ad Ad { get; set; }
    }
}
