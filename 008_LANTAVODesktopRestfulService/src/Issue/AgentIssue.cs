namespace LANTAVO.Desktop.RestfulService.Issue
{
    /// <summary>
    /// Reseller quota; Percent comes as a string from the server and is not computed from the two
    /// counts.
    /// </summary>
    public class AgentIssue
    {
        /// <summary>
        /// 代理商产品限制数
        /// </summary>
        public int AgentLimitIssueCount { get; set; }

        /// <summary>
        /// 已使用问题数
        /// </summary>
        public int UsedCount { get; set; }

        /// <summary>
        /// 已用比例
        /// </summary>
        public string Percent { get; set; }
    }
}
