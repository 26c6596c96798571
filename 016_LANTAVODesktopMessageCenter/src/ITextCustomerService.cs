/*
 * Declares the REST calls the text customer-service client makes for applying for service, running
 * and ending chats, transfers, exclusive and robot service, marked messages, logs and robot
 * content. Every call except GetRobotChat returns a Task of a RestSharp IRestResponse, so callers
 * await it and read the typed Data from the response. Many calls take a token, and calls about one
 * application share its applyId.
 */
using System;
using System.Threading.Tasks;
using RestSharp;

namespace LANTAVO.Desktop.MessageCenter
{
    public interface ITextCustomerService
    {
        /// <summary>
        /// The obsolete attribute only makes callers get a compiler warning, so the one-step call
        /// still builds. New code should call ApplyCustomerServiceTicket and then pass the same
        /// applyId to RequireCustomerService.
        /// </summary>
        [Obsolete("团队文字客申请拆成两步，请使用ApplyCustomerServiceTicket+RequireCustomerService")]
        Task<IRestResponse<RestfulService.SimpleResponse>> ApplyCustomerService(string userId,
            string applyId, string productCode, string token, string machineName, string programVersion,
            string changeChatFrom);

        /// <summary>
        /// Default parameter values are compiled into each calling assembly, so changing the
        /// defaults for keyword or imSource has no effect on a caller until that caller is rebuilt.
        /// </summary>
        Task<IRestResponse<RestfulService.SimpleResponse>> ApplyCustomerServiceTicket(string userId,
            string applyId, string productCode, string token, string machineName, string programVersion,
            string serviceRegion, string machineRegion, string serviceLanguage, string classificationNo, string keyword = "", string imSource = null);

        /// <summary>
        /// Takes only applyId and token, so it relies on the applyId given to
        /// ApplyCustomerServiceTicket to find the ticket.
        /// </summary>
        Task<IRestResponse<RestfulService.SimpleResponse>> RequireCustomerService(string applyId, string token);


        /// <summary>
        /// Besides the current chat's virtualId and imRecordId, it takes a newApplyId.
        /// </summary>
        Task<IRestResponse<RestfulService.SimpleResponse>> IgnoreChat(string userId, string productCode, string virtualId,
            string imRecordId, string newApplyId, string token);

        /// <summary>
        /// The whole MessageRecord is passed in, and the service decides which of its fields to
        /// save.
        /// </summary>
        Task<IRestResponse<RestfulService.SimpleResponse>> SaveChatRecord(MessageRecord message, string token);

        /// <summary>
        /// The start and stop service calls are keyed by userId alone, not by a chat or application
        /// id.
        /// </summary>
        Task<IRestResponse<RestfulService.SimpleResponse>> ApplyStopService(string userId, string token);

        Task<IRestResponse<RestfulService.SimpleResponse>> ApplyStartService(string userId, string token);

        /// <summary>
        /// StopChat and StopWebChat have the same parameters, so picking the wrong one still
        /// compiles; isSuccessSendMsg passes on whether a message was sent.
        /// </summary>
        Task<IRestResponse<RestfulService.SimpleResponse>> StopChat(string virtualId,
            string imRecordId, string fromUserId, bool isSuccessSendMsg, string token);

        Task<IRestResponse<RestfulService.SimpleResponse>> StopWebChat(string virtualId,
             string imRecordId, string fromUserId, bool isSuccessSendMsg, string token);
        /// <summary>
        /// Unlike StartChat and StopChat, this call also takes a sessionId.
        /// </summary>
        Task<IRestResponse<RestfulService.SimpleResponse>> ReleaseOldVirtualChat(
            string virtualId, string imRecordId, string sessionId, string token);

        /// <summary>
        /// StartChat and StartWebChat have identical signatures and are told apart only by name.
        /// </summary>
        Task<IRestResponse<RestfulService.SimpleResponse>> StartChat(
            string virtualId, string imRecordId, string token);
        Task<IRestResponse<RestfulService.SimpleResponse>> StartWebChat(
            string virtualId, string imRecordId, string token);

        /// <summary>
        /// This is the only synchronous call. It returns a non-generic IRestResponse, so the caller
        /// waits for the result and parses the raw response itself.
        /// </summary>
        IRestResponse GetRobotChat(string content, string setSession,string scope);

        Task<IRestResponse<RestfulService.SimpleResponse>> CancelChat(
            string virtualId, string applyId, string token);

        /// <summary>
        /// Looks up chats by staffId rather than by userId or applyId.
        /// </summary>
        Task<IRestResponse<RestfulService.SimpleResponse>> GetChatByStaffId(string staffId, string token);

        /// <summary>
        /// Transfers the chat named by imRecordId to newStaffId under a newApplyId.
        /// </summary>
        Task<IRestResponse<RestfulService.SimpleResponse>> ApproveTransferChat(string imRecordId, string newStaffId, string newApplyId, string token);

        /// <summary>
        /// Needs no token, unlike most of the calls beside it.
        /// </summary>
        Task<IRestResponse<RestfulService.SimpleResponse>> GetUserState(string userId);

        /// <summary>
        /// The result is a nullable bool, so callers can tell an answer of false from a response
        /// that carries no value.
        /// </summary>
        Task<IRestResponse<bool?>> CheckWorkTime(string productCode,string token, string serviceRegion);

        /// <summary>
        /// relatedIssue is optional and defaults to null. Its default, like every optional
        /// parameter here, is compiled into callers.
        /// </summary>
        Task<IRestResponse<RestfulService.SimpleResponse>> ApplyExclusiveService(string userId, string applyId, string productCode,string staffId, string token, 
            string machineName, string programVersion, string changeChatFrom,string serviceRegion,string machineRegion,string relatedIssue=null);

        /// <summary>
        /// The cancel, info, start and stop calls for exclusive service take only applyId and
        /// token, so they all depend on the applyId given to ApplyExclusiveService.
        /// </summary>
        Task<IRestResponse<RestfulService.SimpleResponse>> CancelApplyExclusiveService(string applyId, string token);

        Task<IRestResponse<RestfulService.SimpleResponse>> GetApplyInfoExclusiveService(string applyId, string token);
        Task<IRestResponse<RestfulService.SimpleResponse>> StartExclusiveService(string applyId, string token);
        Task<IRestResponse<RestfulService.SimpleResponse>> StopExclusiveService(string applyId,string token);

        /// <summary>
        /// Robot service is applied for with an applyId, and StopRobotService ends it with the same
        /// applyId and a changeChatType string.
        /// </summary>
        Task<IRestResponse<RestfulService.SimpleResponse>> ApplyRobotService(string userId, string applyId,
            string productCode, string token,string serviceRegion,string machineRegion);

        Task<IRestResponse<RestfulService.SimpleResponse>> StopRobotService(string applyId, string token,string changeChatType);

        /// <summary>
        /// Links an issue to both an application and an IM record in a single call.
        /// </summary>
        Task<IRestResponse<RestfulService.SimpleResponse>> UpdateIssueId(string applyId, string issueId, string imId, string token);

        /// <summary>
        /// currentDate is an optional string that defaults to null; the same pattern is used by
        /// GetExclusiveHoldCustomer.
        /// </summary>
        Task<IRestResponse<RestfulService.SimpleResponse>> GetTextHoldCustomer(string staffId, string token, string currentDate = null);

        Task<IRestResponse<RestfulService.SimpleResponse>> GetExclusiveHoldCustomer(string staffId, string token, string currentDate = null);

        /// <summary>
        /// Takes an array of message ids, so several messages are saved in one request.
        /// </summary>
        Task<IRestResponse<RestfulService.SimpleResponse>> SaveIssueUseMessageId(string userId, string[] messageIds, string token);

        /// <summary>
        /// Needs no token. isLogin defaults to true, so callers must pass false explicitly to log
        /// anything else.
        /// </summary>
        Task<IRestResponse<RestfulService.SimpleResponse>> SaveConnectLog(string userId, string resourceKey, string virtualId, string imRecordId,bool isCustomer,bool isLogin=true);

        /// <summary>
        /// group defaults to "E" when the caller omits it.
        /// </summary>
        Task<IRestResponse<RestfulService.SimpleResponse>> CheckIMChatUsing(string userId, string productCode,string token, string staffId,string machineName,string group= "E");

        Task<IRestResponse<RestfulService.SimpleResponse>> CheckHasIssue(string applyId);

        Task<IRestResponse<RestfulService.Announcement.AnnouncementResponse>> GetSmartGreetings(string token,string productCode,string serviceRegion);

        /// <summary>
        /// Returns the body as a plain string instead of the SimpleResponse used by most other
        /// calls.
        /// </summary>
        Task<IRestResponse<string>> SaveConnectionError(ConnectionErrorInfo info);

        /// <summary>
        /// Saving a mark needs both messageId and imId, removing one needs only messageId, and
        /// clearing all marks or reading them back needs only imId.
        /// </summary>
        Task<IRestResponse<RestfulService.SimpleResponse>> SaveMarkRecord(string messageId, string imId);
        Task<IRestResponse<RestfulService.SimpleResponse>> RemoveMarkRecord(string messageId);
        Task<IRestResponse<RestfulService.SimpleResponse>> RemoveAllMarkRecord(string imId);
        /// <summary>
        /// Marked messages come back as a MarkedMessageResponse rather than a SimpleResponse.
        /// </summary>
        Task<IRestResponse<MarkedMessageResponse>> GetMarkMessage(string imId);
        /// <summary>
        /// Resolves an IM record from applyId, staffId and userId without a token.
        /// </summary>
        Task<IRestResponse<RestfulService.SimpleResponse>> GetImRecordIdByApplyId(string applyId, string staffId, string userId);
        /// <summary>
        /// 获取小SIM优化工作内容列表
        /// </summary>
        /// <returns>优化工作内容列表</returns>
        Task<IRestResponse<RestfulService.BaseResponse<RestfulService.Robot.Model.RobotInstructionInfo>>> GetSmartInstruction(string productCode);
        /// <summary>
        /// 关于对接openfire管理平台
        /// </summary>
        Task<IRestResponse<RestfulService.BaseResponse<string>>> Createopenfire(LANTAVO.Desktop.MessageCenter.Implement.TextCustomerService.CreateOpenFireAccount COF);

        /// <summary>
        /// 检查新机器人窗口context.js
        /// </summary>
        Task<IRestResponse<RestfulService.ResponseBase>> CheckNewRobotWindow(string serviceCode, string productCode, string applicationCode, string sid, string eid,string serviceRegion);

        /// <summary>
        /// 获取团CS问答机器人引导问题
        /// </summary>
        Task<IRestResponse<RestfulService.ResponseBaseV2<System.Collections.Generic.List<RestfulService.Robot.Model.RobotQuestionQuideInfo>>>> GetSmartQuestionQuide(string token, string sid, string lang, string serviceRegion, string productCode, string status, string date,string userId,string serviceCode);

        /// <summary>
        /// 获取机器人服务转人工ter数量
        /// </summary>
        Task<IRestResponse<RestfulService.ResponseBaseV2<System.Collections.Generic.List<RestfulService.Robot.Model.RobotTurnServiceCountInfo>>>> GetTurnChatServiceCount(string token, string sid,string serviceRegion,string productCode);

        /// <summary>
        /// 获取机器人服务转人工关键词
        /// </summary>
        Task<IRestResponse<RestfulService.ResponseBaseV2<System.Collections.Generic.List<RestfulService.Robot.Model.RobotTurnServiceKeywordInfo>>>> GetTurnChatServiceKeyWords(string token, string sid, string serviceRegion, string productCode);

        /// <summary>
        /// 获取团CS问答机器人问候语接口
        /// </summary>
        Task<IRestResponse<RestfulService.ResponseBaseV2<System.Collections.Generic.List<RestfulService.Robot.Model.RobotWelcomeInfo>>>> GetSmartGreetingsV2(string token,string sid, string lang,string productCode,string serviceRegion);

        /// <summary>
        /// 生产记录机器人操作记录
        /// </summary>
        Task<IRestResponse<bool?>> RobotOperationLog(RestfulService.Robot.Model.RobotOperationLogInfo logInfo,string token);

        /// <summary>
        /// 获取机器人抬头窗口的文本及图标信息
        /// </summary>
        Task<IRestResponse<RestfulService.ResponseBaseV2<RestfulService.Robot.Model.ChatHeaderContentInfo>>> GetChatHeaderContent(string token, string sid, string serviceRegion, string productCode, string lang);
        /// <summary>
        /// 专属服务机器人帮助不需要抬头窗口
        /// </summary>
        Task<IRestResponse<RestfulService.SimpleResponse>> ExclusiveServiceRobotHelpful(string userId, string applyId, string serviceRegion, string productCode, string isHelpful, string token);
    }
}
