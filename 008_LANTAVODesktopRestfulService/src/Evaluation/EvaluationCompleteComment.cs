/*
 * Extends a nicknamed comment with the object's EvaluationSummary and an EvaluationPrivateStatus,
 * so one instance carries the comment, the totals and the per-user flags. Both start null and are
 * filled only when assigned.
 */
namespace LANTAVO.Desktop.RestfulService.Evaluation
{
    public class EvaluationCompleteComment : EvaluationComment2
    {
        EvaluationSummary summary;
        EvaluationPrivateStatus privateStatus;

        public EvaluationSummary Summary
        {
            get
            {
                return summary;
            }

            set
            {
                summary = value;
            }
        }

        public EvaluationPrivateStatus PrivateStatus
        {
            get
            {
                return privateStatus;
            }

            set
            {
                privateStatus = value;
            }
        }
    }
}
