/*
 * Declares two calls that both yield a ZentelixAuthorizeResponse: one from an access token, one
 * from an itCode and password.
 */
using System.Threading.Tasks;
using RestSharp;
using LANTAVO.Desktop.RestfulService.Authentication.Model;

namespace LANTAVO.Desktop.RestfulService.Authentication
{
    public interface IZentelixAuthorizeService
    {
        Task<IRestResponse<ZentelixAuthorizeResponse>> AutoAuthorize(string accessToken);

        Task<IRestResponse<ZentelixAuthorizeResponse>> ZentelixAuthorize(string itCode, string password);
    }
}
