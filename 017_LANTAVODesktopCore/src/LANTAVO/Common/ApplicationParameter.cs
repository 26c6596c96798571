/*
 * Supplies service endpoint addresses as static properties that are recomputed on every read. Most
 * roots are chosen by region: a switch on the session ServiceRegion sends TW, VN, TH and MY to one
 * set of hosts, and CN, blank or unknown values to another. Other properties branch on IsCNArea
 * instead. The URL scheme is picked per host from IsXP, the OS major version or IsDotNet46Later.
 * Service addresses append a fixed path to a root, so a region change shows up on the next read. A
 * separate static ServiceRegion_Switch drives the Switch variants independently of the session.
 */
using System;
using System.IO;
using System.Security;
using System.Windows;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.Core.Aiopskit;

namespace LANTAVO.Common
{
    /// <summary>
    /// 主要使用在ApplicationContext以外的SCP系統參數配置
    /// </summary>
    public class ApplicationParameter
    {
        /// <summary>
        /// Compile-time constants, so their values are copied into any code that references them
        /// when that code is compiled.
        /// </summary>
        public const string sessionkey = "scp_session";
        public const string sessionkey_zentelix = "scp_session_zentelix";

        private const string LOG_NAME = "ApplicationParameter";
        /// <summary>
        /// Cloud Api
        /// </summary>
        public static string EsCloudApi
        {
            get
            {

                // Uses HTTP when the session reports XP and HTTPS otherwise. This root does not
                // depend on the region.
                if (UserSession.Current.IsXP)
                {
                    return "http://es-api.cloud-cn.example/c10kapi";
                }
                else
                {
                    return "https://es-api.cloud-cn.example/c10kapi";
                }
            }
        }

        /// <summary>
        /// 获取当前环境下service的根路径(根据服务区域而异)--V2版本
        /// </summary>
        public static string EsCloudApi_V2
        {
            get
            {
                // The switch on a string matches exactly and is case-sensitive, so tw, null or
                // blank all fall to the default branch and get the CN root. Four codes share the
                // TW root.
                switch (UserSession.Current.ServiceRegion)
                {
                    case "TW":
                    case "VN":
                    case "TH":
                    case "MY":
                        return EsCloudApi_V2_TW;
                    case "CN":
                        return EsCloudApi_V2_CN;
                    default://有时候还没获取到区域返回空字符串
                        return EsCloudApi_V2_CN;
                }
            }
        }

        /// <summary>
        /// 台湾路径--V2版本
        /// </summary>
        public static string EsCloudApi_V2_TW
        {
            get
            {
                // Both the scheme and the host change with the runtime: HTTPS on one host when
                // IsDotNet46Later is true, and HTTP on a different host otherwise.
                if (UserSession.Current.IsDotNet46Later)
                {
                    return "https://es.vendor-tw.example";
                }
                else
                {
                    return "http://es1.vendor-tw.example";
                }

            }
        }

        /// <summary>
        /// 大陆路径--V2版本
        /// </summary>
        public static string EsCloudApi_V2_CN
        {
            get
            {
                // The host is the same either way; only the scheme follows IsDotNet46Later.
                if (UserSession.Current.IsDotNet46Later)
                {
                    return "https://es-api.cloud-cn.example";
                }
                else
                {
                    return "http://es-api.cloud-cn.example";
                }
            }
        }

        /// <summary>
        /// 获取当前环境下es-ygj的根路径(根据服务区域而异)--V2版本
        /// </summary>
        public static string EsYgjZentelixcloud
        {
            get
            {
                // Uses the same region grouping as EsCloudApi_V2, but the TW branch returns a
                // mutable static field rather than a computed property.
                switch (UserSession.Current.ServiceRegion)
                {
                    case "TW":
                    case "VN":
                    case "TH":
                    case "MY":
                        return EsYgjZentelixcloud_TW;
                    case "CN":
                        return EsYgjZentelixcloud_CN;
                    default://有时候还没获取到区域返回空字符串
                        return EsYgjZentelixcloud_CN;
                }
            }
        }

        /// <summary>
        /// A public mutable field, not a property. Assigning it changes what EsYgjZentelixcloud
        /// returns for the four TW-group regions, and its scheme does not follow IsXP the way the
        /// CN variant does.
        /// </summary>
        public static string EsYgjZentelixcloud_TW = "https://es-ygj.cloud-global.example";
        /// <summary>
        /// 大陆路径--V2版本
        /// </summary>
        public static string EsYgjZentelixcloud_CN
        {
            get
            {
                // The CN host keeps HTTPS except when the session reports XP.
                if (UserSession.Current.IsXP)
                {
                    return "http://es-ygj.cloud-cn.example";
                }
                else
                {
                    return "https://es-ygj.cloud-cn.example";
                }
            }
        }

        #region 新整合网关服务的以EsCloudApi_开头！请特别注意~
        #region 新的配置参数

        /// <summary>
        /// Switch 切换时需要使用的 ESCLOUD  这个参数请在SwitchServiceRegion 方法中赋值
        /// </summary>
        public static string ServiceRegion_Switch;


        /// <summary>
        /// 获取当前环境下service的根路径(根据服务区域而异)--V2版本  Switch时使用的，请注意1
        /// </summary>
        public static string EsCloudApi_Switch
        {
            get
            {
                // Reads the static switch field instead of the session region, so it can target
                // another region's root before the session changes. A null value, as before any
                // assignment, gives the CN root.
                switch (ServiceRegion_Switch)//注意这里1
                {
                    case "TW":
                    case "VN":
                    case "TH":
                    case "MY":
                        return EsCloudApi_V2_TW;
                    case "CN":
                        return EsCloudApi_V2_CN;
                    default://有时候还没获取到区域返回空字符串
                        return EsCloudApi_V2_CN;
                }
            }
        }

        /// <summary>
        ///获取当前登录用户的ServiceRegion  Switch时使用的，请注意1
        /// </summary>
        public static string UserServiceSApi_Switch
        {
            get
            {
                // Uses the same path segment as UserServiceSApi but on the switch root. The two
                // differ only when ServiceRegion_Switch falls in a different region group from the
                // session.
                return string.Format("{0}/userservice", EsCloudApi_Switch);//注意这里1
            }
        }

        /// <summary>
        ///  //用户服务
        /// </summary>
        public static string UserServiceSApi
        {
            get
            {
                // This and each of the following service properties append a path segment to
                // EsCloudApi_V2 at read time. For example, with ServiceRegion VN the result is the
                // TW-group root followed by /userservice.
                return string.Format("{0}/userservice", EsCloudApi_V2);
            }
        }

        /// <summary>
        /// //云端文件--老接口
        /// </summary>
        public static string CloudFileServiceApi
        {
            get
            {
                return string.Format("{0}/clouddrive", EsCloudApi_V2);
            }
        }

        /// <summary>
        ///   //销售管家--远程下载--老接口+新接口
        /// </summary>
        public static string SalesServiceApi
        {
            get
            {
                // The segment here is salesorder. SalesServiceApiDown uses salesorderservice, so
                // the two are different endpoints.
                return string.Format("{0}/salesorder", EsCloudApi_V2);
            }
        }
        /// <summary>
        /// 即時通--消息统计
        /// </summary>
        public static string ImConsumeServiceApi
        {
            get
            {
                return string.Format("{0}/imconsume", EsCloudApi_V2);
            }
        }
        /// <summary>
        /// 工作日历
        /// </summary>
        public static string CalendarServiceApi
        {
            get
            {
                return string.Format("{0}/calendarservice", EsCloudApi_V2);
            }
        }

        /// <summary>
        /// 销售管家服务--销售---报价
        /// </summary>
        public static string EsCilentServiceApi
        {
            get
            {
                // Produces exactly the same address as EsclientServiceApi; the two property names
                // differ only in letter case.
                return string.Format("{0}/esclientservice", EsCloudApi_V2);
            }
        }

        /// <summary>
        ///   //获取打补丁服务
        /// </summary>
        public static string EsCloudErpPatchApi
        {
            get
            {
                return string.Format("{0}/erppatch", EsCloudApi_V2);
            }
        }

        /// <summary>
        /// 知识库服务
        /// </summary>
        public static string EsCloudKnowledge
        {
            get
            {
                return string.Format("{0}/knowledge", EsCloudApi_V2);
            }
        }

        /// <summary>
        ///   //其他服务 -- 禅道问题跟踪服务端
        /// </summary>
        public static string EsCloudIssueApi
        {
            get
            {
                return string.Format("{0}/issueservice", EsCloudApi_V2);
            }
        }

        /// <summary>
        ///   //自动化日志服务--原自动化备份服务
        /// </summary>
        public static string LogApi
        {
            get
            {
                return string.Format("{0}/escloudlog", EsCloudApi_V2);
            }
        }

        /// <summary>
        ///   //小程序
        /// </summary>
        public static string TinyAppServiceApi
        {
            get
            {
                // Returns the same toolboxservice address as TinyAppServiceSApi.
                return string.Format("{0}/toolboxservice", EsCloudApi_V2);
            }
        }

        /// <summary>
        ///molboxservice
        /// </summary>
        public static string TinyAppServiceSApi
        {
            get
            {
                return string.Format("{0}/toolboxservice", EsCloudApi_V2);
            }
        }
        public static string EvaluationServiceSApi
        {
            get
            {
                return string.Format("{0}/evaservice", EsCloudApi_V2);
            }
        }
        public static string SalesServiceApiDown
        {
            get
            {
                return string.Format("{0}/salesorderservice", EsCloudApi_V2);
            }
        }

        /// <summary>
        ///   //用户授权里面有外网专属授权
        ///   //远程连接服务
        /// </summary>
        public static string RemoteServiceApi
        {
            get
            {
                // Follows EsCloudApi_V2 like the others, so before the region is known it points
                // at the CN root.
                return string.Format("{0}/remote", EsCloudApi_V2);
            }
        }

        /// <summary>
        ///   //远程连接登陆服务
        /// </summary>
        public static string AuthencationServiceApi
        {
            get
            {
                return string.Format("{0}/authencationservice", EsCloudApi_V2);
            }
        }

        /// <summary>
        ///   //授权码验证服务
        /// </summary>
        public static string AuthServiceApi
        {
            get
            {
                return string.Format("{0}/authservice", EsCloudApi_V2);
            }
        }

        /// <summary>
        ///   //openfireHttp的服务
        /// </summary>
        public static string OpenfireHttp
        {
            get
            {
                return string.Format("{0}/openfireapi", EsCloudApi_V2);
            }
        }

        /// <summary>
        ///   //即时通服务
        /// </summary>
        public static string ChatServiceApi
        {
            get
            {
                return string.Format("{0}/chatservice", EsCloudApi_V2);
            }
        }
        /// <summary>
        /// 公告服务
        /// </summary>
        public static string AnnouncementServiceApi
        {
            get
            {
                return string.Format("{0}/announcementservice", EsCloudApi_V2);
            }
        }

        /// <summary>
        /// 推广服务
        /// </summary>
        public static string PromotionServiceApi
        {
            get
            {
                return string.Format("{0}/promotionservice", EsCloudApi_V2);
            }
        }

        /// <summary>
        /// 销售管家服务--新
        /// </summary>
        public static string EsclientServiceApi
        {
            get
            {
                return string.Format("{0}/esclientservice", EsCloudApi_V2);
            }
        }
        #endregion

        /// <summary>
        /// 微信扫码登录URL
        /// </summary>
        public static string WechatUrl
        {
            get
            {
                // Format template: callers fill {0} with the token seed. The placeholder sits
                // inside the redirect parameter, which is already URL-encoded, so the inserted
                // value should not break that encoding.
                return @"https://open.weixin.qq.com/connect/oauth2/authorize?appid=YOUR_WECHAT_APP_ID&redirect_uri=https%3a%2f%2fescloud.vendor-cn.example%2faliwechat%2fdesktop-login%3ftokenSeed%3d{0}&response_type=code&scope=snsapi_userinfo&state=1#wechat_redirect";
            }
        }
        
        /// <summary>
        /// 机器人客服API
        /// </summary>
        public static string RobotApi
        {
            get
            {
                return @"https://robot.partner-bot.example/api/v1/bot/response";
            }

        }

        /// <summary>
        /// sso url select by Region
        /// </summary>
        public static string ZentelixMarketIamURL
        {
            get
            {
                // The region decides the host and the OS major version decides the scheme: below 6
                // uses HTTP, 6 and above uses HTTPS. That gives four possible results.
                if (UserSession.Current.IsCNArea)
                {
                    if (Environment.OSVersion.Version.Major < 6)
                    {
                        return "http://iam.cloud-cn.example/api/iam/v2/identity/token/grant/access";
                    }
                    else
                    {
                        return "https://iam.cloud-cn.example/api/iam/v2/identity/token/grant/access";
                    }
                }
                else
                {
                    if (Environment.OSVersion.Version.Major < 6)
                    {
                        return "http://iam.cloud-global.example/api/iam/v2/identity/token/grant/access";
                    }
                    else
                    {
                        return "https://iam.cloud-global.example/api/iam/v2/identity/token/grant/access";
                    }
                }
            }
        }

        /// <summary>
        /// ZentelixMarketURL
        /// </summary>
        public static string ZentelixMarketURL
        {
            get
            {
                // Unlike the IAM address, this one always uses HTTPS whatever the OS.
                if (UserSession.Current.IsCNArea)
                {
                    return "https://market.cloud-cn.example";
                }
                else
                {
                    return "https://market.cloud-global.example";
                }
            }
        }

        /// <summary>
        /// ZentelixKnowURL的Token获取路径
        /// </summary>
        public static string DigiKnowTokenURL
        {
            get
            {
                return "https://know-enc.partner-design.example/encrypt";
            }
        }

        /// <summary>
        /// ZentelixKnowURL
        /// </summary>
        public static string ZentelixKnowURL
        {
            get
            {
                // Ends with an empty redirectUrl parameter, so callers append the target address
                // themselves.
                return "https://www.knowledge-portal.example/logincloud?redirectUrl=";
            }
        }

        /// <summary>
        /// ZentelixAskURL
        /// </summary>
        public static string ZentelixAskURL
        {

            get
            {
                // Template with a {0} slot for a token, filled by string.Format at the call site;
                // it uses HTTP in every case.
                return @"http://es-board.cloud-cn.example/?user/login.html?token={0}";
            }
        }

        /// <summary>
        /// 创建文件路径--方便外面调用
        /// </summary>
        public static string ProfilePath = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Zentelix", "SCP");

        /// <summary>
        /// ServiceCloudButler cn url select by ServiceRegion
        /// </summary>
        public static string ServiceCloudButler
        {
            get
            {
                // IsCNArea picks the CN field. Every case where it is false, including regions
                // outside the five known codes, uses the TW field.
                if (UserSession.Current.IsCNArea)
                {
                    return ServiceCloudButler_CN;
                }
                else
                {
                    return ServiceCloudButler_TW;
                }
            }
        }

        /// <summary>
        /// Mutable public fields. Reassigning either one redirects ServiceCloudButler and the
        /// download address built from it.
        /// </summary>
        public static string ServiceCloudButler_TW = "http://es-update.vendor-tw.example/full";
        public static string ServiceCloudButler_CN = "http://es-cai.cloud-cn.example";

        /// <summary>
        /// ServiceCloudButler Download URL
        /// </summary>
        public static string ServiceCloudButlerDownloadURL
        {
            get
            {
                // For example, when IsCNArea is true the result is the CN field value followed by
                // /ServiceCloudButler/ServiceCloudButler.zip.
                return string.Format("{0}/ServiceCloudButler/ServiceCloudButler.zip", ServiceCloudButler);
            }
        }

        /// <summary>
        ///  IT OP
        /// </summary>
        public static string ITOperationURL
        {
            get
            {
                return @"https://itms.cloud-global.example";
            }
        }

        /// <summary>
        /// 自办运维地址
        /// </summary>
        public static string OpsURL
        {
            get {
                // Chooses between two hosts with IsCNArea; both use HTTPS.
                if (UserSession.Current.IsCNArea)
                {
                    return @"https://aieom.cloud-cn.example";
                }
                else { 
                    return @"https://aieom.cloud-global.example";
                }
            }
        }

        /// <summary>
        /// Web服务器地址 
        /// </summary>
        public static string WebSocketURL
        {
            get
            {
                if (UserSession.Current.IsCNArea)
                {
                    // Uses the plain ws scheme in both regions, with no OS or runtime check.
                    return "ws://es-api.cloud-cn.example/websocket";
                }
                else
                {
                    return "ws://es.vendor-tw.example/websocket";
                }
            }
        }

        /// <summary>
        /// 抽奖页面地址
        /// </summary>
        public static string LuckDrawURL
        {
            get
            {
                if (UserSession.Current.IsCNArea)
                {
                    return "http://es-update.cloud-cn.example/luckdraw/index_cn.html";
                }
                else
                {
                    return "http://es-update.vendor-tw.example/luckdraw/index_tw.html";
                }
            }
        }

        /// <summary>
        /// Download Path ofprofile.cs of definition of variable WebExeDownloadURL
        /// </summary>
        public static string WebExeDownloadURL
        {
            get
            {
                // The download addresses here and in ZenTaoIssueExeDownloadURL split only on
                // IsCNArea and use HTTP in both branches.
                if (UserSession.Current.IsCNArea)
                {
                    return "http://es-update.cloud-cn.example/downloadfile/Web.zip";
                }
                else
                {
                    return "http://es-update.vendor-tw.example/downloadfile/Web.zip";
                }
            }
        }

        /// <summary>
        /// Download Path of profile.cs of definition of variable ZenTaoIssueExeDownloadURL  
        /// </summary>
        public static string ZenTaoIssueExeDownloadURL
        {
            get
            {
                if (UserSession.Current.IsCNArea)
                {
                    return "http://es-update.cloud-cn.example/downloadfile/SCP.Desktop.ZenTaoIssue.zip";
                }
                else
                {
                    return "http://es-update.vendor-tw.example/downloadfile/SCP.Desktop.ZenTaoIssue.zip";
                }
            }
        }

        /// <summary>
        /// Download Path of profile.cs of definition of variable EsclientExeDownloadURL  
        /// </summary>
        public static string EsclientExeDownloadURL
        {
            get
            {
                // Returns one fixed location regardless of region, OS or runtime.
                return "http://es-update.vendor-tw.example/EsClient_V2/";
            }
        }



        /// <summary>
        /// profile.cs of definition of variable SCBUpdateURL
        /// </summary>
        public static string SCBUpdateURL
        {
            get
            {
                // The service region takes priority. Only when it is null, empty or whitespace
                // does the machine region decide.
                var region = UserSession.Current.ServiceRegion;
                if (!string.IsNullOrWhiteSpace(region))
                {
                    // Ordinal, case-sensitive comparison: only exactly CN selects the CN location,
                    // so cn and the TW, VN, TH or MY codes all get the other one.
                    if ("CN".Equals(region))
                    {
                        return "http://escai.oss-cn-shanghai.aliyuncs.com/ServiceCloudButler/";
                    }
                    else
                    {
                        return "http://es-update.vendor-tw.example/full/ServiceCloudButler/";
                    }
                }

                // Fallback path: for example, a blank service region on a machine whose region is
                // CN returns the CN location.
                region = UserSession.Current.MachineRegion;
                if ("CN".Equals(region))
                {
                    return "http://escai.oss-cn-shanghai.aliyuncs.com/ServiceCloudButler/";
                }
                else
                {
                    return "http://es-update.vendor-tw.example/full/ServiceCloudButler/";
                }
            }
        }

        /// <summary>
        /// 基于Finereport的浏览版 SCP 地址
        /// </summary>
        public static string WebSCPURL
        {
            get
            {
                // Uses the same four-to-one grouping as EsCloudApi_V2, with blank or unknown
                // regions sent to the CN site.
                switch (UserSession.Current.ServiceRegion)
                {
                    case "TW":
                    case "VN":
                    case "TH":
                    case "MY":
                        return "https://service.cloud-global.example/#";
                    case "CN":
                        return "https://service.cloud-cn.example/#";
                    default:
                        return "https://service.cloud-cn.example/#";
                }
            }
        }

        /// <summary>
        /// Tablet浏览视图
        /// </summary>
        public static string CaldatroViewURL
        {
            // The root ends in #, so the appended /summarydashboard becomes part of the URL
            // fragment rather than the server path.
            get { return string.Format("{0}/summarydashboard", WebSCPURL); }
        }


        /// <summary>
        /// AIOpsV2Api TW and CN URL select by ServiceRegion
        /// </summary>
        public static string EsCloudV2Api
        {
            get
            {
                switch (UserSession.Current.ServiceRegion)
                {
                    case "TW":
                    case "VN":
                    case "TH":
                    case "MY":
                        return EsCloudV2Api_TW;
                    case "CN":
                        return EsCloudV2Api_CN;
                    default://有时候还没获取到区域返回空字符串
                        return EsCloudV2Api_CN;
                }
            }
        }

        /// <summary>
        /// AIOpsV2Api TW URL
        /// </summary>
        public static string EsCloudV2Api_TW
        {
            get
            {
                // The scheme follows IsXP here, whereas the V2 roots follow IsDotNet46Later.
                if (UserSession.Current.IsXP)
                {
                    return "http://aiops.cloud-global.example";
                }
                else
                {
                    return "https://aiops.cloud-global.example";
                }
            }
        }

        /// <summary>
        /// AIOpsV2Api CN URL
        /// </summary>
        public static string EsCloudV2Api_CN
        {
            get
            {
                if (UserSession.Current.IsXP)
                {
                    return "http://aiops.cloud-cn.example";
                }
                else
                {
                    return "https://aiops.cloud-cn.example";
                }
            }
        }

        /// <summary>
        /// 创新猿猴Gateway 地址 
        /// </summary>
        public static string EsCloudV2ApiGateway
        {
            // UserV2Url, AioUserUrl, AioItmsUrl and UserV2 all append to this gateway, so each one
            // tracks ServiceRegion and IsXP through EsCloudV2Api.
            get { return string.Format("{0}/aiogateway", EsCloudV2Api); }
        }

        /// <summary>
        /// 用户服务V2版本
        /// </summary>
        public static string UserV2Url
        {
            get { return string.Format("{0}/userv2", EsCloudV2ApiGateway); }
        }

        /// <summary>
        /// AIO 用户服务
        /// </summary>
        public static string AioUserUrl
        {
            get { return string.Format("{0}/aiouser", EsCloudV2ApiGateway); }
        }

        /// <summary>
        /// AIO IT服务
        /// </summary>
        public static string AioItmsUrl
        {
            get { return string.Format("{0}/aioitms", EsCloudV2ApiGateway); }
        }

        /// <summary>
        /// 创新线用户服务
        /// </summary>
        public static string UserV2
        {
            // Returns the same address as UserV2Url.
            get { return string.Format("{0}/userv2", EsCloudV2ApiGateway); }
        }

        /// <summary>
        /// 运维套件地址
        /// </summary>
        public static string AiopskitUrl
        {
            get
            {
                string port;
                // The out value is appended straight after the host, so it must carry its own
                // leading colon. When the lookup fails, the literal :7513 is used instead.
                if (!AiopskitHelper.TryGetLocalAiopskitPort(out port))
                    port = ":7513";
                return "http://localhost" + port;
            }
        }

        /// <summary>
        /// 申请免费体验环境的页面地址
        /// </summary>
        public static string AiopsTrialApplyUrl
        {
            get
            {
                if (UserSession.Current.IsCNArea)
                {
                    return "https://aieom.cloud-cn.example/#/publicity";
                }
                else
                {
                    return "https://aieom.cloud-global.example/#/publicity";
                }
            }
        }

        /// <summary>
        /// 运维记录地址
        /// </summary>
        public static string OperateRecordURL
        {
            get
            {
                if (UserSession.Current.IsCNArea)
                {
                    // Both regions use an explicit port in the URL; IsCNArea chooses the host.
                    return @"http://ddp-flume.cloud-cn.example:14010/";
                }
                else
                {
                    return @"http://ddp-flume.cloud-global.example:14010/";
                }
            }
        }

        #endregion

    }
}
