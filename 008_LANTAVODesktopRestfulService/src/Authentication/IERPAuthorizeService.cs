/*
 * Declares the ERP authorization call, which takes an access token, the ERP user and account set,
 * license fields, product type and service code.
 */
using System.Threading.Tasks;
using RestSharp;

namespace LANTAVO.Desktop.RestfulService.Authentication
{
    public interface IERPAuthorizeService
    {
        Task<IRestResponse<AuthorizeResponse>> Authorize(string accessToken, string erpUserName, string accountSet,
            string licenseKeySeed, string licenseCode, string licenseKey, string productType, string serviceCode);

        /// <summary>
        /// This overload only appends serviceRegion to the first one.
        /// </summary>
        Task<IRestResponse<AuthorizeResponse>> Authorize(string accessToken, string erpUserName, string accountSet,
            string licenseKeySeed, string licenseCode, string licenseKey, string productType,
            string serviceCode, string serviceRegion);
    }
}
