// Stand-in for the client-agent library's AuthorizeResult (no registry serves it): the answer of the EsClient authorize call, whether it succeeded and the access token it issued.
namespace Zentelix.EsClient.Appilication
{
    public class AuthorizeResult
    {
        public bool Status { get; set; }

        public string AccessToken { get; set; }
    }
}
