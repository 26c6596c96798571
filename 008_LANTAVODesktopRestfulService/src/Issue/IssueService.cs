/*
 * Wraps the desktop client's remote issue and ticket operations as asynchronous HTTP calls, one
 * method per endpoint. Each method builds an address from a base held in ApplicationParameter,
 * creates a new RestAsyncExecuter typed to the expected reply, and returns that executer's task
 * without awaiting it, so callers await and inspect the IRestResponse themselves. Query values are
 * added in three ways: concatenated or formatted straight into the URL, collected in a dictionary
 * for the query-parameter execute calls, or split between a query dictionary and a header
 * dictionary. Request bodies go through the post, post-JSON or put calls. The class keeps no state
 * beyond the LOG_NAME constant, so the calls need no set order.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading.Tasks;
using LANTAVO.Common;
using LANTAVO.Desktop.RestfulService.Issue.Model;
using RestSharp;

namespace LANTAVO.Desktop.RestfulService.Issue
{
    /// <summary>
    /// 事件查询、事件提交服务
    /// </summary>
    public class IssueService : IIssueService
    {
        #region 泛型方法

        /// <summary>
        /// Tag handed to every executer built with the six-argument constructor. Executers built
        /// from a URL alone never receive it.
        /// </summary>
        private const string LOG_NAME = "IssueService";

        /// <summary>
        /// Posts the issue as the request body. The way=SCP marker, the user id and the token
        /// travel in the query string.
        /// </summary>
        public Task<IRestResponse<SubmitResponse>> SubmitIssue(Issue issue, string userId, string accessToken)
        {
            // The last constructor flag is false here. The other submit-style calls pass false in
            // the same place, while most read calls pass true.
            var ras = new RestAsyncExecuter<SubmitResponse>(ApplicationParameter.EsCloudIssueApi + "/api/issues?way=SCP&userId=" + userId + "&token=" + accessToken, false, false, true, LOG_NAME, false);
            return ras.ExecutePostTask(issue);
        }

        /// <summary>
        /// Calls the user service base rather than the issue base. This endpoint names its token
        /// key accessToken, not token, so the key has to be chosen per endpoint.
        /// </summary>
        public Task<IRestResponse<CustomerInfo>> GetCustomerInfoByUserId(string userId, string accessToken)
        {
            // The single-argument constructor is used, so no log name is passed for this call.
            var ras = new RestAsyncExecuter<CustomerInfo>(
                ApplicationParameter.UserServiceSApi + "/api/GetCustomerProductByUserId?userId=" + userId + "&accessToken=" + accessToken);
            return ras.ExecuteGetTask();
        }
        /// <summary>
        /// Looks up customer info by license code on the user service. Like the call above it, it
        /// returns a CustomerInfo reply and sends the token under accessToken.
        /// </summary>
        public Task<IRestResponse<CustomerInfo>> GetCustomerInfo(string licenseCode, string userId, string accessToken)
        {
            var ras = new RestAsyncExecuter<CustomerInfo>(
                ApplicationParameter.UserServiceSApi + "/api/GetYiFeiCustomerServiceCode?licenseCode=" + licenseCode
                + "&userId=" + userId + "&accessToken=" + accessToken);
            return ras.ExecuteGetTask();
        }
        /// <summary>
        /// 获得当前用户单位客户已提交事件,pageindex  pagesize	查询个数
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="status">事件状态[all:全部；Submitted：已提交；Processing：处理中；Resolved：已解决；Closed：已关闭]</param>
        /// <param name="page">当前第几页（首页为0）</param>
        /// <param name="size">每页条数</param>
        /// <param name="accessToken"></param>
        /// <param name="product">产品Code</param>
        /// <param name="issueType">问题类型code</param>
        /// <param name="serviceCode">客户编码／店号</param>
        /// <returns></returns>
        public Task<IRestResponse<Model.IssuesGetResponse>> GetIssues(string userId, string status, int page, int size,
            string accessToken, string product, string issueType, string serviceCode)
        {
            // Placeholders are filled out of order: product is {4} but comes first. With status
            // "Processing", page 0, size 20, token t, product P1, issueType "" and serviceCode S
            // the path becomes
            // /api/issues?&product=P1&status=Processing&page=0&size=20&token=t&issueType=&serviceCode=S.
            var ras = new RestAsyncExecuter<Model.IssuesGetResponse>(
                ApplicationParameter.EsCloudIssueApi + string.Format("/api/issues?&product={4}&status={0}&page={1}&size={2}&token={3}&issueType={5}&serviceCode={6}", status, page, size, accessToken, product, issueType, serviceCode));
            return ras.ExecuteGetTask();
        }

        /// <summary>
        /// Searches issues by posting an IssuesGetRequest body of filters, while the token and
        /// serviceCode go in the URL. Its optional tail (condition_TW, condition_check_TW,
        /// userCollect) defaults to empty, false and false.
        /// </summary>
        public Task<IRestResponse<Model.IssuesGetResponse>> GetIssuesbydescription(string userId, string status, int page, int size,
           string accessToken, string product, string issueType, SearchByItem[] searchByItems, OrderByItem[] orderByItems, string serviceRegion, string waitingEvaluated, string serviceCode,string agent,string condition_TW="",bool condition_check_TW=false,bool userCollect=false)
        {
            var request = new IssuesGetRequest();
            // Status, paging, product and type filters live only in the body, not in the query
            // string built further down.
            request.Status = status;
            request.Page = page;
            request.Size = size;
            // The body's Token field carries the access token, as in the count call; the URL
            // further down carries it too.
            request.Token = accessToken;
            request.Product = product;
            request.IssueType = issueType;
            // The search and order arrays are passed by reference into the body as given. A null
            // array is stored as null.
            request.SearchByItems = searchByItems;
            request.OrderByItems = orderByItems;
            request.ServiceRegion = serviceRegion;
            // The waitingEvaluated argument is stored under the WaitingEvaluatedIssue_TW body
            // field.
            request.WaitingEvaluatedIssue_TW = waitingEvaluated;
            request.condition_TW = condition_TW;
            // The body field is a string, so the flag is mapped: true becomes "1" and false
            // becomes "0".
            request.condition_check_TW = condition_check_TW ? "1" : "0";
            request.agent = agent;
            // userCollect stays a bool in the body, unlike condition_check_TW above.
            request.userCollect = userCollect;
            
            // Only token and serviceCode are put in the address. serviceCode is not set on the
            // body object.
            var sb = new StringBuilder(ApplicationParameter.EsCloudIssueApi);
            sb.Append("/api/GetIssuesbyDescription/new?");
            sb.Append("token=");
            sb.Append(accessToken);
            sb.Append("&serviceCode=");
            sb.Append(serviceCode);
            // The final flag is true here, as for the other read-style calls.
            var ras = new RestAsyncExecuter<Model.IssuesGetResponse>(sb.ToString(), false, false, true, LOG_NAME, true);
            // The filled request object is the POST body. The reply is parsed as an
            // IssuesGetResponse, the same type GetIssues returns.
            return ras.ExecutePostTask(request);
        }
        /// <summary>
        /// 得到事件列表，条数
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="accessToken"></param>
        /// <param name="product"></param>
        /// <param name="issueType"></param>
        /// <param name="serviceRegion"></param>
        /// <param name="serviceCode"></param>
        /// <param name="condition_TW"></param>
        /// <param name="condition_check_TW"></param>
        /// <returns></returns>
        public Task<IRestResponse<Model.IssueCountGetResponse>> GetIssueCount(string userId, string accessToken, string product, string issueType, string serviceRegion, string serviceCode, string condition_TW = "", bool condition_check_TW = false){
            // Every filter rides in the query string, with the flag mapped the same way as the
            // list call. For example userId U, product P, token t, empty type, region R, code S,
            // empty condition and true gives
            // ...count?userId=U&product=P&token=t&issueType=&serviceRegion=R&serviceCode=S&condition_TW=&condition_check_TW=1.
            var ras = new RestAsyncExecuter<Model.IssueCountGetResponse>(
                ApplicationParameter.EsCloudIssueApi + "/api/issues/count?userId=" + userId + "&product=" + product + "&token=" + accessToken + "&issueType=" + issueType + "&serviceRegion=" + serviceRegion + "&serviceCode=" + serviceCode + "&condition_TW=" + condition_TW + "&condition_check_TW=" + (condition_check_TW ? "1" : "0"), false, false, true, LOG_NAME, true);
            return ras.ExecuteGetTask();
        }

        /// <summary>
        ///  客户确认解决事件   
        /// </summary>
        /// <param name="issueId"></param>
        /// <param name="accessToken"></param>
        /// <param name="desc"></param>
        /// <returns></returns>
        public Task<IRestResponse<Model.IssuePutResponse>> ConfirmIssue(string issueId, string accessToken, string desc)
        {
            // Sends a PUT with no body. The issue id is a path segment followed by /confirm, and
            // the reply is an IssuePutResponse.
            var ras = new RestAsyncExecuter<Model.IssuePutResponse>(
                ApplicationParameter.EsCloudIssueApi + "/api/issues/" + issueId + "/confirm?desc=Confirm Issue&token=" + accessToken);
            return ras.ExecutePutTask();
        }

        /// <summary>
        /// 客户取消确认解决事件
        /// </summary>
        /// <param name="issueId"></param>
        /// <param name="accessToken"></param>
        /// <param name="desc"></param>
        /// <returns></returns>
        public Task<IRestResponse<SimpleResponse>> SendBackIssue(string issueId, string accessToken, string desc)
        {
            // Same path shape as ConfirmIssue but ending in /sendback. The reply here is only a
            // SimpleResponse.
            var ras =
                new RestAsyncExecuter<SimpleResponse>(ApplicationParameter.EsCloudIssueApi + "/api/issues/" + issueId +
                                                      "/sendback?desc=Sendback Issue&token=" + accessToken);
            return ras.ExecutePutTask();
        }

        /// <summary>
        /// 得到事件列表，数量
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="accessToken"></param>
        /// <param name="product"></param>
        /// <param name="issueType"></param>
        /// <param name="serviceRegion"></param>
        /// <param name="serviceCode"></param>
        /// <param name="condition_TW"></param>
        /// <param name="condition_check_TW"></param>
        /// <returns></returns>
        public Task<IRestResponse<IssueCountGetResponse>> GetIssueCountbySearch(string userId, string accessToken, string product, string issueType, SearchByItem[] searchByItems, string serviceRegion, string serviceCode,string agent, string condition_TW = "", bool condition_check_TW = false)
        {
            // Fills the same IssuesGetRequest type as GetIssuesbydescription, minus status,
            // paging, ordering, the waiting-evaluation field and userCollect. It then posts to the
            // count-by-description endpoint.
            var request = new IssuesGetRequest();
            // The count body carries the access token in this field, as the list body does.
            request.Token = accessToken;
            request.Product = product;
            request.IssueType = issueType;
            request.SearchByItems = searchByItems;
            request.ServiceRegion = serviceRegion;
            // The condition fields are set exactly as in the list call. The bool again becomes "1"
            // or "0".
            request.condition_TW = condition_TW;
            request.condition_check_TW = condition_check_TW ? "1" : "0";
            request.agent = agent;

            // As with the list call, token and serviceCode go in the URL and serviceCode is not
            // put in the body.
            var ras = new RestAsyncExecuter<IssueCountGetResponse>(ApplicationParameter.EsCloudIssueApi + "/api/issues/countbydescription/new?token=" + accessToken +
                "&serviceCode=" + serviceCode, false, false, true, LOG_NAME, true);
            // The body is sent with ExecutePostTask and the reply is parsed as an
            // IssueCountGetResponse.
            return ras.ExecutePostTask(request);
        }

        /// <summary>
        /// 事件处理进度
        /// </summary>
        /// <param name="issueId"></param>
        /// <param name="userId"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public Task<IRestResponse<IssueProgressGetResponse>> GetIssueProgress(string issueId, string userId,
            string accessToken)
        {
            // Plain GET for one issue's progress, with the id in the path and the token under the
            // token key.
            var ras = new RestAsyncExecuter<IssueProgressGetResponse>(ApplicationParameter.EsCloudIssueApi + "/api/issues/" + issueId + "/progress?token=" + accessToken, false, false, true, LOG_NAME, true);
            return ras.ExecuteGetTask();
        }

        /// <summary>
        /// 事件处理记录(for 客户) 从开始到现在
        /// isSubmitter 是否提交人，代表判断该用户是否是提交人            
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="issueId"></param>
        /// <param name="language"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public Task<IRestResponse<ProcessRecordForCustomerBaseResponse>> GetProcessRecordForCustomer(string userId, string issueId, string language, string accessToken)
        {
            // Although it only reads records, this is a POST with no body. The issue id, user id,
            // language and token all go in the query string.
            var ras = new RestAsyncExecuter<ProcessRecordForCustomerBaseResponse>(
                ApplicationParameter.EsCloudIssueApi +
                "/ICaseDetailService/processRecordsForCustomer?issueId=" + issueId + "&userId=" + userId + "&language=" + language + "&token=" + accessToken, false, false, true, LOG_NAME, true);
            // The parameterless ExecutePostTask overload is used, so nothing is serialized as a
            // body.
            return ras.ExecutePostTask();
        }

        /// <summary>
        /// 获取用户同一姓名下事件订单号
        /// </summary>
        /// <returns></returns>
        public Task<IRestResponse<Issue>> GetIssueOrderNum(string userId, string accessToken)
        {
            // Targets the EsCloudApi base, not the issue base. The reply is read straight into an
            // Issue object rather than a wrapper type.
            var ras = new RestAsyncExecuter<Issue>(
                ApplicationParameter.EsCloudApi + "/scp/Issue/GetIssueOrderNumByUserid?userId=" + userId + "&accessToken=" + accessToken, false, false, true, LOG_NAME, true);
            return ras.ExecuteGetTask();
        }

        /// <summary>
        /// 获得用户客户服版本信息，bsoftServerId,userServerId
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public Task<IRestResponse<CustomerVersionGetResponse>> GetCustomerVersion(string userId, string accessToken)
        {
            // Also on the EsCloudApi base, with the single-argument constructor, so no log name.
            // The token key here is accessToken.
            var ras =
                new RestAsyncExecuter<CustomerVersionGetResponse>(ApplicationParameter.EsCloudApi +
                                                                  "/scp/User/GetCustomerApServer?userId=" + userId + "&accessToken=" + accessToken);
            return ras.ExecuteGetTask();
        }

        /// <summary>
        /// 提交更新请求事件
        /// </summary>
        public Task<IRestResponse<SubmitResponse>> SubmitUpdateRequestIssue(Issue issue, string userId,
            string accessToken)
        {
            // Unlike SubmitIssue, this carries no way=SCP marker and uses the single-argument
            // constructor. The issue is still posted as the body.
            var ras = new RestAsyncExecuter<SubmitResponse>(ApplicationParameter.EsCloudIssueApi + "/api/updaterequestissues?userId=" + userId + "&token=" + accessToken);
            return ras.ExecutePostTask(issue);
        }

        /// <summary>
        /// 審核確認分派更新請求事件
        /// </summary>
        /// <returns></returns>
        public Task<IRestResponse<Model.IssuePutResponse>> ConfirmUpdateRequestIssue(string issueId, string accessToken, string desc)
        {
            // PUT with no body to the update-request confirm path. The desc text is fixed in the
            // URL itself.
            var ras = new RestAsyncExecuter<Model.IssuePutResponse>(ApplicationParameter.EsCloudIssueApi + "/api/updaterequestissues/" + issueId + "/confirm?desc=审核通过&token=" + accessToken);
            return ras.ExecutePutTask();
        }

        /// <summary>
        /// 審核驳回分派更新請求事件
        /// </summary>
        /// <returns></returns>
        public Task<IRestResponse<SimpleResponse>> SendBackUpdateRequestIssue(string issueId, string accessToken, string desc)
        {
            // Send-back for update requests. It sends an empty desc value in the query and expects
            // only a SimpleResponse.
            var ras = new RestAsyncExecuter<SimpleResponse>(ApplicationParameter.EsCloudIssueApi + "/api/updaterequestissues/" + issueId + "/sendback?desc=&token=" + accessToken);
            return ras.ExecutePutTask();
        }

        /// <summary>
        /// 得到分派更新请求事件
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="status"></param>
        /// <param name="page"></param>
        /// <param name="size"></param>
        /// <param name="accessToken"></param>
        /// <param name="product"></param>
        /// <param name="issueType"></param>
        /// <param name="serviceCode"></param>
        /// <returns></returns>
        public Task<IRestResponse<Model.IssuesGetResponse>> GetUpdateRequestIssues(string userId, string status, int page,
            int size, string accessToken, string product, string issueType, string serviceCode)
        {
            // Same placeholder order as GetIssues, but against the update-request collection. Here
            // the query starts with ?product= rather than ?&product=.
            var ras = new RestAsyncExecuter<Model.IssuesGetResponse>(
                ApplicationParameter.EsCloudIssueApi + string.Format("/api/updaterequestissues?product={4}&status={0}&page={1}&size={2}&token={3}&issueType={5}&serviceCode={6}", status, page, size, accessToken, product, issueType, serviceCode));
            return ras.ExecuteGetTask();
        }

        /// <summary>
        /// 得到分派更新请求事件数量
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="accessToken"></param>
        /// <param name="product"></param>
        /// <param name="issueType"></param>
        /// <param name="serviceCode"></param>
        /// <returns></returns>
        public Task<IRestResponse<Model.IssueCountGetResponse>> GetUpdateRequestIssueCount(string userId, string accessToken,
            string product, string issueType, string serviceCode)
        {
            // Count for update requests. It concatenates the same filters as
            // GetUpdateRequestIssues, without status or paging.
            var ras = new RestAsyncExecuter<Model.IssueCountGetResponse>(
                ApplicationParameter.EsCloudIssueApi +
                "/api/updaterequestissues/count?userId=" + userId + "&product=" + product + "&token=" + accessToken +
                "&issueType=" + issueType + "&serviceCode=" + serviceCode);
            return ras.ExecuteGetTask();
        }

        /// <summary>
        /// 得到销售负责的店碼和所屬區域
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="deptId"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public Task<IRestResponse<IssueResponse<List<IssueInfo>>>> GetStaffIssueByUser(string userId, string deptId,
                                                                                     string issueStatus, int size, int pageIndex,
                                                                                     string accessToken, string connectArea,
                                                                                     string startTime = "", string endTime = "",
                                                                                     string additionalExplanationReadType = "1",
                                                                                     string custLevel = "", string serviceCode = "",
                                                                                     string productCode = "", string employeeId = "",
                                                                                     string crmId = "", string supportId = "",
            string leaveMessage = "0", string uploadSystemFile = "0", string authFileInstall = "0")
        {
            // The StringBuilder holds only base plus path, with no query part. Every parameter
            // comes from the dictionary.
            var sb = new StringBuilder(ApplicationParameter.EsCloudIssueApi + "/api/issues/StaffIssue");
            var dic = new Dictionary<string, string>();
            // Dictionary.Add throws on a repeated key, so each key may appear once. A null
            // argument is stored as a null value, not dropped.
            dic.Add("token", accessToken);
            dic.Add("authuserid", userId);
            dic.Add("authuserdept", deptId);
            dic.Add("issueStatus", issueStatus);
            // The int page index and size are converted with the parameterless ToString, unlike
            // the customer-service-manager variant, which uses the invariant culture.
            dic.Add("pageIndex", pageIndex.ToString());
            dic.Add("size", size.ToString());
            dic.Add("startTime", startTime);
            dic.Add("endTime", endTime);
            // Several argument names differ from their wire keys: connectArea goes out as
            // machineRegion, leaveMessage as serviceContact, uploadSystemFile as projectUpdate and
            // authFileInstall as serialNumberUpdate.
            dic.Add("machineRegion", connectArea);
            dic.Add("additionalExplanationReadType", additionalExplanationReadType);
            dic.Add("custLevel", custLevel);
            dic.Add("serviceCode", serviceCode);
            dic.Add("productCode", productCode);
            dic.Add("employeeId", employeeId);
            dic.Add("crmId", crmId);
            dic.Add("supportId", supportId);
            dic.Add("serviceContact", leaveMessage);
            dic.Add("projectUpdate", uploadSystemFile);
            dic.Add("serialNumberUpdate", authFileInstall);
            var ras = new RestAsyncExecuter<IssueResponse<List<IssueInfo>>>(sb.ToString(), false, false, true, LOG_NAME, true);
            // ExecuteGetQueryParamTask receives the dictionary, so adding a filter here means
            // adding a key, not editing the address.
            return ras.ExecuteGetQueryParamTask(dic);
        }


        /// <summary>
        /// 是否存在客戶的事件
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="deptId"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public Task<IRestResponse<SimpleResponse>> GetStaffIssueCount(string userId, string deptId, string issueStatus,
            string accessToken, string connectArea, string startTime = "", string endTime = "",
            string additionalExplanationReadType = "1", string custLevel = "", string serviceCode = "", string productCode = "",
            string employeeId = "", string crmId = "", string supportId = "", string leaveMessage = "0",
            string uploadSystemFile = "0", string authFileInstall = "0")
        {

            // Concatenating a null string in C# yields an empty one. So a null leaveMessage
            // produces "&serviceContact=" with no value, rather than a null entry as in the
            // dictionary form.
            var ras = new RestAsyncExecuter<SimpleResponse>(
                ApplicationParameter.EsCloudIssueApi +
                "/api/issues/StaffIssueCount?authuserid=" + userId + "&authuserdept=" + deptId + "&issueStatus=" + issueStatus +
                "&startTime=" + startTime + "&endTime=" + endTime + "&token=" + accessToken +
                "&machineRegion=" + connectArea + "&additionalExplanationReadType=" + additionalExplanationReadType +
                "&custLevel=" + custLevel + "&serviceCode=" + serviceCode + "&productCode=" + productCode +
                "&employeeId=" + employeeId + "&crmId=" + crmId + "&supportId=" + supportId + "&serviceContact=" + leaveMessage +
                "&projectUpdate=" + uploadSystemFile + "&serialNumberUpdate=" + authFileInstall, false, false, true, LOG_NAME, true);
            // Plain GET on the fully built address. The reply is a SimpleResponse, not a typed
            // count.
            return ras.ExecuteGetTask();
        }

        /// <summary>
        /// 实时客服经理 查询事件 project update , serial number update ,service contact new, add exp new
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="issueStatus"></param>
        /// <param name="size"></param>
        /// <param name="pageIndex"></param>
        /// <param name="serviceRegion"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="additionalExplanationReadType"></param>
        /// <param name="custLevel"></param>
        /// <param name="serviceCode"></param>
        /// <param name="productCode"></param>
        /// <param name="employeeId"></param>
        /// <param name="crmId"></param>
        /// <param name="classificationId"></param>
        /// <returns></returns>
        public Task<IRestResponse<IssueResponse<List<IssueInfo>>>> GetStaffIssueForCustomerServiceManager(string accessToken, string issueStatus, int size, int pageIndex,
                                                                                     string serviceRegion, string startTime = "", string endTime = "",
                                                                                     string additionalExplanationReadType = "1",
                                                                                     string custLevel = "", string serviceCode = "",
                                                                                     string productCode = "", string employeeId = "",
                                                                                     string crmId = "", string classificationId = "")
        {
            var sb = new StringBuilder(ApplicationParameter.EsCloudIssueApi);
            sb.Append("/api/issues/StaffIssueForCustomerServiceManager");
            var dic = new Dictionary<string, string>();
            dic.Add("token", accessToken);
            dic.Add("issueStatus", issueStatus);
            // The invariant culture fixes the digit format, so page index 3 is always sent as "3"
            // whatever the machine's regional settings.
            dic.Add("pageIndex", pageIndex.ToString(System.Globalization.CultureInfo.InvariantCulture));
            dic.Add("size", size.ToString(System.Globalization.CultureInfo.InvariantCulture));
            dic.Add("startTime", startTime);
            dic.Add("endTime", endTime);
            // serviceRegion is sent under machineRegion, the same key the staff queries use for
            // connectArea.
            dic.Add("machineRegion", serviceRegion);
            dic.Add("additionalExplanationReadType", additionalExplanationReadType);
            dic.Add("custLevel", custLevel);
            dic.Add("serviceCode", serviceCode);
            dic.Add("productCode", productCode);
            dic.Add("employeeId", employeeId);
            dic.Add("crmId", crmId);
            // The classification argument goes out as classificationStr. Keep that key if the
            // argument name changes.
            dic.Add("classificationStr", classificationId);
            var ras = new RestAsyncExecuter<IssueResponse<List<IssueInfo>>>(sb.ToString(), false, false, true, LOG_NAME, true);
            // Sent as a GET with dictionary query parameters. The reply is a list of IssueInfo
            // wrapped in IssueResponse.
            return ras.ExecuteGetQueryParamTask(dic);
        }

        /// <summary>
        /// 实时客服经理 查询事件数量 project update , serial number update ,service contact new, add exp new
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="issueStatus"></param>
        /// <param name="serviceRegion"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="additionalExplanationReadType"></param>
        /// <param name="custLevel"></param>
        /// <param name="serviceCode"></param>
        /// <param name="productCode"></param>
        /// <param name="employeeId"></param>
        /// <param name="crmId"></param>
        /// <param name="classificationId"></param>
        /// <returns></returns>
        public Task<IRestResponse<SimpleResponse>> GetStaffIssueCountForCustomerServiceManager(string accessToken, string issueStatus,
                                                                                     string serviceRegion, string startTime = "", string endTime = "",
                                                                                     string additionalExplanationReadType = "1",
                                                                                     string custLevel = "", string serviceCode = "",
                                                                                     string productCode = "", string employeeId = "",
                                                                                     string crmId = "", string classificationId = "")
        {
            var sb = new StringBuilder(ApplicationParameter.EsCloudIssueApi);
            sb.Append("/api/issues/StaffIssueCountForCustomerServiceManager");
            var dic = new Dictionary<string, string>();
            dic.Add("token", accessToken);
            dic.Add("issueStatus", issueStatus);
            dic.Add("startTime", startTime);
            dic.Add("endTime", endTime);
            dic.Add("machineRegion", serviceRegion);
            dic.Add("additionalExplanationReadType", additionalExplanationReadType);
            dic.Add("custLevel", custLevel);
            dic.Add("serviceCode", serviceCode);
            dic.Add("productCode", productCode);
            dic.Add("employeeId", employeeId);
            dic.Add("crmId", crmId);
            dic.Add("classificationStr", classificationId);
            // Built with the six-argument constructor like the list call, so both are logged under
            // the same tag.
            var ras = new RestAsyncExecuter<SimpleResponse>(sb.ToString(), false, false, true, LOG_NAME, true);
            return ras.ExecuteGetQueryParamTask(dic);
        }

        /// <summary>
        /// 获得事件附件列表
        /// </summary>
        /// <param name="issueId"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public Task<IRestResponse<IssueAttachmentsGetResponse>> GetIssueAttachments(string issueId, string accessToken)
        {
            // string.Format places the issue id in the path. The token is appended afterwards as
            // the only query value.
            var ras = new RestAsyncExecuter<IssueAttachmentsGetResponse>(
                ApplicationParameter.EsCloudIssueApi + string.Format("/api/issues/{0}/attachs", issueId) + "?token=" + accessToken, false, false, true, LOG_NAME, true);
            return ras.ExecuteGetTask();
        }

        /// <summary>
        /// 获得事件分类列表
        /// </summary>
        /// <param name="productCode"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public Task<IRestResponse<IssueResponse<List<IssueClassificationData>>>> GetIssueClassification(string productCode, string accessToken)
        {
            // This path has no /api prefix, unlike most issue endpoints in this class. The product
            // code and token are the only query values.
            var ras = new RestAsyncExecuter<IssueResponse<List<IssueClassificationData>>>(ApplicationParameter.EsCloudIssueApi + "/getIssueClassification" +
                "?productCode=" + productCode + "&token=" + accessToken, false, false, true, LOG_NAME, true);
            return ras.ExecuteGetTask();
        }

        public Task<IRestResponse<IssueResponse<List<ErpSystemCodeData>>>> GetErpSystemCode(string productCode, string accessToken, string serviceRegion)
        {
            // Also without the /api prefix. It adds the service region to the product code and
            // token.
            var ras = new RestAsyncExecuter<IssueResponse<List<ErpSystemCodeData>>>(ApplicationParameter.EsCloudIssueApi + "/getErpSystemCode" +
                "?productCode=" + productCode + "&token=" + accessToken+ "&serviceRegion=" + serviceRegion, false, false, true, LOG_NAME, true);
            return ras.ExecuteGetTask();
        }

        public Task<IRestResponse<IssueResponse<List<ErpProgramData>>>> GetErpProgram(string productCode, string erpSystemCode, string accessToken)
        {
            // Takes an erpSystemCode alongside the product code. It also returns a list wrapped in
            // IssueResponse.
            var ras = new RestAsyncExecuter<IssueResponse<List<ErpProgramData>>>(ApplicationParameter.EsCloudIssueApi + "/getErpProgram" +
                "?productCode=" + productCode + "&erpSystemCode=" + erpSystemCode + "&token=" + accessToken, false, false, true, LOG_NAME, true);
            return ras.ExecuteGetTask();
        }

        /// <summary>
        /// 获取客户是否需要走ai
        /// </summary>
        public Task<IRestResponse<ResBase>> GetAiEvaluateType(string aiEvaluateType, string accessToken,string lang)
        {
            // Reads the AI suggestion type for the given aiEvaluateType and language. The reply is
            // left as the generic ResBase type.
            var ras = new RestAsyncExecuter<ResBase>(ApplicationParameter.EsCloudIssueApi + "/api/issue/ai/suggest/type?aiEvaluateType=" + aiEvaluateType + "&token=" + accessToken+"&lang="+lang,false, false, true, LOG_NAME, true);
            return ras.ExecuteGetTask();
        }

        /// <summary>
        /// 获取ai评价数据
        /// </summary>
        public Task<IRestResponse<ResBase>> GetAiEvaluationData(string issueId, string accessToken, string lang)
        {
            // Fetches the stored AI evaluation result for one issue in the requested language,
            // again as ResBase.
            var ras = new RestAsyncExecuter<ResBase>(ApplicationParameter.EsCloudIssueApi + "/api/issue/ai/suggest/evaluate/result?issueId=" + issueId + "&token=" + accessToken + "&lang=" + lang, false, false, true, LOG_NAME, true);
            return ras.ExecuteGetTask();
        }


        public Task<IRestResponse<SimpleResponse>> SaveAiEvaluationData(IssueEvaluate issueEvaluate,string issueId, string accessToken)
        {
            // The issue id sits in the middle of the path, which ends in /ai. The IssueEvaluate
            // object is posted as the body.
            var ras =
                new RestAsyncExecuter<SimpleResponse>(ApplicationParameter.EsCloudIssueApi + "/api/issue/ai/suggest/evaluate/"+ issueId +"/ai?token=" + accessToken, false, false, true,
                    LOG_NAME, true);
            return ras.ExecutePostTask(issueEvaluate);
        }

        /// <summary>
        /// 分派工程事件
        /// </summary>
        /// <param name="issue">分派工程事件</param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public Task<IRestResponse<SimpleResponse>> UpdateIssueProgress(IssueInfo issue, string accessToken)
        {
            var ras =
                new RestAsyncExecuter<SimpleResponse>(
                    ApplicationParameter.EsCloudIssueApi + "/api/updateIssueDetail?token=" + accessToken);

            // Sent through ExecutePostJsonTask rather than ExecutePostTask. CloseIssue,
            // UpdateIssueDescription and UpdateUserContact use the same call.
            return ras.ExecutePostJsonTask(issue);
        }

        /// <summary>
        /// 关闭事件
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="deptId"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public Task<IRestResponse<SimpleResponse>> CloseIssue(IssueInfo issue, string deptId, string userId, string accessToken)
        {
            // Department and user ids travel as authuserdept and authuserid, the same keys the
            // staff queries use. The IssueInfo goes as the JSON body.
            var ras = new RestAsyncExecuter<SimpleResponse>(ApplicationParameter.EsCloudIssueApi + "/api/issues/close?authuserdept=" + deptId + "&authuserid=" + userId + "&token=" + accessToken);
            return ras.ExecutePostJsonTask(issue);
        }

        public Task<IRestResponse<SubmitResponse>> EvaluateIssue(string issueId, string accessToken, string desc)
        {
            // desc is concatenated into the query as given. Evaluating is a PUT with no body and
            // returns a SubmitResponse.
            var ras =
               new RestAsyncExecuter<SubmitResponse>(ApplicationParameter.EsCloudIssueApi + "/api/issues/" + issueId + "/evaluate?desc=" + desc + "&token=" + accessToken);
            return ras.ExecutePutTask();
        }

        public Task<IRestResponse<SubmitResponse>> IssueAdditionalExplanation(Issue issue,
            string accessToken)
        {
            // Posts the issue as the additional explanation, with only the token in the query.
            var ras = new RestAsyncExecuter<SubmitResponse>(ApplicationParameter.EsCloudIssueApi + "/api/issues/AdditionalExplanation?token=" + accessToken);
            return ras.ExecutePostTask(issue);
        }
        /// <summary>
        /// 新Issue补充
        /// </summary>
        /// <param name="issue"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public Task<IRestResponse<SubmitResponse>> IssueAdditionalExplanation_new(Issue issue,
           string accessToken)
        {
            // The authuserid value is read from issue.userId while the URL is built. A null issue
            // therefore throws NullReferenceException before any request is made.
            var ras = new RestAsyncExecuter<SubmitResponse>(ApplicationParameter.EsCloudIssueApi + "/api/issues/AdditionalExplanation_new?authuserid="+issue.userId+"&token=" + accessToken);
            return ras.ExecutePostTask(issue);
        }

        public Task<IRestResponse<SimpleResponse>> FollowUpIssueStatus(string issueId, string accessToken)
        {
            // GET of the follow-up status for one issue, with the id in the path.
            var ras =
                 new RestAsyncExecuter<SimpleResponse>(ApplicationParameter.EsCloudIssueApi + "/api/issues/" + issueId
             + "/followupstatus?token=" + accessToken, false, false, true, LOG_NAME, true);
            return ras.ExecuteGetTask();
        }

        /// <summary>
        /// 跟进事件
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="desc"></param>
        /// <param name="issue"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public Task<IRestResponse<SimpleResponse>> FollowUpIssue(string userId, string desc, Issue issue,
            string accessToken)
        {
            // The follow-up text desc and the user id go in the query. The issue object is posted
            // as the body.
            var ras =
                new RestAsyncExecuter<SimpleResponse>(ApplicationParameter.EsCloudIssueApi + "/api/issues/followup?authuserid=" + userId + "&desc=" + desc + "&token=" + accessToken
                    , false, false, true, LOG_NAME, true);
            return ras.ExecutePostTask(issue);
        }
        /// <summary>
        /// 提交回电事件
        /// </summary>
        /// <param name="issue"></param>
        /// <param name="userId"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public Task<IRestResponse<SubmitResponse>> SubmitCallMeIssue(Issue issue, string userId, string accessToken)
        {
            // Same shape as SubmitIssue, with way=SCP, userId and token, but posted to the call-me
            // collection.
            var ras = new RestAsyncExecuter<SubmitResponse>(ApplicationParameter.EsCloudIssueApi + "/api/callmeissues?way=SCP&userId=" + userId + "&token=" + accessToken
                    , false, false, true, LOG_NAME, false);
            return ras.ExecutePostTask(issue);
        }

        /// <summary>
        /// 提交优惠券事件
        /// </summary>
        /// <param name="issue"></param>
        /// <param name="userId"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public Task<IRestResponse<SubmitResponse>> SubmitCouponIssue(Issue issue, string userId, string accessToken)
        {
            // Same shape again, for the coupon collection, with the final constructor flag false.
            var ras = new RestAsyncExecuter<SubmitResponse>(ApplicationParameter.EsCloudIssueApi + "/api/couponissues?way=SCP&userId=" + userId + "&token=" + accessToken
                    , false, false, true, LOG_NAME, false);
            return ras.ExecutePostTask(issue);
        }
        /// <summary>
        ///  获得所有需要选区域的事件类型
        /// </summary>
        /// <param name="customerServiceCode"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public Task<IRestResponse<SimpleResponse>> GetCustomerIssueServiceRegionInfos(string customerServiceCode, string accessToken)
        {
            // The base address carries no query part. The customer service code and token are
            // passed through the dictionary.
            var baseUrl = ApplicationParameter.EsCloudIssueApi + "/api/IssueServiceRegionInfosByCustomerServiceCode";
            var dic = new Dictionary<string, string>();
            dic.Add("customerServiceCode", customerServiceCode);
            dic.Add("token", accessToken);
            var ras = new RestAsyncExecuter<SimpleResponse>(baseUrl);
            return ras.ExecuteGetQueryParamTask(dic);
        }

        /// <summary>
        /// 根据店铺Id获得店铺所属区域（线香 外销 系统）
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public Task<IRestResponse<SimpleResponse>> GetMachineRegionByStaffId(string userId, string accessToken)
        {
            var baseUrl = ApplicationParameter.EsCloudIssueApi + "/api/IssueConnectAreaByStaffId";
            var dic = new Dictionary<string, string>();
            // The userId argument is sent under the staffId key.
            dic.Add("staffId", userId);
            dic.Add("token", accessToken);
            var ras = new RestAsyncExecuter<SimpleResponse>(baseUrl);
            return ras.ExecuteGetQueryParamTask(dic);
        }

        /// <summary>
        /// 更新附加说明的查看类型
        /// </summary>
        /// <param name="issueId"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public Task<IRestResponse<SimpleResponse>> UpdateAdditionalExplanationReadType(string issueId, string accessToken)
        {
            var baseUrl = ApplicationParameter.EsCloudIssueApi + "/api/issues/UpdateAdditionalExplanationReadType";
            var dic = new Dictionary<string, string>();
            dic.Add("issueId", issueId);
            dic.Add("token", accessToken);
            var ras = new RestAsyncExecuter<SimpleResponse>(baseUrl);
            // This is the only call in the class that uses ExecutePostQueryParamTask. It is a POST
            // whose parameters come from the dictionary rather than a body.
            return ras.ExecutePostQueryParamTask(dic);
        }

        /// <summary>
        /// 更新事件信息
        /// </summary>
        /// <param name="issue"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public Task<IRestResponse<SimpleResponse>> UpdateIssueDescription(IssueInfo issue, string accessToken)
        {
            var ras =
                new RestAsyncExecuter<SimpleResponse>(
                    ApplicationParameter.EsCloudIssueApi + "/api/issues/UpdateIssueDesc?token=" + accessToken);
            // Posts the edited IssueInfo as JSON, with only the token in the query string.
            return ras.ExecutePostJsonTask(issue);
        }

        /// <summary>
        /// 获取事件分类属性
        /// </summary>
        /// <param name="serviceRegion"></param>
        /// <param name="customerServiceCode"></param>
        /// <param name="productCode"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public Task<IRestResponse<List<IssueAttributes>>> GetIssueAttributes(string serviceRegion, string customerServiceCode, string productCode, string accessToken)
        {
            // Builds the whole query by hand with a StringBuilder: region, customer code, product
            // code, then token.
            var complateUrl = new StringBuilder(ApplicationParameter.EsCloudIssueApi);
            complateUrl.Append("/api/getWebIssueClassification?serviceRegion=");
            complateUrl.Append(serviceRegion);
            complateUrl.Append("&customerServiceCode=");
            complateUrl.Append(customerServiceCode);
            complateUrl.Append("&productCode=");
            complateUrl.Append(productCode);
            complateUrl.Append("&token=");
            complateUrl.Append(accessToken);
            var ras =
                new RestAsyncExecuter<List<IssueAttributes>>(complateUrl.ToString(), false, false, true, LOG_NAME, true);
            return ras.ExecuteGetTask();
        }

        public Task<IRestResponse<TrialIssueLimitResponse>> TrialSubmitIssueLimit(string serviceCode, string productCode, string accessToken)
        {           
            // Everything is already in the URL. The final constructor flag is false, as for the
            // submit calls.
            var ras = new RestAsyncExecuter<TrialIssueLimitResponse>(ApplicationParameter.EsCloudIssueApi + "/api/issues/trialSubmitIssueLimit?serviceCode="+serviceCode+ "&productCode="+productCode+"&token=" + accessToken, false, false, true, LOG_NAME, false);
            // The only use of ExecuteGetParamTask here. It is given an empty RestSharp Parameter
            // array, so no extra parameters are added.
            return ras.ExecuteGetParamTask(new Parameter[0]);
        }

        /// <summary>
        /// 更新事件声明
        /// </summary>
        /// <param name="issueId"></param>
        /// <param name="serviceId"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public Task<IRestResponse<SimpleResponse>> UpdateIssueService(string issueId, string serviceId, string accessToken,string productCode)
        {
            // Query order is issueId, serviceId, productCode, token. The request is a PUT with no
            // body.
            var complateUrl = new StringBuilder(ApplicationParameter.EsCloudIssueApi);
            complateUrl.Append("/api/issues/service/update?issueId=");
            complateUrl.Append(issueId);
            complateUrl.Append("&serviceId=");
            complateUrl.Append(serviceId);
            complateUrl.Append("&productCode=");
            complateUrl.Append(productCode);
            complateUrl.Append("&token=");
            complateUrl.Append(accessToken);
            var ras =
                new RestAsyncExecuter<SimpleResponse>(complateUrl.ToString(), false, false, true, LOG_NAME, true);
            return ras.ExecutePutTask();
        }

        /// <summary>
        /// 修改用户联系信息
        /// </summary>
        /// <param name="issueId"></param>
        /// <param name="userContact"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public Task<IRestResponse<SimpleResponse>> UpdateUserContact(string issueId, UserContact userContact, string accessToken)
        {
            var ras =
                new RestAsyncExecuter<SimpleResponse>(ApplicationParameter.EsCloudIssueApi + "/api/issues/usercontact/update?issueId=" + issueId + "&token=" + accessToken);
            // The UserContact object is the JSON body. The issue id is a query value, not a path
            // segment.
            return ras.ExecutePostJsonTask(userContact);
        }

        /// <summary>
        /// 删除关闭事件（测试环境使用）
        /// </summary>
        /// <param name="id"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public Task<IRestResponse<SimpleResponse>> DeleteIssueProgress(long id,string accessToken)
        {
            // The long id is concatenated into the path, and the request uses the DELETE verb.
            var ras =
                new RestAsyncExecuter<SimpleResponse>(ApplicationParameter.EsCloudIssueApi + "/api/issues/issueprogress/" + id + "delete?token=" + accessToken);
            return ras.ExecuteDeleteTask();
        }

        /// <summary>
        /// 取消关闭事件
        /// </summary>
        /// <param name="issueId"></param>
        /// <param name="progressId"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public Task<IRestResponse<SimpleResponse>> CancelCloseIssue(string issueId, long progressId, string accessToken)
        {
            var ras =
                new RestAsyncExecuter<SimpleResponse>(ApplicationParameter.EsCloudIssueApi + "/api/issues/" + issueId + "/cancelclose?progressId=" + progressId + "&token=" + accessToken);
            // The progress id is a long written into the query. The issue id is a path segment
            // before /cancelclose.
            return ras.ExecutePutTask();
        }

        /// <summary>
        /// 客服绩效考核查询
        /// </summary>
        /// <param name="serviceRegion">地区</param>
        /// <param name="staffId">客服人员编号</param>
        /// <param name="refreshDate">统计时间</param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public Task<IRestResponse<ServiceProductCountGetResponse>> GetServiceProductTarget(string serviceRegion, string staffId, string refreshDate, string accessToken)
        {
            // The staff id, region and refreshDate string are passed as given. No date formatting
            // is done here.
            var ras =
                new RestAsyncExecuter<ServiceProductCountGetResponse>(ApplicationParameter.EsCloudIssueApi + "/api/getServiceProductTarget?serviceRegion=" + serviceRegion
                + "&staffId=" + staffId + "&refreshDate=" + refreshDate + "&token=" + accessToken, false, false, true, LOG_NAME, true);
            return ras.ExecuteGetTask();
        }

        /// <summary>
        /// 提交事件(为内销)
        /// </summary>
        /// <returns></returns>
        public Task<IRestResponse<SubmitResponse>> SubmitIssueForDNYT(Issue issue, string userId, string accessToken)
        {
            // Same shape as SubmitIssue, posted to the issuesForDNYT collection, with way=SCP and
            // userId in the query.
            var ras = new RestAsyncExecuter<SubmitResponse>(ApplicationParameter.EsCloudIssueApi + "/api/issuesForDNYT?way=SCP&userId=" + userId + "&token=" + accessToken, false, false, true, LOG_NAME, false);
            return ras.ExecutePostTask(issue);
        }

        /// <summary>
        /// 查询事件问题概述
        /// </summary>
        /// <param name="issueId"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public Task<IRestResponse<IssueSummarytGetResponse>> GetIssueSummary(string issueId, string accessToken)
        {
            // GET of the issue summary, with the id in the path. The reply type is
            // IssueSummarytGetResponse.
            var ras =
                new RestAsyncExecuter<IssueSummarytGetResponse>(ApplicationParameter.EsCloudIssueApi + "/api/issues/" + issueId
                + "/getIssueSummary?token=" + accessToken, false, false, true, LOG_NAME, true);
            return ras.ExecuteGetTask();
        }

        /// <summary>
        /// 保存事件问题概述
        /// </summary>
        /// <param name="issueId"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public Task<IRestResponse<SimpleResponse>> SaveIssueSummary(string issueId, string type,string processTime, string accessToken)
        {
            // Saving is a PUT with no body. Issue id, type, processTime and token all go in the
            // query.
            var ras =
                new RestAsyncExecuter<SimpleResponse>(ApplicationParameter.EsCloudIssueApi + "/api/issues/saveIssueSummary?issueId=" + issueId + "&type=" + type + "&processTime=" + processTime + "&token=" + accessToken, false, false, true, LOG_NAME, false);
            return ras.ExecutePutTask();
        }

        /// <summary>
        /// 通过serviceCode获取客服处理事件
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="page"></param>
        /// <param name="size"></param>
        /// <param name="accessToken"></param>
        /// <param name="serviceCode"></param>
        /// <param name="serviceRegion"></param>
        /// <returns></returns>
        public Task<IRestResponse<IssuesGetResponse>> GetProcessingIssueByServiceCode(string userId,
            int page, int size, string accessToken, string serviceCode, string serviceRegion,string searchKey)
        {
            // StringBuilder.Append(int) writes the numbers directly. Page 2 and size 10 give
            // "&page=2&size=10", and searchKey is appended last as given.
            var sb = new StringBuilder(ApplicationParameter.EsCloudIssueApi);
            sb.Append("/api/GetProcessingIssuesbyServiceCode?");
            sb.Append("token=");
            sb.Append(accessToken);
            sb.Append("&serviceCode=");
            sb.Append(serviceCode);
            sb.Append("&serviceRegion=");
            sb.Append(serviceRegion);
            sb.Append("&page=");
            sb.Append(page);
            sb.Append("&size=");
            sb.Append(size);
            sb.Append("&searchKey=");
            sb.Append(searchKey);
            var ras = new RestAsyncExecuter<IssuesGetResponse>(sb.ToString(), false, false, true, LOG_NAME, true);
            // A POST with no body, even though this lists issues. All filters are in the URL.
            return ras.ExecutePostTask();
        }

        /// <summary>
        /// serviceCode获取客服处理事件的数量
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="accessToken"></param>
        /// <param name="serviceCode"></param>
        /// <param name="serviceRegion"></param>
        /// <returns></returns>
        public Task<IRestResponse<IssueCountGetResponse>> GetProcessingIssueCountByServiceCode(string userId, string accessToken, string serviceCode, string serviceRegion,string searchKey)
        {
            // Count counterpart of the method above. It drops page and size but keeps
            // serviceRegion and searchKey, and is also a POST with no body.
            var ras = new RestAsyncExecuter<IssueCountGetResponse>(
                ApplicationParameter.EsCloudIssueApi + "/api/issues/processingCountbyServiceCode?serviceCode=" + serviceCode + "&token=" + accessToken +
                "&serviceRegion=" + serviceRegion + "&searchKey=" + searchKey, false, false, true, LOG_NAME, true);
            return ras.ExecutePostTask();
        }

        /// <summary>
        /// 关联事件
        /// </summary>
        /// <param name="issue"></param>
        /// <param name="userId"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public Task<IRestResponse<SubmitResponse>> SubmitRelateIssue(Issue issue, string userId, string accessToken)
        {
            // Posts the issue to the UpdateIssueProgressAndFile endpoint. Only the token is in the
            // URL.
            var ras = new RestAsyncExecuter<SubmitResponse>(ApplicationParameter.EsCloudIssueApi + "/api/issues/UpdateIssueProgressAndFile?token=" + accessToken
                    , false, false, true, LOG_NAME, false);
            return ras.ExecutePostTask(issue);
        }

        /// <summary>
        /// 通过通告服务获取通告是否显示时限
        /// </summary>
        public Task<IRestResponse<SimpleResponse>> GetIssueOverTimeShowLimitTime()
        {
            // Reads a switch from the announcement service base, not the issue base, using the
            // fixed type ShowIssueOverTime.
            var baseUrl = ApplicationParameter.AnnouncementServiceApi + "/api/ann/showlimittime";
            var dic = new Dictionary<string, string>();
            dic.Add("type", "ShowIssueOverTime");
            var ras = new RestAsyncExecuter<SimpleResponse>(baseUrl);
            return ras.ExecuteGetQueryParamTask(dic);
        }

        /// <summary>
        /// 获取事件绿色按钮是否显示
        /// </summary>
        public Task<IRestResponse<SimpleResponse>> GetShowCsRequestOverTime()
        {
            // Same announcement endpoint as above, with the fixed type ShowCsRequestOverTime.
            var baseUrl = ApplicationParameter.AnnouncementServiceApi + "/api/ann/showlimittime";
            var dic = new Dictionary<string, string>();
            dic.Add("type", "ShowCsRequestOverTime");
            var ras = new RestAsyncExecuter<SimpleResponse>(baseUrl);
            return ras.ExecuteGetQueryParamTask(dic);
        }
        /// <summary>
        /// General form of the two methods above. ShowLimitTime("ShowIssueOverTime") builds the
        /// same request as GetIssueOverTimeShowLimitTime.
        /// </summary>
        public Task<IRestResponse<SimpleResponse>> ShowLimitTime(string type)
        {
            var baseUrl = ApplicationParameter.AnnouncementServiceApi + "/api/ann/showlimittime";
            var dic = new Dictionary<string, string>();
            dic.Add("type", type);
            var ras = new RestAsyncExecuter<SimpleResponse>(baseUrl);
            return ras.ExecuteGetQueryParamTask(dic);
        }
        /// <summary>
        /// 获取事件材料申请参数
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="customerServiceCode"></param>
        /// <param name="productCode"></param>
        /// <param name="sid"></param>
        /// <param name="eid"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public Task<IRestResponse<ResponseBaseV2<IList<IssueApp>>>> GetIssueApp(string userId, string customerServiceCode, string productCode, string sid, string eid, string accessToken)
        {
            // Uses the AioUserUrl base. sid, eid and token go in the query.
            StringBuilder sb = new StringBuilder(ApplicationParameter.AioUserUrl);
            sb.Append("/api/tenant/app");

            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("sid", sid);
            dic.Add("eid", eid);
            dic.Add("token", accessToken);

            // A second dictionary holds request headers. The customer service code is sent as the
            // tenantId header.
            Dictionary<string, string> dicHeader = new Dictionary<string, string>();
            dicHeader.Add("esUserId", userId);
            dicHeader.Add("tenantId", customerServiceCode);
            dicHeader.Add("productCode", productCode);
            var ras = new RestAsyncExecuter<ResponseBaseV2<IList<IssueApp>>>(sb.ToString(), false, false, true, LOG_NAME, true);
            // ExecuteGetHeaderQueryParamTask takes the query dictionary first and the header
            // dictionary second.
            return ras.ExecuteGetHeaderQueryParamTask(dic, dicHeader);
        }

        /// <summary>
        /// 获取事件材料申请参数(new)
        /// </summary>
        /// <param name="userId">用户ID</param>
        /// <param name="customerServiceCode">服务编码</param>
        /// <param name="productCode">产品编码</param>
        /// <param name="serviceRegion">服务区域</param>
        /// <param name="sid">系统ID</param>
        /// <param name="eid">系统ID</param>
        /// <param name="token">服务token</param>
        /// <returns></returns>
        public Task<IRestResponse<ResponseBaseV2<IList<IssueApp>>>> GetIssueAppNew(string userId, string customerServiceCode, string productCode, string serviceRegion, string sid, string eid, string token)
        {
            // Goes through the EsCloudApi_V2 gateway path, not AioUserUrl. Only the token is a
            // query value.
            StringBuilder sb = new StringBuilder(ApplicationParameter.EsCloudApi_V2 + "/aiogateway/aiouser");
            sb.Append("/api/tenant/v2/app");
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("token", token);
            Dictionary<string, string> dicHeader = new Dictionary<string, string>();
            dicHeader.Add("esUserId", userId);
            dicHeader.Add("tenantId", customerServiceCode);
            dicHeader.Add("productCode", productCode);
            // The serviceRegion header is added only when the value is neither null nor empty. A
            // call with serviceRegion "" sends three headers, and "TW" sends four.
            if (!string.IsNullOrEmpty(serviceRegion))
            {
                dicHeader.Add("serviceRegion", serviceRegion);
            }
            var ras = new RestAsyncExecuter<ResponseBaseV2<IList<IssueApp>>>(sb.ToString(), false, false, true, LOG_NAME, true);
            return ras.ExecuteGetHeaderQueryParamTask(dic, dicHeader);
        }

        /// <summary>
        /// 获取是否展示事件材料申请
        /// </summary>
        /// <param name="productCode"></param>
        /// <param name="sid"></param>
        /// <param name="eid"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public Task<IRestResponse<ResponseBaseV2<int?>>> ShowIssueApp(string productCode, string sid, string eid, string token)
        {
            // Same gateway base as GetIssueAppNew. The product code is the only header, and the
            // reply carries a nullable int.
            StringBuilder sb = new StringBuilder(ApplicationParameter.EsCloudApi_V2 + "/aiogateway/aiouser");
            sb.Append("/api/tenant/erpsystemcode/source");

            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("token", token);

            Dictionary<string, string> dicHeader = new Dictionary<string, string>();
            dicHeader.Add("productCode", productCode);
            var ras = new RestAsyncExecuter<ResponseBaseV2<int?>>(sb.ToString(), false, false, true, LOG_NAME, true);
            return ras.ExecuteGetHeaderQueryParamTask(dic, dicHeader);
        }

        /// <summary>
        /// 提交事件补充(留言)
        /// </summary>
        /// <param name="issue"></param>
        /// <param name="issueId"></param>
        /// <param name="userId"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public Task<IRestResponse<BaseResponseV2>> SubmitIssueLeaveMessage(IssueLeaveMessageInfo issue, string issueId, string userId, string accessToken)
        {
            // The issue id is the last path segment. The leave-message object is posted as the
            // body, and the reply is BaseResponseV2.
            var ras = new RestAsyncExecuter<BaseResponseV2>(ApplicationParameter.EsCloudIssueApi + "/api/issues/service/contact/" + issueId + "?userId=" + userId + "&token=" + accessToken, false, false, true, LOG_NAME, false);
            return ras.ExecutePostTask(issue);
        }

        /// <summary>
        /// 获取事件补充(留言)
        /// </summary>
        /// <param name="issueId"></param>
        /// <param name="userId"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public Task<IRestResponse<IssueLeaveMessageBaseResponse>> GetIssueLeaveMessage(string issueId, string userId, string accessToken)
        {
            // Lists an issue's leave messages. This endpoint takes the token under accessToken.
            var ras = new RestAsyncExecuter<IssueLeaveMessageBaseResponse>(
                ApplicationParameter.EsCloudIssueApi + "/api/issues/" + issueId + "/service/contacts?accessToken=" + accessToken);
            return ras.ExecuteGetTask();
        }

        /// <summary>
        /// 补充留言设置已读
        /// </summary>
        /// <param name="issueId"></param>
        /// <param name="userId"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public Task<IRestResponse<BaseResponseV2>> IssueLeaveMessageRead(string issueId, string userId, string accessToken)
        {
            // Marks the messages as read with a PUT and no body, passing userId and accessToken in
            // the query.
            var ras =
                new RestAsyncExecuter<BaseResponseV2>(ApplicationParameter.EsCloudIssueApi + "/api/issues/" + issueId + "/service/contact/read?userId=" + userId + "&accessToken=" + accessToken);
            return ras.ExecutePutTask();
        }

        /// <summary>
        /// 待上传更新包已读
        /// </summary>
        /// <param name="issueId"></param>
        /// <param name="userId"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public Task<IRestResponse<BaseResponseV2>> UpdateFileRead(string issueId, string userId, string accessToken)
        {
            // Same pattern as the read call above, on the self-update system file path.
            var ras =
                new RestAsyncExecuter<BaseResponseV2>(ApplicationParameter.EsCloudIssueApi + "/api/issues/" + issueId + "/self/update/system/file/read?userId=" + userId + "&accessToken=" + accessToken);
            return ras.ExecutePutTask();
        }

        /// <summary>
        /// 获取需上传资料信息
        /// </summary>
        /// <param name="issueId"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public Task<IRestResponse<IssueSelfUpdateSystemFileBaseResponse>> GetIssueUpdateFileInfo(string issueId, string accessToken, bool isClient)
        {
            // The flag is mapped in reverse: isClient true sends invalidStatus=0, and false sends
            // invalidStatus=1.
            var ras = new RestAsyncExecuter<IssueSelfUpdateSystemFileBaseResponse>(
                ApplicationParameter.EsCloudIssueApi + "/api/issues/" + issueId + "/self/update/system/files?accessToken=" + accessToken + "&invalidStatus=" + (isClient ? "0" : "1"));
            return ras.ExecuteGetTask();
        }

        /// <summary>
        /// 获取详情上复返
        /// </summary>
        /// <param name="isusfId"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public Task<IRestResponse<IssueSelfUpdateSystemLogBaseResponse>> GetIssueUpdateFileLog(string isusfId, string accessToken,bool isClient)
        {
            // This one maps directly: isClient true sends isClient=1. That is the opposite of the
            // mapping in GetIssueUpdateFileInfo just above.
            var ras = new RestAsyncExecuter<IssueSelfUpdateSystemLogBaseResponse>(
                ApplicationParameter.EsCloudIssueApi + "/api/issues/" + isusfId + "/self/update/system/file/logs?accessToken=" + accessToken+"&isClient="+(isClient?"1":"0"));
            return ras.ExecuteGetTask();
        }

        /// <summary>
        /// 保存详情上复返
        /// </summary>
        /// <param name="isusl"></param>
        /// <param name="issueId"></param>
        /// <param name="userId"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public Task<IRestResponse<BaseResponseV2>> SaveIssueUpdateFileLog(IssueSelfUpdateSystemLog isusl, string issueId, string userId, string accessToken)
        {
            // Posts the log entry as the body, with the issue id in the path.
            var ras = new RestAsyncExecuter<BaseResponseV2>(
                ApplicationParameter.EsCloudIssueApi + "/api/issues/" + issueId + "/self/update/system/log?userId=" + userId + "&token=" + accessToken
                    , false, false, true, LOG_NAME, false);
            return ras.ExecutePostTask(isusl);
        }

        /// <summary>
        /// 保存资料上传信息
        /// </summary>
        /// <param name="isui"></param>
        /// <param name="issueId"></param>
        /// <param name="userId"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public Task<IRestResponse<BaseResponseV2>> SaveIssueUpdateFileInfo(IssueSelfUpdateInfo isui, string issueId, string isusfId, string userId, string accessToken)
        {
            // Builds the base URL first, so the optional id can be appended after the token.
            var url = ApplicationParameter.EsCloudIssueApi + "/api/issues/" + issueId + "/self/update/system/file/log?userId=" + userId + "&token=" + accessToken;
            // isusfId is added only when non-empty. A null or "" value sends no isusfId key at
            // all.
            if (!string.IsNullOrEmpty(isusfId))
                url += "&isusfId=" + isusfId;
            var ras = new RestAsyncExecuter<BaseResponseV2>(url
                    , false, false, true, LOG_NAME, false);
            return ras.ExecutePostTask(isui);
        }

        /// <summary>
        /// 检验是否为坐席客户
        /// </summary>
        /// <param name="serviceCode"></param>
        /// <param name="productCode"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public Task<IRestResponse<BaseResponse<bool?>>> CheckAgent(string serviceCode, string productCode, string accessToken)
        {
            // Sends serviceCode, productCode and token as dictionary query parameters. The reply
            // wraps a nullable bool.
            var url = new StringBuilder(ApplicationParameter.EsCloudIssueApi);
            url.Append("/api/customer/agent/check");
            var dic = new Dictionary<string, string>();
            dic.Add("serviceCode", serviceCode);
            dic.Add("productCode", productCode);
            dic.Add("token", accessToken);
            var ras = new RestAsyncExecuter<BaseResponse<bool?>>(url.ToString(), false, false, true, LOG_NAME, true);
            return ras.ExecuteGetQueryParamTask(dic);
        }

        /// <summary>
        /// 获取坐席事件列表(未评价)(待提交、处理中、回电中、待关闭)
        /// </summary>
        /// <param name="serviceCode"></param>
        /// <param name="productCode"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public Task<IRestResponse<BaseResponse<AgentIssue>>> GetAgentIssueCount(string serviceCode, string productCode, string accessToken)
        {
            // Same endpoint family and parameters as CheckAgent, but the reply wraps an AgentIssue
            // object.
            var url = new StringBuilder(ApplicationParameter.EsCloudIssueApi);
            url.Append("/api/customer/agent/count");
            var dic = new Dictionary<string, string>();
            dic.Add("serviceCode", serviceCode);
            dic.Add("productCode", productCode);
            dic.Add("token", accessToken);
            var ras = new RestAsyncExecuter<BaseResponse<AgentIssue>>(url.ToString(), false, false, true, LOG_NAME, true);
            return ras.ExecuteGetQueryParamTask(dic);
        }

        public Task<IRestResponse<BaseResponse<Account.CustomerServiceInfo>>> GetIssueCustomerInfo(string issueId, string accessToken)
        {
            // Reads customer service info for one issue. This endpoint also uses the accessToken
            // key.
            var ras = new RestAsyncExecuter<BaseResponse<Account.CustomerServiceInfo>>(
                ApplicationParameter.EsCloudIssueApi + "/api/issues/" + issueId + "/customer/info?accessToken=" + accessToken);
            return ras.ExecuteGetTask();
        }

        /// <summary>
        /// 获取
        /// </summary>
        /// <param name="serviceRegion"></param>
        /// <param name="productCode"></param>
        /// <param name="sid"></param>
        /// <param name="eid"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public Task<IRestResponse<ResBase>> GetCoefficientSettingProduct(string serviceRegion, string productCode, string sid, string eid, string token)
        {
            // Uses the UserV2 base. sid, eid and token go in the query, while serviceRegion and
            // productCode go in headers.
            StringBuilder sb = new StringBuilder(ApplicationParameter.UserV2);
            sb.Append("/api/productsetting/modulelevel/coefficient/list");

            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("sid", sid);
            dic.Add("eid", eid);
            dic.Add("token", token);

            Dictionary<string, string> dicHeader = new Dictionary<string, string>();
            dicHeader.Add("serviceRegion", serviceRegion);
            dicHeader.Add("productCode", productCode);

            var ras = new RestAsyncExecuter<ResBase>(sb.ToString(), false, false, true, LOG_NAME, true);
            return ras.ExecuteGetHeaderQueryParamTask(dic, dicHeader);
        }
        /// <summary>
        /// Same layout as GetCoefficientSettingProduct, on the coefficient list path, with lang
        /// added as a third header.
        /// </summary>
        public Task<IRestResponse<ResBase>> GetProductCoefficientInfo(string serviceRegion, string productCode, string lang, string sid, string eid, string token)
        {
            StringBuilder sb = new StringBuilder(ApplicationParameter.UserV2);
            sb.Append("/api/cofficient/list");

            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("sid", sid);
            dic.Add("eid", eid);
            dic.Add("token", token);

            Dictionary<string, string> dicHeader = new Dictionary<string, string>();
            dicHeader.Add("serviceRegion", serviceRegion);
            dicHeader.Add("productCode", productCode);
            dicHeader.Add("lang", lang);

            var ras = new RestAsyncExecuter<ResBase>(sb.ToString(), false, false, true, LOG_NAME, true);
            return ras.ExecuteGetHeaderQueryParamTask(dic, dicHeader);
        }

        /// <summary>
        /// Collecting and un-collecting share one URL, and only the verb differs: this is a POST
        /// with no body. The path begins /issue/ with no /api prefix.
        /// </summary>
        public Task<IRestResponse<SimpleResponse>> CollectIssue(string userId,string issueId, string accessToken)
        {
            var ras =
                 new RestAsyncExecuter<SimpleResponse>(ApplicationParameter.EsCloudIssueApi + "/issue/" + issueId
             + "/user/collect?userId=" + userId + "&token=" + accessToken, false, false, true, LOG_NAME, true);
            return ras.ExecutePostTask();
        }

        /// <summary>
        /// DELETE on the same address that CollectIssue posts to.
        /// </summary>
        public Task<IRestResponse<SimpleResponse>> CancelCollectIssue(string userId, string issueId, string accessToken)
        {
            var ras =
                 new RestAsyncExecuter<SimpleResponse>(ApplicationParameter.EsCloudIssueApi + "/issue/" + issueId
             + "/user/collect?userId=" + userId + "&token=" + accessToken, false, false, true, LOG_NAME, true);
            return ras.ExecuteDeleteTask();
        }

        /// <summary>
        /// ai评价问题辅助投票
        /// </summary>
        /// <param name="issueId"></param>
        /// <param name="isLike"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public Task<IRestResponse<SimpleResponse>> IssueAiResultHelp(string issueId,bool isLike, string accessToken) 
        {
            // The vote is a path segment: isLike true gives /chatfilehelp/T, and false gives
            // /chatfilehelp/F.
            var ras =
                new RestAsyncExecuter<SimpleResponse>(ApplicationParameter.EsCloudIssueApi + "/api/issues/" + issueId + "/chatfilehelp/" + (isLike?"T":"F") + "?token=" + accessToken, false, false, true, LOG_NAME, true);
            return ras.ExecutePutTask();
        }

        public Task<IRestResponse<BaseResponse<List<IssueChangeSubmitterInfo>>>> GetIssueChangeSubmiterList(string issueId, string accessToken) 
        {
            // Reads the change-submitter history for an issue. The token is sent under
            // accessToken.
            var ras = new RestAsyncExecuter<BaseResponse<List<IssueChangeSubmitterInfo>>>(ApplicationParameter.EsCloudIssueApi + "/api/issues/select/changesubmiterhistory?issueId=" + issueId + "&accessToken=" + accessToken);
            return ras.ExecuteGetTask();
        }

        public Task<IRestResponse<BaseResponse<List<ServiceCodeUserInfo>>>> GetServiceCodeUserInfo(string serviceCode, string accessToken)
        {
            // Lists users under a service code, sending the token under token. Its result can be
            // chosen from when calling SaveChangeSubmiter.
            var ras = new RestAsyncExecuter<BaseResponse<List<ServiceCodeUserInfo>>>(ApplicationParameter.EsCloudIssueApi + "/api/issues/select/submit?serviceCode=" + serviceCode + "&token=" + accessToken,false, false, true, LOG_NAME, true);
            return ras.ExecuteGetTask();
        }

        public Task<IRestResponse<SimpleResponse>> SaveChangeSubmiter(IssueChangeSubmitterInfo issueChangeSubmitterInfo, string accessToken)
        {
            var ras =
                new RestAsyncExecuter<SimpleResponse>(ApplicationParameter.EsCloudIssueApi + "/api/issues/changesubmiterhistory?token=" + accessToken, false, false, true, LOG_NAME, false);
            // The only PUT in this class that sends a body. The change-submitter object is passed
            // to ExecutePutTask.
            return ras.ExecutePutTask(issueChangeSubmitterInfo);
        }
        #endregion
    }
}
