/*
 * Extends ResponseBase with a list of suggestions.
 */
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.KnowledgeBase.Model
{
    public class KbSuggestsGetResponse : ResponseBase
    {
        private List<KbSuggest> _kbSuggests = null;
        public List<KbSuggest> kbSuggests
        {
            // Creates an empty list on first read and stores it, so the getter never returns null,
            // even after null is assigned.
            get
            {
                if (_kbSuggests == null)
                {
                    _kbSuggests = new List<KbSuggest>();
                }
                return _kbSuggests;
            }
            set
            {
                _kbSuggests = value;
            }
        }

    }
}
