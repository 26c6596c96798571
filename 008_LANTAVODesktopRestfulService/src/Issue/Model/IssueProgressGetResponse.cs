namespace LANTAVO.Desktop.RestfulService.Issue.Model
{
    /// <summary>
    /// 问题进度接口响应类
    /// </summary>
    public class IssueProgressGetResponse : ResponseBase
    {
        /// <summary>
        /// 问题字段
        /// </summary>
        private Issue issue;

        /// <summary>
        /// 问题
        /// </summary>
        public Issue Issue
        {
            get { return issue; }
            set { this.issue = value; }
        }
    }
}
