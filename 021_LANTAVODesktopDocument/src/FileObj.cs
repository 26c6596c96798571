/*
 * Two small models carrying a file id; only UploadFileObj maps it to the JSON property "id".
 */
namespace LANTAVO.Desktop.Document
{
    internal class FileObj
    {
        public string FileId { get; set; }
    }

    internal class UploadFileObj
    {
        [Newtonsoft.Json.JsonProperty("id")]
        public string FileId { get; set; }

    }
}
