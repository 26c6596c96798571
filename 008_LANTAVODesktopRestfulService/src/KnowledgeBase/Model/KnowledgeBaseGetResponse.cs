/*
 * Extends ResponseBase with a list of knowledge base entries, a SumPage value, four count values
 * and a list of problem classifications.
 */
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.KnowledgeBase.Model
{
    public class KnowledgeBaseGetResponse : ResponseBase
    {

        private List<KnowledgeBaseInfo> _knowledgeBaseInfo = null;

        public int SumPage { get; set; }
 
        public List<KnowledgeBaseInfo> KnowledgeBaseInfos
        {
            // Both list getters create and store an empty list on first read, so neither returns
            // null, even after null is assigned.
            get
            {
                if (_knowledgeBaseInfo == null)
                {
                    _knowledgeBaseInfo = new List<KnowledgeBaseInfo>();
                }
                return _knowledgeBaseInfo;
            }
            set
            {
                _knowledgeBaseInfo = value;
            }
        }


        /// <summary>
        /// AllCount, QaCount, TwCount and VideoCount are separate integers; nothing here keeps
        /// AllCount equal to the sum of the others.
        /// </summary>
        public int AllCount { get; set; }


        public int QaCount { get; set; }

        public int TwCount { get; set; }

        public int VideoCount { get; set; }

        private List<KnowledgeBaseClassification> _problemClassifications = null;
        public List<KnowledgeBaseClassification> ProblemClassifications
        {
            get
            {
                if (_problemClassifications == null)
                {
                    _problemClassifications = new List<KnowledgeBaseClassification>();
                }
                return _problemClassifications;
            }
            set { _problemClassifications = value; }
        }
    }
}
