/*
 * Flat record for one knowledge entry. It holds subject, answer and content texts, classification,
 * area, version, media paths, a numeric score, and tenant, supplier and message ids.
 */
using System;

namespace LANTAVO.Desktop.RestfulService.ChatFile.Model
{
    public class KnowledgeInfo
    {
        public string area { get; set; }
        public string applicable_version { get; set; }
        public string preview_image_path { get; set; }
        /// <summary>
        /// knowledge_no is a string here, while ChatFileReponse declares its knowledge_no as Int64,
        /// so values need converting when copied between them.
        /// </summary>
        public string knowledge_no { get; set; }
        public string knowledge_classification { get; set; }
        public string module { get; set; }
        public string knowledge_type { get; set; }
        public string key_words { get; set; }
        public string knowledge_subject { get; set; }
        public string language { get; set; }
        public string product_no { get; set; }
        public string response_content { get; set; }
        public double score { get; set; }
        /// <summary>
        /// tenantsid and supplier_id are Int64, while id and product_no stay strings.
        /// </summary>
        public Int64 tenantsid { get; set; }
        public int is_WeChat_Searched { get; set; }
        public string id { get; set; }
        public string original_knowledge_subject { get; set; }
        public Int64 supplier_id { get; set; }
        public string video_or_image_path { get; set; }
        public string answer {get;set;}
        public string title { get; set; }

        public string query_content { get; set; }

        public string MessageId { get; set; }
    }
}
