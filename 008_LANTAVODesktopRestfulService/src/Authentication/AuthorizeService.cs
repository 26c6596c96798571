/*
 * Builds REST calls to two sign-on token endpoints and returns the pending RestSharp response
 * tasks without awaiting them. Each call creates its own RestAsyncExecuter, so no state is shared
 * between calls.
 */
using Newtonsoft.Json;
using RestSharp;
using LANTAVO.Desktop.RestfulService.Account;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService.Authentication
{
    public class AuthorizeService : IAuthorizeService
    {
        public Task<IRestResponse<MarketSSOTokenResult>> TryGetSignOnToken(string userId, string productCode)
        {
            // The user id becomes the last path segment. For example, "u1" gives AuthServiceApi +
            // "/account/token/u1".
            RestAsyncExecuter<MarketSSOTokenResult> executer = new RestAsyncExecuter<MarketSSOTokenResult>(
                LANTAVO.Common.ApplicationParameter.AuthServiceApi + "/account/token/" + userId);
            return executer.ExecuteGetTask();
        }

        /// <summary>
        /// Unlike TryGetSignOnToken, this method posts to UserServiceSApi rather than
        /// AuthServiceApi.
        /// </summary>
        public Task<IRestResponse<ResponseBase>> TryGetSignOnKnowToken(string email, string phone)
        {
            String url = LANTAVO.Common.ApplicationParameter.UserServiceSApi + "/EsCloudCustomer/GetSignOnKnowToken";
            var dic = new Dictionary<string, string>();
            dic.Add("email", email);
            dic.Add("phone", phone);
            RestAsyncExecuter<ResponseBase> executer = new RestAsyncExecuter<ResponseBase>(url);
            // The email and phone pair is sent as a JSON body serialized from the dictionary.
            return executer.ExecutePostJsonTask<Dictionary<string, string>>(dic);
        }
    }
}
