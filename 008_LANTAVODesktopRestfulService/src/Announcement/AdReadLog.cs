/*
 * Carries the ad id, customer service code and user id that ReadAd posts.
 */
namespace LANTAVO.Desktop.RestfulService.Announcement
{
    public class AdReadLog
    {
        public long AdId { get; set; }
        public string CustomerServiceCode { get; set; }
        public string UserId { get; set; }
    }
}
