/*
 * Completion-trigger settings of a plan, linked by planId. They hold an event code with its rule
 * JSON, a trigger type, an integer delay with its unit, and join limits by type, day and count.
 */
namespace LANTAVO.Desktop.RestfulService.DmpPlan
{
    public class DmpPlanTriggerCompletion
    {
        public long id { get; set; }
        public long planId { get; set; }
        public string eventCode { get; set; }
        public string eventRuleJson { get; set; }
        public string triggerType { get; set; }
        public int delayDuration { get; set; }
        public string unit { get; set; }
        public string joinLimitType { get; set; }
        public int joinLimitDay { get; set; }
        public int joinLimitCount { get; set; }
        public string createTime { get; set; }
        public string updateTime { get; set; }
    }
}
