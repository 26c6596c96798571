namespace LANTAVO.Desktop.Components.Common
{
    /// <summary>
    /// One object to rate in EvaluationGradeWindow: its category, its id and whether it is shown
    /// read-only.
    /// </summary>
    public class EvaluationGradeObject
    {
        public int Evaluation_category { get; set; }

        public string Evaluation_object { get; set; }

        public bool IsReadOnly { get; set; }
    }
}
