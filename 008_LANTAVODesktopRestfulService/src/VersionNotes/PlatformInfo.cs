/*
 * Data model for one platform record in version-notes responses, with an id, a source key,
 * per-locale display names and an enabled flag.
 */
using Newtonsoft.Json;
using LANTAVO.Desktop.Domain;

namespace LANTAVO.Desktop.RestfulService.VersionNotes
{
    public class PlatformInfo
    {
        public long id { get; set; }
        public string source { get; set; }
        public string sourceName { get; set; }
        public string sourceNameTW { get; set; }
        public string sourceNameCN { get; set; }
        public string sourceNameUS { get; set; }
        public string sourceNameVN { get; set; }
        public string sourceNameTH { get; set; }
        public bool enable { get; set; }
    }
}
