using Newtonsoft.Json;
using System;

namespace LANTAVO.Desktop.RestfulService.Mall
{
    /// <summary>
    /// 订单状态描述
    /// </summary>
    public class OrderStateDetail
    {
        /// <summary>
        /// Id
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// userId
        /// </summary>
        public string UserId { get; set; }       
        /// <summary>
        /// 描述
        /// </summary>
        public OrderStatus OrderStatus { get; set; }
        /// <summary>
        /// 标识
        /// </summary>
        public string Operate { get; set; }
        /// <summary>
        /// 创建日期
        /// </summary>
        [JsonConverter(typeof(LANTAVO.Desktop.Core.TimeZoneTransferConverter))]
        public DateTime CreateTime { get; set; }
    }
}
