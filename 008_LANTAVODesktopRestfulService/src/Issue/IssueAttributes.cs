/*
 * Pairs an issue classification code with its display text, as a plain data holder with no logic.
 */
namespace LANTAVO.Desktop.RestfulService.Issue
{
    public class IssueAttributes
    {
        /// <summary>
        /// 问题类别显示值
        /// </summary>
        public string IssueClassificationDesc { get; set; }

        /// <summary>
        /// 问题类别
        /// </summary>
        public string IssueClassification { get; set; }
    }
}
