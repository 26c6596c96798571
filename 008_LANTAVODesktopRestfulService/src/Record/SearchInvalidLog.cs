namespace LANTAVO.Desktop.RestfulService.Record
{
    /// <summary>
    /// 检索无效日志
    /// </summary>
    public class SearchInvalidLog
    {
        /// <summary>
        /// 产品代码
        /// </summary>
        public string ProductCode { get; set; }

        /// <summary>
        /// Mixed casing of names carries into the JSON field names.
        /// </summary>
        public string Program { get; set; }

        public string ErrorMessage { get; set; }

        /// <summary>
        /// 输入的问题
        /// </summary>
        public string SearchText { get; set; }

        /// <summary>
        /// 检索得到的最大KnowledgeNo
        /// </summary>
        public string KbId { get; set; }
        /// <summary>
        /// 检索得到的知识数
        /// </summary>
        public int searchResultCount { get; set; }
        /// <summary>
        /// 上次检索程序名称
        /// </summary>
        public string lastProgram { get; set; }
        /// <summary>
        /// 上次检索错误消息
        /// </summary>
        public string lastErrorMessage { get; set; }
        /// <summary>
        /// 上次检索输入的问题
        /// </summary>
        public string lastSearchText { get; set; }
        /// <summary>
        /// 上次检索结果数
        /// </summary>
        public int lastSearchResultCount { get; set; }
        /// <summary>
        /// 上次检索得到的最大知识Id
        /// </summary>
        public string bestKbId { get; set; }
        /// <summary>
        /// 本次检索是否点击Best，有一次就为true
        /// </summary>
        public string clickBest { get; set; }
    }
}
