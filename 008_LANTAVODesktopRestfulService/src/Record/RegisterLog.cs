/*
 * Describes one registration attempt: who registered, how and when, whether it succeeded, and from
 * which region, IP and device. RecordService.RecordRegisterLog posts an instance as JSON to the
 * log API.
 */
namespace LANTAVO.Desktop.RestfulService.Record
{
    /// <summary>
    /// 注册日志
    /// </summary>
    public class RegisterLog
    {
        public string RegisterId { get; set; }

        public string UserId { get; set; }

        public string RegisterCustomer { get; set; }

        /// <summary>
        /// 注册方式
        /// </summary>
        public string RegisterSource { get; set; }

        public string RegisterTime { get; set; }

        /// <summary>
        /// 成功1，失败0
        /// </summary>
        public string RegisterResult { get; set; }

        public string ServiceRegion { get; set; }
        public string ConnectArea { get; set; }

        public string Ip { get; set; }

        public string DeviceName { get; set; }
    }
}
