using System;

namespace LANTAVO.Desktop.RestfulService.Record
{
    /// <summary>
    /// 操作记录日志
    /// </summary>
    public class OperateRecordLog
    {
        /// <summary>
        /// 服务工单编号
        /// </summary>
        public string serviceCode { get; set; }
        /// <summary>
        /// 操作人
        /// </summary>
        public string userId { get; set; }
        /// <summary>
        /// 责任角色
        /// </summary>
        public string role { get; set; }
        /// <summary>
        /// 标题
        /// </summary>
        public string title { get; set; }
        /// <summary>
        /// 处理详情
        /// </summary>
        public string content { get; set; }
        /// <summary>
        /// 操作时间
        /// </summary>
        public string operateTime { get; set; }
     
        /// <summary>
        /// 操作渠道
        /// </summary>
        public string operateFrom { get; set; }
        /// <summary>
        /// 服务器
        /// </summary>
        public string serviceRegion { get; set; }
        /// <summary>
        /// Both ids are 64-bit. Zero is what an unset value serializes as.
        /// </summary>
        public Int64 sid { get; set; }
        public Int64 eid { get; set; }
    }
}
