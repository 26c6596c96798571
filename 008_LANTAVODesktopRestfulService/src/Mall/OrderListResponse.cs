using System.Collections.Generic;
using Newtonsoft.Json;
using LANTAVO.Desktop.Core;

namespace LANTAVO.Desktop.RestfulService.Mall
{
    /// <summary>
    /// OrderListForU的值
    /// </summary>
    public class OrderListResponse : ResponseBase
    {
        /// <summary>
        /// 初始化
        /// </summary>
        public OrderListResponse()
        {
        }

        /// <summary>
        /// 得到或设置OrderListForU的值 
        /// </summary>
        public List<Order> OrderList { get; set; }
    }
}
