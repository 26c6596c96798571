/*
 * Declares the asynchronous user account calls: modules, roles, ERP and WeChat user lookups,
 * service staff and group info, personal settings, password and region updates, token checks,
 * department staff lists, purchase info, prompt settings and job competency. Each member returns a
 * task that wraps a typed RestSharp response. Most calls take an access token, but it appears
 * first in some calls and last in others.
 */
using RestSharp;
using LANTAVO.Desktop.Domain.Model;
using LANTAVO.Desktop.RestfulService.Account.Model;
using System.Collections.Generic;
using System.Threading.Tasks;
using UserPersonalInfo = LANTAVO.Desktop.RestfulService.Account.Model.UserPersonalInfo;

namespace LANTAVO.Desktop.RestfulService.Account
{
    public interface IUserService
    {
        Task<IRestResponse<List<string>>> GetModules(string userId, string accessToken);

        /// <summary>
        /// The access token comes first and the user id comes last here, the reverse of GetModules.
        /// </summary>
        Task<IRestResponse<UserInfoGetResponse>> GetUserInfoByERP(string accessToken, string customerCode, string erpUserName,
            string accountSet, string userId);

        Task<IRestResponse<UserInfoGetResponse>> GetUserInfoByWechat(string accessToken, string openId, string userId);

        /// <summary>
        /// The user id comes before the token in this call. The ERP user name, account set, three
        /// license fields, product type and service code follow in the same order that
        /// IERPAuthorizeService.Authorize uses.
        /// </summary>
        Task<IRestResponse<UserCheckResponse>> CheckIdenticalUserByERP(string userId, string accessToken, string erpUserName,
            string accountSet, string licenseKeySeed, string licenseCode, string licenseKey, string productType, string serviceCode);

        /// <summary>
        /// chatSource defaults to null, unlike the empty-string defaults used elsewhere in this
        /// interface.
        /// </summary>
        Task<IRestResponse<UserInfo>> GetUserInfo(string accessToken, string userId, string chatSource = null);

        Task<IRestResponse<List<string>>> GetUserRoles(string accessToken, string userId);

        Task<IRestResponse<ServiceStaffGetResponse>> GetServiceStaffInfo(string accessToken, string userId, string productCode, string serviceRegion);

        Task<IRestResponse<ServiceStaffGetResponse>> GetElearningServiceStaffInfo(string accessToken);

        Task<IRestResponse<StaffUserInfo>> GetServiceStaffInfoByUserId(string accessToken, string userId);

        Task<IRestResponse<UserInfoGetResponse>> GetUserInfoByUserId(string accessToken, string userId);

        /// <summary>
        /// This call returns a nullable int, while SetUserRole and SetUserTakeOverSum return a
        /// plain int.
        /// </summary>
        Task<IRestResponse<int?>> SetUserPersonalInfo(string accessToken, string userId, string language);

        Task<IRestResponse<List<SinglePlatform>>> GetUserAuthencationByUserId(string accessToken, string userId);

        Task<IRestResponse<List<CustomerUserInfo>>> GetCustomerUserInfoByUserId(string accessToken, string userId);

        Task<IRestResponse<int>> SetUserRole(string accessToken, string userId, string roleId);

        Task<IRestResponse<ServiceGroupInfo>> GetUserGroupInfoByUserId(string accessToken, string userId, string productCode);


        /// <summary>
        /// takeOverSum is passed as a string even though the result is an int.
        /// </summary>
        Task<IRestResponse<int>> SetUserTakeOverSum(string accessToken, string userId, string takeOverSum);

        Task<IRestResponse<ServiceGroupInfo>> GetServiceGroupInfoByUserId(string accessToken, string userId, string productCode, string serviceRegion);

        /// <summary>
        /// CheckAuthentication, GetAllServiceCode and CheckUserSCPVersion take no access token.
        /// </summary>
        Task<IRestResponse<string>> CheckAuthentication(string email);

        Task<IRestResponse<SimpleResponse>> UpdateNoteName(string accessToken, string userId, string noteName);

        Task<IRestResponse<UserPersonalInfo>> GetUserPersonalInfo(string accessToken, string userId);

        /// <summary>
        /// oriPwd and newPwd are adjacent strings, so swapping them compiles without error; keep
        /// the order. IsCheckOriPwd is the only bool parameter in this call.
        /// </summary>
        Task<IRestResponse<SimpleResponse>> UpdateUserPassword(string accessToken, string userId, string email, string phone,
            string oriPwd, string newPwd, bool IsCheckOriPwd, string serviceRegion, string verifyCode);

        /// <summary>
        /// The token comes last in the three update calls that start here, unlike the earlier calls
        /// that take accessToken first.
        /// </summary>
        Task<IRestResponse<SimpleResponse>> UpdateUserServiceRegion(string userId, string serviceRegion, string token);

        Task<IRestResponse<SimpleResponse>> UpdateUserTimeZone(string userId, string timeZone, string token);

        Task<IRestResponse<SimpleResponse>> UpdateUserSettingInfo(string userId, string language, string serviceRegion, string timeZone, string token);

        Task<IRestResponse<SimpleResponse>> CheckValidToken(string serviceRegion, string token);

        Task<IRestResponse<List<string>>> GetAllServiceCode(string mail);

        Task<IRestResponse<DepartmentUsersGetResponse>> GetDepartmentUsers(string deptCode, string token);

        /// <summary>
        /// employeeDesc defaults to an empty string. In the next call productCode also defaults to
        /// an empty string.
        /// </summary>
        Task<IRestResponse<DepartmentUsersGetResponse>> GetServiceStaffsByProductlist(string token, string userId, string employeeDesc = "");

        Task<IRestResponse<DepartmentUsersGetResponse>> GetServiceStaffsByProductCode(string token, string productCode = "", string employeeDesc = "");

        Task<IRestResponse<ContractPurchaseInfoGetResponse>> GetPurchaseInfos(string serviceCode, string token);


        Task<IRestResponse<SimpleResponse>> CheckUserSCPVersion(string userId);

        Task<IRestResponse<PromptSettingGetResponse>> GetPromptSetting(string productCode, string token, string userId, string role);

        /// <summary>
        /// The access token comes last here as well.
        /// </summary>
        Task<IRestResponse<SimpleResponse>> SaveJobCompetency(string userId, string jobCompetency, string accessToken);
    }
}
