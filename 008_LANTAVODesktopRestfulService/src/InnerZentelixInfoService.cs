/*
 * Builds the HTTP requests that InnerZentelixInfoHelper runs, each rooted at
 * ApplicationParameter.UserServiceSApi and started through a RestAsyncExecuter that returns a
 * task. The two GET lookups put sid in the path, the access token in a "token" header and the
 * region in a serviceRegion query parameter. AdCheck instead posts an encrypted password and puts
 * the mail address in the query string. None of these methods awaits or inspects the reply; that
 * is left to the helper.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using RestSharp;

using LANTAVO.Common;
using LANTAVO.Desktop.RestfulService;
using SCP.Encryption;

namespace LANTAVO.Desktop.RestfulService
{
    public class InnerZentelixInfoService : IInnerZentelixInfoService
    {
        private const string LOG_NAME = "InnerZentelixInfoService";
        #region IInnerZentelixInfoService Members

        /// <summary>
        /// 查找内部IP
        /// </summary>
        public Task<IRestResponse<BaseResponse<List<InnerZentelixInfoIP>>>> GetInnerZentelixIP(string accessToken, long sid, string serviceRegion)
        {
            var url = new StringBuilder(ApplicationParameter.UserServiceSApi + "/");
            url.Append(sid.ToString());
            url.Append("/zentelix/innerips");

            Dictionary<string, string> header = new Dictionary<string, string>();
            header.Add("token", accessToken);

            var restExecuter = new RestAsyncExecuter<BaseResponse<List<InnerZentelixInfoIP>>>(url.ToString());
            // serviceRegion is sent as a query parameter; sid is part of the path, e.g.
            // UserServiceSApi/5/zentelix/innerips?serviceRegion=TW.
            Dictionary<string, string> queryParam = new Dictionary<string, string>();
            queryParam.Add("serviceRegion", serviceRegion);

            return restExecuter.ExecuteGetHeaderQueryParamTask(header, queryParam);
        }
        
        /// <summary>
        /// 查找内部ServiceCode
        /// </summary>
        public Task<IRestResponse<BaseResponse<List<InnerZentelixInfoServiceCode>>>> GetInnerZentelixServiceCode(string accessToken, long sid, string serviceRegion)
        {
            // Same shape as GetInnerZentelixIP, with the path ending in /zentelix/servicecodes
            // instead.
            var url = new StringBuilder(ApplicationParameter.UserServiceSApi + "/");
            url.Append(sid.ToString());
            url.Append("/zentelix/servicecodes");

            Dictionary<string, string> header = new Dictionary<string, string>();       
            header.Add("token", accessToken);

            var restExecuter = new RestAsyncExecuter<BaseResponse<List<InnerZentelixInfoServiceCode>>>(url.ToString());
            Dictionary<string, string> queryParam = new Dictionary<string, string>();
            queryParam.Add("serviceRegion", serviceRegion);

            return restExecuter.ExecuteGetHeaderQueryParamTask(header, queryParam);
        }

        /// <summary>
        /// Returns the raw ResponseBase; ZentelixAdCheck interprets Code.
        /// </summary>
        public Task<IRestResponse<ResponseBase>> AdCheck(string accessToken, string mail, string pwd)
        {
            // The password is AES-encrypted through AESHelper and is sent only in the body, under
            // the key "password_encrypt".
            string passwordEncrypted = AESHelper.Encryption_AES(pwd);

            var url = new StringBuilder(ApplicationParameter.UserServiceSApi + "/ad/check");
            // mail is appended to the query string URL-encoded.
            url.Append("?mail=");
            // A null mail becomes an empty value, which gives a URL ending in "?mail=".
            url.Append(System.Uri.EscapeDataString(mail ?? string.Empty));

            Dictionary<string, object> body = new Dictionary<string, object>();
            body.Add("password_encrypt", passwordEncrypted);

            var restExecuter = new RestAsyncExecuter<ResponseBase>(url.ToString());
            return restExecuter.ExecutePostTask(body);
        }
        #endregion

    }
}
