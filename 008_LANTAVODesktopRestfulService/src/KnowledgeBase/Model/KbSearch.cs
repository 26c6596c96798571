/*
 * Carries knowledge base search parameters: the query text and context such as product, program
 * and service codes, paging by page and size, language, user and data source.
 */
using Newtonsoft.Json;

namespace LANTAVO.Desktop.RestfulService.KnowledgeBase.Model
{
    public class KbSearch
    {
        public string happenedEvent { get; set; }
        public string lang { get; set; }
        public string msg { get; set; }
        public int page { get; set; }
        public string productCode { get; set; }
        public string programName { get; set; }
        public string serviceCode { get; set; }
        public long sid { get; set; }
        public int size { get; set; }
        public string userId { get; set; }
        public string way { get; set; }
        public string dataSource { get; set; }
    }
}
