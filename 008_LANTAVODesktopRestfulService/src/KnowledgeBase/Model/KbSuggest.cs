/*
 * Holds one suggested knowledge base entry, linked to an article by kbId. It carries a title,
 * category, product, language, audit details, a sortNo value and a preview image name.
 */
using System;

namespace LANTAVO.Desktop.RestfulService.KnowledgeBase.Model
{
    public class KbSuggest
    {
        public long id { get; set; }
        public long sid { get; set; }
        public long kbId { get; set; }
        public string title { get; set; }
        public string category { get; set; }
        public string productCode { get; set; }
        public string productCategory { get; set; }
        public string lang { get; set; }
        public string displayName { get; set; }
        public string validCode { get; set; }
        public string lastUpdater { get; set; }
        public string lastUpdateName { get; set; }
        /// <summary>
        /// Both timestamps are DateTime values, so an unset one reads as DateTime.MinValue.
        /// </summary>
        public DateTime lastUpdateTime { get; set; }
        public DateTime publishTime { get; set; }
        public int sortNo { get; set; }
        public string previewImageFileName { get; set; }
        public string dataSource { get; set; }
    }
}
