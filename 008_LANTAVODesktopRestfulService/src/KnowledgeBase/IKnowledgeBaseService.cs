using LANTAVO.Desktop.RestfulService.KnowledgeBase.Model;
using System.Threading.Tasks;
using RestSharp;
using System.Collections.Generic;
using LANTAVO.Desktop.RestfulService.MutiServiceCode;

namespace LANTAVO.Desktop.RestfulService.KnowledgeBase
{
    /// <summary>
    /// 知识库远程连接业务接口
    /// </summary>
    public interface IKnowledgeBaseService
    {
        /// <summary>
        /// 获取知识库分类
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId"></param>
        /// <param name="product"></param>
        /// <returns></returns>
        Task<IRestResponse<KnowledgeBaseGetResponse>> GetKnowledgeBaseClassification(
            string accessToken,
            string userId,
            string product);

        /// <summary>
        /// 模糊查询知识库列表
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId"></param>
        /// <param name="product"></param>
        /// <param name="mode"></param>
        /// <param name="page"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        Task<IRestResponse<KnowledgeBaseGetResponse>> GetKnowledgeBaseByText(
            string accessToken,
            string userId,
            string text,
            string product,
            string mode,
            int page,
            int count);

        /// <summary>
        /// 模糊查询知识库列表 20220616 new
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId"></param>
        /// <param name="product"></param>
        /// <param name="mode"></param>
        /// <param name="page"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        Task<IRestResponse<KbsGetResponse>> GetKnowledgeBaseByTextNew(
            string accessToken,
            string userId,
            string text,
            string product,
            string mode,
            int page,
            int count,
            string serviceCode,
            string lang,
            string sid,
            string eid,
            string area,
            string serviceRegion);

        /// <summary>
        /// 模糊查询知识库列表 (新和旧接口共用)
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId"></param>
        /// <param name="text"></param>
        /// <param name="isPrecision"></param>
        /// <param name="product"></param>
        /// <param name="page"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        Task<IRestResponse<KnowledgeBaseGetResponse>> GetKnowledgeBaseByText(
            string accessToken,
            string userId,
            string text,
            bool isPrecision,
            string product,
            string mode,
            int page,
            int count,
            string category,
            string classification);
 

        /// <summary>
        /// 按ID查询知识库信息
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId"></param>
        /// <param name="knowledgeBaseId"></param>
        /// <returns></returns>
        Task<IRestResponse<KnowledgeBaseGetResponse>> GetKnowledgeBaseByID(
            string accessToken,
            string userId,
            string knowledgeBaseId);

        /// <summary>
        /// 按ID查找数据
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        Task<IRestResponse<KnowledgeBaseFileGetResponse>> GetKnowledgeBaseFile(string accessToken, string userId, string id);

        /// <summary>
        /// 知识库相关API
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId"></param>
        /// <param name="product"></param>
        /// <returns></returns>
        Task<IRestResponse<KnowledgeBaseSearchCountGetResponse>> GetKnowledgeBaseCountByText(
            string accessToken,
            string userId,
            string text,
            string product,
            string mode);

        /// <summary>
        /// 获取分词/语义分析
        /// </summary>
        /// <param name="text">文本</param>
        /// <returns></returns>
        Task<IRestResponse<KnowledgeBaseSearchCountGetResponse>> GetSplitWords(string accessToken, string userId, string text);

        /// <summary>
        /// 查询热门知识库
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId"></param>
        /// <param name="product"></param>
        /// <param name="category"></param>
        /// <param name="page"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        Task<IRestResponse<KnowledgeBaseGetResponse>> GetTopKnowledgeBase(
            string accessToken,
            string userId,
            string product,
            string category,
            int page = 0,
            int count = 8);

        /// <summary>
        /// 查询最新知识库
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId"></param>
        /// <param name="product"></param>
        /// <param name="category"></param>
        /// <param name="page"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        Task<IRestResponse<KnowledgeBaseGetResponse>> GetNewKnowledgeBase(
            string accessToken,
            string userId,
            string product,
            string category,
            int page = 0,
            int count = 5);

        /// <summary>
        /// 查询知识库总数量
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId"></param>
        /// <param name="product"></param>
        /// <returns></returns>
        Task<IRestResponse<KnowledgeBaseNumGetResponse>> GetKnowledgeBaseNum(
            string accessToken,
            string userId,
            string product);

        /// <summary>
        /// 查询收藏的知识库列表
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId"></param>
        /// <param name="product"></param>
        /// <param name="page"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        Task<IRestResponse<KnowledgeBaseGetResponse>> GetMyLoveKnowledgeBase(
            string accessToken,
            string userId,
            string product,
            int page,
            int count);

        /// <summary>
        /// 操作收藏的知识库
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId"></param>
        /// <param name="knowledgeBaseId"></param>
        /// <param name="operation"></param>
        /// <returns></returns>
        Task<IRestResponse<KnowledgeBasePutResponse>> SetMyLoveKnowledgeBase(
            string accessToken,
            string userId,
            string knowledgeBaseId,
            string operation);

        /// <summary>
        /// 查询知识库订阅状态
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId"></param>
        /// <param name="knowledgeBaseId"></param>
        /// <returns></returns>
        Task<IRestResponse<KnowledgeBaseGetResponse>> GetKnowledgeBaseSubscribeState(
            string accessToken,
            string userId,
            string knowledgeBaseId);

        /// <summary>
        /// 查询当前分类的知识库
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId"></param>
        /// <param name="product"></param>
        /// <param name="classification"></param>
        /// <param name="page"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        Task<IRestResponse<KnowledgeBaseGetResponse>> GetCurrentClassificationKnowledgeBase(string accessToken,
            string userId,
            string product,
            string classification,
            int page,
            int count);

        /// <summary>
        /// 获取视频知识库列表推荐词
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="product"></param>
        /// <param name="language"></param>
        /// <param name="sid"></param>
        /// <returns></returns>
        Task<IRestResponse<KbSuggestsGetResponse>> GetVideoRecommendKnowledgeBase(
           string accessToken,
           string product,
           string language,
           string sid
       );

        /// <summary>
        /// 获取视频知识库（当前最新）
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="product"></param>
        /// <param name="category"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        Task<IRestResponse<KbsGetResponse>> GetNewVideoKnowledgeBase(
            string accessToken,
            string product,
            string language,
            string sid,
            string category,
            int start = 0,
            int count = 5);

        /// <summary>
        /// 获取知识库中心入口是否显示
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="sid"></param>
        /// <returns></returns>
        Task<IRestResponse<ResponseBase>> GetKcDynamicEntranceShow(string accessToken, string sid);

        /// <summary>
        /// 知识中心元数据查询
        /// </summary>
        /// <param name="content">分词内容</param>
        /// <param name="product">当前flow产品</param>
        /// <returns></returns>
        Task<IRestResponse<ResBase>> GetErpProgram(
            string content,
            string product);

        /// <summary>
        /// 客服单 知识库检索方法 （弃用老检索）
        /// </summary>
        /// <param name="kbSerach"></param>
        /// <returns></returns>
        Task<IRestResponse<KbsGetResponse>> GetIssueSearchKnowlege(
            KbSearch kbSerach);

        /// <summary>
        /// 元数据速记搜索匹配
        /// </summary>
        /// <param name="sid">登录态</param>
        /// <param name="product">产品编号</param>
        /// <returns></returns>
        Task<IRestResponse<AssociativeWordsGetResponse>> GetErpMsgSuggest(string sid, string msg, string lang, string product);

        /// <summary>
        /// 知识中心机器人问答
        /// </summary>
        /// <param name="product"></param>
        /// <param name="lang"></param>
        /// <param name="area"></param>
        /// <param name="type">0:商业化 1：研发自研</param>
        /// <returns></returns>
        Task<IRestResponse<ResBase>> GetKnowledgeCenterRobotChat(
            string content, 
            string product,
            string lang, 
            string area,
            string type
            );

        /// <summary>
        /// 中台机器人问答（复起知识）
        /// </summary>
        /// <param name="content"></param>
        /// <param name="product"></param>
        /// <param name="lang"></param>
        /// <param name="area"></param>
        /// <returns></returns>
        Task<IRestResponse<ResBase>> GetCNKnowledgeCenterRobotChat(
            string content,
            string product,
            string lang,
            string area);

        /// <summary>
        /// 检测当前客户快捷提问功能是否开放
        /// </summary>
        /// <param name="serviceCode"></param>
        /// <param name="productCode"></param>
        /// <param name="applicationCode"></param>
        /// <param name="sid"></param>
        /// <param name="eid"></param>
        /// <param name="serviceRegion"></param>
        /// <returns></returns>
        Task<IRestResponse<ResponseBase>> CheckKnowledgeCenterRobotWhiteList(
            string serviceCode,
            string productCode,
            string applicationCode,
            string sid,
            string eid,
            string serviceRegion);

        /// <summary>
        /// 获取常见问题列表
        /// </summary>
        /// <param name="serviceCode"></param>
        /// <param name="productCode"></param>
        /// <param name="sid"></param>
        /// <param name="eid"></param>
        /// <param name="serviceRegion"></param>
        /// <returns></returns>
        Task<IRestResponse<BaseResponse<List<KnowledgeBase.Model.AwInfo>>>> GetAwList(
            string serviceCode,
            string productCode,
            string sid,
            string eid,
            string serviceRegion);

        /// <summary>
        /// 知识库帮助反馈/次数修正接口
        /// </summary>
        /// <param name="feedbackRequest"></param>
        /// <returns></returns>
        Task<IRestResponse<bool>> FeedbackKnowledgeCenter(FeedbackRequest feedbackRequest);

        /// <summary>
        /// 批量知识id获取知识点详情
        /// </summary>
        /// <param name="lang"></param>
        /// <param name="kbIds"></param>
        /// <returns></returns>
        Task<IRestResponse<KbsGetResponse>> GetKbIdInfo(string lang, string kbIds);

        /// <summary>
        /// 获取知识问题提示
        /// </summary>
        /// <param name="sid">用户会话id</param>
        /// <param name="msg">输入文本</param>
        /// <param name="lang">语言</param>
        /// <param name="product">当前flow所在host下的产品code</param>
        /// <returns></returns>
        Task<IRestResponse<AssociativeWordsGetResponse>> GetKbMsgSuggest(string sid, string msg, string lang, string product);

        /// <summary>
        /// Es问题提示
        /// </summary>
        /// <param name="sid"></param>
        /// <param name="msg"></param>
        /// <param name="lang"></param>
        /// <param name="product"></param>
        /// <returns></returns>
        Task<IRestResponse<AssociativeWordsGetResponse>> GetMsgSuggest(string sid, string msg, string lang, string product);

        /// <summary>
        /// Es 知识库搜索一起百度搜索使用文件api
        /// </summary>
        /// <param name="sid">用户会话id</param>
        /// <param name="searchContent"></param>
        /// <param name="product"></param>
        /// <param name="lang"></param>
        /// <param name="serviceRegion"></param>
        /// <param name="targetArea"></param>
        /// <param name="filterInvalidAnswer"></param>
        /// <returns></returns>
        Task<IRestResponse<ResBase>> ChatfileSearch(string sid, string searchContent, string product, string lang, string serviceRegion, string targetArea, string source, bool filterInvalidAnswer = true, bool getKbInfo = true);
    };
}
