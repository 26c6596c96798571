/*
 * Wraps the announcement endpoints of the IM consume service behind IAnnouncementService. Each
 * method builds a new client from ApplicationParameter.ImConsumeServiceApi plus a fixed path, adds
 * accessToken, userId and a third value as query-string parameters, and returns RestSharp's task
 * without awaiting it. Callers await that task and read the data or status from the response. No
 * state is kept between calls, so the methods can be called in any order.
 */
using RestSharp;
using LANTAVO.Desktop.RestfulService.Announcement.Model;
using LANTAVO.Common;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService.Announcement.Implement
{
    public class AnnouncementService : IAnnouncementService
    {
        /// <summary>
        /// 获取全部公告信息
        /// </summary>
        /// <param name="accessToken">用户登录后分配给用户的accessToken</param>
        /// <param name="userId">用户名</param>
        /// <param name="productCode">产品代码(医生客户所使用的产品代码)</param>
        public Task<IRestResponse<AnnListResponse>> GetAllAnnouncementMsg(string accessToken, string userId, string productCode)
        {
            // A new client is built on every call, and the base address is read again each time
            // from ApplicationParameter.ImConsumeServiceApi.
            var client = new RestClient(ApplicationParameter.ImConsumeServiceApi + "/api/announcement/getAnnouncementList");

            var request = new RestRequest(Method.GET);//不能修改
            request.AddQueryParameter("accessToken", accessToken);
            request.AddQueryParameter("userId", userId);
            request.AddQueryParameter("productCode", productCode);

            // ExecuteTaskAsync deserializes the body into AnnListResponse, so the response fields
            // must map onto its property names; the raw content and status stay on the returned
            // IRestResponse.
            return client.ExecuteTaskAsync<AnnListResponse>(request);
        }

        /// <summary>
        /// 当公告已读时需要调用此服务通知服务端.
        /// </summary>
        /// <param name="accessToken">accessToken</param>
        /// <param name="userId">客户端标志</param>
        /// <param name="annId">消息id</param>
        public Task<IRestResponse> SetAnnouncementRead(string accessToken, string userId, string annId)
        {
            var client = new RestClient(ApplicationParameter.ImConsumeServiceApi + "/api/announcement/setRead");

            // Although this is a POST, all three values go in the query string through
            // AddQueryParameter; no request body is added.
            var request = new RestRequest(Method.POST);

            request.AddQueryParameter("accessToken", accessToken);
            request.AddQueryParameter("userId", userId);
            request.AddQueryParameter("annId", annId);

            // ExecutePostTaskAsync sends the request as POST and returns an untyped response, so
            // callers only get the status and raw content.
            return client.ExecutePostTaskAsync(request);
        }

        /// <summary>
        /// 获取全部未收到的公告
        /// </summary>
        /// <param name="accessToken">用户登录后分配给用户的accessToken</param>
        /// <param name="userId">用户名</param>
        /// <param name="productCode">产品代码(医生客户所使用的产品代码)</param>
        /// <returns>返回对象IRestResponse</returns>
        public Task<IRestResponse<AnnListResponse>> GetUnReceiveAnnouncementMsg(string accessToken, string userId, string productCode)
        {
            var client = new RestClient(ApplicationParameter.ImConsumeServiceApi + "/api/announcement/getUnReceive");

            var request = new RestRequest(Method.GET);//不能修改
            request.AddQueryParameter("accessToken", accessToken);
            request.AddQueryParameter("userId", userId);
            request.AddQueryParameter("productCode", productCode);

            // The response has the same shape as the full list, so both results can be handled as
            // AnnListResponse.
            return client.ExecuteTaskAsync<AnnListResponse>(request);

        }

        /// <summary>
        /// 记录当前最新的公告id，向api发送post请求
        /// </summary>
        /// <returns>返回IRestResponse对象</returns>
        public Task<IRestResponse> SetsetLastestAck(string accessToken, string userId, string annId)
        {
            var client = new RestClient(ApplicationParameter.ImConsumeServiceApi + "/api/announcement/setLastestAck");

            var request = new RestRequest(Method.POST);
            request.AddQueryParameter("accessToken", accessToken);
            request.AddQueryParameter("userId", userId);
            // The server takes the id under the name lastestAnnId, not annId as in
            // SetAnnouncementRead.
            request.AddQueryParameter("lastestAnnId", annId);

            return client.ExecutePostTaskAsync(request);

        }

        /// <summary>
        /// 获取所有公告数量，已读数量，未读数量
        /// </summary>
        public Task<IRestResponse<AnnouncementCountGetResponse>> GetAnnouncementCount(string accessToken, string userId, string productCode)
        {
            // Unlike the other methods, userId and productCode are joined straight into the URL
            // text instead of being added with AddQueryParameter, and the call goes through
            // RestAsyncExecuter rather than a RestClient.
            RestAsyncExecuter<AnnouncementCountGetResponse> executer = new RestAsyncExecuter<AnnouncementCountGetResponse>(ApplicationParameter.ImConsumeServiceApi + "/api/announcement/getannouncementCount?userId=" + userId + "&productCode=" + productCode);
            return executer.ExecuteGetTask();
        }
    }
}
