/*
 * Groups the self-update upload record, the self-update log entry and the issue progress for one
 * issue into a single object.
 */
namespace LANTAVO.Desktop.RestfulService.Issue
{
    public class IssueSelfUpdateInfo
    {
        /// <summary>
        /// Creates all three parts up front, so code reading a new instance finds non-null objects
        /// until a caller replaces them.
        /// </summary>
        public IssueSelfUpdateInfo()
        {
            issueSelfUpdateSystemFile = new IssueSelfUpdateSystemFile();
            issueSelfUpdateSystemLog = new IssueSelfUpdateSystemLog();
            issueProgress = new IssueProgress();
        }
        /// <summary>
        /// 系统自动上载信息
        /// </summary>
        public IssueSelfUpdateSystemFile issueSelfUpdateSystemFile { get; set; }
        /// <summary>
        /// 系统自动更新状态信息
        /// </summary>
        public IssueSelfUpdateSystemLog issueSelfUpdateSystemLog { get; set; }
        /// <summary>
        /// 问题单进度信息列表
        /// </summary>
        public IssueProgress issueProgress { get; set; }
    }
}
