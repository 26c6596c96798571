namespace LANTAVO.Desktop.RestfulService.Issue.Model
{
    /// <summary>
    /// 问题数量接口响应类
    /// </summary>
    public class IssueCountGetResponse : ResponseBase
    {
        /// <summary>
        /// 问题数量信息字段
        /// </summary>
        private IssueCount issueCount;
        /// <summary>
        /// 问题数量信息
        /// </summary>
        public IssueCount IssueCount
        {
            get { return issueCount; }
            set { this.issueCount = value; }
        }
    }
}
