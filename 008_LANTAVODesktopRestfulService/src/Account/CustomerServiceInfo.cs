using Newtonsoft.Json;
using LANTAVO.Desktop.Core;

namespace LANTAVO.Desktop.RestfulService.Account
{
    /// <summary>
    /// Customer service and contract details. The three date fields are strings converted through
    /// TimeZoneTransferConverter with the format yyyyMMdd.
    /// </summary>
    public class CustomerServiceInfo
    {
        /// <summary>
        /// 客服代码
        /// </summary>
        public string CustomerServiceCode { get; set; }

        /// <summary>
        /// 客户名称
        /// </summary>
        public string CustomerName { get; set; }

        /// <summary>
        /// 产品代码
        /// </summary>
        public string ProductCode { get; set; }

        /// <summary>
        /// 产品名称
        /// </summary>
        public string ProductName { get; set; }

        /// <summary>
        /// 产品版本
        /// </summary>
        public string ProductVersion { get; set; }

        /// <summary>
        /// 维护顾问名称
        /// </summary>
        public string ServiceStaff { get; set; }

        /// <summary>
        /// 服务开始日期
        /// </summary>
        [JsonConverter(typeof(TimeZoneTransferConverter), new object[] { "yyyyMMdd" })]
        public string StartDate { get; set; }

        /// <summary>
        /// 服务结束日期
        /// </summary>
        [JsonConverter(typeof(TimeZoneTransferConverter), new object[] { "yyyyMMdd" })]
        public string EndDate { get; set; }

        /// <summary>
        /// 合同过期日期
        /// </summary>
        [JsonConverter(typeof(TimeZoneTransferConverter), new object[] { "yyyyMMdd" })]
        public string ContractExprityDate { get; set; }

        /// <summary>
        /// 合同状态
        /// </summary>
        public string ContractState { get; set; }

        /// <summary>
        /// 合同状态描述
        /// </summary>
        public string ContractStateDesc { get; set; }

        /// <summary>
        /// 特批备注
        /// </summary>
        public string SpecialNote { get; set; }

        /// <summary>
        /// 1-服务群开启；2-私有群开启
        /// </summary>
        public string HasOwnerService { get; set; }

        /// <summary>
        /// 1-服务群开启；2-私有群开启
        /// </summary>
        public string HasTextService { get; set; }
    }
}
