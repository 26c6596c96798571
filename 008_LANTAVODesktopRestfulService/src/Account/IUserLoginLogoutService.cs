/*
 * Declares two calls that record a user's login or logout on a device. The time is passed as a
 * string and both calls return a SimpleResponse.
 */
using System.Threading.Tasks;
using RestSharp;

namespace LANTAVO.Desktop.RestfulService.Account
{
    public interface IUserLoginLogoutService
    {
        Task<IRestResponse<SimpleResponse>> UserLoginRecord(string userId, string deviceId, string loginTime, string token);

        Task<IRestResponse<SimpleResponse>> UserLogoutRecord(string userId, string deviceId, string logoutTime, string token);
    }
}
