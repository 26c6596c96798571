using RestSharp;

namespace LANTAVO.Desktop.OpenfireRestApi
{
    /// <summary>
    /// Presence of a chat user as the chat server's presence plugin reports it.
    /// </summary>
    public enum UserStatus
    {
        online,
        offline
    }

    /// <summary>
    /// Client of the chat server's HTTP plugins: the base address and the plugin path, e.g.
    /// (ApplicationParameter.OpenfireHttp, "/plugins/presence/").
    /// </summary>
    public class OpenfireApiClient
    {
        private readonly string _baseUrl;

        private readonly string _path;

        public OpenfireApiClient(string baseUrl, string path)
        {
            _baseUrl = baseUrl;
            _path = path;
        }

        /// <summary>
        /// Asks the presence plugin for the status of the jid as text; "Unavailable", an empty
        /// answer or a failed request count as offline.
        /// </summary>
        public UserStatus GetUserStatus(string jid)
        {
            var request = new RestRequest(_path + "status", Method.GET);
            request.AddQueryParameter("jid", jid);
            request.AddQueryParameter("type", "text");
            IRestResponse response = new RestClient(_baseUrl).Execute(request);
            string status = response.IsSuccessful ? (response.Content ?? string.Empty).Trim() : string.Empty;
            if (status.Length == 0 || status == "null" || status == "Unavailable")
            {
                return UserStatus.offline;
            }
            return UserStatus.online;
        }
    }
}
