using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.KnowledgeBase.Model
{
    /// <summary>
    /// Holds one knowledge base entry: id, title, content, category, MD5 string, file and preview
    /// names, applicable version and its problem classifications.
    /// </summary>
    public class KnowledgeBaseInfo
    {
        private List<KnowledgeBaseClassification> _problemclassifications;

        public long KnowledgeBaseId { get; set; }

        public string Title { get; set; }

        public string Content { get; set; }

        public string KnowledgeBaseCategory { get; set; }

        public string Md5Str { get; set; }

        public string IsWechatSearched { get; set; }

        public string FileName { get; set; }

        public string PreviewImageFileName { get; set; }

        public string ApplicableVersion { get; set; }
        public List<KnowledgeBaseClassification> ProblemClassifications
        {
            // The null-coalescing assignment creates and stores an empty list on the first read,
            // so the getter never returns null.
            get { return _problemclassifications ?? (_problemclassifications = new List<KnowledgeBaseClassification>()); }
            set { _problemclassifications = value; }
        }
    }
}
