using System;

namespace LANTAVO.Desktop.RestfulService.Record
{
    /// <summary>
    /// Serialized to JSON as the body of a timed operation log entry.
    /// </summary>
    public class OperateLogDetail
    {

        /// <summary>
        /// 如果是识别码录入，对应CRM 工作项ID
        /// </summary>

        public string Id { get; set; }

        /// <summary>
        /// 开始时间
        /// </summary>
        public DateTime StartTime { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        public DateTime EndTime { get; set; }

        /// <summary>
        /// 类型相关信息
        /// </summary>
        public string OtherInfo { get; set; }

    }
}
