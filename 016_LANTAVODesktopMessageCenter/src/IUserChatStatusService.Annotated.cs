/*
 * Declares the checks a caller uses to learn whether chat contacts are online, one at a time or in
 * a batch, and to find a user's latest chat status. The batch check follows the Try pattern: it
 * returns a bool and hands per-contact results back through an out dictionary of strings.
 */
using System.Collections.Generic;

namespace LANTAVO.Desktop.MessageCenter
{
    /// <summary>
    /// Every member is synchronous and returns a plain value, so a caller is held until each online
    /// check completes.
    /// </summary>
    public interface IUserChatStatusService
    {
        /// <summary>
        /// Obsolete only raises a compiler warning, so existing callers still build while new code
        /// moves to the newer online checks.
        /// </summary>
        [System.Obsolete("此方法调用已过时，请改使用CheckUserOnlineStatus")]
        bool CheckUserOnLine(string jid);

        /// <summary>
        /// 新建对话窗口时，检查聊天用户是否在线
        /// </summary>
        /// <param name="userId">需要检查的用户id</param>
        /// <param name="resourceKey">需要检查的用户的resourceKey，若有传值user＋resourceKey直接建立openfire连接判断联系人在线与否，若只有userid通过查询对话缓存监测，坐席端在线状态｜或｜服务端在线状态</param>
        /// <param name="forceCheckResourceKey">为true的话,没有传resourceKey时,查询在线状态（serviceId&&openfire）,为false时，没有resourceKey时,只查询serviceId状态</param>
        bool CheckChatUserIsOnline(string userId, string resourceKey = null, bool forceCheckResourceKey = false);
        /// <summary>
        /// 与CheckChatUserIsOnline区别是区分grouo和single类型,用户没有传resourceKey时,默认给个resourceKey='a';
        /// single：sessionId(serviceId&&openfire) || userOnline, group：openfire||systemOnline
        /// </summary>
        bool CheckChatUserIsOnlineV2(string userId, string resourceKey = null, bool forceCheckResourceKey = false);
        /// <summary>
        /// 批量检查多个联系人的在线情况
        /// </summary>
        /// <param name="dicList">需要检查的对象列表</param>
        /// <param name="resultDic">检查结果（单聊）</param>
        /// <returns>检查结果（群聊）</returns>
        bool TryBatchCheckChatUserIsOnline(IList<Dictionary<string, string>> dicList,out IDictionary<string, string> resultDic, bool forceCheckResourceKey = false);
        /// <summary>
        /// 通过userId匹配最近的
        /// </summary>
        string FindLastChatStatusByUserId(string userId);
    }
}
