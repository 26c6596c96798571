/*
 * Wraps calls to the knowledge-base web service for the desktop client. Each method joins
 * ApplicationParameter.EsCloudKnowledge with an endpoint path and gathers its arguments into
 * string dictionaries. Those are query values and, for some endpoints, a separate dictionary of
 * header values such as sid and eid. It then builds a new RestAsyncExecuter typed by the expected
 * response model and returns that executer's task without awaiting it. The class holds no fields,
 * so calls share no state and may be made in any order; only the static base address is common to
 * them.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading.Tasks;
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.RestfulService.KnowledgeBase.Model;

namespace LANTAVO.Desktop.RestfulService.KnowledgeBase.Implement
{
    /// <summary>
    /// Implements IKnowledgeBaseService. Each call creates its own executer, so no executer is kept
    /// between requests and concurrent calls do not touch each other's parameter dictionaries.
    /// </summary>
    public class KnowledgeBaseService : IKnowledgeBaseService
    {
        /// <summary>
        /// Asks for the classification list of one product. The three arguments become query values
        /// under their own names. The returned task is not awaited here, so the caller sees the
        /// result, or any failure, only by awaiting it.
        /// </summary>
        public Task<IRestResponse<KnowledgeBaseGetResponse>> GetKnowledgeBaseClassification(string accessToken,
            string userId, string product)
        {
            var url = ApplicationParameter.EsCloudKnowledge + "/api/GetKnowledgeBaseClassification";
            var paramDic = new Dictionary<string, string>
            {
                {"accessToken", accessToken},
                {"userId", userId},
                {"product", product}
            };
            var restExecuter = new RestAsyncExecuter<KnowledgeBaseGetResponse>(url);
            return restExecuter.ExecuteGetQueryParamTask(paramDic);
        }

        /// <summary>
        /// Keyword search paged by page and count. mode is sent under the key way. page and count
        /// are turned into text with int.ToString(), so page 2 and count 10 give page=2 and
        /// count=10.
        /// </summary>
        public Task<IRestResponse<KnowledgeBaseGetResponse>> GetKnowledgeBaseByText(string accessToken, string userId,
            string text, string product, string mode, int page, int count)
        {
            var url = ApplicationParameter.EsCloudKnowledge + "/api/search";
            var paramDic = new Dictionary<string, string>
            {
                {"accessToken", accessToken},
                {"userId", userId},
                {"text", text},
                {"product", product},
                {"way", mode},
                {"page", page.ToString()},
                {"count", count.ToString()}
            };

            var restExecuter = new RestAsyncExecuter<KnowledgeBaseGetResponse>(url);
            return restExecuter.ExecuteGetQueryParamTask(paramDic);
        }
        /// <summary>
        /// Newer search endpoint returning KbsGetResponse. Its query keys differ from the older
        /// search: userId goes as authUserId, product as productCode, serviceCode as
        /// customerServiceCode and area as targetArea, while mode is still sent as way.
        /// </summary>
        public Task<IRestResponse<KbsGetResponse>> GetKnowledgeBaseByTextNew(string accessToken, string userId,
          string text, string product, string mode, int page, int count, string serviceCode, string lang, string sid, string eid,string area,string serviceRegion)
        {
            var url = ApplicationParameter.EsCloudKnowledge + "/api/kb/search";
            // sid and eid are kept out of the query and handed over separately as the header
            // dictionary, the first argument of ExecuteGetHeaderQueryParamTask.
            var paramDicHeader = new Dictionary<string, string>
            {
                {"sid", sid},
                {"eid", eid}
            };

            var paramDic = new Dictionary<string, string>
            {
                {"accessToken", accessToken},
                {"customerServiceCode", serviceCode},
                {"authUserId", userId},
                {"text", text},
                {"productCode", product},
                {"lang",lang },
                {"way", mode},
                {"page", page.ToString()},
                {"count", count.ToString()},
                {"targetArea",area },
                {"serviceRegion",serviceRegion }
            };

            var restExecuter = new RestAsyncExecuter<KbsGetResponse>(url);
            return restExecuter.ExecuteGetHeaderQueryParamTask(paramDicHeader, paramDic);
        }
        /// <summary>
        /// Overload of the text search that adds exact-match, category and classification filters
        /// on the same /api/search path. Numbers and the flag are converted with the invariant
        /// culture. A bool prints as True or False, so isPrecision true is sent as
        /// isPrecision=True.
        /// </summary>
        public Task<IRestResponse<KnowledgeBaseGetResponse>> GetKnowledgeBaseByText(string accessToken, string userId,
            string text, bool isPrecision, string product, string mode, int page, int count,
            string category, string classification)
        {
            // The URL is built with a StringBuilder here, but the text it yields equals the plain
            // concatenation used by the overload above.
            var url = new StringBuilder(ApplicationParameter.EsCloudKnowledge);
            url.Append("/api/search");
            var paramDic = new Dictionary<string, string>
            {
                {"accessToken", accessToken},
                {"userId", userId},
                {"text", text},
                {"isPrecision", isPrecision.ToString(CultureInfo.InvariantCulture)},
                {"product", product},
                {"way", mode},
                {"page", page.ToString(CultureInfo.InvariantCulture)},
                {"count", count.ToString(CultureInfo.InvariantCulture)},
                {"category", category},
                {"classification", classification}
            };
            var restExecuter = new RestAsyncExecuter<KnowledgeBaseGetResponse>(url.ToString());
            return restExecuter.ExecuteGetQueryParamTask(paramDic);
        }

        /// <summary>
        /// Fetches one knowledge point by its id. knowledgeBaseId is passed through as given, with
        /// no format check in this method.
        /// </summary>
        public Task<IRestResponse<KnowledgeBaseGetResponse>> GetKnowledgeBaseByID(string accessToken, string userId,
            string knowledgeBaseId)
        {
            var url = ApplicationParameter.EsCloudKnowledge + "/api/getKnowledgeBaseByID";
            var paramDic = new Dictionary<string, string>
            {
                {"accessToken", accessToken},
                {"userId", userId},
                {"knowledgeBaseId", knowledgeBaseId}
            };

            var restExecuter = new RestAsyncExecuter<KnowledgeBaseGetResponse>(url);
            return restExecuter.ExecuteGetQueryParamTask(paramDic);
        }

        public Task<IRestResponse<KnowledgeBaseFileGetResponse>> GetKnowledgeBaseFile(string accessToken, string userId,
            string id)
        {
            return null;
        }

        /// <summary>
        /// Returns only a hit count for a search, typed as KnowledgeBaseSearchCountGetResponse.
        /// </summary>
        public Task<IRestResponse<KnowledgeBaseSearchCountGetResponse>> GetKnowledgeBaseCountByText(string accessToken, string userId,
            string text,string product,string mode)
        {
            // The whole query string is formed by string.Format instead of a parameter dictionary,
            // so the executer receives a complete URL and no separate parameters. Placeholders {0}
            // to {4} map to accessToken, userId, text, product and way, in that order.
            string url=string.Format(ApplicationParameter.EsCloudKnowledge + "/api/searchCount?accessToken={0}&userId={1}&text={2}&product={3}&way={4}", accessToken, userId,text,product,mode);
            var restExecuter = new RestAsyncExecuter<KnowledgeBaseSearchCountGetResponse>(url);
            return restExecuter.ExecuteGetTask();
        }

        /// <summary>
        /// Asks the service to split text into words. The reply reuses the search-count response
        /// type.
        /// </summary>
        public Task<IRestResponse<KnowledgeBaseSearchCountGetResponse>> GetSplitWords(string accessToken, string userId,
            string text)
        {
            var url = ApplicationParameter.EsCloudKnowledge + "/api/getsplitwords";
            var paramDic = new Dictionary<string, string>
            {
                {"accessToken", accessToken},
                {"userId", userId},
                {"text", text}
            };
            var restExecuter = new RestAsyncExecuter<KnowledgeBaseSearchCountGetResponse>(url);
            return restExecuter.ExecuteGetQueryParamTask(paramDic);
        }

        #region 知识中心首页

        /// <summary>
        /// 获取 Top 推荐知识点
        /// </summary>
        /// <param name="accessToken">访问令牌</param>
        /// <param name="userId">用户Id</param>
        /// <param name="product">产品编号</param>
        /// <param name="category">分类编号</param>
        /// <param name="page">分页</param>
        public Task<IRestResponse<KnowledgeBaseGetResponse>> GetTopKnowledgeBase(string accessToken,
               string userId, string product, string category,
               int page = 0, int count = 8)
        {
            // Query parameters are appended straight onto the URL in a fixed order. With the
            // defaults, page 0 and count 8, the URL ends in &page=0&count=8.
            var url = new StringBuilder(ApplicationParameter.EsCloudKnowledge);
            url.Append("/api/TopKnowledgeBase?accessToken=");
            url.Append(accessToken);
            url.Append("&userId=");
            url.Append(userId);
            url.Append("&product=");
            url.Append(product);
            url.Append("&category=");
            url.Append(category);
            url.Append("&page=");
            url.Append(page);
            url.Append("&count=");
            url.Append(count);

            var restExecuter = new RestAsyncExecuter<KnowledgeBaseGetResponse>(url.ToString());
            return restExecuter.ExecuteGetTask();
        }

        /// <summary>
        /// 获取最新维护知识点
        /// </summary>
        /// <param name="accessToken">访问令牌</param>
        /// <param name="userId">用户id</param>
        /// <param name="product">产品编号</param>
        /// <param name="category">分类编号</param>
        public Task<IRestResponse<KnowledgeBaseGetResponse>> GetNewKnowledgeBase(
            string accessToken,
            string userId, string product, string category,
            int page = 0, int count = 5)
        {
            // Same parameters as the Top list, but passed through a dictionary. The default count
            // is 5, so a caller passing only the four strings sends page=0 and count=5.
            var url = ApplicationParameter.EsCloudKnowledge + "/api/NewKnowledgeBases";
            var paramDic = new Dictionary<string, string>
            {
                {"accessToken", accessToken},
                {"userId", userId},
                {"product", product},
                {"category",category },
                {"page", page.ToString(CultureInfo.InvariantCulture)},
                {"count", count.ToString(CultureInfo.InvariantCulture)}
            };
            var restExecuter = new RestAsyncExecuter<KnowledgeBaseGetResponse>(url);
            return restExecuter.ExecuteGetQueryParamTask(paramDic);
        }
        /// <summary>
        /// 获取知识点数量
        /// </summary>
        /// <param name="accessToken">访问令牌</param>
        /// <param name="userId">用户Id</param>
        /// <param name="product">产品编号</param>
        public Task<IRestResponse<KnowledgeBaseNumGetResponse>> GetKnowledgeBaseNum(string accessToken,
                string userId, string product)
        {
            // Returns a count for one product. Its reply type, KnowledgeBaseNumGetResponse,
            // differs from the list responses.
            var url = ApplicationParameter.EsCloudKnowledge + "/api/KnowledgeBaseNum";
            var paramDic = new Dictionary<string, string>
            {
                {"accessToken", accessToken},
                {"userId", userId},
                {"product", product}
            };

            var restExecuter = new RestAsyncExecuter<KnowledgeBaseNumGetResponse>(url);
            return restExecuter.ExecuteGetQueryParamTask(paramDic);

        }
        #endregion


        #region 知识中心知新

        /// <summary>
        /// Reads the user's saved list for a product, paged by page and count.
        /// </summary>
        public Task<IRestResponse<KnowledgeBaseGetResponse>> GetMyLoveKnowledgeBase(string accessToken, string userId,
            string product, int page, int count)
        {
            var url = ApplicationParameter.EsCloudKnowledge + "/api/MyLoveKnowledgeBase";
            var paramDic = new Dictionary<string, string>
            {
                {"accessToken", accessToken},
                {"userId", userId},
                {"product", product},
                {"page", page.ToString()},
                {"count",count.ToString() }
            };
            var restExecuter = new RestAsyncExecuter<KnowledgeBaseGetResponse>(url);
            return restExecuter.ExecuteGetQueryParamTask(paramDic);
        }

        /// <summary>
        /// Sends to the same path that GetMyLoveKnowledgeBase reads. All four values ride in the
        /// query string, joined by concatenation in the order userId, accessToken, knowledgeBaseId,
        /// operation. operation is passed through untouched, so the meaning of its values is set by
        /// the service.
        /// </summary>
        public Task<IRestResponse<KnowledgeBasePutResponse>> SetMyLoveKnowledgeBase(string accessToken, string userId,
            string knowledgeBaseId,string operation)
        {
            var url = ApplicationParameter.EsCloudKnowledge + "/api/MyLoveKnowledgeBase?userId="+userId +"&accessToken="+accessToken+"&knowledgeBaseId="+knowledgeBaseId
                +"&operation="+operation;
            // ExecutePostTask is called with no body argument, so the URL is all this method
            // supplies.
            var restExecuter = new RestAsyncExecuter<KnowledgeBasePutResponse>(url);
            return restExecuter.ExecutePostTask();
        }

        /// <summary>
        /// Reads the subscription state of one knowledge point, reusing the general list response
        /// type.
        /// </summary>
        public Task<IRestResponse<KnowledgeBaseGetResponse>> GetKnowledgeBaseSubscribeState(string accessToken,
            string userId, string knowledgeBaseId)
        {
            var url = ApplicationParameter.EsCloudKnowledge + "/api/KnowledgeBaseSubscribeState";
            var paramDic = new Dictionary<string, string>
            {
                {"accessToken", accessToken},
                {"userId", userId},
                {"knowledgeBaseId", knowledgeBaseId}
            };
            var restExecuter = new RestAsyncExecuter<KnowledgeBaseGetResponse>(url);
            return restExecuter.ExecuteGetQueryParamTask(paramDic);
        }

        #endregion



        #region 知识中心分类
        /// <summary>
        /// Lists the knowledge points in one classification of a product, paged by page and count.
        /// </summary>
        public Task<IRestResponse<KnowledgeBaseGetResponse>> GetCurrentClassificationKnowledgeBase(string accessToken,
               string userId, string product,
               string classification, int page,int count)
        {
            var url = ApplicationParameter.EsCloudKnowledge + "/api/GetCurrentClassificationKnowledgeBase";
            var paramDic = new Dictionary<string, string>
            {
                {"accessToken", accessToken},
                {"userId", userId},
                {"product",product },
                {"classification", classification},
                {"page",page.ToString() },
                {"count",count.ToString() }
            };

            var restExecuter = new RestAsyncExecuter<KnowledgeBaseGetResponse>(url);
            return restExecuter.ExecuteGetQueryParamTask(paramDic);
        }
        #endregion

        #region 智疗新知识中心实现 

        /// <summary>
        /// 获取视频推荐知识点
        /// </summary>
        public Task<IRestResponse<KbSuggestsGetResponse>> GetVideoRecommendKnowledgeBase(string accessToken, string product, string language, string sid)
        {
            // ExecuteGetHeaderQueryParamTask needs both dictionaries: sid goes in the header one,
            // productCode and lang in the query one.
            var url = new StringBuilder(ApplicationParameter.EsCloudKnowledge);
            url.Append("/api/kb/suggests");
            var paramDicHeader = new Dictionary<string, string>
            {
                {"sid", sid}
            };

            var paramDic = new Dictionary<string, string>
            {
                {"productCode", product},
                {"lang",language}
            };

            var restExecuter = new RestAsyncExecuter<KbSuggestsGetResponse>(url.ToString());
            return restExecuter.ExecuteGetHeaderQueryParamTask(paramDicHeader, paramDic);
        }

        /// <summary>
        /// 获取最近更新的视频知识点
        /// </summary>
        public Task<IRestResponse<KbsGetResponse>> GetNewVideoKnowledgeBase(string accessToken,
            string product, string language, string sid, string category, int start = 0, int count = 5)
        {
            // Paging uses the key start rather than page, with defaults start 0 and count 5. For
            // example, start 10 and count 5 give start=10 and count=5 in invariant-culture digits.
            var url = new StringBuilder(ApplicationParameter.EsCloudKnowledge);
            url.Append("/api/kb/new");
            var paramDicHeader = new Dictionary<string, string>
            {
                {"sid", sid}
            };

            var paramDic = new Dictionary<string, string>
            {
                {"productCode", product},
                {"lang", language },
                { "category", category },
                {"start", start.ToString(CultureInfo.InvariantCulture)},
                {"count", count.ToString(CultureInfo.InvariantCulture)}
            };

            var restExecuter = new RestAsyncExecuter<KbsGetResponse>(url.ToString());
            return restExecuter.ExecuteGetHeaderQueryParamTask(paramDicHeader, paramDic);
        }
        #endregion

        #region 知识中心机器人
        /// <summary>
        /// 获取知识中心机器人动态入口
        /// </summary>
        public Task<IRestResponse<ResponseBase>> GetKcDynamicEntranceShow(string accessToken, string sid)
        {
            var url = new StringBuilder(ApplicationParameter.EsCloudKnowledge);
            url.Append("/api/kc/customer/dynamic/entrance/show");
            var paramDicHeader = new Dictionary<string, string>
            {
                {"sid", sid}
            };

            // This endpoint takes only the sid header, but the executer method also needs a query
            // dictionary, so an empty one is passed.
            var paramDic = new Dictionary<string, string>();

            var restExecuter = new RestAsyncExecuter<ResponseBase>(url.ToString());
            return restExecuter.ExecuteGetHeaderQueryParamTask(paramDicHeader, paramDic);
        }

        public Task<IRestResponse<ResBase>> GetErpProgram(string content, string product)
        {
            // page is fixed to 1 and size to 9999, so a single request asks for the first page at
            // that size and callers get no paging arguments.
            var url = ApplicationParameter.EsCloudKnowledge + "/api/kb/erp/program";
            var paramDic = new Dictionary<string, string>
            {
                {"content", content},
                {"productCode", product},
                {"page", "1"},
                {"size","9999" }
            };
            var restExecuter = new RestAsyncExecuter<ResBase>(url);
            return restExecuter.ExecuteGetQueryParamTask(paramDic);
        }

        /// <summary>
        /// 机器人常见问题搜索
        /// </summary>
        public Task<IRestResponse<KbsGetResponse>> GetIssueSearchKnowlege(KbSearch kbSerach)
        {
            // kbSerach must not be null, because its sid is read for the header before anything is
            // sent. The whole object is then posted as the JSON body.
            var url = ApplicationParameter.EsCloudKnowledge + "/api/kb/issue/search";
            var paramDic = new Dictionary<string, string>
            {
                {"sid", kbSerach.sid.ToString()}
            };
            var restExecuter = new RestAsyncExecuter<KbsGetResponse>(url);
            return  restExecuter.ExecutePostJsonHeaderTask(paramDic, kbSerach);
        }

        /// <summary>
        /// 获取关键字联想词
        /// </summary>
        public Task<IRestResponse<AssociativeWordsGetResponse>> GetErpMsgSuggest(string sid,string msg, string lang, string product)
        {
            // msg is renamed to text. sid is passed as a header, and text, productCode and lang as
            // query values, through ExecutePostHeaderQueryParamTask.
            var url = ApplicationParameter.EsCloudKnowledge + "/api/kb/erp/msg/search";
            var paramDicHeader = new Dictionary<string, string>
            {
                {"sid", sid}
            };

            var paramDic = new Dictionary<string, string>
            {
                {"text", msg},
                {"productCode", product},
                {"lang", lang}
            };

            var restExecuter = new RestAsyncExecuter<AssociativeWordsGetResponse>(url);
            return restExecuter.ExecutePostHeaderQueryParamTask(paramDicHeader, paramDic);
        }

        /// <summary>
        /// 知识中心机器人常见问题搜索
        /// </summary>
        public Task<IRestResponse<ResBase>> GetKnowledgeCenterRobotChat(string content, string product, string lang, string area, string type)
        {
            // type and targetArea are passed through as given. The reply is the general ResBase,
            // whose content this class does not inspect.
            var url = ApplicationParameter.EsCloudKnowledge + "/api/kb/robot/search";
            var paramDic = new Dictionary<string, string>
            {
                {"text", content},
                {"productCode", product},
                {"lang", lang},
                {"targetArea", area },
                { "type", type}
            };
            var restExecuter = new RestAsyncExecuter<ResBase>(url);
            return restExecuter.ExecuteGetQueryParamTask(paramDic);
        }

        /// <summary>
        /// 知识中心机器人聊天
        /// </summary>
        public Task<IRestResponse<ResBase>> GetCNKnowledgeCenterRobotChat(string content, string product, string lang, string area)
        {
            // Takes the same arguments as GetKnowledgeCenterRobotChat minus type, and sends them
            // to the chatfile variant of the robot search path.
            var url = ApplicationParameter.EsCloudKnowledge + "/api/kb/robot/search/chatfile";
            var paramDic = new Dictionary<string, string>
            {
                {"text", content},
                {"productCode", product},
                {"lang", lang},
                {"targetArea", area}
            };
            var restExecuter = new RestAsyncExecuter<ResBase>(url);
            return restExecuter.ExecuteGetQueryParamTask(paramDic);
        }

        /// <summary>
        /// 检查是否为本区域产品及服务
        /// </summary>
        public Task<IRestResponse<ResponseBase>> CheckKnowledgeCenterRobotWhiteList(string serviceCode, string productCode, string applicationCode, string sid, string eid, string serviceRegion)
        {
            // The header carries sid and eid, and the query carries service code, product,
            // application and region. The answer is only a ResponseBase, so any result must be
            // read from that base type.
            var url = ApplicationParameter.EsCloudKnowledge + "/api/kb/check";
            var paramDicHeader = new Dictionary<string, string>
            {
                {"sid", sid},
                {"eid", eid}
            };

            var paramDic = new Dictionary<string, string>
            {
                {"customerServiceCode", serviceCode},
                {"productCode", productCode},
                {"applicationCode", applicationCode},
                {"serviceRegion",serviceRegion }
            };

            var restExecuter = new RestAsyncExecuter<ResponseBase>(url);
            return restExecuter.ExecuteGetHeaderQueryParamTask(paramDicHeader, paramDic);
        }

        /// <summary>
        /// 获取应用范围列表
        /// </summary>
        public Task<IRestResponse<BaseResponse<List<AwInfo>>>> GetAwList(string serviceCode, string productCode, string sid, string eid,string serviceRegion)
        {
            // Sends the same header and query as the check call minus applicationCode. The reply
            // is a list of AwInfo wrapped in BaseResponse.
            var url = ApplicationParameter.EsCloudKnowledge + "/api/kb/check/list";
            var paramDicHeader = new Dictionary<string, string>
            {
                {"sid", sid},
                {"eid", eid}
            };

            var paramDic = new Dictionary<string, string>
            {
                {"customerServiceCode", serviceCode},
                {"productCode", productCode},
                {"serviceRegion", serviceRegion}
            };

            var restExecuter = new RestAsyncExecuter<BaseResponse<List<AwInfo>>>(url);
            return restExecuter.ExecuteGetHeaderQueryParamTask(paramDicHeader, paramDic);
        }

        /// <summary>
        /// 满意度评价
        /// </summary>
        public Task<IRestResponse<bool>> FeedbackKnowledgeCenter(FeedbackRequest feedbackRequest)
        {
            // Unlike the other calls, this path starts with /restful/standard rather than /api.
            // The request object is sent as a JSON body with no header dictionary, and the reply
            // is read as a plain bool.
            var url = ApplicationParameter.EsCloudKnowledge + "/restful/standard/kmo/kgapp/ai/faq/feedback";
            var restExecuter = new RestAsyncExecuter<bool>(url);
            return restExecuter.ExecutePostJsonTask(feedbackRequest);
        }
        #endregion
        /// <summary>
        /// 获取业务知识推荐
        /// </summary>
        public Task<IRestResponse<KbsGetResponse>> GetKbIdInfo(string lang, string kbIds)
        {
            // The StringBuilder result is copied into requesturl before use. kbIds goes as one
            // string under the lowercase key kbids, so any joining of several ids has to be done
            // by the caller.
            var url = new StringBuilder(ApplicationParameter.EsCloudKnowledge);
            url.Append("/api/kb/robot/business/search");
            var requesturl = url.ToString();
            var paramDic = new Dictionary<string, string>
            {
                {"lang",lang },
                { "kbids",kbIds}
            };

            var restExecuter = new RestAsyncExecuter<KbsGetResponse>(requesturl);
            return restExecuter.ExecuteGetQueryParamTask(paramDic);
        }
        /// <summary>
        /// 获取关键字联想词
        /// </summary>
        public Task<IRestResponse<AssociativeWordsGetResponse>> GetKbMsgSuggest(string sid, string msg, string lang, string product)
        {
            // Uses the same associative-word path and the same header and query values as
            // GetMsgSuggest. It calls ExecutePostHeaderQueryParamTask where GetMsgSuggest calls
            // ExecuteGetHeaderQueryParamTask.
            var url = ApplicationParameter.EsCloudKnowledge + "/api/kb/search/associative/word";
            var paramDicHeader = new Dictionary<string, string>
            {
                {"sid", sid}
            };

            var paramDic = new Dictionary<string, string>
            {
                {"text", msg},
                {"productCode", product},
                {"lang", lang}
            };

            var restExecuter = new RestAsyncExecuter<AssociativeWordsGetResponse>(url);
            return restExecuter.ExecutePostHeaderQueryParamTask(paramDicHeader, paramDic);
        }

        /// <summary>
        /// 获取关键字联想词
        /// </summary>
        public Task<IRestResponse<AssociativeWordsGetResponse>> GetMsgSuggest(string sid, string msg, string lang, string product)
        {
            // GET counterpart of GetKbMsgSuggest: same path, same sid header and same text,
            // productCode and lang query.
            var url = ApplicationParameter.EsCloudKnowledge + "/api/kb/search/associative/word";
            var paramDicHeader = new Dictionary<string, string>
            {
                {"sid", sid}
            };

            var paramDic = new Dictionary<string, string>
            {
                {"text", msg},
                {"productCode", product},
                {"lang", lang}
            };

            var restExecuter = new RestAsyncExecuter<AssociativeWordsGetResponse>(url);
            return restExecuter.ExecuteGetHeaderQueryParamTask(paramDicHeader, paramDic);
        }
        /// <summary>
        /// Chat-file search with sid as a header. The two flags default to true and are sent as
        /// True or False, so calling with only the seven strings adds filterInvalidAnswer=True and
        /// getKbInfo=True to the query.
        /// </summary>
        public Task<IRestResponse<ResBase>> ChatfileSearch(string sid,string searchContent, string product, string lang, string serviceRegion, string targetArea, string source, bool filterInvalidAnswer = true, bool getKbInfo = true)
        {
            var url = ApplicationParameter.EsCloudKnowledge + "/api/kb/chatfile/search";
            var paramDicHeader = new Dictionary<string, string>
            {
                {"sid", sid}
            };

            var paramDic = new Dictionary<string, string>
            {
                { "searchContent", searchContent },
                { "productCode", product },
                { "lang", lang },
                { "serviceRegion", serviceRegion },
                { "targetArea", targetArea },
                { "filterInvalidAnswer", filterInvalidAnswer.ToString(CultureInfo.InvariantCulture) },
                { "getKbInfo", getKbInfo.ToString(CultureInfo.InvariantCulture) },
                { "source", source }
            };

            var restExecuter = new RestAsyncExecuter<ResBase>(url);
            return restExecuter.ExecuteGetHeaderQueryParamTask(paramDicHeader, paramDic);
        }
    }
}
