/*
 * Posts ERP authorization requests as form data and returns the unawaited typed response task.
 * Both overloads fill an AuthorizeRequest with the same fields and post its DictionaryUtil. The
 * second overload first writes serviceRegion into the static
 * ApplicationParameter.ServiceRegion_Switch and then reads UserServiceSApi_Switch for its base
 * URL. That assignment therefore happens before the URL read, and it outlives the call.
 */
using Newtonsoft.Json;
using RestSharp;
using LANTAVO.Desktop.RestfulService.Authentication.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService.Authentication
{
    public class ERPAuthorizeService : IERPAuthorizeService
    {
        public Task<IRestResponse<AuthorizeResponse>> Authorize(string accessToken, string erpUserName, string accountSet
            , string licenseKeySeed, string licenseCode, string licenseKey, string productType, string serviceCode)
        {
            String url = LANTAVO.Common.ApplicationParameter.UserServiceSApi + "/ERPUser/Authorize";
            AuthorizeRequest request = new AuthorizeRequest();
            request.Add("accessToken", accessToken);
            request.Add("erpUserName", erpUserName);
            request.Add("accountSet", accountSet);
            request.Add("licenseKeySeed", licenseKeySeed);
            request.Add("licenseCode", licenseCode);
            request.Add("licenseKey", licenseKey);
            request.Add("productType", productType);

            // serviceCode is sent only when it has non-whitespace text. Null, empty or blank
            // values leave the field out rather than sending an empty value.
            if (!string.IsNullOrWhiteSpace(serviceCode))
                request.Add("serviceCode", serviceCode);

            RestAsyncExecuter<AuthorizeResponse> executer = new RestAsyncExecuter<AuthorizeResponse>(url);
            // The fields go out as a form body built from the request's dictionary, not as JSON.
            return executer.ExecutePostFormDicTask<Dictionary<string, object>>(request.DictionaryUtil);
        }

        public Task<IRestResponse<AuthorizeResponse>> Authorize(string accessToken, string erpUserName, string accountSet, 
            string licenseKeySeed, string licenseCode, string licenseKey, string productType, string serviceCode, string serviceRegion)
        {
            // This is a static setting, so the region stays changed for later readers after this
            // call returns.
            LANTAVO.Common.ApplicationParameter.ServiceRegion_Switch = serviceRegion;
            String url = LANTAVO.Common.ApplicationParameter.UserServiceSApi_Switch + "/ERPUser/Authorize";
            AuthorizeRequest request = new AuthorizeRequest();
            request.Add("accessToken", accessToken);
            request.Add("erpUserName", erpUserName);
            request.Add("accountSet", accountSet);
            request.Add("licenseKeySeed", licenseKeySeed);
            request.Add("licenseCode", licenseCode);
            request.Add("licenseKey", licenseKey);
            // When productType equals the literal on this line, it is sent as "YiFei". Any other
            // value, null included, passes through unchanged. The first overload does no such
            // mapping.
            request.Add("productType", productType=="易飞"?"YiFei":productType);

            if (!string.IsNullOrWhiteSpace(serviceCode))
                request.Add("serviceCode", serviceCode);

            RestAsyncExecuter<AuthorizeResponse> executer = new RestAsyncExecuter<AuthorizeResponse>(url);
            return executer.ExecutePostFormDicTask<Dictionary<string, object>>(request.DictionaryUtil);
        }
    }
}
