/*
 * Builds the three unified user service requests that AioUserLoginHelper uses, against
 * ApplicationParameter.AioUserUrl. The two tenant lookups put the service code into the URL path
 * and send GETs. The IAM login serializes its inputs to JSON, encrypts the text with AESHelper and
 * POSTs it as a single ciphertext value.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.RestfulService.AioUser.Model;
using SCP.Encryption;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService.AioUser.Implement
{
    public class AioUserService : IAioUserService
    {
        #region Constructor

        #endregion Constructor

        #region Method

        //根据企业serviceCode查询企业是否有对应的授权
        public Task<RestSharp.IRestResponse<ResponseBaseV2<long?>>> GetEidByServiceCode(string serviceCode)
        {
            // serviceCode becomes a path segment without encoding; for example, ABC gives
            // /api/tenant/ABC/exist.
            var urlSB = new StringBuilder(ApplicationParameter.AioUserUrl);
            urlSB.Append("/api/tenant/");
            urlSB.Append(serviceCode);
            urlSB.Append("/exist");

            var httpExeObj = new RestAsyncExecuter<ResponseBaseV2<long?>>(urlSB.ToString(), true);
            return httpExeObj.ExecuteGetTask();
        }

        public Task<RestSharp.IRestResponse<ResponseBaseV2<int?>>> GetTenantModuleCountByServiceCode(string serviceCode)
        {
            var urlSB = new StringBuilder(ApplicationParameter.AioUserUrl);
            urlSB.Append("/api/tenant/");
            urlSB.Append(serviceCode);
            // Differs from the eid lookup only in the /module/exist suffix and the int? data type.
            urlSB.Append("/module/exist");

            var httpExeObj = new RestAsyncExecuter<ResponseBaseV2<int?>>(urlSB.ToString(), true);
            return httpExeObj.ExecuteGetTask();
        }

        //登录IAM,获取token
        public Task<RestSharp.IRestResponse<AuthoredUserGetResponse>> DoEsIamUserLogin(
            AioPlatformEnum aioPlatform,
            string userId,
            string serviceCode)
        {
            var urlSB = new StringBuilder(ApplicationParameter.AioUserUrl);
            urlSB.Append("/api/iamuser/es/identity/login/v2");
            string url = urlSB.ToString();

            // The "G" format writes the enum member name, so AIO_MIS_SSM is sent as that text
            // rather than as a number.
            var dic = new Dictionary<string, string>
            {
                { "aioPlatformEnum", aioPlatform.ToString("G") },
                { "userId", userId },
                { "serviceCode", serviceCode },
            };
            //实体类转JSON
            string content = AESHelper.Encryption_AES(JsonHelper.SerializeObject(dic, true, false, "yyyy-MM-dd HH:mm:ss"));

            // Only the encrypted JSON is added to the request; the plain values in dic are not
            // sent.
            var keyValuePairs = new Dictionary<string, string>();
            keyValuePairs.Add("ciphertext", content);

            var httpExeObj = new RestAsyncExecuter<AuthoredUserGetResponse>(url, true);
            return httpExeObj.ExecutePostTask(keyValuePairs);
        }

        #endregion Method
    }
}
