/*
 * Holds one error report as plain string properties, and RecordService.RecordErrorLog posts an
 * instance as JSON to the log API's error endpoint.
 */
namespace LANTAVO.Desktop.RestfulService.Record
{
    /// <summary>
    /// 错误日志模型
    /// </summary>
    public class ErrorLog
    {
        public string UserId { get; set; }

        /// <summary>
        /// YYYY-mm-dd HH24:mi:ss.FF
        /// </summary>
        public string ErrorTime { get; set; }

        public string ErrorType { get; set; }

        public string ErrorContent { get; set; }

        public string Application { get; set; }

        public string AppVersion { get; set; }

        public string System { get; set; }
    }
}
