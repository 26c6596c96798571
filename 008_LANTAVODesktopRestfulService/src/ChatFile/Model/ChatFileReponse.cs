/*
 * Holds a chat-file answer: knowledge number and type, answer texts, related knowledge entries,
 * error fields, message id and query text.
 */
using System;
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.ChatFile.Model
{
    public class ChatFileReponse : ResBase
    {
        public Int64 knowledge_no { get; set;}
        public string knowledge_type { get; set;}
        public string original_knowledge_subject { get; set;}
        public string answer { get; set;}
        private List<KnowledgeInfo> _knowledgeList;
        /// <summary>
        /// The getter creates an empty list on first read, so reading never yields null, even after
        /// null is assigned through the setter.
        /// </summary>
        public List<KnowledgeInfo> knowledgeList { get { if (_knowledgeList == null) { _knowledgeList = new List<KnowledgeInfo>(); } return _knowledgeList; } set { _knowledgeList = value; } }
        public string original_answer { get; set; }
        public string chatAPIError { get; set; }
        public string chatAPIFail { get; set; }

        public string MessageId { get; set; }

        public string query_content { get; set; }
    }
}
