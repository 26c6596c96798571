/*
 * JSON models for file information from the document server. FileInfoObj carries the id,
 * description, size, names and directory. MataData nests a second copy of size, display name and
 * directory, together with the extension and a free-form string dictionary.
 */
using Newtonsoft.Json;

namespace LANTAVO.Desktop.Document
{
    public class FileInfoObj
    {
        [JsonProperty("id")]
        public string FileId { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("size")]
        public long Size { get; set; }
        /// <summary>
        /// Excluded from JSON, so it is neither read from nor written to the payload and only holds
        /// a value set in code.
        /// </summary>
        [JsonIgnore]
        public int Length { get; set; }

        //文件名称
        [JsonProperty("fileName")]
        public string FileName { get; set; }

        [JsonProperty("directoryId")]
        public string DirectoryId { get; set; }

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        /// <summary>
        /// Initialized to an empty object, so a new instance has non-null metadata even before any
        /// JSON is read.
        /// </summary>
        [JsonProperty("metadata")]
        public MataData MataData = new MataData();
    }

    public class MataData
    {
        [JsonProperty("size")]
        public long Size { get; set; }

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        [JsonProperty("extension")]
        public string Extension { get; set; }

        [JsonProperty("directoryId")]
        public string DirectoryId { get; set; }

        /// <summary>
        /// Stays null until set, so code reading ExtensionProperties has to allow for null.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, string> _extensionProperties;
        [JsonProperty("extensionProperties")]
        public System.Collections.Generic.Dictionary<string, string> ExtensionProperties
        {
            get
            {
                return this._extensionProperties;
            }
            set
            {
                this._extensionProperties = value;
            }
        }

    }
}
