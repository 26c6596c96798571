/*
 * Sends one question to the in-depth AI search and gathers the streamed reply into a dictionary.
 * SmartQA serializes the request and passes a chunk callback and a completion callback to
 * IndepthAiSearch. After that call returns it reads the two builders and the completion, so it
 * relies on the callbacks having run by then. Each answer chunk goes into either the answer text
 * or the knowledge text.
 */
using System.Collections.Generic;
using System.Text;
using LANTAVO.Common;
using LANTAVO.Desktop.RestfulService.StreamReply;
using LANTAVO.Desktop.RestfulService.StreamReply.Model;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// The in-depth AI robot's question and answer over the AI text stream of the issue service:
    /// the answer (CONTENT), the knowledge list the stream sends as text replies outside the CN
    /// area (AI_KB), the question (query) or the failure (ERROR).
    /// </summary>
    public sealed class ChatService
    {
        /// <summary>
        /// One shared instance; the text and completion of each call live in locals, not fields.
        /// </summary>
        public static readonly ChatService Instance = new ChatService();

        private readonly IStreamReplyService _streamReplySrv = new StreamReplyService();

        public SmartQAResult SmartQA(string content, string ability, string askSessionId, string token, string userId, string productCode, string searchSource)
        {
            var currentUser = ChatConst.CurrentUser;
            string serviceRegion = currentUser.ServiceRegion;
            // An empty productCode, searchSource or ability falls back to the user's product,
            // "indepthAI" or "robot".
            string request = JsonHelper.SerializeObject(new IndepthAiRequest
            {
                searchContent = content,
                lang = currentUser.Language,
                productCode = string.IsNullOrEmpty(productCode) ? currentUser.CustomerBasicInfo.ProductInfo.ProductCode : productCode,
                serviceRegion = serviceRegion,
                aiSource = string.IsNullOrEmpty(searchSource) ? "indepthAI" : searchSource,
                source = string.IsNullOrEmpty(ability) ? "robot" : ability,
            }, true);
            StringBuilder answer = new StringBuilder();
            StringBuilder kb = new StringBuilder();
            CompletionResult completion = null;
            _streamReplySrv.IndepthAiSearch(token, askSessionId, request, dataStr =>
            {
                StreamDataVO data = JsonHelper.DeserializeJsonToObject<StreamDataVO>(dataStr, false);
                // Drops non-answer events, chunks that cannot be read and chunks without a
                // message.
                if (data == null || data.Action != StreamEventEnum.Answer || data.Message == null)
                {
                    return;
                }
                // The three HTML break forms become newlines, e.g. "a<br/>b" turns into "a\nb".
                string message = data.Message.Replace("<br>", "\n").Replace("<br/>", "\n").Replace("<br />", "\n");
                if (!"CN".Equals(serviceRegion) && "text_reply".Equals(data.MessageSource))
                {
                    kb.Append(message);
                }
                else
                {
                    answer.Append(message);
                }
            }, result => completion = result);
            var result = new SmartQAResult();
            // A failed completion returns only ERROR; a call that reported no completion at all
            // counts as success.
            if (completion != null && !completion.Success)
            {
                result.feedResult["ERROR"] = completion.Error;
                return result;
            }
            result.feedResult["CONTENT"] = answer.ToString();
            result.feedResult["query"] = content;
            if (kb.Length > 0)
            {
                result.feedResult["AI_KB"] = kb.ToString();
            }
            return result;
        }
    }

    public sealed class SmartQAResult
    {
        public readonly Dictionary<string, string> feedResult = new Dictionary<string, string>();
    }
}
