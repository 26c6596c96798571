/*
 * Settings record for one product and region. Most switches are nullable booleans, and the
 * ordering and platform choices are plain strings.
 */
namespace LANTAVO.Desktop.RestfulService.Account
{
    public class ProductSettingInfo
    {
        public long id { get; set; }
        public long sid { get; set; }
        public string productCode { get; set; }
        public string productCategory { get; set; }
        public string serviceRegion { get; set; }
        public string regionDisplayName { get; set; }
        /// <summary>
        /// Nullable, so a value missing from the source stays null and can be told apart from an
        /// explicit false.
        /// </summary>
        public bool? showIssueDifficultyLevel { get; set; }
        public bool? showOptimumSolution { get; set; }
        public bool? issueChatFileSearch { get; set; }
        public bool? issueOptSolChatFileSearch { get; set; }
        public bool? showChatfileHelpful { get; set; }
        public bool? checkInvalidKnowledgeNo { get; set; }
        /// <summary>
        /// 是否要进行合并相同智能问题
        /// </summary>
        public bool? isMergeSmartIssue { get; set; }


        /// <summary>
        /// Stored as raw strings. Nothing here parses or validates the order they describe.
        /// </summary>
        public string textServcieAIsearchOrder { get; set; }

        public string issueOptSearchOrder { get; set; }

        public string knowledgeOptSearchOrder { get; set; }

        /// <summary>
        /// 展示优化方案的来源平台
        /// 1-优先来源于狄金平台，狄金平台优化方案没有时显示es平台；
        /// 2-优先来源于es优化方案，es没有时显示狄金平台。
        /// 3-同时显示两个平台的
        /// </summary>
        public string showIssueOptPlatform { get; set; }
    }
}
