using Zentelix.EsClient.Appilication;

using System.Threading.Tasks;

using RestSharp;
using LANTAVO.Desktop.RestfulService.Esclientservice.Model;

namespace LANTAVO.Desktop.RestfulService.Esclientservice
{
    /// <summary>
    /// Esclientservice service interface
    /// </summary>
    public interface IEsclientserviceBaseService
    {

        /// <summary>
        /// GetWarningSummaryTotal
        /// </summary>
        /// <returns>IRestResponse</returns>
        Task<IRestResponse<WarningSummaryTotalResponse>> GetWarningSummaryTotal(string serviceCode, string productcode);

        /// <summary>
        /// Uses the same service code and product code as GetWarningSummaryTotal, but returns
        /// warning counts for new servers.
        /// </summary>
        Task<IRestResponse<NewServerWarningCountGetResponse>> GetEarlyWarningByProductCode(string serviceCode, string productcode);

        /// <summary>
        /// GetOnlineServer
        /// </summary>
        /// <returns>IRestResponse:SimpleResponse</returns>
        Task<IRestResponse<SimpleResponse>> GetCountOnlineServers(string serviceCode);

        /// <summary>
        /// GetAbnormalServer
        /// </summary>
        /// <returns>IRestResponse:SimpleResponse</returns>
        Task<IRestResponse<SimpleResponse>> GetCountAbnormalServers(string serviceCode);

        /// <summary>
        /// Get activated product
        /// </summary>
        /// <param name="serviceCode"></param>
        /// <returns></returns>
        Task<IRestResponse<ProductSnmpRespons>> GetActivatedProduct(string serviceCode);

        /// <summary>
        /// Get the customer infos by servicecode (for es onecloud es client status check)
        /// </summary>
        /// <param name="serviceCode"></param>
        /// <returns> IRestResponse: UserValidateInfoWithPwd</returns>
        Task<IRestResponse<UserValidateInfoWithPwd>> GetCustomerIdByServiceCode(string serviceCode);

        /// <summary>
        /// Get the customer erp accesstoken , this is new version
        /// </summary>
        /// <param name="serviceCode"></param>
        /// <param name="esAccount"></param>
        /// <param name="accessToken"></param>
        /// <returns> IRestResponse: AuthorizeResult</returns>
        Task<IRestResponse<AuthorizeResult>> GetAccessToken(string serviceCode, string esAccount, string accessToken);

        /// <summary>
        /// Posts the activate es cloud user.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <param name="customerId">The customer identifier.</param>
        /// <param name="serviceCode">The service code.</param>
        /// <param name="registerCode">The register code.</param>
        /// <param name="isActivated">if set to <c>true</c> [is activated].</param>
        /// <param name="isAgreeToUxImproving">if set to <c>true</c> [is agree to ux improving].</param>
        /// <param name="isAgreeToE10Examination">if set to <c>true</c> [is agree to e10 examination].</param>
        /// <param name="isAgreeToTMS">if set to <c>true</c> [is agree to TMS.].</param>
        /// <param name="settingCenterIpAddress">The setting center ip address.</param>
        /// <param name="language">The language.</param>
        /// <param name="placementPoint">The placement point.</param>
        /// <returns></returns>
        Task<IRestResponse<ResponseBase>> ActivateEsCloudUser(string token, string customerId, string serviceCode, string registerCode, bool isActivated, bool isAgreeToUxImproving, bool isAgreeToE10Examination, bool isAgreeToTMS, string settingCenterIpAddress, string language, string placementPoint);

        /// <summary>
        /// The lower-case name is part of the contract. Callers bind to it exactly.
        /// </summary>
        Task<IRestResponse<ResponseBase>> postFeedback(string userId, string account, string content);
    }
}
