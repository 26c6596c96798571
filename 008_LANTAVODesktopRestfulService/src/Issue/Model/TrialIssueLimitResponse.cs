/*
 * Adds trial issue figures to the ResponseBase fields: issues submitted, the limit, the number
 * remaining and a trial status string.
 */
namespace LANTAVO.Desktop.RestfulService.Issue.Model
{
    public class TrialIssueLimitResponse : ResponseBase
    {
        private int submitedIssueCount;

        private int limitIssueCount;

        private int remaindIssueCount;

        private string trialStatus;

        public int SubmitedIssueCount
        {
            get { return submitedIssueCount; }
            set { this.submitedIssueCount = value; }
        }

        public int LimitIssueCount
        {
            get { return limitIssueCount; }
            set { this.limitIssueCount = value; }
        }

        /// <summary>
        /// The remaining count is stored as set, not derived from limit minus submitted. The ints
        /// default to 0 and the status to null when nothing sets them.
        /// </summary>
        public int RemaindIssueCount
        {
            get { return remaindIssueCount; }
            set { this.remaindIssueCount = value; }
        }

        public string TrialStatus
        {
            get { return trialStatus; }
            set { this.trialStatus = value; }
        }

    }

}
