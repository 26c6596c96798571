/*
 * Holds one knowledge base article record: identifiers, product and category, title and content,
 * file names, area, module and business fields, update and publish details, a list of detail rows
 * and two permission flags.
 */
using System;
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.KnowledgeBase.Model
{
    public class KbInfo
    {
        private List<KbDetail> _kbDetails;
        public string syncId { get; set; }
        public long id { get; set; }
        public long sid { get; set; }
        public long eid { get; set; }
        public string productCode { get; set; }
        public string productCategory { get; set; }
        public string title { get; set; }
        public string content { get; set; }
        public string contentNoHtml { get; set; }
        public string keyWords { get; set; }
        public string fileName { get; set; }
        public string fileNameV2 { get; set; }
        public string previewImageFileName { get; set; }
        public string category { get; set; }
        public string md5Str { get; set; }
        public string validCode { get; set; }
        /// <summary>
        /// isWeChatSearched is a string rather than a bool, so any check on it compares text.
        /// </summary>
        public string isWeChatSearched { get; set; }
        public string lang { get; set; }
        public string displayName { get; set; }
        public string source { get; set; }
        public string sourceId { get; set; }
        public string applicableVersion { get; set; }
        public string targetArea { get; set; }
        public string targetAreaName { get; set; }
        public string moduleCodes { get; set; }
        public string moduleNames { get; set; }
        public string businessCodes { get; set; }
        public string businessNames { get; set; }
        public string lastUpdater { get; set; }
        public string lastUpdateName { get; set; }
        /// <summary>
        /// DateTime is a value type, so an unset lastUpdateTime or publishTime reads as
        /// DateTime.MinValue rather than null.
        /// </summary>
        public DateTime lastUpdateTime { get; set; }
        public string publisher { get; set; }
        public string publishName { get; set; }
        public DateTime publishTime { get; set; }
        public string dataSource { get; set; }
        public bool canDelete { get; set; }
        /// <summary>
        /// 是否有审批权限
        /// </summary>
        public bool hasReviewPower { get; set; }
        /// <summary>
        /// Creates and stores an empty KbDetail list on first read, so callers can add to it
        /// without a null check. Setting null makes the next read start a new empty list.
        /// </summary>
        public List<KbDetail> kbDetails
        {
            get
            {
                if (_kbDetails == null)
                {
                    _kbDetails = new List<KbDetail>();
                }
                return _kbDetails;
            }
            set { _kbDetails = value; }
        }
    }
}
