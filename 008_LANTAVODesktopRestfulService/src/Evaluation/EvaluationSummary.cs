/*
 * Holds the totals for one evaluated object, identified by CategoryId and ObjectId, as returned by
 * GetEvaluationSummary: the average grade and how many grades, upvotes and comments it has. Every
 * property only passes its private field through, so nothing here recomputes GradeAvg from the
 * counts or keeps the counts consistent.
 */
namespace LANTAVO.Desktop.RestfulService.Evaluation
{
    public class EvaluationSummary
    {
        int categoryId;
        string objectId;
        /// <summary>
        /// Reads 0 both when there are no grades and when no value was set; GradeTotalCount tells
        /// the two cases apart.
        /// </summary>
        double gradeAvg;
        int gradeTotalCount;
        int upvoteTotalCount;
        int commentTotalCount;
        /// <summary>
        /// This is a long here, while EvaluationComment.__Version__ is a string, so the two cannot
        /// be compared without conversion.
        /// </summary>
        long __version__;

        public int CategoryId
        {
            get
            {
                return categoryId;
            }

            set
            {
                categoryId = value;
            }
        }

        public string ObjectId
        {
            get
            {
                return objectId;
            }

            set
            {
                objectId = value;
            }
        }

        public double GradeAvg
        {
            get
            {
                return gradeAvg;
            }

            set
            {
                gradeAvg = value;
            }
        }

        public int GradeTotalCount
        {
            get
            {
                return gradeTotalCount;
            }

            set
            {
                gradeTotalCount = value;
            }
        }

        public int UpvoteTotalCount
        {
            get
            {
                return upvoteTotalCount;
            }

            set
            {
                upvoteTotalCount = value;
            }
        }

        public int CommentTotalCount
        {
            get
            {
                return commentTotalCount;
            }

            set
            {
                commentTotalCount = value;
            }
        }
        public long __Version__
        {
            get
            {
                return __version__;
            }

            set
            {
                __version__ = value;
            }
        }
    }

}
