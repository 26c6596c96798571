/*
 * Converts file metadata to and from a flat string dictionary. ToDictionary writes the seven fixed
 * fields and then copies ExtensionProperties over them. TryCreateByValues reads such a dictionary
 * back, routing unknown keys into ExtensionProperties and filling an empty DisplayName and
 * Extension from Name. ExtensionProperties is left out of JSON, so extra keys survive the
 * dictionary route but not JSON serialization.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.CloudDrive
{
    public class FileMetadata
    {
        public String FileId { get; set; }
        public String Extension { get; set; }
        public string Description { get; set; }
        public long Length { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string DirectoryId { get; set; }

        private Dictionary<string, string> _extensionProperties;

        /// <summary>
        /// The property is get-only and created on first read, so it is never null and callers fill
        /// it in place.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, string> ExtensionProperties
        {
            get
            {
                if (_extensionProperties == null)
                {
                    _extensionProperties = new Dictionary<string, string>();
                }
                return _extensionProperties;
            }
        }

        public Dictionary<string, string> ToDictionary()
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            // Null field values become null entries. Length is written with ToString, so 2048
            // becomes "2048".
            dic.Add("FileId", FileId);
            dic.Add("Extension", Extension);
            dic.Add("Description", Description);
            dic.Add("Length", Length.ToString());
            dic.Add("Name", Name);
            dic.Add("DisplayName", DisplayName);
            dic.Add("DirectoryId", DirectoryId);

            // Indexer assignment lets an extension key replace a fixed field without throwing on
            // the duplicate. For example, an extension "Name" overrides the Name written above.
            foreach (var mt in ExtensionProperties)
            {
                dic[mt.Key] = mt.Value;
            }
           
            return dic;
        }

        /// <summary>
        /// Returns true on every path that completes. A Length value that is not a valid long makes
        /// long.Parse throw rather than return false, and a null values dictionary throws when
        /// enumerated.
        /// </summary>
        public static Boolean TryCreateByValues(Dictionary<string, string> values, out FileMetadata metadata)
        {
            // Defaults are empty strings and zero, so a dictionary lacking those keys still yields
            // non-null text. DirectoryId alone stays null when absent.
            metadata = new FileMetadata();
            metadata.FileId = string.Empty;
            metadata.Name = string.Empty;
            metadata.DisplayName = string.Empty;
            metadata.Description = string.Empty;
            metadata.Extension = string.Empty;
            metadata.Length = 0;

            foreach (var mt in values)
            {
                // Key matching is exact and case sensitive; unknown keys go into
                // ExtensionProperties.
                if (mt.Key == "FileId")
                    metadata.FileId = mt.Value;
                else if (mt.Key == "DirectoryId")
                    metadata.DirectoryId = mt.Value;
                else if (mt.Key == "Name")
                    metadata.Name = mt.Value;
                else if (mt.Key == "DisplayName")
                    metadata.DisplayName = mt.Value;
                else if (mt.Key == "Description")
                    metadata.Description = mt.Value;
                else if (mt.Key == "Extension")
                    metadata.Extension = mt.Value;
                else if (mt.Key == "Length")
                {
                    metadata.Length = long.Parse(mt.Value);
                }
                else
                {
                    // Add cannot meet a duplicate here, because the source dictionary's keys are
                    // unique and ExtensionProperties starts empty on this new instance.
                    metadata.ExtensionProperties.Add(mt.Key, mt.Value);
                }
            }

            // A DisplayName that is missing or given as empty falls back to Name.
            if (string.IsNullOrEmpty(metadata.DisplayName))
            {
                metadata.DisplayName = metadata.Name;
            }

            if (string.IsNullOrEmpty(metadata.Extension))
            {
                String fileName = metadata.Name;
                // The last dot must sit after the first character. "report.final.pdf" gives "pdf",
                // while ".hidden" (dot at index 0), "README" (no dot) and "archive." (nothing
                // after the dot) give an empty extension.
                if (fileName.LastIndexOf(".") > 0)
                {
                    metadata.Extension = fileName.Substring(fileName.LastIndexOf(".") + 1);
                }
                else
                {
                    metadata.Extension = string.Empty;
                }
            }

            return true;
        }
    }
}
