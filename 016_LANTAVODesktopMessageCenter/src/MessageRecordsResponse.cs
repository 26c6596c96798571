/*
 * A response that carries a list of MessageRecord items along with the ResponseBase fields.
 */
using System.Collections.Generic;
using RestSharp;
using LANTAVO.Desktop.RestfulService;

namespace LANTAVO.Desktop.MessageCenter
{
    /// <summary>
    /// 消息中心Api
    /// </summary>
    public class MessageRecordsResponse:ResponseBase
    {
        public List<MessageRecord> RecordList {get;set;}
    }
}
