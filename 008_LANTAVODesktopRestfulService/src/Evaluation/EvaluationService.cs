/*
 * Calls an evaluation service at ApplicationParameter.EvaluationServiceSApi for upvotes, star
 * grades, comments, per-item grading, satisfaction links and surveys. Each method builds its query
 * either as a Dictionary, handed to ExecuteGetQueryParamTask or ExecutePostQueryParamTask, or as a
 * concatenated URL for ExecuteGetTask and the JSON posts. It then returns the executor's task
 * without awaiting it. The evaluation2.0 methods send the token as accessToken, and the later ones
 * send it as token. Calls share nothing except LOG_NAME, which only executors built with the
 * five-argument constructor receive.
 */
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.RestfulService.Evaluation;
using LANTAVO.Desktop.RestfulService.Evaluation.Model;
using LANTAVO.Desktop.RestfulService.Issue;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService.Evaluation
{
    public class EvaluationService : IEvaluationService
    {
        const string LOG_NAME = "EvaluationService";
    

        #region evaluation2.0
        /// <summary>
        /// 获得汇总评价
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId"></param>
        /// <param name="categoryId"></param>
        /// <param name="objectId"></param>
        /// <returns></returns>
        public Task<IRestResponse<EvaluationSummary>> GetEvaluationSummary(string accessToken, string userId, int categoryId, string objectId)
        {
            var apiUrl = ApplicationParameter.EvaluationServiceSApi + "/summarys";
            // accessToken is always present, and is sent empty when null or empty. categoryId is
            // sent only when above 0, and objectId only when non-empty. For a null token,
            // categoryId 0 and objectId K1, the query holds accessToken= and objectId=K1 and
            // nothing else.
            Dictionary<string, string> requestParams = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(accessToken))
            {
               requestParams.Add("accessToken", accessToken);
            }
            else
            {
                requestParams.Add("accessToken", "");
            }
            // A categoryId of 0 or below leaves the parameter out entirely rather than sending 0.
            if (categoryId > 0)
            {
                requestParams.Add("categoryId", categoryId.ToString());
            }
            if (!string.IsNullOrEmpty(objectId))
            {
                requestParams.Add("objectId", objectId);
            }
            // This executor gets only the URL, so it is built without LOG_NAME or the flag values
            // that the later methods pass.
            var executor = new RestAsyncExecuter<EvaluationSummary>(apiUrl);
            return executor.ExecuteGetQueryParamTask(requestParams);
        }

        /// <summary>
        /// 获得个人评价状态
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId"></param>
        /// <param name="categoryId"></param>
        /// <param name="objectId"></param>
        /// <returns></returns>
        public Task<IRestResponse<EvaluationPrivateStatus>> GetPrivateStatus(string accessToken, string userId, int categoryId, string objectId)
        {
            var apiUrl = ApplicationParameter.EvaluationServiceSApi + "/privatestatus";
            // Same pattern as GetEvaluationSummary, except that userId is also always sent, as an
            // empty value when missing.
            Dictionary<string, string> requestParams = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(accessToken))
            {
                requestParams.Add("accessToken", accessToken);
            }
            else
            {
                requestParams.Add("accessToken", "");
            }
            if (!string.IsNullOrEmpty(userId))
            {
                requestParams.Add("userId", userId);
            }
            else
            {
                requestParams.Add("userId", "");
            }
            if (categoryId > 0)
            {
                requestParams.Add("categoryId", categoryId.ToString());
            }
            if (!string.IsNullOrEmpty(objectId))
            {
                requestParams.Add("objectId", objectId);
            }
            var executor = new RestAsyncExecuter<EvaluationPrivateStatus>(apiUrl);
            return executor.ExecuteGetQueryParamTask(requestParams);
        }

        /// <summary>
        /// 发布赞
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId"></param>
        /// <param name="categoryId"></param>
        /// <param name="objectId"></param>
        /// <returns></returns>
        public Task<IRestResponse> PostUpvote(string accessToken, string userId, int categoryId, string objectId)
        {
            var apiUrl = ApplicationParameter.EvaluationServiceSApi + "/upvotes";
            // The query dictionary is built like GetPrivateStatus, but it goes to a non-generic
            // executor. The caller therefore gets a plain IRestResponse and must read its status
            // or content itself.
            Dictionary<string, string> requestParams = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(accessToken))
            {
                requestParams.Add("accessToken", accessToken);
            }
            else
            {
                requestParams.Add("accessToken", "");
            }
            if (!string.IsNullOrEmpty(userId))
            {
                requestParams.Add("userId", userId);
            }
            else
            {
                requestParams.Add("userId", "");
            }
            if (categoryId > 0)
            {
                requestParams.Add("categoryId", categoryId.ToString());
            }
            if (!string.IsNullOrEmpty(objectId))
            {
                requestParams.Add("objectId", objectId);
            }
            var executor = new RestAsyncExecuter(apiUrl);
            return executor.ExecutePostQueryParamTask(requestParams);
        }

        /// <summary>
        /// 评星级
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId"></param>
        /// <param name="categoryId"></param>
        /// <param name="objectId"></param>
        /// <param name="grade"></param>
        /// <returns></returns>
        public Task<IRestResponse> PostGrade(string accessToken, string userId, int categoryId, string objectId, double grade)
        {
            var apiUrl = ApplicationParameter.EvaluationServiceSApi + "/grades";
            // Builds the same four query values as PostUpvote, and the grade is added last.
            Dictionary<string, string> requestParams = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(accessToken))
            {
                requestParams.Add("accessToken", accessToken);
            }
            else
            {
                requestParams.Add("accessToken", "");
            }
            if (!string.IsNullOrEmpty(userId))
            {
                requestParams.Add("userId", userId);
            }
            else
            {
                requestParams.Add("userId", "");
            }
            if (categoryId > 0)
            {
                requestParams.Add("categoryId", categoryId.ToString());
            }
            if (!string.IsNullOrEmpty(objectId))
            {
                requestParams.Add("objectId", objectId);
            }
            // The grade is formatted with the invariant culture, so 4.5 is always sent as "4.5"
            // whatever the machine's decimal separator.
            requestParams.Add("grade", grade.ToString(CultureInfo.InvariantCulture));
            var executor = new RestAsyncExecuter(apiUrl);
            return executor.ExecutePostQueryParamTask(requestParams);
        }

        /// <summary>
        /// Unlike the other evaluation2.0 calls, this one puts the ids into the URL by string
        /// concatenation. Only the text and the parent id travel in a JSON body built from
        /// CommentRequest.
        /// </summary>
        public Task<IRestResponse> PostComment(string accessToken, string userId, string commentContent, string parentId, int categoryId, string objectId)
        {
            var apiUrl = ApplicationParameter.EvaluationServiceSApi + "/comments";
            // The first parameter always opens the query with '?', even when the token is empty,
            // so every later parameter can begin with '&'.
            if (!string.IsNullOrEmpty(accessToken))
            {
                apiUrl += "?accessToken=" + accessToken;
            }
            else
            {
                apiUrl += "?accessToken=" ?? "";
            }
            // With token T, an empty userId, categoryId 2 and no objectId, the URL ends
            // /comments?accessToken=T&userId=&categoryId=2.
            if (!string.IsNullOrEmpty(userId))
            {
                apiUrl += "&userId=" + userId;
            }
            else
            {
                apiUrl += "&userId=" ?? "";
            }
            if (categoryId > 0)
            {
                apiUrl += "&categoryId=" + categoryId.ToString();
            }
            if (!string.IsNullOrEmpty(objectId))
            {
                apiUrl += "&objectId=" + objectId;
            }
            // CommentRequest has only these two properties, so the body carries only the text and
            // the parent id.
            var request = new CommentRequest()
            {
                CommentContent = commentContent,
                ParentId = parentId
            };
            var executor = new RestAsyncExecuter(apiUrl);
            return executor.ExecutePostJsonTask(request);
        }

        /// <summary>
        /// Builds the query exactly like GetPrivateStatus. The response is read as a list of
        /// EvaluationComment2, so each comment includes its commenter's nickname.
        /// </summary>
        public Task<IRestResponse<List<EvaluationComment2>>> GetAllComments(string accessToken, string userId, int categoryId, string objectId)
        {
            var apiUrl = ApplicationParameter.EvaluationServiceSApi + "/comments";
            Dictionary<string, string> requestParams = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(accessToken))
            {
                requestParams.Add("accessToken", accessToken);
            }
            else
            {
                requestParams.Add("accessToken","");
            }
            if (!string.IsNullOrEmpty(userId))
            {
                requestParams.Add("userId", userId);
            }
            else
            {
                requestParams.Add("userId", "");
            }
            if (categoryId > 0)
            {
                requestParams.Add("categoryId", categoryId.ToString());
            }
            if (!string.IsNullOrEmpty(objectId))
            {
                requestParams.Add("objectId", objectId);
            }
            var executor = new RestAsyncExecuter<List<EvaluationComment2>>(apiUrl);
            return executor.ExecuteGetQueryParamTask(requestParams);
        }
        #endregion

        /// <summary>
        /// 获取服务评价分值
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId"></param>
        /// <param name="evaluation_category"></param>
        /// <param name="evaluation_object"></param>
        /// <returns></returns>
        public Task<IRestResponse<EvaluationGradeGetResponse>> GetEvaluationGrade(string accessToken, int evaluation_category, string evaluation_object,string userId)
        {
            // Category and object become path segments, then userId and token form the query,
            // appended as given. For category 3, object K1, user U1 and token T, the URL ends
            // /evaluationitems/3/K1?userId=U1&token=T.
            var apiUrlSB = new StringBuilder(ApplicationParameter.EvaluationServiceSApi);
            apiUrlSB.Append("/evaluationitems/");
            apiUrlSB.Append(evaluation_category.ToString());
            apiUrlSB.Append("/");
            apiUrlSB.Append(evaluation_object);
            apiUrlSB.Append("?userId=" + userId);
            apiUrlSB.Append("&token=" + accessToken);
            // Built with LOG_NAME and the same flag values as the calls in the Esclient service.
            var executor = new RestAsyncExecuter<EvaluationGradeGetResponse>(apiUrlSB.ToString(), false, false, true, LOG_NAME, true);
            return executor.ExecuteGetTask();
        }

        /// <summary>
        /// 提交服务评价
        /// </summary>
        public Task<IRestResponse<Issue.SubmitResponse>> SubmitEvaluationGrade(EvaluationGrade evaluationGrade, string accessToken)
        {
            // The token goes in the query string, and the whole EvaluationGrade, including its
            // item and comment lists, is posted as JSON. This executor is built without LOG_NAME
            // or the flag values.
            var evaluationApiUrl = ApplicationParameter.EvaluationServiceSApi + "/evaluationgrade?token=" + accessToken;
            var evaluationExecuter = new RestAsyncExecuter<Issue.SubmitResponse>(evaluationApiUrl);
            return evaluationExecuter.ExecutePostJsonTask(evaluationGrade);
        }

        public Task<IRestResponse<Issue.SubmitResponse>> SubmitEvaluationGradeList(List<EvaluationGrade> evaluationGrade, string accessToken)
        {
            // Same as SubmitEvaluationGrade, but the whole list is posted as one JSON body to
            // /evaluationgrade/list.
            var evaluationApiUrl = ApplicationParameter.EvaluationServiceSApi + "/evaluationgrade/list?token=" + accessToken;
            var evaluationExecuter = new RestAsyncExecuter<Issue.SubmitResponse>(evaluationApiUrl);
            return evaluationExecuter.ExecutePostJsonTask(evaluationGrade);

        }

        #region 周边服务评级相关
        /// <summary>
        /// 统计评级数量（星级1-星级5）
        /// </summary>
        /// <param name="categoryId"></param>
        /// <param name="knowledgeBaseId"></param>
        /// <param name="gradeValue"></param>
        /// <returns></returns>
        public Task<IRestResponse<Issue.SubmitResponse>> EvaluationGradeCount(string categoryId, string knowledgeBaseId, string gradeValue, string accessToken)
        {
            // All four values are strings appended in this fixed order, and knowledgeBaseId is
            // sent under the key objectId.
            var apiUrlSB = new StringBuilder(ApplicationParameter.EvaluationServiceSApi);
            apiUrlSB.Append("/evaluationgrade/categoryCount");
            apiUrlSB.Append("?token=" + accessToken);
            apiUrlSB.Append("&categoryId=" + categoryId);
            apiUrlSB.Append("&objectId=" + knowledgeBaseId);
            apiUrlSB.Append("&gradeValue=" + gradeValue);
            var executor = new RestAsyncExecuter<Issue.SubmitResponse>(apiUrlSB.ToString(), false, false, true, LOG_NAME, true);
            return executor.ExecuteGetTask();
        }

        /// <summary>
        /// 统计评级
        /// </summary>
        /// <param name="categoryId"></param>
        /// <param name="knowledgeBaseId"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public Task<IRestResponse<Issue.SubmitResponse>> EvaluationGradeValue(string categoryId, string knowledgeBaseId, string userId, string accessToken)
        {
            // Differs from EvaluationGradeCount only in the path categoryGradeValue and in sending
            // userId where that method sends gradeValue.
            var apiUrlSB = new StringBuilder(ApplicationParameter.EvaluationServiceSApi);
            apiUrlSB.Append("/evaluationgrade/categoryGradeValue");
            apiUrlSB.Append("?token=" + accessToken);
            apiUrlSB.Append("&categoryId=" + categoryId);
            apiUrlSB.Append("&objectId=" + knowledgeBaseId);
            apiUrlSB.Append("&userId=" + userId);
            var executor = new RestAsyncExecuter<Issue.SubmitResponse>(apiUrlSB.ToString(), false, false, true, LOG_NAME, true);
            return executor.ExecuteGetTask();
        }
        #endregion

        /// <summary>
        /// 获取满意度评价链接基本信息
        /// </summary>
        /// <param name="crmid"></param>
        /// <param name="serviceCode"></param>
        /// <param name="userId"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public Task<IRestResponse<SatisfyEvaluateLinkInfoResponse>> GetEvaluationLinkInfo(string crmid, string serviceCode, string userId, string accessToken)
        {
            // crmid is sent under the key crmId. The response is read as a
            // SatisfyEvaluateLinkInfoResponse, whose SatisfyEvaluateData carries isEvaluated.
            var apiUrlSB = new StringBuilder(ApplicationParameter.EvaluationServiceSApi);
            apiUrlSB.Append("/evaluation/getEvaluationLinkInfo");
            apiUrlSB.Append("?token=" + accessToken);
            apiUrlSB.Append("&crmId=" + crmid);
            apiUrlSB.Append("&serviceCode=" + serviceCode);
            apiUrlSB.Append("&userId=" + userId);
            var executor = new RestAsyncExecuter<SatisfyEvaluateLinkInfoResponse>(apiUrlSB.ToString(), false, false, true, LOG_NAME, true);
            return executor.ExecuteGetTask();
        }

        /// <summary>
        /// 获取调查问卷列表接口
        /// </summary>
        /// <param name="serviceRegion"></param>
        /// <param name="productCode"></param>
        /// <param name="accessToken"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public Task<IRestResponse<ResponseBaseV2<IList<VoteInfo>>>> VoteInfo(string serviceRegion, string productCode, string accessToken, string status = "effective")
        {
            // status defaults to effective when the caller omits it. An explicit null is still
            // appended and gives status= with no value, because concatenating a null string adds
            // nothing.
            var apiUrlSB = new StringBuilder(ApplicationParameter.EvaluationServiceSApi);
            apiUrlSB.Append("/api/vote/info");
            apiUrlSB.Append("?token=" + accessToken);
            apiUrlSB.Append("&serviceRegion=" + serviceRegion);
            apiUrlSB.Append("&productCode=" + productCode);
            apiUrlSB.Append("&status=" + status);
            var executor = new RestAsyncExecuter<ResponseBaseV2<IList<VoteInfo>>>(apiUrlSB.ToString(), false, false, true, LOG_NAME, true);

            return executor.ExecuteGetTask();
        }

        /// <summary>
        /// 获取调查测试详情接口
        /// </summary>
        /// <param name="serviceRegion"></param>
        /// <param name="productCode"></param>
        /// <param name="voteId"></param>
        /// <param name="userId"></param>
        /// <param name="accessToken"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public Task<IRestResponse<ResponseBaseV2<IList<VoteInfo>>>> VoteDetailInfo(string serviceRegion, string productCode, string voteId, string userId, string accessToken, string status = "effective")
        {
            // Adds voteId and userId after the same four values as VoteInfo, and reads the same
            // response type, a list of VoteInfo.
            var apiUrlSB = new StringBuilder(ApplicationParameter.EvaluationServiceSApi);
            apiUrlSB.Append("/api/vote/detail");
            apiUrlSB.Append("?token=" + accessToken);
            apiUrlSB.Append("&serviceRegion=" + serviceRegion);
            apiUrlSB.Append("&productCode=" + productCode);
            apiUrlSB.Append("&status=" + status);
            apiUrlSB.Append("&voteId=" + voteId);
            apiUrlSB.Append("&userId=" + userId);
            var executor = new RestAsyncExecuter<ResponseBaseV2<IList<VoteInfo>>>(apiUrlSB.ToString(), false, false, true, LOG_NAME, true);

            return executor.ExecuteGetTask();
        }
    }

    /// <summary>
    /// Body type for PostComment. It has no access modifier, so it is internal to its assembly, and
    /// its two properties only wrap private fields.
    /// </summary>
    class CommentRequest
    {
        private string commentContent;
        private string parentId;

        public string CommentContent
        {
            get
            {
                return commentContent;
            }

            set
            {
                commentContent = value;
            }
        }

        public string ParentId
        {
            get
            {
                return parentId;
            }

            set
            {
                parentId = value;
            }
        }
    }
}
