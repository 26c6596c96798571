/*
 * Builds request URLs for the chat service under ApplicationParameter.ChatServiceApi and returns
 * each call as a task from RestAsyncExecuter for the caller to await. Each method appends its path
 * and query values to the base URL as given, without encoding, and never awaits or inspects the
 * response itself. Only the registration call changes its input: it replaces the entity's password
 * with AES ciphertext before posting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RestSharp;
using System.Threading.Tasks;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Common;
using SCP.Encryption;

namespace LANTAVO.Desktop.MessageCenter
{

    public class OpenfireApiService : IOpenfireApiService
    {

        /// <summary>
        /// 日志名称
        /// </summary>
        private const string LOG_NAME = "OpenfireApiService";

        /// <summary>
        /// 检验用户是否存在
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public Task<IRestResponse<UserEntity>> CheckUserIsExist(String userId)
        {
            var urlStr = new StringBuilder(ApplicationParameter.ChatServiceApi);
            urlStr.Append("/api/openfire/check/account/is/register/");
            // Example: userId u1 requests the base URL followed by
            // /api/openfire/check/account/is/register/u1.
            urlStr.Append(userId);
           return new RestAsyncExecuter<UserEntity>(urlStr.ToString(), false, false, true, LOG_NAME, true).ExecuteGetTask();
        }

        /// <summary>
        /// 注册聊天用户
        /// </summary>
        /// <param name="entity">用户实体类</param>
        /// <returns></returns>
        public Task<IRestResponse<String>> RegeisterChatUser(String userId, UserEntity entity)
        {
            var urlStr = new StringBuilder(ApplicationParameter.ChatServiceApi);
            urlStr.Append("/api/openfire/add/account/register?encrypt=true");
            var url=urlStr.ToString();
            // Encrypts in place, so the caller's entity holds ciphertext afterwards, and a second
            // call with the same object encrypts it again. The encrypt=true query flag is sent
            // along with the encrypted password.
            entity.Password = AESHelper.Encryption_AES(entity.Password);
            return new RestAsyncExecuter<String>(url, false, false, true, LOG_NAME, true).ExecutePostJsonTask<UserEntity>(entity);
        }

        /// <summary>
        /// 检验聊天用户是否在线
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="resourceKey"></param>
        /// <param name="forceCheckResourceKey"></param>
        /// <returns></returns>
        public Task<IRestResponse> ChatUserIsOnline(string userId, string resourceKey = null, bool forceCheckResourceKey = false)
        {
            var urlStr = new StringBuilder(ApplicationParameter.ChatServiceApi);
            urlStr.Append("/api/openfire/check/chat/user/online?userId=");
            urlStr.Append(userId);
            urlStr.Append("&resourceKey=");
            urlStr.Append(resourceKey);
            urlStr.Append("&forceCheckResourceKey=");
            urlStr.Append(forceCheckResourceKey);
            // Example: userId u1, no resourceKey and flag false give
            // ?userId=u1&resourceKey=&forceCheckResourceKey=False. A null key leaves the value
            // empty, and the bool is appended as True or False.
            return new RestAsyncExecuter(urlStr.ToString(), false, false, false, LOG_NAME, true).ExecuteGetTask();
        }

        /// <summary>
        /// 检验聊天用户是否在线V2
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="resourceKey"></param>
        /// <param name="forceCheckResourceKey"></param>
        /// <returns></returns>
        public Task<IRestResponse> ChatUserIsOnlineV2(string userId, string resourceKey = null, bool forceCheckResourceKey = false)
        {
            // Sends the same query as ChatUserIsOnline, but to the onlineV2 path.
            var urlStr = new StringBuilder(ApplicationParameter.ChatServiceApi);
            urlStr.Append("/api/openfire/check/chat/user/onlineV2?userId=");
            urlStr.Append(userId);
            urlStr.Append("&resourceKey=");
            urlStr.Append(resourceKey);
            urlStr.Append("&forceCheckResourceKey=");
            urlStr.Append(forceCheckResourceKey);
            return new RestAsyncExecuter(urlStr.ToString(), false, false, false, LOG_NAME, true).ExecuteGetTask();
        }

        /// <summary>
        /// 批量验证聊天用户是否在线
        /// </summary>
        /// <param name="dicList"></param>
        /// <param name="forceCheckResourceKey"></param>
        /// <returns></returns>
        public Task<IRestResponse<ResponseBaseV2<Dictionary<string, string>>>> BatchCheackChatUserIsOnline(IList<Dictionary<string, string>> dicList, bool forceCheckResourceKey = false)
        {
            var urlStr = new StringBuilder(ApplicationParameter.ChatServiceApi);
            urlStr.Append("/api/openfire/batch/check/chat/user/online?forceCheckResourceKey=");
            urlStr.Append(forceCheckResourceKey);
            // Only the flag travels in the query string; the list of dictionaries is posted as the
            // request body.
            return new RestAsyncExecuter<ResponseBaseV2<Dictionary<String, String>>>(urlStr.ToString(), false, false, false, LOG_NAME, true).ExecutePostTask(dicList);
        }

        /// <summary>
        /// 查询用户最新的聊天状态
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public Task<IRestResponse<SimpleResponse>> FindLastChatStatusByUserId(string userId)
        {
            var urlStr = new StringBuilder(ApplicationParameter.ChatServiceApi);
            // Targets the textService path instead of an openfire one, under the same base URL.
            urlStr.Append("/api/textService/find/lastChatStatusByUserId?userId=");
            urlStr.Append(userId);
            return new RestAsyncExecuter<SimpleResponse>(urlStr.ToString(), false, false, false, LOG_NAME, true).ExecuteGetTask();
        }
    }
}
