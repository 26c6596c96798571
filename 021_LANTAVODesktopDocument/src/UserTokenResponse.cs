/*
 * JSON model reading a user token from the "user-token" property of a response.
 */
using Newtonsoft.Json;

namespace LANTAVO.Desktop.Document
{
    internal class UserTokenResponse
    {
        [JsonProperty("user-token")]
        public string UserToken { get; set; }
    }
}
