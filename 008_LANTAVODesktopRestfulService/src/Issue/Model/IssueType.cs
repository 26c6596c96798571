namespace LANTAVO.Desktop.RestfulService.Issue.Model
{
    /// <summary>
    /// 客服Issue类型
    /// </summary>
    public enum IssueType
    {
        /// <summary>
        /// 生产
        /// </summary>
        P,

        /// <summary>
        /// 开发
        /// </summary>
        U,
    }
}
