/*
 * Sends a GET request for the latest SCP update path, choosing the base URL by region and passing
 * the app name and an optional service code as query parameters, then returns the response task.
 */
using RestSharp;
using LANTAVO.Common;
using System;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService
{
    /// <summary>
    /// 套件更新Web服务
    /// </summary>
    public class AppUpdateService : IAppUpdateService
    {
        /// <summary>
        ///  取得最新的更新路径
        /// </summary>
        /// <param name="serviceCode">服务码(為空或NULL時 不傳送此參數)</param>
        /// <param name="connectArea">con路径区域</param>
        /// <returns>Task<IRestResponse></returns>
        public Task<IRestResponse<string>> GetSCPUpdatePath(string serviceCode, string connectArea)
        {
            string uri = "";
            // Only an exact "CN" match selects the CN base URL; any other value, including null or
            // "cn", falls through to TW.
            if ("CN".Equals(connectArea, StringComparison.InvariantCulture))
            {
                uri = ApplicationParameter.EsCloudApi_V2_CN;
            }
            else
            {
                uri = ApplicationParameter.EsCloudApi_V2_TW;
            }
            uri += "/userservice/api/appupdatepath";
            System.Collections.Generic.Dictionary<string, string> param = new System.Collections.Generic.Dictionary<string, string>();
            param.Add("app", "SCP");
            // A null or empty serviceCode leaves only "app=SCP" in the query.
            if (!string.IsNullOrEmpty(serviceCode))
            {
                param.Add("serviceCode", serviceCode);
            }

            RestAsyncExecuter<string> executer = new RestAsyncExecuter<string>(uri);
            // The task is returned without awaiting, so callers await it and read the response.
            return executer.ExecuteGetQueryParamTask(param);
        }
    }
}
