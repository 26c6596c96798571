/*
 * Provides shared lookup tables for showing ratings and evaluation categories. Three tables are
 * keyed by whole-number scores stored as doubles from 0 to 10: two map a score to a text label,
 * one in Simplified and one in Traditional Chinese, and the third maps it to a Brush built from a
 * hex colour string.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace LANTAVO.Desktop.Components.Common
{
    /// <summary>
    /// All members are static dictionaries, so every caller shares the same instances. Looking up a
    /// score that is not a whole number from 0 to 10 through the indexer throws
    /// KeyNotFoundException; for example, 7.5 has no entry. Neighbouring scores share labels: 1 and
    /// 2 map to the same text, as do 3 and 4 and so on, and 0 has its own label.
    /// EvaluationCategoryTitle has keys 1 to 9 only and no entry for 0.
    /// </summary>
    public class GradeUtil
    {
        /// <summary>
        /// 评分描述
        /// </summary>
        public static Dictionary<Double,string> GradeDescrption = new Dictionary<double,string>
        {
            {0D,"暂无评价"},
            {1D,"很不满意"},
            {2D,"很不满意"},
            {3D,"不满意"},
            {4D,"不满意"},
            {5D,"尚可"},
            {6D,"尚可"},
            {7D,"满意"},
            {8D,"满意"},
            {9D,"非常满意"},
            {10D,"非常满意"},
        };
        /// <summary>
        /// 评分描述
        /// </summary>
        public static Dictionary<Double, string> GradeDescrption_CHT = new Dictionary<double, string>
        {
            {0D,"暫無評價"},
            {1D,"很不滿意"},
            {2D,"很不滿意"},
            {3D,"不滿意"},
            {4D,"不滿意"},
            {5D,"尚可"},
            {6D,"尚可"},
            {7D,"滿意"},
            {8D,"滿意"},
            {9D,"非常滿意"},
            {10D,"非常滿意"},
        };
        /// <summary>
        /// 评分颜色
        /// </summary>
        public static Dictionary<Double, Brush> GradeDescrptionColor = new Dictionary<double, Brush>
        {
            {0D,(Brush)new BrushConverter().ConvertFromString("#FFB4B5B8")},
            {1D,(Brush)new BrushConverter().ConvertFromString("#FFFF0000")},
            {2D,(Brush)new BrushConverter().ConvertFromString("#FFF97C46")},
            {3D,(Brush)new BrushConverter().ConvertFromString("#FFF7AB44")},
            {4D,(Brush)new BrushConverter().ConvertFromString("#FFFFCD00")},
            {5D,(Brush)new BrushConverter().ConvertFromString("#FFFFCD66")},
            {6D,(Brush)new BrushConverter().ConvertFromString("#FFFEDB9E")},
            {7D,(Brush)new BrushConverter().ConvertFromString("#FF91FB05")},
            {8D,(Brush)new BrushConverter().ConvertFromString("#FF9DEB33")},
            {9D,(Brush)new BrushConverter().ConvertFromString("#FF83CF11")},
            {10D,(Brush)new BrushConverter().ConvertFromString("#FF00B150")},
        };

        /// <summary>
        /// 评价标题
        /// </summary>
        public static Dictionary<Int32, string> EvaluationCategoryTitle = new Dictionary<int, string>
        {
            {1,"GadgetEvaluation"},
            {2,"VideoReview"},
            {3,"Video1"},
            {4,"CaseSatisfactionEvaluation"},
            {5,"KnowledgeReviewPrice"},
            {6,"DocumentEvaluation"},
            { 7,"CommodityEvaluation"},
            { 8,"EvaluationServicePersonnel"},
            { 9,"EvaluateIntelligentRobot"},
        };
    }
}
