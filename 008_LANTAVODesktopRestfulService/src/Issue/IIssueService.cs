using System.ComponentModel;
using System.Threading.Tasks;


using RestSharp;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Issue.Model;

namespace LANTAVO.Desktop.RestfulService.Issue
{
    /// <summary>
    /// Member names are single letters, and IssueSelfUpdateSystemOperationStatus also has an A.
    /// Qualify the enum name when using either.
    /// </summary>
    public enum IssueReplyType
    {
        /// <summary>
        /// 回答
        /// </summary>
        [Description("A 回答")]
        A,

        /// <summary>
        /// 提问
        /// </summary>
        [Description("Q 提问")]
        Q,
        Blank,
    }

    /// <summary>
    /// The Description attributes hold display text. Renaming a member does not change that text.
    /// </summary>
    public enum IssueCategory
    {
        /// <summary>
        /// ERP系統問題
        /// </summary>
        [Description("ERP系統問題")]
        ERPIssue,

        /// <summary>
        /// 合約問題
        /// </summary>
        [Description("合約問題")]
        ContractIssue,

        /// <summary>
        /// 硬體環境問題
        /// </summary>
        [Description("硬體環境問題")]
        EnvIssue,

        /// <summary>
        /// 其他
        /// </summary>
        [Description("其他")]
        OtherIssue
    }

    /// <summary>
    /// Member order sets the numeric values. Append new steps instead of inserting them.
    /// </summary>
    public enum IssueProcessType
    {
        Submit,
        Confirm,
        SendBack,
        Remind,
        Synchro,
        Process,
        Close,
        Evaluate,
        TryItOut,
    }

    /// <summary>
    /// Mixes one-letter codes with full words. If the values are parsed by name from server text,
    /// renaming any of them breaks parsing.
    /// </summary>
    public enum IssueSelfUpdateSystemOperationStatus
    {
        /// <summary>
        /// 成功
        /// </summary>
        S,

        /// <summary>
        /// 失败
        /// </summary>
        F,

        /// <summary>
        /// 處理中
        /// </summary>
        I,

        /// <summary>
        /// 成功(前端还原)
        /// </summary>
        R,

        /// <summary>
        /// 成功(发布复制文件)
        /// </summary>
        A,

        /// <summary>
        /// Pass
        /// </summary>
        PASS,

        /// <summary>
        /// 驳回
        /// </summary>
        REJECT,

        /// <summary>
        /// 申请失败
        /// </summary>
        APPLY_FAIL,

        /// <summary>
        /// 审核中
        /// </summary>
        CHECKING
    }

    /// <summary>
    /// Customer support ticket contract. Nearly every method needs the access token, and each
    /// returns the raw RestSharp response.
    /// </summary>
    public interface IIssueService
    {
        /// <summary>
        /// One of several submit methods (plain, call-me, coupon, DNYT, relate) that share this
        /// signature. Pick the one that matches the ticket kind.
        /// </summary>
        Task<IRestResponse<SubmitResponse>> SubmitIssue(Issue issue, string userId, string accessToken);

        Task<IRestResponse<CustomerInfo>> GetCustomerInfo(string licenseCode, string userId, string accessToken);

        /// <summary>
        /// Get customer info by userId
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="accessToken"></param>
        Task<IRestResponse<CustomerInfo>> GetCustomerInfoByUserId(string userId, string accessToken);

        /// <summary>
        /// List and count have separate methods. Pass the same filters to GetIssueCount so paging
        /// totals match the list.
        /// </summary>
        Task<IRestResponse<IssuesGetResponse>> GetIssues(string userId, string status, int page, int size, string accessToken
            , string product, string issueType, string serviceCode);

        /// <summary>
        /// Gets the issuesbydescription.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <param name="status">The status.</param>
        /// <param name="page">The page.</param>
        /// <param name="size">The size.</param>
        /// <param name="accessToken">The access token.</param>
        /// <param name="product">The product.</param>
        /// <param name="issueType">Type of the issue.</param>
        /// <param name="searchByItems">The search by items.</param>
        /// <param name="orderByItems">The order by items.</param>
        /// <param name="serviceRegion">The service region.</param>
        /// <param name="waitingEvaluated">The waiting evaluated.</param>
        /// <returns></returns>
        Task<IRestResponse<IssuesGetResponse>> GetIssuesbydescription(string userId, string status, int page, int size, string accessToken, string product, string issueType, SearchByItem[] searchByItems, OrderByItem[] orderByItems, string serviceRegion, string waitingEvaluated, string serviceCode, string agent, string condition_TW = "", bool condition_check_TW = false,bool userCollect = false);

        /// <summary>
        /// Defaults for condition_TW and condition_check_TW match GetIssuesbydescription. Keep them
        /// equal so the count and the list use the same filter.
        /// </summary>
        Task<IRestResponse<IssueCountGetResponse>> GetIssueCount(string userId, string accessToken
            , string product, string issueType, string serviceRegion, string serviceCode, string condition_TW = "", bool condition_check_TW = false);

        /// <summary>
        /// Gets the issue count by search.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <param name="accessToken">The access token.</param>
        /// <param name="product">The product.</param>
        /// <param name="issueType">Type of the issue.</param>
        /// <param name="searchByItems">The search by items.</param>
        /// <param name="serviceRegion">The service region.</param>
        /// <returns></returns>
        Task<IRestResponse<IssueCountGetResponse>> GetIssueCountbySearch(string userId, string accessToken
            , string product, string issueType, SearchByItem[] searchByItems, string serviceRegion, string serviceCode, string agent, string condition_TW = "", bool condition_check_TW = false);

        Task<IRestResponse<IssueProgressGetResponse>> GetIssueProgress(string issueId, string userId, string accessToken);

        Task<IRestResponse<ProcessRecordForCustomerBaseResponse>> GetProcessRecordForCustomer(string userId, string issueId, string language, string accessToken);

        /// <summary>
        /// Customer side of the cycle: confirm or send back, each with a description.
        /// </summary>
        Task<IRestResponse<IssuePutResponse>> ConfirmIssue(string issueId, string accessToken, string desc);

        Task<IRestResponse<SimpleResponse>> SendBackIssue(string issueId, string accessToken, string desc);

        Task<IRestResponse<Issue>> GetIssueOrderNum(string userId, string accessToken);

        Task<IRestResponse<CustomerVersionGetResponse>> GetCustomerVersion(string userId, string accessToken);

        /// <summary>
        /// The update-request variants mirror the plain issue methods, but they are separate calls.
        /// Never mix ids between the two sets.
        /// </summary>
        Task<IRestResponse<SubmitResponse>> SubmitUpdateRequestIssue(Issue issue, string userId, string accessToken);

        Task<IRestResponse<IssuePutResponse>> ConfirmUpdateRequestIssue(string issueId, string accessToken, string desc);

        Task<IRestResponse<SimpleResponse>> SendBackUpdateRequestIssue(string issueId, string accessToken, string desc);

        Task<IRestResponse<IssuesGetResponse>> GetUpdateRequestIssues(string userId, string status, int page, int size, string accessToken
            , string product, string issueType, string serviceCode);

        Task<IRestResponse<IssueCountGetResponse>> GetUpdateRequestIssueCount(string userId, string accessToken
            , string product, string issueType, string serviceCode);

        /// <summary>
        /// 依照工號取得負責的客戶問題
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="deptId"></param>
        /// <param name="issueStatus"></param>
        /// <param name="size"></param>
        /// <param name="pageIndex"></param>
        /// <param name="accessToken"></param>
        /// <param name="connectArea">连线区:ALL(全部)</param>
        /// <returns></returns>
        Task<IRestResponse<IssueResponse<System.Collections.Generic.List<IssueInfo>>>> GetStaffIssueByUser(string userId, string deptId, string issueStatus, int size, int pageIndex, string accessToken,
             string connectArea, string startTime = "", string endTime = "",
            string additionalExplanationReadType = "1", string custLevel = "", string serviceCode = "", string productCode = "", string employeeId = "", string crmId = "", string supportId = "", string leaveMessage = "0", string uploadSystemFile = "0", string authFileInstall = "0");

        /// <summary>
        /// Must use the same filter list and defaults as GetStaffIssueByUser, so the count matches
        /// the paged list.
        /// </summary>
        Task<IRestResponse<SimpleResponse>> GetStaffIssueCount(string userId, string deptId, string issueStatus, string accessToken,
            string connectArea, string startTime = "", string endTime = "",
            string additionalExplanationReadType = "1", string custLevel = "", string serviceCode = "", string productCode = "", string employeeId = "", string crmId = "", string supportId = "", string leaveMessage = "0", string uploadSystemFile = "0", string authFileInstall = "0");

        /// <summary>
        ///  客服经理依照工號取得負責的客戶問題
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="issueStatus"></param>
        /// <param name="size"></param>
        /// <param name="pageIndex"></param>
        /// <param name="serviceRegion"></param>
        /// <returns></returns>
        Task<IRestResponse<IssueResponse<System.Collections.Generic.List<IssueInfo>>>> GetStaffIssueForCustomerServiceManager(string accessToken, string issueStatus, int size, int pageIndex, string serviceRegion,
            string startTime = "", string endTime = "",
            string additionalExplanationReadType = "1", string custLevel = "", string serviceCode = "", string productCode = "",string employeeId = "", string crmId = "",string classificationId="");

        /// <summary>
        /// Count for the manager list. Pass identical filters, or the totals drift from the pages
        /// shown.
        /// </summary>
        Task<IRestResponse<SimpleResponse>> GetStaffIssueCountForCustomerServiceManager(string accessToken, string issueStatus, string serviceRegion,
            string startTime = "" , string endTime = "",
            string additionalExplanationReadType = "1" , string custLevel = "",string serviceCode = "" , string productCode = "" ,string employeeId = "" , string crmId = "",string classificationId = "");

        /// <summary>
        /// 問題單附檔
        /// </summary>
        /// <param name="issueId"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        Task<IRestResponse<IssueAttachmentsGetResponse>> GetIssueAttachments(string issueId, string accessToken);

        /// <summary>
        /// 客服关闭问题单
        /// </summary>
        /// <param name="issue"></param>
        /// <param name="deptId"></param>
        /// <param name="userId"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        Task<IRestResponse<SimpleResponse>> CloseIssue(IssueInfo issue, string deptId, string userId,string accessToken);

        /// <summary>
        /// 获取问题单分类
        /// </summary>
        /// <param name="productCode"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        Task<IRestResponse<IssueResponse<System.Collections.Generic.List<IssueClassificationData>>>> GetIssueClassification(string productCode, string accessToken);

        /// <summary>
        /// 获取问题单Erp系统
        /// </summary>
        /// <param name="productCode"></param>
        /// <param name="accessToken"></param>
        /// <param name="serviceRegion"></param>
        /// <returns></returns>
        Task<IRestResponse<IssueResponse<System.Collections.Generic.List<ErpSystemCodeData>>>> GetErpSystemCode(string productCode, string accessToken, string serviceRegion);

        /// <summary>
        /// 获取问题单Erp程式
        /// </summary>
        /// <param name="productCode"></param>
        /// <param name="erpSystemCode"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        Task<IRestResponse<IssueResponse<System.Collections.Generic.List<ErpProgramData>>>> GetErpProgram(string productCode, string erpSystemCode, string accessToken);

        /// <summary>
        /// Get选项评价
        /// </summary>
        /// <param name="aiEvaluateType"></param>
        /// <param name="accessToken"></param>
        /// <param name="lang"></param>
        /// <returns></returns>
        Task<IRestResponse<ResBase>> GetAiEvaluateType(string aiEvaluateType, string accessToken, string lang);
        /// <summary>
        /// Get题目评价
        /// </summary>
        /// <param name="issueId"></param>
        /// <param name="accessToken"></param>
        /// <param name="lang"></param>
        /// <returns></returns>
        Task<IRestResponse<ResBase>> GetAiEvaluationData(string issueId, string accessToken, string lang);
        /// <summary>
        /// 保存对应问题单的题目评价 与 评价问题回复
        /// </summary>
        /// <param name="issueEvaluate"></param>
        /// <param name="issueId"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        Task<IRestResponse<SimpleResponse>> SaveAiEvaluationData(IssueEvaluate issueEvaluate, string issueId, string accessToken);

        /// <summary>
        /// update issue progress
        /// </summary>
        /// <param name="issue"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        Task<IRestResponse<SimpleResponse>> UpdateIssueProgress(IssueInfo issue,string accessToken);

        /// <summary>
        /// Evaluates the issue.
        /// </summary>
        /// <param name="issueId">The issue identifier.</param>
        /// <param name="accessToken">The access token.</param>
        /// <param name="desc">The desc.</param>
        /// <returns></returns>
        Task<IRestResponse<SubmitResponse>> EvaluateIssue(string issueId, string accessToken, string desc);

        /// <summary>
        /// 问题单附加说明
        /// </summary>
        /// <param name="issue"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        Task<IRestResponse<SubmitResponse>> IssueAdditionalExplanation(Issue issue, string accessToken);

        /// <summary>
        /// Issues the additional explanation_new.
        /// </summary>
        /// <param name="issue">The issue.</param>
        /// <param name="accessToken">The access token.</param>
        /// <returns></returns>
        Task<IRestResponse<SubmitResponse>> IssueAdditionalExplanation_new(Issue issue, string accessToken);

        /// <summary>
        /// 跟进问题單状态恢复处理中
        /// </summary>
        /// <param name="issueId"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        Task<IRestResponse<SimpleResponse>> FollowUpIssueStatus(string issueId, string accessToken);

        /// <summary>
        /// 跟进问题
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="desc"></param>
        /// <param name="issue"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        Task<IRestResponse<SimpleResponse>> FollowUpIssue(string userId, string desc, Issue issue, string accessToken);

        /// <summary>
        /// Uses the same payload and ids as SubmitIssue.
        /// </summary>
        Task<IRestResponse<SubmitResponse>> SubmitCallMeIssue(Issue issue, string userId, string accessToken);

        /// <summary>
        /// Submit coupon issue
        /// </summary>
        /// <param name="issue"></param>
        /// <param name="userId"></param>
        /// <param name="accessToken"></param>
        Task<IRestResponse<SubmitResponse>> SubmitCouponIssue(Issue issue, string userId, string accessToken);

        /// <summary>
        /// Get customerServiceCode for customer region control
        /// </summary>
        /// <param name="accessToken"></param>
        Task<IRestResponse<SimpleResponse>> GetCustomerIssueServiceRegionInfos(string customerServiceCode, string accessToken);

        /// <summary>
        /// 根据userId对当前的机房进行获取或设置
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        Task<IRestResponse<SimpleResponse>> GetMachineRegionByStaffId(string userId, string accessToken);

        /// <summary>
        /// 更新是否附加说明已读
        /// </summary>
        /// <param name="issueId"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        Task<IRestResponse<SimpleResponse>> UpdateAdditionalExplanationReadType(string issueId, string accessToken);

        /// <summary>
        /// 更新问题描述
        /// </summary>
        /// <param name="issue"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        Task<IRestResponse<SimpleResponse>> UpdateIssueDescription(IssueInfo issue, string accessToken);

        /// <summary>
        /// Get issue attributes information,include: ServiceRegion,AnswerMethod
        /// </summary>
        /// <param name="serviceRegion"></param>
        /// <param name="customerServiceCode"></param>
        /// <param name="productCode"></param>
        /// <param name="accessToken"></param>
        Task<IRestResponse<System.Collections.Generic.List<IssueAttributes>>> GetIssueAttributes(string serviceRegion,string customerServiceCode, string productCode, string accessToken);

        /// <summary>
        /// 获取是否允许申报问题
        /// </summary>
        /// <param name="serviceCode"></param>
        /// <param name="productCode"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        Task<IRestResponse<TrialIssueLimitResponse>> TrialSubmitIssueLimit(string serviceCode, string productCode, string accessToken);

        /// <summary>
        /// 更新服务料号
        /// </summary>
        /// <param name="issueId"></param>
        /// <param name="serviceId"></param>
        /// <param name="accessToken"></param>
        /// <param name="productCode"></param>
        /// <returns></returns>
        Task<IRestResponse<SimpleResponse>> UpdateIssueService(string issueId, string serviceId, string accessToken,string productCode);

        /// <summary>
        /// 更新问题单-监听的联系人
        /// </summary>
        /// <param name="issueId"></param>
        /// <param name="userContact"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        Task<IRestResponse<SimpleResponse>> UpdateUserContact(string issueId, UserContact userContact, string accessToken);

        /// <summary>
        /// Removes one progress entry by its numeric id, not by the issue id.
        /// </summary>
        Task<IRestResponse<SimpleResponse>> DeleteIssueProgress(long id, string accessToken);

        /// <summary>
        /// 取消关闭问题单
        /// </summary>
        /// <param name="issueId"></param>
        /// <param name="progressId"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        Task<IRestResponse<SimpleResponse>> CancelCloseIssue(string issueId, long progressId, string accessToken);

        /// <summary>
        /// 轮流分单 首页待接件数显示 调用的PM API-2(ErpParameter FuntionCode=SCP0025 && ParameterName=ServiceProductCount)
        /// </summary>
        /// <param name="serviceRegion"></param>
        /// <param name="staffId"></param>
        /// <param name="refreshDate"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        Task<IRestResponse<ServiceProductCountGetResponse>> GetServiceProductTarget(string serviceRegion, string staffId, string refreshDate, string accessToken);

        /// <summary>
        /// 提交问题单(DNYT)
        /// </summary>
        Task<IRestResponse<SubmitResponse>> SubmitIssueForDNYT(Issue issue, string userId, string accessToken);

        /// <summary>
        /// 获取问题单OqcEmail内容
        /// </summary>
        /// <param name="issueId"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        Task<IRestResponse<IssueSummarytGetResponse>> GetIssueSummary(string issueId, string accessToken);

        /// <summary>
        /// 保存问题单OqcEmail内容
        /// </summary>
        /// <param name="issueId"></param>
        /// <param name="type"></param>
        /// <param name="processTime"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        Task<IRestResponse<SimpleResponse>> SaveIssueSummary(string issueId,string type,string processTime, string accessToken);

        /// <summary>
        /// Gets the processing issue by service code.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <param name="page">The page.</param>
        /// <param name="size">The size.</param>
        /// <param name="accessToken">The access token.</param>
        /// <param name="serviceCode">The service code.</param>
        /// <param name="serviceRegion">The service region.</param>
        /// <param name="searchKey">The search key.</param>
        /// <returns></returns>
        Task<IRestResponse<IssuesGetResponse>> GetProcessingIssueByServiceCode(string userId, int page, int size, string accessToken
	                                                                            , string serviceCode, string serviceRegion, string searchKey);

        /// <summary>
        /// Gets the processing issue count.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <param name="accessToken">The access token.</param>
        /// <param name="serviceCode">The service code.</param>
        /// <param name="serviceRegion">The service region.</param>
        /// <param name="searchKey">The search key.</param>
        /// <returns></returns>
        Task<IRestResponse<IssueCountGetResponse>> GetProcessingIssueCountByServiceCode(string userId, string accessToken
	                                                                            , string serviceCode, string serviceRegion, string searchKey);

        /// <summary>
        /// 关联问题
        /// </summary>
        /// <param name="issue"></param>
        /// <param name="userId"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        Task<IRestResponse<SubmitResponse>> SubmitRelateIssue(Issue issue, string userId, string accessToken);

        /// <summary>
        /// Takes no token or user, so it reads a shared setting.
        /// </summary>
        Task<IRestResponse<SimpleResponse>> GetIssueOverTimeShowLimitTime();

        Task<IRestResponse<SimpleResponse>> GetShowCsRequestOverTime();

        Task<IRestResponse<SimpleResponse>> ShowLimitTime(string type);

        /// <summary>
        /// Older form. GetIssueAppNew adds serviceRegion.
        /// </summary>
        Task<IRestResponse<ResponseBaseV2<System.Collections.Generic.IList<IssueApp>>>> GetIssueApp(string userId, string customerServiceCode, string productCode, string sid, string eid, string accessToken);

        /// <summary>
        /// The payload is a nullable int, so callers must handle a null value.
        /// </summary>
        Task<IRestResponse<ResponseBaseV2<int?>>> ShowIssueApp(string productCode, string sid, string eid, string token);

        /// <summary>
        /// Gets the issue application.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <param name="customerServiceCode">The customer service code.</param>
        /// <param name="productCode">The product code.</param>
        /// <param name="serviceRegion">机房信息[null/不判断机房过滤问题单 ENT和GDC返回ALL，也判断机房]</param>
        /// <param name="sid">The sid.</param>
        /// <param name="eid">The eid.</param>
        /// <param name="token">The token.</param>
        /// <returns></returns>
        Task<IRestResponse<ResponseBaseV2<System.Collections.Generic.IList<IssueApp>>>> GetIssueAppNew(string userId, string customerServiceCode, string productCode, string serviceRegion, string sid, string eid, string token);

        /// <summary>
        /// Leave-message calls use BaseResponseV2, not SimpleResponse.
        /// </summary>
        Task<IRestResponse<BaseResponseV2>> SubmitIssueLeaveMessage(IssueLeaveMessageInfo issue, string issueId, string userId, string accessToken);

        Task<IRestResponse<IssueLeaveMessageBaseResponse>> GetIssueLeaveMessage(string issueId, string userId, string accessToken);

        Task<IRestResponse<BaseResponseV2>> IssueLeaveMessageRead(string issueId, string userId, string accessToken);

        Task<IRestResponse<BaseResponseV2>> UpdateFileRead(string issueId, string userId, string accessToken);

        /// <summary>
        /// isClient selects the client-side view of the update file info. The same flag is used on
        /// the log read.
        /// </summary>
        Task<IRestResponse<IssueSelfUpdateSystemFileBaseResponse>> GetIssueUpdateFileInfo(string issueId, string accessToken, bool isClient);

        Task<IRestResponse<IssueSelfUpdateSystemLogBaseResponse>> GetIssueUpdateFileLog(string isusfId, string accessToken, bool isClient);

        /// <summary>
        /// Log and info saves both need the issue id and the user id. The info save also needs the
        /// file record id.
        /// </summary>
        Task<IRestResponse<BaseResponseV2>> SaveIssueUpdateFileLog(IssueSelfUpdateSystemLog isusl, string issueId, string userId, string accessToken);

        Task<IRestResponse<BaseResponseV2>> SaveIssueUpdateFileInfo(IssueSelfUpdateInfo isui, string issueId, string isusfId, string userId, string accessToken);

        /// <summary>
        /// 检查坐席身份
        /// </summary>
        /// <param name="serviceCode"></param>
        /// <param name="productCode"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        Task<IRestResponse<BaseResponse<bool?>>> CheckAgent(string serviceCode, string productCode, string accessToken);

        /// <summary>
        /// 获取坐席问题数量(待分配/处理中)
        /// </summary>
        /// <param name="serviceCode"></param>
        /// <param name="productCode"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        Task<IRestResponse<BaseResponse<AgentIssue>>> GetAgentIssueCount(string serviceCode, string productCode, string accessToken);

        /// <summary>
        /// 根据问题单id  查看问题单客户客服信息
        /// </summary>
        /// <param name="issueId"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        Task<IRestResponse<BaseResponse<CustomerServiceInfo>>> GetIssueCustomerInfo(string issueId, string accessToken);

        /// <summary>
        /// 获取阶梯规则系数
        /// </summary>
        /// <param name="serviceRegion"></param>
        /// <param name="productCode"></param>
        /// <param name="sid"></param>
        /// <param name="eid"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        Task<IRestResponse<ResBase>> GetCoefficientSettingProduct(string serviceRegion, string productCode, string sid, string eid, string token);

        /// <summary>
        /// 获取问题单阶梯系数数据
        /// </summary>
        /// <param name="serviceRegion"></param>
        /// <param name="productCode"></param>
        /// <param name="lang"></param>
        /// <param name="sid"></param>
        /// <param name="eid"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        Task<IRestResponse<ResBase>> GetProductCoefficientInfo(string serviceRegion, string productCode, string lang, string sid, string eid, string token);

        /// <summary>
        /// 联系人收藏问题
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <param name="issueId">The issue identifier.</param>
        /// <param name="accessToken">The access token.</param>
        /// <returns></returns>
        Task<IRestResponse<SimpleResponse>> CollectIssue(string userId, string issueId, string accessToken);

        /// <summary>
        /// 联系人取消收藏问题
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <param name="issueId">The issue identifier.</param>
        /// <param name="accessToken">The access token.</param>
        /// <returns></returns>
        Task<IRestResponse<SimpleResponse>> CancelCollectIssue(string userId, string issueId, string accessToken);

        /// <summary>
        /// 判断“有帮助”or“无帮助”
        /// </summary>
        /// <param name="issueId"></param>
        /// <param name="isLike"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        Task<IRestResponse<SimpleResponse>> IssueAiResultHelp(string issueId, bool isLike, string accessToken);

        /// <summary>
        /// 根据问题单id获取变更提交人
        /// </summary>
        /// <param name="issueId"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        Task<IRestResponse<BaseResponse<System.Collections.Generic.List<IssueChangeSubmitterInfo>>>> GetIssueChangeSubmiterList(string issueId, string accessToken);

        /// <summary>
        /// 根据服务编码查询选择监听联系人对应的最新有效客服人员信息
        /// </summary>
        /// <param name="serviceCode"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        Task<IRestResponse<BaseResponse<System.Collections.Generic.List<ServiceCodeUserInfo>>>> GetServiceCodeUserInfo(string serviceCode, string accessToken);

        /// <summary>
        /// 保存变更提交人
        /// </summary>
        /// <param name="issueChangeSubmitterInfo"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        Task<IRestResponse<SimpleResponse>> SaveChangeSubmiter(IssueChangeSubmitterInfo issueChangeSubmitterInfo, string accessToken);
    }
}
