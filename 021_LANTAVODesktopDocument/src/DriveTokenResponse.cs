/*
 * JSON model reading a drive token from the "drive-token" property of a response.
 */
using Newtonsoft.Json;

namespace LANTAVO.Desktop.Document
{
    internal class DriveTokenResponse
    {
        [JsonProperty("drive-token")]
        public string DriveToken { get; set; }
    }
}
