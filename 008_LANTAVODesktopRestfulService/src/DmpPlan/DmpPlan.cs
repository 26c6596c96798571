/*
 * Plan record with identity, channel and status fields and three scheduled parts prefixed au, td
 * and ta. Each part has rule JSON or a duration, a scheduler id, a cron, an update time and a
 * status. Nested trigger-completion, timing and popup settings complete the record.
 */
namespace LANTAVO.Desktop.RestfulService.DmpPlan
{
    public class DmpPlan
    {
        public long id { get; set; }
        public string appCode { get; set; }
        public string code { get; set; }
        public string name { get; set; }
        public string dimensionCode { get; set; }
        public long typeId { get; set; }
        public string channelCode { get; set; }
        public string platformCode { get; set; }
        public string planStatus { get; set; }
        public string triggerMode { get; set; }
        /// <summary>
        /// Dates and times are raw strings here, so deserialization does no parsing or time-zone
        /// conversion.
        /// </summary>
        public string startDate { get; set; }
        public string endDate { get; set; }
        /// <summary>
        /// auRuleJson and taRuleJson hold JSON as text, which callers must parse separately.
        /// </summary>
        public string auRuleJson { get; set; }
        public long auSchedulerId { get; set; }
        public string auCron { get; set; }
        public string auUpdateTime { get; set; }
        public bool auUpdateStatus { get; set; }
        public string calculateSampleType { get; set; }
        public bool buildTag { get; set; }
        public long tagId { get; set; }
        public string tagName { get; set; }
        public long tdSchedulerId { get; set; }
        public string tdCron { get; set; }
        public string tdUpdateTime { get; set; }
        public bool tdUpdateStatus { get; set; }
        public int targetDuration { get; set; }
        public string unit { get; set; }
        public string taRuleJson { get; set; }
        public long taSchedulerId { get; set; }
        public string taCron { get; set; }
        public string taUpdateTime { get; set; }
        public bool taUpdateStatus { get; set; }
        public long creator { get; set; }
        public string creatorName { get; set; }
        public string createTime { get; set; }
        public string updateTime { get; set; }
        /// <summary>
        /// The nested settings objects are not pre-created and stay null when the payload omits
        /// them, unlike DmpPlanResponse.DmpPlanInfo.
        /// </summary>
        public DmpPlanTriggerCompletion dmpPlanTriggerCompletion { get; set; }
        public DmpPlanTimingSetting dmpPlanTimingSetting { get; set; }
        public DmpPlanTriggerPopup dmpPlanTriggerPopup { get; set; }
    }
}
