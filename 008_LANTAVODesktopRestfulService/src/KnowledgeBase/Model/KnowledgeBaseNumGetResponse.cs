/*
 * Extends ResponseBase with four long counters for new uploads, uploads, reads and searches. Each
 * is a virtual property backed by a private field.
 */
namespace LANTAVO.Desktop.RestfulService.KnowledgeBase.Model
{
    public class KnowledgeBaseNumGetResponse : ResponseBase
    {
        /// <summary>
        /// The backing fields start at 0, so a counter that is never set reads as 0.
        /// </summary>
        private long newUploadedNum;

        private long uploadedNum;

        private long readNum;
        private long searchNum;
        /// <summary>
        /// Because each property is virtual, a subclass can override how its count is stored or
        /// read.
        /// </summary>
        public virtual long NewUploadedNum
        {
            get
            {
                return this.newUploadedNum;
            }
            set
            {
                this.newUploadedNum = value;
            }
        }

        public virtual long UploadedNum
        {
            get
            {
                return this.uploadedNum;
            }
            set
            {
                this.uploadedNum = value;
            }
        }

        public virtual long ReadNum
        {
            get
            {
                return this.readNum;
            }
            set
            {
                this.readNum = value;
            }
        }

        public virtual long SearchNum
        {
            get { return this.searchNum; }
            set { this.searchNum = value; }
        }
    }
}
