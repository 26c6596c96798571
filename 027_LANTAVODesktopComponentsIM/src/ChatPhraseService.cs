/*
 * Each method builds one request to the IM consume service and returns the task from
 * RestAsyncExecuter without awaiting it, so callers await it and read the typed response
 * themselves. Phrase and sort calls share the Url helper, the same executer settings and the same
 * log name. The greeting list builds its address under /api/greeting instead. Read calls pass
 * their fields as a dictionary to a GET query method; add and update calls post an object as JSON;
 * delete posts its id as a query parameter.
 */
namespace LANTAVO.Desktop.MessageCenter.Implement
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using RestSharp;
    using LANTAVO.Common;
    using LANTAVO.Desktop.RestfulService;

    /// <summary>
    /// The quick phrase (common reply) and greeting calls of the IM consume service.
    /// </summary>
    public class ChatPhraseService : IChatPhraseService
    {
        private const string LOG_NAME = "ChatPhraseService";

        /// <summary>
        /// Joins the service root, the phrase route and the token: path "/sort/add" gives root +
        /// "/api/quickPhrase/sort/add?token=" + token. The token is appended as it is, and path
        /// must begin with a slash.
        /// </summary>
        private static string Url(string path, string token)
        {
            return ApplicationParameter.ImConsumeServiceApi + "/api/quickPhrase" + path + "?token=" + token;
        }

        public Task<IRestResponse<QuickPhraseListResponse>> GetQuickPhraseList(string userId, string token)
        {
            var dic = new Dictionary<string, string> { { "userId", userId } };
            return new RestAsyncExecuter<QuickPhraseListResponse>(Url("/list", token), false, false, true, LOG_NAME, true).ExecuteGetQueryParamTask(dic);
        }

        public Task<IRestResponse<QuickPhraseListResponse>> GetQuickPhraseListByContent(string userId, string content, string token)
        {
            var dic = new Dictionary<string, string> { { "userId", userId }, { "content", content } };
            return new RestAsyncExecuter<QuickPhraseListResponse>(Url("/search", token), false, false, true, LOG_NAME, true).ExecuteGetQueryParamTask(dic);
        }

        public Task<IRestResponse<QuickPhrase>> updateById(long id, string token, string content)
        {
            // Only Id and Content are set on the posted phrase; its other fields keep their
            // defaults.
            var phrase = new QuickPhrase { Id = id, Content = content };
            return new RestAsyncExecuter<QuickPhrase>(Url("/update", token), false, false, true, LOG_NAME, true).ExecutePostJsonTask(phrase);
        }

        public Task<IRestResponse<QuickPhrase>> addQuickPhrase(string token, QuickPhrase quickPhraseString)
        {
            return new RestAsyncExecuter<QuickPhrase>(Url("/add", token), false, false, true, LOG_NAME, true).ExecutePostJsonTask(quickPhraseString);
        }

        public Task<IRestResponse<QuickPhrase>> addQuickPhraseSortList(string token, QuickPhraseSortListResponse quickPhraseString)
        {
            // Posts the whole sort list and expects a QuickPhrase back, unlike updatePhraseSort,
            // which expects a QuickPhraseSort.
            return new RestAsyncExecuter<QuickPhrase>(Url("/sort/list", token), false, false, true, LOG_NAME, true).ExecutePostJsonTask(quickPhraseString);
        }

        public Task<IRestResponse<QuickPhrase>> addQuickPhraseSort(string token, QuickPhraseSort quickPhraseString)
        {
            return new RestAsyncExecuter<QuickPhrase>(Url("/sort/add", token), false, false, true, LOG_NAME, true).ExecutePostJsonTask(quickPhraseString);
        }

        public Task<IRestResponse<QuickPhraseSort>> updatePhraseSort(string token, QuickPhraseSort quickPhraseString)
        {
            return new RestAsyncExecuter<QuickPhraseSort>(Url("/sort/update", token), false, false, true, LOG_NAME, true).ExecutePostJsonTask(quickPhraseString);
        }

        public Task<IRestResponse<QuickPhrase>> deleteById(long id, string token)
        {
            // The numeric id is turned into text for the dictionary, e.g. 42 becomes "42", and
            // sent as a query parameter rather than in a JSON body.
            var dic = new Dictionary<string, string> { { "id", id.ToString() } };
            return new RestAsyncExecuter<QuickPhrase>(Url("/delete", token), false, false, true, LOG_NAME, true).ExecutePostQueryParamTask(dic);
        }

        public Task<IRestResponse<GreetingListResponse>> GetGreetingList(string language, string token)
        {
            var dic = new Dictionary<string, string> { { "language", language } };
            // The token is already part of this address, so the dictionary carries only the
            // language.
            return new RestAsyncExecuter<GreetingListResponse>(ApplicationParameter.ImConsumeServiceApi + "/api/greeting/list?token=" + token, false, false, true, LOG_NAME, true).ExecuteGetQueryParamTask(dic);
        }
    }
}
