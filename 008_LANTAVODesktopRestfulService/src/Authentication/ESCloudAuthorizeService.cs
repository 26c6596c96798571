/*
 * Sends an ESCloud account's user name and password, with an access token, to the user service's
 * EsCluodUser/AutoAuthorize endpoints and returns the pending REST task typed as
 * AuthorizeResponse. The plain Authorize overloads post a form dictionary, while the AuthorizeLock
 * overloads post to the /encrypt variant with tryLock=True in the query and the password
 * AES-encrypted in the body. Overloads that take serviceRegion first write it to the shared static
 * ApplicationParameter.ServiceRegion_Switch and then build the URL from UserServiceSApi_Switch;
 * the others use UserServiceSApi. Nothing is awaited here, so failures surface only through the
 * returned task or response.
 */
using System.Threading.Tasks;
using RestSharp;
using LANTAVO.Desktop.RestfulService.Authentication.Model;
using LANTAVO.Common;
using SCP.Encryption;
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.Authentication
{
    /// <summary>
    /// ESCloud授权服务
    /// </summary>
    public class ESCloudAuthorizeService : IESCloudAuthorizeService
    {
        /// <summary>
        /// 向认证中心鉴权
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="esCloudUserName"></param>
        /// <param name="esCloudPassword"></param>
        /// <param name="serviceCode"></param>
        /// <returns></returns>
        public Task<IRestResponse<AuthorizeResponse>> Authorize(string accessToken, string esCloudUserName, string esCloudPassword, string serviceCode)
        {
            // Defaults needEncryption to true, so the password is MD5-hashed before sending; the
            // five-argument overload with false sends esCloudPassword unchanged.
            return Authorize(accessToken, esCloudUserName, esCloudPassword, serviceCode, true);
        }

        //只用于判断是否新旧版本账号变更处理
        public Task<IRestResponse<AuthorizeResponse>> Authorize(string accessToken, string esCloudUserName, string esCloudPassword, string serviceCode, bool needEncryption)
        {
            // The base comes from UserServiceSApi; the region-taking overload below differs only
            // in using UserServiceSApi_Switch.
            string url = ApplicationParameter.UserServiceSApi + "/EsCluodUser/AutoAuthorize";
            var esCloudPasswordNew = esCloudPassword;
            // With needEncryption true the MD5 hash replaces the password; otherwise the value is
            // sent exactly as given.
            if (needEncryption)
            {
                esCloudPasswordNew = MD5Helper.GetMD5HashFromString(esCloudPassword);
            }
            var authorizeRequest = new AuthorizeRequest();
            authorizeRequest.Add("accessToken", accessToken);
            authorizeRequest.Add("esCloudUserName", esCloudUserName);
            authorizeRequest.Add("esCloudPassword", esCloudPasswordNew);
            // A null, empty or whitespace-only serviceCode leaves the key out of the form entirely
            // rather than sending an empty field.
            if(!string.IsNullOrWhiteSpace(serviceCode))
            {
                authorizeRequest.Add("serviceCode", serviceCode);
            }
            var restExcuter = new RestAsyncExecuter<AuthorizeResponse>(url);
            // Returns the executor's task without awaiting it; the form keys are accessToken,
            // esCloudUserName, esCloudPassword and, if present, serviceCode.
            return restExcuter.ExecutePostFormDicTask(authorizeRequest.DictionaryUtil);
        }

        /// <summary>
        /// 向认证中心鉴权
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="esCloudUserName"></param>
        /// <param name="esCloudPassword"></param>
        /// <param name="serviceCode"></param>
        /// <param name="needEncryption">密码是否需加密</param>
        /// <param name="serviceRegion"></param>
        /// <returns></returns>
        public Task<IRestResponse<AuthorizeResponse>> Authorize(string accessToken, string esCloudUserName, string esCloudPassword, string serviceCode, bool needEncryption, string serviceRegion)
        {
            // The region is stored on the shared static before UserServiceSApi_Switch is read, so
            // this order matters, and the assignment stays in place for any later code that reads
            // ServiceRegion_Switch.
            ApplicationParameter.ServiceRegion_Switch = serviceRegion;
            string url = ApplicationParameter.UserServiceSApi_Switch + "/EsCluodUser/AutoAuthorize";
            var esCloudPasswordNew = esCloudPassword;
            if (needEncryption)
            {
                esCloudPasswordNew = MD5Helper.GetMD5HashFromString(esCloudPassword);
            }
            var authorizeRequest = new AuthorizeRequest();
            authorizeRequest.Add("accessToken", accessToken);
            authorizeRequest.Add("esCloudUserName", esCloudUserName);
            authorizeRequest.Add("esCloudPassword", esCloudPasswordNew);
            if (!string.IsNullOrWhiteSpace(serviceCode))
            {
                authorizeRequest.Add("serviceCode", serviceCode);
            }
            var restExcuter = new RestAsyncExecuter<AuthorizeResponse>(url);
            return restExcuter.ExecutePostFormDicTask(authorizeRequest.DictionaryUtil);
        }

        /// <summary>
        /// 向认证中心鉴权，启用帐号加锁功能
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="esCloudUserName"></param>
        /// <param name="esCloudPassword">进入需进行加密</param>
        /// <param name="serviceCode"></param>
        /// <returns></returns>
        public Task<IRestResponse<AuthorizeResponse>> AuthorizeLock(string accessToken, string esCloudUserName, string esCloudPassword, string serviceCode)
        {
            // Same default as Authorize: needEncryption is true, so the password is MD5-hashed and
            // then AES-encrypted in AuthorizeLockAt.
            return AuthorizeLock(accessToken, esCloudUserName, esCloudPassword, serviceCode, true);
        }
        /// <summary>
        /// 向认证中心鉴权，启用帐号加锁功能
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="esCloudUserName"></param>
        /// <param name="esCloudPassword"></param>
        /// <param name="serviceCode"></param>
        /// <param name="needEncryption">密码是否需加密</param>
        /// <returns></returns>
        public Task<IRestResponse<AuthorizeResponse>> AuthorizeLock(string accessToken, string esCloudUserName, string esCloudPassword, string serviceCode, bool needEncryption)
        {
            return AuthorizeLockAt(ApplicationParameter.UserServiceSApi, accessToken, esCloudUserName, esCloudPassword, serviceCode, needEncryption);
        }

        /// <summary>
        /// 向认证中心鉴权，启用帐号加锁功能
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="esCloudUserName"></param>
        /// <param name="esCloudPassword"></param>
        /// <param name="serviceCode"></param>
        /// <param name="needEncryption">密码是否需加密</param>
        /// <returns></returns>
        public Task<IRestResponse<AuthorizeResponse>> AuthorizeLock(string accessToken, string esCloudUserName, string esCloudPassword, string serviceCode, bool needEncryption, string serviceRegion)
        {
            // Sets the shared region before reading UserServiceSApi_Switch, as the region-taking
            // Authorize overload does.
            ApplicationParameter.ServiceRegion_Switch = serviceRegion;
            return AuthorizeLockAt(ApplicationParameter.UserServiceSApi_Switch, accessToken, esCloudUserName, esCloudPassword, serviceCode, needEncryption);
        }

        /// <summary>
        /// The request of both overloads, to the user service at userServiceApi.
        /// </summary>
        private Task<IRestResponse<AuthorizeResponse>> AuthorizeLockAt(string userServiceApi, string accessToken, string esCloudUserName, string esCloudPassword, string serviceCode, bool needEncryption)
        {
            var esCloudPasswordNew = esCloudPassword;
            // Hashing happens first, and the AES step below applies to whichever value results, so
            // with needEncryption false the raw password is AES-encrypted directly.
            if (needEncryption)
            {
                esCloudPasswordNew = MD5Helper.GetMD5HashFromString(esCloudPassword);
            }

            // Only the access token, the lock flag and the optional service code go into the query
            // string; the credentials travel in the body. Appending the bool true writes its text
            // form, giving for example
            // base/EsCluodUser/AutoAuthorize/encrypt?accessToken=abc&tryLock=True&serviceCode=S1.
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            stringBuilder.Append(userServiceApi);
            stringBuilder.Append("/EsCluodUser/AutoAuthorize/encrypt");
            stringBuilder.Append("?accessToken=");
            stringBuilder.Append(accessToken);
            stringBuilder.Append("&tryLock=");
            stringBuilder.Append(true);
            // A blank serviceCode omits the whole &serviceCode= pair, so the URL ends at
            // tryLock=True.
            if (!string.IsNullOrWhiteSpace(serviceCode))
            {
                stringBuilder.Append("&serviceCode=");
                stringBuilder.Append(serviceCode);
            }

            var restExcuter = new RestAsyncExecuter<AuthorizeResponse>(stringBuilder.ToString());
            var requestDic = new Dictionary<string, object>();
            requestDic.Add("esCloudUserName", esCloudUserName);
            requestDic.Add("esCloudPassword", AESHelper.Encryption_AES(esCloudPasswordNew));
            // Unlike the plain Authorize overloads, this posts a plain dictionary through
            // ExecutePostTask rather than ExecutePostFormDicTask.
            return restExcuter.ExecutePostTask(requestDic);
        }
    }
}
