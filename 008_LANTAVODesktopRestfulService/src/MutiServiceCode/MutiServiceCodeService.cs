/*
 * Wraps the user-service endpoints under "/my/service/code" that list, add, delete and switch a
 * user's service codes, and look up the product codes under approval for a code. Each method joins
 * ApplicationParameter.UserServiceSApi with path and query segments and builds a RestAsyncExecuter
 * typed to the expected reply. It then returns that executer's task unawaited. Only the add call
 * sends a body, which is the password after Base64 encoding and then AES encryption. The classes
 * after the service mirror the fields of the replies.
 */
using SCP.Encryption;
using RestSharp;
using LANTAVO.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService.MutiServiceCode
{
    public class MutiServiceCodeService : IMutiServiceCodeService
    {
        #region 获取用户的服务代码列表
        /// <summary>
        /// 获取用户的服务代码列表
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId">用户ID</param>
        /// <returns></returns>
        public Task<IRestResponse<UserHasServiceCodeResponse>> GetUserServiceCodeList(string accessToken, string userId)
        {
            // With userId "u1" the GET goes to {base}/my/service/code/u1; the userId is appended
            // as given, with no encoding.
            var strApi = new StringBuilder(ApplicationParameter.UserServiceSApi);
            strApi.Append("/my/service/code/");
            strApi.Append(userId);
            // 新建RestService,Get
            var restSharpService = new RestAsyncExecuter<UserHasServiceCodeResponse>(strApi.ToString());
            return restSharpService.ExecuteGetTask();
        }
        #endregion

        #region 用户添加服务代码
        /// <summary>
        /// 用户添加服务代码
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId">用户ID</param>
        /// <param name="newServiceCode">服务代码</param>
        /// <param name="serviceCodePWD">密码,默认是服务代码</param>
        /// <param name="productCode">产品代码</param>
        /// <returns></returns>
        public Task<IRestResponse<ResponseBase>> UserAddServiceCode(string accessToken, string userId, string newServiceCode,string serviceCodePWD, string productCode)
        {
            // A null, empty or whitespace password falls back to the service code itself, so
            // adding code "ABC" with no password sends "ABC" as the password.
            if (string.IsNullOrWhiteSpace(serviceCodePWD))
                serviceCodePWD = newServiceCode;
            // Base64 encoding comes first, so AES encrypts the Base64 text rather than the raw
            // password; swapping these two steps would change the value sent.
            var base64Password = Base64Helper.EncodeBase64(serviceCodePWD);
            //AES 加密
            var encryptionPassword = AESHelper.Encryption_AES(base64Password);

            var strApi = new StringBuilder(ApplicationParameter.UserServiceSApi);
            // Add and delete use the same path, {base}/my/service/code/{userId}/{code}; only the
            // HTTP verb tells them apart.
            strApi.Append($"/my/service/code/{userId}/{newServiceCode}");
            strApi.Append("?productCode=");
            strApi.Append(productCode);
            strApi.Append("&encrypt=");
            // Appending the bool writes "True", so userId "u1", code "ABC" and product "P1" give
            // {base}/my/service/code/u1/ABC?productCode=P1&encrypt=True.
            strApi.Append(true);
            // 创建RestService,Post
            var restSharpService = new RestAsyncExecuter<ResponseBase>(strApi.ToString());
            // The encrypted password travels as the POST body, not in the URL.
            return restSharpService.ExecutePostStringTask(encryptionPassword);
        }
        #endregion

        #region 删除用户的服务代码
        /// <summary>
        /// 删除用户的服务代码
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId"></param>
        /// <param name="deleteServiceCode">需要删除的服务代码</param>
        /// <returns></returns>
        public Task<IRestResponse<ResponseBase>> UserDeleteServiceCode(string accessToken, string userId, string deleteServiceCode)
        {
            var strApi = new StringBuilder(ApplicationParameter.UserServiceSApi);
            strApi.Append($"/my/service/code/{userId}/{deleteServiceCode}");
            // 创建RestService,Delete
            var restSharpService = new RestAsyncExecuter<ResponseBase>(strApi.ToString());
            // DELETE on the add path; the reply is read only as the shared ResponseBase.
            return restSharpService.ExecuteDeleteTask();
        }
        #endregion

        #region 切换服务代码
        /// <summary>
        /// 切换服务代码
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId">用户id</param>
        /// <param name="switchServiceCode">切换的服务代码</param>
        /// <returns></returns>
        public Task<IRestResponse<ResponseBase>> UserSwitchServiceCode(string accessToken, string userId, string switchServiceCode)
        {
            var strApi = new StringBuilder(ApplicationParameter.UserServiceSApi);
            // "switch" comes before the ids here, so switching u1 to "ABC" sends a PATCH to
            // {base}/my/service/code/switch/u1/ABC with no body.
            strApi.Append($"/my/service/code/switch/{userId}/{switchServiceCode}");
            var restSharpService = new RestAsyncExecuter<ResponseBase>(strApi.ToString());
            return restSharpService.ExecutePatchTask();
        }
        #endregion

        #region 根据服务代码获取审批中的产品代码
        /// <summary>
        /// 根据服务代码获取审批中的产品代码
        /// </summary>
        /// <param name="newServiceCode">服务代码</param>
        /// <param name="language">语言</param>
        /// <returns></returns>
        public Task<IRestResponse<MyProductCodeResponse>> GetUserProductCodeByServiceCode(string newServiceCode, string language)
        {
            var strApi = new StringBuilder(ApplicationParameter.UserServiceSApi);
            // Code "ABC" with language "en" gives
            // {base}/my/service/code/get/approve/ABC?language=en; this call takes no userId.
            strApi.Append("/my/service/code/get/approve/");
            strApi.Append(newServiceCode);
            strApi.Append("?language=");
            strApi.Append(language);
            // 创建RestService,Get
            var restSharpService = new RestAsyncExecuter<MyProductCodeResponse>(strApi.ToString());
            return restSharpService.ExecuteGetTask();
        }
        #endregion


    }

    #region 根据服务代码获取审批中的产品代码
    /// <summary>
    /// productCodes has no initializer, so it stays null unless the reply fills it.
    /// </summary>
    public class MyProductCodeResponse : ResponseBase
    {
        /// <summary>
        /// 产品代码列表
        /// </summary>
        public List<productCodeInfo> productCodes { get; set; }
    }

    /// <summary>
    /// The lowercase names match the field names of the reply as they stand.
    /// </summary>
    public class productCodeInfo
    {
        /// <summary>
        /// 产品代码
        /// </summary>
        public string productCode { get; set; }

        /// <summary>
        /// 产品名字
        /// </summary>
        public string productName { get; set; }
    }
    #endregion

    #region 获取用户的服务代码列表
    /// <summary>
    /// 获取用户的服务代码列表
    /// </summary>
    public class UserHasServiceCodeResponse : ResponseBase
    {
        /// <summary>
        /// 我的服务代码列表
        /// </summary>
        public List<UserHasServiceCodeInfo> myServiceCodes { get; set; }

        /// <summary>
        /// 当前服务代码
        /// </summary>
        public string currentCustomerServiceCode { get; set; }
    }

    /// <summary>
    /// Each entry marks the current code with the bool currentCustomerServiceCode, while the list
    /// reply also carries the current code as a string; displayTenant and approved are separate
    /// flags from effective.
    /// </summary>
    public class UserHasServiceCodeInfo
    {
        /// <summary>
        /// id
        /// </summary>
        public long id { get; set; }
        /// <summary>
        /// 用户Id
        /// </summary>
        public string userId { get; set; }
        /// <summary>
        /// 客户服务代码
        /// </summary>
        public string customerServiceCode { get; set; }
        /// <summary>
        /// 申请日期
        /// </summary>
        public DateTime joinTime { get; set; }
        /// <summary>
        /// 是否展示,如果服务代码审批状态不为“审批通过”，无法展示出来
        /// </summary>
        public bool displayTenant { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public bool effective { get; set; }
        /// <summary>
        /// 如果是当前服务代码，字段是true，否则是false
        /// </summary>
        public bool currentCustomerServiceCode { get; set; }

        /// <summary>
        /// 服务代码是否审批通过
        /// </summary>
        public bool approved { get; set; }
    }


    #endregion
}
