/*
 * Declares asynchronous calls that return RestSharp responses. The first six take an int
 * categoryId and a string objectId, and the Post methods return an untyped response, so callers
 * read only the status and raw content.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using RestSharp;
using LANTAVO.Desktop.RestfulService.Evaluation.Model;

namespace LANTAVO.Desktop.RestfulService.Evaluation
{
    public interface IEvaluationService
    {
        Task<IRestResponse<EvaluationSummary>> GetEvaluationSummary(string accessToken, string userId, int categoryId, string objectId);

        Task<IRestResponse<EvaluationPrivateStatus>> GetPrivateStatus(string accessToken, string userId, int categoryId, string objectId);

        Task<IRestResponse> PostUpvote(string accessToken, string userId, int categoryId, string objectId);

        Task<IRestResponse> PostGrade(string accessToken, string userId, int categoryId, string objectId, double grade);

        /// <summary>
        /// The argument order differs from its neighbours: commentContent and parentId come between
        /// userId and categoryId.
        /// </summary>
        Task<IRestResponse> PostComment(string accessToken, string userId, string commentContent, string parentId, int categoryId, string objectId);

        Task<IRestResponse<List<EvaluationComment2>>> GetAllComments(string accessToken, string userId, int categoryId, string objectId);

        /// <summary>
        /// Takes the category and object first and userId last, the reverse of the methods above.
        /// </summary>
        Task<IRestResponse<EvaluationGradeGetResponse>> GetEvaluationGrade(string accessToken, int evaluation_category, string evaluation_object, string userId);
        Task<IRestResponse<Issue.SubmitResponse>> SubmitEvaluationGrade(EvaluationGrade evaluationGrade, string accessToken);
        /// <summary>
        /// Takes a list of EvaluationGrade but still yields a single SubmitResponse.
        /// </summary>
        Task<IRestResponse<Issue.SubmitResponse>> SubmitEvaluationGradeList(List<EvaluationGrade> evaluationGrade, string accessToken);
        /// <summary>
        /// Here categoryId is a string, unlike the int categoryId in the methods above.
        /// </summary>
        Task<IRestResponse<Issue.SubmitResponse>> EvaluationGradeCount(string categoryId, string knowledgeBaseId, string gradeValue, string accessToken);
        Task<IRestResponse<Issue.SubmitResponse>> EvaluationGradeValue(string categoryId, string knowledgeBaseId, string userId, string accessToken);

        Task<IRestResponse<SatisfyEvaluateLinkInfoResponse>> GetEvaluationLinkInfo(string crmid, string serviceCode,string userId, string accessToken);

        Task<IRestResponse<ResponseBaseV2<IList<VoteInfo>>>> VoteInfo(string serviceRegion, string productCode, string accessToken, string status);

        /// <summary>
        /// Adds voteId and userId to VoteInfo's arguments and returns the same wrapped list type.
        /// </summary>
        Task<IRestResponse<ResponseBaseV2<IList<VoteInfo>>>> VoteDetailInfo(string serviceRegion, string productCode, string voteId, string userId, string accessToken, string status);
    }
}
