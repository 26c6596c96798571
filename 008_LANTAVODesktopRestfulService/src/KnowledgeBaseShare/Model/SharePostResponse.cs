using RestSharp;

namespace LANTAVO.Desktop.RestfulService.KnowledgeBaseShare.Model        
{
    /// <summary>
    /// Share result that also carries the base response fields; its properties are virtual so they
    /// can be overridden.
    /// </summary>
    public class SharePostResponse : ResponseBase
    {
        private long shareId;
        private string address;

        public virtual long ShareId
        {
            get { return shareId; }
            set { shareId = value; }
        }

        public virtual string Address
        {
            get { return address; }
            set { address = value; }
        }
    }
}
