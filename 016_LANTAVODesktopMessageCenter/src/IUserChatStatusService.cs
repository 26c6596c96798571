using System.Collections.Generic;

namespace LANTAVO.Desktop.MessageCenter
{
    /// <summary>
    /// Every method blocks until the server answers.
    /// </summary>
    public interface IUserChatStatusService
    {
        /// <summary>
        /// 检测用户在线状态
        /// </summary>
        /// <param name="jid"></param>
        /// <returns></returns>
        bool CheckUserOnLine(string jid);

        /// <summary>
        /// 检测用户在线状态——旧接口
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        bool CheckChatUserIsOnline(string userId, string resourceKey = null, bool forceCheckResourceKey = false);

        /// <summary>
        /// 检测用户在线状态
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        bool CheckChatUserIsOnlineV2(string userId, string resourceKey = null, bool forceCheckResourceKey = false);

        /// <summary>
        /// 批量查询用户在线状态
        /// </summary>
        /// <param name="dicList"></param>
        /// <param name="resultDic"></param>
        /// <param name="forceCheckResourceKey"></param>
        /// <returns></returns>
        bool TryBatchCheckChatUserIsOnline(IList<Dictionary<string, string>> dicList, out IDictionary<string, string> resultDic, bool forceCheckResourceKey = false);

        /// <summary>
        /// Implementations return "error" on failure and an empty string when no data comes back.
        /// </summary>
        string FindLastChatStatusByUserId(string userId);
    }
}
