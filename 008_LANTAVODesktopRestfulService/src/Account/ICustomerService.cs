/*
 * Declares the asynchronous customer lookups: customer info by customer code or user id, customer
 * lists, service info, users, roles, waiting time, contact expiry and customer level. Each call
 * returns a task that wraps a typed RestSharp response. Most calls take an access token, but its
 * position in the argument list changes from call to call.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using RestSharp;
using LANTAVO.Desktop.RestfulService.Account.Model;
using LANTAVO.Desktop.Domain.Model;

namespace LANTAVO.Desktop.RestfulService.Account
{
    public interface ICustomerService
    {
        /// <summary>
        /// Here the access token comes last, while GetCustomerInfoByUserId takes it first. All of
        /// these are plain strings, so a swap still compiles; check the argument positions when you
        /// call them.
        /// </summary>
        Task<IRestResponse<CustomerInfoGetResponse>> GetCustomerInfoByCustomerCode(string customerCode, string userId, string accessToken);

        Task<IRestResponse<CustomerInfoGetResponse>> GetCustomerInfoByUserId(string accessToken, string userId);

        /// <summary>
        /// This overload adds a product code and an optional language, which defaults to an empty
        /// string, and returns the same response type as the two-argument form.
        /// </summary>
        Task<IRestResponse<CustomerInfoGetResponse>> GetCustomerInfoByUserId(string accessToken, string userId, string productCode, string language = "");

        Task<IRestResponse<List<Customer>>> GetCustomers(string userId, string accessToken);

        Task<IRestResponse<StaffUserInfo>> GetStaffAgentByUserId(string accessToken, string userId);

        Task<IRestResponse<Customer>> GetCustomer(string serviceCode, string accessToken);

        Task<IRestResponse<List<CustomerServiceInfo>>> GetCustomerServiceInfo(string serviceCode, string accessToken);

        Task<IRestResponse<List<CustomerUserInfo>>> GetCustomerAllUserInfo(string serviceCode, string condition, string accessToken);

        Task<IRestResponse<List<RoleBaseInfo>>> GetCustomerAllRoleInfo(string accessToken);

        Task<IRestResponse<CustomerServiceInfo>> CustomerServiceInfo(string serviceCode, string productCode, string accessToken);


        /// <summary>
        /// GetWaitingTime and CheckCustomerContactExpired take no token at all, unlike the other
        /// calls in this interface.
        /// </summary>
        Task<IRestResponse<SimpleResponse>> GetWaitingTime(string serviceRegion, string serviceCode, string productCode);

        Task<IRestResponse<ServiceStaffContactResponse>> CheckCustomerContactExpired(string productCode, string serviceCode);

        Task<IRestResponse<CustomerLevelResponse>> GetCustomerLevel(string token);
    }
}
