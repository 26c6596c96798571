/*
 * Builds requests from the EService side to the user service and returns each pending RestSharp
 * task without awaiting it. The AutoAuthorize calls exchange an access token and EService user
 * name for an AuthorizeResponse. The /new variants also send the password Base64-encoded, and the
 * lock variant posts to /new/encrypt with tryLock=True and ADCheck=True in the query and the
 * password AES-encrypted after Base64. EServiceAuthorize and its lock variant return
 * EServiceAuthorizeResponse instead. Overloads taking serviceRegion first store it on the shared
 * static ApplicationParameter.ServiceRegion_Switch and then take the base from
 * UserServiceSApi_Switch.
 */
using RestSharp;
using LANTAVO.Desktop.RestfulService.Authentication.Model;
using LANTAVO.Common;
using System.Threading.Tasks;
using System.Collections.Generic;
using SCP.Encryption;

namespace LANTAVO.Desktop.RestfulService.Authentication
{
    /// <summary>
    /// EService授权服务
    /// </summary>
    public class EServiceAuthorizeService : IEServiceAuthorizeService
    {
        /// <summary>
        /// EService账号换取WebToken
        /// </summary>
        /// <returns></returns>
        public Task<IRestResponse<AuthorizeResponse>> Authorize(string accessToken, string eserviceUserName, string serviceCode)
        {
            // The form keys are accessToken, eserviceUserName and, when serviceCode is not blank,
            // serviceCode; this endpoint sends no password.
            string url = ApplicationParameter.UserServiceSApi + "/EServiceUser/AutoAuthorize";
            var autoAuthorizeRequest = new AuthorizeRequest();
            autoAuthorizeRequest.Add("accessToken", accessToken);
            autoAuthorizeRequest.Add("eserviceUserName", eserviceUserName);
            // A null, empty or whitespace serviceCode omits the key rather than sending an empty
            // value.
            if(!string.IsNullOrWhiteSpace(serviceCode))
            {
                autoAuthorizeRequest.Add("serviceCode", serviceCode);
            }
            var restExcuter = new RestAsyncExecuter<AuthorizeResponse>(url);
            return restExcuter.ExecutePostFormDicTask(autoAuthorizeRequest.DictionaryUtil);
        }

        /// <summary>
        /// EService账号换取WebToken
        /// </summary>
        /// <returns></returns>
        public Task<IRestResponse<AuthorizeResponse>> Authorize(string accessToken, string eserviceUserName, string serviceCode, string serviceRegion)
        {
            // The region must be written before UserServiceSApi_Switch is read, and the assignment
            // persists on the shared static after this call.
            ApplicationParameter.ServiceRegion_Switch = serviceRegion;
            string url = ApplicationParameter.UserServiceSApi_Switch + "/EServiceUser/AutoAuthorize";
            var autoAuthorizeRequest = new AuthorizeRequest();
            autoAuthorizeRequest.Add("accessToken", accessToken);
            autoAuthorizeRequest.Add("eserviceUserName", eserviceUserName);
            if (!string.IsNullOrWhiteSpace(serviceCode))
            {
                autoAuthorizeRequest.Add("serviceCode", serviceCode);
            }
            var restExcuter = new RestAsyncExecuter<AuthorizeResponse>(url);
            return restExcuter.ExecutePostFormDicTask(autoAuthorizeRequest.DictionaryUtil);
        }


        /// <summary>
        /// 检查该工号是否有后台授权
        /// </summary>
        /// <returns></returns>
        public Task<IRestResponse<AuthorizeResponse>> AuthorizeNew(string accessToken, string eserviceUserName, string serviceCode, string eservicePassword)
        {
            // The /new endpoint adds the password, Base64-encoded from the string as given, to the
            // same form keys that Authorize sends.
            string url = ApplicationParameter.UserServiceSApi + "/EServiceUser/AutoAuthorize/new";
            var autoAuthorizeRequest = new AuthorizeRequest();
            autoAuthorizeRequest.Add("accessToken", accessToken);
            autoAuthorizeRequest.Add("eserviceUserName", eserviceUserName);
            autoAuthorizeRequest.Add("eservicePassword", Base64Helper.EncodeBase64(eservicePassword));
            if (!string.IsNullOrWhiteSpace(serviceCode))
            {
                autoAuthorizeRequest.Add("serviceCode", serviceCode);
            }
            var restExcuter = new RestAsyncExecuter<AuthorizeResponse>(url);
            return restExcuter.ExecutePostFormDicTask(autoAuthorizeRequest.DictionaryUtil);
        }


        /// <summary>
        /// 检查该工号是否有后台授权，启用帐号加锁功能
        /// </summary>
        /// <returns></returns>
        public Task<IRestResponse<AuthorizeResponse>> AuthorizeNewLock(string accessToken, string eserviceUserName, string serviceCode, string eservicePassword)
        {
            // Delegates with the default user service base; the region overload passes
            // UserServiceSApi_Switch after setting the region.
            return AuthorizeNewLockAt(ApplicationParameter.UserServiceSApi, accessToken, eserviceUserName, serviceCode, eservicePassword);
        }

        /// <summary>
        /// 检查该工号是否有后台授权，启用帐号加锁功能
        /// </summary>
        /// <returns></returns>
        public Task<IRestResponse<AuthorizeResponse>> AuthorizeNewLock(string accessToken, string eserviceUserName, string serviceCode, string eservicePassword, string serviceRegion)
        {
            ApplicationParameter.ServiceRegion_Switch = serviceRegion;
            return AuthorizeNewLockAt(ApplicationParameter.UserServiceSApi_Switch, accessToken, eserviceUserName, serviceCode, eservicePassword);
        }

        /// <summary>
        /// The request of both overloads, to the user service at userServiceApi.
        /// </summary>
        private Task<IRestResponse<AuthorizeResponse>> AuthorizeNewLockAt(string userServiceApi, string accessToken, string eserviceUserName, string serviceCode, string eservicePassword)
        {
            // The query carries the token and two true flags, which the bool overload of Append
            // writes as True, for example
            // base/EServiceUser/AutoAuthorize/new/encrypt?accessToken=abc&tryLock=True&ADCheck=True&serviceCode=S1.
            // The credentials go in the body.
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            stringBuilder.Append(userServiceApi);
            stringBuilder.Append("/EServiceUser/AutoAuthorize/new/encrypt");
            stringBuilder.Append("?accessToken=");
            stringBuilder.Append(accessToken);
            stringBuilder.Append("&tryLock=");
            stringBuilder.Append(true);
            stringBuilder.Append("&ADCheck=");
            stringBuilder.Append(true);
            if (!string.IsNullOrWhiteSpace(serviceCode))
            {
                stringBuilder.Append("&serviceCode=");
                stringBuilder.Append(serviceCode);
            }

            var restExcuter = new RestAsyncExecuter<AuthorizeResponse>(stringBuilder.ToString());
            var requestDic = new Dictionary<string, object>();
            requestDic.Add("eserviceUserName", eserviceUserName);
            // The password is Base64-encoded first and the Base64 text is then AES-encrypted;
            // AuthorizeNew sends only the Base64 step.
            requestDic.Add("eservicePassword", AESHelper.Encryption_AES(Base64Helper.EncodeBase64(eservicePassword)));
            return restExcuter.ExecutePostTask(requestDic);
        }

        /// <summary>
        /// EService账号换取WebToken
        /// </summary>
        /// <returns></returns>
        public Task<IRestResponse<EServiceAuthorizeResponse>> EServiceAuthorize(string eserviceUserName, string password, string oldAccessToken)
        {
            string url = ApplicationParameter.UserServiceSApi + "/EServiceUser/EServiceAuthorize";
            var autoAuthorizeRequest = new AuthorizeRequest();
            autoAuthorizeRequest.Add("eserviceUserName", eserviceUserName);
            // The password goes into the form exactly as passed, with no hashing or encoding,
            // alongside the previous access token.
            autoAuthorizeRequest.Add("eservicePassword", password);
            autoAuthorizeRequest.Add("oldAccessToken", oldAccessToken);
            var restExcuter = new RestAsyncExecuter<EServiceAuthorizeResponse>(url);
            return restExcuter.ExecutePostFormDicTask(autoAuthorizeRequest.DictionaryUtil);
        }

        /// <summary>
        /// EService账号换取WebToken，启用密码安全
        /// </summary>
        /// <returns></returns>
        public Task<IRestResponse<EServiceAuthorizeResponse>> EServiceAuthorizeLock(string eserviceUserName, string password, string oldAccessToken)
        {
            // Same query shape as AuthorizeNewLockAt but keyed by oldAccessToken, always against
            // UserServiceSApi, with no serviceCode or region option.
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            stringBuilder.Append(ApplicationParameter.UserServiceSApi);
            stringBuilder.Append("/EServiceUser/EServiceAuthorize/encrypt");
            stringBuilder.Append("?oldAccessToken=");
            stringBuilder.Append(oldAccessToken);
            stringBuilder.Append("&tryLock=");
            stringBuilder.Append(true);
            stringBuilder.Append("&ADCheck=");
            stringBuilder.Append(true);

            var restExcuter = new RestAsyncExecuter<EServiceAuthorizeResponse>(stringBuilder.ToString());
            var requestDic = new Dictionary<string, object>();
            requestDic.Add("eserviceUserName", eserviceUserName);
            // Here the password is AES-encrypted directly, without the Base64 step used by
            // AuthorizeNewLockAt.
            requestDic.Add("eservicePassword", AESHelper.Encryption_AES(password));
            return restExcuter.ExecutePostTask(requestDic);
        }

        /// <summary>
        /// <para>检查EService相应帐号是否有绑定认证中心帐号</para>
        /// <param name="userId">认证中心账号ID</param>
        /// </summary>
        /// <returns></returns>
        public Task<IRestResponse<string>> CheckIamAuthorize(string userId)
        {
            // Uses AuthencationServiceApi rather than the user service base and appends userId as
            // a path segment, for example base/iam/check/exist/u1. It sends a GET and types the
            // reply body as a plain string.
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder(ApplicationParameter.AuthencationServiceApi);
            stringBuilder.Append("/iam/check/exist/");
            stringBuilder.Append(userId);
            var restExcuter = new RestAsyncExecuter<string>(stringBuilder.ToString());
            return restExcuter.ExecuteGetTask();
        }

        /// <summary>
        /// 检查账号是否长时间没有登录，阿里云项目使用
        /// </summary>
        /// <param name="account">账号</param>
        public Task<IRestResponse<AuthorizeResponse>> LongTimeNotLoginCheck(string account)
        {
            // Posts a single account key to base/login/check on the default user service; no token
            // is included.
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            stringBuilder.Append(ApplicationParameter.UserServiceSApi);
            stringBuilder.Append("/login/check");
            var restExcuter = new RestAsyncExecuter<AuthorizeResponse>(stringBuilder.ToString());
            var requestDic = new Dictionary<string, object>();
            requestDic.Add("account", account);
            return restExcuter.ExecutePostTask(requestDic);
        }
    }
}
