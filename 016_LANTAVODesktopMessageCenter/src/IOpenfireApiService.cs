/*
 * Declares the internal asynchronous REST calls to the chat server for user accounts and presence.
 * They check and register users, check online status one user at a time or in a batch, and read a
 * user's last chat status. UserChatStatusService wraps the presence and status calls in
 * synchronous methods.
 */
using RestSharp;
using LANTAVO.Desktop.RestfulService;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.MessageCenter
{
    internal interface IOpenfireApiService
    {
        /// <summary>
        /// 检查用户是否存在
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        Task<IRestResponse<UserEntity>> CheckUserIsExist(string userId);

        /// <summary>
        /// 创建用户API
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="entity"></param>
        /// <returns></returns>
        Task<IRestResponse<string>> RegeisterChatUser(string userId, UserEntity entity);

        /// <summary>
        /// 检测用户在线状态
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        Task<IRestResponse> ChatUserIsOnline(string userId, string resourceKey = null, bool forceCheckResourceKey = false);
        /// <summary>
        /// Same parameters as ChatUserIsOnline; UserChatStatusService treats a blank response body
        /// from either call as online.
        /// </summary>
        Task<IRestResponse> ChatUserIsOnlineV2(string userId, string resourceKey = null, bool forceCheckResourceKey = false);

        /// <summary>
        /// 批量查询用户在线状态
        /// </summary>
        /// <param name="dicList"></param>
        /// <param name="forceCheckResourceKey"></param>
        /// <returns></returns>
        Task<IRestResponse<ResponseBaseV2<Dictionary<string, string>>>> BatchCheackChatUserIsOnline(IList<Dictionary<string, string>> dicList, bool forceCheckResourceKey = false);

        /// <summary>
        /// UserChatStatusService returns this response's Data string when Code is "200".
        /// </summary>
        Task<IRestResponse<SimpleResponse>> FindLastChatStatusByUserId(string userId);
    }
}
