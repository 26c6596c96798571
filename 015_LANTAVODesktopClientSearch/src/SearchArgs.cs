using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using LANTAVO.Common;
using LANTAVO.Common.Command;
using LANTAVO.Desktop.RestfulService.KnowledgeBase;
using LANTAVO.Desktop.RestfulService.KnowledgeBase.Implement;
using LANTAVO.Desktop.RestfulService.KnowledgeBase.Model;
using RestSharp;

namespace LANTAVO.Desktop.Client.Search
{
    /// <summary>
    /// What the search window is started with, read from the command line its callers build:
    /// -showdetail Y|N [-ki kbId] -u userId [-username base64] -at token [-st base64 question]
    /// -product code [-ProductCategory c] [-category kbCategory] [-sessionKey key]; and the two
    /// knowledge-base calls the window makes with it.
    /// </summary>
    public class SearchArgs
    {
        private const int PAGE_COUNT = 20;

        private IKnowledgeBaseService _knowledgeBaseSrv = new KnowledgeBaseService();

        public string UserId { get; private set; }
        public string AccessToken { get; private set; }
        public string Product { get; private set; }
        public string KnowledgeBaseId { get; private set; }
        public string SearchText { get; private set; }
        public bool ShowDetail { get; private set; }
        public string SessionKey { get; private set; }

        public static SearchArgs Parse(CommandArgs commandArgs)
        {
            var pairs = commandArgs == null ? new Dictionary<string, string>() : commandArgs.ArgPairs;
            var args = new SearchArgs
            {
                UserId = Value(pairs, "u"),
                AccessToken = Value(pairs, "at"),
                Product = Value(pairs, "product"),
                KnowledgeBaseId = Value(pairs, "ki"),
                ShowDetail = Value(pairs, "showdetail") == "Y",
                SessionKey = Value(pairs, "sessionKey"),
                SearchText = string.Empty
            };
            // The question comes Base64-encoded (UTF-8), so it stays one argument.
            var question = Value(pairs, "st");
            if (!string.IsNullOrWhiteSpace(question))
            {
                args.SearchText = Base64Helper.DecodeBase64(Encoding.UTF8, question);
            }
            return args;
        }

        private static string Value(IDictionary<string, string> pairs, string key)
        {
            string value;
            return pairs.TryGetValue(key, out value) ? value : string.Empty;
        }

        /// <summary>The articles of the user's product matching the text, first page.</summary>
        public Task<IRestResponse<KnowledgeBaseGetResponse>> Search(string text)
        {
            return _knowledgeBaseSrv.GetKnowledgeBaseByText(AccessToken, UserId, text, false, Product, SearchWays.SCP.ToString(), 1, PAGE_COUNT, string.Empty, string.Empty);
        }

        /// <summary>One article by its id.</summary>
        public Task<IRestResponse<KnowledgeBaseGetResponse>> GetDetail(string knowledgeBaseId)
        {
            return _knowledgeBaseSrv.GetKnowledgeBaseByID(AccessToken, UserId, knowledgeBaseId);
        }
    }
}
