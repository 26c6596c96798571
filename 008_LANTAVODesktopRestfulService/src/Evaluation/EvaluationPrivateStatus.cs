/*
 * Carries one user's evaluation flags for an object, as returned by GetPrivateStatus: whether the
 * user upvoted, graded or commented, and the grade given.
 */
namespace LANTAVO.Desktop.RestfulService.Evaluation
{
    public class EvaluationPrivateStatus
    {
        bool upvoted;
        bool graded;
        double grade;
        bool haveComment;

        public bool Upvoted
        {
            get
            {
                return upvoted;
            }

            set
            {
                upvoted = value;
            }
        }

        public bool Graded
        {
            get
            {
                return graded;
            }

            set
            {
                graded = value;
            }
        }

        /// <summary>
        /// Grade reads 0 both when it was never set and when the user has not graded, so check
        /// Graded before treating it as a score.
        /// </summary>
        public double Grade
        {
            get
            {
                return grade;
            }

            set
            {
                grade = value;
            }
        }
        public bool HaveComment
        {
            get
            {
                return haveComment;
            }

            set
            {
                haveComment = value;
            }
        }
    }

}
