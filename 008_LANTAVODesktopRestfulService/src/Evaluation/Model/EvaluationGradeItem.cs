/*
 * One graded item inside EvaluationGrade, with its own value, user and time; the time is kept as a
 * string, not a DateTime.
 */
namespace LANTAVO.Desktop.RestfulService.Evaluation.Model
{
    public class EvaluationGradeItem
    {
        public int Evaluation_item_id { get; set; }
        public string Evaluation_item_name { get; set; }
        public double Evaluation_grade_value { get; set; }
        public string Evaluation_grade_user_id { get; set; }
        public string Evaluation_grade_time { get; set; }
    }
}
