/*
 * Builds requests against the user service base address in ApplicationParameter.UserServiceSApi.
 * They fetch product lists, permission-filtered products, quick-install product data and product
 * settings for a sid. Each method is stateless: it composes a URL and puts the inputs into a query
 * dictionary or straight into the URL. It then hands them to a new RestAsyncExecuter and returns
 * that executer's Task without awaiting it. Results come back as RestSharp IRestResponse objects
 * typed to the expected model, so callers check the status and data themselves.
 */
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.Domain.Model;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService.Account
{
    public class CustomerProductService
           : ICustomerProductService
    {
        #region Constructor

        #endregion Constructor

        #region Method

        /// <summary>
        /// Both values are always added as query parameters, so language is sent even when left at
        /// its default.
        /// </summary>
        public Task<IRestResponse<List<ProductInfo>>> GetProductInfos(string customerServiceCode, string language = "")
        {
            var url = ApplicationParameter.UserServiceSApi + "/api/ProductInfosByCustomerServiceCode";
            var queryParameters = new Dictionary<string, string>();
            queryParameters.Add("customerServiceCode", customerServiceCode);
            queryParameters.Add("language", language);

            var httpExeObj = new RestAsyncExecuter<List<ProductInfo>>(url);
            return httpExeObj.ExecuteGetQueryParamTask(queryParameters);
        }

        /// <summary>
        /// The staff list is selected by the user id and token, sent as authUserId and token query
        /// values, rather than by a service code.
        /// </summary>
        public Task<IRestResponse<List<ProductInfo>>> GetStaffProductInfos(string userId, string token)
        {
            var url = ApplicationParameter.UserServiceSApi + "/v2/api/User/getProductList";
            var queryParameters = new Dictionary<string, string>();
            queryParameters.Add("authUserId", userId);
            queryParameters.Add("token", token);
            var httpExeObj = new RestAsyncExecuter<List<ProductInfo>>(url);
            return httpExeObj.ExecuteGetQueryParamTask(queryParameters);
        }

        /// <summary>
        /// Takes no filter and uses the plain GET call, since there are no query values to send.
        /// </summary>
        public Task<IRestResponse<List<ProductInfo>>> GetAllProductInfos()
        {
            string url = ApplicationParameter.UserServiceSApi + "/api/User/AllProductInfos";
            RestAsyncExecuter<List<ProductInfo>> httpExeObj
                     = new RestAsyncExecuter<List<ProductInfo>>(url);

            return httpExeObj.ExecuteGetTask();
        }
        #region "根据用户权限获取产品列表"

        public Task<IRestResponse<ResponseBase>> GetProductInfosByPermission(string customerServiceCode, string[] permissionCode, string language = "")
        {
            var url = new StringBuilder(ApplicationParameter.UserServiceSApi);
            url.Append("/api/getProductsByPermission");
            var queryParameters = new Dictionary<string, string>();
            queryParameters.Add("customerServiceCode", customerServiceCode);

            // permissionCode must not be null because its Length is read. An empty array leaves
            // permissionCodes out entirely, while {"A","B"} sends permissionCodes=A,B.
            if (permissionCode.Length > 0)
            {
                queryParameters.Add("permissionCodes", string.Join(",", permissionCode));
            }

            queryParameters.Add("language", language);

            var httpExeObj = new RestAsyncExecuter<ResponseBase>(url.ToString());
            return httpExeObj.ExecuteGetQueryParamTask(queryParameters);
        }

        #endregion

        #region "快装产品权限"

        /// <summary>
        /// Token and serviceCode go into the query string unencoded, while the machine list is sent
        /// as the POST body through ExecutePostTask.
        /// </summary>
        public Task<IRestResponse<QuickInstallResponse>> GetQuickInstallInfo(string token, string serviceCode, List<QuickInstallMachineInfo> quickInstallMachineInfoList)
        {
            var url = new StringBuilder(ApplicationParameter.UserServiceSApi);
            url.Append("/quick/install/products?token=");
            url.Append(token);
            url.Append("&serviceCode=");
            url.Append(serviceCode);

            var httpExeObj = new RestAsyncExecuter<QuickInstallResponse>(url.ToString());
            return httpExeObj.ExecutePostTask<List<QuickInstallMachineInfo>>(quickInstallMachineInfoList);
        }

        #endregion

        #region "获取产品配置"
        public Task<IRestResponse<ProductSettingResponse>> GetProductSetting(string sid, string serviceRegion, string productCode = "", bool findChatfileConfig = true)
        {
            var url = new StringBuilder(ApplicationParameter.UserServiceSApi);
            // The sid becomes a path segment, so sid 7 gives .../api/7/getProductSetting.
            url.Append("/api/" + sid + "/getProductSetting");
            var queryParameters = new Dictionary<string, string>();
            queryParameters.Add("serviceRegion", serviceRegion);
            // productCode is left out only when it equals the empty string; any other value is
            // sent.
            if (!"".Equals(productCode))
            {
                queryParameters.Add("productCode", productCode);
            }
            // InvariantCulture yields "True" or "False" whatever the machine's culture.
            queryParameters.Add("findChatfileConfig", findChatfileConfig.ToString(CultureInfo.InvariantCulture));
            var httpExeObj = new RestAsyncExecuter<ProductSettingResponse>(url.ToString());
            return httpExeObj.ExecuteGetQueryParamTask(queryParameters);
        }
        #endregion

        #endregion Method
    }
}
