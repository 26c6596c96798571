/*
 * Timing settings of a plan, linked by planId, with a timing type and execution date-time,
 * interval, time, day and cron, all held as raw strings.
 */
namespace LANTAVO.Desktop.RestfulService.DmpPlan
{
    public class DmpPlanTimingSetting
    {
        public long id { get; set; }
        public long planId { get; set; }
        public string timingType { get; set; }
        public string executionDateTime { get; set; }
        public string executionInterval { get; set; }
        public string executionTime { get; set; }
        public string executionDay { get; set; }
        public string executionCron { get; set; }
        public string createTime { get; set; }
        public string updateTime { get; set; }
    }
}
