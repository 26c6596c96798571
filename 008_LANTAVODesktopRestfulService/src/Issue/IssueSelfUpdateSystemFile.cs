using System.Collections.Generic;
using Newtonsoft.Json;
using LANTAVO.Desktop.Core;

namespace LANTAVO.Desktop.RestfulService.Issue
{
    /// <summary>
    /// One file uploaded to a ticket; the string time fields pass through
    /// TimeZoneTransferConverter.
    /// </summary>
    public class IssueSelfUpdateSystemFile
    { 
        public IssueSelfUpdateSystemFile() {
            // serial starts empty and shipmentSid starts null, meaning no shipment.
            serial = new List<Serial>();
            shipmentSid = null;
        }
        public long id { get; set; }

        /// <summary>
        /// 问题单编号
        /// </summary>
        public long issueId { get; set; }
        /// <summary>
        /// 客户事件ID
        /// </summary>
        public string crmId { get; set; }
        /// <summary>
        /// 上传类型（EXE或者DLL）
        /// </summary>
        public string updateType { get; set; }
        /// <summary>
        /// 文件名
        /// </summary>
        public string fileName { get; set; }
        /// <summary>
        /// 文件路径
        /// </summary>
        public string fileUrl { get; set; }
        /// <summary>
        /// The attribute sits before the doc comment yet still applies to uploadTime.
        /// </summary>
        [JsonConverter(typeof(TimeZoneTransferConverter))]
        /// <summary>
        /// 文件上传时间
        /// </summary>
        public string uploadTime { get; set; }
        /// <summary>
        /// 文件上传者
        /// </summary>
        public string uploadUser { get; set; }
        /// <summary>
        /// Converted the same way as uploadTime.
        /// </summary>
        [JsonConverter(typeof(TimeZoneTransferConverter))]
        /// <summary>
        /// 上传文件的阅读时间
        /// </summary>
        public string readTime { get; set; }
        /// <summary>
        /// 上传文件的阅读者
        /// </summary>
        public string readUser { get; set; }
        /// <summary>
        /// Time-zone converted as well.
        /// </summary>
        [JsonConverter(typeof(TimeZoneTransferConverter))]
        /// <summary>
        /// 操作时间
        /// </summary>
        public string operationTime { get; set; }
        /// <summary>
        /// 操作者
        /// </summary>
        public string operationUser { get; set; }
        /// <summary>
        /// 操作结果
        /// </summary>
        public string operationResultDes { get; set; }
        /// <summary>
        /// 操作结果枚举
        /// </summary>
        public string operationStatus { get; set; }
        /// <summary>
        /// The invalidation time is time-zone converted; invalidStatus below holds the flag itself.
        /// </summary>
        [JsonConverter(typeof(TimeZoneTransferConverter))]
        /// <summary>
        /// 失效时间
        /// </summary>
        public string invalidTime { get; set; }
        /// <summary>
        /// 失效人
        /// </summary>
        public string invalidUser { get; set; }
        /// <summary>
        /// 失效原因
        /// </summary>
        public string invalidReason { get; set; }
        /// <summary>
        /// 是否失效
        /// </summary>
        public bool invalidStatus { get; set; }
        /// <summary>
        /// 产生上传考的工号
        /// </summary>
        public string maderWorkNo { get; set; }
        /// <summary>
        /// 生成上传考人的姓名
        /// </summary>
        public string maderName { get; set; }

        /// <summary>
        /// 提单人工号
        /// </summary>
        public string businessWorkNo { get; set; }
        /// <summary>
        /// 客户服务工号
        /// </summary>
        public string secretaryWorkNo { get; set; }
        /// <summary>
        /// 问题状态 1：pending(挂起)2：destory(销毁) 0：空闲(完好的)
        /// </summary>
        public string issueStatus { get; set; }
        /// <summary>
        /// 是否失效 的显示值
        /// </summary>
        public string invalidStatusDisplay { get; set; }
        /// <summary>
        /// 操作结果的显示值
        /// </summary>
        public string operationStatusDisplay { get; set; }
        /// <summary>
        /// 出货单编码
        /// </summary>
        public long? shipmentSid { get; set; }
        /// <summary>
        /// 授权状态
        /// </summary>
        public string authStatus { get; set; }
        /// <summary>
        /// 查验人工号
        /// </summary>
        public string checkerWorkNo { get; set; }
        /// <summary>
        /// 序号集合
        /// </summary>
        public List<Serial> serial { get; set; }
    }

    /// <summary>
    /// One serial number tied to a shipment, with its license status.
    /// </summary>
    public class Serial
    {
        /// <summary>
        /// 序号唯一id
        /// </summary>
        public long sid { get; set; }
        /// <summary>
        /// 出货单唯一id
        /// </summary>
        public long shipmentSid { get; set; }
        /// <summary>
        /// 序号
        /// </summary>
        public string serial { get; set; }
        /// <summary>
        /// 授权状态
        /// </summary>
        public string status { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string remark { get; set; }
    }
}
