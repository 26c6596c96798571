/*
 * Finds an AI answer for the issue form and records which knowledge-base articles the user opens.
 * ExecuteSearchByIndex walks aiSearchOrderList. Key "1" runs a ChatFile knowledge-base search and
 * key "2" runs a streamed in-depth AI answer; on failure it moves to the next key, and "kb" means
 * every key was tried. The two engines share state through fields: each lookup replaces its own
 * chatfileInfo or indepthAiInfo and sets the other to null, and both show or hide the shared
 * loading and answer windows. ChatfileSearch runs a direct ChatFile request on the merged form
 * text and stores that text in ChatfileSearchContent, which ExecuteSearchByIndex sends to both
 * engines. The click handlers log the opened article ids in KbLog before ShowResultCore displays
 * the article.
 */
using Markdig;
using Newtonsoft.Json.Linq;
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.AutoCompleteTextBox.Editors;
using LANTAVO.Desktop.Components.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.Domain;
using LANTAVO.Desktop.Integration;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.ChatFile;
using LANTAVO.Desktop.RestfulService.ChatFile.Model;
using LANTAVO.Desktop.RestfulService.IndepthAi.Model;
using LANTAVO.Desktop.RestfulService.KnowledgeBase;
using LANTAVO.Desktop.RestfulService.KnowledgeBase.Model;
using LANTAVO.Desktop.RestfulService.Record;
using LANTAVO.Desktop.RestfulService.StreamReply;
using LANTAVO.Desktop.RestfulService.StreamReply.Model;
using LANTAVO.Desktop.WPF.Utility;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Control = System.Windows.Controls.Control;
using DataObject = System.Windows.DataObject;
using FlowDocument = System.Windows.Documents.FlowDocument;
using Image = System.Windows.Controls.Image;
using ListBox = System.Windows.Controls.ListBox;
using MessageBoxOptions = System.Windows.MessageBoxOptions;

namespace LANTAVO.Desktop.Client.Issue
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : WindowBase
    {
        /// <summary>
        /// Returns the label of the first engine, taken from index onward, that produced an answer.
        /// It calls itself with index + 1 whenever the current engine fails, so one call covers the
        /// rest of the list.
        /// </summary>
        private Task<string> ExecuteSearchByIndex(int index)
        {
            // Both engines report through callbacks, so this source turns them into the single
            // Task the caller awaits. It is completed either by this index's success or by the
            // result forwarded from the next index.
            TaskCompletionSource<string> tcs = new TaskCompletionSource<string>();
            // Worked case: with aiSearchOrderList ["2","1"], index 0 tries in-depth AI. If that
            // fails, index 1 tries ChatFile. If that also fails, index 2 lands here and the whole
            // chain resolves to "kb".
            if (index >= aiSearchOrderList.Count)
            {
                tcs.SetResult("kb");
                return tcs.Task;
            }
            string aiKey = aiSearchOrderList[index];
            // nowAiSearchWay is shared state; the loading window's title is taken from it just
            // below.
            nowAiSearchWay = AiSearchWayUtil.CreateIssueAISearchWay[aiKey];
            // Invoke runs the window changes on the UI thread whichever thread this call comes
            // from. Each attempt starts with the loading window showing and the answer window
            // hidden.
            Dispatcher.Invoke(() =>
            {
                chatfileLoadingWindow.ChangeAiTitle(nowAiSearchWay);
                if (!chatfileLoadingWindow.IsVisible)
                {
                    chatfileLoadingWindow.Show();
                }
                if (chatfileAnswerWindow.IsVisible)
                {
                    chatfileAnswerWindow.Hide();
                }
            });
            // Key "1" selects the ChatFile search and key "2" selects the streamed in-depth AI
            // answer.
            switch (aiKey)
            {
                case "1":
                    // For ChatFile, a non-blank answer string is success. The continuation
                    // switches to the UI thread before it reads the result or recurses.
                    GetChatfileAnswerAsync(ChatfileSearchContent).ContinueWith(task =>
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            // When the lookup faults, the next index's final label is forwarded
                            // into this tcs, so the caller still sees exactly one result for the
                            // whole chain.
                            if (task.IsFaulted)
                            {
                                LogHelper.ExceptionLog(LOG_NAME, "GetChatfileAnswer IsFaulted.", "");
                                ExecuteSearchByIndex(index + 1).ContinueWith(nextTask =>
                                {
                                    tcs.SetResult(nextTask.Result);
                                });
                                return;
                            }
                            // A blank result covers both null, when the finally handler found no
                            // chatfileInfo, and "", which the request error handler sets; either
                            // way the next engine is tried.
                            string response = task.Result;
                            if (!string.IsNullOrWhiteSpace(response))
                            {
                                LogHelper.OperationLog(LOG_NAME, "GetChatfileAnswer: " + response);
                                tcs.SetResult("ChatFile");
                            }
                            else
                            {
                                LogHelper.ExceptionLog(LOG_NAME, "GetChatfileAnswer fail", "");
                                ExecuteSearchByIndex(index + 1).ContinueWith(nextTask =>
                                {
                                    tcs.SetResult(nextTask.Result);
                                });
                            }
                        });
                    });
                    break;
                case "2":
                    // For in-depth AI, success is taken from CompletionResult.Success as decided
                    // by GetIndepthAiAnswer, not from whether any text arrived.
                    GetIndepthAiAnswer(ChatfileSearchContent).ContinueWith(task =>
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            if (task.IsFaulted)
                            {
                                LogHelper.ExceptionLog(LOG_NAME, "GetIndepthAiAnswer IsFaulted.", "");
                                ExecuteSearchByIndex(index + 1).ContinueWith(nextTask =>
                                {
                                    tcs.SetResult(nextTask.Result);
                                });
                                return;
                            }
                            CompletionResult response = task.Result;
                            if (response != null)
                            {
                                // GetIndepthAiAnswer sets Success for a finished stream with
                                // non-blank text that does not start with the no-answer prefix,
                                // and for a failed stream that still produced text. A cancelled
                                // query also reports Success.
                                if (response.Success)
                                {
                                    LogHelper.OperationLog(LOG_NAME, "GetIndepthAiAnswer: " + response.ResultContent);
                                    // KbStr is the text_reply chunks joined together, read here as
                                    // a JSON list of aiKbInfo. If parsing fails, it is only
                                    // logged: the answer still counts and aiKbList keeps its
                                    // previous value.
                                    if (response.KbStr != null && !string.IsNullOrWhiteSpace(response.KbStr))
                                    {
                                        try
                                        {
                                            List<aiKbInfo> aiKbList = JsonHelper.DeserializeJsonToList<aiKbInfo>(response.KbStr);
                                            indepthAiInfo.aiKbList = aiKbList;
                                        }
                                        catch (Exception e)
                                        {
                                            LogHelper.ExceptionLog(LOG_NAME, "GetIndepthAi kb fail.", e);
                                        }
                                    }
                                    tcs.SetResult("Indepth AI");
                                }
                                else
                                {
                                    // An unsuccessful result moves on to the next engine in the
                                    // list, just like a faulted task.
                                    LogHelper.ExceptionLog(LOG_NAME, "GetIndepthAiAnswer fail. answer: " + response.ResultContent, response.Error);
                                    ExecuteSearchByIndex(index + 1).ContinueWith(nextTask =>
                                    {
                                        tcs.SetResult(nextTask.Result);
                                    });
                                }
                            }
                            else
                            {
                                LogHelper.ExceptionLog(LOG_NAME, "GetIndepthAiAnswer error. answer: " + response.ResultContent, response.Error);
                                ExecuteSearchByIndex(index + 1).ContinueWith(nextTask =>
                                {
                                    tcs.SetResult(nextTask.Result);
                                });
                            }
                        });
                    });
                    break;
                default:
                    break;
            }
            return tcs.Task;
        }

        /// <summary>
        /// Response handler for the ChatFile request made by GetChatfileAnswerAsync. It builds a
        /// fresh chatfileInfo, which the finally handler in GetChatfileAnswerAsync then reads.
        /// </summary>
        private void ChatfileSearchAsyncResponseHandler(ResBase response)
        {
            // Nulling indepthAiInfo leaves the ChatFile result as the only current one.
            indepthAiInfo = null;
            chatfileInfo = new ChatfileInfo();
            if (response.Code == "0")
            {
                try
                {
                    if (response.Data != null)
                    {
                        // response.Data arrives untyped, so it is serialized and then read back to
                        // get a typed ChatFileReponse.
                        ChatFileReponse chatFileReponse = JsonHelper.DeserializeJsonToObject<ChatFileReponse>(JsonHelper.SerializeObject(response.Data));
                        // There are three outcomes. An answer means valid. Only original_answer
                        // means it is kept but flagged invalid. Neither means invalid with an
                        // error message. When Data is present, knowledgeList is copied in all
                        // three.
                        if (!string.IsNullOrEmpty(chatFileReponse.answer))
                        {
                            chatfileInfo.answer = chatFileReponse.answer;
                            chatfileInfo.invalidChatFileAnswer = false;
                            chatfileInfo.original_answer = chatFileReponse.original_answer;
                        }
                        else if (!string.IsNullOrEmpty(chatFileReponse.original_answer))
                        {
                            chatfileInfo.answer = chatFileReponse.answer;
                            chatfileInfo.invalidChatFileAnswer = true;
                            chatfileInfo.original_answer = chatFileReponse.original_answer;
                        }
                        else
                        {
                            chatfileInfo.invalidChatFileAnswer = true;
                            chatfileInfo.error = "No answer found in the recalled chunks. " + response.Data.ToString();
                        }
                        chatfileInfo.knowledgeList = chatFileReponse.knowledgeList;
                    }
                    else
                    {
                        // Code "0" with no Data is still treated as a failure; chatfileInfo.answer
                        // stays null, so the awaiting task resolves to null.
                        chatfileInfo.error = "Client error, unable to receive the returned message. " + response.ErrMsg.ToString();
                        LogHelper.ExceptionLog(LOG_NAME, "response.Data is null", "");
                    }
                }
                catch (Exception ex)
                {
                    chatfileInfo.error = "Client error, unable to receive the returned message. " + ex.ToString();
                    LogHelper.ExceptionLog(LOG_NAME, "chatfile API response error", ex);
                }
            }
            else
            {
                // For code "18" the server's Data text is used as the error message as it is.
                // Codes "19" and "20" get the code number added to a generic message.
                if (response.Code == "18")
                {
                    chatfileInfo.error = response.Data.ToString();
                }
                else if (response.Code == "19")
                {
                    chatfileInfo.error = "Client error, unable to receive the returned message. responst Code:19 " + response.ErrMsg.ToString();
                }
                else if (response.Code == "20")
                {
                    chatfileInfo.error = "Client error, unable to receive the returned message. responst Code:20 " + response.ErrMsg.ToString();
                }
                else
                {
                    chatfileInfo.error = "Client error, unable to receive the returned message. " + response.ErrMsg.ToString();
                }
                LogHelper.ExceptionLog(LOG_NAME, "chatfile API response code fail", new Exception(response.ErrMsg));
            }
        }

        /// <summary>
        /// Transport-level failure of the async ChatFile request. Setting answer to "" makes
        /// GetChatfileAnswerAsync resolve to a blank string, which ExecuteSearchByIndex treats as a
        /// miss.
        /// </summary>
        private void ChatfileSearchAsyncRequestErrorHandler(IRestResponse<ResBase> response)
        {
            indepthAiInfo = null;
            chatfileInfo = new ChatfileInfo();
            chatfileInfo.answer = "";
            LogHelper.ExceptionLog(LOG_NAME, "chatfile API response error. " + response.ErrorMessage, response.ErrorException);
        }

        /// <summary>
        /// Sends a ChatFile search and resolves to chatfileInfo's answer once the request finishes.
        /// The response or error handler replaces chatfileInfo, and the finally handler reads it.
        /// </summary>
        public Task<string> GetChatfileAnswerAsync(string aiSearchText)
        {
            TaskCompletionSource<string> tcs = new TaskCompletionSource<string>();
            AsyncRequestExecuter<ResBase> chatfileSearchAsyncRequestExcuter = new AsyncRequestExecuter<ResBase>();
            // The region argument maps "CN" to "CN" and any other _serviceRegion value, null
            // included, to "TW".
            chatfileSearchAsyncRequestExcuter.ConfigureRequest(_knowledgeBaseService.ChatfileSearch(_sid.ToString(), aiSearchText, _baseInfo.ProductCode, _language, _serviceRegion, "CN".Equals(_serviceRegion) ? "CN" : "TW", "issueOptimumSolution", true, true)).UseResponseHander(ChatfileSearchAsyncResponseHandler).Error(ChatfileSearchAsyncRequestErrorHandler).SetFinallyHandler(() =>
            {
                // TrySetResult keeps a second completion from throwing. A null chatfileInfo gives
                // a null result.
                tcs.TrySetResult(chatfileInfo?.answer);
            }).Execute();
            return tcs.Task;
        }

        /// <summary>
        /// Streams an in-depth AI answer, shows it in the answer window as it arrives, and resolves
        /// to a CompletionResult describing the outcome. chatfileInfo is nulled so only this result
        /// is current.
        /// </summary>
        private Task<CompletionResult> GetIndepthAiAnswer(string aiSearchText)
        {
            TaskCompletionSource<CompletionResult> tcs = new TaskCompletionSource<CompletionResult>();
            chatfileInfo = null;
            indepthAiInfo = new IndepthAiInfo();
            // The request starts on a thread-pool thread. Every stream callback goes back through
            // Dispatcher.Invoke, so the captured locals below are only changed on the UI thread,
            // one chunk at a time.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                // These locals live across all callbacks. resultContent collects the answer,
                // noAnswerContent holds early answer text back, aiKbStr collects knowledge-base
                // data, and thinkContent collects the think block.
                bool isCloseLoading = false;
                string resultContent = "";
                string noAnswerContent = "";
                string aiKbStr = "";
                string thinkContent = "";
                try
                {
                    string content = JsonHelper.SerializeObject(new IndepthAiRequest()
                    {
                        searchContent = aiSearchText,
                        lang = _language,
                        productCode = _baseInfo.ProductCode,
                        serviceRegion = _serviceRegion,
                        aiSource = "indepthAI",
                        source = "issueOptimumSolution"
                    });
                    // The no-answer prefix checked later is five characters long. Answer text is
                    // held back until at least five trimmed characters have arrived; -1 means that
                    // check is done.
                    int baseLength = 5;
                    bool noAnswerFound = false;
                    // thinklength is how many trimmed characters to buffer before deciding whether
                    // the stream opens with a think block; -1 means that decision is made.
                    int thinklength = 8;
                    bool isThinkOpen = false;
                    // The chunk callback runs for each data message and the completion callback
                    // runs at the end. The last callback always returns false.
                    StreamReplySrv.IndepthAiSearch(UserSession.Current.AccessToken, askSessionId, content, dataStr =>
                    {
                        Dispatcher.Invoke(() =>
                        {
                            try
                            {
                                StreamDataVO chatFileModel = JsonHelper.DeserializeJsonToObject<StreamDataVO>(dataStr);
                                // After the no-answer prefix is found, every later chunk is
                                // skipped, so nothing more is shown.
                                if (!noAnswerFound && chatFileModel != null && chatFileModel.Action == "answer")
                                {
                                    string currentMessageStr = "";

                                    if (chatFileModel.Message != null)
                                    {
                                        // All three br tag spellings become newlines before any
                                        // length or tag test, so a tag split across chunks is
                                        // still matched on the joined text.
                                        currentMessageStr = chatFileModel.Message.Replace("<br>", "\n").Replace("<br/>", "\n").Replace("<br />", "\n");
                                        // Outside the CN region, text_reply chunks carry
                                        // knowledge-base data; they go to aiKbStr for
                                        // ExecuteSearchByIndex and are never displayed.
                                        if (!"CN".Equals(_serviceRegion) && chatFileModel != null && (chatFileModel.MessageSource != null && "text_reply".Equals(chatFileModel.MessageSource)))
                                        {
                                            aiKbStr += currentMessageStr;
                                            return;
                                        }
                                        else
                                        {

                                            // This is the undecided phase: chunks are buffered
                                            // until there is enough text to test for the think
                                            // tag.
                                            if (!isThinkOpen && thinklength != -1)
                                            {
                                                // Worked case: the chunk "<th" is buffered (3 < 8).
                                                // Then "ink>abc" joins it to "<think>abc" (10
                                                // characters), which starts with the tag, so think
                                                // mode begins with "abc".
                                                if ((thinkContent + currentMessageStr).Replace("<br>", "\n").Replace("<br/>", "\n").Replace("<br />", "\n").Trim().Length >= thinklength)
                                                {
                                                    if ((thinkContent + currentMessageStr).Replace("<br>", "\n").Replace("<br/>", "\n").Replace("<br />", "\n").Trim().StartsWith("<think>"))
                                                    {
                                                        // The opening tag is removed, so only the reasoning
                                                        // text is shown.
                                                        thinkContent = (thinkContent + currentMessageStr).Replace("<br>", "\n").Replace("<br/>", "\n").Replace("<br />", "\n");
                                                        thinkContent = thinkContent.Replace("<think>", "");
                                                        thinklength = -1;
                                                        isThinkOpen = true;

                                                        if (chatfileLoadingWindow.IsVisible)
                                                        {
                                                            chatfileLoadingWindow.Hide();
                                                        }
                                                        if (!chatfileAnswerWindow.IsVisible)
                                                        {
                                                            chatfileAnswerWindow.Show();
                                                        }

                                                        //换行替换标准化 
                                                        thinkContent = Regex.Replace(thinkContent, @"\n+", m => m.Value.Length == 1 ? "" : "<br>");

                                                        // false marks the think text as still in progress.
                                                        chatfileAnswerWindow.ShowIndepthAiThink(thinkContent, false);
                                                        return;
                                                    }
                                                    else
                                                    {
                                                        // There is no think block. The buffered text is put
                                                        // in front of this chunk and handled as answer text,
                                                        // so nothing buffered is lost.
                                                        thinklength = -1;
                                                        currentMessageStr = (thinkContent + currentMessageStr).Replace("<br>", "\n").Replace("<br/>", "\n").Replace("<br />", "\n");
                                                    }

                                                }
                                                else
                                                {
                                                    thinkContent = (thinkContent + currentMessageStr).Replace("<br>", "\n").Replace("<br/>", "\n").Replace("<br />", "\n");
                                                    return;
                                                }
                                            }
                                            else if (isThinkOpen)
                                            {
                                                // The test runs on all think text so far plus this
                                                // chunk, so a closing tag split across two chunks is
                                                // still found.
                                                if ((thinkContent + currentMessageStr).Replace("<br>", "\n").Replace("<br/>", "\n").Replace("<br />", "\n").Trim().Contains("</think>"))
                                                {
                                                    thinkContent = (thinkContent + currentMessageStr).Replace("<br>", "\n").Replace("<br/>", "\n").Replace("<br />", "\n");
                                                    // Empty pieces are kept, so an empty think block
                                                    // leaves the answer part after it in strSpit[1].
                                                    var strSpit = thinkContent.Split(new string[] { "</think>" }, StringSplitOptions.None);
                                                    // thinkContent keeps only what came before the
                                                    // closing tag.
                                                    thinkContent = strSpit[0];

                                                    //换行替换标准化 
                                                    currentMessageStr = Regex.Replace(currentMessageStr, @"\n+", m => m.Value.Length == 1 ? "" : "<br>");

                                                    // true marks the think block as finished.
                                                    chatfileAnswerWindow.ShowIndepthAiThink(currentMessageStr.Replace("</think>", ""), true);

                                                    // Text after the closing tag becomes this chunk's
                                                    // answer text and goes on to the answer handling
                                                    // below.
                                                    currentMessageStr = (strSpit.Length > 1) ? strSpit[1] : "";
                                                    isThinkOpen = false;

                                                }
                                                else
                                                {
                                                    // While the think block is open, the full text is
                                                    // collected but only this chunk is shown, after
                                                    // newline normalizing. For example, "a\nb\n\nc"
                                                    // becomes "ab<br>c".
                                                    thinkContent = (thinkContent + currentMessageStr).Replace("<br>", "\n").Replace("<br/>", "\n").Replace("<br />", "\n");

                                                    //换行替换标准化 
                                                    currentMessageStr = Regex.Replace(currentMessageStr, @"\n+", m => m.Value.Length == 1 ? "" : "<br>");

                                                    chatfileAnswerWindow.ShowIndepthAiThink(currentMessageStr, false);
                                                    return;
                                                }

                                            }
                                        }


                                        // resultContent holds the full answer so far; it is used
                                        // by the completion callback and the no-answer check.
                                        resultContent += currentMessageStr;
                                        resultContent = resultContent.Replace("<br>", "\n").Replace("<br/>", "\n").Replace("<br />", "\n");

                                        // This is the prefix phase: nothing is shown until five
                                        // trimmed characters can be compared with the no-answer
                                        // prefix.
                                        if (baseLength != -1)
                                        {
                                            // Short starts are held in noAnswerContent. Example:
                                            // "找不" (2 characters) is held, and then "到答案" brings
                                            // the total to 5.
                                            if (baseLength != -1 && resultContent.Trim().Length < baseLength)
                                            {
                                                noAnswerContent += currentMessageStr;
                                                noAnswerContent = noAnswerContent.Replace("<br>", "\n").Replace("<br/>", "\n").Replace("<br />", "\n");
                                                return;
                                            }
                                            else
                                            {
                                                baseLength = -1;
                                                // If the answer opens with this prefix,
                                                // noAnswerFound stops all later display, and the
                                                // completion callback reports no answer.
                                                if (resultContent.Trim().StartsWith("找不到答案"))
                                                {
                                                    noAnswerFound = true;
                                                    return;
                                                }
                                                else
                                                {
                                                    // The held-back text is released together with this
                                                    // chunk, so the first display shows everything
                                                    // received so far.
                                                    currentMessageStr = noAnswerContent + currentMessageStr;
                                                    currentMessageStr = currentMessageStr.Replace("<br>", "\n").Replace("<br/>", "\n").Replace("<br />", "\n");
                                                }
                                            }
                                        }

                                        if (!string.IsNullOrEmpty(resultContent))
                                        {
                                            if (chatfileLoadingWindow.IsVisible)
                                            {
                                                // isCloseLoading records that this method closed the
                                                // loading window, and it is passed back in the
                                                // CompletionResult.
                                                chatfileLoadingWindow.CloseChatfileLoadingWindow();
                                                isCloseLoading = true;
                                            }
                                            if (!chatfileAnswerWindow.IsVisible)
                                            {
                                                chatfileAnswerWindow.Show();
                                            }
                                            // Only the new chunk is passed here; the answer window
                                            // adds it to what it already shows.
                                            chatfileAnswerWindow.ShowIdepathAiAnswer(currentMessageStr);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                LogHelper.ExceptionLog("Chat", "get IndepthAi robot answer fail ", ex.Message);
                                indepthAiInfo.answer = resultContent;
                                indepthAiInfo.error = ex.Message;
                                // Any failure while handling a chunk completes the task as failed.
                                // A later result from the completion callback is then ignored.
                                tcs.TrySetResult(new CompletionResult() { Success = false, Error = ex.Message, IsCloseLoading = isCloseLoading, ResultContent = resultContent, KbStr = aiKbStr });
                            }
                        });
                    }, (completionResult) =>
                    {
                        // Completion runs on the UI thread as well. Because the results use
                        // TrySetResult, it has no effect if a chunk failure already completed the
                        // task.
                        Dispatcher.Invoke(() =>
                        {
                        if (completionResult.Success)
                        {
                            // A cancelled query is reported with the server's Success and with
                            // empty content, so ExecuteSearchByIndex treats it as an answer.
                            if (completionResult.CancelQuery)
                            {
                                indepthAiInfo.answer = "";
                                indepthAiInfo.error = "Cancel query.";
                                if (chatfileLoadingWindow.IsVisible)
                                {
                                    chatfileLoadingWindow.CloseChatfileLoadingWindow();
                                    isCloseLoading = true;
                                }
                                tcs.TrySetResult(new CompletionResult() { Success = completionResult.Success, Error = "Cancel query.", IsCloseLoading = isCloseLoading, ResultContent = "", KbStr = "" });
                                return;
                            }
                            indepthAiInfo.answer = noAnswerFound ? "" : resultContent;
                            // The stored error becomes "no answer." when the prefix was found or
                            // the text is blank; otherwise the server's error is kept.
                            indepthAiInfo.error = noAnswerFound || string.IsNullOrEmpty(resultContent.Trim()) ? "no answer." : completionResult.Error;
                            // If baseLength is still 5, fewer than five trimmed characters
                            // arrived, so nothing was shown yet. A short answer such as "OK" is
                            // displayed in full here.
                            if (baseLength != -1)
                            {
                                if (!noAnswerFound && !string.IsNullOrEmpty(resultContent.Trim()))
                                {
                                    if (chatfileLoadingWindow.IsVisible)
                                    {
                                        chatfileLoadingWindow.CloseChatfileLoadingWindow();
                                        isCloseLoading = true;
                                    }
                                    if (!chatfileAnswerWindow.IsVisible)
                                    {
                                        chatfileAnswerWindow.Show();
                                    }
                                    chatfileAnswerWindow.ShowIdepathAiAnswer(resultContent);
                                }
                            }

                            // Success needs all three: no no-answer prefix, non-blank text and
                            // server success.
                            tcs.TrySetResult(new CompletionResult() { Success = !noAnswerFound && !string.IsNullOrEmpty(resultContent.Trim()) && completionResult.Success, Error = noAnswerFound || string.IsNullOrEmpty(resultContent.Trim()) ? "no answer." : completionResult.Error, IsCloseLoading = isCloseLoading, ResultContent = noAnswerFound ? "" : resultContent, KbStr = aiKbStr });
                        }
                        else
                        {
                            LogHelper.ExceptionLog("Chat", "get IndepthAi robot fail ", completionResult.Error);
                            indepthAiInfo.answer = noAnswerFound ? "" : resultContent;
                            indepthAiInfo.error = completionResult.Error;
                            // This is the same late display for a short answer when the stream
                            // fails before five characters arrive.
                            if (baseLength != -1)
                            {
                                if (!noAnswerFound && !string.IsNullOrEmpty(resultContent))
                                {
                                    if (chatfileLoadingWindow.IsVisible)
                                    {
                                        chatfileLoadingWindow.CloseChatfileLoadingWindow();
                                        isCloseLoading = true;
                                    }
                                    if (!chatfileAnswerWindow.IsVisible)
                                    {
                                        chatfileAnswerWindow.Show();
                                    }
                                    chatfileAnswerWindow.ShowIdepathAiAnswer(resultContent);
                                }
                            }

                            // Worked case: the server fails after "Restart the service" was
                            // streamed. Success becomes true and the error is kept, so the partial
                            // answer stops the fallback chain.
                            tcs.TrySetResult(new CompletionResult() { Success = noAnswerFound || string.IsNullOrEmpty(resultContent.Trim()) ? completionResult.Success : true, Error = completionResult.Error, IsCloseLoading = isCloseLoading, ResultContent = noAnswerFound ? "" : resultContent, KbStr = aiKbStr });
                        }
                        });
                    }, () => { return false; });
                }
                catch (Exception ex)
                {
                    // Failures while building or starting the request are caught here, outside the
                    // stream callbacks, and reported as Success = false.
                    LogHelper.ExceptionLog("Chat", "get IndepthAi robot error", ex.Message);
                    indepthAiInfo.answer = resultContent;
                    indepthAiInfo.error = ex.Message;
                    tcs.SetResult(new CompletionResult() { Success = false, Error = ex.Message, IsCloseLoading = isCloseLoading, ResultContent = "", KbStr = aiKbStr });
                }
            });
            return tcs.Task;
        }

        /// <summary>
        /// The loading window raises this event to start a direct ChatFile search on the current
        /// form text.
        /// </summary>
        private void ChatfileLoadingWindow_ChatfileFindAnswer(object sender, EventArgs e)
        {
            ChatfileSearch();
        }

        /// <summary>
        /// Logs the article opened from the answer window and then shows it. KbLog collects ids
        /// separated by commas, e.g. "12,34,".
        /// </summary>
        private void ChatfileAnswerWindow_TextMouseLeftButtonDownEvent(object sender, EventArgs e)
        {
            ChatfileAnswerWindow window = sender as ChatfileAnswerWindow;
            // The search text is capped at 200 characters. The same cap is applied before the
            // comparison below, so the two values match.
            string searchText = kbSearch.happenedEvent.Length > 200 ? kbSearch.happenedEvent.Substring(0, 200) : kbSearch.happenedEvent;
            // When program, search text or error message has changed since the last logged click,
            // the id log and the best-click flag start over. This way KbLog only holds ids for the
            // current search.
            if (_searchInvalidLog.Program != kbSearch.programName || _searchInvalidLog.SearchText != searchText || _searchInvalidLog.ErrorMessage != kbSearch.msg)
            {
                KbLog = new StringBuilder();
                clickBest = "N";
            }
            _searchInvalidLog.Program = kbSearch.programName;
            _searchInvalidLog.ErrorMessage = kbSearch.msg;
            _searchInvalidLog.SearchText = searchText;
            _searchInvalidLog.searchResultCount = _searchResultLog.ResultCount;
            KbLog.Append(window._kbInfo.id.ToString());
            KbLog.Append(",");
            clickBest = "Y";
            ShowResultCore("", true, window._kbInfo.id.ToString());
        }

        /// <summary>
        /// Same logging and display as the answer-window click, but the id comes from a clicked
        /// reference link.
        /// </summary>
        private void ChatfileAnswerWindow_ChatfileReferenceTextClick(object sender, EventArgs e)
        {
            ChatfileReferenceControlText referenceControlText = sender as ChatfileReferenceControlText;
            string searchText = kbSearch.happenedEvent.Length > 200 ? kbSearch.happenedEvent.Substring(0, 200) : kbSearch.happenedEvent;
            if (_searchInvalidLog.Program != kbSearch.programName || _searchInvalidLog.SearchText != searchText || _searchInvalidLog.ErrorMessage != kbSearch.msg)
            {
                KbLog = new StringBuilder();
                clickBest = "N";
            }
            _searchInvalidLog.Program = kbSearch.programName;
            _searchInvalidLog.ErrorMessage = kbSearch.msg;
            _searchInvalidLog.SearchText = searchText;
            _searchInvalidLog.searchResultCount = _searchResultLog.ResultCount;
            KbLog.Append(referenceControlText.kbId);
            KbLog.Append(",");
            clickBest = "Y";
            ShowResultCore("", true, referenceControlText.kbId);
        }

        /// <summary>
        /// Builds the ChatFile query text, capped at 250 characters.
        /// </summary>
        private string MergeChatfileSearchContent()
        {
            string mergeContent = "";
            // For special products the program field and the happened-event field are combined,
            // and values that mean "none" are skipped. Other products use the issue description
            // alone.
            if (checkSpecialProduct(_baseInfo.ProductCode))
            {
                string happenContent = txtHappen.Text.Trim();
                string programContentStr = txtProgram.Editor.Text.Trim();
                if (!string.IsNullOrEmpty(programContentStr) && !CheckStringIsNone(programContentStr))
                {
                    mergeContent = programContentStr;
                }
                if (!CheckStringIsNone(happenContent))
                {
                    // Example: program "AP001" with happened text "save fails" gives "AP001,save
                    // fails". If the happened text already contains "AP001", it is used alone.
                    if (!string.IsNullOrEmpty(mergeContent) && !happenContent.Contains(mergeContent))
                    {
                        mergeContent = mergeContent + "," + happenContent;
                    }
                    else
                    {
                        mergeContent = happenContent;
                    }
                }
                mergeContent = mergeContent.Length > 250 ? mergeContent.Substring(0, 250) : mergeContent;
            }
            else
            {
                mergeContent = textIssueDesc.Text.Trim();
                mergeContent = mergeContent.Length > 250 ? mergeContent.Substring(0, 250) : mergeContent;
            }
            return mergeContent;
        }

        /// <summary>
        /// Direct ChatFile search with its own response handlers. Unlike GetChatfileAnswerAsync, it
        /// returns no task and does not null indepthAiInfo.
        /// </summary>
        private void ChatfileSearch()
        {
            // The merged text is kept in ChatfileSearchContent, which ExecuteSearchByIndex sends
            // to both engines.
            ChatfileSearchContent = MergeChatfileSearchContent();
            AsyncRequestExecuter<ResBase> chatfileSearchAsyncRequestExcuter = new AsyncRequestExecuter<ResBase>();
            chatfileSearchAsyncRequestExcuter.ConfigureRequest(_knowledgeBaseService.ChatfileSearch(_sid.ToString(), ChatfileSearchContent, _baseInfo.ProductCode, _language, _serviceRegion, "CN".Equals(_serviceRegion) ? "CN" : "TW", "issueOptimumSolution", true, true)).UseResponseHander(ChatfileSearchResponseHandler).Error(ChatfileSearchRequestErrorHandler).SetFinallyHandler(() =>
            {
                // The finally handler closes the loading window on the UI thread once the request
                // ends, whether it succeeded or not.
                Dispatcher.Invoke(() =>
                {
                    if (chatfileLoadingWindow.IsVisible)
                    {
                        chatfileLoadingWindow.CloseChatfileLoadingWindow();
                    }
                });
            }).Execute();
        }

        /// <summary>
        /// Returns true only on an exact match with either Chinese single-character form or "none"
        /// in any letter case. It does not trim, and the empty string does not count as none.
        /// </summary>
        private bool CheckStringIsNone(string content)
        {
            if ("无".Equals(content) || "無".Equals(content) || "none".Equals(content, StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same response classification as ChatfileSearchAsyncResponseHandler, but indepthAiInfo is
        /// left as it was.
        /// </summary>
        private void ChatfileSearchResponseHandler(ResBase response)
        {
            chatfileInfo = new ChatfileInfo();
            if (response.Code == "0")
            {
                try
                {
                    if (response.Data != null)
                    {
                        ChatFileReponse chatFileReponse = JsonHelper.DeserializeJsonToObject<ChatFileReponse>(JsonHelper.SerializeObject(response.Data));
                        if (!string.IsNullOrEmpty(chatFileReponse.answer))
                        {
                            chatfileInfo.answer = chatFileReponse.answer;
                            chatfileInfo.invalidChatFileAnswer = false;
                            chatfileInfo.original_answer = chatFileReponse.original_answer;
                        }
                        else if (!string.IsNullOrEmpty(chatFileReponse.original_answer))
                        {
                            chatfileInfo.answer = chatFileReponse.answer;
                            chatfileInfo.invalidChatFileAnswer = true;
                            chatfileInfo.original_answer = chatFileReponse.original_answer;
                        }
                        else
                        {
                            chatfileInfo.invalidChatFileAnswer = true;
                            chatfileInfo.error = "No answer found in the recalled chunks. " + response.Data.ToString();
                        }
                        chatfileInfo.knowledgeList = chatFileReponse.knowledgeList;
                    }
                    else
                    {
                        chatfileInfo.error = "Client error, unable to receive the returned message. " + response.ErrMsg.ToString();
                        LogHelper.ExceptionLog(LOG_NAME, "response.Data is null", "");
                    }
                }
                catch (Exception ex)
                {
                    chatfileInfo.error = "Client error, unable to receive the returned message. " + ex.ToString();
                    LogHelper.ExceptionLog(LOG_NAME, "chatfile API response error", ex);
                }
            }
            else
            {
                if (response.Code == "18")
                {
                    chatfileInfo.error = response.Data.ToString();
                }
                else if (response.Code == "19")
                {
                    chatfileInfo.error = "Client error, unable to receive the returned message. responst Code:19 " + response.ErrMsg.ToString();
                }
                else if (response.Code == "20")
                {
                    chatfileInfo.error = "Client error, unable to receive the returned message. responst Code:20 " + response.ErrMsg.ToString();
                }
                else
                {
                    chatfileInfo.error = "Client error, unable to receive the returned message. " + response.ErrMsg.ToString();
                }
                LogHelper.ExceptionLog(LOG_NAME, "chatfile API response code fail", new Exception(response.ErrMsg));
            }
        }

        private void DisplayChatfileLoading()
        {
        }

        private void RemoveChatfileLoading()
        {
        }

        /// <summary>
        /// Request error handler for ChatfileSearch. It leaves answer null and puts the exception
        /// text into error.
        /// </summary>
        private void ChatfileSearchRequestErrorHandler(IRestResponse<ResBase> response)
        {
            chatfileInfo = new ChatfileInfo();
            chatfileInfo.error = response.ErrorException.ToString();
            LogHelper.ExceptionLog(LOG_NAME, "chatfile API response error. " + response.ErrorMessage, response.ErrorException);
        }

        /// <summary>
        /// Reads the first knowledge-base result into a new _topKbInfo. If the list is empty, it
        /// returns an empty KbInfo and leaves bestKbId unchanged.
        /// </summary>
        private KbInfo getTopKb()
        {
            _topKbInfo = new KbInfo();
            if (listKnowledgeBase.Items.Count > 0)
            {
                // The first item's container content is read as an IssueKbSearchItemControl, and
                // the title, text and id are taken from it.
                IssueKbSearchItemControl temp = ((ListBoxItem)listKnowledgeBase.ItemContainerGenerator.ContainerFromIndex(0)).Content as IssueKbSearchItemControl;
                _topKbInfo.title = temp.Title;
                _topKbInfo.contentNoHtml = temp.Context;
                _topKbInfo.id = temp.KnowledgeBaseId;
                // bestKbId is set from the top result's id.
                bestKbId = _topKbInfo.id.ToString();
            }
            return _topKbInfo;
        }
    }
}
