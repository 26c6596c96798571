namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// Evaluation categories (evaluation_category of the evaluation service) that the issue panel
    /// reads: 3 is the ticket's satisfaction grade, the category IssueView rates tickets with and
    /// EvaluationGradeWindow posts a ticket summary for.
    /// </summary>
    public enum EvaluationGradeType
    {
        Issue = 3
    }
}
