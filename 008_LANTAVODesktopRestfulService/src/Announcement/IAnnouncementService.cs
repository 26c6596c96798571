using RestSharp;
using LANTAVO.Desktop.RestfulService.Announcement.Model;
using LANTAVO.Desktop.Core.Session;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService.Announcement
{
    /// <summary>
    /// Some calls take the enum AnnMessageType while GetAnnList takes it as a string.
    /// GetStartupAnnList, GetAnnShowLimitTime and GetEscloudAd take no token. Argument order
    /// varies, with token first in most calls but not all.
    /// </summary>
    public interface IAnnouncementService
    {
        /// <summary>
        /// 获取全部用户消息通知（包含已读未读消息）
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        Task<IRestResponse<AnnListResponse>> GetAllAnnouncementMsg(string accessToken, string userId, string productCode);


        /// <summary>
        /// 获取未读的消息通知
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        Task<IRestResponse<AnnListResponse>> GetUnReceiveAnnouncementMsg(string accessToken, string userId, string productCode);

        /// <summary>
        /// 设置最近查看的公告
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId"></param>
        /// <param name="annId"></param>
        /// <returns></returns>
        Task<IRestResponse> SetsetLastestAck(string accessToken, string userId, string annId);

        /// <summary>
        /// 获取消息通知中轮询需要展示的消息结果
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        Task<IRestResponse<AnnouncementCountGetResponse>> GetAnnouncementCount(string accessToken, string userId, string productCode);

        /// <summary>
        /// 更新用户信息
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId"></param>
        /// <param name="nickName"></param>
        /// <returns></returns>
        Task<IRestResponse<SimpleResponse>> UpdateUserBaseInfo(string accessToken, string userId, string nickName, string phone, string email, string language, string jobCompetency, string jobCompetencyOfInterest, string cellPhoneTw = null);

        /// <summary>
        /// tag defaults to true when omitted.
        /// </summary>
        Task<IRestResponse<AnnouncementResponse>> GetCurrentAnnouncement(string accessToken, string annId, bool tag = true);

        /// <summary>
        /// 通过公告中的客户标签及用户所属客户，返回其是否命中
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="annId">公告编号</param>
        /// <param name="userId">用户编号</param>
        /// <param name="serviceCode">服务编号</param>
        /// <returns></returns>
        Task<IRestResponse<ResponseBase>> GetTagIsHit(string accessToken, string annId, string userId, string serviceCode);

        /// <summary>
        /// Takes the whole UserSession instead of separate token and user id, unlike
        /// SetAnnouncementRemind.
        /// </summary>
        Task<IRestResponse<SimpleResponse>> SetAnnouncementRead(string annId, AnnMessageType annMessageType, UserSession userSession);

        /// <summary>
        ///  设置公告消息已提示
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="annId"></param>
        /// <param name="annMessageType"></param>
        /// <param name="userId"></param>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        Task<IRestResponse<SimpleResponse>> SetAnnouncementRemind(string accessToken, string annId, AnnMessageType annMessageType, string userId, string deviceId);

        /// <summary>
        /// 获取ESCloud启动页公告列表数据
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="serviceRegion"></param>
        /// <returns></returns>
        Task<IRestResponse<AnnListGetResponse>> GetStartupAnnList(string deviceId, string serviceRegion);

        /// <summary>
        /// 获取ESCloud登录通知页公告列表数据
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId"></param>
        /// <param name="deviceId"></param>
        /// <param name="productCode"></param>
        /// <param name="serviceRegion"></param>
        /// <returns></returns>
        Task<IRestResponse<AnnListResponse>> GetLoginAnnList(string accessToken, string userId, string deviceId,
            string productCode, string serviceRegion, string serviceCode);

        /// <summary>
        /// 获取公告消息通知列表
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId"></param>
        /// <param name="deviceId"></param>
        /// <param name="productCode"></param>
        /// <param name="annMessageType"></param>
        /// <param name="size"></param>
        /// <param name="page"></param>
        /// <returns></returns>
        Task<IRestResponse<AnnListResponse>> GetAnnList(string accessToken, string userId, string deviceId, string productCode
            , string annMessageType, int size, int page, string serviceRegion, string serviceCode);

        /// <summary>
        /// 获取公告消息数量
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="productCode"></param>
        /// <param name="annMessageType"></param>
        /// <param name="serviceRegion"></param>
        /// <returns></returns>
        Task<IRestResponse<SimpleResponse>> GetAnnCount(string accessToken, string productCode, AnnMessageType annMessageType, string serviceRegion, string userId, string serviceCode);

        /// <summary>
        /// 获取ESCloud消息通知页面顶部跑马灯公告列表数据
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId"></param>
        /// <param name="deviceId"></param>
        /// <param name="productCode"></param>
        /// <param name="serviceRegion"></param>
        /// <returns></returns>
        Task<IRestResponse<AnnListGetResponse>> GetHorseRaceLampAnnList(string accessToken, string userId, string deviceId, string productCode,
            string serviceRegion, string serviceCode);

        /// <summary>
        /// 获取未读公告消息数量（请求后台）
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="productCode"></param>
        /// <param name="userId"></param>
        /// <param name="deviceId"></param>
        /// <param name="serviceRegion"></param>
        /// <returns></returns>
        Task<IRestResponse<SimpleResponse>> GetAnnUnReadCount(string accessToken, string productCode,
            string userId, string deviceId, string serviceRegion, string serviceCode);

        /// <summary>
        /// 获取ESCloud公告通知显示多久（包括历史消息页的公告）
        /// </summary>
        /// <returns></returns>
        Task<IRestResponse<SimpleResponse>> GetAnnShowLimitTime();

        /// <summary>
        /// 获取ESCloud广告公告列表数据
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId"></param>
        /// <param name="deviceId"></param>
        /// <param name="productCode"></param>
        /// <param name="serviceRegion"></param>
        /// <returns></returns>
        Task<IRestResponse<AnnListGetResponse>> GetAdAnnList(string accessToken, string userId, string deviceId, string productCode, string serviceRegion);

        /// <summary>
        /// 启动界面广告
        /// </summary>
        /// <param name="serviceRegion"></param>
        /// <param name="adLaunchArea"></param>
        /// <param name="userId"></param>
        /// <param name="serviceCode"></param>
        /// <returns></returns>
        Task<IRestResponse<AdsPublishedGetResponse>> GetEscloudAds(string serviceRegion, string adLaunchArea, string accessToken, string userId, string serviceCode);

        /// <summary>
        /// 广告已读
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="adReadLog"></param>
        /// <returns></returns>
        Task<IRestResponse<SimpleResponse>> ReadAd(string accessToken, AdReadLog adReadLog);

        /// <summary>
        /// 获取上架广告
        /// </summary>
        /// <param name="adId"></param>
        /// <returns></returns>
        Task<IRestResponse<AdGetResponse>> GetEscloudAd(long adId);

        /// <summary>
        /// 获取客户端图片设置
        /// </summary>
        /// <param name="serviceRegion"></param>
        /// <param name="imageArea"></param>
        /// <returns></returns>
        Task<IRestResponse<ImageSettingGetResponse>> GetEscloudImage(string serviceRegion, string imageArea);
    }
}
