/*
 * Paged envelope from the version-notes list call: paging numbers, total count, first/last page
 * flags and the VersionNotesInfo records.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.VersionNotes
{
    public class VersionNotesResponse
    {
        public int pageNum { get; set; }
        public int pageSize { get; set; }
        public long total { get; set; }
        public int page { get; set; }
        public List<VersionNotesInfo> list { get; set; }
        public object extra { get; set; }
        public bool firstPage { get; set; }
        public bool lastPage { get; set; }

    }
}
