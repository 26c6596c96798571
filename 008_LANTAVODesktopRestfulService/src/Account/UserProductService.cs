/*
 * Client for the user service's default product endpoints. Each method builds a URL from
 * ApplicationParameter.UserServiceSApi, puts its arguments into a query parameter dictionary and
 * hands them to a new RestAsyncExecuter. The task is returned without being awaited, so awaiting
 * it and checking the response are left to the caller.
 */
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.Domain.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService.Account
{
    public class UserProductService : IUserProductService
    {
        /// <summary>
        /// Get default Product by user
        /// </summary>
        /// <param name="userId">User id</param>
        /// <param name="language">Language</param>
        /// <returns>Product info</returns>
        public Task<IRestResponse<ProductInfo>> GetUserDefaultProductInfo(string userId, string language = "")
        {
            string uri = ApplicationParameter.UserServiceSApi + "/api/DefaultProductInfoByUser";
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("userId", userId);
            // Added even when language keeps its default empty string.
            parameters.Add("language", language);
            RestAsyncExecuter<LANTAVO.Desktop.Domain.Model.ProductInfo> executer =
                new RestAsyncExecuter<LANTAVO.Desktop.Domain.Model.ProductInfo>(uri);
            return executer.ExecuteGetQueryParamTask(parameters);
        }

        /// <summary>
        /// Save default Product
        /// </summary>
        /// <param name="userId">User ItCode</param>
        /// <param name="productCode">Product code</param>
        /// <returns></returns>
        public Task<IRestResponse<ResponseBase>> SaveDefaultProductInfo(string userId, string productCode)
        {
            string uri = ApplicationParameter.UserServiceSApi + "/api/RegistryDefaultProduct";
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("userId", userId);
            parameters.Add("productCode", productCode);
            RestAsyncExecuter<ResponseBase> executer = new RestAsyncExecuter<ResponseBase>(uri);
            // Uses the POST variant with the same dictionary of parameters as the GET call. The
            // reply is typed as a plain ResponseBase.
            return executer.ExecutePostQueryParamTask(parameters);
        }
    }
}
