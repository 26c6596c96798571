using System.Windows.Controls;
using LANTAVO.Desktop.RestfulService.Evaluation.Model;
using System.Windows;

namespace LANTAVO.Desktop.Components.Common
{
    /// <summary>
    /// 评价项的打分控件集
    /// </summary>
    public class EvaluationItemStarRank
    {
        /// <summary>
        /// 评价项打分结构
        /// </summary>
        public EvaluationGradeItem EvaluationGradeItem;

        /// <summary>
        /// 评价项打分文本
        /// </summary>
        public TextBlock EvaluationGradeText;

        /// <summary>
        /// 评价项打分文本
        /// </summary>
        public TextBlock EvaluationGradeDescText;
    }
}
