/*
 * Declares an asynchronous authorization contract. Every member returns a Task of a RestSharp
 * response typed to a model, so callers await the call and then read the status and the
 * deserialized data from it.
 */
using System.Threading.Tasks;

using RestSharp;

namespace LANTAVO.Desktop.RestfulService.Authentication
{
    public interface IEServiceAuthorizeService
    {
        Task<IRestResponse<AuthorizeResponse>> Authorize(string accessToken, string eserviceUserName, string serviceCode);

        /// <summary>
        /// Same as the three-argument Authorize, with a serviceRegion argument added at the end.
        /// </summary>
        Task<IRestResponse<AuthorizeResponse>> Authorize(string accessToken, string eserviceUserName, string serviceCode, string serviceRegion);

        Task<IRestResponse<AuthorizeResponse>> AuthorizeNew(string accessToken, string eserviceUserName, string serviceCode, string eservicePassword);

        Task<IRestResponse<AuthorizeResponse>> AuthorizeNewLock(string accessToken, string eserviceUserName, string serviceCode, string eservicePassword);
        /// <summary>
        /// Same as the four-argument AuthorizeNewLock, with serviceRegion added; this mirrors the
        /// Authorize overload pair.
        /// </summary>
        Task<IRestResponse<AuthorizeResponse>> AuthorizeNewLock(string accessToken, string eserviceUserName, string serviceCode, string eservicePassword,string serviceRegion);

        /// <summary>
        /// Yields EServiceAuthorizeResponse instead of AuthorizeResponse, and takes the token last,
        /// as oldAccessToken.
        /// </summary>
        Task<IRestResponse<EServiceAuthorizeResponse>> EServiceAuthorize(string eserviceUserName, string password,string oldAccessToken);

        Task<IRestResponse<EServiceAuthorizeResponse>> EServiceAuthorizeLock(string eserviceUserName, string password, string oldAccessToken);

        /// <summary>
        /// This is the only member whose response data is a plain string.
        /// </summary>
        Task<IRestResponse<string>> CheckIamAuthorize(string userId);

        /// <summary>
        /// Takes only an account string and no access token.
        /// </summary>
        Task<IRestResponse<AuthorizeResponse>> LongTimeNotLoginCheck(string account);

    }
}
