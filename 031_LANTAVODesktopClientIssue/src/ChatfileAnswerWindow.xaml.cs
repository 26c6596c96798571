/*
 * Shows an answer and collects feedback on it. The answer can be a stored chat-file answer, a
 * streamed AI answer with its reasoning text, or a top knowledge-base article used as a fallback.
 * ShowChatfileAnswer and ShowKbAnswer go through showAnswer, which may hand over to ShowTopKB.
 * Streaming goes through ShowIndepthAiThink, then ShowIdepathAiAnswer, then ShowSelectButton. Both
 * paths render text as Markdown, then HTML, then XAML, then a FlowDocument, and ProcessContent
 * turns plain-text URLs into hyperlinks. The isFirstShow and isFirstShowThink flags and the two
 * StringBuilders carry stream state between calls. After the window closes, callers read
 * isHelpful, residenceTime and isDialogResult.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Navigation;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.RestfulService.ChatFile.Model;
using LANTAVO.Desktop.RestfulService.IndepthAi.Model;
using LANTAVO.Desktop.RestfulService.KnowledgeBase.Model;
using Markdig;

namespace LANTAVO.Desktop.Client.Issue
{
    /// <summary>
    /// ChatfileAnswerWindow.xaml 的互動邏輯
    /// </summary>
    public partial class ChatfileAnswerWindow : WindowBase
    {
        private const string LOG_NAME = "ChatfileAnswer";

        /// <summary>
        /// Top knowledge-base article that ShowTopKB writes into txtTitle and txtContext when there
        /// is no chat-file answer to show.
        /// </summary>
        public KbInfo _kbInfo;
        /// <summary>
        /// Candidate articles. Only the first three with a non-empty title become reference
        /// entries, both in ShowTopKB and in ShowSelectButton when the AI result has no list of its
        /// own.
        /// </summary>
        public List<KbInfo> _kbList;
        /// <summary>
        /// Chat-file answer being shown. It is set to null when streaming starts and when
        /// ShowKbAnswer is called, and showAnswer then takes the knowledge-base path.
        /// </summary>
        public ChatfileInfo _chatfileInfo;
        /// <summary>
        /// Set by ShowSelectButton. Its aiKbList takes priority over _kbList for reference entries.
        /// </summary>
        public IndepthAiInfo _indepthAiInfo;
        /// <summary>
        /// Feedback value read after close. btnOk sets "Y", and the N and S buttons set "N" or "S".
        /// It stays "N" if the window closes without a choice.
        /// </summary>
        public string isHelpful = "N";

        /// <summary>
        /// When true and a chat-file answer has no reference entries, showAnswer replaces it with
        /// ShowTopKB instead of showing the direct-submit buttons.
        /// </summary>
        private bool _checkInvalidKnowledgeNo = false;
        /// <summary>
        /// Moment the answer became visible, which getResidenceTime measures from. showAnswer
        /// resets it, and so does the first streamed answer chunk.
        /// </summary>
        private DateTime _startShowDatetime;
        //是滿意按鈕在關閉
        public bool isDialogResult = false;

        /// <summary>
        /// Holds all streamed answer chunks so far. Each chunk re-renders the whole text, so
        /// incomplete Markdown is parsed again on every call.
        /// </summary>
        private StringBuilder _streamingContent = new StringBuilder();
        /// <summary>
        /// Holds all streamed reasoning chunks. It is cleared on the first chunk of each reasoning
        /// stream.
        /// </summary>
        private StringBuilder _streamingThinkContent = new StringBuilder();
        /// <summary>
        /// Finds plain-text URLs inside runs: the scheme http, ftp or https, then "://", a host
        /// part, then an optional tail of letters, digits, CJK characters and punctuation. Spaces
        /// end a match. ProcessParagraph checks each match with Uri.TryCreate before linking it.
        /// </summary>
        private const string LINKREGEXSTRING = @"(http|ftp|https)://([\w+?\.\w+])+([a-zA-Z0-9\u4E00-\u9FA5\~\!\@\#\$\%\^\&\*\(\)_\-\=\+\\\/\?\.\:\;\'\,]*)?";
        private static Regex _linkRegex;
        /// <summary>
        /// Dark grey (51, 51, 51), used for the text runs that ProcessParagraph rebuilds around
        /// links.
        /// </summary>
        private Brush _contentBrush = new SolidColorBrush(Color.FromRgb(51, 51, 51));
        /// <summary>
        /// Seconds the answer was visible, as text set by getResidenceTime. It is "none" if the
        /// measurement throws and stays empty if no feedback button measured it.
        /// </summary>
        public string residenceTime = "";
        /// <summary>
        /// False until the first answer chunk of a stream arrives. While it is false, the next
        /// ShowIdepathAiAnswer call resets the buffer and the layout.
        /// </summary>
        bool isFirstShow = false;
        /// <summary>
        /// False until the first reasoning chunk of a stream arrives. ShowIdepathAiAnswer,
        /// showAnswer and an isEnd chunk set it back to false, so the next reasoning chunk starts a
        /// fresh buffer.
        /// </summary>
        bool isFirstShowThink = false;
        private static Regex LinkRegex
        {
            get
            {
                // Built once on first use and then shared by every window instance through the
                // static field.
                if (_linkRegex == null)
                {
                    _linkRegex = new Regex(LINKREGEXSTRING, RegexOptions.IgnoreCase);
                }
                return _linkRegex;
            }
        }


        /// <summary>
        /// Only stores the fallback article and candidate list. Nothing is displayed until one of
        /// the Show methods runs.
        /// </summary>
        public ChatfileAnswerWindow(KbInfo kbInfo, List<KbInfo> kbList)
        {
            InitializeComponent();
            _kbInfo = kbInfo;
            _kbList = kbList;
        }

        /// <summary>
        /// The flag must be stored before showAnswer runs, because showAnswer reads it to pick the
        /// no-reference layout.
        /// </summary>
        public void ShowChatfileAnswer(ChatfileInfo chatfileInfo,bool checkInvalidKnowledgeNo) 
        {
            _chatfileInfo = chatfileInfo;
            _checkInvalidKnowledgeNo = checkInvalidKnowledgeNo;
            showAnswer();
        }


        /// <summary>
        /// Receives one streamed answer chunk, re-renders all answer text received so far, and
        /// scrolls the viewer to the end so the newest text stays visible.
        /// </summary>
        public void ShowIdepathAiAnswer(string content)
        {
            // First chunk of a stream: clear the buffer, close off the reasoning panel if it is
            // showing, and switch to the answer panel with every feedback button hidden until
            // ShowSelectButton runs.
            if (!isFirstShow)
            {
                _streamingContent.Clear();
                //有思維鏈隱藏思維鏈
                if (spThink.Visibility == Visibility.Visible)
                {
                    // The scroll is posted to the dispatcher so it runs after layout has built the
                    // viewer's template; otherwise no ScrollViewer may exist yet. The reasoning
                    // text is left scrolled to its start, and the loading indicator is swapped for
                    // the end marker.
                    thinktxtContext.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        var thinkScrollViewer = FindVisualChild<ScrollViewer>(thinktxtContext);
                        if (thinkScrollViewer != null)
                        {
                            thinkScrollViewer.ScrollToHome();
                        }
                    }));
                    borLoading.Visibility = Visibility.Collapsed;
                    borThinkEnd.Visibility = Visibility.Visible;
                }
                isFirstShowThink = false;
                isFirstShow = true;
                // Drops any stored chat-file answer, so later calls treat the window as showing no
                // chat-file answer.
                _chatfileInfo = null;
                btnSubmit.Visibility = Visibility.Collapsed;
                btnYHelp1.Visibility = Visibility.Collapsed;
                // 575 is the width used when reference buttons may appear. 695 is used for the
                // direct-submit layout.
                spBorder.Width = 575;
                chatfileTb1.Visibility = Visibility.Visible;
                spchatfile.Visibility = Visibility.Visible;
                kbTb2.Visibility = Visibility.Collapsed;
                spKb.Visibility = Visibility.Collapsed;
                btnYHelp.Visibility = Visibility.Collapsed;
                // The residence timer starts at the first answer chunk, not when reasoning began.
                _startShowDatetime = DateTime.Now;
                spchatfileReference.Visibility = Visibility.Collapsed;
                btnNHelp.Visibility = Visibility.Collapsed;
                btnSHelp.Visibility = Visibility.Collapsed;
                btnNHelpSubmit.Visibility = Visibility.Collapsed;
                btnSHelpSubmit.Visibility = Visibility.Collapsed;

            }
            _streamingContent.Append(content);
            var text = _streamingContent.ToString();
            try
            {
                // Markdown becomes HTML, then a XAML string, then a FlowDocument. If any step
                // throws on partial stream text, the catch renders the raw accumulated text
                // instead.
                var converted = Markdig.Markdown.ToHtml(text);
                object xaml = XamlReader.Parse(HtmlToXamlConverter.ConvertHtmlToXaml(converted,true));
                var answerDocument = xaml as FlowDocument;
                // MaxHeight lets a line grow to its tallest element. The reasoning panel uses
                // BlockLineHeight instead.
                answerDocument.LineStackingStrategy = LineStackingStrategy.MaxHeight;
                answerDocument.PagePadding = new Thickness(10, 10, 10, 10);
                ProcessContent(answerDocument);
                chatfiletxtContext.Document = answerDocument;
                chatfiletxtContext.Dispatcher.BeginInvoke(new Action(() =>
                {
                    var scrollViewer = FindVisualChild<ScrollViewer>(chatfiletxtContext);
                    if (scrollViewer != null)
                    {
                        scrollViewer.ScrollToEnd();
                    }
                }));
            }
            catch (Exception)
            {
                // Fallback: the buffer goes to the HTML converter without Markdown conversion. An
                // exception thrown here is not caught and reaches the caller.
                object xaml = XamlReader.Parse(HtmlToXamlConverter.ConvertHtmlToXaml(_streamingContent.ToString(), true));
                var answerDocument = xaml as FlowDocument;
                answerDocument.LineStackingStrategy = LineStackingStrategy.MaxHeight;
                answerDocument.PagePadding = new Thickness(10, 10, 10, 10);
                ProcessContent(answerDocument);
                chatfiletxtContext.Document = answerDocument;
                chatfiletxtContext.Dispatcher.BeginInvoke(new Action(() =>
                {
                    var scrollViewer = FindVisualChild<ScrollViewer>(chatfiletxtContext);
                    if (scrollViewer != null)
                    {
                        scrollViewer.ScrollToEnd();
                    }
                }));
            }
            // The answer panel is now visible, so this shows the AI label.
            checkShowAiTip();
        }
        /// <summary>
        /// Receives one reasoning chunk. With isEnd true it also resets both first-show flags, so
        /// the following answer chunk hides the loader and starts a fresh answer buffer.
        /// </summary>
        public void ShowIndepthAiThink(string content,bool isEnd=false)
        {
            // First reasoning chunk: clear the buffer, hide the answer and knowledge panels and
            // every button, and show the think panel with its loading indicator.
            if (!isFirstShowThink)
            {
                _streamingThinkContent.Clear();
                isFirstShowThink = true;
                btnSubmit.Visibility = Visibility.Collapsed;
                btnYHelp1.Visibility = Visibility.Collapsed;
                chatfileTb1.Visibility = Visibility.Collapsed;
                spchatfile.Visibility = Visibility.Collapsed;
                kbTb2.Visibility = Visibility.Collapsed;
                spKb.Visibility = Visibility.Collapsed;
                btnYHelp.Visibility = Visibility.Collapsed;
                spchatfileReference.Visibility = Visibility.Collapsed;
                btnNHelp.Visibility = Visibility.Collapsed;
                btnSHelp.Visibility = Visibility.Collapsed;
                btnNHelpSubmit.Visibility = Visibility.Collapsed;
                btnSHelpSubmit.Visibility = Visibility.Collapsed;
                borLoading.Visibility = Visibility.Visible;
                borThinkEnd.Visibility = Visibility.Collapsed;
                imgUpdateOpen.Visibility = Visibility.Collapsed;
                imgUpdateClose.Visibility = Visibility.Visible; 
                spThink.Visibility = Visibility.Visible;

            }
            _streamingThinkContent.Append(content);
            // Reasoning text is passed only through the HTML converter, with no Markdown step and
            // no link processing.
            object thinkXaml = XamlReader.Parse(HtmlToXamlConverter.ConvertHtmlToXaml(_streamingThinkContent.ToString(),true));
            var thinkDocument = thinkXaml as FlowDocument;
            // BlockLineHeight and zero vertical padding keep the reasoning lines compact.
            thinkDocument.LineStackingStrategy = LineStackingStrategy.BlockLineHeight;
            thinkDocument.PagePadding = new Thickness(10, 0, 10, 0);
            thinktxtContext.Document = thinkDocument;
            thinktxtContext.Dispatcher.BeginInvoke(new Action(() =>
            {
                var scrollViewer = FindVisualChild<ScrollViewer>(thinktxtContext);
                if (scrollViewer != null)
                {
                    scrollViewer.ScrollToEnd();
                }
            }));
            if (isEnd)
            {
                isFirstShowThink = false;
                isFirstShow = false;
            }
            checkShowAiTip();
        }

        /// <summary>
        /// Depth-first search that tests each child before its subtree and returns the first T
        /// found, or null. The Show methods use it to reach the ScrollViewer inside a document
        /// viewer's template.
        /// </summary>
        private static T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child is T)
                {
                    return (T)child;
                }

                T childOfChild = FindVisualChild<T>(child);
                if (childOfChild != null)
                {
                    return childOfChild;
                }
            }

            return null;
        }

        /// <summary>
        /// Visits top-level paragraphs and paragraphs placed directly in list items, and links URLs
        /// in them. Sections and nested lists are not descended into.
        /// </summary>
        private void ProcessContent(FlowDocument flowDoc, bool shallow)
        {
            if (flowDoc == null) return;

            // 套用緊湊樣式
            ApplyHtmlListCompactStyle(flowDoc);

            // Works on a copy of the blocks, so the loop does not enumerate the document's live
            // collection while paragraphs are edited.
            var blocks = new List<Block>(flowDoc.Blocks);
            foreach (var block in blocks)
            {
                if (block is Paragraph paragraph)
                {
                    ProcessParagraph(paragraph);
                }
                else if (block is System.Windows.Documents.List list)
                {
                    foreach (var item in new List<ListItem>(list.ListItems))
                    {
                        foreach (var innerBlock in new List<Block>(item.Blocks))
                        {
                            if (innerBlock is Paragraph p)
                            {
                                ProcessParagraph(p);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Used by every display path: applies the compact styles, then walks each top-level block
        /// recursively.
        /// </summary>
        private void ProcessContent(FlowDocument flowDoc)
        {
            if (flowDoc == null) return;

            // 套用緊湊樣式
            ApplyHtmlListCompactStyle(flowDoc);

            // 遍歷頂層 Blocks（包括清單）
            var blocks = new List<Block>();
            foreach (var block in flowDoc.Blocks)
            {
                blocks.Add(block);
            }

            foreach (var block in blocks)
            {
                ProcessBlockRecursive(block);
            }
        }

        /// <summary>
        /// Adds implicit styles, keyed by type, that give paragraphs, lists and list items zero
        /// margin. Resources.Add throws on a duplicate key, so this may run only once per
        /// FlowDocument; every caller passes a newly parsed document.
        /// </summary>
        private static void ApplyHtmlListCompactStyle(FlowDocument doc)
        {
            // 移除段落之間的額外行距
            var paragraphStyle = new Style(typeof(Paragraph));
            paragraphStyle.Setters.Add(new Setter(Paragraph.MarginProperty, new Thickness(0)));
            doc.Resources.Add(typeof(Paragraph), paragraphStyle);
            var listStyle = new Style(typeof(System.Windows.Documents.List));
            listStyle.Setters.Add(new Setter(Paragraph.MarginProperty, new Thickness(0)));
            doc.Resources.Add(typeof(System.Windows.Documents.List), listStyle);
            var listItemStyle = new Style(typeof(System.Windows.Documents.ListItem));
            listItemStyle.Setters.Add(new Setter(ListItem.MarginProperty, new Thickness(0)));
            doc.Resources.Add(typeof(System.Windows.Documents.ListItem), listItemStyle);
        }

        /// <summary>
        /// Recurses through list items and sections. Each paragraph gets a zero margin and its URLs
        /// linked. Other block types, such as tables, are left unchanged.
        /// </summary>
        private void ProcessBlockRecursive(Block block)
        {
            if (block is Paragraph paragraph)
            {
                // A local margin value outranks the implicit style, so this also zeroes a margin
                // the converter may have written on the paragraph.
                paragraph.Margin = new Thickness(0);
                ProcessParagraph(paragraph);
            }
            else if (block is System.Windows.Documents.List list)
            {
                // 處理清單中的每個項目
                var listItems = new List<ListItem>();
                // Items and inner blocks are copied out before the recursion, just as the
                // top-level blocks are.
                foreach (var item in list.ListItems)
                {
                    listItems.Add(item);
                }

                foreach (var item in listItems)
                {
                    var innerBlocks = new List<Block>();
                    foreach (var innerBlock in item.Blocks)
                    {
                        innerBlocks.Add(innerBlock);
                    }

                    foreach (var innerBlock in innerBlocks)
                    {
                        ProcessBlockRecursive(innerBlock);
                    }
                }
            }
            else if (block is Section section)
            {
                // 處理區段中的 Blocks
                var sectionBlocks = new List<Block>();
                foreach (var sectionBlock in section.Blocks)
                {
                    sectionBlocks.Add(sectionBlock);
                }

                foreach (var sectionBlock in sectionBlocks)
                {
                    ProcessBlockRecursive(sectionBlock);
                }
            }
        }

        private void ProcessParagraph(Paragraph para)
        {
            var newInlines = new List<Inline>();

            foreach (var inline in para.Inlines)
            {
                if (inline is Hyperlink hyperlink)
                {
                    // 已是超連結，註冊事件
                    hyperlink.RequestNavigate -= Hyperlink_RequestNavigate;
                    hyperlink.RequestNavigate += Hyperlink_RequestNavigate;
                    newInlines.Add(hyperlink);
                }
                else if (inline is Run run)
                {
                    var text = run.Text;
                    int lastIndex = 0;

                    // lastIndex marks the end of the previous match, so the text between two
                    // matches is emitted as a plain run.
                    foreach (Match match in LinkRegex.Matches(text))
                    {
                        // 加入 URL 前的文字
                        if (match.Index > lastIndex)
                        {
                            newInlines.Add(new Run(text.Substring(lastIndex, match.Index - lastIndex))
                            {
                                Foreground = _contentBrush ?? Brushes.Black
                            });
                        }

                        string raw = match.Value;
                        Uri uri = null;

                        // A match that is not a valid absolute URI stays plain text in the content
                        // colour.
                        if (!Uri.TryCreate(raw, UriKind.Absolute, out uri))
                        {
                            newInlines.Add(new Run(raw)
                            {
                                Foreground = _contentBrush ?? Brushes.Black
                            });
                        }
                        else
                        {
                            var link = new Hyperlink(new Run(raw))
                            {
                                NavigateUri = uri,
                                Foreground = Brushes.Blue,
                                TextDecorations = TextDecorations.Underline,
                                ToolTip = raw,
                                Cursor = Cursors.Hand
                            };
                            link.RequestNavigate += Hyperlink_RequestNavigate;
                            newInlines.Add(link);
                        }

                        lastIndex = match.Index + match.Length;
                    }

                    // 加入剩餘文字
                    if (lastIndex < text.Length)
                    {
                        newInlines.Add(new Run(text.Substring(lastIndex))
                        {
                            Foreground = _contentBrush ?? Brushes.Black
                        });
                    }
                }
                else
                {
                    // 其他類型保留（如 LineBreak，粗體）
                    newInlines.Add(inline);
                }
            }

            // 重新設置段落內容
            para.Inlines.Clear();
            // An inline can belong to only one collection, so the paragraph is cleared before the
            // kept inlines are added back.
            foreach (var i in newInlines)
            {
                para.Inlines.Add(i);
            }
        }

        /// <summary>
        /// Opens only absolute http, https or ftp URIs through the shell. Any other URI is marked
        /// handled and ignored. If starting the process fails, the error is shown in a message box.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                string url;
                if (e.Uri.IsAbsoluteUri)
                {
                    url = e.Uri.AbsoluteUri;
                }
                else
                {
                    url = e.Uri.OriginalString;
                }

                // 僅允許網頁連結
                if (!e.Uri.IsAbsoluteUri
                    || (e.Uri.Scheme != Uri.UriSchemeHttp && e.Uri.Scheme != Uri.UriSchemeHttps && e.Uri.Scheme != Uri.UriSchemeFtp))
                {
                    e.Handled = true;
                    return;
                }

                // 開啟新網頁
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url));
                e.Handled = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("無法開啟連結：" + ex.Message);
            }
        }

        /// <summary>
        /// Setting _chatfileInfo to null makes showAnswer fall through to ShowTopKB.
        /// </summary>
        public void ShowKbAnswer() 
        {
            _chatfileInfo = null;
            showAnswer();
        }

        /// <summary>
        /// Runs after streaming to list references and show the feedback buttons. Every AI item
        /// with a non-blank title is listed; otherwise the first three titled _kbList items are.
        /// Example: an empty aiKbList and five titled _kbList items give count 3, width 575 and the
        /// not-helpful buttons. No items at all give width 695 and the direct-submit buttons.
        /// </summary>
        public void ShowSelectButton(IndepthAiInfo indepthAiInfo = null) 
        {
            _indepthAiInfo = indepthAiInfo;
            this.spchatfileReferenceContent.Children.Clear();
            btnYHelp.Visibility = Visibility.Visible;
            int count = 0;
            if (_indepthAiInfo!=null && _indepthAiInfo.aiKbList!=null &&_indepthAiInfo.aiKbList.Count>0)
            {
                _indepthAiInfo.aiKbList.ForEach(x => 
                {
                    if (!string.IsNullOrWhiteSpace(x.title))
                    {
                        var contnet=new ChatfileReferenceControlText(x.title, x.id.ToString(),x.category);
                        contnet.ChatfileReferenceTextClick += Contnet_ChatfileReferenceTextClick;
                        // References are added to the reference panel, which was emptied above.
                        this.spchatfileReferenceContent.Children.Add(contnet);
                        count++;
                    }
                });
            }
            else if (_kbList != null && _kbList.Count > 0)
            {
                _kbList.ForEach(x =>
                {
                    // The fallback list is capped at three entries, while the AI list above has no
                    // cap.
                    if (!string.IsNullOrEmpty(x.title) && count < 3)
                    {
                        var contnet = new ChatfileReferenceControlText(x.title, x.id.ToString(),x.category);
                        contnet.ChatfileReferenceTextClick += Contnet_ChatfileReferenceTextClick;
                        this.spchatfileReferenceContent.Children.Add(contnet);
                        count++;
                    }
                });
                
            }
            if (count > 0)
            {
                spBorder.Width = 575;
                btnNHelp.Visibility = Visibility.Visible;
                btnSHelp.Visibility = Visibility.Visible;
            }
            else 
            {
                spBorder.Width = 695;
                btnNHelpSubmit.Visibility = Visibility.Visible;
                btnSHelpSubmit.Visibility = Visibility.Visible;
            }
            // Scrolls back to the top so the finished answer is read from its start.
            chatfiletxtContext.Dispatcher.BeginInvoke(new Action(() =>
            {
                var scrollViewer = FindVisualChild<ScrollViewer>(chatfiletxtContext);
                if (scrollViewer != null)
                {
                    scrollViewer.ScrollToHome();
                }
            }));
        }

        /// <summary>
        /// Shared by ShowChatfileAnswer and ShowKbAnswer. It resets the stream flags and hides the
        /// think panel, then shows the chat-file answer when it has text, or the top article
        /// otherwise. It restarts the residence timer last.
        /// </summary>
        private void showAnswer()
        {
            spchatfileReference.Visibility = Visibility.Collapsed;
            btnSubmit.Visibility = Visibility.Collapsed;
            btnYHelp1.Visibility = Visibility.Collapsed;
            spThink.Visibility = Visibility.Collapsed;
            isFirstShowThink = false;
            isFirstShow = false;
            spBorder.Width = 575;
            if (_chatfileInfo != null  && !string.IsNullOrEmpty(_chatfileInfo.answer))
            {
                chatfileTb1.Visibility = Visibility.Visible;
                spchatfile.Visibility = Visibility.Visible;
                kbTb2.Visibility = Visibility.Collapsed;
                spKb.Visibility = Visibility.Collapsed;
                btnYHelp.Visibility = Visibility.Visible;
                // Each reference with a subject becomes a clickable entry whose clicks are
                // re-raised through ChatfileReferenceTextClick.
                if (_chatfileInfo.knowledgeList != null)
                {
                    _chatfileInfo.knowledgeList.ForEach(x =>
                    {
                        if (!string.IsNullOrEmpty(x.original_knowledge_subject))
                        {
                            var contnet = new ChatfileReferenceControlText(x.original_knowledge_subject, x.knowledge_no, x.knowledge_type);
                            contnet.ChatfileReferenceTextClick += Contnet_ChatfileReferenceTextClick;
                            this.spchatfileReferenceContent.Children.Add(contnet);
                        }
                    });
                }
                // Same Markdown pipeline as the streamed answer, with a fixed line height of 20.
                object answerXaml = XamlReader.Parse(HtmlToXamlConverter.ConvertHtmlToXaml(Markdig.Markdown.ToHtml(_chatfileInfo.answer),true));
                var answerDocument = answerXaml as FlowDocument;
                answerDocument.PagePadding = new Thickness(10, 10, 10, 10);
                answerDocument.LineHeight = 20;
                ProcessContent(answerDocument);
                chatfiletxtContext.Document = answerDocument;
                //暫時設定會造成一行空行
                chatfiletxtContext.Document.LineHeight = 20;
                // With reference entries, the not-helpful buttons are shown, which reveal the
                // entries. With none and the flag set, ShowTopKB hides the rendered answer and
                // shows the top article. Otherwise the direct-submit buttons are shown at width
                // 695.
                if (this.spchatfileReferenceContent.Children.Count > 0)
                {
                    btnNHelp.Visibility = Visibility.Visible;
                    btnSHelp.Visibility = Visibility.Visible;
                    btnNHelpSubmit.Visibility = Visibility.Collapsed;
                    btnSHelpSubmit.Visibility = Visibility.Collapsed;
                }
                else if (_checkInvalidKnowledgeNo)
                {
                    ShowTopKB();
                }
                else
                {
                    spBorder.Width = 695;
                    btnNHelp.Visibility = Visibility.Collapsed;
                    btnSHelp.Visibility = Visibility.Collapsed;
                    btnNHelpSubmit.Visibility = Visibility.Visible;
                    btnSHelpSubmit.Visibility = Visibility.Visible;
                }
            }
            else
            {
                ShowTopKB();
            }
            _startShowDatetime = DateTime.Now;
            checkShowAiTip();
        }


        /// <summary>
        /// Shows the top article's title and text and adds up to three titled _kbList items as
        /// references. A non-empty list gives the reference buttons. An empty list or a null
        /// _kbInfo gives the direct-submit layout, and a null _kbInfo leaves the text fields as
        /// they were.
        /// </summary>
        private void ShowTopKB()
        {
            int count = 0;
            spchatfile.Visibility = Visibility.Collapsed;
            kbTb2.Visibility = Visibility.Visible;
            spKb.Visibility = Visibility.Visible;
            chatfileTb1.Visibility = Visibility.Collapsed;
            btnYHelp.Visibility = Visibility.Visible;
            if (_kbInfo != null)
            {
                txtTitle.Text = _kbInfo.title;
                txtTitle.ToolTip = _kbInfo.title;
                txtContext.Text = _kbInfo.contentNoHtml;
                txtContext.ToolTip = _kbInfo.contentNoHtml;
                if (_kbList != null && _kbList.Count > 0)
                {
                    _kbList.ForEach(x =>
                    {
                        // count grows only when an item is added. For example, with titles "",
                        // "A", "B", "C", "D" the entries are A, B and C.
                        if (!string.IsNullOrEmpty(x.title) && count < 3)
                        {
                            var contnet = new ChatfileReferenceControlText(x.title, x.id.ToString(),x.category);
                            contnet.ChatfileReferenceTextClick += Contnet_ChatfileReferenceTextClick;
                            this.spchatfileReferenceContent.Children.Add(contnet);
                            count++;
                        }
                    });
                    btnNHelp.Visibility = Visibility.Visible;
                    btnSHelp.Visibility = Visibility.Visible;
                    btnNHelpSubmit.Visibility = Visibility.Collapsed;
                    btnSHelpSubmit.Visibility = Visibility.Collapsed;
                }
                else
                {
                    spBorder.Width = 695;
                    btnNHelp.Visibility = Visibility.Collapsed;
                    btnSHelp.Visibility = Visibility.Collapsed;
                    btnNHelpSubmit.Visibility = Visibility.Visible;
                    btnSHelpSubmit.Visibility = Visibility.Visible;
                }
            }
            else
            {
                spBorder.Width = 695;
                btnNHelp.Visibility = Visibility.Collapsed;
                btnSHelp.Visibility = Visibility.Collapsed;
                btnNHelpSubmit.Visibility = Visibility.Visible;
                btnSHelpSubmit.Visibility = Visibility.Visible;
            }
            checkShowAiTip();
        }

        /// <summary>
        /// The title and text blocks are underlined while the pointer is over them and lose the
        /// underline when it leaves.
        /// </summary>
        private void txtTitle_MouseLeave(object sender, MouseEventArgs e)
        {
            txtTitle.TextDecorations = null;
        }

        private void txtTitle_MouseMove(object sender, MouseEventArgs e)
        {
            txtTitle.TextDecorations = TextDecorations.Underline;
        }

        private void txtContext_MouseLeave(object sender, MouseEventArgs e)
        {
            txtContext.TextDecorations = null;
        }

        private void txtContext_MouseMove(object sender, MouseEventArgs e)
        {
            txtContext.TextDecorations = TextDecorations.Underline;
        }

        /// <summary>
        /// Raised when the article title is clicked. The event is raised directly, so a handler
        /// must be attached before the user can click the title.
        /// </summary>
        public event EventHandler TextMouseLeftButtonDownEvent;
        private void txtTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //開啟知識詳情頁
            this.TextMouseLeftButtonDownEvent(this, e);
        }

        /// <summary>
        /// Stores the seconds since _startShowDatetime as text in the current culture's format. For
        /// example, 12.5 seconds gives "12.5". Duration() keeps the value non-negative if the clock
        /// moved back.
        /// </summary>
        private void getResidenceTime() 
        {
            try
            {
                var spannedTime = DateTime.Now.Subtract(_startShowDatetime).Duration();
                residenceTime = spannedTime.TotalSeconds.ToString();
            }
            catch
            {
                residenceTime = "none";
            }
        }

        /// <summary>
        /// Closes without recording feedback or time, with isDialogResult false.
        /// </summary>
        private void btnOk1_Click(object sender, RoutedEventArgs e)
        {
            isDialogResult = false;
            Close();
        }

        /// <summary>
        /// Records "Y" and the residence time, then closes with isDialogResult false.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            isHelpful = "Y";
            getResidenceTime();
            isDialogResult = false;
            Close();
        }

        /// <summary>
        /// Second step of the N and S flow. It closes with isDialogResult true and keeps the
        /// isHelpful and residenceTime values set by the earlier click.
        /// </summary>
        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            isDialogResult = true;
            Close();
        }

        /// <summary>
        /// First step of the two-step flow: it records "N" and the time of this click, reveals any
        /// reference entries, and swaps the rating buttons for btnSubmit and btnYHelp1. The window
        /// stays open until a closing button is pressed.
        /// </summary>
        private void btnNHelp_Click(object sender, RoutedEventArgs e)
        {
            isHelpful = "N";
            if (this.spchatfileReferenceContent.Children.Count > 0)
            {
                spchatfileReference.Visibility = Visibility.Visible;
            }
            btnSubmit.Visibility = Visibility.Visible;
            btnYHelp1.Visibility = Visibility.Visible;
            btnNHelp.Visibility = Visibility.Collapsed;
            btnSHelp.Visibility = Visibility.Collapsed;
            btnYHelp.Visibility = Visibility.Collapsed;
            getResidenceTime();
        }

        /// <summary>
        /// Same two-step flow as btnNHelp_Click, but it records "S".
        /// </summary>
        private void btnSHelp_Click(object sender, RoutedEventArgs e)
        {
            isHelpful = "S";
            if (this.spchatfileReferenceContent.Children.Count > 0)
            {
                spchatfileReference.Visibility = Visibility.Visible;
            }
            btnSubmit.Visibility = Visibility.Visible;
            btnYHelp1.Visibility = Visibility.Visible;
            btnNHelp.Visibility = Visibility.Collapsed;
            btnSHelp.Visibility = Visibility.Collapsed;
            btnYHelp.Visibility = Visibility.Collapsed;
            getResidenceTime();
        }

        /// <summary>
        /// One-step variant, shown when there are no reference entries: it records "N" and the
        /// time, then closes with isDialogResult true.
        /// </summary>
        private void btnNHelpSubmit_Click(object sender, RoutedEventArgs e)
        {
            isHelpful = "N";
            getResidenceTime();
            isDialogResult = true;
            Close();
        }

        /// <summary>
        /// One-step variant that records "S" and the time, then closes with isDialogResult true.
        /// </summary>
        private void btnSHelpSubmit_Click(object sender, RoutedEventArgs e)
        {
            isHelpful = "S";
            getResidenceTime();
            isDialogResult = true;
            Close();
        }


        /// <summary>
        /// Re-raises a click from any reference entry with that entry as sender, so listeners can
        /// tell which reference was chosen.
        /// </summary>
        public event EventHandler ChatfileReferenceTextClick;
        private void Contnet_ChatfileReferenceTextClick(object sender, EventArgs e)
        {
            if (ChatfileReferenceTextClick != null)
            {
                ChatfileReferenceTextClick(sender,e);
            }
        }

        /// <summary>
        /// Opens or closes the reasoning text while keeping the think panel itself visible, and
        /// swaps which of the two images is shown.
        /// </summary>
        private void imgUpdateOpen_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            borThinkContext.Visibility = Visibility.Visible;
            imgUpdateOpen.Visibility = Visibility.Collapsed;
            imgUpdateClose.Visibility = Visibility.Visible;
        }

        private void imgUpdateClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            borThinkContext.Visibility = Visibility.Collapsed;
            imgUpdateClose.Visibility = Visibility.Collapsed;
            imgUpdateOpen.Visibility = Visibility.Visible;
        }

        //自動推薦AI生成標註顯示
        private void checkShowAiTip()
        {
            // The AI label follows the panels that hold generated text: it is visible while the
            // think or answer panel is, and hidden when only the knowledge article shows. The
            // display methods call it after changing panel visibility.
            if (spThink.Visibility.Equals(Visibility.Visible) || spchatfile.Visibility.Equals(Visibility.Visible))
            {
                spAiTip.Visibility = Visibility.Visible;
            }
            else
            {
                spAiTip.Visibility = Visibility.Collapsed;
            }
        }
    }
}
