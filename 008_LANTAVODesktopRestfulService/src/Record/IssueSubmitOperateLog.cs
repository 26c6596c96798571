/*
 * Gathers what happened around one issue submission: the search text and result, the knowledge
 * items clicked, and whether an issue was submitted. RecordService.RecordIssueSubmitOperationLog
 * posts an instance as JSON to the log API.
 */
using System;

namespace LANTAVO.Desktop.RestfulService.Record
{
    //issue提交档位操作记录
    public class IssueSubmitOperateLog
    {
        public Int64 sid { get; set; }
        public string serviceCode { get; set; }
        public string productCode { get; set; }
        public string userId { get; set; }
        public string type { get; set; }
        public string searchText { get; set; }
        public string searchResult { get; set; }
        /// <summary>
        /// These flags are bool?, so a flag left unset stays null and is not the same as false.
        /// </summary>
        public bool? chatFileEffectiveResult { get; set; }
        public bool? submitIssue { get; set; }
        public string issueId { get; set; }
        public string clickKBs { get; set; }
        public bool? clickBestResult { get; set; }
        public bool? invalidChatFileKnowledgeNo { get; set; }
        public string isHelpful { get; set; }
        public string chatfileKnowledgeNoList { get; set; }
        public string optResidenceTime { get; set; }
        public string issueClassification { get; set; }
    }
}
