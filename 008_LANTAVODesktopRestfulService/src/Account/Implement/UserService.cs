/*
 * Wraps remote user, permission and chat endpoints as methods that each build a request address
 * from a base address held in ApplicationParameter plus the caller's values, hand it to a
 * RestAsyncExecuter, and return that executer's task without awaiting it, so callers await and
 * inspect the IRestResponse themselves. UserService covers user and staff lookups, roles,
 * settings, passwords and tokens. UserStatusService reads and writes online status, and one of its
 * methods calls RestSharp's RestClient directly and synchronously. Values reach the server in
 * three ways: appended to a query string built with StringBuilder, placed in a dictionary handed
 * to an executer method, or collected in a UserloginRequest whose DictionaryUtil is posted as a
 * form. Neither class keeps per-call state; the one shared write is CheckValidToken setting
 * ApplicationParameter.ServiceRegion_Switch.
 */
namespace LANTAVO.Desktop.RestfulService.Account.Implement
{
    using Common;
    using Model;
    using RestSharp;
    using SCP.Encryption;
    using System.Collections.Generic;
    using System.Text;
    using System.Threading.Tasks;

    /// <summary>
    /// User Service
    /// </summary>
    public class UserService : IUserService
    {
        /// <summary>
        /// Passed as the fifth constructor argument to every executer built with the six-argument
        /// constructor; executers built from the address alone, as in GetModules, the form posts
        /// and UpdateNoteName, never receive it.
        /// </summary>
        private const string LOG_NAME = "UserService";

        /// <summary>
        /// get modules by user id
        /// </summary>
        /// <param name="userId"></param>  
        /// <returns></returns>
        public Task<IRestResponse<List<string>>> GetModules(string userId, string accessToken)
        {
            // The address carries no query string here; accessToken and userId travel only in the
            // dictionary below, unlike most methods in this class, which append them to the
            // address by hand.
            var url = ApplicationParameter.UserServiceSApi + "/api/getAuthentication";

            var parameter = new Dictionary<string, string>();
            parameter.Add("accessToken", accessToken);
            parameter.Add("userId", userId);

            // The type argument is the type the executer is asked to produce for the response's
            // Data, here a list of strings.
            var executer = new RestAsyncExecuter<List<string>>(url);
            // Returns the executer's task as it is; nothing here awaits it, catches errors or
            // checks the status code, so all of that falls to the caller.
            return executer.ExecuteGetQueryParamTask(parameter);
        }

        /// <summary>
        /// 获取用户登录对象信息(用户基本信息，客户信息，客服信息)
        /// </summary>
        /// <param name="accessToken">token</param>
        /// <param name="customerCode">用户登録ID</param>
        /// <param name="erpUserName">ERPユーザー名</param>        
        /// <param name="accountSet">ERP帳別</param>
        /// <param name="userId">创建时使用用户</param>
        /// <returns>ユーザー</returns>
        public Task<IRestResponse<UserInfoGetResponse>> GetUserInfoByERP(string accessToken, string customerCode, string erpUserName, string accountSet, string userId)
        {
            //URL设置
            var url = ApplicationParameter.UserServiceSApi + "/api/User/GetUserInfoByERP";
            // Collects the form fields through Add; its DictionaryUtil is what gets posted, so a
            // field not added here is absent from the body.
            var param = new UserloginRequest();
            param.Add("customerCode", customerCode);
            param.Add("erpUserName", erpUserName);
            param.Add("accountSet", accountSet);
            param.Add("userId", userId);
            // accessToken and userId are also appended to the address, so userId is sent twice, in
            // the form and in the query, e.g.
            // "{base}/api/User/GetUserInfoByERP?accessToken=T&userId=U" while the form also holds
            // userId=U.
            url = url + "?" + "accessToken=" + accessToken + "&userId=" + userId;
            //実行
            var executer = new RestAsyncExecuter<UserInfoGetResponse>(url);
            // Posts the UserloginRequest's dictionary as a form to the address built above, query
            // string included.
            return executer.ExecutePostFormDicTask(param.DictionaryUtil);
        }

        /// <summary>
        /// SCP用户获取当前用户信息（企业微信端）
        /// </summary>
        /// <param name="accessToken">token</param>
        /// <param name="openId">企业微信id</param>
        /// <param name="userId">创建时使用用户</param>
        /// <returns>ユーザー</returns>
        public Task<IRestResponse<UserInfoGetResponse>> GetUserInfoByWechat(string accessToken, string openId, string userId)
        {
            //URL设置
            var url = ApplicationParameter.UserServiceSApi + "/api/User/GetUserInfoByWechat";
            // Unlike GetUserInfoByERP, accessToken is put in the form as well as in the query
            // string, so both accessToken and userId appear twice in the request.
            var param = new UserloginRequest();
            param.Add("accessToken", accessToken);
            param.Add("openId", openId);
            param.Add("userId", userId);
            // Appended after the form is built; the query string is identical to the one in
            // GetUserInfoByERP apart from the path.
            url = url + "?" + "accessToken=" + accessToken + "&userId=" + userId;
            //実行
            var executer = new RestAsyncExecuter<UserInfoGetResponse>(url);
            // Same form-post route as GetUserInfoByERP, but the response is read from the
            // WeChat-specific endpoint.
            return executer.ExecutePostFormDicTask(param.DictionaryUtil);
        }

        /// <summary>
        /// 检查ERP客户账户是否有重复登录
        /// </summary>
        /// <param name="userId">登録ID</param>
        /// <param name="accessToken">token</param>
        /// <param name="erpUserName">ERPユーザー名</param>        
        /// <param name="accountSet">ERP帳別</param>
        /// <param name="licenseKeySeed">LicenseKeyの修得SEED</param>
        /// <param name="licenseCode">LicenseのCode</param>
        /// <param name="licenseKey">LicenseのKey</param>
        /// <returns>チェック</returns>
        public Task<IRestResponse<UserCheckResponse>> CheckIdenticalUserByERP(string userId, string accessToken, string erpUserName, string accountSet, string licenseKeySeed, string licenseCode, string licenseKey, string productType, string serviceCode)
        {
            //URL设置
            var url = ApplicationParameter.UserServiceSApi + "/api/CheckIdenticalUserByERP";
            // The license seed, code and key, the ERP user and the account set all go in the form;
            // accessToken is not added to the form and reaches the server only through the query
            // string.
            var param = new UserloginRequest();
            param.Add("userId", userId);
            param.Add("erpUserName", erpUserName);
            param.Add("accountSet", accountSet);
            param.Add("licenseKeySeed", licenseKeySeed);
            param.Add("licenseCode", licenseCode);
            param.Add("licenseKey", licenseKey);
            param.Add("productType", productType);
            // Null, empty or whitespace-only serviceCode is replaced by "", so the serviceCode key
            // is always present in the form, e.g. "  " is sent as an empty value.
            if (!string.IsNullOrWhiteSpace(serviceCode))
            {
                param.Add("serviceCode", serviceCode);
            }
            else
            {
                param.Add("serviceCode", "");
            }
            // userId ends up in both the form and the query string, as in the other form posts of
            // this class.
            url = url + "?" + "accessToken=" + accessToken + "&userId=" + userId;
            //実行
            var executer = new RestAsyncExecuter<UserCheckResponse>(url);
            // Returns the task unawaited; the UserCheckResponse inside it carries the server's
            // answer on whether the login is a duplicate.
            return executer.ExecutePostFormDicTask(param.DictionaryUtil);
        }

        /// <summary>
        /// 获取用户基本信息
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId">用户登録ID</param>
        /// <param name="chatSource"></param>
        /// <returns>チェック</returns>
        public Task<IRestResponse<UserInfo>> GetUserInfo(string accessToken, string userId, string chatSource = null)
        {
            //URL设置
            StringBuilder urlBuilder = new StringBuilder(ApplicationParameter.UserServiceSApi);
            // userId and accessToken are appended exactly as given, with nothing escaped, so the
            // address holds whatever characters the caller passed.
            urlBuilder.Append("/api/userInfoById?userId=");
            urlBuilder.Append(userId);
            urlBuilder.Append("&accessToken=");
            urlBuilder.Append(accessToken);
            // chatSource defaults to null, and StringBuilder.Append of a null string adds nothing,
            // so the address then ends in "&chatSource=" with an empty value rather than dropping
            // the key.
            urlBuilder.Append("&chatSource=");
            urlBuilder.Append(chatSource);


            var url = urlBuilder.ToString();
            //実行
            var executer = new RestAsyncExecuter<UserInfo>(url, false, false, true, LOG_NAME, true);
            return executer.ExecuteGetTask();
        }

        /// <summary>
        /// 获取用户角色
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId">用户登録ID</param>
        /// <returns></returns>
        public Task<IRestResponse<List<string>>> GetUserRoles(string accessToken, string userId)
        {
            //URL设置
            StringBuilder urlBuilder = new StringBuilder(ApplicationParameter.UserServiceSApi);
            // Same shape as GetUserInfo minus chatSource:
            // "{base}/api/getUserRoles?userId=U&accessToken=T"; the roles come back as a list of
            // strings.
            urlBuilder.Append("/api/getUserRoles?userId=");
            urlBuilder.Append(userId);
            urlBuilder.Append("&accessToken=");
            urlBuilder.Append(accessToken);


            var url = urlBuilder.ToString();
            // 実行
            var executer = new RestAsyncExecuter<List<string>>(url, false, false, true, LOG_NAME, true);
            return executer.ExecuteGetTask();
        }

        /// <summary>
        /// 获取用户客服信息
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId">用户登録ID</param>
        /// <param name="productCode">产品代码 </param>
        /// <param name="serviceRegion"></param>
        /// <returns>チェック</returns>
        public Task<IRestResponse<ServiceStaffGetResponse>> GetServiceStaffInfo(string accessToken, string userId, string productCode, string serviceRegion)
        {
            //URL设置
            StringBuilder urlBuilder = new StringBuilder(ApplicationParameter.UserServiceSApi);
            // userId and productCode become path segments rather than query values, e.g. userId
            // "u1" and productCode "P" give "{base}/api/u1/P/staff?accessToken=T&serviceRegion=R".
            urlBuilder.Append("/api/");
            urlBuilder.Append(userId);
            urlBuilder.Append("/");
            urlBuilder.Append(productCode);
            urlBuilder.Append("/staff?accessToken=");
            urlBuilder.Append(accessToken);
            urlBuilder.Append("&serviceRegion=");
            urlBuilder.Append(serviceRegion);
            var url = urlBuilder.ToString();
            //実行
            var executer = new RestAsyncExecuter<ServiceStaffGetResponse>(url, false, false, true, LOG_NAME, true);
            return executer.ExecuteGetTask();
        }

        /// <summary>
        /// 获取用户客服信息(绩效管理)
        /// </summary>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public Task<IRestResponse<ServiceStaffGetResponse>> GetElearningServiceStaffInfo(string accessToken)
        {
            //URL设置
            StringBuilder urlBuilder = new StringBuilder(ApplicationParameter.UserServiceSApi);
            // The path segment "T" is fixed; accessToken is the only value that varies, so every
            // caller gets the same list.
            urlBuilder.Append("/api/staff/elearning/T?accessToken=");
            urlBuilder.Append(accessToken);

            var url = urlBuilder.ToString();
            //実行
            var executer = new RestAsyncExecuter<ServiceStaffGetResponse>(url, false, false, true, LOG_NAME, true);
            return executer.ExecuteGetTask();
        }

        /// <summary>
        /// 获取用户信息
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId">用户登録ID</param>
        /// <returns>チェック</returns>
        public Task<IRestResponse<StaffUserInfo>> GetServiceStaffInfoByUserId(string accessToken, string userId)
        {
            //URL设置
            StringBuilder urlBuilder = new StringBuilder(ApplicationParameter.UserServiceSApi);
            // Shares the "/api/{userId}/staff" route with GetServiceStaffInfo but has no product
            // segment, and the token goes under the query key "token" rather than "accessToken".
            urlBuilder.Append("/api/");
            urlBuilder.Append(userId);
            urlBuilder.Append("/staff?token=");
            urlBuilder.Append(accessToken);
            var url = urlBuilder.ToString();
            //実行
            var executer = new RestAsyncExecuter<StaffUserInfo>(url, false, false, true, LOG_NAME, true);
            return executer.ExecuteGetTask();
        }

        /// <summary>
        /// 根据ユーザID获取用户信息
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public Task<IRestResponse<UserInfoGetResponse>> GetUserInfoByUserId(string accessToken, string userId)
        {
            // Only userId is placed in the address; no token of any kind is added, e.g.
            // "{base}/api/User/GetUserInfoByUserId?userId=U".
            StringBuilder urlBuilder = new StringBuilder(ApplicationParameter.UserServiceSApi);
            urlBuilder.Append("/api/User/GetUserInfoByUserId?userId=");
            urlBuilder.Append(userId);

            var url = urlBuilder.ToString();
            //実行
            var executer = new RestAsyncExecuter<UserInfoGetResponse>(url, false, false, true, LOG_NAME, true);
            return executer.ExecuteGetTask();
        }

        /// <summary>
        /// 更新用户的个人配置信息（语言）
        /// </summary>
        /// <returns></returns>
        public Task<IRestResponse<int?>> SetUserPersonalInfo(string accessToken, string userId, string language)
        {
            // All three values go in the query string and ExecutePostTask is called with no body
            // argument; the language key is spelled "Language" with a capital L, unlike the
            // lower-case key in UpdateUserSettingInfo.
            StringBuilder urlBuilder = new StringBuilder(ApplicationParameter.UserServiceSApi);
            urlBuilder.Append("/api/updateUserInfoforLanguage?accessToken=");
            urlBuilder.Append(accessToken);
            urlBuilder.Append("&userId=");
            urlBuilder.Append(userId);
            urlBuilder.Append("&Language=");
            urlBuilder.Append(language);

            var url = urlBuilder.ToString();
            //実行
            var executer = new RestAsyncExecuter<int?>(url, false, false, true, LOG_NAME, true);
            // The nullable int response lets the caller tell a missing value in the body from a
            // returned zero.
            return executer.ExecutePostTask();
        }

        /// <summary>
        /// 获取当前用户的平台授权信息
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public Task<IRestResponse<List<SinglePlatform>>> GetUserAuthencationByUserId(string accessToken, string userId)
        {
            // Built on AuthencationServiceApi, not UserServiceSApi, so this call goes to a
            // different base address than the methods above it.
            StringBuilder urlBuilder = new StringBuilder(ApplicationParameter.AuthencationServiceApi);
            urlBuilder.Append("/permission/user/own/app/");
            urlBuilder.Append(userId);
            urlBuilder.Append("?accessToken=");
            urlBuilder.Append(accessToken);

            var url = urlBuilder.ToString();
            //実行
            var executer = new RestAsyncExecuter<List<SinglePlatform>>(url, false, false, true, LOG_NAME, true);
            return executer.ExecuteGetTask();
        }

        /// <summary>
        /// 获取ユーザIDから得意先ユーザー権限情報
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public Task<IRestResponse<List<CustomerUserInfo>>> GetCustomerUserInfoByUserId(string accessToken, string userId)
        {
            // Also uses AuthencationServiceApi; the user id is the last path segment, e.g.
            // "{auth}/es/user/customer/id/U?accessToken=T".
            StringBuilder urlBuilder = new StringBuilder(ApplicationParameter.AuthencationServiceApi);
            urlBuilder.Append("/es/user/customer/id/");
            urlBuilder.Append(userId);
            urlBuilder.Append("?accessToken=");
            urlBuilder.Append(accessToken);

            var url = urlBuilder.ToString();
            //実行
            var executer = new RestAsyncExecuter<List<CustomerUserInfo>>(url, false, false, true, LOG_NAME, true);
            return executer.ExecuteGetTask();
        }

        /// <summary>
        /// 修改用户角色
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId"></param>
        /// <param name="roleId"></param>
        /// <returns></returns>
        public Task<IRestResponse<int>> SetUserRole(string accessToken, string userId, string roleId)
        {
            // Both userId and roleId are path segments, e.g.
            // "{auth}/permission/auth/change/U/R?accessToken=T", and the change is sent with
            // ExecutePatchTask.
            StringBuilder urlBuilder = new StringBuilder(ApplicationParameter.AuthencationServiceApi);
            urlBuilder.Append("/permission/auth/change/");
            urlBuilder.Append(userId);
            urlBuilder.Append("/");
            urlBuilder.Append(roleId);
            urlBuilder.Append("?accessToken=");
            urlBuilder.Append(accessToken);

            var url = urlBuilder.ToString();
            //実行
            var executer = new RestAsyncExecuter<int>(url, false, false, true, LOG_NAME, true);
            return executer.ExecutePatchTask();
        }

        /// <summary>
        /// 获取用户畅API服务组信息
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId">登録ID</param>
        /// <param name="productCode">访问code</param>
        /// <returns>chat服务的导航组信息</returns>
        public Task<IRestResponse<ServiceGroupInfo>> GetUserGroupInfoByUserId(string accessToken, string userId, string productCode)
        {
            // The address uses userId and productCode as path segments plus the fixed
            // serviceGroupCategory=T; no token is appended to it.
            StringBuilder urlBuilder = new StringBuilder(ApplicationParameter.UserServiceSApi);
            urlBuilder.Append("/api/servicegroup/");
            urlBuilder.Append(userId);
            urlBuilder.Append("/");
            urlBuilder.Append(productCode);
            urlBuilder.Append("?serviceGroupCategory=T");


            var url = urlBuilder.ToString();
            //実行
            var executer = new RestAsyncExecuter<ServiceGroupInfo>(url, false, false, true, LOG_NAME, true);
            return executer.ExecuteGetTask();
        }

        /// <summary>
        /// 更新用户上线人数
        /// IM临时申请上限值
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId">登録ID</param>
        /// <param name="takeOverSum">上线人数</param>
        /// <returns>chat服务</returns>
        public Task<IRestResponse<int>> SetUserTakeOverSum(string accessToken, string userId, string takeOverSum)
        {
            // Sent through ExecutePutTask with every value in the query string; takeOverSum is a
            // string and is appended as given, e.g. "5" gives "&takeOverSum=5".
            StringBuilder urlBuilder = new StringBuilder(ApplicationParameter.UserServiceSApi);
            urlBuilder.Append("/api/");
            urlBuilder.Append(userId);
            urlBuilder.Append("/UpdateImStaff?accessToken=");
            urlBuilder.Append(accessToken);
            urlBuilder.Append("&takeOverSum=");
            urlBuilder.Append(takeOverSum);

            var url = urlBuilder.ToString();
            //実行
            var executer = new RestAsyncExecuter<int>(url, false, false, true, LOG_NAME, true);
            return executer.ExecutePutTask();
        }

        /// <summary>
        /// 获取用户Chat服务导航组信息
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId">登録ID</param>
        /// <param name="productCode">访问code</param>
        /// <returns>chat服务的导航组信息</returns>
        public Task<IRestResponse<ServiceGroupInfo>> GetServiceGroupInfoByUserId(string accessToken, string userId, string productCode, string serviceRegion)
        {
            // Unlike GetUserGroupInfoByUserId, productCode is a query value under the "/staff"
            // route and serviceRegion is added:
            // "{base}/api/servicegroup/U/staff?productCode=P&serviceGroupCategory=T&serviceRegion=R".
            StringBuilder urlBuilder = new StringBuilder(ApplicationParameter.UserServiceSApi);
            urlBuilder.Append("/api/servicegroup/");
            urlBuilder.Append(userId);
            urlBuilder.Append("/staff?productCode=");
            urlBuilder.Append(productCode);
            urlBuilder.Append("&serviceGroupCategory=T");
            urlBuilder.Append("&serviceRegion=");
            urlBuilder.Append(serviceRegion);

            var url = urlBuilder.ToString();
            //実行
            var executer = new RestAsyncExecuter<ServiceGroupInfo>(url, false, false, true, LOG_NAME, true);
            return executer.ExecuteGetTask();
        }

        /// <summary>
        /// 用户登录时检查用户的办事处是不是与销售战略上的一致
        /// </summary>
        /// <param name="email">email</param>
        /// <returns></returns>
        public Task<IRestResponse<string>> CheckAuthentication(string email)
        {
            // The email is the last path segment on AuthencationServiceApi and is not escaped; no
            // token is sent with this call.
            StringBuilder urlBuilder = new StringBuilder(ApplicationParameter.AuthencationServiceApi);
            urlBuilder.Append("/es/user/customer/check/auth/");
            urlBuilder.Append(email);
            //実行
            var executer = new RestAsyncExecuter<string>(urlBuilder.ToString(), false, false, true, LOG_NAME, true);
            return executer.ExecuteGetTask();
        }

        /// <summary>
        /// 修改备注名
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId">用户band</param>
        /// <param name="noteName">备注名</param>
        /// <returns></returns>
        public Task<IRestResponse<SimpleResponse>> UpdateNoteName(string accessToken, string userId, string noteName)
        {
            // The note name, userId and accessToken all go in the dictionary, posted through
            // ExecutePostQueryParamTask to an address with no query string of its own.
            string testUrl = ApplicationParameter.UserServiceSApi + "/api/UpdateUserNoteName";
            var queryParams = new Dictionary<string, string>();
            queryParams.Add("accessToken", accessToken);
            queryParams.Add("userId", userId);
            queryParams.Add("noteName", noteName);

            var executer = new RestAsyncExecuter<SimpleResponse>(testUrl);
            return executer.ExecutePostQueryParamTask(queryParams);
        }

        /// <summary>
        /// 获取用户个人设置信息
        /// </summary>
        /// <param name="accessToken">token</param>
        /// <param name="userId">用户band</param>        
        /// <returns></returns>
        public Task<IRestResponse<UserPersonalInfo>> GetUserPersonalInfo(string accessToken, string userId)
        {
            // This route sits directly under the base address, without the "/api" prefix most
            // routes here use; getUserStatus and modifyUserStatus below follow the same pattern.
            string testUrl = ApplicationParameter.UserServiceSApi + "/getUserPersonalInfo";
            var queryParams = new Dictionary<string, string>();
            queryParams.Add("accessToken", accessToken);
            queryParams.Add("userId", userId);

            var executer = new RestAsyncExecuter<UserPersonalInfo>(testUrl);
            return executer.ExecuteGetQueryParamTask(queryParams);
        }

        /// <summary>
        /// 修改用户密码
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId">用户band</param>
        /// <param name="email">メール</param>
        /// <param name="phone">电话号</param>
        /// <param name="oriPwd">原来密码</param>
        /// <param name="newPwd">新密码</param>
        /// <param name="IsCheckOriPwd">是否检查原密码</param>
        /// <param name="verifyCode">验证码</param>
        /// <returns></returns>
        public Task<IRestResponse<SimpleResponse>> UpdateUserPassword(string accessToken, string userId, string email, string phone, string oriPwd, string newPwd, bool IsCheckOriPwd, string serviceRegion, string verifyCode)
        {
            // Posts a dictionary built here rather than a query string; the executer is built with
            // the six-argument constructor.
            StringBuilder urlBuilder = new StringBuilder(ApplicationParameter.UserServiceSApi);
            urlBuilder.Append("/api/UpdateUserPassword/new");
            var requestParam = new Dictionary<string, string>();
            requestParam.Add("userId", userId);
            requestParam.Add("email", email);
            // Both the original and the new password pass through AESHelper.Encryption_AES before
            // being stored, so their plain values never enter the dictionary.
            requestParam.Add("oriPwd", AESHelper.Encryption_AES(oriPwd));//传参加密
            requestParam.Add("newPwd", AESHelper.Encryption_AES(newPwd));
            // The boolean is sent as the text "1" for true and "0" for false.
            requestParam.Add("IsCheckOriPwd", IsCheckOriPwd ? "1" : "0");
            requestParam.Add("serviceRegion", serviceRegion);
            requestParam.Add("accessToken", accessToken);
            // verifyCode is included only when IsCheckOriPwd is false, so a request that checks
            // the original password carries no verifyCode key at all.
            if (!IsCheckOriPwd)
            {
                requestParam.Add("verifyCode", verifyCode);
            }
            // A null or empty phone leaves the key out entirely instead of sending "", unlike the
            // status methods below, which always send every key.
            if (!string.IsNullOrEmpty(phone))
            {
                requestParam.Add("phone", phone);
            }

            var executer = new RestAsyncExecuter<SimpleResponse>(urlBuilder.ToString(), false, false, true, LOG_NAME, true);

            // Uses the ExecutePostTask overload that takes the dictionary, in contrast to
            // SetUserPersonalInfo, which calls it with no arguments.
            return executer.ExecutePostTask(requestParam);
        }

        /// <summary>
        /// 变更地区后，更新地区信息
        /// </summary>
        /// <param name="userId">登录ID</param>
        /// <param name="serviceRegion">地区区分（J国外 C国内）</param>
        /// <param name="token"></param>
        /// <returns></returns>
        public Task<IRestResponse<SimpleResponse>> UpdateUserServiceRegion(string userId, string serviceRegion, string token)
        {
            // Although it updates the region, the call is a GET with userId, serviceRegion and
            // token all in the query string.
            StringBuilder urlBuilder = new StringBuilder(ApplicationParameter.UserServiceSApi);
            urlBuilder.Append("/api/UpdateUserServiceRegion?");
            urlBuilder.Append("userId=");
            urlBuilder.Append(userId);
            urlBuilder.Append("&serviceRegion=");
            urlBuilder.Append(serviceRegion);
            urlBuilder.Append("&token=");
            urlBuilder.Append(token);

            var url = urlBuilder.ToString();
            //実行
            var executer = new RestAsyncExecuter<SimpleResponse>(url, false, false, true, LOG_NAME, true);
            return executer.ExecuteGetTask();
        }

        /// <summary>
        /// 变更时区后，更新时区信息
        /// </summary>
        /// <param name="userId">登录ID</param>
        /// <param name="timeZone">发送时区</param>
        /// <param name="token"></param>
        /// <returns></returns>
        public Task<IRestResponse<SimpleResponse>> UpdateUserTimeZone(string userId, string timeZone, string token)
        {
            // Same pattern as UpdateUserServiceRegion, with timeZone in place of serviceRegion,
            // sent as a GET.
            StringBuilder urlBuilder = new StringBuilder(ApplicationParameter.UserServiceSApi);
            urlBuilder.Append("/api/UpdateUserTimeZone?");
            urlBuilder.Append("userId=");
            urlBuilder.Append(userId);
            urlBuilder.Append("&timeZone=");
            urlBuilder.Append(timeZone);
            urlBuilder.Append("&token=");
            urlBuilder.Append(token);

            var url = urlBuilder.ToString();
            //実行
            var executer = new RestAsyncExecuter<SimpleResponse>(url, false, false, true, LOG_NAME, true);
            return executer.ExecuteGetTask();
        }

        /// <summary>
        /// 更新用户语言/地区/时区信息
        /// </summary>
        /// <param name="userId">登录ID</param>
        /// <param name="language">语言设置【0日语/1中文/2英文/3印尼语】</param>
        /// <param name="serviceRegion">地区区分（J国外 C国内）</param>
        /// <param name="timeZone">发送时区</param>
        /// <param name="token"></param>
        /// <returns></returns>
        public Task<IRestResponse<SimpleResponse>> UpdateUserSettingInfo(string userId, string language, string serviceRegion, string timeZone, string token)
        {
            // Sends language, region and time zone in one GET, e.g.
            // "?userId=U&language=1&serviceRegion=C&timeZone=Z&token=T"; the values are appended
            // as given.
            StringBuilder urlBuilder = new StringBuilder(ApplicationParameter.UserServiceSApi);
            urlBuilder.Append("/api/UpdateUserSettingInfo?");
            urlBuilder.Append("userId=");
            urlBuilder.Append(userId);
            urlBuilder.Append("&language=");
            urlBuilder.Append(language);
            urlBuilder.Append("&serviceRegion=");
            urlBuilder.Append(serviceRegion);
            urlBuilder.Append("&timeZone=");
            urlBuilder.Append(timeZone);
            urlBuilder.Append("&token=");
            urlBuilder.Append(token);

            var url = urlBuilder.ToString();
            //実行
            var executer = new RestAsyncExecuter<SimpleResponse>(url, false, false, true, LOG_NAME, true);
            return executer.ExecuteGetTask();
        }

        /// <summary>
        /// 检查token是否有效
        /// </summary>
        /// <returns></returns>
        public Task<IRestResponse<SimpleResponse>> CheckValidToken(string serviceRegion, string token)
        {
            // Writes the region into ApplicationParameter before UserServiceSApi_Switch is read on
            // the next line; this is shared application state rather than a local, so the value
            // stays set after the call returns.
            ApplicationParameter.ServiceRegion_Switch = serviceRegion;
            // The base is UserServiceSApi_Switch rather than UserServiceSApi used by every other
            // method in this class.
            StringBuilder urlBuilder = new StringBuilder(ApplicationParameter.UserServiceSApi_Switch);
            urlBuilder.Append("/api/token/valid");
            urlBuilder.Append("?token=");
            urlBuilder.Append(token);

            var url = urlBuilder.ToString();
            //実行
            var executer = new RestAsyncExecuter<SimpleResponse>(url, false, false, true, LOG_NAME, true);
            return executer.ExecuteGetTask();
        }

        /// <summary>
        /// 获取品種
        /// </summary>
        /// <returns></returns>
        public Task<IRestResponse<List<string>>> GetAllServiceCode(string mail)
        {
            // The result is a list of strings for the given mail address.
            StringBuilder urlBuilder = new StringBuilder(ApplicationParameter.UserServiceSApi);
            // The mail value is appended URL-encoded.
            urlBuilder.Append("/api/getAllServiceCode");
            urlBuilder.Append("?mail=");
            // A null mail is turned into "" before escaping, and EscapeDataString percent-encodes
            // reserved characters, e.g. "a+b@c" becomes "a%2Bb%40c".
            urlBuilder.Append(System.Uri.EscapeDataString(mail ?? string.Empty));

            var url = urlBuilder.ToString();
            //実行
            var executer = new RestAsyncExecuter<List<string>>(url, false, false, true, LOG_NAME, true);
            return executer.ExecuteGetTask();
        }

        /// <summary>
        /// 获取部门员工
        /// </summary>
        /// <param name="deptCode">部门code</param>
        /// <param name="token"></param>
        /// <returns></returns>
        public Task<IRestResponse<DepartmentUsersGetResponse>> GetDepartmentUsers(string deptCode, string token)
        {
            // deptCode and token are appended as given, e.g.
            // "{base}/api/department/servicestaffs?deptCode=D&token=T".
            StringBuilder urlBuilder = new StringBuilder(ApplicationParameter.UserServiceSApi);
            urlBuilder.Append("/api/department/servicestaffs");
            urlBuilder.Append("?deptCode=");
            urlBuilder.Append(deptCode);
            urlBuilder.Append("&token=");
            urlBuilder.Append(token);

            var url = urlBuilder.ToString();
            //実行
            var executer = new RestAsyncExecuter<DepartmentUsersGetResponse>(url, false, false, true, LOG_NAME, true);
            return executer.ExecuteGetTask();
        }

        /// <summary>
        /// 获取管理品种的员工
        /// </summary>
        /// <param name="userId">登录Id</param>
        /// <param name="token"></param>
        /// <param name="employeeDesc">email</param>
        /// <returns></returns>
        public Task<IRestResponse<DepartmentUsersGetResponse>> GetServiceStaffsByProductlist(string token, string userId, string employeeDesc = "")
        {
            // employeeDesc defaults to "", so by default the address ends in "&employeeDesc=" with
            // an empty value.
            StringBuilder urlBuilder = new StringBuilder(ApplicationParameter.UserServiceSApi);
            urlBuilder.Append("/api/productlist/servicestaffs?token=");
            urlBuilder.Append(token);
            urlBuilder.Append("&userId=");
            urlBuilder.Append(userId);
            urlBuilder.Append("&employeeDesc=");
            urlBuilder.Append(employeeDesc);

            var url = urlBuilder.ToString();
            //実行
            var executer = new RestAsyncExecuter<DepartmentUsersGetResponse>(url, false, false, true, LOG_NAME, true);
            return executer.ExecuteGetTask();
        }

        /// <summary>
        ///根据品种查询成员
        /// </summary>
        /// <param name="token"></param>
        /// <param name="productCode"></param>
        /// <param name="employeeDesc"></param>
        /// <returns></returns>
        public Task<IRestResponse<DepartmentUsersGetResponse>> GetServiceStaffsByProductCode(string token, string productCode = "", string employeeDesc = "")
        {
            // The token is put into the address by hand while productCode and employeeDesc go in
            // the dictionary below; both default to "", so both keys are always present.
            StringBuilder urlBuilder = new StringBuilder(ApplicationParameter.UserServiceSApi);
            urlBuilder.Append("/api/user/getServiceStaffsByProductCode?token=");
            urlBuilder.Append(token);
            var queryParams = new Dictionary<string, string>();
            queryParams.Add("productCode", productCode);
            queryParams.Add("employeeDesc", employeeDesc);

            var executer = new RestAsyncExecuter<DepartmentUsersGetResponse>(urlBuilder.ToString(), false, false, true, LOG_NAME, true);
            // Uses the query-parameter GET with the dictionary on top of an address that already
            // has "?token=…" in it.
            return executer.ExecuteGetQueryParamTask(queryParams);
        }

        /// <summary>
        /// 查询购买功能信息
        /// </summary>
        /// <param name="serviceCode"></param>
        /// <returns></returns>
        public Task<IRestResponse<ContractPurchaseInfoGetResponse>> GetPurchaseInfos(string serviceCode, string token)
        {
            // serviceCode and token are appended as given to a fixed route, e.g.
            // "{base}/api/contract/purchaseinfo?serviceCode=S&token=T".
            StringBuilder urlBuilder = new StringBuilder(ApplicationParameter.UserServiceSApi);
            urlBuilder.Append("/api/contract/purchaseinfo");
            urlBuilder.Append("?serviceCode=");
            urlBuilder.Append(serviceCode);
            urlBuilder.Append("&token=");
            urlBuilder.Append(token);

            var url = urlBuilder.ToString();
            //実行
            var executer = new RestAsyncExecuter<ContractPurchaseInfoGetResponse>(url, false, false, true, LOG_NAME, true);
            return executer.ExecuteGetTask();
        }

        /// <summary>
        /// Built on ChatServiceApi and sends only userId; it passes false as the fourth constructor
        /// argument where the other six-argument calls in this class pass true.
        /// </summary>
        public Task<IRestResponse<SimpleResponse>> CheckUserSCPVersion(string userId)
        {
            StringBuilder urlBuilder = new StringBuilder(ApplicationParameter.ChatServiceApi);
            urlBuilder.Append("/api/textService/check/version?userId=");
            urlBuilder.Append(userId);

            var url = urlBuilder.ToString();
            //実行
            var executer = new RestAsyncExecuter<SimpleResponse>(url, false, false, false, LOG_NAME, true);
            return executer.ExecuteGetTask();
        }

        /// <summary>
        /// All four values go in the query string in the order productCode, token, userId, role.
        /// </summary>
        public Task<IRestResponse<PromptSettingGetResponse>> GetPromptSetting(string productCode, string token, string userId, string role)
        {
            StringBuilder urlBuilder = new StringBuilder(ApplicationParameter.UserServiceSApi);
            urlBuilder.Append("/api/servicegroup/prompt/setting");
            urlBuilder.Append("?productCode=");
            urlBuilder.Append(productCode);
            urlBuilder.Append("&token=");
            urlBuilder.Append(token);
            urlBuilder.Append("&userId=");
            urlBuilder.Append(userId);
            urlBuilder.Append("&role=");
            urlBuilder.Append(role);

            var url = urlBuilder.ToString();
            //実行
            var executer = new RestAsyncExecuter<PromptSettingGetResponse>(url, false, false, true, LOG_NAME, true);
            return executer.ExecuteGetTask();
        }

        /// <summary>
        /// The three values go in a dictionary sent through ExecutePutQueryParamTask; the address
        /// has no query string of its own.
        /// </summary>
        public Task<IRestResponse<SimpleResponse>> SaveJobCompetency(string userId, string jobCompetency, string accessToken)
        {
            StringBuilder urlBuilder = new StringBuilder(ApplicationParameter.UserServiceSApi);
            urlBuilder.Append("/api/jobcompetency");
            var requestParam = new Dictionary<string, string>();
            requestParam.Add("userId", userId);
            requestParam.Add("jobCompetency", jobCompetency);
            requestParam.Add("accessToken", accessToken);
            var executer = new RestAsyncExecuter<SimpleResponse>(urlBuilder.ToString(), false, false, true, LOG_NAME, true);

            return executer.ExecutePutQueryParamTask(requestParam);
        }

    }

    /// <summary>
    /// 用户状态
    /// </summary>
    public class UserStatusService : IUserStatusService
    {
        /// <summary>
        /// 修改用户状态
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="status"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public Task<IRestResponse> ModifyUserStatus(string userId, int status, string accessToken)
        {
            // Uses the non-generic RestAsyncExecuter, so the caller gets a plain IRestResponse
            // with no typed Data.
            string testUrl = ApplicationParameter.UserServiceSApi + "/modifyUserStatus";
            var queryParams = new Dictionary<string, string>();
            queryParams.Add("accessToken", accessToken);
            queryParams.Add("userId", userId);
            // The status is converted with ToString, e.g. 2 becomes "2".
            queryParams.Add("status", status.ToString());

            var executer = new RestAsyncExecuter(testUrl);
            return executer.ExecutePostQueryParamTask(queryParams);
        }

        /// <summary>
        /// 获取在线用户状态
        /// </summary>
        /// <param name="userId">用户BAND</param>
        /// <param name="userIds">ID</param>
        /// <returns></returns>
        public Task<IRestResponse<List<UserStatus>>> GetUserStatus(string userId, string accessToken, List<string> userIds)
        {
            // Like GetUserPersonalInfo, the route has no "/api" prefix.
            StringBuilder urlBuilder = new StringBuilder(ApplicationParameter.UserServiceSApi);
            urlBuilder.Append("/getUserStatus");
            var queryParams = new Dictionary<string, string>();

            // Null or empty values are replaced by "" rather than left out, so accessToken and
            // userId are always present as keys.
            if (!string.IsNullOrEmpty(accessToken))
            {
                queryParams.Add("accessToken", accessToken);
            }
            else
            {
                queryParams.Add("accessToken", "");

            }
            if (!string.IsNullOrEmpty(userId))
            {
                queryParams.Add("userId", userId);
            }
            else
            {
                queryParams.Add("userId", "");
            }
            // A null or empty list sends userIds as "", otherwise the ids are joined with commas,
            // e.g. ["a","b","c"] becomes "a,b,c".
            if (userIds == null || userIds.Count == 0)
            {
                queryParams.Add("userIds", "");
            }
            else
            {
                queryParams.Add("userIds", string.Join(",", userIds));
            }

            // The executer is built from the address alone, without the six-argument flags or
            // LOG_NAME.
            var executer = new RestAsyncExecuter<List<UserStatus>>(urlBuilder.ToString());
            return executer.ExecuteGetQueryParamTask(queryParams);
        }

        /// <summary>
        /// 获取其他OSP的用户的状态
        /// </summary>
        /// <returns></returns>
        public IRestResponse<int> GetOneUserStatus(string userId, string accessToken, string Id)
        {
            // Unlike every other method in these classes, this one builds a RestSharp client
            // itself and runs synchronously, blocking the calling thread until the response
            // arrives; it does not go through RestAsyncExecuter.
            var url = ApplicationParameter.UserServiceSApi + "/UserOnlineStatus";
            var Client = new RestClient(url);
            var Request = new RestRequest(Method.GET);
            Request.AddHeader("Content-Type", "application/json");
            Request.JsonSerializer.ContentType = "application/json; charset=utf-8";

            // Each of the three query parameters is always added, with "" standing in for a null
            // or empty value, the same rule GetUserStatus follows.
            if (!string.IsNullOrEmpty(accessToken))
            {
                Request.AddQueryParameter("accessToken", accessToken);
            }
            else
            {
                Request.AddQueryParameter("accessToken", "");

            }
            if (!string.IsNullOrEmpty(userId))
            {
                Request.AddQueryParameter("userId", userId);
            }
            else
            {
                Request.AddQueryParameter("userId", "");
            }
            if (!string.IsNullOrEmpty(Id))
            {
                Request.AddQueryParameter("Id", Id);
            }
            else
            {
                Request.AddQueryParameter("Id", "");
            }

            // Execute<int> tries to read the body as an int; a failed call comes back as a
            // response object rather than an exception, so callers check its status and Data.
            return Client.Execute<int>(Request);
        }
    }
}
