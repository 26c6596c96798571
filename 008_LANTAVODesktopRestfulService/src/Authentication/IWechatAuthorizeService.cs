/*
 * Declares asynchronous calls that each yield a RestSharp response of WechatAuthorizeResponse;
 * AutoAuthorize has an overload with an extra region argument.
 */
using System.Threading.Tasks;

using RestSharp;

namespace LANTAVO.Desktop.RestfulService.Authentication
{
    public interface IWechatAuthorizeService
    {
        Task<IRestResponse<WechatAuthorizeResponse>> GetAuthorizeResult(string tokenSeed);

        Task<IRestResponse<WechatAuthorizeResponse>> AutoAuthorize(string accessToken, string openId);

        Task<IRestResponse<WechatAuthorizeResponse>> AutoAuthorize(string accessToken, string openId, string ServiceRegion);

        /// <summary>
        /// Takes only openId and no access token.
        /// </summary>
        Task<IRestResponse<WechatAuthorizeResponse>> ManualAuthorize(string openId);
    }
}
