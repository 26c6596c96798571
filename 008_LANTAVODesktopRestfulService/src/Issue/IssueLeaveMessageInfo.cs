using RestSharp.Deserializers;
using LANTAVO.Common;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Configuration;
using Newtonsoft.Json;

namespace LANTAVO.Desktop.RestfulService.Issue
{
    /// <summary>
    /// One message left on a ticket; the times are plain strings with no time-zone conversion here.
    /// </summary>
    public class IssueLeaveMessageInfo
    {
        public long status { get; set; }

        public long issueId { get; set; }

        /// <summary>
        /// issue_progress的表名id
        /// </summary>
        public long issueProgressId { get; set; }

        /// <summary>
        /// 客户事件ID
        /// </summary>
        public string crmId { get; set; }

        /// <summary>
        /// 提交时间
        /// </summary>
        public string submitTime { get; set; }

        /// <summary>
        /// 提交用户名
        /// </summary>
        public string submiter { get; set; }

        /// <summary>
        /// 进度描述
        /// </summary>
        public string description { get; set; }

        /// <summary>
        /// 阅读时间
        /// </summary>
        public string readTime { get; set; }

        /// <summary>
        /// 阅读人
        /// </summary>
        public string readUser { get; set; }

        /// <summary>
        /// 操作人员的编码来源：Login.EMPLOYEE_AD_ACCOUNT;
        /// </summary>
        public string source { get; set; }

        /// <summary>
        /// The status held as a string, separate from the numeric status field above.
        /// </summary>
        public string issueStstus { get; set; }
    }
}
