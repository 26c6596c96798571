namespace LANTAVO.Desktop.MessageCenter.Implement
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text;
    using System.Threading.Tasks;
    using RestSharp;
    using LANTAVO.Common;
    using LANTAVO.Desktop.RestfulService;

    /// <summary>
    ///     the message record service API.
    /// </summary>
    public class MessageRecordService : IMessageRecordService
    {
        /// <summary>
        ///     the log name.
        /// </summary>
        private const string LOG_NAME = "MessageRecordService";

        /// <summary>
        ///     delete the record.
        /// </summary>
        /// <param name="messageId">the message id.</param>
        /// <param name="token">the tocken.</param>
        /// <returns>the response.</returns>
        public Task<IRestResponse<SimpleResponse>> DeleteRecord(string messageId, string token)
        {
            // Deletion is sent as a POST with both values in the query string and no body; the
            // result is a SimpleResponse, not the deleted record.
            var template = ApplicationParameter.ImConsumeServiceApi + string.Format("/api/message/deleteRecord?messageId={0}&token={1}", messageId, token);
            var executer = new RestAsyncExecuter<SimpleResponse>(template, false, false, true, LOG_NAME, true);
            return executer.ExecutePostTask();
        }

        /// <summary>
        ///     get the message records.
        /// </summary>
        /// <param name="fromUserId">the from user id.</param>
        /// <param name="toUserId">the to user id.</param>
        /// <param name="pageIndex">the page index.</param>
        /// <param name="size">the size.</param>
        /// <param name="token">the token.</param>
        /// <param name="productCode">the product code.</param>
        /// <returns>the response.</returns>
        public Task<IRestResponse<MessageRecordsResponse>> GetRecords(string fromUserId, string toUserId, int pageIndex, int size, string token, string productCode)
        {
            // The format arguments are listed in query order (size is {2}, pageIndex is {3}),
            // which differs from the parameter order, so keep each index paired with its value
            // when editing.
            var template = ApplicationParameter.ChatServiceApi + string.Format("/api/message/getRecords?fromUserId={0}&toUserId={1}&size={2}&pageIndex={3}&token={4}&productCode={5}", fromUserId, toUserId, size, pageIndex, token, productCode);
            var executer = new RestAsyncExecuter<MessageRecordsResponse>(template, false, false, true, LOG_NAME, true);
            return executer.ExecuteGetTask();
        }

        /// <summary>
        ///     get the message records.
        /// </summary>
        /// <param name="fromUserId">the from user id.</param>
        /// <param name="toUserId">the to user id.</param>
        /// <param name="isStaff">whether staff id.</param>
        /// <param name="startDate">the start date.</param>
        /// <param name="endDate">the end date.</param>
        /// <param name="token">the token.</param>
        /// <param name="productCode">the product code.</param>
        /// <returns>the response.</returns>
        public Task<IRestResponse<MessageRecordsResponse>> GetChatRecords(string fromUserId, string toUserId, bool isStaff, string startDate, string endDate, string token, string productCode)
        {
            // The query keys and their order are what the chat service receives; the token goes
            // last here, unlike in the format-string methods.
            var apiBuilder = new StringBuilder(ApplicationParameter.ChatServiceApi);
            apiBuilder.Append("/api/message/getCharRecords?");
            apiBuilder.Append("fromUserId=");
            apiBuilder.Append(fromUserId);
            apiBuilder.Append("&toUserId=");
            apiBuilder.Append(toUserId);
            apiBuilder.Append("&isStaff=");
            // Appending a bool writes Boolean.ToString(), so the server gets "True" or "False"
            // with a capital first letter, not "true" or "false".
            apiBuilder.Append(isStaff);
            apiBuilder.Append("&startDate=");
            apiBuilder.Append(startDate);
            apiBuilder.Append("&endDate=");
            apiBuilder.Append(endDate);
            apiBuilder.Append("&productCode=");
            apiBuilder.Append(productCode);
            apiBuilder.Append("&token=");
            apiBuilder.Append(token);
            var executer = new RestAsyncExecuter<MessageRecordsResponse>(apiBuilder.ToString(), false, false, true, LOG_NAME, true);
            return executer.ExecuteGetTask();
        }

        /// <summary>
        ///     get the message records by time.
        /// </summary>
        /// <param name="fromUserId">the from user id.</param>
        /// <param name="toUserId">the to user id.</param>
        /// <param name="staffId">the staff id.</param>
        /// <param name="startTime">the start time.</param>
        /// <param name="endTime">the end time.</param>
        /// <param name="imId">the im id.</param>
        /// <param name="token">the token.</param>
        /// <returns>the response.</returns>
        public Task<IRestResponse<MessageRecordsResponse>> GetRecordsByTime(string fromUserId, string toUserId, string staffId, string startTime, string endTime, string imId, string token)
        {
            // This builds the same kind of query as GetChatRecords, but it sends a staffId and
            // time bounds instead of isStaff and dates, and it has no productCode.
            var apiBuilder = new StringBuilder(ApplicationParameter.ChatServiceApi);
            apiBuilder.Append("/api/message/getRecordsByTime?");
            apiBuilder.Append("fromUserId=");
            apiBuilder.Append(fromUserId);
            apiBuilder.Append("&toUserId=");
            apiBuilder.Append(toUserId);
            apiBuilder.Append("&staffId=");
            apiBuilder.Append(staffId);
            apiBuilder.Append("&startTime=");
            apiBuilder.Append(startTime);
            apiBuilder.Append("&endTime=");
            apiBuilder.Append(endTime);
            apiBuilder.Append("&token=");
            apiBuilder.Append(token);
            // Only the exact empty string leaves out imId. A null imId passes this check, and
            // appending a null string adds nothing, so the query ends with an empty "&imId=".
            if (imId != "")
            {
                apiBuilder.Append("&imId=");
                apiBuilder.Append(imId);
            }

            var executer = new RestAsyncExecuter<MessageRecordsResponse>(apiBuilder.ToString(), false, false, true, LOG_NAME, true);
            return executer.ExecuteGetTask();
        }

        /// <summary>
        ///     get message record count.
        /// </summary>
        /// <param name="fromUserId">the from user id.</param>
        /// <param name="toUserId">the to user id.</param>
        /// <param name="accessToken">the access token.</param>
        /// <param name="productCode">the product code.</param>
        /// <returns>the response.</returns>
        public Task<IRestResponse<SimpleResponse>> GetRecordCount(string fromUserId, string toUserId, string accessToken, string productCode)
        {
            // This count call goes to ChatServiceApi, while the unread count below goes to
            // ImConsumeServiceApi. Each endpoint must stay on the base address it is served from.
            var template = ApplicationParameter.ChatServiceApi + "/api/message/getRecordCount?fromUserId=" + fromUserId + "&toUserId=" + toUserId + "&token=" + accessToken + "&productCode=" + productCode;
            var executer = new RestAsyncExecuter<SimpleResponse>(template, false, false, true, LOG_NAME, true);
            return executer.ExecuteGetTask();
        }

        /// <summary>
        ///     get the top user records.
        /// </summary>
        /// <param name="userId">the user id.</param>
        /// <param name="token">the token.</param>
        /// <returns>the response.</returns>
        public Task<IRestResponse<MessageRecordsResponse>> GetTopUserRecords(string userId, string token)
        {
            // This and the other top, unread and transfer lookups use ImConsumeServiceApi, not
            // ChatServiceApi.
            var template = ApplicationParameter.ImConsumeServiceApi + string.Format("/api/message/getTopUserRecords?userId={0}&token={1}", userId, token);
            var executer = new RestAsyncExecuter<MessageRecordsResponse>(template, false, false, true, LOG_NAME, true);
            return executer.ExecuteGetTask();
        }

        /// <summary>
        ///     get the unread message.
        /// </summary>
        /// <param name="fromUserId">the from user id.</param>
        /// <param name="token">the token.</param>
        /// <returns>the response.</returns>
        public Task<IRestResponse<MessageRecordsResponse>> GetUnreadMessage(string fromUserId, string token)
        {
            var template = ApplicationParameter.ImConsumeServiceApi + string.Format("/api/message/getUnreadMessage?fromUserId={0}&token={1}", fromUserId, token);
            var executer = new RestAsyncExecuter<MessageRecordsResponse>(template, false, false, true, LOG_NAME, true);
            return executer.ExecuteGetTask();
        }

        /// <summary>
        ///     update the message record state.
        /// </summary>
        /// <param name="messageId">the message id.</param>
        /// <param name="status">the status.</param>
        /// <param name="token">the token.</param>
        /// <returns>the response.</returns>
        public Task<IRestResponse<SimpleResponse>> UpdateRecordState(string messageId, MessageStatus status, string token)
        {
            // string.Format writes the MessageStatus enum by its member name, not its number, so
            // renaming a member changes what the server receives.
            var template = ApplicationParameter.ImConsumeServiceApi + string.Format("/api/message/updateRecordState?messageId={0}&token={1}&status={2}", messageId, token, status);
            var executer = new RestAsyncExecuter<SimpleResponse>(template, false, false, true, LOG_NAME, true);
            return executer.ExecutePostTask();
        }

        /// <summary>
        ///     get the unread message count.
        /// </summary>
        /// <param name="fromUserId">the from user id.</param>
        /// <param name="accessToken">the access token.</param>
        /// <returns>the response.</returns>
        public Task<IRestResponse<SimpleResponse>> GetUnreadMessageCount(string fromUserId, string accessToken)
        {
            // Only the sender id and token are sent, so the count covers all unread messages for
            // fromUserId, with no other user or product filter.
            var template = ApplicationParameter.ImConsumeServiceApi + "/api/message/getUnreadCount?fromUserId=" + fromUserId + "&token=" + accessToken;
            var executer = new RestAsyncExecuter<SimpleResponse>(template, false, false, true, LOG_NAME, true);
            return executer.ExecuteGetTask();
        }

        /// <summary>
        ///     get the top message records.
        /// </summary>
        /// <param name="fromUserId">the from user id.</param>
        /// <param name="toUserId">the to user id.</param>
        /// <param name="token">the token.</param>
        /// <returns>the response.</returns>
        public Task<IRestResponse<MessageRecordsResponse>> GetTopMessageRecords(string fromUserId, string toUserId, string token)
        {
            // Like the unread count, this call takes no paging or product code, so the server
            // decides how many top records come back.
            var template = ApplicationParameter.ImConsumeServiceApi + "/api/message/getTopMessageRecords?fromUserId=" + fromUserId + "&toUserId=" + toUserId + "&token=" + token;
            var executer = new RestAsyncExecuter<MessageRecordsResponse>(template, false, false, true, LOG_NAME, true);
            return executer.ExecuteGetTask();
        }

        #region TextService

        /// <summary>
        ///     get the text service records.
        /// </summary>
        /// <param name="fromUserId">the from user id.</param>
        /// <param name="pageIndex">the page index.</param>
        /// <param name="size">the size.</param>
        /// <param name="token">the token.</param>
        /// <param name="isCustomer">whether custumer service.</param>
        /// <param name="productCode">the product code.</param>
        /// <returns>the response.</returns>
        public Task<IRestResponse<MessageRecordsResponse>> GetTextServiceRecords(string fromUserId, int pageIndex, int size, string token, int isCustomer, string productCode)
        {
            // isCustomer is sent as an int flag rather than a bool. As in GetRecords, size ({1})
            // is placed before pageIndex ({2}) in the query, although the parameters take them in
            // the opposite order.
            var template = ApplicationParameter.ChatServiceApi + string.Format("/api/message/getTextServiceRecords?fromUserId={0}&size={1}&pageIndex={2}&token={3}&isCustomer={4}&productCode={5}", fromUserId, size, pageIndex, token, isCustomer, productCode);
            var executer = new RestAsyncExecuter<MessageRecordsResponse>(template, false, false, true, LOG_NAME, true);
            return executer.ExecuteGetTask();
        }

        /// <summary>
        ///     get the text service record count.
        /// </summary>
        /// <param name="fromUserId">the from user id.</param>
        /// <param name="accessToken">the access id.</param>
        /// <param name="isCustomer">whether customer.</param>
        /// <param name="productCode">the product code.</param>
        /// <returns>the response.</returns>
        public Task<IRestResponse<SimpleResponse>> GetTextServiceRecordCount(string fromUserId, string accessToken, int isCustomer, string productCode)
        {
            // This count takes the same fromUserId, isCustomer and productCode filters as
            // GetTextServiceRecords, which pages over the same records.
            var template = ApplicationParameter.ChatServiceApi + "/api/message/getTextServiceRecordCount?fromUserId=" + fromUserId + "&token=" + accessToken + "&isCustomer=" + isCustomer + "&productCode=" + productCode;
            var executer = new RestAsyncExecuter<SimpleResponse>(template, false, false, true, LOG_NAME, true);
            return executer.ExecuteGetTask();
        }

        /// <summary>
        ///     get test service top message records.
        /// </summary>
        /// <param name="fromUserId">the from user id.</param>
        /// <param name="token">the token.</param>
        /// <returns>the response.</returns>
        public Task<IRestResponse<MessageRecordsResponse>> GetTextServiceTopMessageRecords(string fromUserId, string token)
        {
            var template = ApplicationParameter.ImConsumeServiceApi + "/api/message/getTextServiceTopMessageRecords?fromUserId=" + fromUserId + "&token=" + token;
            var executer = new RestAsyncExecuter<MessageRecordsResponse>(template, false, false, true, LOG_NAME, true);
            return executer.ExecuteGetTask();
        }

        /// <summary>
        ///     get text service transfer message records.
        /// </summary>
        /// <param name="virtualId">the virtual id.</param>
        /// <param name="toUserId">the to user id.</param>
        /// <param name="applyId">the apply id.</param>
        /// <param name="token">the token.</param>
        /// <returns>the response.</returns>
        public Task<IRestResponse<MessageRecordsResponse>> GetTextServiceTransferMessageRecords(string virtualId, string toUserId, string applyId, string token)
        {
            // The token travels in the query string, while the other values are posted in the
            // request body built below.
            var apiBuilder = new StringBuilder(ApplicationParameter.ImConsumeServiceApi);
            apiBuilder.Append("/api/message/getTextServiceTransferMessageRecords?token=");
            apiBuilder.Append(token);
            var executer = new RestAsyncExecuter<MessageRecordsResponse>(apiBuilder.ToString(), false, false, true, LOG_NAME, true);
            // The parameter toUserId is sent under the key "userId". Dictionary.Add throws on a
            // repeated key, so each key may be added only once.
            var dict = new Dictionary<string, object>();
            dict.Add("virtualId", virtualId);
            dict.Add("userId", toUserId);
            dict.Add("applyId", applyId);
            return executer.ExecutePostTask(dict);
        }

        /// <summary>
        ///     get openfire servers.
        /// </summary>
        /// <param name="token">the token.</param>
        /// <returns>the response.</returns>
        public Task<IRestResponse<OpenfireServerResponse>> GetOpenfireServer(string token)
        {
            // encrypt=true is always sent, so the caller receives the server list in whatever form
            // the service returns for that flag.
            var template = ApplicationParameter.ImConsumeServiceApi + "/api/openfireServer/getOpenfireServer?token=" + token + "&encrypt=true";
            var executer = new RestAsyncExecuter<OpenfireServerResponse>(template, false, false, true, LOG_NAME, true);
            return executer.ExecuteGetTask();
        }

        /// <summary>
        ///     send web message.
        /// </summary>
        /// <param name="msg">the message.</param>
        /// <returns>the response.</returns>
        public Task<IRestResponse<SimpleResponse>> SendWebMessage(MessageBase msg)
        {
            // This is the only call that posts a whole object, serialized as JSON, and it puts no
            // token in the URL.
            var template = ApplicationParameter.ChatServiceApi + "/chat/redis/send/message";
            var executer = new RestAsyncExecuter<SimpleResponse>(template, false, false, true, LOG_NAME, true);
            // The JSON body holds whatever members msg has at call time.
            return executer.ExecutePostJsonTask(msg);
        }

        /// <summary>
        ///     get exclusive record date.
        /// </summary>
        /// <param name="userId">the user id.</param>
        /// <param name="staffId">the staff id.</param>
        /// <param name="token">the token.</param>
        /// <param name="serviceRegion">the service region.</param>
        /// <returns>the response.</returns>
        public Task<IRestResponse<RecordDateResponse>> GetExclusiveRecordsDate(string userId, string staffId, string token, string serviceRegion)
        {
            // "staffID" is spelled with a capital ID, unlike "staffId" in GetRecordsByTime. The
            // server matches the key as it is written here.
            var builder = new StringBuilder(ApplicationParameter.ChatServiceApi);
            builder.Append("/api/message/exclusive/date/of/chat?userId=");
            builder.Append(userId);
            builder.Append("&staffID=");
            builder.Append(staffId);
            builder.Append("&token=");
            builder.Append(token);
            builder.Append("&serviceRegion=");
            builder.Append(serviceRegion);
            var executer = new RestAsyncExecuter<RecordDateResponse>(builder.ToString(), false, false, true, LOG_NAME, true);
            return executer.ExecuteGetTask();
        }

        /// <summary>
        ///     get the record date.
        /// </summary>
        /// <param name="userId">the user id.</param>
        /// <param name="staffId">the staff id.</param>
        /// <param name="token">the token.</param>
        /// <param name="serviceRegion">the service region.</param>
        /// <returns>the response.</returns>
        public Task<IRestResponse<RecordDateResponse>> GetRecordsDate(string userId, string staffId, string token, string serviceRegion)
        {
            // This differs from GetExclusiveRecordsDate only in the "group" path segment. Both
            // return a RecordDateResponse.
            var builder = new StringBuilder(ApplicationParameter.ChatServiceApi);
            builder.Append("/api/message/group/date/of/chat?userId=");
            builder.Append(userId);
            builder.Append("&staffID=");
            builder.Append(staffId);
            builder.Append("&token=");
            builder.Append(token);
            builder.Append("&serviceRegion=");
            builder.Append(serviceRegion);

            var executer = new RestAsyncExecuter<RecordDateResponse>(builder.ToString(), false, false, true, LOG_NAME, true);
            return executer.ExecuteGetTask();
        }

        /// <summary>
        ///     get exclusive record incoming time.
        /// </summary>
        /// <param name="userId">the use if.</param>
        /// <param name="staffId">the staff id.</param>
        /// <param name="token">the token.</param>
        /// <param name="selectDate">the select date.</param>
        /// <param name="serviceRegion">the service region</param>
        /// <returns>the response.</returns>
        public Task<IRestResponse<RecordIncomingTimeResponse>> GetExclusiveRecordIncomingTime(string userId, string staffId, string token, DateTime selectDate, string serviceRegion)
        {
            // The incoming-time calls send the date under the key currentDate, whatever the
            // parameter is named.
            var builder = new StringBuilder(ApplicationParameter.ChatServiceApi);
            builder.Append("/api/message/exclusive/come/in/time?userId=");
            builder.Append(userId);
            builder.Append("&staffID=");
            builder.Append(staffId);
            builder.Append("&token=");
            builder.Append(token);
            builder.Append("&currentDate=");
            // The invariant culture with "yyyy-MM-dd" gives a zero-padded, Gregorian,
            // dash-separated date whatever the machine locale is. Year 5, month 3, day 7 becomes
            // 0005-03-07, and the time of day is dropped.
            builder.Append(selectDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            builder.Append("&serviceRegion=");
            builder.Append(serviceRegion);
            var executer = new RestAsyncExecuter<RecordIncomingTimeResponse>(builder.ToString(), false, false, true, LOG_NAME, true);
            return executer.ExecuteGetTask();
        }

        /// <summary>
        ///     get record incoming time.
        /// </summary>
        /// <param name="userId">the use if.</param>
        /// <param name="staffId">the staff id.</param>
        /// <param name="token">the token.</param>
        /// <param name="currentDate">the select date.</param>
        /// <param name="serviceRegion">the service region</param>
        /// <returns>the response.</returns>
        public Task<IRestResponse<RecordIncomingTimeResponse>> GetRecordIncomingTime(string userId, string staffId, string token, DateTime currentDate, string serviceRegion)
        {
            var builder = new StringBuilder(ApplicationParameter.ChatServiceApi);
            builder.Append("/api/message/group/come/in/time?userId=");
            builder.Append(userId);
            builder.Append("&staffID=");
            builder.Append(staffId);
            builder.Append("&token=");
            builder.Append(token);
            builder.Append("&currentDate=");
            // This uses the same invariant date format as the exclusive variant, so both endpoints
            // get identically shaped dates.
            builder.Append(currentDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            builder.Append("&serviceRegion=");
            builder.Append(serviceRegion);
            var executer = new RestAsyncExecuter<RecordIncomingTimeResponse>(builder.ToString(), false, false, true, LOG_NAME, true);
            return executer.ExecuteGetTask();
        }

        #endregion
    }
}
