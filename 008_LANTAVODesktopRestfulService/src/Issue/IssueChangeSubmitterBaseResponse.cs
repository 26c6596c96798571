using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.Issue
{
        /// <summary>
        /// Envelope for a list of submitter changes; status follows HTTP codes.
        /// </summary>
        public class IssueChangeSubmitterBaseResponse
        {
            /// <summary>
            /// 200 OK 成功 4xx Client Error 客户端错误 5xx Server Error 服务端错误
            /// </summary>
            public int status { get; set; }
            public string statusDescription { get; set; }
            public List<IssueChangeSubmitterInfo> response { get; set; }
        }
}
