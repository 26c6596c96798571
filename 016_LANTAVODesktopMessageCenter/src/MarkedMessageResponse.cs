using System.Collections.Generic;
using LANTAVO.Desktop.RestfulService;

namespace LANTAVO.Desktop.MessageCenter
{
    /// <summary>
    /// 标记消息响应
    /// </summary>
    public class MarkedMessageResponse : ResponseBase
    {
        /// <summary>
        /// 响应结果数据
        /// </summary>
        public List<MessageRecord> Data { get; set; }
    }
}
