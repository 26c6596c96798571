/*
 * Extends ResponseBase with a FileStream for a knowledge base file.
 */
using System.IO;

namespace LANTAVO.Desktop.RestfulService.KnowledgeBase.Model
{
    public class KnowledgeBaseFileGetResponse : ResponseBase
    {

        private FileStream knowledgeBaseFile = null;


        /// <summary>
        /// Only stores the stream; this class never opens or closes it, so whoever holds it must
        /// dispose it.
        /// </summary>
        public virtual FileStream KnowledgeBaseFile
        {
            get
            {
                return knowledgeBaseFile;
            }
            set
            {
                knowledgeBaseFile = value;
            }
        }


    }
}
