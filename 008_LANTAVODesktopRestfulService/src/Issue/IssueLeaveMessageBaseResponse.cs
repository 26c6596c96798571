using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.Issue
{
    /// <summary>
    /// Envelope for ticket messages; status follows HTTP codes.
    /// </summary>
    public class IssueLeaveMessageBaseResponse
    {
        /// <summary>
        /// 200 OK 成功 4xx Client Error 客户端错误 5xx Server Error 服务端错误
        /// </summary>
        public int status { get; set; }
        public string statusDescription { get; set; }
        public List<IssueLeaveMessageInfo> response { get; set; }
       
    }
}
