/*
 * Queries the user service's getCompanyRoleUsers endpoint for a list of UserSearchInfo, either
 * without or with a role filter. Each method turns its string arguments into a query-parameter
 * dictionary, substituting an empty string for any null or empty argument so every key is always
 * present. It then hands the dictionary to a fresh RestAsyncExecuter and returns the pending task.
 */
using RestSharp;
using LANTAVO.Desktop.RestfulService.Account.Implement;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService.Account.Implement
{
    /// <summary>
    /// This file is to support search user list
    /// </summary>
    public class UserSearchService : IUserSearchService
    {

        /// <summary>
        /// this method is to get user list ......
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="accessToken"></param>
        /// <param name="serviceCode"></param>
        /// <returns></returns>
        public Task<IRestResponse<List<UserSearchInfo>>> SearchUserByCustomer(string userId, string accessToken, string serviceCode)
        {
            System.Text.StringBuilder strBilder = new System.Text.StringBuilder(LANTAVO.Common.ApplicationParameter.UserServiceSApi);
            strBilder.Append("/api/getCompanyRoleUsers");
            // Keys are sent as spelled here: accessToken, userId and servicecode, the last in
            // lower case, unlike the serviceCode key used in RebindUser's form body.
            Dictionary<string, string> dic = new Dictionary<string, string>();

            // Null and empty both collapse to an empty string, so the server receives the same
            // value whether the token was missing or blank.
            if (!string.IsNullOrEmpty(accessToken))
            {
                dic.Add("accessToken",accessToken );
            }
            else {
                dic.Add("accessToken","" );
            }
            if (!string.IsNullOrEmpty(userId))
            {
                dic.Add("userId", userId);
            }
            else {
                dic.Add("userId", "");
            }
            
            if (!string.IsNullOrEmpty(serviceCode))
            {
                dic.Add("servicecode", serviceCode);
            }
            else {
                dic.Add("servicecode", "");
            }
            var apiExecuter = new RestAsyncExecuter<List<UserSearchInfo>>(strBilder.ToString());

            return apiExecuter.ExecuteGetQueryParamTask(dic);
        }
        /// <summary>
        /// this method is to get user list ......
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="accessToken"></param>
        /// <param name="serviceCode"></param>
        /// <param name="role"></param>
        /// <returns></returns>
        public Task<IRestResponse<List<UserSearchInfo>>> SearchUserByCustomerAndRole(string userId, string accessToken, string serviceCode, string role)
        {
            // This calls the same endpoint as SearchUserByCustomer. The only difference is the
            // extra role key, added between userId and servicecode.
            System.Text.StringBuilder strBilder = new System.Text.StringBuilder(LANTAVO.Common.ApplicationParameter.UserServiceSApi);
            strBilder.Append("/api/getCompanyRoleUsers");
            Dictionary<string, string> dic = new Dictionary<string, string>();

            if (!string.IsNullOrEmpty(accessToken))
            {
                dic.Add("accessToken", accessToken);
            }
            else
            {
                dic.Add("accessToken", "");
            }
            if (!string.IsNullOrEmpty(userId))
            {
                dic.Add("userId", userId);
            }
            else
            {
                dic.Add("userId", "");
            }
            // role is always sent, as an empty string when not given, so a caller wanting no role
            // filter still produces a role entry with an empty value.
            if (!string.IsNullOrEmpty(role))
            {
                dic.Add("role", role);
            }
            else
            {
                dic.Add("role", "");
            }
            if (!string.IsNullOrEmpty(serviceCode))
            {
                dic.Add("servicecode", serviceCode);
            }
            else {
                dic.Add("servicecode", "");
            }
            // A separate executer is created per search, so the two methods share no request
            // state.
            var apiExecuter = new RestAsyncExecuter<List<UserSearchInfo>>(strBilder.ToString());

            return apiExecuter.ExecuteGetQueryParamTask(dic);
        }
    }

}
