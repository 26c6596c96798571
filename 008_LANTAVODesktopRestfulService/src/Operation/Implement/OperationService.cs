/*
 * Wraps customer authorization, warning statistics and user-role lookups as asynchronous REST
 * calls. Authorization and role requests go to ApplicationParameter.UserServiceSApi, and warning
 * requests go to ApplicationParameter.EsCilentServiceApi. Every method builds a new dictionary of
 * query parameters, creates a new RestAsyncExecuter typed to the expected result and returns the
 * pending task without awaiting it. The warning queries all send accessToken, customerCode and
 * productCode, and productCode takes the default "37" when the caller leaves it out. The class
 * keeps no state, so its calls can be made in any order.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.RestfulService.Operation.Model;
using LANTAVO.Desktop.RestfulService.Authentication.Model;

namespace LANTAVO.Desktop.RestfulService.Operation.Implement
{
    /// <summary>
    /// 安控服務接口實現
    /// </summary>
    public class OperationService : IOperationService
    {
        /// <summary>
        /// 獲取客戶連線http任務
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public System.Threading.Tasks.Task<RestSharp.IRestResponse<EsCloudCustomerTokenGetResponse>> getCustomerAccessToken(string accessToken, string userId)
        {
            // This is the only POST in the class; accessToken and userId go through
            // ExecutePostQueryParamTask as query parameters, not as a request body.
            var url = LANTAVO.Common.ApplicationParameter.UserServiceSApi +  "/EsCloudCustomer/Authorize";

            var argumentDic = new Dictionary<string,string>();
            argumentDic.Add("accessToken",accessToken);
            argumentDic.Add("userId",userId);

            var restExecuter = new RestAsyncExecuter<LANTAVO.Desktop.RestfulService.Authentication.Model.EsCloudCustomerTokenGetResponse>(url);

            return restExecuter.ExecutePostQueryParamTask(argumentDic);
        }

        /// <summary>
        /// 获取客户过往的安控备注
        /// </summary>
        /// <returns></returns>
        public Task<IRestResponse<int>> GetRemark(string accessToken, string customerCode,string productCode ="37")
        {
            // The response is typed as int, not as a model class.
            var url = LANTAVO.Common.ApplicationParameter.EsCilentServiceApi + "/Warning/Remark";

            var argumentDic = new Dictionary<string, string>();
            argumentDic.Add("accessToken", accessToken);
            argumentDic.Add("customerCode", customerCode);
            // Each call builds its own dictionary, so parameters from one request never carry into
            // another.
            argumentDic.Add("productCode", productCode);

            var restExecuter = new RestAsyncExecuter<int>(url);

            return restExecuter.ExecuteGetQueryParamTask(argumentDic);
        }

        /// <summary>
        /// 獲取月度預警統計
        /// </summary>
        /// <param name="customerCode"></param>
        /// <returns></returns>
        public Task<IRestResponse<List<WarningSummary>>> GetServerMonthlySummary(string accessToken, string customerCode,string productCode="37")
        {
            // This requests the same AllServerMonthlySummary path as GetServerMonthlySummary2;
            // this version types the result as a list of WarningSummary rows.
            var url = LANTAVO.Common.ApplicationParameter.EsCilentServiceApi + "/Warning/AllServerMonthlySummary";

            var argumentDic = new Dictionary<string, string>();
            argumentDic.Add("accessToken", accessToken);
            argumentDic.Add("customerCode", customerCode);
            argumentDic.Add("productCode", productCode);

            var restExecuter = new RestAsyncExecuter<List<WarningSummary>>(url);

            return restExecuter.ExecuteGetQueryParamTask(argumentDic);
        }

        /// <summary>
        /// 获取比较服务的全部月度预警统计
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="customerCode"></param>
        /// <returns></returns>
        public Task<IRestResponse<string>> GetServerMonthlySummary2(string accessToken, string customerCode, string productCode = "37")
        {
            var url = LANTAVO.Common.ApplicationParameter.EsCilentServiceApi + "/Warning/AllServerMonthlySummary";

            var argumentDic = new Dictionary<string, string>();
            argumentDic.Add("accessToken", accessToken);
            argumentDic.Add("customerCode", customerCode);
            argumentDic.Add("productCode", productCode);

            // The parameters match GetServerMonthlySummary; only the type argument differs, string
            // instead of List<WarningSummary>.
            var restExecuter = new RestAsyncExecuter<string>(url);

            return restExecuter.ExecuteGetQueryParamTask(argumentDic);
        }

        /// <summary>
        /// 获取用户的角色集合
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userid"></param>
        /// <returns></returns>
        public Task<IRestResponse<string>> getUserRoles(string accessToken, string userid)
        {
            // Roles come from the user service, not the warning service, and the value of the
            // userid parameter is sent under the key userId.
            var url = LANTAVO.Common.ApplicationParameter.UserServiceSApi + "/api/getUserRoles";

            var argumentDic = new Dictionary<string, string>();
            argumentDic.Add("accessToken", accessToken);
            argumentDic.Add("userId", userid);

            var restExecuter = new RestAsyncExecuter<string>(url);

            return restExecuter.ExecuteGetQueryParamTask(argumentDic);
        }

        /// <summary>
        /// 按照年度统计
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="customerCode"></param>
        /// <param name="productCode"></param>
        /// <returns></returns>
        public Task<IRestResponse<string>> GetWraningsByYear(string accessToken, string customerCode, string productCode="37")
        {
            // This calls YearlySummary with the same three parameters as the monthly queries; the
            // result is typed as string, so any parsing into rows is up to the caller.
            var url = LANTAVO.Common.ApplicationParameter.EsCilentServiceApi + "/Warning/YearlySummary";

            var argumentDic = new Dictionary<string, string>();
            argumentDic.Add("accessToken", accessToken);
            argumentDic.Add("customerCode", customerCode);
            argumentDic.Add("productCode", productCode);

            var restExecuter = new RestAsyncExecuter<string>(url);

            return restExecuter.ExecuteGetQueryParamTask(argumentDic);
        }
    }
}
