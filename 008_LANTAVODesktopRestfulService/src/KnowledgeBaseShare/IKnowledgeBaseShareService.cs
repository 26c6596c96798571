using LANTAVO.Desktop.RestfulService.KnowledgeBase.Model;
using LANTAVO.Desktop.RestfulService.KnowledgeBaseShare.Model;
using System.Threading.Tasks;
using RestSharp;


namespace LANTAVO.Desktop.RestfulService.KnowledgeBaseShare
{
    /// <summary>
    /// Knowledge base sharing. Share records and read logs are keyed by a numeric share id, while
    /// the source id is a string when sharing and a long when building a share url.
    /// </summary>
    public interface IKnowledgeBaseShareService
    {
        /// <summary>
        /// 知识库分享
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        Task<IRestResponse<SharePostResponse>> ShareKnowledgeBase(string accessToken, string userId, string sourceId, string shareSource, string shareWay);

        /// <summary>
        /// 按ID查找数据
        /// </summary>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        Task<IRestResponse<KnowledgeBaseGetResponse>> GetKnowledgeBase(string accessToken, long shareId);

        /// <summary>
        /// 新通过shareId查询知识库
        /// </summary>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        Task<IRestResponse<KnowledgeBaseGetResponse>> GetKnowledgeBaseNew(string accessToken, long shareId);

        /// <summary>
        /// 根据ID保存分享记录
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        Task<IRestResponse> SaveShareReadLog(string accessToken, string userId, long shareId);

        /// <summary>
        /// 分享url
        /// </summary>
        /// <param name="serviceRegion"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        Task<IRestResponse<SharePostResponse>> ShareKnowledgeBaseUrl(string serviceRegion, string userId, long sourceId);
    }
}
