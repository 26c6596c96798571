/*
 * Extends ResponseBase with a list of knowledge base articles and a totalCount.
 */
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.KnowledgeBase.Model
{
    public class KbsGetResponse : ResponseBase
    {
        private List<KbInfo> _kbs = null;
        public List<KbInfo> kbs
        {
            // The list is created empty on first read and stored, so it is never returned as null.
            get
            {
                if (_kbs == null)
                {
                    _kbs = new List<KbInfo>();
                }
                return _kbs;
            }
            set
            {
                _kbs = value;
            }
        }

        public int totalCount { get; set; }

    }
}
