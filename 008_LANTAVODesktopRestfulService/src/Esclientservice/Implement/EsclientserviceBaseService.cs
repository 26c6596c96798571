/*
 * Builds request URLs and bodies for a remote service whose base address is
 * ApplicationParameter.EsclientServiceApi, hands each to a new RestAsyncExecuter, and returns that
 * executor's task without awaiting it. The read calls put the service code into the URL path and
 * use ExecuteGetTask: the warning summary, fatal warnings per product, online and abnormal server
 * counts, and activated products. The account calls put their values into a Dictionary and post
 * it: customer id lookup, access token, activation and feedback. The class holds no state beyond
 * the LOG_NAME constant, so its methods can be called in any order.
 */
using RestSharp;
using LANTAVO.Desktop.RestfulService.Esclientservice.Model;
using Newtonsoft.Json;
using LANTAVO.Common;
using System.Text;
using System.Collections.Generic;
using Zentelix.EsClient.Appilication;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService.Esclientservice.Implement
{
    public class EsclientserviceBaseService : IEsclientserviceBaseService
    {
        /// <summary>
        /// Passed as the log name to every executor this class creates, together with the same four
        /// flag values in each call.
        /// </summary>
        const string LOG_NAME = "EsclientService";

        /// <summary>
        /// 获取预警最新信息
        /// </summary>
        /// <param name="serviceCode">用户账号</param>
        /// <param name="productcode"></param>
        /// <returns></returns>
        public Task<IRestResponse<WarningSummaryTotalResponse>> GetWarningSummaryTotal(string serviceCode, string productcode)
        {
            // For serviceCode S01 the URL is {base}/summary/data/S01/warningTotalNew, and with
            // productcode P1 it becomes {base}/summary/data/S01/warningTotalNew?productCode=P1.
            var apiUrl = ApplicationParameter.EsclientServiceApi + string.Format(@"/summary/data/{0}/warningTotalNew", serviceCode);
            // The productCode query is left off only when productcode is exactly the empty string.
            // A null productcode is not equal to "", so it still appends "?productCode=" with no
            // value, because StringBuilder.Append adds nothing for a null string.
            if (!("".Equals(productcode))) {
                var pc_sb = new StringBuilder(@"?productCode=");
                pc_sb.Append(productcode);
                apiUrl += pc_sb.ToString();
            }
            var executor = new RestAsyncExecuter<WarningSummaryTotalResponse>(apiUrl, false, false, true, LOG_NAME, true);
            return executor.ExecuteGetTask();

        }

        /// <summary>
        /// 按productCode分组获取预警最新信息
        /// </summary>
        /// <param name="serviceCode">用户账号</param>
        /// <param name="productcode"></param>
        /// <returns></returns>
        public Task<IRestResponse<NewServerWarningCountGetResponse>> GetEarlyWarningByProductCode(string serviceCode, string productcode)
        {
            var apiUrl = ApplicationParameter.EsclientServiceApi + string.Format(@"/warning/customer/{0}/serversnew", serviceCode);
            // Unlike GetWarningSummaryTotal, this method always sends productCode, even when it is
            // empty. The query then fixes the first page of three items, at the Fatal level only
            // and with unsolved status only. For serviceCode S01 and productcode P1 the URL ends
            // /warning/customer/S01/serversnew?productCode=P1&page=1&size=3&warningLevel=Fatal&status=unsolved.
            var sb = new StringBuilder("?productCode=");
            sb.Append(productcode);
            sb.Append("&page=1");
            sb.Append("&size=3");
            sb.Append("&warningLevel=Fatal");
            sb.Append("&status=unsolved");
            var executor = new RestAsyncExecuter<NewServerWarningCountGetResponse>(apiUrl + sb.ToString(), false, false, true, LOG_NAME, true);
            return executor.ExecuteGetTask();
        }

        /// <summary>
        /// 获取服务器数：正常运转的服务器数量
        /// </summary>
        /// <param name="serviceCode"></param>
        /// <returns></returns>
        public Task<IRestResponse<SimpleResponse>> GetCountOnlineServers(string serviceCode)
        {
            // The online and abnormal counts differ only in the path segment online versus
            // warning, and both put serviceCode as the last path segment.
            var executor = new RestAsyncExecuter<SimpleResponse>(ApplicationParameter.EsclientServiceApi + string.Format(@"/warning/machine/notice/count/online/server/{0}", serviceCode), false, false, true, LOG_NAME, true);
            return executor.ExecuteGetTask();
        }

        /// <summary>
        /// 获取服务器数：异常运转的服务器数量
        /// </summary>
        /// <param name="serviceCode"></param>
        /// <returns></returns>
        public Task<IRestResponse<SimpleResponse>> GetCountAbnormalServers(string serviceCode)
        {
            var executor = new RestAsyncExecuter<SimpleResponse>(ApplicationParameter.EsclientServiceApi + string.Format(@"/warning/machine/notice/count/warning/server/{0}", serviceCode), false, false, true, LOG_NAME, true);
            return executor.ExecuteGetTask();
        }

        /// <summary>
        /// 获取启用状态的产品列表
        /// </summary>
        /// <param name="serviceCode"></param>
        /// <returns></returns>
        public Task<IRestResponse<ProductSnmpRespons>> GetActivatedProduct(string serviceCode)
        {
            // The result arrives as a ProductSnmpRespons, whose public productList field holds the
            // products.
            var executor = new RestAsyncExecuter<ProductSnmpRespons>(ApplicationParameter.EsclientServiceApi + string.Format(@"/Customer/{0}/productListBysnmp", serviceCode), false, false, true, LOG_NAME, true);
            return executor.ExecuteGetTask();
        }

        /// <summary>
        /// 根据服务代号取得客户代号
        /// </summary>
        /// <param name="serviceCode"></param>
        /// <returns></returns>
        public Task<IRestResponse<UserValidateInfoWithPwd>> GetCustomerIdByServiceCode(string serviceCode)
        {
            var getCustomerIdUrl = ApplicationParameter.EsclientServiceApi + "/EsCloudUser/GetCustomerIdByServiceCode";
            // The capacity of 1 matches the single entry. Here the service code goes in the
            // dictionary handed to ExecutePostFormDicTask, not into the URL path as in the read
            // calls.
            var dic = new Dictionary<string, object>(1);
            dic.Add("serviceCode", serviceCode);
            var executor = new RestAsyncExecuter<UserValidateInfoWithPwd>(getCustomerIdUrl, false, false, true, LOG_NAME, true);
            return executor.ExecutePostFormDicTask<Dictionary<string,object>>(dic);
        }

        /// <summary>
        /// 获取accesstoken
        /// </summary>
        /// <param name="serviceCode"></param>
        /// <param name="esAccount"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public Task<IRestResponse<AuthorizeResult>> GetAccessToken(string serviceCode, string esAccount, string accessToken)
        {
            var authorizeUrl = ApplicationParameter.EsclientServiceApi + "/EsClientAuthorizev2";
            var dic = new Dictionary<string, object>(3);
            // The serviceCode argument is sent under the key customerCode. The key names are what
            // the server receives, so renaming a key changes the request even if the parameter
            // keeps its name.
            dic.Add("customerCode", serviceCode);
            dic.Add("esAccount", esAccount);
            dic.Add("accessToken", accessToken);
            var executor = new RestAsyncExecuter<AuthorizeResult>(authorizeUrl, false, false, true, LOG_NAME, true);
            return executor.ExecutePostFormDicTask<Dictionary<string, object>>(dic);
        }

        /// <summary>
        /// 启用EAP账号
        /// </summary>
        /// <param name="token"></param>
        /// <param name="customerId"></param>
        /// <param name="serviceCode"></param>
        /// <param name="registerCode"></param>
        /// <param name="isActivated"></param>
        /// <param name="isAgreeToUxImproving"></param>
        /// <param name="isAgreeToE10Examination"></param>
        /// <param name="isAgreeToTMS"></param>
        /// <param name="settingCenterIpAddress"></param>
        /// <param name="language"></param>
        /// <param name="placementPoint">服务创建时是否使用本次登录数据（1=是 0=否）</param>
        /// <returns></returns>
        public Task<IRestResponse<ResponseBase>> ActivateEsCloudUser(string token, string customerId, string serviceCode, string registerCode, bool isActivated, bool isAgreeToUxImproving, bool isAgreeToE10Examination, bool isAgreeToTMS, string settingCenterIpAddress, string language, string placementPoint)
        {
            // customerId and token go into the query string, each passed through
            // Uri.EscapeDataString so that characters such as '&', '+' or '=' do not split the
            // query. The ?? "" turns a null into an empty value, because EscapeDataString throws
            // on null.
            var apiUrl = new StringBuilder(ApplicationParameter.EsclientServiceApi);
            apiUrl.Append("/EsCloudUser/Activate?customerId=");
            apiUrl.Append(System.Uri.EscapeDataString(customerId ?? ""));
            apiUrl.Append("&token=");
            apiUrl.Append(System.Uri.EscapeDataString(token ?? ""));
            // The remaining values travel in the posted dictionary. The three bools are stored as
            // bool objects, not strings, and settingCenterIpAddress is sent under the key
            // settingCenteraddress.
            var requestParams = new Dictionary<string, object>();
            requestParams.Add("serviceCode", serviceCode);
            requestParams.Add("registerCode", registerCode);
            requestParams.Add("isActivated", isActivated);
            requestParams.Add("isAgreeToUxImproving", isAgreeToUxImproving);
            requestParams.Add("isAgreeToE10Examination", isAgreeToE10Examination);
            requestParams.Add("isAgreeToTMS", isAgreeToTMS);
            requestParams.Add("settingCenteraddress", settingCenterIpAddress);
            requestParams.Add("language", language);
            requestParams.Add("placementPoint", placementPoint);
            var executor = new RestAsyncExecuter<ResponseBase>(apiUrl.ToString(), false, false, true, LOG_NAME, true);
            return executor.ExecutePostFormDicTask<Dictionary<string, object>>(requestParams);
        }

        /// <summary>
        /// 发送反馈意见
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="account"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public Task<IRestResponse<ResponseBase>> postFeedback(string userId, string account, string content)
        {
            var apiUrl = ApplicationParameter.EsclientServiceApi + "/Feedback/v2/";
            // userId is sent under CustomerCode and account under LogonName. Unlike the other
            // posts in this class, the dictionary goes to ExecutePostTask rather than
            // ExecutePostFormDicTask.
            var requestParams = new Dictionary<string, object>();
            requestParams.Add("CustomerCode", userId);
            requestParams.Add("LogonName", account);
            requestParams.Add("Content", content);
            var executor = new RestAsyncExecuter<ResponseBase>(apiUrl, false, false, true, LOG_NAME, true);
            return executor.ExecutePostTask<Dictionary<string, object>>(requestParams);

        }
    }
}
