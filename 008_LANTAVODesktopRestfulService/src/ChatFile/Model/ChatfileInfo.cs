/*
 * Holds an answer with its original text, an invalid-answer flag, an error string and knowledge
 * entries. knowledgeList is created empty on first read, so it is never null.
 */
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.ChatFile.Model
{
    public class ChatfileInfo
    {
        private List<KnowledgeInfo> _knowledgeList;
        public string answer { get; set; }
       
        public string original_answer { get; set; }
        public bool invalidChatFileAnswer { get; set; }
        public List<KnowledgeInfo> knowledgeList { get { if (_knowledgeList == null) { _knowledgeList = new List<KnowledgeInfo>(); } return _knowledgeList; } set { _knowledgeList = value; } }

        public string error { get; set; }

    }
}
