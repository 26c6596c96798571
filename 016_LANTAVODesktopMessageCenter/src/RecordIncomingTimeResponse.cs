/*
 * Same shape as RecordDateResponse: ResponseBase fields plus Data as a list of rows, each row a
 * list of strings.
 */
using System;
using System.Collections.Generic;
using LANTAVO.Desktop.RestfulService;

namespace LANTAVO.Desktop.MessageCenter
{
    /// <summary>
    /// 未回复客户消息记录时间响应
    /// </summary>
    public class RecordIncomingTimeResponse : ResponseBase
    {
        /// <summary>
        /// 响应数据
        /// </summary>
        public List<List<String>> Data
        {
            get;
            set;
        }
    }
}
