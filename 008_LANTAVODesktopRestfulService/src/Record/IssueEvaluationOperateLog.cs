/*
 * Carries one operation record keyed by crmId and userId, and
 * RecordService.RecordIssueEvaluationOperateLog posts an instance as JSON to the log API.
 */
namespace LANTAVO.Desktop.RestfulService.Record
{
    /// <summary>
    /// 问题改善操作日志：对问题解决方案进行操作和反馈的日志
    /// </summary>
    public class IssueEvaluationOperateLog
    {
        public string crmId { get; set; }
        public string userId { get; set; }
        public string operateTime { get; set; }
        public string operateType { get; set; }
    }
}
