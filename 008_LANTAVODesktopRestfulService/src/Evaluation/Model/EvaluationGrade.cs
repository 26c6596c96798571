/*
 * Holds one user's grade for an evaluated object, together with per-item grades and comments.
 * GetEvaluationGrade returns it inside EvaluationGradeGetResponse, and SubmitEvaluationGrade posts
 * it.
 */
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.Evaluation.Model
{
    public class EvaluationGrade
    {
        /// <summary>
        /// Both lists start empty, not null, so items can be added to a new grade without a null
        /// check.
        /// </summary>
        public EvaluationGrade()
        {
            EvaluationGradeItems = new List<EvaluationGradeItem>();
            EvaluateComments = new List<EvaluationComment2>();
        }

        public int Evaluation_category_id { get; set; }

        public string Evaluation_object_id { get; set; } 

        public string Evaluation_grade_time { get; set; }

        public string Evaluation_grade_user_id { get; set; }

        public double Evaluation_grade_value { get; set; }

        public List<EvaluationGradeItem> EvaluationGradeItems { get; set; }

        public List<EvaluationComment2> EvaluateComments { get; set; }
    }

    public class EvaluationGradeGetResponse : ResponseBase
    {
        public EvaluationGrade EvaluationGrade { get; set; }
    }
}
