/*
 * One entry in a version's notes, tied to its version by releaseVersionId and carrying an item
 * index, a numeric type, and plain and HTML descriptions for each locale suffix.
 */
using Newtonsoft.Json;

namespace LANTAVO.Desktop.RestfulService.VersionNotes
{
    public class VersionNotesItemInfo
    {
        public long releaseVersionId { get; set; }
        public long itemIndex { get; set; }
        public long type { get; set; }
        public string itemDesc { get; set; }
        public string descTW { get; set; }
        public string descHtmlTW { get; set; }
        public string descCN { get; set; }
        public string descHtmlCN { get; set; }
        public string descUS { get; set; }
        public string descHtmlUS { get; set; }
        public string descVN { get; set; }
        public string descHtmlVN { get; set; }
        public string descTH { get; set; }
        public string descHtmlTH { get; set; }
    }
}
