/*
 * Holds one problem classification as a numeric id, a name and a free-text description, with no
 * logic.
 */
namespace LANTAVO.Desktop.RestfulService.KnowledgeBase.Model
{
    public class KnowledgeBaseClassification
    {
        /// <summary>
        /// 问題分類ID
        /// </summary>
        public int ProblemClassificationId { get; set; }

        /// <summary>
        /// 問題分類名稱
        /// </summary>
        public string ProblemClassificationName { get; set; }

        public string Description { get; set; }
    }
}
