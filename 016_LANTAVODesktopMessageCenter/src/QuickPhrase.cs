using System;
using System.Collections.Generic;
using LANTAVO.Desktop.RestfulService;

namespace LANTAVO.Desktop.MessageCenter
{
    /// <summary>
    /// 快捷回复
    /// </summary>
    public class QuickPhrase
    {
        /// <summary>
        /// QuickPhraseId
        /// </summary>
        public Int64 Id { get; set; }

        /// <summary>
        /// Content
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// Common
        /// </summary>
        public bool Common { get; set; }

        /// <summary>
        /// UserId
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// Sort
        /// </summary>
        public Int64 SortNO { get; set; }
    }

    /// <summary>
    /// 专用常用回复返回
    /// </summary>
    public class QuickPhraseListResponse : ResponseBase
    {
        /// <summary>
        /// Quick replies returned by the service; may be null when the response carries none.
        /// </summary>
        public List<QuickPhrase> PhraseList { get; set; }
    }

    /// <summary>
    /// 快捷回复排序
    /// </summary>
    public class QuickPhraseSort
    {
        public Int64 SortNO { get; set; }
        /// <summary>
        /// Id of the quick reply whose order is set by SortNO.
        /// </summary>
        public Int64 Quickphraseid { get; set; }
        public string UserId { get; set; }
    }

    /// <summary>
    /// 快捷回复排序返回
    /// </summary>
    public class QuickPhraseSortListResponse
    {
        /// <summary>
        /// This type does not derive from ResponseBase, so it carries no result code.
        /// </summary>
        public List<QuickPhraseSort> PhraseSortList { get; set; }
    }
}
