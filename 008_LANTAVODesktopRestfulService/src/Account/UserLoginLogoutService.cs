/*
 * Reports user login and logout events to the user service by POSTing to a record endpoint, with
 * every value in the query string and no body. Both methods have the same shape: they pass
 * LOG_NAME and the same flags to RestAsyncExecuter and return its Task for the caller to await or
 * ignore.
 */
using RestSharp;
using LANTAVO.Common;
using System.Text;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService.Account
{

    /// <summary>
    /// 用户登录退出
    /// </summary>
    public class UserLoginLogoutService
           : IUserLoginLogoutService
    {

        #region Constructor

        #endregion Constructor

        #region Field

        /// <summary>
        /// Passed to each RestAsyncExecuter this class creates.
        /// </summary>
        private const string LOG_NAME = "UserLoginLogoutService";

        #endregion Field

        #region Method

        /// <summary>
        /// 记录用户登录
        /// </summary>
        /// <param name="userId">当前用户</param>
        /// <param name="deviceId">设备id</param>
        /// <param name="loginTime">登录时间</param>
        /// <param name="token">令牌</param>
        /// <returns></returns>
        public Task<IRestResponse<SimpleResponse>>
               UserLoginRecord(string userId,
                               string deviceId,
                               string loginTime,
                               string token)
        {
            // Values are appended without URL encoding, so userId, deviceId, loginTime and token
            // must already be in a form the query string accepts, such as a preformatted time
            // string.
            var url = new StringBuilder(ApplicationParameter.UserServiceSApi);
            url.Append("/api/userLoginRecord?userId=");
            url.Append(userId);
            url.Append("&deviceId=");
            url.Append(deviceId);
            url.Append("&loginTime=");
            url.Append(loginTime);
            url.Append("&token=");
            url.Append(token);

            RestAsyncExecuter<SimpleResponse> httpExeObj =
                     new RestAsyncExecuter<SimpleResponse>(url.ToString(), false, false, true, LOG_NAME, true);
            return httpExeObj.ExecutePostTask();
        }

        /// <summary>
        /// Mirrors UserLoginRecord except for the endpoint and the logoutTime parameter name.
        /// </summary>
        public Task<IRestResponse<SimpleResponse>>
               UserLogoutRecord(string userId,
                               string deviceId,
                               string logoutTime,
                               string token)
        {
            var url = new StringBuilder(ApplicationParameter.UserServiceSApi);
            url.Append("/api/userLogoutRecord?userId=");
            url.Append(userId);
            url.Append("&deviceId=");
            url.Append(deviceId);
            url.Append("&logoutTime=");
            url.Append(logoutTime);
            url.Append("&token=");
            url.Append(token);

            RestAsyncExecuter<SimpleResponse> httpExeObj =
                     new RestAsyncExecuter<SimpleResponse>(url.ToString(), false, false, true, LOG_NAME, true);
            return httpExeObj.ExecutePostTask();
        }

        #endregion Method

    }
}
