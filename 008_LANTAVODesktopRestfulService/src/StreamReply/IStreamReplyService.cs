using System;
using LANTAVO.Desktop.RestfulService.StreamReply.Model;

namespace LANTAVO.Desktop.RestfulService.StreamReply
{
    /// <summary>
    /// Streaming AI search. Partial results arrive through callbacks instead of a return value.
    /// onEvent gets each streamed piece, and onCompleted gets the final result.
    /// </summary>
    public interface IStreamReplyService
    {
        /// <summary>
        /// 深度AI搜索（流式回复）
        /// </summary>
        /// <param name="token"></param>
        /// <param name="askSessionId"></param>
        /// <param name="jsonData"></param>
        /// <param name="onEvent"></param>
        /// <param name="onCompleted"></param>
        /// <param name="isForceStop"></param>
        void IndepthAiSearch(string token, string askSessionId, string jsonData, Action<string> onEvent, Action<CompletionResult> onCompleted, Func<bool> isForceStop = null);
    }
}
