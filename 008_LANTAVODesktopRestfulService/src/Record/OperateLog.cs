using System;

namespace LANTAVO.Desktop.RestfulService.Record
{
    /// <summary>
    /// 操作日志
    /// </summary>
    public class OperateLog
    {
        /// <summary>
        /// 唯一标示值（不设置使用默认唯一值）
        /// </summary>
        public string OperateId { get; set; }

        /// <summary>
        /// 登录标示值
        /// </summary>
        public string LoginId { get; set; }

        /// <summary>
        /// 操作人
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// 操作类别：Enum-OperateType
        /// </summary>
        public string OperateType { get; set; }

        /// <summary>
        /// 操作内容
        /// </summary>
        public string OperateContent { get; set; }

        /// <summary>
        /// 操作时间
        /// </summary>
        public string OperateTime { get; set; }

        /// <summary>
        /// 当前网页
        /// </summary>
        public string CurrentPage { get; set; }

        /// <summary>
        /// 下一个网页
        /// </summary>
        public string NextPage { get; set; }

        /// <summary>
        /// 操作结果
        /// </summary>
        public string OperateResult { get; set; }

        /// <summary>
        /// 操作服务器
        /// </summary>
        public string ServiceRegion { get; set; }

        /// <summary>
        /// ServiceRegion and ConnectArea are separate fields.
        /// </summary>
        public string ConnectArea { get; set; }

        //EasyClound_Id
        public Int64 Sid { get; set; }
        /// <summary>
        /// Int64, like Sid.
        /// </summary>
        public Int64 Eid { get; set; }

        /// <summary>
        /// 数据来源：1：客户端；2：小程序
        /// </summary>
        public string DataSource { get; set; }
    }
}
