/*
 * Declares ES Cloud authorization in two families, Authorize and AuthorizeLock. Each family has
 * three overloads with the same shape, and each overload extends the last: first needEncryption,
 * then serviceRegion. Every overload returns an AuthorizeResponse.
 */
using System.Threading.Tasks;
using RestSharp;

namespace LANTAVO.Desktop.RestfulService.Authentication
{
    public interface IESCloudAuthorizeService
    {
        /// <summary>
        /// The shortest form takes only the token, credentials and service code.
        /// </summary>
        Task<IRestResponse<AuthorizeResponse>> Authorize(string accessToken, string esCloudUserName, string esCloudPassword, string serviceCode);

        Task<IRestResponse<AuthorizeResponse>> Authorize(string accessToken, string esCloudUserName, string esCloudPassword, string serviceCode, bool needEncryption);

        Task<IRestResponse<AuthorizeResponse>> Authorize(string accessToken, string esCloudUserName, string esCloudPassword,
            string serviceCode, bool needEncryption, string serviceRegion);

        /// <summary>
        /// AuthorizeLock repeats the same three argument shapes as Authorize.
        /// </summary>
        Task<IRestResponse<AuthorizeResponse>> AuthorizeLock(string accessToken, string esCloudUserName, string esCloudPassword,
            string serviceCode);

        /// <summary>
        /// Authorize change
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="esCloudUserName"></param>
        /// <param name="esCloudPassword"></param>
        /// <param name="serviceCode"></param>
        /// <param name="needEncryption"></param>
        /// <returns></returns>
        Task<IRestResponse<AuthorizeResponse>> AuthorizeLock(string accessToken, string esCloudUserName, string esCloudPassword,
            string serviceCode, bool needEncryption);

        /// <summary>
        /// This longest AuthorizeLock overload adds serviceRegion after needEncryption.
        /// </summary>
        Task<IRestResponse<AuthorizeResponse>> AuthorizeLock(string accessToken, string esCloudUserName, string esCloudPassword,
            string serviceCode, bool needEncryption, string serviceRegion);
    }
}
