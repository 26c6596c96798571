/*
 * One release version record from the version-notes endpoints, with version and platform
 * identifiers, an embedded PlatformInfo, status, audit fields and its list of note items.
 */
using Newtonsoft.Json;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Domain;
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.VersionNotes
{
    public class VersionNotesInfo
    {
       /// <summary>
       /// Starts items as an empty list, so a record whose JSON omits items has no entries rather
       /// than null.
       /// </summary>
       public VersionNotesInfo() {
            this.items = new List<VersionNotesItemInfo>();
        }
        public long id { get; set; }
        public long index { get; set; }
        /// <summary>
        /// The timestamp properties stay strings and are run through TimeZoneTransferConverter
        /// whenever they are serialized or deserialized.
        /// </summary>
        [JsonConverter(typeof(TimeZoneTransferConverter))]
        public string createtime { get; set; }
        public string versionName { get; set; }
        public long sid { get; set; }
        public long platformId { get; set; }
        public PlatformInfo platform { get; set; }
        [JsonConverter(typeof(TimeZoneTransferConverter))]
        public string releaseTime { get; set; }
        public string versionStatus { get; set; }
        public string createUser { get; set; }
        [JsonConverter(typeof(TimeZoneTransferConverter))]
        public string updateTime { get; set; }
        public string updateUser { get; set; }
        public string lang { get; set; }
        public string langStr { get; set; }
        public string langDescStr { get; set; }
        public List<VersionNotesItemInfo> items { get; set; }
    }
}
