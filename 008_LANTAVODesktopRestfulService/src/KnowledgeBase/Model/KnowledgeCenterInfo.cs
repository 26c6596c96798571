/*
 * Declares two plain data holders for knowledge-center replies. KnowledgeCenterInfo describes one
 * search hit, with subject, answer, media paths, score and feedback fields. AwInfo is one
 * application-scope entry of the list that GetAwList returns. Neither class has behaviour; their
 * values are only set by whatever fills them.
 */
namespace LANTAVO.Desktop.RestfulService.KnowledgeBase.Model
{
    using System.Collections.Generic;

    public class KnowledgeCenterInfo
    {
        public string area { get; set; }
        public string applicable_version { get; set; }
        public string preview_image_path { get; set; }
        public long knowledge_no { get; set; }
        public string knowledge_classification { get; set; }
        public string module { get; set; }
        public string knowledge_type { get; set; }
        public string key_words { get; set; }
        public string knowledge_subject { get; set; }
        public string language { get; set; }
        public string product_no { get; set; }
        public string response_content { get; set; }
        public double score { get; set; }
        public long tenantsid { get; set; }
        public int is_WeChat_Searched { get; set; }
        public string id { get; set; }
        public string original_knowledge_subject { get; set; }
        public long supplier_id { get; set; }
        public string video_or_image_path { get; set; }
        public string answer { get; set; }
        public string title { get; set; }
        public List<string> feedback_data { get; set; }
        public string query_content { get; set; }
        public string MessageId { get; set; }
    }

    public class AwInfo
    {
        /// <summary>
        /// Nullable, so a missing value stays null and can be told apart from false.
        /// </summary>
        public bool? data { get; set; }
        public string serviceRegion { get; set; }
        public string applicationCode { get; set; }
    }
}
