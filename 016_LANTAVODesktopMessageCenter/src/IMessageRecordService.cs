/*
 * Declares the asynchronous REST calls for chat message records. They cover paged and time-ranged
 * history between two users, record counts, recent-contact and top records, unread messages, state
 * updates and deletion, text-service records, sending a web message, and the dates and incoming
 * times that have records. Every method returns a Task of a RestSharp response typed with its
 * body, so callers await it and then check both the transport status and the data. Most calls take
 * a token. SendWebMessage takes only the message, and GetOpenfireServer takes only the token.
 */
using RestSharp;
using LANTAVO.Desktop.RestfulService;
using System;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.MessageCenter
{
    /// <summary>
    ///     消息记录服务接口
    /// </summary>
    public interface IMessageRecordService
    {
        /// <summary>
        ///     获取消息记录
        /// </summary>
        Task<IRestResponse<MessageRecordsResponse>> GetRecords(string fromUserId, string toUserId, int pageIndex, int size, string token, string productCode);

        /// <summary>
        ///     获取消息记录
        /// </summary>
        Task<IRestResponse<MessageRecordsResponse>> GetRecordsByTime(string fromUserId, string toUserId,
            string staffId, string startTime, string endTime, string imId,
            string token);

        /// <summary>
        ///     /// 获取消息记录数
        /// </summary>
        /// <param name="fromUserId"></param>
        /// <param name="toUserId"></param>
        /// <returns></returns>
        Task<IRestResponse<SimpleResponse>> GetRecordCount(string fromUserId, string toUserId, string accessToken, string productCode);

        /// <summary>
        ///     获取最近联系人的消息记录
        /// </summary>
        Task<IRestResponse<MessageRecordsResponse>> GetTopUserRecords(string userId, string token);

        /// <summary>
        ///     修改消息记录的状态
        /// </summary>
        Task<IRestResponse<SimpleResponse>> UpdateRecordState(string messageId, MessageStatus status, string token);

        /// <summary>
        ///     删除消息记录
        /// </summary>
        Task<IRestResponse<SimpleResponse>> DeleteRecord(string messageId, string token);

        /// <summary>
        /// 获取未读的消息
        /// </summary>
        /// <param name="fromUserId"></param>
        /// <returns></returns>
        Task<IRestResponse<MessageRecordsResponse>> GetUnreadMessage(string fromUserId, string token);

        /// <summary>
        ///  获取未读消息的条数
        /// </summary>
        /// <param name="fromUserId"></param>
        /// <returns></returns>
        Task<IRestResponse<SimpleResponse>> GetUnreadMessageCount(string fromUserId, string accessToken);

        /// <summary>
        /// Fetches the top message records for a pair of users, so it takes both fromUserId and
        /// toUserId, unlike GetTopUserRecords, which takes one user.
        /// </summary>
        Task<IRestResponse<MessageRecordsResponse>> GetTopMessageRecords(string fromUserId, string toUserId, string token);

        /// <summary>
        /// 加载更多文本客服用户消息
        /// </summary>
        /// <param name="fromUserId"></param>
        /// <param name="pageIndex"></param>
        /// <param name="size"></param>
        /// <param name="token"></param>
        /// <param name="isCustomer"></param>
        /// <param name="productCode"></param>
        /// <returns></returns>
        Task<IRestResponse<MessageRecordsResponse>> GetTextServiceRecords(string fromUserId, int pageIndex, int size, string token, int isCustomer, string productCode);

        /// <summary>
        /// Takes the same isCustomer and productCode filters as GetTextServiceRecords but no page
        /// index or size.
        /// </summary>
        Task<IRestResponse<SimpleResponse>> GetTextServiceRecordCount(string fromUserId, string accessToken, int isCustomer, string productCode);

        /// <summary>
        /// Top text-service records for a single user; there is no second user id here.
        /// </summary>
        Task<IRestResponse<MessageRecordsResponse>> GetTextServiceTopMessageRecords(string fromUserId, string token);

        /// <summary>
        /// Selects records by a virtual id, a target user id and an apply id, and returns the same
        /// record list type as the other history calls.
        /// </summary>
        Task<IRestResponse<MessageRecordsResponse>> GetTextServiceTransferMessageRecords(string virtualId, string toUserId, string applyId, string token);

        /// <summary>
        /// Needs only the token and returns an OpenfireServerResponse.
        /// </summary>
        Task<IRestResponse<OpenfireServerResponse>> GetOpenfireServer(string token);

        /// <summary>
        /// 查询聊天记录
        /// </summary>
        /// <param name="fromUserId"></param>
        /// <param name="toUserId"></param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        Task<IRestResponse<MessageRecordsResponse>> GetChatRecords(string fromUserId, string toUserId, bool isStaff, string startDate, string endDate, string token, string productCode);

        /// <summary>
        /// Sends a whole MessageBase and gets back a SimpleResponse; unlike the other calls it has
        /// no token argument.
        /// </summary>
        Task<IRestResponse<SimpleResponse>> SendWebMessage(MessageBase msg);

        /// <summary>
        /// Returns the dates that have records for a user and staff member in a service region.
        /// </summary>
        Task<IRestResponse<RecordDateResponse>> GetRecordsDate(string UserId, string staffId, string token, string serviceRegion);

        /// <summary>
        /// Same parameters as GetRecordsDate; the two methods differ only in the endpoint they
        /// call.
        /// </summary>
        Task<IRestResponse<RecordDateResponse>> GetExclusiveRecordsDate(string UserId, string staffId, string token, string serviceRegion);

        /// <summary>
        /// Takes a real DateTime rather than the string dates used by the range queries.
        /// </summary>
        Task<IRestResponse<RecordIncomingTimeResponse>> GetExclusiveRecordIncomingTime(string userId, string staffId, string token, DateTime datetime, string serviceRegion);

        /// <summary>
        /// Same shape as GetExclusiveRecordIncomingTime, with the day passed as currentDate.
        /// </summary>
        Task<IRestResponse<RecordIncomingTimeResponse>> GetRecordIncomingTime(string userId, string staffId, string token, DateTime currentDate, string serviceRegion);
    }
}
