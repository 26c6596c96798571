/*
 * Describes one login session with its ids, login and exit times, and the region used, and
 * RecordService.RecordLoginLog posts it as JSON. Times are strings, so whoever fills them sets
 * their format.
 */
namespace LANTAVO.Desktop.RestfulService.Record
{
    /// <summary>
    /// 登录日志
    /// </summary>
    public class LoginLog
    {
        public string LoginId { get; set; }
        public string StartId { get; set; }
        public string UserId { get; set; }
        public string LoginCustomer { get; set; }

        public string Application { get; set; }
        public string AppVersion { get; set; }

        public string LoginTime { get; set; }
        public string LoginType { get; set; }

        public string ExitTime { get; set; }

        public string ServiceRegion { get; set; }
        public string ConnectArea { get; set; }
    }
}
