namespace LANTAVO.Desktop.RestfulService.Issue
{
    /// <summary>
    /// One change of ticket submitter, holding operator, before and after ids, names and emails.
    /// </summary>
    public class IssueChangeSubmitterInfo
    {
        public long id { get; set; } 
        /// <summary>
        /// 问题代码
        /// </summary>
        public string issueId { get; set; }
        /// <summary>
        /// 操作人员id
        /// </summary>
        public string operatorId { get; set; }

        public string operatorWorkno { get; set; }

        /// <summary>
        /// 操作人员姓名
        /// </summary> 
        public string operatorName { get; set; }

        public string operatorEmail { get; set; }
        /// <summary>
        /// 问题变更原始提单人
        /// </summary>
        public string beforeSubmiter { get; set; }
        /// <summary>
        /// 问题变更原始提单人名
        /// </summary>
        public string beforeSubmiterName { get; set; }

        public string beforeEmail { get; set; }
        /// <summary>
        /// 问题变更修改提单人
        /// </summary>
        public string afterSubmiter { get; set; }
        /// <summary>
        /// 问题变更修改提单人名
        /// </summary>
        public string afterSubmiterName { get; set; }

        public string afterEmail { get; set; }

        /// <summary>
        /// 变更原因
        /// </summary>
        public string changeReson { get; set; }
        /// <summary>
        /// 变更时间
        /// </summary>
        public string changeTime { get; set; }

        /// <summary>
        /// Kept as a string, just as the server sends it.
        /// </summary>
        public string originalContactId { get; set; }
    }
}
