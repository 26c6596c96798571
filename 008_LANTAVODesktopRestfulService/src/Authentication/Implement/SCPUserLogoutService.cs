/*
 * Sends a logout request for one user to the user service and returns the pending response, read
 * as a ResponseBase.
 */
using System.Threading.Tasks;
using RestSharp;
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.Authentication.Implement
{
    public class SCPUserLogoutService : ISCPUserLogoutService
    {
        /// <summary>
        /// 登出
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public Task<IRestResponse<ResponseBase>> Logout(string accessToken, string userId)
        {
            var url = LANTAVO.Common.ApplicationParameter.UserServiceSApi + "/api/logout";
            var nameValues = new Dictionary<string, string>();
            // The token travels under the key token rather than the key accessToken that most
            // other calls in these services use for the same value.
            nameValues.Add("token", accessToken);
            nameValues.Add("userId", userId);

            var restAsyncExecuter = new RestAsyncExecuter<ResponseBase>( url );
            return restAsyncExecuter.ExecutePostQueryParamTask(nameValues);
        }
    }
}
