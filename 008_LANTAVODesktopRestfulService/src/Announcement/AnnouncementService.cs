/*
 * Builds and dispatches the announcement, advertising and related HTTP calls for the desktop
 * client. Each method reads a base address from ApplicationParameter at call time: mostly
 * AnnouncementServiceApi, ImConsumeServiceApi for the first three list, count and acknowledgement
 * calls, and UserServiceSApi for the profile update. It appends a path, attaches parameters either
 * by writing them into the URL with a StringBuilder or by collecting them in a dictionary, and
 * hands them to a new RestAsyncExecuter. The returned task goes straight back unawaited, so
 * callers see completion and failures. The class keeps no instance state, so calls need no
 * particular order.
 */
using RestSharp;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService.Announcement;
using LANTAVO.Desktop.RestfulService.Announcement.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService.Announcement
{
    public class AnnouncementService : IAnnouncementService
    {
        /// <summary>
        /// Passed as the fifth argument to each six-argument RestAsyncExecuter constructed here;
        /// the executers built from the URL alone do not receive it.
        /// </summary>
        const string LOG_NAME = "AnnouncementService";
        /// <summary>
        /// 获取公告列表信息
        /// </summary>
        /// <param name="accessToken">用户Token</param>
        /// <returns></returns>
        public Task<IRestResponse<AnnListResponse>> GetAllAnnouncementMsg(string accessToken, string userId, string productCode)
        {
            // GetAllAnnouncementMsg and GetUnReceiveAnnouncementMsg differ only in path: both send
            // accessToken, userId and productCode as dictionary entries through
            // ExecuteGetQueryParamTask and expect an AnnListResponse.
            var url = LANTAVO.Common.ApplicationParameter.ImConsumeServiceApi + "/api/announcement/getAnnouncementList";

            var nameValues = new Dictionary<string, string>();
            nameValues.Add("accessToken", accessToken);
            nameValues.Add("userId", userId);
            nameValues.Add("productCode", productCode);
            var restAsyncExecuter = new RestAsyncExecuter<AnnListResponse>(url);
            return restAsyncExecuter.ExecuteGetQueryParamTask(nameValues);
        }

        public Task<IRestResponse<AnnListResponse>> GetUnReceiveAnnouncementMsg(string accessToken, string userId, string productCode)
        {
            var url = LANTAVO.Common.ApplicationParameter.ImConsumeServiceApi + "/api/announcement/getUnReceive";

            var nameValues = new Dictionary<string, string>();
            nameValues.Add("accessToken", accessToken);
            nameValues.Add("userId", userId);
            nameValues.Add("productCode", productCode);
            var restAsyncExecuter = new RestAsyncExecuter<AnnListResponse>(url);
            return restAsyncExecuter.ExecuteGetQueryParamTask(nameValues);
        }

        public Task<IRestResponse> SetsetLastestAck(string accessToken, string userId, string annId)
        {
            var url = LANTAVO.Common.ApplicationParameter.ImConsumeServiceApi + "/api/announcement/setLastestAck";

            var nameValues = new Dictionary<string, string>();
            nameValues.Add("accessToken", accessToken);
            nameValues.Add("userId", userId);
            // The announcement id travels under the key lastestAnnId rather than annId.
            nameValues.Add("lastestAnnId", annId);
            // The non-generic executer yields a plain IRestResponse with no deserialized body,
            // which is why this method's return type has no type argument.
            var restAsyncExecuter = new RestAsyncExecuter(url);
            return restAsyncExecuter.ExecutePostQueryParamTask(nameValues);
        }

        public Task<IRestResponse<AnnouncementCountGetResponse>> GetAnnouncementCount(string accessToken, string userId, string productCode)
        {
            // Unlike its neighbours, this call writes userId and productCode straight into the URL
            // and uses ExecuteGetTask; userId u1 and productCode p1 give
            // .../getannouncementCount?userId=u1&productCode=p1.
            var url = LANTAVO.Common.ApplicationParameter.ImConsumeServiceApi + "/api/announcement/getannouncementCount?userId=" + userId + "&productCode=" + productCode;
            var restAsyncExecuter = new RestAsyncExecuter<AnnouncementCountGetResponse>(url);
            return restAsyncExecuter.ExecuteGetTask();
        }

        public Task<IRestResponse<SimpleResponse>> UpdateUserBaseInfo(string accessToken, string userId, string nickName, string phone, string email, string language, string jobCompetency, string jobCompetencyOfInterest, string cellPhoneTw = null)
        {
            // Although it sits among the announcement calls, the profile update posts to the user
            // service base address, not to an announcement endpoint.
            var url = LANTAVO.Common.ApplicationParameter.UserServiceSApi + "/api/UpdateUserBaseInfo";

            var nameValues = new Dictionary<string, string>(5);
            nameValues.Add("accessToken", accessToken);
            nameValues.Add("userId", userId);
            nameValues.Add("nickName", nickName);
            nameValues.Add("phone", phone);
            nameValues.Add("email", email);
            nameValues.Add("language", language);
            nameValues.Add("jobCompetency", jobCompetency
            );
            nameValues.Add("jobCompetencyOfInterest", jobCompetencyOfInterest);
            // phone02 is added only when cellPhoneTw is not null: an empty string is still sent,
            // while null leaves the key out entirely, which is also what the default argument
            // does.
            if (cellPhoneTw != null)
            {
                nameValues.Add("phone02", cellPhoneTw);
            }

            var restAsyncExecuter = new RestAsyncExecuter<SimpleResponse>(url);
            return restAsyncExecuter.ExecutePostQueryParamTask(nameValues);
        }

        /// <summary>
        /// 根据公告Id，获取公告详情
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="annId"></param>
        /// <param name="tag"></param>
        /// <returns>公告详情</returns>
        public Task<IRestResponse<AnnouncementResponse>> GetCurrentAnnouncement(string accessToken, string annId, bool tag = true)
        {
            // Path and query are written in a fixed order. With annId 42, token T and the default
            // tag, the URL ends /api/ann/42?accessToken=T&tag=True, because
            // StringBuilder.Append(bool) writes True or False.
            var urlSb = new System.Text.StringBuilder( LANTAVO.Common.ApplicationParameter.AnnouncementServiceApi );
            urlSb.Append( @"/api/ann/" ); urlSb.Append( annId );
            urlSb.Append( @"?accessToken=" ); urlSb.Append( accessToken );
            urlSb.Append( @"&tag=" ); urlSb.Append( tag );
            var restAsyncExecuter = new RestAsyncExecuter<AnnouncementResponse>(urlSb.ToString(), false, false, true, LOG_NAME, true);
            
            return restAsyncExecuter.ExecuteGetTask();
        }

        /// <summary>
        /// 根据公告Id,用户账号服务代码，获取点击公告内容标识
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="annId"></param>
        /// <param name="userId"></param>
        /// <param name="serviceCode"></param>
        /// <returns>符合公告点击标签页的总数</returns>
        public Task<IRestResponse<ResponseBase>> GetTagIsHit(string accessToken, string annId, string userId, string serviceCode)
        {
            var urlSb = new System.Text.StringBuilder( LANTAVO.Common.ApplicationParameter.AnnouncementServiceApi );
            // The id sits in the path before /tag, and userId is sent under the name authUserId;
            // annId 42, userId u1 and serviceCode s1 give
            // /api/ann/42/tag?accessToken=T&authUserId=u1&serviceCode=s1, and the reply is read as
            // a bare ResponseBase.
            urlSb.Append( @"/api/ann/" ); urlSb.Append( annId ); urlSb.Append( @"/tag" );
            urlSb.Append( @"?accessToken=" ); urlSb.Append( accessToken );
            urlSb.Append( @"&authUserId=" ); urlSb.Append( userId );
            urlSb.Append( @"&serviceCode=" ); urlSb.Append( serviceCode );
            var restAsyncExecuter = new RestAsyncExecuter<ResponseBase>(urlSb.ToString(), false, false, true, LOG_NAME, true);

            return restAsyncExecuter.ExecuteGetTask();
        }
        /// <summary>
        /// 根据公告Id，讯息类型，设备Id，保存讯息已提醒记录
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="annId"></param>
        /// <param name="annMessageType"></param>
        /// <param name="userId"></param>
        /// <param name="deviceId"></param>
        /// <returns>"保存成功"</returns>
        public Task<IRestResponse<SimpleResponse>> SetAnnouncementRemind(string accessToken, string annId, AnnMessageType annMessageType, string userId,string deviceId)
        {
            var urlSb = new System.Text.StringBuilder( LANTAVO.Common.ApplicationParameter.AnnouncementServiceApi);
            // Only the announcement id goes into the path, as /api/ann/{annId}/remind; userId, the
            // message type text, deviceId and accessToken travel as dictionary entries to
            // ExecutePostQueryParamTask.
            urlSb.Append( @"/api/ann/"); urlSb.Append( annId); urlSb.Append( @"/remind" );

            var nameValues = new Dictionary<string, string>();
            nameValues.Add( "userId", userId);
            nameValues.Add( "annMessageType", annMessageType.ToString() );
            nameValues.Add("deviceId", deviceId);
            nameValues.Add( "accessToken", accessToken );
            var restAsyncExecuter = new RestAsyncExecuter<SimpleResponse>(urlSb.ToString(), false, false, true, LOG_NAME, true);
            return restAsyncExecuter.ExecutePostQueryParamTask( nameValues );
        }

        public Task<IRestResponse<SimpleResponse>> SetAnnouncementRead(string annId, AnnMessageType annMessageType, UserSession userSession)
        {
            var urlSb = new System.Text.StringBuilder(LANTAVO.Common.ApplicationParameter.AnnouncementServiceApi);
            urlSb.Append(@"/api/ann/"); urlSb.Append(annId); urlSb.Append(@"/read");
            // Only the message type and the session token go in the query string; the other
            // session details travel in the posted object built below.
            urlSb.Append(@"?annMessageType="); urlSb.Append(annMessageType.ToString());
            // A null userSession throws NullReferenceException here when AccessToken is read,
            // before any executer is created.
            urlSb.Append(@"&accessToken="); urlSb.Append(userSession.AccessToken);
            var restAsyncExecuter = new RestAsyncExecuter<SimpleResponse>(urlSb.ToString(), false, false, true, LOG_NAME, true);
            // The read record is filled from the session. ServiceRegion is replaced by an empty
            // string when null, while the other copied fields pass through as they are, null or
            // not; CustomerCode, CustomerName and Id keep their defaults of null, null and 0.
            var annreadlog = new AnnReadLogResponse()
            {
                AnnId = annId,
                CustomerServiceCode = userSession.ServiceCode,
                UserId =userSession.UserId,
                UserName = userSession.UserName,
                DeviceId = userSession.DeviceId,
                ServiceRegion = userSession.ServiceRegion == null ? string.Empty : userSession.ServiceRegion
            };
            // ExecutePostJsonTask receives the whole AnnReadLogResponse object, so adding a
            // property to that class changes what is sent.
            return restAsyncExecuter.ExecutePostJsonTask(annreadlog);
        }

        /// <summary>
        /// 获取开机公告内容
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="serviceRegion"></param>
        /// <returns></returns>
        public Task<IRestResponse<AnnListGetResponse>> GetStartupAnnList(string deviceId, string serviceRegion)
        {
            var urlSb = new System.Text.StringBuilder( LANTAVO.Common.ApplicationParameter.AnnouncementServiceApi );
            // The startup list is requested with only deviceId and serviceRegion, with no token or
            // user id, and comes back in the unpaged AnnListGetResponse shape.
            urlSb.Append( @"/api/ann/startup" );
            urlSb.Append( @"?deviceId=" ); urlSb.Append( deviceId );
            urlSb.Append( @"&serviceRegion=" ); urlSb.Append( serviceRegion );
            var restAsyncExecuter = new RestAsyncExecuter<AnnListGetResponse>(urlSb.ToString(), false, false, true, LOG_NAME, true);
            
            return restAsyncExecuter.ExecuteGetTask();
        }

        /// <summary>
        ///  获取登入公告内容
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId"></param>
        /// <param name="deviceId"></param>
        /// <param name="productCode"></param>
        /// <param name="serviceRegion"></param>
        /// <param name="serviceCode"></param>
        /// <returns></returns>
        public Task<IRestResponse<AnnListResponse>> GetLoginAnnList(string accessToken, string userId, string deviceId, string productCode, string serviceRegion,string serviceCode)
        {
            var urlSb = new System.Text.StringBuilder( LANTAVO.Common.ApplicationParameter.AnnouncementServiceApi );
            urlSb.Append( @"/api/ann/login" );
            // Values are appended as text, and appending a null string adds nothing, so a null
            // deviceId produces &deviceId= followed directly by &productCode=.
            urlSb.Append( @"?userId=" ); urlSb.Append( userId );
            urlSb.Append( @"&deviceId=" ); urlSb.Append( deviceId );
            urlSb.Append( @"&productCode=" ); urlSb.Append( productCode );
            urlSb.Append( @"&accessToken=" ); urlSb.Append( accessToken );
            urlSb.Append( @"&serviceRegion=" ); urlSb.Append( serviceRegion );
            urlSb.Append( @"&serviceCode=" ); urlSb.Append( serviceCode );
            var restAsyncExecuter = new RestAsyncExecuter<AnnListResponse>(urlSb.ToString(), false, false, true, LOG_NAME, true);
            
            return restAsyncExecuter.ExecuteGetTask();
        }

        /// <summary>
        /// 获取公告列表内容
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId"></param>
        /// <param name="deviceId"></param>
        /// <param name="productCode"></param>
        /// <param name="annMessageType"></param>
        /// <param name="size"></param>
        /// <param name="page"></param>
        /// <param name="serviceRegion"></param>
        /// <param name="serviceCode"></param>
        /// <returns></returns>
        public Task<IRestResponse<AnnListResponse>> GetAnnList(string accessToken, string userId, string deviceId, string productCode, string annMessageType, int size, int page, string serviceRegion, string serviceCode)
        {
            var urlSb = new System.Text.StringBuilder( LANTAVO.Common.ApplicationParameter.AnnouncementServiceApi );
            // annMessageType is a string here and is appended as given, unlike GetAnnCount and
            // SetAnnouncementRemind, which take an AnnMessageType and convert it with ToString.
            urlSb.Append( @"/api/ann/es" );
            urlSb.Append( @"?accessToken=" ); urlSb.Append( accessToken );
            urlSb.Append( @"&userId=" ); urlSb.Append( userId );
            urlSb.Append( @"&deviceId=" ); urlSb.Append( deviceId );
            urlSb.Append( @"&productCode=" ); urlSb.Append( productCode );
            urlSb.Append( @"&annMessageType=" ); urlSb.Append( annMessageType );
            // page is written before size even though the signature lists size first; page 2 and
            // size 20 add &page=2&size=20.
            urlSb.Append( @"&page=" ); urlSb.Append( page.ToString() );
            urlSb.Append( @"&size=" ); urlSb.Append( size.ToString() );
            // serviceRegion and serviceCode go through ToString, so a null in either throws
            // NullReferenceException while the URL is built, whereas a null userId or deviceId
            // just leaves its value empty.
            urlSb.Append( @"&serviceRegion=" ); urlSb.Append( serviceRegion.ToString());
            urlSb.Append( @"&serviceCode=" ); urlSb.Append( serviceCode.ToString() );
            var restAsyncExecuter = new RestAsyncExecuter<AnnListResponse>(urlSb.ToString(), false, false, true, LOG_NAME, true);

            return restAsyncExecuter.ExecuteGetTask();
        }

        /// <summary>
        /// 公告数量获取
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="productCode"></param>
        /// <param name="annMessageType"></param>
        /// <param name="serviceRegion"></param>
        /// <param name="userId"></param>
        /// <param name="serviceCode"></param>
        /// <returns></returns>
        public Task<IRestResponse<SimpleResponse>> GetAnnCount(string accessToken, string productCode, AnnMessageType annMessageType, string serviceRegion, string userId, string serviceCode)
        {
            // The path is built with a chained StringBuilder, and all six values go into a
            // dictionary for ExecuteGetQueryParamTask rather than into the URL.
            var url = new System.Text.StringBuilder(LANTAVO.Common.ApplicationParameter.AnnouncementServiceApi)
                .Append ("/api/ann/escount").ToString();

            var nameValues = new Dictionary<string, string>();
            nameValues.Add( "accessToken", accessToken );
            nameValues.Add( "productCode", productCode );
            nameValues.Add( "annMessageType", annMessageType.ToString() );
            // serviceRegion, userId and serviceCode go through ToString, so a null in any of them
            // throws before the request starts; accessToken and productCode are stored as given.
            nameValues.Add("serviceRegion", serviceRegion.ToString());
            nameValues.Add( "userId", userId.ToString() );
            nameValues.Add("serviceCode", serviceCode.ToString());
            var restAsyncExecuter = new RestAsyncExecuter<SimpleResponse>(url);
            return restAsyncExecuter.ExecuteGetQueryParamTask( nameValues );
        }

        public Task<IRestResponse<AnnListGetResponse>> GetHorseRaceLampAnnList(string accessToken, string userId, string deviceId, string productCode, string serviceRegion, string serviceCode)
        {
            // The loop list sends the same six values as GetLoginAnnList, but as dictionary
            // entries, and maps the result to AnnListGetResponse instead of the paged
            // AnnListResponse.
            var url = LANTAVO.Common.ApplicationParameter.AnnouncementServiceApi + "/api/ann/loop";

            var nameValues = new Dictionary<string, string>();
            nameValues.Add("accessToken", accessToken);
            nameValues.Add("userId", userId);
            nameValues.Add("deviceId", deviceId);
            nameValues.Add("productCode", productCode);
            nameValues.Add("serviceRegion", serviceRegion);
            nameValues.Add("serviceCode", serviceCode);
            var restAsyncExecuter = new RestAsyncExecuter<AnnListGetResponse>(url);
            return restAsyncExecuter.ExecuteGetQueryParamTask(nameValues);
        }

        /// <summary>
        /// 公告未阅读数量获取
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="productCode"></param>
        /// <param name="userId"></param>
        /// <param name="deviceId"></param>
        /// <param name="serviceRegion"></param>
        /// <param name="serviceCode"></param>
        /// <returns></returns>
        public Task<IRestResponse<SimpleResponse>> GetAnnUnReadCount(string accessToken, string productCode, string userId, string deviceId, string serviceRegion, string serviceCode)
        {
            // Compared with GetAnnCount, deviceId takes the place of annMessageType, and no value
            // goes through ToString, so nulls are handed on unchanged rather than throwing here.
            var url = LANTAVO.Common.ApplicationParameter.AnnouncementServiceApi + "/api/ann/unreadcount";

            var nameValues = new Dictionary<string, string>();
            nameValues.Add("accessToken", accessToken);
            nameValues.Add("productCode", productCode);
            nameValues.Add("userId", userId);
            nameValues.Add("deviceId", deviceId);
            nameValues.Add("serviceRegion", serviceRegion);
            nameValues.Add("serviceCode", serviceCode);
            var restAsyncExecuter = new RestAsyncExecuter<SimpleResponse>(url);
            return restAsyncExecuter.ExecuteGetQueryParamTask(nameValues);
        }

        public Task<IRestResponse<SimpleResponse>> GetAnnShowLimitTime()
        {
            var url = LANTAVO.Common.ApplicationParameter.AnnouncementServiceApi + "/api/ann/showlimittime";

            var nameValues = new Dictionary<string, string>();
            // The only parameter is the fixed type value, so no session or user data is sent with
            // this request.
            nameValues.Add("type", "AnnoNotification");
            var restAsyncExecuter = new RestAsyncExecuter<SimpleResponse>(url);
            return restAsyncExecuter.ExecuteGetQueryParamTask(nameValues);
        }

        /// <summary>
        /// 获取免登入视窗广告讯息
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId"></param>
        /// <param name="deviceId"></param>
        /// <param name="productCode"></param>
        /// <param name="serviceRegion"></param>
        /// <returns></returns>
        public Task<IRestResponse<AnnListGetResponse>> GetAdAnnList(string accessToken, string userId, string deviceId, string productCode, string serviceRegion)
        {
            var urlSb = new System.Text.StringBuilder( LANTAVO.Common.ApplicationParameter.AnnouncementServiceApi );
            // The newest-ad lookup writes userId, deviceId, productCode, serviceRegion and
            // accessToken into the URL in that order, and reuses AnnListGetResponse rather than
            // the Ad-based response types used further down.
            urlSb.Append( @"/api/ann/newestad" );
            urlSb.Append( @"?userId=" ); urlSb.Append( userId );
            urlSb.Append( @"&deviceId=" ); urlSb.Append( deviceId );
            urlSb.Append( @"&productCode=" ); urlSb.Append( productCode );
            urlSb.Append( @"&serviceRegion=" ); urlSb.Append( serviceRegion );
            urlSb.Append( @"&accessToken=" ); urlSb.Append( accessToken );
            var restAsyncExecuter = new RestAsyncExecuter<AnnListGetResponse>(urlSb.ToString(), false, false, true, LOG_NAME, true);

            return restAsyncExecuter.ExecuteGetTask();
        }


        #region escloud
        /// <summary>
        /// escloud广告信息获取（启动，登陆）
        /// </summary>
        /// <param name="serviceRegion"></param>
        /// <param name="adLaunchArea"></param>
        /// <param name="accessToken"></param>
        /// <param name="userId"></param>
        /// <param name="serviceCode"></param>
        /// <returns></returns>
        public Task<IRestResponse<AdsPublishedGetResponse>> GetEscloudAds(string serviceRegion, string adLaunchArea, string accessToken, string userId, string serviceCode)
        {
            var urlSb = new System.Text.StringBuilder( LANTAVO.Common.ApplicationParameter.AnnouncementServiceApi );
            // The five values are appended unchanged into the query string. The result is an
            // AdsPublishedGetResponse, whose constructor starts Ads as an empty list.
            urlSb.Append( @"/api/ads/escloud" );
            urlSb.Append( @"?serviceRegion=" ); urlSb.Append( serviceRegion );
            urlSb.Append( @"&adLaunchArea=" ); urlSb.Append( adLaunchArea );
            urlSb.Append( @"&accessToken=" ); urlSb.Append( accessToken );
            urlSb.Append( @"&userId=" ); urlSb.Append( userId );
            urlSb.Append( @"&serviceCode=" ); urlSb.Append( serviceCode );
            var restAsyncExecuter = new RestAsyncExecuter<AdsPublishedGetResponse>(urlSb.ToString(), false, false, true, LOG_NAME, true);

            return restAsyncExecuter.ExecuteGetTask();
        }


        public Task<IRestResponse<SimpleResponse>> ReadAd(string accessToken, AdReadLog adReadLog)
        {
            var urlSb = new System.Text.StringBuilder( LANTAVO.Common.ApplicationParameter.AnnouncementServiceApi );
            urlSb.Append( @"/api/ads/read" );
            // Only the token goes into the URL; the AdReadLog, with ad id, customer service code
            // and user id, is handed whole to ExecutePostJsonTask.
            urlSb.Append( @"?accessToken=" ); urlSb.Append( accessToken );

            var restAsyncExecuter = new RestAsyncExecuter<SimpleResponse>(urlSb.ToString(), false, false, true, LOG_NAME, true);
            return restAsyncExecuter.ExecutePostJsonTask(adReadLog);
        }

        public Task<IRestResponse<AdGetResponse>> GetEscloudAd(long adId)
        {
            // The long id is written in decimal, so adId 15 produces /api/ads/15/detail; no token
            // or query string is attached.
            var url = new System.Text.StringBuilder(LANTAVO.Common.ApplicationParameter.AnnouncementServiceApi)
                .Append("/api/ads/").Append(adId).Append("/detail").ToString();

            var restAsyncExecuter = new RestAsyncExecuter<AdGetResponse>(url, false, false, true, LOG_NAME, true);
            return restAsyncExecuter.ExecuteGetTask();
        }

        public Task<IRestResponse<ImageSettingGetResponse>> GetEscloudImage(string serviceRegion, string imageArea)
        {
            // serviceRegion and imageArea are appended unchanged; region F and area LogonIcon give
            // /api/escloud/image?serviceRegion=F&imageArea=LogonIcon.
            var url = new System.Text.StringBuilder(LANTAVO.Common.ApplicationParameter.AnnouncementServiceApi)
                .Append("/api/escloud/image?serviceRegion=").Append(serviceRegion).Append("&imageArea=").Append(imageArea).ToString();

            var restAsyncExecuter = new RestAsyncExecuter<ImageSettingGetResponse>(url, false, false, true, LOG_NAME, true);
            return restAsyncExecuter.ExecuteGetTask();
        }

        #endregion

    }

}
