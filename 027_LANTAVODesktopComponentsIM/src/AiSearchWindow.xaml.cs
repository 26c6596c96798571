/*
 * Drives a dialog that answers the query in txtAiSearchText by running the configured search ways
 * in searchOrder one after another until one produces an answer. Way "1" calls a knowledge-base
 * chat-file search through a callback-style request. Way "2" streams an answer from a reply
 * service chunk by chunk. Each way is wrapped in a TaskCompletionSource so that
 * ExecuteSearchByIndex can chain them, moving to the next index on failure or an empty answer.
 * Streamed text is filtered for a leading think block and a no-answer prefix, rendered from
 * Markdown into a FlowDocument, and scanned for URLs that become clickable hyperlinks.
 * Recommending returns the result text through DialogResult, and closing the window writes an
 * operation log.
 */
using Markdig;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Threading;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.ChatFile.Model;
using LANTAVO.Desktop.RestfulService.IndepthAi.Model;
using LANTAVO.Desktop.RestfulService.KnowledgeBase;
using LANTAVO.Desktop.RestfulService.KnowledgeBase.Implement;
using LANTAVO.Desktop.RestfulService.Record;
using LANTAVO.Desktop.RestfulService.StreamReply;
using LANTAVO.Desktop.RestfulService.StreamReply.Model;
using LANTAVO.Desktop.WPF.Utility;
using HtmlToXaml = LANTAVO.Desktop.Components.Core.HtmlToXamlConverter;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// AiSearchWindow.xaml 的互動邏輯
    /// </summary>
    public partial class AiSearchWindow : WindowBase
    {

        /// <summary>
        /// Backing field for LinkRegex; it stays null until the first paragraph is scanned for
        /// URLs, then holds the single Regex instance reused for every later match.
        /// </summary>
        private static Regex _linkRegex;

        /// <summary>
        /// 延遲初始化正則（只初始化一次）
        /// </summary>
        private static Regex LinkRegex
        {
            get
            {
                if (_linkRegex == null)
                {
                    _linkRegex = new Regex(LINKREGEXSTRING, RegexOptions.IgnoreCase);
                }
                return _linkRegex;
            }
        }
        /// <summary>
        /// Numeric id of the current user, taken in init() and sent as a string with the chat-file
        /// search.
        /// </summary>
        private long _sid;

        /// <summary>
        /// The region drives two branches: a "CN" region sends "CN" as the chat-file region
        /// argument (any other region sends "TW"), and only outside "CN" are streamed chunks tagged
        /// text_reply diverted into the KbStr buffer instead of being displayed.
        /// </summary>
        private string _serviceRegion = "";
        private string _language = "";
        private string _productCode = "";
        /// <summary>
        /// Category under which this window's exceptions and operations are logged; it is also
        /// passed as the tag of the close-operation log.
        /// </summary>
        private string LOG_NAME = "AiSearch";
        /// <summary>
        /// When true, a chat-file answer counts only if at least one returned knowledge entry has a
        /// non-empty original_knowledge_subject; otherwise the answer is blanked and the next
        /// search way is tried.
        /// </summary>
        private bool _checkInvalidKnowledgeNo;
        /// <summary>
        /// Re-entry guard, set while a search chain runs so the search and recommend handlers
        /// return immediately; it is cleared when the first streamed text appears or when the whole
        /// chain finishes.
        /// </summary>
        private bool isSearchLoading;
        /// <summary>
        /// Opening time in yyyy/MM/dd HH:mm:ss form, stamped in init() and sent with the close log.
        /// </summary>
        private string _openWindowTime = "";
        /// <summary>
        /// Session and message ids of the MessageBase the window was opened for; they are only used
        /// in the close-operation log.
        /// </summary>
        private string _applyId = "";
        private string _messageId = "";
        /// <summary>
        /// _source is the origin passed in by the caller. _searchSource is set by
        /// ExecuteSearchByIndex to the display name of the way currently running, so after the
        /// chain it names the last way tried.
        /// </summary>
        private string _source = "";
        private string _searchSource = "";
        /// <summary>
        /// _searchText is the trimmed query, captured at construction and refreshed at each search
        /// start. _searchResult is the answer produced by the successful way, or the no-answer
        /// text; at close it decides whether the user edited the result.
        /// </summary>
        private string _searchText = "";
        private string _searchResult = "";
        /// <summary>
        /// 推薦內容
        /// </summary>
        public string recommendContentTouser;
        /// <summary>
        /// Dark grey used for the plain-text runs that ProcessParagraph rebuilds around URLs, so
        /// split runs share one colour.
        /// </summary>
        private Brush _contentBrush = new SolidColorBrush(Color.FromRgb(51, 51, 51));
        /// <summary>
        /// Ordered search-way codes that ExecuteSearchByIndex walks by index, handling "1"
        /// (chat-file) and "2" (streamed AI); a null or empty list stops doAiSearch with a message.
        /// </summary>
        private List<string> searchOrder;
        /// <summary>
        /// Shared state. The response and error handlers replace it with a fresh instance, and the
        /// finally handler in GetChatfileAnswerAsync reads its answer; GetIndepthAiAnswer sets it
        /// to null.
        /// </summary>
        private ChatfileInfo chatfileInfo;
        /// <summary>
        /// Replaced at each streamed search and filled with the final answer and error text when
        /// the stream ends or fails.
        /// </summary>
        private IndepthAiInfo indepthAiInfo;
        private IKnowledgeBaseService _knowledgeBaseService;
        /// <summary>
        /// Stays null unless the user recommends the result, in which case it becomes true; the
        /// close log records it either way.
        /// </summary>
        private bool? _isRecommend = null;

        private bool forceStopFlag = false;
        /// <summary>
        /// URL pattern: a scheme of http, ftp or https, then "://", then one or more word
        /// characters, '+', '?' or '.', then an optional run of letters, digits, CJK ideographs and
        /// common URL punctuation. Every match is still checked with Uri.TryCreate before it
        /// becomes a link.
        /// </summary>
        private const string LINKREGEXSTRING = @"(http|ftp|https)://([\w+?\.\w+])+([a-zA-Z0-9\u4E00-\u9FA5\~\!\@\#\$\%\^\&\*\(\)_\-\=\+\\\/\?\.\:\;\'\,]*)?";

        /// <summary>
        /// Reply service, created on first use through StreamReplySrv and reused for every streamed
        /// search of this window.
        /// </summary>
        private IStreamReplyService _streamReplySrv;
        /// <summary>
        /// Passed as the session argument of every streamed search; nothing in this window assigns
        /// it after initialisation.
        /// </summary>
        private string askSessionId = "";
        /// <summary>
        /// Accumulates every displayed chunk of the streamed answer. ShowIdepathAiAnswer re-renders
        /// the whole buffer each time, and doAiSearch clears it before a new search.
        /// </summary>
        private StringBuilder _streamingContent = new StringBuilder();
        private IStreamReplyService StreamReplySrv => _streamReplySrv ?? (_streamReplySrv = new StreamReplyService());
        /// <summary>
        /// Default constructor
        /// </summary>
        public AiSearchWindow()
        {
            // Only builds the XAML controls; init() is not called, so services, session values and
            // the search order stay at their field defaults.
            InitializeComponent();
        }
        /// <summary>
        /// Parameterized constructor
        /// </summary>
        /// <param name="messageBase"></param>
        /// <param name="searchText"></param>
        /// <param name="productCode"></param>
        /// <param name="source"></param>
        /// <param name="searchOrder"></param>
        /// <param name="checkInvalidKnowledgeNo"></param>
        public AiSearchWindow(MessageBase messageBase, string searchText, string productCode, string source, List<string> searchOrder, bool checkInvalidKnowledgeNo)
        {
            InitializeComponent();
            // init() must run before the assignments below. It clears the search box and sets
            // searchOrder to null, so calling it afterwards would wipe the caller's values.
            init();
            txtAiSearchText.Text = searchText;
            // Reads the text back from the box and trims it, so _searchText matches what a later
            // search captures after trimming.
            this._searchText = this.txtAiSearchText.Text.Trim();
            this.searchOrder = searchOrder;
            this._source = source;
            this._applyId = messageBase.SessionId;
            this._messageId = messageBase.MessageId;
            this._productCode = productCode;
            this._checkInvalidKnowledgeNo = checkInvalidKnowledgeNo;
        }

        /// <summary>
        /// window loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WindowBase_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void init()
        {
            // Resets the window to its idle state: the loading indicator and search-way label are
            // hidden, and the query, result document and recommendation are emptied.
            this._openWindowTime = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
            isSearchLoading = false;
            tbSearchWay.Text = "";
            searchLoading.Visibility = Visibility.Collapsed;
            tbSearchWay.Visibility = Visibility.Collapsed;
            recommendContentTouser = "";
            txtAiSearchText.Text = "";

            // Empties the result document by setting the text of a range that spans the whole
            // document to an empty string.
            TextRange textRange = new TextRange(txtAiSearchResult.Document.ContentStart, txtAiSearchResult.Document.ContentEnd);
            textRange.Text = string.Empty;

            searchOrder = null;
            // A per-window knowledge-base client plus the language, region and user id of the
            // current session; these values go into every request this window builds.
            _knowledgeBaseService = new KnowledgeBaseService();
            _language = UserSession.Current.Language;
            _serviceRegion = UserSession.Current.ServiceRegion;
            _sid = ChatConst.CurrentUser.Sid;
        }
        /// <summary>
        /// recommend button 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRecommend_Click(object sender, RoutedEventArgs e)
        {
            // Ignored while a search is in progress.
            if (isSearchLoading)
            {
                return;
            }
            TextRange textRangeResult = new TextRange(txtAiSearchResult.Document.ContentStart, txtAiSearchResult.Document.ContentEnd);
            // The result text is read through a TextRange over the whole document; a blank or
            // whitespace-only result shows the noAiSearchResult message instead of recommending.
            if (string.IsNullOrEmpty(textRangeResult.Text.Trim()))
            {
                ScpMessageBox.Show(this.TryFindResource("noAiSearchResult") as string, MessageBoxImage.Asterisk);
                return;
            }
            else
            {
                recommendContent();
            }
        }
        /// <summary>
        /// AI search
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAiSearch_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (isSearchLoading)
            {
                return;
            }
            // A query that is blank after trimming shows the inputAiSearchText2 prompt and starts
            // nothing.
            if (string.Equals("", this.txtAiSearchText.Text.Trim()))
            {
                ScpMessageBox.Show(this.TryFindResource("inputAiSearchText2") as string, MessageBoxImage.Asterisk);
                return;
            }
            else
            {
                doAiSearch();
            }
        }


        /// <summary>
        /// do Ai Search
        /// </summary>
        private void doAiSearch()
        {
            // Without any configured search way the chain cannot start, so the user is told and
            // the UI stays unchanged.
            if (searchOrder == null || searchOrder.Count <= 0)
            {
                //"Please configure search method. "
                ScpMessageBox.Show(this.TryFindResource("noAiSearchWay") as string, MessageBoxImage.Asterisk);
                return;
            }
            // Captures the query and locks the UI: both boxes become read-only and both buttons
            // are disabled until the chain ends. The previous streamed buffer and the result
            // document are emptied so the new answer starts from nothing.
            _searchText = this.txtAiSearchText.Text.Trim();
            isSearchLoading = true;
            searchLoading.Visibility = Visibility.Visible;
            _streamingContent.Clear();
            txtAiSearchText.IsReadOnly = true;
            txtAiSearchResult.IsReadOnly = true;
            btnRecommend.IsEnabled = false;
            btnAiSearch.IsEnabled = false;
            TextRange textRange = new TextRange(txtAiSearchResult.Document.ContentStart, txtAiSearchResult.Document.ContentEnd);
            textRange.Text = string.Empty;
            try
            {
                int index = 0;
                // Starts the chain at the first search way. ContinueWith is given no scheduler, so
                // the continuation may run off the UI thread; restoring the controls therefore
                // goes through Dispatcher.Invoke. It runs however the chain ends, whether an
                // answer was found or not.
                ExecuteSearchByIndex(index).ContinueWith(_ =>
                {
                   
                    // 處理搜尋結果
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        isSearchLoading = false;
                        tbSearchWay.Text = "";
                        tbSearchWay.Visibility = Visibility.Collapsed;
                        searchLoading.Visibility = Visibility.Collapsed;
                        txtAiSearchText.IsReadOnly = false;
                        txtAiSearchResult.IsReadOnly = false;
                        btnRecommend.IsEnabled = true;
                        btnAiSearch.IsEnabled = true;
                    }));
                });
            }
            catch (Exception ex)
            {
                // Only exceptions thrown while starting the chain land here; failures inside the
                // asynchronous steps surface through their tasks. The UI is unlocked exactly as in
                // the continuation.
                LogHelper.ExceptionLog(LOG_NAME, "doAiSearch error. ", ex);
                this.Dispatcher.Invoke(new Action(() =>
                {
                    isSearchLoading = false;
                    tbSearchWay.Text = "";
                    tbSearchWay.Visibility = Visibility.Collapsed;
                    searchLoading.Visibility = Visibility.Collapsed;
                    txtAiSearchText.IsReadOnly = false;
                    txtAiSearchResult.IsReadOnly = false;
                    btnRecommend.IsEnabled = true;
                    btnAiSearch.IsEnabled = true;
                }));
            }
        }
        /// <summary>
        /// Chatfile search response handler
        /// </summary>
        /// <param name="response"></param>
        private void ChatfileSearchResponseHandler(ResBase response)
        {

            // Every call starts from a new ChatfileInfo, so nothing from an earlier search
            // survives. Any path that does not end with a usable answer leaves answer empty or
            // null, which ExecuteSearchByIndex treats as a signal to try the next way.
            chatfileInfo = new ChatfileInfo();
            // "0" is the success code; any other code blanks the answer and records an error text.
            if (response.Code == "0")
            {
                try
                {
                    if (response.Data != null)
                    {
                        // The untyped Data object is serialised to JSON and parsed back as
                        // ChatFileReponse to obtain the typed response.
                        ChatFileReponse res = JsonHelper.DeserializeJsonToObject<ChatFileReponse>(JsonHelper.SerializeObject(response.Data, true, false, "yyyy-MM-dd HH:mm:ss"));
                        if (res == null)
                        {
                            chatfileInfo.answer = "";
                            chatfileInfo.invalidChatFileAnswer = true;
                            chatfileInfo.error = "No answer found in the recalled chunks. " + response.Data.ToString();
                            return;
                        }
                        // There are three outcomes. A non-empty answer is accepted, subject to the
                        // knowledge check. An empty answer that has an original_answer stores that
                        // text but is marked invalid. Otherwise the answer is left empty with an
                        // error.
                        if (!string.IsNullOrEmpty(res.answer))
                        {
                            chatfileInfo.answer = res.answer;
                            chatfileInfo.invalidChatFileAnswer = false;
                            chatfileInfo.original_answer = res.original_answer;
                            //校验知识库知识是否有效
                            bool hasChatfileKnowledge = false;
                            if (res.knowledgeList != null)
                            {
                                // Looks for any knowledge entry with a non-empty
                                // original_knowledge_subject. The return only ends the current
                                // lambda call, so the scan continues, but once the flag is true it
                                // stays true.
                                res.knowledgeList.ForEach(x => {
                                    if (x.original_knowledge_subject != null && !string.IsNullOrEmpty(x.original_knowledge_subject))
                                    {
                                        hasChatfileKnowledge = true;
                                        return;
                                    }
                                });
                            }
                            // Example: with the check enabled and a knowledgeList whose entries
                            // all have empty subjects, a non-empty answer is still blanked here,
                            // so GetChatfileAnswerAsync yields "" and the next search way runs.
                            if (_checkInvalidKnowledgeNo && !hasChatfileKnowledge)
                            {
                                //有答案但知识缺少编号则认为无答案
                                chatfileInfo.answer = "";
                                chatfileInfo.invalidChatFileAnswer = true;
                                chatfileInfo.original_answer = res.original_answer;
                                chatfileInfo.error = "get chatfile knowledge is invaild.";
                                LogHelper.OperationLog("Chat", "get chatfile knowledge is invaild.");
                            }
                        }
                        else if (!string.IsNullOrEmpty(res.original_answer))
                        {
                            // Here res.answer is null or empty, so the returned answer is empty
                            // and the search moves on even though original_answer is stored.
                            chatfileInfo.answer = res.answer;
                            chatfileInfo.invalidChatFileAnswer = true;
                            chatfileInfo.original_answer = res.original_answer;
                        }
                        else
                        {
                            chatfileInfo.answer = "";
                            chatfileInfo.invalidChatFileAnswer = true;
                            chatfileInfo.error = "No answer found in the recalled chunks. " + response.Data.ToString();
                        }
                        // The knowledge list is kept for all three outcomes above; the early
                        // return for an unparseable response skips this line.
                        chatfileInfo.knowledgeList = res.knowledgeList;
                    }
                    else
                    {
                        chatfileInfo.answer = "";
                        chatfileInfo.error = "Client error, unable to receive the returned message. " + response.ErrMsg.ToString();
                        LogHelper.ExceptionLog(LOG_NAME, "response.Data is null", "");
                    }
                }
                catch (Exception e)
                {
                    // A parse or processing exception is logged and leaves an empty answer, so the
                    // search falls through to the next way instead of failing.
                    chatfileInfo.answer = "";
                    chatfileInfo.error = "Client error, unable to receive the returned message. " + e.ToString();
                    LogHelper.ExceptionLog(LOG_NAME, "chatfile API response error", e);
                }
            }
            else
            {
                chatfileInfo.answer = "";
                // Codes "18", "19" and "20" each get their own error text; for "18" the text comes
                // from response.Data rather than ErrMsg.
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
        ///<summary>
        /// Chatfile search Request error handler
        /// </summary>
        /// <param name="response"></param>
        private void ChatfileSearchRequestErrorHandler(RestSharp.IRestResponse<ResBase> response)
        {
            // Transport-level failure: a fresh ChatfileInfo with an empty answer, so the finally
            // handler completes the task with "" and the chain moves to the next way.
            chatfileInfo = new ChatfileInfo();
            chatfileInfo.answer = "";
            LogHelper.ExceptionLog(LOG_NAME, "chatfile API response error. " + response.ErrorMessage, response.ErrorException);
        }
        /// <summary>
        /// GetChatfileAnswerAsync
        /// </summary>
        /// <param name="aiSearchText"></param>
        /// <returns></returns>
        public Task<string> GetChatfileAnswerAsync(string aiSearchText)
        {
            // Adapts the callback-style request into a Task. The task completes only in the
            // finally handler, with whatever answer chatfileInfo holds at that moment.
            var tcs = new TaskCompletionSource<string>();
            // The region argument is "CN" when the session region is "CN" and "TW" for any other
            // region.
            new AsyncRequestExecuter<ResBase>()
                .ConfigureRequest(_knowledgeBaseService.ChatfileSearch(_sid.ToString(), aiSearchText.Trim(), _productCode, _language, _serviceRegion,
                    "CN".Equals(_serviceRegion) ? "CN" : "TW", "textServiceAiSearch"))
                .UseResponseHander(ChatfileSearchResponseHandler)
                .Error(ChatfileSearchRequestErrorHandler)
                .SetFinallyHandler(() =>
                {
                    // TrySetResult makes a second completion attempt harmless; the
                    // null-conditional yields null if chatfileInfo was never assigned.
                    tcs.TrySetResult(chatfileInfo?.answer);
                }).Execute();
            return tcs.Task;
        }

        /// <summary>
        /// get Indepth Ai Answer
        /// </summary>
        /// <param name="aiSearchText"></param>
        /// <returns></returns>
        private Task<CompletionResult> GetIndepthAiAnswer(string aiSearchText)
        {
            // The task is completed by whichever comes first: a chunk that throws, the
            // end-of-stream callback, or the outer catch. chatfileInfo is nulled so no chat-file
            // answer lingers from an earlier way.
            var tcs = new TaskCompletionSource<CompletionResult>();
            chatfileInfo = null;
            indepthAiInfo = new IndepthAiInfo();
            // The request runs on a thread-pool thread. Chunk handling is marshalled to the UI
            // thread with Dispatcher.Invoke, so the captured locals below are updated there in
            // arrival order.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                // Per-stream state captured by both callbacks: resultContent holds everything
                // accepted as answer, noAnswerContent holds text withheld before the no-answer
                // check, aiKbStr collects text_reply chunks outside CN, and isCloseLoading records
                // that the loading indicator was already hidden.
                bool isCloseLoading = false;
                string resultContent = "";
                string noAnswerContent = "";
                string aiKbStr = "";
                
                // think tags are not displayed to users and are kept out of Markdown/UI output.
                string thinkContent = "";
                try
                {
                    string reqStr = JsonHelper.SerializeObject(new IndepthAiRequest
                    {
                        searchContent = aiSearchText,
                        lang = this._language,
                        productCode = this._productCode,
                        serviceRegion = this._serviceRegion,
                        aiSource = "indepthAI",
                        source = "textServcie"
                    }, true, false, "yyyy-MM-dd HH:mm:ss");
                    // Minimum trimmed answer length before anything is shown. It equals the length
                    // of the five-character no-answer phrase checked later, so that phrase can be
                    // recognised before any of it appears; the value becomes -1 once decided.
                    int baseLength = 5;
                    // noAnswerFound makes later chunks be ignored and the final result empty.
                    // chunkFailed silences later chunks and the end callback because the task was
                    // already completed with a failure.
                    bool noAnswerFound = false;
                    bool chunkFailed = false;
                    // number of leading characters collected to detect an opening <think> tag; -1 once decided
                    int thinklength = 8;
                    // True between a detected opening <think> and its closing tag; chunks in that
                    // span go only to thinkContent.
                    bool isThinkOpen = false;
                    // After the request body come three callbacks: one per chunk, one at the end
                    // of the stream that receives a CompletionResult, and one that always returns
                    // false.
                    StreamReplySrv.IndepthAiSearch(UserSession.Current.AccessToken, askSessionId, reqStr, (string dataStr) =>
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            try
                            {
                                StreamDataVO obj = JsonHelper.DeserializeJsonToObject<StreamDataVO>(dataStr);
                                // Only chunks whose Action is "answer" are considered, and none at
                                // all once the answer was judged a no-answer or a chunk has
                                // failed.
                                if (!noAnswerFound && !chunkFailed && obj != null && obj.Action == "answer")
                                {
                                    string content = "";
                                    if (obj.Message != null)
                                    {
                                        //<br> => \n
                                        content = obj.Message.Replace("<br>", "\n").Replace("<br/>", "\n").Replace("<br />", "\n");
                                        // Outside the CN region, chunks whose MessageSource is
                                        // text_reply are stored in aiKbStr and never displayed.
                                        if (!"CN".Equals(_serviceRegion) && obj != null && obj.MessageSource != null && "text_reply".Equals(obj.MessageSource))
                                        {
                                            aiKbStr = aiKbStr + content;
                                        }
                                        else
                                        {
                                            //<think></think> content is collected but not displayed
                                            if (!isThinkOpen && thinklength != -1)
                                            {
                                                //Remove <br/> and parse data
                                                if ((thinkContent + content).Replace("<br>", "\n").Replace("<br/>", "\n").Replace("<br />", "\n").Trim().Length >= thinklength)
                                                {
                                                    // Example: chunks "<th" and "ink>Let me" arrive. The
                                                    // first gives a trimmed buffer of 3 characters,
                                                    // below 8, so it is only stored. The second makes
                                                    // "<think>Let me", which starts with the tag, so the
                                                    // tag is removed, "Let me" is kept as think text and
                                                    // nothing is shown.
                                                    if ((thinkContent + content).Replace("<br>", "\n").Replace("<br/>", "\n").Replace("<br />", "\n").Trim().StartsWith("<think>"))
                                                    {
                                                        thinkContent = (thinkContent + content).Replace("<br>", "\n").Replace("<br/>", "\n").Replace("<br />", "\n");
                                                        thinkContent = thinkContent.Replace("<think>", "");
                                                        thinklength = -1;
                                                        //Messages are collected but not displayed until the </think> closing tag appears
                                                        isThinkOpen = true;
                                                        return;
                                                    }
                                                    else
                                                    {
                                                        // The first 8 characters do not open a think block,
                                                        // so the buffered text is prepended to this chunk
                                                        // and displayed as normal content. thinkContent
                                                        // keeps its buffered value but is not read again,
                                                        // because thinklength is now -1.
                                                        thinklength = -1;
                                                        content = (thinkContent + content).Replace("<br>", "\n").Replace("<br/>", "\n").Replace("<br />", "\n");
                                                    }

                                                }
                                                else
                                                {
                                                    //Remove <br/> and parse data
                                                    thinkContent = (thinkContent + content).Replace("<br>", "\n").Replace("<br/>", "\n").Replace("<br />", "\n");
                                                    // Still fewer than 8 trimmed characters, so
                                                    // buffering continues and nothing is shown; if the
                                                    // stream ends here, the end callback appends this
                                                    // buffer to the answer.
                                                    return;
                                                }
                                            }
                                            else if (isThinkOpen)
                                            {
                                                // Once "</think>" appears, the text before it stays
                                                // think text and the text after it becomes this
                                                // chunk's displayable content. Example: buffer "Let
                                                // me" plus chunk " check</think>Hello" splits into
                                                // "Let me check" and "Hello".
                                                if ((thinkContent + content).Replace("<br>", "\n").Replace("<br/>", "\n").Replace("<br />", "\n").Trim().Contains("</think>"))
                                                {
                                                    //Remove <br/> and parse data
                                                    thinkContent = (thinkContent + content).Replace("<br>", "\n").Replace("<br/>", "\n").Replace("<br />", "\n");
                                                    string[] thinkarry = thinkContent.Split(new[] { "</think>" },StringSplitOptions.None);
                                                    thinkContent = thinkarry[0];
                                                    content = thinkarry.Length > 1 ? thinkarry[1] : "";
                                                    isThinkOpen = false;
                                                }
                                                else
                                                {
                                                    //Remove <br/> and parse data
                                                    thinkContent = (thinkContent + content).Replace("<br>", "\n").Replace("<br/>", "\n").Replace("<br />", "\n");
                                                    // No closing tag yet, so the chunk is absorbed into
                                                    // the think text and nothing is displayed.
                                                    return;
                                                }
                                            }

                                            // resultContent accumulates the whole displayable
                                            // answer, while content stays this chunk's part only;
                                            // content is what gets appended to the display buffer.
                                            resultContent += content;
                                            resultContent = resultContent.Replace("<br>", "\n").Replace("<br/>", "\n").Replace("<br />", "\n");

                                            if (baseLength != -1)
                                            {
                                                // hold back content while the answer is still shorter than baseLength
                                                if (baseLength != -1 && resultContent.Trim().Length < baseLength)
                                                {
                                                    // Example: a first chunk "找不到" gives 3 trimmed
                                                    // characters, below 5, so it is withheld here. A
                                                    // second chunk "答案。" lifts resultContent to 6
                                                    // characters starting with the no-answer phrase, so
                                                    // noAnswerFound is set and nothing is ever
                                                    // displayed.
                                                    noAnswerContent += content;
                                                    noAnswerContent = noAnswerContent.Replace("<br>", "\n").Replace("<br/>", "\n").Replace("<br />", "\n");
                                                    return;
                                                }
                                                else
                                                {
                                                    // From here on no text is withheld; the threshold is
                                                    // switched off with -1.
                                                    baseLength = -1;
                                                    // stop if the answer starts with "no answer found"
                                                    if (resultContent.Trim().StartsWith("找不到答案"))
                                                    {
                                                        noAnswerFound = true;
                                                        return;
                                                    }
                                                    else
                                                    {
                                                        // The answer is real, so the withheld text is
                                                        // released together with this chunk and the display
                                                        // starts from the beginning of the answer.
                                                        content = noAnswerContent + content;
                                                        content = content.Replace("<br>", "\n").Replace("<br/>", "\n").Replace("<br />", "\n");
                                                    }
                                                }
                                            }
                                            if (!string.IsNullOrEmpty(resultContent))
                                            {
                                                //hidden loading when has first aisearch result
                                                if (!isCloseLoading)
                                                {
                                                    // The first visible text hides the loading indicator
                                                    // exactly once, which also clears isSearchLoading
                                                    // before the chain completes. Dispatcher.Invoke
                                                    // called on the UI thread runs the action
                                                    // immediately.
                                                    isCloseLoading = true;
                                                    this.Dispatcher.Invoke(new Action(() =>
                                                    {
                                                        isSearchLoading = false;
                                                        tbSearchWay.Text = "";
                                                        tbSearchWay.Visibility = Visibility.Collapsed;
                                                        searchLoading.Visibility = Visibility.Collapsed;
                                                    }));
                                                }
                                                //show ai answer
                                                ShowIdepathAiAnswer(content);
                                            }

                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // A failing chunk completes the task with a failure that carries
                                // the text received so far. chunkFailed then silences later chunks
                                // and the end callback, so SetResult is not called a second time.
                                LogHelper.ExceptionLog("Chat", "get IndepthAi robot answer fail ", e.Message);
                                chunkFailed = true;
                                indepthAiInfo.answer = resultContent;
                                indepthAiInfo.error = e.Message;
                                tcs.SetResult(new CompletionResult { Success = false, Error = e.Message, IsCloseLoading = isCloseLoading, ResultContent = resultContent, KbStr = aiKbStr });
                            }
                        }));
                    }, (CompletionResult completionResult) =>
                    {
                        // Does nothing if a chunk already completed the task.
                        if (chunkFailed)
                        {
                            return;
                        }
                        // The stream ended before 8 trimmed characters were collected, so the
                        // buffered text never reached the think or display logic; it is appended
                        // here and checked for the no-answer prefix. Example: a whole answer "OK"
                        // is buffered, appended here, and shown below because baseLength is still
                        // 5.
                        if (thinklength != -1)
                        {
                            resultContent += thinkContent;
                            thinklength = -1;
                            if (resultContent.Trim().StartsWith("找不到答案"))
                            {
                                noAnswerFound = true;
                            }
                        }
                        if (completionResult.Success)
                        {
                            //query cancelled, stop loading
                            if (completionResult.CancelQuery)
                            {
                                // A cancelled query reports an empty result with the error "Cancel
                                // query." and the service's Success flag, and hides the loading
                                // indicator.
                                indepthAiInfo.answer = "";
                                indepthAiInfo.error = "Cancel query.";
                                isCloseLoading = true;
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    isSearchLoading = false;
                                    tbSearchWay.Text = "";
                                    tbSearchWay.Visibility = Visibility.Collapsed;
                                    searchLoading.Visibility = Visibility.Collapsed;
                                }));
                                tcs.SetResult(new CompletionResult { Success = completionResult.Success, Error = "Cancel query.", IsCloseLoading = isCloseLoading, ResultContent = "", KbStr = aiKbStr });
                                return;
                            }
                            // Eval Rule :return no answer
                            indepthAiInfo.answer = noAnswerFound ? "" : resultContent;
                            // An empty or whitespace-only answer counts as "no answer.", just like
                            // the no-answer prefix; otherwise the service's error text is passed
                            // through.
                            indepthAiInfo.error = noAnswerFound || string.IsNullOrEmpty(resultContent.Trim()) ? "no answer." : completionResult.Error;
                            // If baseLength is still 5, the answer stayed under 5 trimmed
                            // characters and was never displayed, so the complete text is shown
                            // now.
                            if (baseLength != -1 && !noAnswerFound && !string.IsNullOrEmpty(resultContent))
                            {
                                //hidden loading when has first aisearch result
                                if (!isCloseLoading)
                                {
                                    isCloseLoading = true;
                                    this.Dispatcher.Invoke(new Action(() =>
                                    {
                                        isSearchLoading = false;
                                        tbSearchWay.Text = "";
                                        tbSearchWay.Visibility = Visibility.Collapsed;
                                        searchLoading.Visibility = Visibility.Collapsed;
                                    }));
                                }
                                //show ai answer
                                this.Dispatcher.Invoke(new Action(() => ShowIdepathAiAnswer(resultContent)));
                            }
                            // return result
                            tcs.SetResult(new CompletionResult { Success = (!noAnswerFound && !string.IsNullOrEmpty(resultContent.Trim()) && completionResult.Success), Error = noAnswerFound || string.IsNullOrEmpty(resultContent.Trim()) ? "no answer." : completionResult.Error, IsCloseLoading = isCloseLoading, ResultContent = noAnswerFound ? "" : resultContent, KbStr = aiKbStr });
                        }
                        else
                        {
                            // The stream reported failure, but any text already received is still
                            // displayed and returned.
                            LogHelper.ExceptionLog("Chat", "get IndepthAi robot fail ", completionResult.Error);
                            indepthAiInfo.answer = noAnswerFound ? "" : resultContent;
                            indepthAiInfo.error = completionResult.Error;
                            if (baseLength != -1 && !noAnswerFound && !string.IsNullOrEmpty(resultContent))
                            {
                                //hidden loading when has first aisearch result
                                if (!isCloseLoading)
                                {
                                    isCloseLoading = true;
                                    this.Dispatcher.Invoke(new Action(() =>
                                    {
                                        isSearchLoading = false;
                                        tbSearchWay.Text = "";
                                        tbSearchWay.Visibility = Visibility.Collapsed;
                                        searchLoading.Visibility = Visibility.Collapsed;
                                    }));
                                }
                                //show ai answer
                                this.Dispatcher.Invoke(new Action(() => ShowIdepathAiAnswer(resultContent)));
                            }
                            // Example: a stream that delivered "Restart the app" and then failed
                            // yields Success true, so the partial answer is accepted; with no
                            // usable text, Success stays the service's failure value.
                            tcs.SetResult(new CompletionResult { Success = ((!noAnswerFound && !string.IsNullOrEmpty(resultContent.Trim())) ? true : completionResult.Success), Error = completionResult.Error, IsCloseLoading = isCloseLoading, ResultContent = noAnswerFound ? "" : resultContent, KbStr = aiKbStr });
                        }
                    }, () => { return false; });
                }
                catch (Exception e)
                {
                    // Exceptions thrown before or while starting the stream, such as during
                    // request serialisation, complete the task with a failure and an empty result.
                    LogHelper.ExceptionLog("Chat", "get IndepthAi robot error", e.Message);
                    indepthAiInfo.answer = resultContent;
                    indepthAiInfo.error = e.Message;
                    tcs.SetResult(new CompletionResult { Success = false, Error = e.Message, IsCloseLoading = isCloseLoading, ResultContent = "", KbStr = aiKbStr });
                }
            });
            return tcs.Task;
        }
        /// <summary>
        /// Appends the chunk and re-renders the whole accumulated answer. Partial Markdown is
        /// therefore parsed again on every chunk, and the result box always shows the full text
        /// received so far.
        /// </summary>
        private void ShowIdepathAiAnswer(string content)
        {
            _streamingContent.Append(content);
            string reply = _streamingContent.ToString();
            try
            {
                // Markdown becomes HTML, HTML becomes a XAML string, ColumnWidth attributes are
                // removed, and the XAML is parsed into a FlowDocument. That document replaces the
                // box's document after the link pass has run.
                var flowDocument = XamlReader.Parse(Regex.Replace(HtmlToXaml.ConvertHtmlToXaml(Markdig.Markdown.ToHtml(reply), true), @"\sColumnWidth=""[^""]*""", "", RegexOptions.IgnoreCase)) as FlowDocument;
                flowDocument.LineStackingStrategy = LineStackingStrategy.MaxHeight;
                ProcessContent(flowDocument);
                txtAiSearchResult.Document = flowDocument;
            }
            catch (Exception)
            {
                // If any step fails, the raw accumulated text is converted from HTML directly,
                // without Markdown rendering; an exception from this fallback is not caught here.
                FlowDocument flowDocument = XamlReader.Parse(HtmlToXaml.ConvertHtmlToXaml(reply, true)) as FlowDocument;
                flowDocument.LineStackingStrategy = LineStackingStrategy.MaxHeight;
                ProcessContent(flowDocument);
                txtAiSearchResult.Document = flowDocument;
            }
        }

        /// <summary>
        /// 所有流程的核心：遍歷 Block → 匹配所有 URL 並拆分 Run，全部動態設定 ToolTip、滑鼠指標與顏色
        /// </summary>
        private void ProcessContent(FlowDocument flowDoc)
        {
            // A null document is ignored.
            if (flowDoc == null) return;
            // Compact margins are set up before the link pass. The top-level blocks are copied
            // into a list first, so the walk enumerates a snapshot rather than the live
            // collection.
            ApplyHtmlListCompactStyle(flowDoc);

            var blocks = new List<Block>();
            foreach (var block in flowDoc.Blocks)
                blocks.Add(block);
            foreach (var block in blocks)
                ProcessBlockRecursive(block);
        }

        // Remove the default margins of paragraphs, lists and list items for compact HTML list spacing.
        private static void ApplyHtmlListCompactStyle(FlowDocument doc)
        {
            // Implicit styles keyed by element type give paragraphs, lists and list items in this
            // document zero margins; a margin set directly on an element still takes precedence.
            // Resources.Add throws if a key already exists, so this is meant to run once per
            // freshly parsed document.
            Style paragraphStyle = new Style(typeof(Paragraph));
            paragraphStyle.Setters.Add(new Setter(Paragraph.MarginProperty, new Thickness(0)));
            doc.Resources.Add(typeof(Paragraph), paragraphStyle);

            // System.Windows.Documents.List is written out in full because List also names the
            // generic collection type in this file.
            Style listStyle = new Style(typeof(System.Windows.Documents.List));
            listStyle.Setters.Add(new Setter(System.Windows.Documents.List.MarginProperty, new Thickness(0)));
            doc.Resources.Add(typeof(System.Windows.Documents.List), listStyle);

            Style listItemStyle = new Style(typeof(ListItem));
            listItemStyle.Setters.Add(new Setter(ListItem.MarginProperty, new Thickness(0)));
            doc.Resources.Add(typeof(ListItem), listItemStyle);
        }
        /// <summary>
        /// 遞迴處理 Block 到最小結構（Paragraph），保留 List、ListItem、Section 層次
        /// </summary>
        private void ProcessBlockRecursive(Block block)
        {
            // Only Paragraph, List and Section are walked; any other block type, such as a table,
            // is left as is, so URLs inside it stay plain text. Child collections are copied
            // before iterating, as in ProcessContent.
            if (block is Paragraph para)
            {
                ProcessParagraph(para);
            }
            else if (block is List list)
            {
                var items = new List<ListItem>();
                foreach (var item in list.ListItems)
                    items.Add(item);
                foreach (var item in items)
                {
                    var childBlocks = new List<Block>();
                    foreach (var child in item.Blocks)
                        childBlocks.Add(child);
                    foreach (var child in childBlocks)
                        ProcessBlockRecursive(child);
                }
            }
            else if (block is Section sec)
            {
                var childBlocks = new List<Block>();
                foreach (var child in sec.Blocks)
                    childBlocks.Add(child);
                foreach (var child in childBlocks)
                    ProcessBlockRecursive(child);
            }
        }

        /// <summary>
        /// 處理單個 Paragraph：保留原有的 HyperLink，再把純文字 Run 裡的 URL 轉成 Hyperlink
        /// </summary>
        private void ProcessParagraph(Paragraph para)
        {
            // The replacement inlines are built in a separate list because the paragraph's
            // collection cannot change while it is being enumerated.
            var newInlines = new List<Inline>();

            foreach (var inline in para.Inlines)
            {
                // 1. 已有的 Hyperlink 直接先放入
                if (inline is Hyperlink existingHyperlink)
                {
                    // 為了保險起見，先移除舊事件再重新加上，避免重複註冊
                    existingHyperlink.RequestNavigate -= Hyperlink_RequestNavigate;
                    existingHyperlink.RequestNavigate += Hyperlink_RequestNavigate;

                    newInlines.Add(existingHyperlink);
                    continue;
                }

                // 2. 若不是 Hyperlink (純文字 Run）才進行「匹配 URL → 拆分」
                if (inline is Run run)
                {
                    string fullText = run.Text;
                    int lastIndex = 0;

                    foreach (Match m in LinkRegex.Matches(fullText))
                    {
                        // 2.1 如果 URL 前面還有「沒 URL」的文字，就先放一個新的純文字 Run
                        if (m.Index > lastIndex)
                        {
                            var leading = fullText.Substring(lastIndex, m.Index - lastIndex);
                            newInlines.Add(new Run(leading)
                            {
                                Foreground = _contentBrush ?? Brushes.Black
                            });
                        }

                        //--------------------------------------------------  
                        // ① 先把 m.Value 這段文字取出來  
                        string urlText = m.Value;

                        // ② **確認** 這段真的是合法 URL，否則不要轉成 Hyperlink  
                        Uri testUri = null;
                        if (!Uri.TryCreate(urlText, UriKind.Absolute, out testUri))
                        {
                            // 若解析失敗，就維持原本文字顏色，也不要設 NavigateUri  
                            var plainRun = new Run(urlText)
                            {
                                Foreground = _contentBrush ?? Brushes.Black
                            };
                            newInlines.Add(plainRun);
                        }
                        else
                        {
                            // ② 合法 URL → 轉 Hyperlink，並統一設定藍色底線  
                            var hyper = new Hyperlink(new Run(urlText))
                            {
                                NavigateUri = testUri,
                                Foreground = Brushes.Blue,
                                TextDecorations = TextDecorations.Underline,
                                ToolTip = urlText,  // 直接顯示完整連結
                                Cursor = Cursors.Hand
                            };

                            // New links share the navigation handler with existing ones; that
                            // handler decides which schemes actually open.
                            hyper.RequestNavigate += Hyperlink_RequestNavigate;
                            newInlines.Add(hyper);
                        }
                        //--------------------------------------------------  
                        // ③ 更新下一個起始檢視索引  
                        lastIndex = m.Index + m.Length;
                    }

                    // 2.2 最後一個 URL 之後若還有文字，則放入剩餘文字 Run
                    if (lastIndex < fullText.Length)
                    {
                        var trailing = fullText.Substring(lastIndex);
                        newInlines.Add(new Run(trailing)
                        {
                            Foreground = _contentBrush ?? Brushes.Black
                        });
                    }
                    continue;
                }

                // 3. 其餘（如 LineBreak、Bold、Italic...）一律保留原樣
                newInlines.Add(inline);
            }

            // 4. 把原本段落裡的 Inline 全部清掉，再把 newInlines 塞回去
            para.Inlines.Clear();
            // The clear above detached the old inlines, so the preserved Hyperlinks and other
            // inlines can be added again; an inline can belong to only one parent at a time.
            foreach (var c in newInlines)
                para.Inlines.Add(c);
        }

        /// <summary>
        /// Opens only absolute http, https or ftp links; any other link is marked handled and
        /// ignored. The absolute URI string is passed to Process.Start, and a failure shows a
        /// message box instead of propagating.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // 判断uri是否为绝对路径，且只开启网页连结（http/https/ftp）
                if (e.Uri == null || !e.Uri.IsAbsoluteUri || !IsWebLinkScheme(e.Uri))
                {
                    e.Handled = true;
                    return;
                }
                string url = e.Uri.AbsoluteUri; // 完整的URL
                Process.Start(new ProcessStartInfo(url));
                e.Handled = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("無法開啟連結：" + ex.Message);
            }
        }

        private static bool IsWebLinkScheme(Uri uri)
        {
            // Case-insensitive comparison against the framework's scheme constants; file, mailto
            // and every other scheme return false.
            return string.Equals(uri.Scheme, Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase)
                || string.Equals(uri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase)
                || string.Equals(uri.Scheme, Uri.UriSchemeFtp, StringComparison.OrdinalIgnoreCase);
        }

        #region rich textbox

        private void SetRichTextBoxText(System.Windows.Controls.RichTextBox rtb, string text)
        {
            // Replaces the whole document with one zero-margin paragraph holding the text as a
            // single Run. No Markdown rendering or link detection is applied, and null shows as
            // empty.
            rtb.Document.Blocks.Clear();
            var paragraph = new System.Windows.Documents.Paragraph();
            paragraph.Margin = new Thickness(0);
            paragraph.LineStackingStrategy = LineStackingStrategy.MaxHeight;
            paragraph.Inlines.Add(new System.Windows.Documents.Run(text ?? string.Empty));
            rtb.Document.Blocks.Add(paragraph);
        }
        #endregion

        /// <summary>
        /// Execute search (serial search, eg: search with index,qa,chatfile)
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        private Task<string> ExecuteSearchByIndex(int index)
        {
            // Serial fallback: each way's continuation either completes this level's task with a
            // source label ("ChatFile" or "Indepth AI") or recurses to index + 1 and forwards that
            // result. Example: with order ["1","2"], an empty chat-file answer calls index 1, the
            // streamed answer succeeds, and "Indepth AI" travels back up to doAiSearch's
            // continuation.
            var tcs = new TaskCompletionSource<string>();
            // Past the end of the list, the localised no-answer text is shown and stored as the
            // search result, and the task completes with null.
            if (index >= searchOrder.Count)
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    var noAnswer = TryFindResource("aiSearchNoAnswer") as string;
                    SetRichTextBoxText(txtAiSearchResult, noAnswer);
                    _searchResult = noAnswer;
                }));
                tcs.SetResult(null);
                return tcs.Task;
            }
            string searchWay = searchOrder[index];

            // The label of the way now running is shown beside the loading indicator and kept as
            // _searchSource for the close log.
            this.Dispatcher.Invoke(new Action(() =>
            {
                tbSearchWay.Text = AiSearchWayUtil.TextServiceAISearchWay[searchWay] + TryFindResource("aiSearchLoading");
                tbSearchWay.Visibility = Visibility.Visible;
                _searchSource = AiSearchWayUtil.TextServiceAISearchWay[searchWay];
            }));
            switch (searchWay)
            {
                case "1":
                    // The chat-file answer is shown as plain text; a faulted task or a blank
                    // answer falls through to the next way.
                    GetChatfileAnswerAsync(txtAiSearchText.Text).ContinueWith(task =>
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            if (task.IsFaulted)
                            {
                                LogHelper.ExceptionLog(LOG_NAME, "GetChatfileAnswer IsFaulted.", "");
                                ExecuteSearchByIndex(index + 1).ContinueWith(nextTask => tcs.SetResult(nextTask.Result));
                                return;
                            }
                            string aiResult = task.Result;
                            if (!string.IsNullOrWhiteSpace(aiResult))
                            {
                                SetRichTextBoxText(txtAiSearchResult, aiResult);
                                _searchResult = aiResult;
                                tcs.SetResult("ChatFile");
                            }
                            else
                            {
                                LogHelper.ExceptionLog(LOG_NAME, "GetChatfileAnswer fail", "");
                                ExecuteSearchByIndex(index + 1).ContinueWith(nextTask => tcs.SetResult(nextTask.Result));
                            }
                        }));
                    });
                    break;
                case "2":
                    // On success the streamed answer is already in the result box, so only
                    // _searchResult and the label are set here; on failure the next way runs and
                    // may replace the box content.
                    GetIndepthAiAnswer(txtAiSearchText.Text).ContinueWith(task =>
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            if (task.IsFaulted)
                            {
                                LogHelper.ExceptionLog(LOG_NAME, "GetIndepthAiAnswer IsFaulted.", "");
                                ExecuteSearchByIndex(index + 1).ContinueWith(nextTask => tcs.SetResult(nextTask.Result));
                                return;
                            }
                            CompletionResult aiResult = task.Result;
                            if (aiResult != null)
                            {
                                if (aiResult.Success)
                                {
                                    LogHelper.OperationLog(LOG_NAME, "GetIndepthAiAnswer: " + aiResult.ResultContent);
                                    _searchResult = aiResult.ResultContent;
                                    tcs.SetResult("Indepth AI");
                                }
                                else
                                {
                                    LogHelper.ExceptionLog(LOG_NAME, "GetIndepthAiAnswer fail. answer: " + aiResult.ResultContent, aiResult.Error);
                                    ExecuteSearchByIndex(index + 1).ContinueWith(nextTask => tcs.SetResult(nextTask.Result));
                                }
                            }
                            else
                            {
                                LogHelper.ExceptionLog(LOG_NAME, "GetIndepthAiAnswer error. answer: " + aiResult.ResultContent, aiResult.Error);
                                ExecuteSearchByIndex(index + 1).ContinueWith(nextTask => tcs.SetResult(nextTask.Result));
                            }
                        }));
                    });
                    break;
            }

            return tcs.Task;
        }

        /// <summary>
        /// recommend content to user, general aisearch source=indepth, source=chatfile
        /// </summary>
        private void recommendContent()
        {
            // Marks the result as recommended and copies the trimmed box text into
            // recommendContentTouser, including any edits the user made after the search unlocked
            // the box. Setting DialogResult then closes the window when it was shown with
            // ShowDialog.
            _isRecommend = true;
            TextRange textRangeResult = new TextRange(txtAiSearchResult.Document.ContentStart, txtAiSearchResult.Document.ContentEnd);
            recommendContentTouser = textRangeResult.Text.Trim();
            this.DialogResult = true;
        }

        /// <summary>
        /// Log record return ai sesarch button
        /// </summary>
        private void logAiSearchCloseOperate()
        {
            // editSearchResult is null when the box text equals _searchResult after trimming,
            // ignoring case; otherwise it is the current box text. Example: _searchResult "Hello"
            // with the box showing "hello " logs null, while "Hello world" is logged as an edit.
            TextRange textRangeResult = new TextRange(txtAiSearchResult.Document.ContentStart, txtAiSearchResult.Document.ContentEnd);
            string editSearchResult = (_searchResult.Trim().Length == textRangeResult.Text.Trim().Length
                    && string.Equals(_searchResult.Trim(), textRangeResult.Text.Trim(), StringComparison.OrdinalIgnoreCase)) ? null : textRangeResult.Text.Trim();
            // The log entry carries the query, the way that ran last, the original and edited
            // results, the opening time and the recommend flag.
            Dispatcher.Invoke(new Action(() =>
            {
                //add ai search close operate log
                RecordLogWriteHelper.AddAiSearchOperateLog(_productCode, ChatConst.CurrentUser.UserId, this._applyId, this._messageId,
                           this._serviceRegion, this._source, this._searchSource, this._searchText, this._searchResult, editSearchResult, this._openWindowTime, this._isRecommend, LOG_NAME);

            }));
        }

        private void WindowBase_Closed(object sender, EventArgs e)
        {
            // Runs on every close, including the one caused by recommendContent, so each window
            // writes its operation log once.
            logAiSearchCloseOperate();
        }
    }
}
