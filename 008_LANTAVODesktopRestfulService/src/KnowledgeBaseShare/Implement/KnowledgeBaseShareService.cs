/*
 * Wraps the knowledge-cloud share endpoints under ApplicationParameter.EsCloudKnowledge. It can
 * create a share for a source item, fetch a shared item by share id on either of two routes, and
 * record that a share was read. Each method builds a new RestAsyncExecuter for one URL and returns
 * its task without awaiting it. The caller awaits that task and inspects the response, and no
 * state is kept between calls.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using LANTAVO.Common;
using LANTAVO.Desktop.RestfulService.KnowledgeBase.Model;
using LANTAVO.Desktop.RestfulService.KnowledgeBaseShare.Model;
using RestSharp;
using LANTAVO.Desktop.WPF.Utility;
using SCP.Encryption;

namespace LANTAVO.Desktop.RestfulService.KnowledgeBaseShare.Implement
{
    /// <summary>
    /// 知识库分享服务
    /// </summary>
    public class KnowledgeBaseShareService : IKnowledgeBaseShareService
    {
        public Task<IRestResponse<SharePostResponse>> ShareKnowledgeBase(string accessToken, string userId, string sourceId,
            string shareSource, string shareWay)
        {
            // The five arguments are concatenated into the query string exactly as passed, and the
            // POST sends no other parameters or body.
            var exec = new RestAsyncExecuter<SharePostResponse>(ApplicationParameter.EsCloudKnowledge + "/api/share?accessToken=" + accessToken +
                                                      "&userId=" + userId +
                                                      "&sourceId=" + sourceId +
                                                      "&shareSource=" + shareSource +
                                                      "&shareWay=" + shareWay);
            return exec.ExecutePostTask();
        }
        /// <summary>
        /// shareId goes into the URL path, while the access token is passed as a query parameter
        /// through the executer's dictionary.
        /// </summary>
        public Task<IRestResponse<KnowledgeBaseGetResponse>> GetKnowledgeBase(string accessToken, long shareId)
        {
            var exec =
                new RestAsyncExecuter<KnowledgeBaseGetResponse>(ApplicationParameter.EsCloudKnowledge + "/api/share/" + shareId);

            var querys = new Dictionary<string, string> {{"accessToken", accessToken}};
            return exec.ExecuteGetQueryParamTask(querys);
        }

        /// <summary>
        /// Same request shape as GetKnowledgeBase, but on the /share/new/ route, and the response
        /// is deserialized into the same KnowledgeBaseGetResponse type.
        /// </summary>
        public Task<IRestResponse<KnowledgeBaseGetResponse>> GetKnowledgeBaseNew(string accessToken, long shareId)
        {
            var exec =
                new RestAsyncExecuter<KnowledgeBaseGetResponse>(ApplicationParameter.EsCloudKnowledge + "/api/share/new/" +shareId);

            var querys = new Dictionary<string, string> { { "accessToken", accessToken } };
            return exec.ExecuteGetQueryParamTask(querys);
        }

        public Task<IRestResponse>  SaveShareReadLog(string accessToken, string userId, long shareId)
        {
            // Records a read of the share: shareId is in the path, and the token and reader id are
            // sent as query parameters on a POST.
            var exec = new RestAsyncExecuter(ApplicationParameter.EsCloudKnowledge + "/api/share/"+ shareId + "/read");
            var parameter = new Dictionary<string, string> { { "accessToken", accessToken }, { "userId",userId} };
            return exec.ExecutePostQueryParamTask(parameter);
        }

        public Task<IRestResponse<SharePostResponse>> ShareKnowledgeBaseUrl(string serviceRegion, string userId, long sourceId)
        {
            // Unlike ShareKnowledgeBase, this sends a JSON body, with the platform tag fixed in
            // the query string. Only dataSource, sourceId and userId carry caller values; every
            // other field is sent as 0 or an empty address.
            var exec = new RestAsyncExecuter<SharePostResponse>(ApplicationParameter.EsCloudKnowledge + "/api/share/new?platform=SCB_DT");
            var parameter = new Dictionary<string, object>();
            parameter.Add("dataSource", serviceRegion);
            parameter.Add("operation", 0);
            parameter.Add("operatorTime", 0);
            parameter.Add("shareId", 0);
            parameter.Add("shareSource", 0);
            parameter.Add("shareWay", 0);
            parameter.Add("sourceId", sourceId);
            parameter.Add("userId", userId);
            parameter.Add("address", "");

            return exec.ExecutePostJsonTask(parameter);
        }
    }
}
