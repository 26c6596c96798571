/*
 * Wraps the customer-service, robot, exclusive-service, message-marking and logging web APIs as
 * one stateless client. Each method concatenates a base address from ApplicationParameter with a
 * path and query (or header and query dictionaries), wraps the URL in a RestAsyncExecuter typed to
 * the expected response, and returns the task for the chosen HTTP verb (POST, PUT, GET or DELETE)
 * without awaiting it. GetRobotChat differs: it blocks on a synchronous HTTP helper and converts
 * that result into a hand-built RestResponse. The class keeps no fields beyond the LOG_NAME
 * constant, so calls are independent and any ordering between them (apply, start, stop, cancel) is
 * left to callers and the servers.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using LANTAVO.Desktop.RestfulService;
using Newtonsoft.Json;
using RestSharp;
using LANTAVO.Common;
using SCP.Encryption;
using Newtonsoft.Json.Linq;
using LANTAVO.Desktop.RestfulService.Announcement;
using System.Threading.Tasks;
using LANTAVO.Desktop.RestfulService.Robot.Model;

namespace LANTAVO.Desktop.MessageCenter.Implement
{
    /// <summary>
    /// 文字客服服务
    /// </summary>
    public class TextCustomerService : ITextCustomerService
    {
        #region Declaration

        /// <summary>
        /// Passed as a constructor argument to every RestAsyncExecuter built with the six-argument
        /// form; calls using the single-argument constructor do not receive it.
        /// </summary>
        private const string LOG_NAME = "TextCustomerService";

        #endregion

        #region Function

        /// <summary>申請進入客服工單對話
        /// </summary>
        /// <param name="userId">用戶帳號</param>
        /// <param name="applyId">客服申請編號</param>
        /// <param name="productCode">產品代號</param>
        /// <param name="token">三方登入的tonken值</param>
        /// <returns>回復狀態消息結果</returns>
        public Task<IRestResponse<SimpleResponse>> ApplyCustomerService(string userId, string applyId, string productCode, string token, string machineName, string programVersion, string changeChatFrom)
        {
            // The apply request goes to ChatServiceApi, while the ticket variant below goes to
            // ImConsumeServiceApi, so the two bases must not be swapped when editing. Every value
            // is appended verbatim with no escaping, so callers must pass URL-safe text: a token
            // containing '&' would split into an extra query parameter.
            StringBuilder strUrl = new StringBuilder(ApplicationParameter.ChatServiceApi);
            strUrl.Append("/api/textService/applyCustomerService?userId=");
            strUrl.Append(userId);
            strUrl.Append("&applyId=");
            strUrl.Append(applyId);
            strUrl.Append("&productCode=");
            strUrl.Append(productCode);
            strUrl.Append("&token=");
            strUrl.Append(token);
            strUrl.Append("&machineName=");
            strUrl.Append(machineName);
            strUrl.Append("&programVersion=");
            strUrl.Append(programVersion);
            strUrl.Append("&changeChatFrom=");
            strUrl.Append(changeChatFrom);

            // The POST carries no body; the server reads everything from the query string. The
            // task is returned unawaited, so the caller must await it and check the status and
            // Data.
            RestAsyncExecuter<SimpleResponse> executer = new RestAsyncExecuter<SimpleResponse>(strUrl.ToString(), false, false, true, LOG_NAME, true);
            return executer.ExecutePostTask();
        }

        /// <summary>
        /// 申请工单
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="applyId"></param>
        /// <param name="productCode"></param>
        /// <param name="token"></param>
        /// <param name="machineName"></param>
        /// <param name="programVersion"></param>
        /// <param name="serviceRegion"></param>
        /// <param name="machineRegion"></param>
        /// <param name="serviceLanguage"></param>
        /// <param name="classificationNo"></param>
        /// <param name="keyword"></param>
        /// <param name="imSource"></param>
        /// <returns></returns>
        public Task<IRestResponse<SimpleResponse>> ApplyCustomerServiceTicket(string userId, string applyId, string productCode, string token, string machineName, string programVersion, string serviceRegion, string machineRegion, string serviceLanguage, string classificationNo, string keyword = "", string imSource = null)
        {
            // The ticket request targets ImConsumeServiceApi with the same query layout as
            // ApplyCustomerService, plus region, language and classification fields.
            StringBuilder strUrl = new StringBuilder(ApplicationParameter.ImConsumeServiceApi);
            strUrl.Append("/api/textService/produce/apply/ticket?userId=");
            strUrl.Append(userId);
            strUrl.Append("&applyId=");
            strUrl.Append(applyId);
            strUrl.Append("&productCode=");
            strUrl.Append(productCode);
            strUrl.Append("&token=");
            strUrl.Append(token);
            strUrl.Append("&machineName=");
            strUrl.Append(machineName);
            strUrl.Append("&programVersion=");
            strUrl.Append(programVersion);
            strUrl.Append("&serviceRegion=");
            strUrl.Append(serviceRegion);
            strUrl.Append("&machineRegion=");
            strUrl.Append(machineRegion);
            strUrl.Append("&serviceLanguage=");
            strUrl.Append(serviceLanguage);
            strUrl.Append("&classificationNo=");
            strUrl.Append(classificationNo);
            // Only the default empty string drops the keyword. A null keyword passes this test (""
            // != null) and produces "&keyword=" with an empty value, because of the
            // null-coalescing below.
            if ("" != keyword)
            {
                strUrl.Append("&keyword=");
                // Keyword is the only free-text field here and the only one run through
                // Uri.EscapeDataString; the ?? "" is needed because EscapeDataString throws on
                // null. Example: "no sound" becomes "no%20sound".
                strUrl.Append(System.Uri.EscapeDataString(keyword ?? ""));
            }
            // imSource is tested for null, not for empty, so passing "" still appends "&imSource="
            // with an empty value, while the default null omits the parameter entirely.
            if (imSource != null)
            {
                strUrl.Append("&imSource=");
                strUrl.Append(imSource);
            }

            RestAsyncExecuter<SimpleResponse> executer = new RestAsyncExecuter<SimpleResponse>(strUrl.ToString(), false, false, true, LOG_NAME, true);
            return executer.ExecutePostTask();
        }

        /// <summary>
        /// 客服人員需求服務通知Api	按鈕和排程都調這支
        /// </summary>
        /// <param name="applyId"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public Task<IRestResponse<SimpleResponse>> RequireCustomerService(string applyId, string token)
        {
            // Builds only applyId and token into the query and posts with no body to the
            // require/service endpoint on ImConsumeServiceApi.
            StringBuilder strUrl = new StringBuilder(ApplicationParameter.ImConsumeServiceApi);
            strUrl.Append("/api/textService/require/service?applyId=");
            strUrl.Append(applyId);
            strUrl.Append("&token=");
            strUrl.Append(token);
            RestAsyncExecuter<SimpleResponse> executer = new RestAsyncExecuter<SimpleResponse>(strUrl.ToString(), false, false, true, LOG_NAME, true);
            return executer.ExecutePostTask();
        }


        /// <summary>客服人员啟動服務
        /// </summary>
        /// <param name="userId">用戶帳號</param>
        /// <param name="token">三方登入的tonken值</param>
        /// <returns></returns>
        public Task<IRestResponse<SimpleResponse>> ApplyStartService(string userId, string token)
        {
            // string.Format fills the placeholders in order and renders a null argument as an
            // empty string. Example: userId "u1" with token null gives
            // ".../applyStartService?userId=u1&token=".
            string url = ApplicationParameter.ImConsumeServiceApi + string.Format("/api/textService/applyStartService?userId={0}&token={1}", userId, token);

            RestAsyncExecuter<SimpleResponse> executer = new RestAsyncExecuter<SimpleResponse>(url, false, false, true, LOG_NAME, true);
            return executer.ExecutePostTask();
        }

        /// <summary>客服人員停止服務
        /// </summary>
        /// <param name="userId">用戶帳號</param>
        /// <param name="token">三方登入的tonken值</param>
        /// <returns></returns>
        public Task<IRestResponse<SimpleResponse>> ApplyStopService(string userId, string token)
        {
            // Mirrors ApplyStartService exactly except for the stopService path, so changes to one
            // usually belong in the other.
            string url = ApplicationParameter.ImConsumeServiceApi + string.Format("/api/textService/applyStopService?userId={0}&token={1}", userId, token);

            RestAsyncExecuter<SimpleResponse> executer = new RestAsyncExecuter<SimpleResponse>(url, false, false, true, LOG_NAME, true);
            return executer.ExecutePostTask();
        }

        /// <summary>客服人員忽略訊息
        /// </summary>
        /// <param name="userId">帳號 ID</param>
        /// <param name="productCode">產品代碼</param>
        /// <param name="virtualId">客戶 ID</param>
        /// <param name="imRecordId">聊天編號</param>
        /// <param name="newApplyId">新一筆聊天的編號</param>
        /// <param name="token">三方登入的tonken值</param>
        /// <returns></returns>
        public Task<IRestResponse<SimpleResponse>> IgnoreChat(string userId, string productCode, string virtualId, string imRecordId, string newApplyId, string token)
        {
            // The six format arguments map to {0} through {5} by position, so reordering the
            // argument list would silently swap query values without any compile error.
            string url = ApplicationParameter.ImConsumeServiceApi + string.Format("/api/textService/ignoreChat?userId={0}&productCode={1}&virtualId={2}&imRecordId={3}&newApplyId={4}&token={5}", userId, productCode, virtualId, imRecordId, newApplyId, token);

            RestAsyncExecuter<SimpleResponse> executer = new RestAsyncExecuter<SimpleResponse>(url, false, false, true, LOG_NAME, true);
            return executer.ExecutePostTask();
        }

        /// <summary>儲存對話紀錄內容至資料庫中
        /// </summary>
        /// <param name="token">三方登入的tonken值</param>
        /// <param name="message">對話內容（MessageRecord）物件</param>
        /// <returns></returns>
        public Task<IRestResponse<SimpleResponse>> SaveChatRecord(MessageRecord message, string token)
        {
            // Token travels in the query string, while the MessageRecord object goes through
            // ExecutePostJsonTask as the request body. This uses the single-argument executer
            // constructor, so LOG_NAME is not passed.
            string url = ApplicationParameter.ImConsumeServiceApi + "/api/textService/saveChatRecord?token=" + token;
            return new RestAsyncExecuter<SimpleResponse>(url).ExecutePostJsonTask(message);
        }

        /// <summary>由聯絡人端發起，通知智能客服開始聊天
        /// </summary>
        /// <param name="virtualId">產生的聯絡人 ID</param>
        /// <param name="imRecordId">聊天編號</param>
        /// <param name="token">三方登入的tonken值</param>
        /// <returns></returns>
        public Task<IRestResponse<SimpleResponse>> StartChat(string virtualId, string imRecordId, string token)
        {
            // Contact-side start; the web variant below differs only by the "/web" segment in the
            // path.
            string url = ApplicationParameter.ImConsumeServiceApi + string.Format("/api/textService/startChat?virtualId={0}&imRecordId={1}&token={2}", virtualId, imRecordId, token);

            RestAsyncExecuter<SimpleResponse> executer = new RestAsyncExecuter<SimpleResponse>(url, false, false, true, LOG_NAME, true);
            return executer.ExecutePostTask();
        }

        /// <summary>由网站端发起，通知智能客服开始聊天
        /// </summary>
        /// <param name="virtualId">产生的联络人 ID</param>
        /// <param name="imRecordId">聊天编号</param>
        /// <param name="token">三方登入的tonken值</param>
        /// <returns></returns>
        public Task<IRestResponse<SimpleResponse>> StartWebChat(string virtualId, string imRecordId, string token)
        {
            // Same parameters and verb as StartChat, but routed to the web/startChat endpoint.
            string url = ApplicationParameter.ImConsumeServiceApi + string.Format("/api/textService/web/startChat?virtualId={0}&imRecordId={1}&token={2}", virtualId, imRecordId, token);

            RestAsyncExecuter<SimpleResponse> executer = new RestAsyncExecuter<SimpleResponse>(url, false, false, true, LOG_NAME, true);
            return executer.ExecutePostTask();
        }

        /// <summary>由联络人端发起，通知客服端结束聊天
        /// </summary>
        /// <param name="virtualId">产生的联络人 ID</param>
        /// <param name="imRecordId">聊天编号</param>
        /// <param name="token">三方登入token值</param>
        /// <returns></returns>
        public Task<IRestResponse<SimpleResponse>> StopChat(string virtualId, string imRecordId, string fromId, bool isSendStopMsgSuccess, string token)
        {
            // Only the token stays in the query string. The chat identifiers and the stop flag go
            // in the dictionary handed to ExecutePostTask, so the path "stopChat/new" expects them
            // there rather than in the URL.
            StringBuilder strUrl = new StringBuilder(ApplicationParameter.ImConsumeServiceApi);
            strUrl.Append("/api/textService/stopChat/new?token=");
            strUrl.Append(token);
            string url = strUrl.ToString();

            // Keys must match the names the server reads. Dictionary.Add throws on a repeated key,
            // so each key appears once. isSendStopMsgSuccess is stored as a boolean object, and
            // its text form is left to the executer.
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("virtualId", virtualId);
            data.Add("imRecordId", imRecordId);
            data.Add("fromId", fromId);
            data.Add("isSendStopMsgSuccess", isSendStopMsgSuccess);
            return new RestAsyncExecuter<SimpleResponse>(url, false, false, true, LOG_NAME, true).ExecutePostTask(data);
        }

        /// <summary>由网站发起，通知智能客服结束聊天
        /// </summary>
        /// <param name="virtualId">产生的联络人 ID</param>
        /// <param name="imRecordId">聊天编号</param>
        /// <param name="token">三方登入token值</param>
        /// <returns></returns>
        public Task<IRestResponse<SimpleResponse>> StopWebChat(string virtualId, string imRecordId, string fromId, bool isSendStopMsgSuccess, string token)
        {
            // Identical to StopChat apart from the "/web" path segment; keep the two payloads in
            // step when either changes.
            StringBuilder strUrl = new StringBuilder(ApplicationParameter.ImConsumeServiceApi);
            strUrl.Append("/api/textService/web/stopChat/new?token=");
            strUrl.Append(token);
            string url = strUrl.ToString();
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("virtualId", virtualId);
            data.Add("imRecordId", imRecordId);
            data.Add("fromId", fromId);
            data.Add("isSendStopMsgSuccess", isSendStopMsgSuccess);
            return new RestAsyncExecuter<SimpleResponse>(url, false, false, true, LOG_NAME, true).ExecutePostTask(data);
        }

        /// <summary>客服 重整时回收虚拟人员与对话
        /// </summary>
        /// <param name="virtualId">客戶 ID</param>
        /// <param name="imRecordId">聊天编号</param>
        /// <param name="sessionId">客服申請号</param>
        /// <param name="token">三方登入的tonken值</param>
        /// <returns></returns>
        public Task<IRestResponse<SimpleResponse>> ReleaseOldVirtualChat(string virtualId, string imRecordId, string sessionId, string token)
        {
            // Posts to the customer/crash endpoint with the token in the query and the identifiers
            // in the parameter dictionary.
            StringBuilder strUrl = new StringBuilder(ApplicationParameter.ImConsumeServiceApi);
            strUrl.Append("/api/textService/customer/crash?token=");
            strUrl.Append(token);
            string url = strUrl.ToString();

            IDictionary<string, object> data = new Dictionary<string, object>();
            data.Add("virtualId", virtualId);
            data.Add("imRecordId", imRecordId);
            // The sessionId parameter is sent under the key "applyId", so renaming the key would
            // break the server mapping even though the C# name differs.
            data.Add("applyId", sessionId);
            return new RestAsyncExecuter<SimpleResponse>(url, false, false, true, LOG_NAME, true).ExecutePostTask(data);
        }

        /// <summary>调用智能平台（与智能客户端聊天）
        /// </summary>
        /// <param name="content">聊天内容</param>
        /// <param name="setSession">绑定会话ID</param>
        /// <param name="scope"></param>
        /// <returns></returns>
        public IRestResponse GetRobotChat(string content, string setSession, string scope)
        {
            // RobotApi must be a bare address, because this method appends the '?' that starts the
            // query itself.
            StringBuilder strUrl = new StringBuilder(ApplicationParameter.RobotApi);
            strUrl.Append("?apiKey=");
            // The apiKey value is a literal in code rather than a parameter, so every robot call
            // sends the same one.
            strUrl.Append("<ROBOT_API_KEY>");
            strUrl.Append("&setSession=");
            strUrl.Append(setSession);
            // platform is always "web" here; scope and setSession come straight from the caller
            // without escaping.
            strUrl.Append("&platform=web&scope=");
            strUrl.Append(scope);
            strUrl.Append("&account=");
            strUrl.Append("<ROBOT_ACCOUNT>");
            strUrl.Append("&message=");
            // Only the chat message is escaped, since it is user text; a null content becomes an
            // empty message instead of throwing.
            strUrl.Append(System.Uri.EscapeDataString(content ?? ""));

            // The robot platform is called synchronously through ZentelixHttp rather than
            // RestSharp, so this method blocks the caller until the request returns, unlike the
            // Task-based methods in this class.
            ZentelixHttpResponse httpResponse = ZentelixHttp.HTTP("GET", strUrl.ToString(), "", "", "");

            // A RestResponse is assembled by hand so callers get the same IRestResponse shape as
            // the RestSharp-based methods, although no RestSharp request is made.
            RestResponse response = new RestResponse();
            // NotFound is the fallback status. Examples: a null helper response gives 404 with
            // null Content; a status text "200" gives OK; a non-numeric status such as "abc" gives
            // 404 but keeps the response text.
            HttpStatusCode statusCode = HttpStatusCode.NotFound;
            int httpStatusCode = 0;
            if (httpResponse != null && int.TryParse(httpResponse.HTTPStatusCode, out httpStatusCode))
            {
                // Any parsed integer is cast directly, so a code outside the enum's named members
                // still flows through as its numeric value.
                statusCode = (HttpStatusCode)httpStatusCode;
            }
            response.StatusCode = statusCode;
            // Content is null only when the helper returned nothing; otherwise it holds the raw
            // response text, which the caller must parse.
            response.Content = httpResponse != null ? httpResponse.HTTPResponseText : null;

            return response;
        }

        /// <summary>取消客服申请
        /// </summary>
        /// <param name="virtualId">客户端ID</param>
        /// <param name="applyId">客服申请ID</param>
        /// <param name="token">三方登入tonken</param>
        /// <returns></returns>
        public Task<IRestResponse<SimpleResponse>> CancelChat(string virtualId, string applyId, string token)
        {
            // Cancelling uses PUT rather than POST, with the virtualId, applyId and token all in
            // the query string.
            string url = ApplicationParameter.ImConsumeServiceApi + string.Format("/api/textService/customer/cancel?virtualId={0}&applyId={1}&token={2}", virtualId, applyId, token);

            RestAsyncExecuter<SimpleResponse> executer = new RestAsyncExecuter<SimpleResponse>(url, false, false, true, LOG_NAME, true);
            return executer.ExecutePutTask();
        }


        /// <summary>根据客服人员staffId获取当选专属所需要的对话信息
        /// </summary>
        /// <param name="staffId">客服人员staffId</param>
        /// <param name="token">三方登入tonken</param>
        /// <returns></returns>
        public Task<IRestResponse<SimpleResponse>> GetChatByStaffId(string staffId, string token)
        {
            // Uses the same hold/customer/info path as GetTextHoldCustomer but never sends
            // currentDate, and uses the single-argument executer constructor.
            string url = ApplicationParameter.ImConsumeServiceApi + string.Format("/api/textService/get/hold/customer/info?staffId={0}&token={1}", staffId, token);

            RestAsyncExecuter<SimpleResponse> executer = new RestAsyncExecuter<SimpleResponse>(url);
            return executer.ExecuteGetTask();
        }

        /// <summary>
        /// 複審轉單
        /// </summary>
        /// <param name="imRecordId">對話ID</param>
        /// <param name="newStaffId">服務人員工號</param>
        /// <param name="newApplyId">客服申請號</param>
        /// <param name="token">三方登入tonken</param>
        /// <returns></returns>
        public Task<IRestResponse<SimpleResponse>> ApproveTransferChat(string imRecordId, string newStaffId, string newApplyId, string token)
        {
            // Reassignment posts to re/distribution with the chat, the new staff member and the
            // new application number in the query.
            var url = ApplicationParameter.ImConsumeServiceApi + string.Format("/api/textService/re/distribution?imRecordId={0}&newStaffId={1}&newApplyId={2}&token={3}", imRecordId, newStaffId, newApplyId, token);

            var executer = new RestAsyncExecuter<SimpleResponse>(url, false, false, true, LOG_NAME, true);
            return executer.ExecutePostTask();
        }


        /// <summary>
        /// 取得客服狀態
        /// </summary>
        /// <param name="userId">客服userId</param>
        /// <returns></returns>
        public Task<IRestResponse<SimpleResponse>> GetUserState(string userId)
        {
            // userId is inserted as a path segment, not a query value, so it must not contain '/'
            // or the request would hit a different path.
            string url = ApplicationParameter.ImConsumeServiceApi + string.Format("/api/textService/{0}/online", userId);

            RestAsyncExecuter<SimpleResponse> executer = new RestAsyncExecuter<SimpleResponse>(url);
            return executer.ExecuteGetTask();
        }

        /// <summary>
        /// 確認客服在不在上班時間
        /// </summary>
        /// <param name="productCode"></param>
        /// <param name="token"></param>
        /// <param name="serviceRegion"></param>
        /// <returns></returns>
        public Task<IRestResponse<bool?>> CheckWorkTime(string productCode, string token, string serviceRegion)
        {
            // The work-time check goes to CalendarServiceApi. The response is typed as a nullable
            // bool, so callers must handle a null Data as well as true and false.
            StringBuilder strUrl = new StringBuilder(ApplicationParameter.CalendarServiceApi);
            strUrl.Append("/isOnLine?productCode=");
            strUrl.Append(productCode);
            strUrl.Append("&token=");
            strUrl.Append(token);
            strUrl.Append("&serviceRegion=");
            strUrl.Append(serviceRegion);
            RestAsyncExecuter<bool?> executer = new RestAsyncExecuter<bool?>(strUrl.ToString(), false, false, true, LOG_NAME, true);
            return executer.ExecutePostTask();
        }


        /// <summary>申請專屬服務
        /// </summary>
        /// <param name="userId">用戶帳號</param>
        /// <param name="applyId">客服申請編號</param>
        /// <param name="productCode">產品代號</param>
        /// <param name="staffId">客服人員編號（專屬服務）</param>
        /// <param name="token">三方登入的tonken值</param>
        /// <param name="machineName">設備名稱</param>
        /// <param name="programVersion">程式版本號</param>
        /// <param name="changeChatFrom">切換客服來源</param>
        /// <param name="serviceRegion">服务区域</param>
        /// <param name="machineRegion">机器登录区域</param>
        /// <param name="relatedIssue">相关联的工单编号</param>
        /// <returns>回復狀態消息結果</returns>
        public Task<IRestResponse<SimpleResponse>> ApplyExclusiveService(string userId, string applyId, string productCode, string staffId, string token, string machineName, string programVersion, string changeChatFrom, string serviceRegion, string machineRegion, string relatedIssue = null)
        {
            // Exclusive applications go to ChatServiceApi, while starting and stopping the
            // exclusive chat below use ImConsumeServiceApi.
            StringBuilder strUrl = new StringBuilder(ApplicationParameter.ChatServiceApi);
            strUrl.Append("/api/textService/exclusive/apply?userId=");
            strUrl.Append(userId);
            strUrl.Append("&applyId=");
            strUrl.Append(applyId);
            strUrl.Append("&productCode=");
            strUrl.Append(productCode);
            strUrl.Append("&staffId=");
            strUrl.Append(staffId);
            strUrl.Append("&token=");
            strUrl.Append(token);
            strUrl.Append("&machineName=");
            strUrl.Append(machineName);
            strUrl.Append("&programVersion=");
            strUrl.Append(programVersion);
            strUrl.Append("&changeChatFrom=");
            strUrl.Append(changeChatFrom);
            strUrl.Append("&serviceRegion=");
            strUrl.Append(serviceRegion);
            strUrl.Append("&machineRegion=");
            strUrl.Append(machineRegion);
            // relatedIssue is omitted only when null; an empty string still appends
            // "&relatedIssue=" with no value.
            if (relatedIssue != null)
            {
                strUrl.Append("&relatedIssue=");
                strUrl.Append(relatedIssue);
            }
            RestAsyncExecuter<SimpleResponse> executer = new RestAsyncExecuter<SimpleResponse>(strUrl.ToString(), false, false, true, LOG_NAME, true);
            return executer.ExecutePostTask();
        }

        /// <summary>
        /// 取消專屬服務
        /// </summary>
        /// <param name="applyId">客服申請编號</param>
        /// <param name="token">三方登入的tonken值</param>
        /// <returns>回復狀態消息結果</returns>
        public Task<IRestResponse<SimpleResponse>> CancelApplyExclusiveService(string applyId, string token)
        {
            // Cancelling the exclusive application is a PUT on ChatServiceApi, the same base as
            // the apply call.
            string url = ApplicationParameter.ChatServiceApi + string.Format("/api/textService/exclusive/cancelApply?applyId={0}&token={1}", applyId, token);
            RestAsyncExecuter<SimpleResponse> executer = new RestAsyncExecuter<SimpleResponse>(url, false, false, true, LOG_NAME, true);
            return executer.ExecutePutTask();
        }

        /// <summary>專屬服務Api，根據客戶端 ApplyId 取得申請資訊
        /// </summary>        
        /// <param name="applyId">客服申請編號</param>                
        public Task<IRestResponse<SimpleResponse>> GetApplyInfoExclusiveService(string applyId, string token)
        {
            // GET to exclusive/get/apply/info with the applyId in the query.
            string url = ApplicationParameter.ChatServiceApi + string.Format("/api/textService/exclusive/get/apply/info?applyId={0}", applyId);
            RestAsyncExecuter<SimpleResponse> executer = new RestAsyncExecuter<SimpleResponse>(url, false, false, true, LOG_NAME, true);
            return executer.ExecuteGetTask();
        }

        /// <summary>詢問智能客服是否傳遞訊息至專屬服務
        /// </summary>
        /// <param name="applyId">客服申請編號</param>
        /// <param name="token">三方登入的tonken值</param>
        public Task<IRestResponse<SimpleResponse>> StartExclusiveService(string applyId, string token)
        {
            // Starting the exclusive chat is a PUT on ImConsumeServiceApi, unlike apply and
            // cancel, which use ChatServiceApi.
            string url = ApplicationParameter.ImConsumeServiceApi + string.Format("/api/textService/exclusive/startChat?applyId={0}&token={1}", applyId, token);
            RestAsyncExecuter<SimpleResponse> executer = new RestAsyncExecuter<SimpleResponse>(url, false, false, true, LOG_NAME, true);
            return executer.ExecutePutTask();
        }

        /// <summary>
        /// 停止專屬服務
        /// </summary>
        /// <param name="applyId">客服申請编號</param>
        /// <param name="token">三方登入的tonken值</param>
        /// <returns>回復狀態消息結果</returns>
        public Task<IRestResponse<SimpleResponse>> StopExclusiveService(string applyId, string token)
        {
            // Mirrors StartExclusiveService: same base, verb and parameters, only the stopChat
            // path differs.
            string url = ApplicationParameter.ImConsumeServiceApi + string.Format("/api/textService/exclusive/stopChat?applyId={0}&token={1}", applyId, token);
            RestAsyncExecuter<SimpleResponse> executer = new RestAsyncExecuter<SimpleResponse>(url, false, false, true, LOG_NAME, true);
            return executer.ExecutePutTask();
        }

        /// <summary>申请机器人客服
        /// </summary>
        /// <param name="userId">用户帐号</param>
        /// <param name="applyId">客服申请编号</param>
        /// <param name="productCode">产品代号</param>
        /// <param name="token">三方登入的tonken值</param>
        /// <param name="serviceRegion">服务区域</param>
        /// <param name="machineRegion">机器登录区域</param>
        /// <returns>回复状态讯息结果</returns>
        public Task<IRestResponse<SimpleResponse>> ApplyRobotService(string userId, string applyId, string productCode, string token, string serviceRegion, string machineRegion)
        {
            // Robot service start is a POST on ImConsumeServiceApi with the user, application,
            // product and both region values.
            StringBuilder strUrl = new StringBuilder(ApplicationParameter.ImConsumeServiceApi);
            strUrl.Append("/api/textService/robot/start?userId=");
            strUrl.Append(userId);
            strUrl.Append("&applyId=");
            strUrl.Append(applyId);
            strUrl.Append("&productCode=");
            strUrl.Append(productCode);
            strUrl.Append("&token=");
            strUrl.Append(token);
            strUrl.Append("&serviceRegion=");
            strUrl.Append(serviceRegion);
            strUrl.Append("&machineRegion=");
            strUrl.Append(machineRegion);
            RestAsyncExecuter<SimpleResponse> executer = new RestAsyncExecuter<SimpleResponse>(strUrl.ToString(), false, false, true, LOG_NAME, true);
            return executer.ExecutePostTask();
        }

        /// <summary>
        /// 停止机器人客服
        /// </summary>
        /// <param name="applyId">客服申请编号</param>
        /// <param name="token">三方登入的tonken值</param>
        /// <param name="changeChatType">b_changePCTalker：继续人工客服对话</param>
        /// <returns>回复状态讯息结果</returns>
        public Task<IRestResponse<SimpleResponse>> StopRobotService(string applyId, string token,string changeChatType)
        {
            // Robot stop goes to ChatServiceApi, not the ImConsumeServiceApi used by
            // ApplyRobotService, as a PUT with the single-argument executer. The '?' is already in
            // the base string, so the first parameter is appended without '&'.
            StringBuilder strUrl = new StringBuilder(ApplicationParameter.ChatServiceApi+"/api/textService/robot/stop?");
            strUrl.Append("applyId=");
            strUrl.Append(applyId);
            strUrl.Append("&token=");
            strUrl.Append(token);
            strUrl.Append("&changeChatType=");
            strUrl.Append(changeChatType);
            RestAsyncExecuter<SimpleResponse> executer = new RestAsyncExecuter<SimpleResponse>(strUrl.ToString());
            return executer.ExecutePutTask();
        }

        /// <summary>更新工單ID
        /// </summary>
        /// <param name="applyId">客服申請編號</param>
        /// <param name="issueId">工單系統ID</param>
        /// <param name="token">三方登入的tonken值</param>
        public Task<IRestResponse<SimpleResponse>> UpdateIssueId(string applyId, string issueId, string imId, string token)
        {
            // Format arguments are ordered applyId, issueId, token, imId to match {0} through {3},
            // which differs from the method's parameter order (imId before token), so the query
            // comes out as ...&token=..&imId=...
            var url = ApplicationParameter.ChatServiceApi + string.Format("/api/textService/issue/update?applyId={0}&issueId={1}&token={2}&imId={3}", applyId, issueId, token, imId);

            RestAsyncExecuter<SimpleResponse> executer = new RestAsyncExecuter<SimpleResponse>(url, false, false, true, LOG_NAME, true);
            return executer.ExecutePutTask();
        }

        /// <summary>
        /// Fetches held text-service customers for a staff member as a GET on ImConsumeServiceApi;
        /// currentDate is optional.
        /// </summary>
        public Task<IRestResponse<SimpleResponse>> GetTextHoldCustomer(string staffId, string token, string currentDate = null)
        {
            StringBuilder url = new StringBuilder(ApplicationParameter.ImConsumeServiceApi);
            url.Append("/api/textService/get/hold/customer/info?staffId=");
            url.Append(staffId);
            url.Append("&token=");
            url.Append(token);
            // currentDate is sent only when it has visible characters: null, "" and "  " all omit
            // the parameter, while "2" style values are appended verbatim.
            if (!string.IsNullOrWhiteSpace(currentDate))
            {
                url.Append("&currentDate=");
                url.Append(currentDate);
            }
            return new RestAsyncExecuter<SimpleResponse>(url.ToString(), false, false, true, LOG_NAME, true).ExecuteGetTask();
        }

        /// <summary>
        /// Same shape as GetTextHoldCustomer but on the exclusive/get/hold/customer/info path, with
        /// the same rule for currentDate.
        /// </summary>
        public Task<IRestResponse<SimpleResponse>> GetExclusiveHoldCustomer(string staffId, string token, string currentDate = null)
        {
            StringBuilder url = new StringBuilder(ApplicationParameter.ImConsumeServiceApi);
            url.Append("/api/textService/exclusive/get/hold/customer/info?staffId=");
            url.Append(staffId);
            url.Append("&token=");
            url.Append(token);
            if (!string.IsNullOrWhiteSpace(currentDate))
            {
                url.Append("&currentDate=");
                url.Append(currentDate);
            }
            return new RestAsyncExecuter<SimpleResponse>(url.ToString(), false, false, true, LOG_NAME, true).ExecuteGetTask();
        }

        /// <summary>保存是不是有被用做创建工单的细项(开工单/报告生成)
        /// </summary>
        public Task<IRestResponse<SimpleResponse>> SaveIssueUseMessageId(string userId, string[] messageIds, string token)
        {
            // userId goes in the query, while the messageIds array is handed to ExecutePostTask as
            // the request payload.
            StringBuilder strUrl = new StringBuilder(ApplicationParameter.ChatServiceApi);
            strUrl.Append("/api/textService/saveIssueUseMessageId?userId=");
            strUrl.Append(userId);
            return new RestAsyncExecuter<SimpleResponse>(strUrl.ToString()).ExecutePostTask(messageIds);
        }

        /// <summary>
        /// 保存连线日志到server
        /// </summary>
        public Task<IRestResponse<SimpleResponse>> SaveConnectLog(string userId, string resourceKey, string virtualId, string imRecordId, bool isCustomer, bool isLogin = true)
        {
            StringBuilder strUrl = new StringBuilder(ApplicationParameter.ChatServiceApi);
            // isLogin picks the login or logout path. These paths sit directly under
            // ChatServiceApi, without the /api/textService prefix most other calls use.
            if (isLogin)
            {
                strUrl.Append("/chat/log/login?userId=");
            }
            else
            {
                strUrl.Append("/chat/log/logout?userId=");
            }
            strUrl.Append(userId);
            strUrl.Append("&resourceKey=");
            strUrl.Append(resourceKey);
            strUrl.Append("&virtualId=");
            strUrl.Append(virtualId);
            strUrl.Append("&imRecordId=");
            strUrl.Append(imRecordId);
            strUrl.Append("&isCustomer=");
            // StringBuilder.Append(bool) writes "True" or "False" with a capital letter, so the
            // server receives isCustomer=True or isCustomer=False.
            strUrl.Append(isCustomer);
            RestAsyncExecuter<SimpleResponse> executer = new RestAsyncExecuter<SimpleResponse>(strUrl.ToString(), false, false, true, LOG_NAME, true);
            return executer.ExecutePostTask();
        }

        /// <summary>
        /// 此即时通服务是否正在被登入使用
        /// </summary>
        public Task<IRestResponse<SimpleResponse>> CheckIMChatUsing(string userId, string productCode, string token, string staffId, string machineName, string group = "E")
        {
            // GET on check/is/login. group defaults to "E" when the caller omits it, and an
            // explicit null sends an empty value.
            StringBuilder strUrl = new StringBuilder(ApplicationParameter.ChatServiceApi);
            strUrl.Append("/check/is/login?userId=");
            strUrl.Append(userId);
            strUrl.Append("&productCode=");
            strUrl.Append(productCode);
            strUrl.Append("&token=");
            strUrl.Append(token);
            strUrl.Append("&staffId=");
            strUrl.Append(staffId);
            strUrl.Append("&machineName=");
            strUrl.Append(machineName);
            strUrl.Append("&group=");
            strUrl.Append(group);
            RestAsyncExecuter<SimpleResponse> executer = new RestAsyncExecuter<SimpleResponse>(strUrl.ToString(), false, false, true, LOG_NAME, true);
            return executer.ExecuteGetTask();
        }

        /// <summary>
        /// 檢查此對話是否有工單
        /// </summary>
        /// <param name="applyId"></param>
        /// <returns></returns>
        public Task<IRestResponse<SimpleResponse>> CheckHasIssue(string applyId)
        {
            // GET on check/has/issue keyed only by applyId.
            StringBuilder strUrl = new StringBuilder(ApplicationParameter.ChatServiceApi);
            strUrl.Append("/api/textService/check/has/issue?applyId=");
            strUrl.Append(applyId);

            RestAsyncExecuter<SimpleResponse> executer = new RestAsyncExecuter<SimpleResponse>(strUrl.ToString(), false, false, true, LOG_NAME, true);
            return executer.ExecuteGetTask();
        }

        /// <summary>
        /// 取得智慧客户智慧问候
        /// </summary>           
        public Task<IRestResponse<AnnouncementResponse>> GetSmartGreetings(string token, string productCode, string serviceRegion)
        {
            // Reads the newest announcement from AnnouncementServiceApi as an
            // AnnouncementResponse; GetSmartGreetingsV2 below reads greetings from a different
            // service and response type.
            StringBuilder strUrl = new StringBuilder(ApplicationParameter.AnnouncementServiceApi);
            strUrl.Append("/api/ann/newest");
            strUrl.Append("?token=");
            strUrl.Append(token);
            strUrl.Append("&productCode=");
            strUrl.Append(productCode);
            strUrl.Append("&serviceRegion=");
            strUrl.Append(serviceRegion);

            return new RestAsyncExecuter<AnnouncementResponse>(strUrl.ToString(), false, false, true, LOG_NAME, true).ExecuteGetTask();
        }

        /// <summary>
        /// 保存连线的相关信息资讯
        /// </summary>
        public Task<IRestResponse<string>> SaveConnectionError(ConnectionErrorInfo info)
        {
            // The ConnectionErrorInfo object is posted as JSON to the abnormal endpoint, and the
            // response is typed as a plain string instead of SimpleResponse.
            var strUrl = new StringBuilder(ApplicationParameter.ChatServiceApi);
            strUrl.Append("/api/textService/abnormal");

            return new RestAsyncExecuter<string>(strUrl.ToString(), false, false, true, LOG_NAME, true).ExecutePostJsonTask(info);
        }

        /// <summary>
        /// 保存标记的内容
        /// </summary>
        public Task<IRestResponse<SimpleResponse>> SaveMarkRecord(string messageId, string imId)
        {
            // The '?' is part of the base string, and this uses the single-argument executer
            // constructor, so LOG_NAME is not passed.
            StringBuilder strUrl = new StringBuilder(ApplicationParameter.ChatServiceApi + "/api/textService/mark/message?");
            strUrl.Append("messageId=");
            strUrl.Append(messageId);
            strUrl.Append("&imId=");
            strUrl.Append(imId);

            RestAsyncExecuter<SimpleResponse> executer = new RestAsyncExecuter<SimpleResponse>(strUrl.ToString());
            return executer.ExecutePostTask();
        }

        /// <summary>
        /// 移除标记的内容
        /// </summary>
        public Task<IRestResponse<SimpleResponse>> RemoveMarkRecord(string messageId)
        {
            // Removes one marked message by messageId with a DELETE request.
            StringBuilder strUrl = new StringBuilder(ApplicationParameter.ChatServiceApi);
            strUrl.Append("/api/textService/remove/marked/message?messageId=");
            strUrl.Append(messageId);

            RestAsyncExecuter<SimpleResponse> executer = new RestAsyncExecuter<SimpleResponse>(strUrl.ToString(), false, false, true, LOG_NAME, true);
            return executer.ExecuteDeleteTask();
        }

        /// <summary>
        /// 全部移除标记的内容
        /// </summary>
        public Task<IRestResponse<SimpleResponse>> RemoveAllMarkRecord(string imId)
        {
            // Removes every mark for a chat by imId with a DELETE, the bulk counterpart of
            // RemoveMarkRecord.
            StringBuilder strUrl = new StringBuilder(ApplicationParameter.ChatServiceApi);
            strUrl.Append("/api/textService/remove/all/marked/message?imId=");
            strUrl.Append(imId);

            RestAsyncExecuter<SimpleResponse> executer = new RestAsyncExecuter<SimpleResponse>(strUrl.ToString(), false, false, true, LOG_NAME, true);
            return executer.ExecuteDeleteTask();
        }

        /// <summary>
        /// 获取被标记的内容
        /// </summary>
        public Task<IRestResponse<MarkedMessageResponse>> GetMarkMessage(string imId)
        {
            // Reads marks for a chat by imId and deserializes them into MarkedMessageResponse.
            StringBuilder strUrl = new StringBuilder(ApplicationParameter.ChatServiceApi);
            strUrl.Append("/api/textService/get/marked/message?imId=");
            strUrl.Append(imId);

            RestAsyncExecuter<MarkedMessageResponse> executer = new RestAsyncExecuter<MarkedMessageResponse>(strUrl.ToString(), false, false, true, LOG_NAME, true);
            return executer.ExecuteGetTask();
        }

        /// <summary>
        /// 获取imRecordId
        /// </summary>
        public Task<IRestResponse<SimpleResponse>> GetImRecordIdByApplyId(string applyId, string staffId, string userId)
        {
            // applyId is a path segment (must not contain '/'), while staffId and userId are query
            // values.
            StringBuilder strUrl = new StringBuilder(ApplicationParameter.ChatServiceApi);
            strUrl.Append("/api/textService/get/imId/");
            strUrl.Append(applyId);
            strUrl.Append("?staffId=");
            strUrl.Append(staffId);
            strUrl.Append("&userId=");
            strUrl.Append(userId);
            RestAsyncExecuter<SimpleResponse> executer = new RestAsyncExecuter<SimpleResponse>(strUrl.ToString(), false, false, true, LOG_NAME, true);
            return executer.ExecuteGetTask();
        }

        /// <summary>
        /// 获取智能助理详细指令
        /// </summary>
        public Task<IRestResponse<BaseResponse<RobotInstructionInfo>>> GetSmartInstruction(string productCode)
        {
            // Requests page 1 with a page size of 10000 from UserServiceSApi in one GET; there is
            // no paging loop, so one response is all this call returns.
            StringBuilder strUrl = new StringBuilder(ApplicationParameter.UserServiceSApi);
            strUrl.Append("/api/getRobotNavlist");
            strUrl.Append("?productCode=");
            strUrl.Append(productCode);
            strUrl.Append("&pageNum=");
            strUrl.Append("1");
            strUrl.Append("&pageSize=");
            strUrl.Append("10000");
            return new RestAsyncExecuter<BaseResponse<RobotInstructionInfo>>(strUrl.ToString(), false, false, true, LOG_NAME, true).ExecuteGetTask();
        }

        /// <summary>
        /// 创建openfire账号
        /// </summary>
        public Task<IRestResponse<BaseResponse<string>>> Createopenfire(CreateOpenFireAccount COF)
        {
            StringBuilder strUrl = new StringBuilder(ApplicationParameter.ChatServiceApi);
            // encrypt=true is sent with the request so the server is told the password field is
            // encrypted.
            strUrl.Append("/api/openfire/add/account/register?encrypt=true");
            var url = strUrl.ToString();
            // The caller's object is modified in place: its password is replaced by the AES output
            // before posting. Reusing the same instance for a second call would encrypt the
            // already-encrypted value again.
            COF.password = AESHelper.Encryption_AES(COF.password);
            return new RestAsyncExecuter<BaseResponse<string>>(url, false, false, true, LOG_NAME, true).ExecutePostJsonTask(COF);
        }

        /// <summary>
        /// 檢測是否要開新機器人視窗，等待EsCloudService回覆
        /// </summary>
        /// <param name="serviceCode"></param>
        /// <param name="productCode"></param>
        /// <param name="applicationCode"></param>
        /// <param name="sid"></param>
        /// <param name="eid"></param>
        /// <returns></returns>
        public Task<IRestResponse<ResponseBase>> CheckNewRobotWindow(string serviceCode, string productCode, string applicationCode, string sid, string eid, string serviceRegion)
        {
            // Uses the EsCloudKnowledge base and the header-plus-query GET path of the executer
            // instead of a hand-built query string.
            var url = ApplicationParameter.EsCloudKnowledge + "/api/kb/aw/smart";

            // sid is sent both as a header and as a query value, while eid travels only as a
            // header.
            var headerParams = new Dictionary<string, string>();
            headerParams.Add("sid", sid);
            headerParams.Add("eid", eid);

            var queryParams = new Dictionary<string, string>();
            queryParams.Add("sid", sid);
            queryParams.Add("serviceCode", serviceCode);
            queryParams.Add("productCode", productCode);
            queryParams.Add("applicationCode", applicationCode);
            queryParams.Add("serviceRegion", serviceRegion);

            return new RestAsyncExecuter<ResponseBase>(url).ExecuteGetHeaderQueryParamTask(headerParams, queryParams);
        }

        /// <summary>
        /// 获取智慧问句引导清单
        /// </summary>
        /// <param name="token"></param>
        /// <param name="sid"></param>
        /// <param name="lang"></param>
        /// <param name="serviceRegion"></param>
        /// <param name="productCode"></param>
        /// <param name="status"></param>
        /// <param name="date"></param>
        /// <param name="userId"></param>
        /// <param name="serviceCode"></param>
        public Task<IRestResponse<ResponseBaseV2<List<RobotQuestionQuideInfo>>>> GetSmartQuestionQuide(string token, string sid, string lang, string serviceRegion, string productCode, string status, string date, string userId, string serviceCode)
        {
            // This and the next three V2 calls share the EsCloudApi_V2 base plus the
            // "/aiogateway/userv2" prefix, with sid and token sent as headers.
            StringBuilder mUrl = new StringBuilder(ApplicationParameter.EsCloudApi_V2 + "/aiogateway/userv2");
            mUrl.Append("/api/robot/businesses");
            var url = mUrl.ToString();

            var headerParams = new Dictionary<string, string>();
            headerParams.Add("sid", sid);
            headerParams.Add("token", token);

            var queryParams = new Dictionary<string, string>();
            queryParams.Add("lang", lang);
            queryParams.Add("serviceRegion", serviceRegion);
            queryParams.Add("productCode", productCode);
            queryParams.Add("status", status);
            queryParams.Add("date", date);
            queryParams.Add("userId", userId);
            queryParams.Add("serviceCode", serviceCode);
            // source is always "customer"; the other query values come from the caller unchanged.
            queryParams.Add("source", "customer");

            return new RestAsyncExecuter<ResponseBaseV2<List<RobotQuestionQuideInfo>>>(url).ExecuteGetHeaderQueryParamTask(headerParams, queryParams);
        }

        /// <summary>轉人工的櫃檯於對話中的次數
        /// </summary>
        public Task<IRestResponse<ResponseBaseV2<List<RobotTurnServiceCountInfo>>>> GetTurnChatServiceCount(string token, string sid, string serviceRegion, string productCode)
        {   
            // Counts of handovers to a human agent: GET on turn/real/person with only the service
            // region and product code in the query.
            StringBuilder mUrl = new StringBuilder(ApplicationParameter.EsCloudApi_V2 + "/aiogateway/userv2");
            mUrl.Append("/api/turn/real/person");
            var url = mUrl.ToString();

            var headerParams = new Dictionary<string, string>();
            headerParams.Add("sid", sid);
            headerParams.Add("token", token);

            var queryParams = new Dictionary<string, string>();
            queryParams.Add("serviceRegion", serviceRegion);
            queryParams.Add("productCode", productCode);

            return new RestAsyncExecuter<ResponseBaseV2<List<RobotTurnServiceCountInfo>>>(url, false, false, true, LOG_NAME, true).ExecuteGetHeaderQueryParamTask(headerParams, queryParams);
        }

        /// <summary>
        /// 取得机器人常用关键词
        /// </summary>
        /// <param name="token"></param>
        /// <param name="sid"></param>
        /// <param name="serviceRegion"></param>
        /// <param name="productCode"></param>
        public Task<IRestResponse<ResponseBaseV2<List<RobotTurnServiceKeywordInfo>>>> GetTurnChatServiceKeyWords(string token, string sid, string serviceRegion, string productCode)
        {
            // Keyword list request on the same gateway prefix, with sid and token in headers.
            StringBuilder mUrl = new StringBuilder(ApplicationParameter.EsCloudApi_V2 + "/aiogateway/userv2");
            mUrl.Append("/api/robot/keyword/list");
            var url = mUrl.ToString();

            var headerParams = new Dictionary<string, string>();
            headerParams.Add("sid", sid);
            headerParams.Add("token", token);

            var queryParams = new Dictionary<string, string>();
            queryParams.Add("serviceRegion", serviceRegion);
            queryParams.Add("productCode", productCode);
            // page and size are fixed at "0" for every call and sent as strings.
            queryParams.Add("page", "0");
            queryParams.Add("size", "0");
            return new RestAsyncExecuter<ResponseBaseV2<List<RobotTurnServiceKeywordInfo>>>(url, false, false, true, LOG_NAME, true).ExecuteGetHeaderQueryParamTask(headerParams, queryParams);
        }

        /// <summary>
        /// 取得智慧客户智慧问候
        /// </summary>           
        public Task<IRestResponse<ResponseBaseV2<List<RobotWelcomeInfo>>>> GetSmartGreetingsV2(string token, string sid, string lang, string productCode, string serviceRegion)
        {
            // Greetings are read from the robot/welcome endpoint of the V2 gateway, with lang
            // included in the query.
            StringBuilder mUrl = new StringBuilder(ApplicationParameter.EsCloudApi_V2 + "/aiogateway/userv2");
            mUrl.Append("/api/robot/welcome");
            var url = mUrl.ToString();

            var headerParams = new Dictionary<string, string>();
            headerParams.Add("sid", sid);
            headerParams.Add("token", token);

            var queryParams = new Dictionary<string, string>();
            queryParams.Add("lang", lang);           
            queryParams.Add("serviceRegion", serviceRegion);
            queryParams.Add("productCode", productCode);
            return new RestAsyncExecuter<ResponseBaseV2<List<RobotWelcomeInfo>>>(url, false, false, true, LOG_NAME, true).ExecuteGetHeaderQueryParamTask(headerParams, queryParams);
        }

        /// <summary>
        /// 用来保存机器人相关操作记录。如标题点击记录、智慧助理引导问句点击记录、智慧助理输入记录等机器人相关操作记录。
        /// </summary>
        public Task<IRestResponse<bool?>> RobotOperationLog(RobotOperationLogInfo logInfo, string token)
        {
            // Posts the log object as JSON to LogApi with the single-argument executer; the
            // response is a nullable bool.
            return new RestAsyncExecuter<bool?>(ApplicationParameter.LogApi + "/robotOperationLogMessage").ExecutePostJsonTask(logInfo);
        }

        /// <summary>
        /// 取得对话框显示的机器人的自动回复内容
        /// </summary>
        /// <param name="token"></param>
        /// <param name="sid"></param>
        /// <param name="serviceRegion"></param>
        /// <param name="productCode"></param>
        /// <param name="lang"></param>
        /// <returns></returns>
        public Task<IRestResponse<ResponseBaseV2<ChatHeaderContentInfo>>> GetChatHeaderContent(string token, string sid, string serviceRegion, string productCode, string lang)
        {
            // Reads the chat header setting from the V2 gateway, with region, product and language
            // in the query.
            StringBuilder mUrl = new StringBuilder(ApplicationParameter.EsCloudApi_V2 + "/aiogateway/userv2");
            mUrl.Append("/api/chat/header/setting");
            var url = mUrl.ToString();

            var headerParams = new Dictionary<string, string>();
            headerParams.Add("sid", sid);
            headerParams.Add("token", token);

            var queryParams = new Dictionary<string, string>();
            queryParams.Add("serviceRegion", serviceRegion);
            queryParams.Add("productCode", productCode);
            queryParams.Add("lang", lang);
            return new RestAsyncExecuter<ResponseBaseV2<ChatHeaderContentInfo>>(url, false, false, true, LOG_NAME, true).ExecuteGetHeaderQueryParamTask(headerParams, queryParams);
        }

        /// <summary>只有专属服务才会调用。
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="applyId"></param>
        /// <param name="serviceRegion"></param>
        /// <param name="productCode"></param>
        /// <param name="isHelpful"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public Task<IRestResponse<SimpleResponse>> ExclusiveServiceRobotHelpful(string userId, string applyId, string serviceRegion, string productCode, string isHelpful, string token)
        {
            // isHelpful is a string appended verbatim, so the caller decides the exact text the
            // evaluate endpoint receives.
            StringBuilder strUrl = new StringBuilder(ApplicationParameter.ChatServiceApi);
            strUrl.Append("/api/textService/robot/evaluate?userId=");
            strUrl.Append(userId);
            strUrl.Append("&applyId=");
            strUrl.Append(applyId);
            strUrl.Append("&productCode=");
            strUrl.Append(productCode);
            strUrl.Append("&token=");
            strUrl.Append(token);
            strUrl.Append("&serviceRegion=");
            strUrl.Append(serviceRegion);
            strUrl.Append("&isHelpful=");
            strUrl.Append(isHelpful);
            return new RestAsyncExecuter<SimpleResponse>(strUrl.ToString(), false, false, true, LOG_NAME, true).ExecutePostTask();
        }

        #endregion
        /// <summary>
        /// Request body for Createopenfire. Its password property is overwritten with the
        /// AES-encrypted value before the object is posted.
        /// </summary>
        public class CreateOpenFireAccount
        {
            /// <summary>Openfire账号
            /// </summary>
            public string username { get; set; }

            /// <summary>Openfire密码
            /// </summary>
            public string password { get; set; }

            /// <summary>Openfire名字
            /// </summary>
            public string name { get; set; }

            /// <summary>Openfire邮件地址
            /// </summary>
            public string email { get; set; }
        }

    }


}
