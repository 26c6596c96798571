using System;

namespace LANTAVO.Desktop.RestfulService.Record
{
    /// <summary>
    /// 检索有效日志
    /// </summary>
    public class SearchValidLog
    {
        /// <summary>
        /// 产品代码
        /// </summary>
        public string ProductCode { get; set; }
        /// <summary>
        /// The same leading fields as SearchInvalidLog, without the "last" search fields.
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
        /// 上次检索得到的最大知识Id
        /// </summary>
        public string bestKbId { get; set; }
        /// <summary>
        /// 本次检索是否点击Best，有一次就为true
        /// </summary>
        public string clickBest { get; set; }
    }

    /// <summary>
    /// Holds its own result flags. ResultCount and HaveSearchResult are not kept consistent by this
    /// class.
    /// </summary>
    public class SearchResultLog
    {
        /// <summary>
        /// 检索是否成功
        /// </summary>
        public bool Successed { get; set; }

        /// <summary>
        /// 检索时长
        /// </summary>
        public Int64 SearchDuration { get; set; }

        /// <summary>
        /// 知识搜索结果数量
        /// </summary>
        public int ResultCount { get; set; }

        /// <summary>
        /// 是否搜到了知识
        /// </summary>
        public bool HaveSearchResult { get; set; }
    }

    /// <summary>
    /// 搜索内容日志
    /// </summary>
    public class SearchContentLog
    {
        /// <summary>
        /// 产品代码
        /// </summary>
        public string ProductCode { get; set; }

        /// <summary>
        /// A subset of SearchValidLog: product, program, error and text only.
        /// </summary>
        public string Program { get; set; }

        public string ErrorMessage { get; set; }

        /// <summary>
        /// 输入的问题
        /// </summary>
        public string SearchText { get; set; }
    }
}
