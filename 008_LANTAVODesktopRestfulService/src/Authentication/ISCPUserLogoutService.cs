/*
 * Declares a single asynchronous logout call that returns a RestSharp response of ResponseBase.
 */
using System.Threading.Tasks;

using RestSharp;

namespace LANTAVO.Desktop.RestfulService.Authentication
{
    public interface ISCPUserLogoutService
    {
        Task<IRestResponse<ResponseBase>> Logout(string accessToken, string userId);
    }
}
