/*
 * Wraps the ERP patch HTTP endpoints. Each method builds a URL under
 * ApplicationParameter.EsCloudErpPatchApi that starts with '/api/erppatch/', then hands it to a
 * new RestAsyncExecuter typed with the matching response model and returns that task for the
 * caller to await. No state is kept between calls, so the methods are independent and can run in
 * any order. The five GET methods pass their extra arguments as a dictionary to
 * ExecuteGetQueryParamTask. IgnorePatchs instead writes its parameters straight into the URL and
 * posts with ExecutePostTask.
 */
using RestSharp;
using LANTAVO.Desktop.RestfulService.ErpPatch.Model;
using System.Collections.Generic;
using System.Threading.Tasks;
using LANTAVO.Common;

namespace LANTAVO.Desktop.RestfulService.ErpPatch.Implement
{
    /// <summary>
    /// ERP Patch 接口实现类
    /// </summary>
    public class ErpPatchService : IErpPatchService
    {
        /// <summary>
        /// 获取ERP模块列表的API
        /// </summary>
        /// <param name="accessToken">API访问验证token</param>
        /// <param name="product">产品编号</param>
        /// <returns>ERP模块列表</returns>
        public Task<IRestResponse<ModulesGetResponse>> GetErpModules(string accessToken, string product)
        {
            // The product code becomes a path segment, so product 'A' gives the API base followed
            // by '/api/erppatch/A/module'. The token goes in the 'token' query parameter, not in
            // the path.
            string url = ApplicationParameter.EsCloudErpPatchApi + "/api/erppatch/" + product + "/module";
            Dictionary<string, string> queryDict = new Dictionary<string, string>() { { "token", accessToken } };
            var restClient = new RestAsyncExecuter<ModulesGetResponse>(url);
            return restClient.ExecuteGetQueryParamTask(queryDict);
        }

        /// <summary>
        /// 获取更新包及最近发布记录API
        /// </summary>
        /// <param name="accessToken">API访问验证token</param>
        /// <param name="product">产品编号</param>
        /// <param name="programCode">更新包编号</param>
        /// <param name="productVersion">产品版本</param>
        /// <param name="programVersion">基准版本</param>
        /// <returns></returns>
        public Task<IRestResponse<LatestPatchGetResponse>> GetLatestPatch(string accessToken, string product, string programCode, string productVersion, string programVersion)
        {
            string url = ApplicationParameter.EsCloudErpPatchApi + "/api/erppatch/" + product + "/" + programCode + "/latestPatch";
            // ptv carries the product version and pmv the base program version. GetReleaseRecords
            // uses the same two keys.
            Dictionary<string, string> queryDict = new Dictionary<string, string>() { { "ptv", productVersion }, { "pmv", programVersion }, { "token", accessToken } };
            var restClient = new RestAsyncExecuter<LatestPatchGetResponse>(url);
            return restClient.ExecuteGetQueryParamTask(queryDict);
        }

        /// <summary>
        /// 忽略补丁
        /// </summary>
        /// <param name="accessToken">访问令牌</param>
        /// <param name="userId">用户Id</param>
        /// <param name="patchID">补丁Id</param>
        /// <param name="serviceCode">客服号</param>
        /// <returns>WebApi异步操作任务</returns>
        public Task<IRestResponse<SimpleResponse>> IgnorePatchs(string accessToken, string userId, string patchID, string serviceCode)
        {
            //拼接获取URL地址
            var restClient = new RestAsyncExecuter<SimpleResponse>(ApplicationParameter.EsCloudErpPatchApi + "/api/erppatch/" + patchID + "/ignore?authuserid=" + userId + "&serviceCode=" + serviceCode + "&authuserdept=" + serviceCode + "&token=" + accessToken);
            // Unlike the GET methods, every parameter here is concatenated into the URL by hand,
            // and serviceCode is sent twice, as serviceCode and as authuserdept. With patchID '7'
            // the path is '/api/erppatch/7/ignore', followed by authuserid, serviceCode,
            // authuserdept and token in that order.
            return restClient.ExecutePostTask();
        }

        /// <summary>
        /// 查询发布成功的资料列表的API
        /// </summary>
        /// <param name="accessToken">API访问验证token</param>
        /// <param name="product">产品编号</param>
        /// <param name="productVersion">产品版本</param>
        /// <param name="module">模块编号</param>
        /// <returns>发布成功的资料信息</returns>
        public Task<IRestResponse<ReleasedPatchGetResponse>> GetReleasedPatchs(string accessToken, string product, string productVersion, string module)
        {
            // Three path segments come in a fixed order: product, product version, then module.
            // For example, 'A', '1.0' and 'M' give '/api/erppatch/A/1.0/M/releasedPatch'.
            string url = ApplicationParameter.EsCloudErpPatchApi + "/api/erppatch/" + product + "/" + productVersion + "/" + module + "/releasedPatch";
            Dictionary<string, string> queryDict = new Dictionary<string, string>() { { "token", accessToken } };
            var restClient = new RestAsyncExecuter<ReleasedPatchGetResponse>(url);
            return restClient.ExecuteGetQueryParamTask(queryDict);
        }

        /// <summary>
        /// 获取发布记录的API
        /// </summary>
        /// <param name="accessToken">API访问验证token</param>
        /// <param name="product">产品编号</param>
        /// <param name="programCode">发布程序编号</param>
        /// <param name="productVersion">产品版本</param>
        /// <param name="programVersion">程序版本</param>
        /// <param name="page">指定页数</param>
        /// <param name="size">指定获取数量</param>
        /// <returns>发布信息</returns>
        public Task<IRestResponse<ReleaseRecordGetResponse>> GetReleaseRecords(string accessToken, string product, string programCode, string productVersion, string programVersion, int page, int size)
        {
            string url = ApplicationParameter.EsCloudErpPatchApi + "/api/erppatch/" + product + "/" + programCode + "/releaseRecord";
            // page and size become decimal strings, so page 2 with size 20 is sent as '2' and '20'
            // next to the version keys and the token.
            Dictionary<string, string> queryDict = new Dictionary<string, string>()
            {
                { "ptv", productVersion }, { "pmv", programVersion }, { "page", page.ToString() }, { "size", size.ToString() }, { "token", accessToken }
            };
            var restClient = new RestAsyncExecuter<ReleaseRecordGetResponse>(url);
            return restClient.ExecuteGetQueryParamTask(queryDict);
        }

        /// <summary>
        /// 获取ERP补丁摘要结果
        /// </summary>
        /// <param name="accessToken">访问令牌</param>
        /// <param name="serviceCode">客服号</param>
        /// <param name="product">产品编码</param>
        /// <param name="productVersion">产品版本</param>
        /// <returns>ERP补丁摘要结果</returns>
        public Task<IRestResponse<ErpPatchSummaryGetResponse>> GetErpPatchSummary(string accessToken, string serviceCode, string product, string productVersion)
        {
            // Unlike the other GETs, this path is keyed by the customer service code rather than
            // the product. Product code and version move into the query as productCode and
            // productVersion.
            string url = ApplicationParameter.EsCloudErpPatchApi + "/api/erppatch/" + serviceCode + "/Summary";
            Dictionary<string, string> queryDict = new Dictionary<string, string> {
                { "token",accessToken },{"productCode",product },{ "productVersion",productVersion}};
            var restClient = new RestAsyncExecuter<ErpPatchSummaryGetResponse>(url);
            return restClient.ExecuteGetQueryParamTask(queryDict);
        }
    }
}
