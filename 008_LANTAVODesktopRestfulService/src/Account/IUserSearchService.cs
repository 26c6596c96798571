/*
 * Declares user searches within a customer service code, one of them also filtered by role. Both
 * return a list of UserSearchInfo.
 */
using RestSharp;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService.Account
{
    public interface IUserSearchService
    {
        Task<IRestResponse<List<UserSearchInfo>>> SearchUserByCustomer(string userId, string accessToken, string serviceCode);

        Task<IRestResponse<List<UserSearchInfo>>> SearchUserByCustomerAndRole(string userId, string accessToken, string serviceCode, string role);
    }
}
