/*
 * Renders one chat-bot reply inside a chat window and raises events when the user clicks links or
 * feedback buttons in it. The constructor stores the message and chat record, then InitData checks
 * the message flags in a fixed order and routes the content to one of several renderers. One
 * renderer builds a paragraph from plain text and splits out "keyword：text" lines and URLs as
 * hyperlinks. Another converts markdown to HTML, then to XAML, parses it into a FlowDocument and
 * post-processes the paragraphs. The rest hand the data to child controls. Streamed answer and
 * thinking text accumulate in two StringBuilders, and the whole document is rebuilt on each new
 * chunk.
 */
using Markdig;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.Components.IM.Utils;
using LANTAVO.Desktop.RestfulService.Record;
using LANTAVO.Desktop.RestfulService.Robot.Model;
using LANTAVO.Desktop.RestfulService.KnowledgeBase.Model;
using LANTAVO.Desktop.RestfulService.ChatFile.Model;
using LANTAVO.Desktop.RestfulService.IndepthAi.Model;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Navigation;
using SCP.Encryption;
namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// RobotTextMessageControl.xaml 的交互逻辑
    /// </summary>
    public partial class RobotTextMessageControl : UserControl, ISupportSendTime
    {
        private const string LINKREGEXSTRING = @"(http|ftp|https)://([\w+?\.\w+])+([a-zA-Z0-9\u4E00-\u9FA5\~\!\@\#\$\%\^\&\*\(\)_\-\=\+\\\/\?\.\:\;\'\,]*)?";
        /// <summary>
        /// Filled the first time LinkRegex is read and reused after that by AnalysisLink and
        /// ProcessParagraph.
        /// </summary>
        static Regex _linkRegex;
        /// <summary>
        /// Used only by LinkClickHandler to open knowledge-base URLs in their own window instead of
        /// a browser.
        /// </summary>
        KnowledgeSearchCore knowledgeSearchCore = new KnowledgeSearchCore();
        /// <summary>
        /// Default foreground for body text runs. ProcessParagraph falls back to black if this is
        /// null.
        /// </summary>
        private Brush _contentBrush = new SolidColorBrush(Color.FromRgb(51, 51, 51));
        /// <summary>
        /// Foreground of the bold title that SetContent cuts off before its "[line=10px]" marker.
        /// </summary>
        private Brush _titleBrush = new SolidColorBrush(Color.FromRgb(219, 78, 9));
        /// <summary>
        /// Taken from SendData.SendTime when the message has send data, otherwise from the cloud
        /// clock at construction. CurrentSendTime exposes it.
        /// </summary>
        private DateTime _sendTime;//当前消息的发送时间
        private DisplayMessageModel _messageEntity;
        private UserChatRecord _userChat;
        private Paragraph _paragraph;
        /// <summary>
        /// Accumulates every chunk passed to SetIndepthAiRobotContent so that each call can
        /// re-render the full answer. Nothing in this class clears it.
        /// </summary>
        StringBuilder _streamingContent = new StringBuilder();
        /// <summary>
        /// Accumulates thinking text across calls to SetIndepthAiRobotThinkContent, which always
        /// shows the whole buffer.
        /// </summary>
        StringBuilder _streamingThinkContent = new StringBuilder();

        /// <summary>
        /// 链接匹配正则
        /// </summary>
        private static Regex LinkRegex
        {
            get
            {
                // Lazy creation. The compiled Regex is kept in a static field, so all instances of
                // the control share it.
                if (_linkRegex == null)
                {
                    _linkRegex = new Regex(LINKREGEXSTRING, RegexOptions.IgnoreCase);
                }
                return _linkRegex;
            }
        }

        /// <summary>
        /// Implements ISupportSendTime. Holds the time fixed in the constructor and never changes
        /// afterwards.
        /// </summary>
        public DateTime CurrentSendTime
        {
            get { return this._sendTime; }
        }

        /// <summary>
        /// Keeps the inner elements sized to the control. For example, a width of 400 gives
        /// msgGrid.MaxWidth 350 and a message width of 335, which is passed to all four child
        /// controls. Results below zero are clamped to 0.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Size newSize = e.NewSize;
            if (e.HeightChanged)
            {
                // Leaves 15 units of the control's height outside the border. A height of 10 gives
                // 0 instead of a negative value, which WPF would reject for Height.
                bor.Height = newSize.Height - 15 > 0 ? newSize.Height - 15 : 0;
            }
            if (e.WidthChanged)
            {
                // Shared width limit for the rich text box and the child list controls. It is 15
                // units narrower than the grid limit set on the next line.
                double messageMaxWidth = newSize.Width - 65 > 0 ? newSize.Width - 65 : 0;
                msgGrid.MaxWidth = newSize.Width - 50 > 0 ? newSize.Width - 50 : 0;
                msgTextLeft.MaxWidth = messageMaxWidth > 0 ? messageMaxWidth : 0;
                kcControl.WindowsSizeChanged(messageMaxWidth);
                kcMoreControl.WindowsSizeChanged(messageMaxWidth);
                subQuideControl.WindowsSizeChanged(messageMaxWidth);
                recommendControl.WindowsSizeChanged(messageMaxWidth);
            }
        }

        #region 构造

        /// <summary>
        /// Private so that callers must supply a message. The public constructor chains here so
        /// that the XAML elements exist before InitData touches them.
        /// </summary>
        private RobotTextMessageControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The model must not be null: InitData reads its flags at once and would throw. userChat
        /// is dereferenced later for ChatStatus and ServiceRegion on several paths.
        /// </summary>
        public RobotTextMessageControl(DisplayMessageModel model, UserChatRecord userChat)
            : this()
        {
            this._messageEntity = model;
            this._userChat = userChat;

            if (model != null && model.SendData != null)
            {
                this._sendTime = model.SendData.SendTime;
            }
            else
            {
                // A message without SendData is stamped with the current time from the cloud clock
                // service.
                this._sendTime = EsCloudDateTimeService.Instence().Now;
            }

            // Must run after both fields are set, because the renderers read _messageEntity and
            // _userChat.
            InitData(userChat);
        }

        #endregion

        /// <summary>
        /// Raised from the "keyword：text" hyperlinks built by AddLink. The sender is that
        /// Hyperlink: its Tag holds the text between the keyword and the colon, and in the CN area
        /// its TargetName holds the link text.
        /// </summary>
        public event EventHandler ReferenceLinkClick;//推荐链接点击事件

        /// <summary>
        /// Raised when the knowledge-base badge built by SetContent is clicked. The sender is the
        /// Border: its Tag holds the knowledge base id and its DataContext holds the search text.
        /// </summary>
        public event EventHandler KnowledgeBaseLinkClick;//知识库链接点击事件

        /// <summary>
        /// Raised from the instruction hyperlinks built by SetInstructionContent. The sender's Tag
        /// and DataContext both hold the instruction's num.
        /// </summary>
        public event EventHandler InstructionLinkClick;//指令链接点击事件

        /// <summary>
        /// Forwarded from kcMoreControl after KcMoreControl_KcLinkClick has stamped this message's
        /// id onto the clicked item's Tag.
        /// </summary>
        public event EventHandler KcMoreControlKcLinkClick;//知识库推荐列表点击事件

        public DisplayMessageModel MessageEntity
        {
            get { return this._messageEntity; }
        }

        /// <summary>
        /// Returns the Height property, not ActualHeight. For a FrameworkElement this is NaN unless
        /// a height has been set explicitly.
        /// </summary>
        public double WindowsHeight()
        {
            return this.Height;
        }

        public UserChatRecord UserChat
        {
            get { return this._userChat; }
        }

        #region 消息展示
        /// <summary>
        /// 数据初始化
        /// </summary>
        private void InitData(UserChatRecord userChat)
        {
            // The checks run in this order and the first true flag wins. A message marked both as
            // greeting and as instruction is therefore shown as a greeting. Each branch makes its
            // own renderer visible and collapses the others. The loading branch shows only the
            // spinner.
            if (this._messageEntity.IsRobotLoading)
            {
                this.loadingControl.Visibility = Visibility.Visible;
                this.kcControl.Visibility = Visibility.Collapsed;
                this.kcMoreControl.Visibility = Visibility.Collapsed;
                this.msgTextLeft.Visibility = Visibility.Collapsed;
                this.subQuideControl.Visibility = Visibility.Collapsed;
                this.recommendControl.Visibility = Visibility.Collapsed;
                spHelpFeedback.Visibility = Visibility.Collapsed;
            }
            else if (this._messageEntity.IsGreetings)
            {
                //问候语
                this.msgTextLeft.Document = HtmlConverterHelper.GetFlowDocument(this._messageEntity.Content, new RequestNavigateEventHandler(LinkClickHandler));
                this.kcControl.Visibility = Visibility.Collapsed;
                this.kcMoreControl.Visibility = Visibility.Collapsed;
                this.msgTextLeft.Visibility = Visibility.Visible;
                this.subQuideControl.Visibility = Visibility.Collapsed;
                this.recommendControl.Visibility = Visibility.Collapsed;
                spHelpFeedback.Visibility = Visibility.Collapsed;
                this.loadingControl.Visibility = Visibility.Collapsed;
            }
            else if (this._messageEntity.IsInstruction)
            {
                //根据Instruction数据, 组装返回结果
                this.msgTextLeft.Padding = new Thickness(0, 0, 8, 5);
                this.SetInstructionContent(this._messageEntity.InstructionList);
                this.kcControl.Visibility = Visibility.Collapsed;
                this.kcMoreControl.Visibility = Visibility.Collapsed;
                this.msgTextLeft.Visibility = Visibility.Visible;
                this.subQuideControl.Visibility = Visibility.Collapsed;
                this.recommendControl.Visibility = Visibility.Collapsed;
                spHelpFeedback.Visibility = Visibility.Collapsed;
                this.loadingControl.Visibility = Visibility.Collapsed;
            }
            else if (this._messageEntity.IsKnowledgeCenterRobot)
            {
                // Unlike the other branches, kcControl, kcMoreControl and the text box are not set
                // here: SetKnowledgeCenterRobotContent decides their visibility from the response.
                this.SetKnowledgeCenterRobotContent(this._messageEntity.knowledgeCenterRobotReponse);
                this.subQuideControl.Visibility = Visibility.Collapsed;
                this.recommendControl.Visibility = Visibility.Collapsed;
                this.loadingControl.Visibility = Visibility.Collapsed;
            }
            else if (this._messageEntity.IsRobotQuestionQuide)
            {
                this.SetRobotQuestionQuideContent(this._messageEntity.RobotQuestionQuideInfo, this._messageEntity.topStartDate, this._messageEntity.topEndDate);
                this.kcControl.Visibility = Visibility.Collapsed;
                this.kcMoreControl.Visibility = Visibility.Collapsed;
                this.msgTextLeft.Visibility = Visibility.Collapsed;
                this.subQuideControl.Visibility = Visibility.Visible;
                this.recommendControl.Visibility = Visibility.Collapsed;
                spHelpFeedback.Visibility = Visibility.Collapsed;
                this.loadingControl.Visibility = Visibility.Collapsed;
            }
            else if (this._messageEntity.IsRobotRecommed)
            {
                this.SetRobotRecommedContent(this._messageEntity.RobotRecommedInfo, this._messageEntity.topStartDate, this._messageEntity.topEndDate, this._messageEntity.kbInfoList);
                this.kcControl.Visibility = Visibility.Collapsed;
                this.kcMoreControl.Visibility = Visibility.Collapsed;
                this.msgTextLeft.Visibility = Visibility.Collapsed;
                this.subQuideControl.Visibility = Visibility.Collapsed;
                this.recommendControl.Visibility = Visibility.Visible;
                spHelpFeedback.Visibility = Visibility.Collapsed;
                this.loadingControl.Visibility = Visibility.Collapsed;
                this.loadingControl.Visibility = Visibility.Collapsed;
            }
            else if (this._messageEntity.IsChatFileRobot)
            {
                this.SetChatFileRobotContent(this._messageEntity.chatFileRobotReponse);
                this.subQuideControl.Visibility = Visibility.Collapsed;
                this.recommendControl.Visibility = Visibility.Collapsed;
                this.loadingControl.Visibility = Visibility.Collapsed;
            }
            else if (this._messageEntity.IsIndepthAiRobot)
            {
                // An in-depth AI message is either a thinking message, shown in the expandable
                // think area, or an answer, which is rendered as markdown into msgTextLeft.
                if (this._messageEntity.IsIndepthAiThinking)
                {
                    this.SetIndepthAiRobotThinkContent(this._messageEntity.Content, false);
                    this.spThink.Visibility = Visibility.Visible;
                }
                else
                {
                    this.SetIndepthAiRobotContent(this._messageEntity.Content);
                    this.spThink.Visibility = Visibility.Collapsed;
                }
                this.subQuideControl.Visibility = Visibility.Collapsed;
                this.recommendControl.Visibility = Visibility.Collapsed;
                this.loadingControl.Visibility = Visibility.Collapsed;
                // An answer equal to the "NotClearAnswer" resource text goes straight to
                // ShowIndepthAiRobotMore with no info object. On the non-CN path that value takes
                // the issue and service branch, which does not read the info.
                if (!string.IsNullOrWhiteSpace(this._messageEntity.Content) && ((string)TryFindResource("NotClearAnswer")).Equals(this._messageEntity.Content))
                {
                    this.ShowIndepthAiRobotMore(null);
                }
            }
            else
            {
                this.msgTextLeft.Padding = new Thickness(0, 0, 8, 5);
                this.SetContent(this._messageEntity.Content, this._messageEntity.KnowledgeBaseId, this._messageEntity.KnowledgeBaseSearchText);
                this.kcControl.Visibility = Visibility.Collapsed;
                this.kcMoreControl.Visibility = Visibility.Collapsed;
                this.msgTextLeft.Visibility = Visibility.Visible;
                this.subQuideControl.Visibility = Visibility.Collapsed;
                this.recommendControl.Visibility = Visibility.Collapsed;
                this.loadingControl.Visibility = Visibility.Collapsed;
            }


        }

        /// <summary>
        /// 超链接跳转时的处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LinkClickHandler(object sender, RequestNavigateEventArgs e)
        {
            // Navigation handler given to the greeting document. It opens a URL containing
            // "/scpcontroller" after its first character in the knowledge window, opens http,
            // https and ftp links with the shell, ignores any other link, and logs the click in
            // every case. Setting Handled stops WPF from trying to navigate itself.
            string url;
            if (e.Uri.IsAbsoluteUri)
            {
                url = e.Uri.AbsoluteUri;
            }
            else
            {
                // Relative URIs have no AbsoluteUri, so their original text is used for the
                // "/scpcontroller" test and the log.
                url = e.Uri.OriginalString;
            }
            if (url.IndexOf("/scpcontroller") > 0)
            {
                //实例化调用知识库核心组件
                //实例化打开URL的知识组件
                knowledgeSearchCore.ShowKnowledgeWindowByUrl(url);
            }
            else if (IsWebLink(e.Uri))
            {
                System.Diagnostics.Process.Start(new ProcessStartInfo(url));
            }
            //记录操作日志
            RecordLogWriteHelper.AddOperationLog(ChatConst.CurrentUser.UserId, url, OperateType.Click.ToString(), "Chat", false);
            e.Handled = true;
        }

        /// <summary>
        /// 是否为可用浏览器打开的链接（http/https/ftp）
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        private static bool IsWebLink(Uri uri)
        {
            // True only for absolute URIs whose scheme is http, https or ftp. Null, relative,
            // mailto or file URIs all give false.
            return uri != null && uri.IsAbsoluteUri
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeFtp);
        }

        /// <summary>
        /// 根据消息内容处理表情 将来扩充功能
        /// </summary>
        /// <param name="content"></param>
        private void SetContent(string content, string knowledgeBaseId, string knowledgeBaseSearchText)
        {
            // Renders plain text. Text before the marker becomes a bold title. For
            // "Title[line=10px]Body" the marker is found at 5, startIndex becomes 5 + 11 = 16, and
            // "Body" is the rest. A marker at index 0 does not count: the whole string, marker
            // included, is then rendered from index 0. The footer panels are chosen after the text
            // is placed.
            const string lineEle = "[line=10px]";
            RichTextBox msgTextLeft = this.msgTextLeft;
            Paragraph para = new Paragraph();
            para.LineHeight = 25;
            para.LineStackingStrategy = LineStackingStrategy.BlockLineHeight;
            para.Margin = new Thickness(0);
            int startIndex = -1;
            if ((startIndex = content.IndexOf(lineEle)) > 0)
            {
                para.Inlines.Add(new Bold(new Run(content.Substring(0, startIndex))) { Foreground = this._titleBrush });
                startIndex += lineEle.Length;

                // The badge exists only when a knowledge base id is present. The id and the search
                // text ride on the Border so that the KnowledgeBaseLinkClick subscriber can read
                // them from the sender.
                if (!string.IsNullOrWhiteSpace(knowledgeBaseId))
                {
                    para.Inlines.Add(new Run("   "));

                    TextBlock tb = new TextBlock();
                    tb.Foreground = (Brush)new BrushConverter().ConvertFromString("#818DDF");
                    tb.FontSize = 14;
                    tb.Margin = new System.Windows.Thickness(1, 7, 1, -4);
                    tb.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                    tb.Text = TryFindResource("SearchKb2") as string;

                    Image image = new Image();
                    image.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/LANTAVO.Desktop.Components.IM;component/Resources/kbLink.png", UriKind.Absolute));
                    image.Width = 15;
                    image.Height = 15;
                    image.Margin = new System.Windows.Thickness(1, 10, 1, -4);
                    image.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                    image.Stretch = System.Windows.Media.Stretch.UniformToFill;

                    StackPanel sp = new StackPanel();
                    sp.Cursor = Cursors.Hand;
                    sp.Margin = new Thickness(1, -10, 1, 4);
                    sp.Orientation = System.Windows.Controls.Orientation.Horizontal;
                    sp.Children.Add(image);
                    sp.Children.Add(tb);

                    Border bor = new Border();
                    bor.Margin = new System.Windows.Thickness(2, 5, 2, -5);
                    bor.BorderThickness = new System.Windows.Thickness(2);
                    bor.BorderBrush = (Brush)new BrushConverter().ConvertFromString("#818DDF");
                    bor.Cursor = Cursors.Hand;
                    bor.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                    bor.CornerRadius = new CornerRadius(2);
                    bor.MouseLeftButtonDown += new MouseButtonEventHandler(KnowledgeBaseLink_Click);
                    bor.Tag = knowledgeBaseId;
                    bor.DataContext = knowledgeBaseSearchText;
                    bor.Child = sp;
                    // InlineCollection wraps the UIElement in an InlineUIContainer, so the badge
                    // flows inline after the title.
                    para.Inlines.Add(bor);
                }

                para.Inlines.Add(Environment.NewLine);
            }
            else
            {
                startIndex = 0;
            }

            // AddLink returns true on every path, including its internal failures, and adds the
            // rest of the text itself.
            if (!this.AddLink(content, ref para, startIndex))
            {
                para.Inlines.Add(new Run(content.Substring(startIndex)) { Foreground = this._contentBrush });
            }

            // Replaces whatever the document held, so calling SetContent again does not add a
            // second paragraph.
            BlockCollection blocks = msgTextLeft.Document.Blocks;
            blocks.Clear();
            blocks.Add(para);
            // The "cannot answer clearly" text gets the create-issue and human-service entries
            // instead of the feedback buttons. Each is shown only when its flag is the string "Y".
            // The service entry is hidden again once ChatStatus is no longer 0.
            if ((string)TryFindResource("NotClearAnswer") == content)
            {
                if (_messageEntity.isShowCreateIssue != null && "Y" == _messageEntity.isShowCreateIssue)
                {
                    spIssue.Visibility = Visibility.Visible;//显示创建ISSUE
                }

                if (_messageEntity.isShowTurnChatSerivce != null && "Y" == _messageEntity.isShowTurnChatSerivce)
                {
                    //显示转人工排队
                    spService.Visibility = Visibility.Visible;
                    if (_userChat.ChatStatus != 0)
                    {
                        //客服已经回复不显示
                        spService.Visibility = Visibility.Collapsed;
                    }
                }

            }
            else if ((string)TryFindResource("ChangeWait02") != content
                && "謝謝您的反饋" != content
                && "谢谢您的反馈" != content
                && ChatConst.isNewRobotService)
            {
                spHelpFeedback.Visibility = Visibility.Visible;
                if (_messageEntity.isShowEndSmartChat)
                {
                    borEndSmartChat.Visibility = Visibility.Visible;
                }
            }
        }


        /// <summary>
        /// Passes the Border itself as sender so that subscribers can read its Tag (the knowledge
        /// base id) and its DataContext (the search text).
        /// </summary>
        private void KnowledgeBaseLink_Click(object sender, MouseButtonEventArgs e)
        {
            if (KnowledgeBaseLinkClick != null)
            {
                KnowledgeBaseLinkClick.Invoke(sender, EventArgs.Empty);
            }
        }
        /// <summary>
        /// 根据内容组装指令结果示例
        /// </summary>
        /// <param name="content"></param>
        private void SetInstructionContent(List<RobotInstructionDetail> instructionList)
        {
            // Builds one paragraph with a line per instruction: the "Entered2" text, then 【num】 as
            // a hyperlink, then "：" and the lead word. An empty list makes Last() throw
            // InvalidOperationException before anything is rendered.
            RichTextBox msgTextLeft = this.msgTextLeft;
            Paragraph para = new Paragraph();
            para.LineHeight = 25;
            para.LineStackingStrategy = LineStackingStrategy.BlockLineHeight;
            para.Margin = new Thickness(0);


            // The last item is kept so that the loop can skip the trailing line break. The check
            // uses Equals, so an item equal to the last one also gets no break after it.
            RobotInstructionDetail lastOne = instructionList.Last();
            foreach (RobotInstructionDetail instruction in instructionList)
            {
                para.Inlines.Add(new Run((string)TryFindResource("Entered2")) { Foreground = this._contentBrush });
                para.Inlines.Add(new Run("【") { Foreground = this._contentBrush });

                Hyperlink link = new Hyperlink();
                link.IsEnabled = true;
                link.Inlines.Add(instruction.num);
                link.Click += new RoutedEventHandler(InstructionLink_Click);
                link.Tag = instruction.num;
                link.DataContext = instruction.num;
                para.Inlines.Add(link);

                para.Inlines.Add(new Run("】：") { Foreground = this._contentBrush });
                //指令的完整格式为：如：上传次数【T】;下载次数【F】;搜索次数【R】
                para.Inlines.Add(new Run(instruction.leadWord.ToString()) { Foreground = this._contentBrush });
                if (!instruction.Equals(lastOne))
                {
                    para.Inlines.Add(Environment.NewLine);
                }
            }
            BlockCollection blocks = msgTextLeft.Document.Blocks;
            blocks.Clear();
            blocks.Add(para);
        }

        /// <summary>
        /// 根据内容组装机器人猜你问
        /// </summary>
        /// <param name="content"></param>
        private void SetRobotQuestionQuideContent(RobotQuestionQuideInfo robotQuestionQuideInfo, string topStartDate, string topEndDate)
        {
            // The child control renders the guess-you-ask list. This control only re-raises its
            // click as RobotSubQuestionQuideTextClick. The handler is added on every call.
            subQuideControl.Initial(robotQuestionQuideInfo, topStartDate, topEndDate);
            subQuideControl.RobotSubQuestionQuideTextClick += new EventHandler(SubQuideControl_RobotSubQuestionQuideTextClick);
        }

        /// <summary>
        /// 根据内容组装KCI推荐
        /// </summary>
        /// <param name="content"></param>
        private void SetRobotRecommedContent(RobotQuestionQuideInfo robotRecommedInfo, string topStartDate, string topEndDate, List<KbInfo> kbInfoList)
        {
            // Same pattern as the guess-you-ask case, but the knowledge-base info list is passed
            // along and clicks come back through RobotRecommendTextClick.
            recommendControl.Initial(robotRecommedInfo, topStartDate, topEndDate, kbInfoList);
            recommendControl.RobotRecommendTextClick += new EventHandler(RecommendControl_RobotRecommendTextClick);
        }

        #region 解析Hyperlink
        /// <summary>
        /// 解析Hyperlink
        /// </summary>
        /// <param name="content"></param>
        private bool AddLink(string content, ref Paragraph paragraph, int index)
        {
            // Scans for lines of the form "<keyword><type>：<text>" and turns each <text> into a
            // hyperlink. The keyword is "推荐" in the CN area and "輸入 " elsewhere. Text between
            // matches goes through ProcessContent so that raw URLs still become links. The
            // separator must be the full-width colon "：", not ":".
            string endOfReferenceQuestion = "推荐";
            if (!ChatConst.CurrentUser.IsCNArea)
            {
                endOfReferenceQuestion = "輸入 ";
            }
            int keyStart = -1;
            int valueStart = -1;
            int linkStart = -1;
            int lineEnd = -1;
            int contentLength = content.Length;
            bool isSuccess = true;
            try
            {
                // Example with content "A推荐Q：xy\nB" (length 9) in the CN area. The keyword is
                // found at 1 and the colon at 4. "A" goes through ProcessContent and "推荐Q：" is
                // added as black text. The type is "Q". The link text is "xy\n", TargetName is
                // "xy", and index moves to 8. The next search fails, and "B" is handled after the
                // loop.
                while (index < contentLength)
                {
                    // Running out of keywords also clears isSuccess. The normal end of a reply is
                    // therefore handled by the block after the loop, which logs the content and
                    // renders the tail.
                    if ((keyStart = content.IndexOf(endOfReferenceQuestion, index)) == -1)
                    {
                        //匹配不到推荐
                        isSuccess = false;
                        break;
                    }

                    if ((valueStart = content.IndexOf("：", keyStart)) == -1)
                    {
                        //匹配不到中文冒号
                        isSuccess = false;
                        break;
                    }
                    this.ProcessContent(content.Substring(index, keyStart - index), ref paragraph);
                    paragraph.Inlines.Add(new Run(content.Substring(keyStart, valueStart - keyStart + 1)) { Foreground = new SolidColorBrush(Colors.Black) });
                    keyStart += endOfReferenceQuestion.Length;
                    string type = content.Substring(keyStart, valueStart - keyStart).Trim();
                    linkStart = (valueStart + 1);
                    // With no newline the link runs to the last character. index then becomes
                    // contentLength, the loop ends with isSuccess still true, and nothing is left
                    // over.
                    if ((lineEnd = content.IndexOf("\n", linkStart)) == -1)
                    {
                        lineEnd = contentLength - 1;
                    }

                    Hyperlink link = new Hyperlink();
                    link.IsEnabled = true;
                    link.Inlines.Add(content.Substring(linkStart, lineEnd - linkStart + 1));
                    link.Click += new RoutedEventHandler(ReferenceLink_Click);
                    link.Tag = type;
                    // TargetName carries the link text without the trailing newline and is set only
                    // in the CN area. Handlers of ReferenceLinkClick read it from the sender.
                    if (ChatConst.CurrentUser.IsCNArea)
                    {
                        link.TargetName = content.Substring(linkStart, lineEnd - linkStart + (content[lineEnd] == '\n' ? 0 : 1));
                    }

                    paragraph.Inlines.Add(link);

                    index = lineEnd + 1;
                }
            }
            catch (Exception ex)
            {
                LANTAVO.Common.LogHelper.ExceptionLog("RobotTextMessageControl", "get robot message fail.", ex);
                isSuccess = false;
            }

            // Renders whatever the loop did not reach as ordinary text. An exception thrown
            // partway through therefore still shows the rest of the content after the parts
            // already added.
            if (!isSuccess || index < contentLength)
            {
                if (!isSuccess)
                {
                    LogHelper.OperationLog("RobotTextMessageControl", content);
                }

                this.ProcessContent(content.Substring(index), ref paragraph);
            }
            return true;
        }
        #endregion

        #region 解析连接
        private void ProcessContent(string content, ref Paragraph paragraph)
        {
            Match[] links;
            if (this.AnalysisLink(content, out links))
            {
                int startIndex = 0;
                int linkStart = -1;
                int linkLength = -1;
                int contentLength = content.Length;
                foreach (Match link in links)
                {
                    linkStart = link.Index;
                    linkLength = link.Length;
                    if (linkStart > startIndex)
                    {
                        paragraph.Inlines.Add(new Run(content.Substring(startIndex, linkStart - startIndex)) { Foreground = this._contentBrush });
                        startIndex = linkStart;
                    }

                    Hyperlink hyperlink = new Hyperlink();
                    hyperlink.IsEnabled = true;
                    hyperlink.Inlines.Add(content.Substring(linkStart, linkLength));
                    hyperlink.Tag = link.Value;
                    hyperlink.Click += new RoutedEventHandler(Hyperlink_Click);

                    paragraph.Inlines.Add(hyperlink);
                    // After this step startIndex always equals the end of the current match,
                    // whether or not leading text was added first.
                    startIndex += linkLength;
                }

                if (contentLength > startIndex)
                {
                    paragraph.Inlines.Add(new Run(content.Substring(startIndex)) { Foreground = this._contentBrush });
                    startIndex = contentLength;
                }
            }
            else
            {
                // With no URL, or with empty content, the whole string becomes one run. An empty
                // string adds an empty run.
                paragraph.Inlines.Add(new Run(content) { Foreground = this._contentBrush });
            }
        }
        #endregion

        #region 分析出HyperLink
        /// <summary>
        /// 分析出HyperLink
        /// </summary>
        /// <param name="content"></param>
        /// <param name="links"></param>
        /// <returns></returns>
        private bool AnalysisLink(string content, out Match[] links)
        {
            // Copies the matches into an array so that ProcessContent can iterate them. It returns
            // false for null or empty text, for no matches, and when matching throws; in the last
            // case the error is logged first.
            links = null;
            if (string.IsNullOrEmpty(content))
            {
                return false;
            }

            try
            {
                MatchCollection matches = LinkRegex.Matches(content);
                int count = 0;
                if ((count = matches.Count) == 0)
                {
                    return false;
                }

                links = new Match[count];
                matches.CopyTo(links, 0);
                return true;
            }
            catch (Exception ex)
            {
                LANTAVO.Common.LogHelper.ExceptionLog("LinkMessageControl", TryFindResource("WindowBase_Activated_ERROR") as string, ex);
            }

            return false;
        }
        #endregion

        /// <summary>
        /// Knowledge的链接
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Hyperlink link;
            string tag;
            try
            {
                if ((link = sender as Hyperlink) == null)
                {
                    return;
                }
                object obj = link.Tag;
                if (obj == null)
                {
                    return;
                }
                tag = obj.ToString();
                if (string.IsNullOrWhiteSpace(tag))
                {
                    return;
                }
                //补全URL字符串
                if (tag.IndexOf("?") > 0)
                {
                    tag = tag + "&utm_source=es_RobotChart&hmsr=es_RobotChart&utm_medium=referral&hmpl=referral";
                }
                else
                {
                    tag = tag + "?utm_source=es_RobotChart&hmsr=es_RobotChart&utm_medium=referral&hmpl=referral";
                }
                System.Diagnostics.Process.Start(tag);
                // Only outside the CN area is the click written to the operation log, and the
                // fixed label "RobotChart" is logged instead of the URL.
                if (!ChatConst.CurrentUser.IsCNArea)
                {
                    RecordLogWriteHelper.AddOperationLog(ChatConst.CurrentUser.UserId, "RobotChart", OperateType.Click.ToString(), "Chat", false);
                }
            }
            finally
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Reference Link的链接
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ReferenceLink_Click(object sender, RoutedEventArgs e)
        {
            // Passes the Hyperlink built in AddLink as sender, so subscribers read the type from
            // Tag and, in the CN area, the link text from TargetName.
            if (ReferenceLinkClick != null)
            {
                ReferenceLinkClick.Invoke(sender, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Reference Link的链接
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InstructionLink_Click(object sender, RoutedEventArgs e)
        {
            // Passes the Hyperlink built in SetInstructionContent as sender. Its Tag and
            // DataContext both hold the instruction's num.
            if (InstructionLinkClick != null)
            {
                InstructionLinkClick.Invoke(sender, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 文件名称改变事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void msgTextLeft_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Sizes the text box to its text. If the document holds an image, scroll bars are
            // enabled instead. Otherwise the width is set to the measured one-line width of all
            // text plus 30, so short replies get a narrow bubble.
            RichTextBox velemtnt;
            if ((velemtnt = sender as RichTextBox) == null)
            {
                return;
            }
            FlowDocument doc = velemtnt.Document;
            if (IsContaintImage(doc))
            {
                velemtnt.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                velemtnt.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            }
            else
            {
                // GetFormattedText measures the text laid out without wrapping, using each run's
                // own font settings.
                velemtnt.Width = GetFormattedText(doc).WidthIncludingTrailingWhitespace + 30;
            }
        }
        #endregion

        #region 机器人回答的信息展示
        /// <summary>
        /// 数据初始化
        /// </summary>
        private void SetKnowledgeCenterRobotContent(KnowledgeCenterRobotReponse knowledgeCenterRobotReponse)
        {
            // Four outcomes. A null response or a blank answer, and a missing query_content, both
            // show the fixed "NotClearAnswer" text with the issue and service entries.
            // knowledge_type "0" renders the answer text in msgTextLeft. Any other type lets
            // kcControl render the response. In the last two cases kcMoreControl shows only when
            // the recommend list is non-empty.
            if (knowledgeCenterRobotReponse == null
                || knowledgeCenterRobotReponse.answer == null || string.IsNullOrWhiteSpace(knowledgeCenterRobotReponse.answer.Trim()))
            {
                //设置固定文本
                RichTextBox msgTextLeft = this.msgTextLeft;
                Paragraph para = new Paragraph();
                para.LineHeight = 25;
                para.LineStackingStrategy = LineStackingStrategy.BlockLineHeight;
                para.Margin = new Thickness(0);
                para.Inlines.Add(new Run((string)TryFindResource("NotClearAnswer")));
                BlockCollection blocks = msgTextLeft.Document.Blocks;
                blocks.Clear();
                blocks.Add(para);
                msgTextLeft.Visibility = Visibility.Visible;
                kcControl.Visibility = Visibility.Collapsed;
                kcMoreControl.Visibility = Visibility.Collapsed;
                spHelpFeedback.Visibility = Visibility.Collapsed;
                if (_messageEntity.isShowCreateIssue != null && "Y" == _messageEntity.isShowCreateIssue)
                {
                    spIssue.Visibility = Visibility.Visible;//显示创建ISSUE
                }

                if (_messageEntity.isShowTurnChatSerivce != null && "Y" == _messageEntity.isShowTurnChatSerivce)
                {
                    //显示转人工排队
                    spService.Visibility = Visibility.Visible;
                    if (_userChat.ChatStatus != 0)
                    {
                        //客服已经回复不显示
                        spService.Visibility = Visibility.Collapsed;
                    }
                }
            }
            else if (knowledgeCenterRobotReponse.query_content == null)
            {
                RichTextBox msgTextLeft = this.msgTextLeft;
                Paragraph para = new Paragraph();
                para.LineHeight = 25;
                para.LineStackingStrategy = LineStackingStrategy.BlockLineHeight;
                para.Margin = new Thickness(0);
                para.Inlines.Add(new Run((string)TryFindResource("NotClearAnswer")));
                BlockCollection blocks = msgTextLeft.Document.Blocks;
                blocks.Clear();
                blocks.Add(para);
                msgTextLeft.Visibility = Visibility.Visible;
                kcControl.Visibility = Visibility.Collapsed;
                kcMoreControl.Visibility = Visibility.Collapsed;
                spHelpFeedback.Visibility = Visibility.Collapsed;
                if (_messageEntity.isShowCreateIssue != null && "Y" == _messageEntity.isShowCreateIssue)
                {
                    spIssue.Visibility = Visibility.Visible;//显示创建ISSUE
                }

                if (_messageEntity.isShowTurnChatSerivce != null && "Y" == _messageEntity.isShowTurnChatSerivce)
                {
                    //显示转人工排队
                    spService.Visibility = Visibility.Visible;
                    if (_userChat.ChatStatus != 0)
                    {
                        //客服已经回复不显示
                        spService.Visibility = Visibility.Collapsed;
                    }
                }
            }
            else if (knowledgeCenterRobotReponse.knowledge_type == "0")
            {
                //兼容只要知识库回复
                RichTextBox msgTextLeft = this.msgTextLeft;
                Paragraph para = new Paragraph();
                para.LineHeight = 25;
                para.LineStackingStrategy = LineStackingStrategy.BlockLineHeight;
                para.Margin = new Thickness(0);
                // ProcessContent turns URLs in the answer into hyperlinks that open through
                // Hyperlink_Click with tracking parameters.
                this.ProcessContent(knowledgeCenterRobotReponse.answer, ref para);
                BlockCollection blocks = msgTextLeft.Document.Blocks;
                blocks.Clear();
                blocks.Add(para);
                kcMoreControl.Initial(knowledgeCenterRobotReponse);
                kcMoreControl.KcLinkClick += new EventHandler(KcMoreControl_KcLinkClick);
                this.msgTextLeft.Visibility = Visibility.Visible;
                kcControl.Visibility = Visibility.Collapsed;
                if (knowledgeCenterRobotReponse.recommend != null
                && knowledgeCenterRobotReponse.recommend.Count > 0)
                {
                    kcMoreControl.Visibility = Visibility.Visible;
                }

                if (ChatConst.isNewRobotService)
                {
                    spHelpFeedback.Visibility = Visibility.Visible;
                    if (_messageEntity.isShowEndSmartChat)
                    {
                        borEndSmartChat.Visibility = Visibility.Visible;
                    }
                }
                // When human service is offered, the entry is shown inside kcMoreControl rather
                // than in spService, and its click is re-raised as RobotLinkOpenChatServiceClick.
                if (_messageEntity.isShowTurnChatSerivce != null && "Y" == _messageEntity.isShowTurnChatSerivce)
                {
                    kcMoreControl.showChatServiceInfo();
                    kcMoreControl.KcLinkChatServiceClick += new EventHandler(Robot_LinkOpenChatServiceClick);
                }
            }
            else
            {
                // kcControl gets the whole response to render, and the text box stays collapsed in
                // this case.
                kcControl.Initial(knowledgeCenterRobotReponse);
                kcMoreControl.Initial(knowledgeCenterRobotReponse);
                kcMoreControl.KcLinkClick += new EventHandler(KcMoreControl_KcLinkClick);
                this.msgTextLeft.Visibility = Visibility.Collapsed;
                kcControl.Visibility = Visibility.Visible;
                if (knowledgeCenterRobotReponse.recommend != null
                && knowledgeCenterRobotReponse.recommend.Count > 0)
                {
                    kcMoreControl.Visibility = Visibility.Visible;
                }

                if (ChatConst.isNewRobotService)
                {
                    spHelpFeedback.Visibility = Visibility.Visible;
                    if (_messageEntity.isShowEndSmartChat)
                    {
                        borEndSmartChat.Visibility = Visibility.Visible;
                    }
                }
                if (_messageEntity.isShowTurnChatSerivce != null && "Y" == _messageEntity.isShowTurnChatSerivce)
                {
                    kcMoreControl.showChatServiceInfo();
                    kcMoreControl.KcLinkChatServiceClick += new EventHandler(Robot_LinkOpenChatServiceClick);
                }
            }
        }

        #region 推荐列表点击
        /// <summary>
        /// 知识库相关链接被点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void KcMoreControl_KcLinkClick(object sender, EventArgs e)
        {
            // Before forwarding, the id of the message behind this control is written onto
            // whichever item type the Tag holds, so the subscriber can tell which reply the click
            // came from. It reads SendData.MessageId, so it expects SendData to be present.
            // Nothing runs when no subscriber is attached.
            if (KcMoreControlKcLinkClick != null)
            {
                Hyperlink v = sender as Hyperlink;
                //知识库推荐列表信息以及显示master聊天和robot聊天对比
                KnowledgeCenterInfo kcInfo = v.Tag as KnowledgeCenterInfo;
                if (kcInfo != null)
                {
                    kcInfo.MessageId = this._messageEntity.SendData.MessageId;
                    v.Tag = kcInfo;
                }
                //知識庫文件推薦列表信息對比
                KnowledgeInfo kFile = v.Tag as KnowledgeInfo;
                if (kFile != null)
                {
                    kFile.MessageId = this._messageEntity.SendData.MessageId;
                    v.Tag = kFile;
                }
                KcMoreControlKcLinkClick.Invoke(v, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 知识库推荐
        /// </summary>
        /// <param name="chatFileReponse"></param>
        private void SetChatFileRobotContent(ChatFileReponse chatFileReponse)
        {
            // Renders an answer from the chat-file robot. Markdown goes to HTML with Markdig, then
            // through HtmlToXamlConverter, then ColumnWidth attributes are removed so columns are
            // not fixed, and the result is parsed into a FlowDocument. A blank answer gets the
            // same fixed text and issue and service entries as the knowledge-center case.
            if (chatFileReponse == null
                || chatFileReponse.answer == null || string.IsNullOrWhiteSpace(chatFileReponse.answer.Trim()))
            {
                //设置固定文本
                RichTextBox msgTextLeft = this.msgTextLeft;
                Paragraph para = new Paragraph();
                para.LineHeight = 25;
                para.LineStackingStrategy = LineStackingStrategy.BlockLineHeight;
                para.Margin = new Thickness(0);
                para.Inlines.Add(new Run((string)TryFindResource("NotClearAnswer")));
                BlockCollection blocks = msgTextLeft.Document.Blocks;
                blocks.Clear();
                blocks.Add(para);
                this.msgTextLeft.Visibility = Visibility.Visible;
                kcControl.Visibility = Visibility.Collapsed;
                kcMoreControl.Visibility = Visibility.Collapsed;
                spHelpFeedback.Visibility = Visibility.Collapsed;
                if (_messageEntity.isShowCreateIssue != null && "Y" == _messageEntity.isShowCreateIssue)
                {
                    spIssue.Visibility = Visibility.Visible;//显示创建ISSUE
                }

                if (_messageEntity.isShowTurnChatSerivce != null && "Y" == _messageEntity.isShowTurnChatSerivce)
                {
                    //显示转人工排队
                    spService.Visibility = Visibility.Visible;
                    if (_userChat.ChatStatus != 0)
                    {
                        //客服已经回复不显示
                        spService.Visibility = Visibility.Collapsed;
                    }
                }

            }
            else
            {
                try
                {
                    RichTextBox msgTextLeft = this.msgTextLeft;
                    // If the parsed root is not a FlowDocument, doc is null and the next line
                    // throws. The catch then logs it and msgTextLeft keeps its previous document,
                    // while the list controls below are still set up.
                    FlowDocument doc = XamlReader.Parse(Regex.Replace(HtmlToXamlConverter.ConvertHtmlToXaml(Markdig.Markdown.ToHtml(chatFileReponse.answer), true), @"\sColumnWidth=\""[^\""]*\""", "", RegexOptions.IgnoreCase)) as FlowDocument;
                    doc.LineStackingStrategy = LineStackingStrategy.MaxHeight;
                    doc.PagePadding = new Thickness(0);
                    ProcessContentAI(doc);//因为超长代码引起的中文问题
                    msgTextLeft.Document = doc;
                    // The page width follows the grid so that text wraps at the bubble width. The
                    // SizeChanged handler keeps it 20 units narrower than the grid whenever that
                    // width is positive.
                    msgTextLeft.Document.PageWidth = msgGrid.ActualWidth;
                    msgTextLeft.SizeChanged += (s, e) =>
                    {
                        if (msgGrid.ActualWidth - 20 > 0)
                        {
                            msgTextLeft.Document.PageWidth = msgGrid.ActualWidth - 20;
                        }
                    };
                }
                catch (Exception ex)
                {
                    LogHelper.ExceptionLog("RobotTextMessage", "markdown Cover error", ex);
                }


                kcMoreControl.Initial(chatFileReponse);
                kcMoreControl.KcLinkClick += new EventHandler(KcMoreControl_KcLinkClick);
                this.msgTextLeft.Visibility = Visibility.Visible;
                kcControl.Visibility = Visibility.Collapsed;
                // The related-files list is shown only when ChatFileRobotUtils reports that the
                // knowledge list has a title.
                if (ChatFileRobotUtils.knowledgeListHasTitle(chatFileReponse.knowledgeList))
                {
                    kcMoreControl.Visibility = Visibility.Visible;
                }

                if (ChatConst.isNewRobotService)
                {
                    spHelpFeedback.Visibility = Visibility.Visible;
                    if (_messageEntity.isShowEndSmartChat)
                    {
                        borEndSmartChat.Visibility = Visibility.Visible;
                    }
                    // The submit-issue button appears only under the new robot service, for a chat
                    // whose ServiceRegion is "CN", and with the merge flag set.
                    if ("CN" == _userChat.ServiceRegion && ChatConst.isMergeSmartIssue)
                    {
                        borSubmitIssue.Visibility = Visibility.Visible;
                    }
                }
                if (_messageEntity.isShowTurnChatSerivce != null && "Y" == _messageEntity.isShowTurnChatSerivce)
                {
                    kcMoreControl.showChatServiceInfo();
                    kcMoreControl.KcLinkChatServiceClick += new EventHandler(Robot_LinkOpenChatServiceClick);
                }
            }
        }

        /// <summary>
        /// Meant to be called once per streamed chunk. Each call appends the chunk and re-renders
        /// the whole accumulated markdown, so the document always shows everything received so far.
        /// PageWidth and ColumnWidth attributes are removed before parsing so that the width comes
        /// from the text box. A chunk that leaves the markdown unparsable is logged, and the last
        /// good document stays visible.
        /// </summary>
        public void SetIndepthAiRobotContent(string content)
        {
            _streamingContent.Append(content);
            try
            {
                FlowDocument doc = XamlReader.Parse(Regex.Replace(HtmlToXamlConverter.ConvertHtmlToXaml(Markdig.Markdown.ToHtml(_streamingContent.ToString()), true), @"\s(PageWidth|ColumnWidth)=\""[^\""]*\""", "", RegexOptions.IgnoreCase)) as FlowDocument;
                doc.LineStackingStrategy = LineStackingStrategy.MaxHeight;
                doc.PagePadding = new Thickness(0);
                ProcessContentAI(doc);//因为超长代码引起的中文问题
                this.msgTextLeft.Document = doc;
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog("RobotTextMessage", "markdown Cover error", ex);
            }
            this.msgTextLeft.Visibility = Visibility.Visible;
            kcControl.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Appends thinking text and shows the whole buffer. A null chunk is ignored, even with
        /// isThinkEnd true, so the end state is not applied. Passing isThinkEnd true swaps the
        /// loading indicator for the finished marker and switches the toggle to its collapse image.
        /// </summary>
        public void SetIndepthAiRobotThinkContent(string content, bool isThinkEnd = false)
        {
            if (content == null)
            {
                return;
            }
            _streamingThinkContent.Append(content);
            try
            {
                this.thinkMsgTextLeft.Text = _streamingThinkContent.ToString();
                this.thinkMsgTextLeft.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog("RobotTextMessage", "show think content error", ex);
            }
            if (isThinkEnd)
            {
                this.borLoading.Visibility = Visibility.Collapsed;
                this.borThinkEnd.Visibility = Visibility.Visible;
                this.imgUpdateOpen.Visibility = Visibility.Collapsed;
                this.imgUpdateClose.Visibility = Visibility.Visible;
            }
        }

        #region 處理 markdown 沒有設置table
        /// <summary>
        /// 調整 FlowDocument 內 list 的 margin
        /// </summary>
        /// <param name="doc">當前顯示的文件內容</param>
        private static void ApplyHtmlListCompactStyle(FlowDocument doc)
        {
            // 1. 段落樣式（P 標籤預設 margin:1em 會撐大間距）
            var pStyle = new Style(typeof(Paragraph));
            // Implicit styles keyed by type apply to every Paragraph, List and ListItem in this
            // document that has no local style. They cancel the 1em margins that HTML paragraphs
            // and lists carry after conversion.
            pStyle.Setters.Add(new Setter(Paragraph.MarginProperty, new Thickness(0)));
            doc.Resources.Add(typeof(Paragraph), pStyle);

            // 2. 清單本身（margin-top/bottom:1em）
            var listStyle = new Style(typeof(System.Windows.Documents.List));
            listStyle.Setters.Add(new Setter(System.Windows.Documents.List.MarginProperty, new Thickness(0)));
            doc.Resources.Add(typeof(System.Windows.Documents.List), listStyle);

            // 3. 清單項（list-item margin → 0）
            var itemStyle = new Style(typeof(ListItem));
            itemStyle.Setters.Add(new Setter(ListItem.MarginProperty, new Thickness(0)));
            doc.Resources.Add(typeof(ListItem), itemStyle);
        }

        /// <summary>
        /// Post-processing for documents converted from markdown. It compacts the list spacing and
        /// then walks every top-level block. The blocks are copied to a list first, so the walk
        /// does not enumerate flowDoc.Blocks while paragraphs inside are being rebuilt.
        /// </summary>
        private void ProcessContentAI(FlowDocument flowDoc)
        {
            if (flowDoc == null) return;
            // 建议在渲染前调用：
             ApplyHtmlListCompactStyle(flowDoc);

            // 1. 先收集所有顶层 Blocks 到临时列表
            var blocksToProcess = new List<Block>();
            foreach (var block in flowDoc.Blocks)
            {
                blocksToProcess.Add(block);
            }

            // 2. 遍历收集列表进行处理（此时 flowDoc.Blocks 未被修改）
            foreach (var block in blocksToProcess)
            {
                ProcessBlockRecursive(block);
            }
        }
        /// <summary>
        /// Recurses into list items and sections and processes each paragraph found. Other block
        /// types, such as tables, are passed over together with any paragraphs they contain. Child
        /// collections are copied before recursing for the same reason as in ProcessContentAI.
        /// </summary>
        private void ProcessBlockRecursive(Block block)
        {
            if (block is Paragraph para)
            {
                para.Margin = new Thickness(0);
                ProcessParagraph(para);
            }
            else if (block is System.Windows.Documents.List list)
            {
                // 收集副本
                var listItems = new List<ListItem>();
                foreach (var item in list.ListItems)
                    listItems.Add(item);

                foreach (var item in listItems)
                {
                    var itemBlocks = new List<Block>();
                    foreach (var childBlock in item.Blocks)
                        itemBlocks.Add(childBlock);

                    foreach (var childBlock in itemBlocks)
                        ProcessBlockRecursive(childBlock);
                }
            }
            else if (block is Section section)
            {
                var sectionBlocks = new List<Block>();
                foreach (var childBlock in section.Blocks)
                    sectionBlocks.Add(childBlock);

                foreach (var childBlock in sectionBlocks)
                    ProcessBlockRecursive(childBlock);
            }
        }
        /// <summary>
        /// Rebuilds the paragraph's inlines. Existing hyperlinks get the RequestNavigate handler;
        /// removing it first means it is never attached twice. Top-level runs are split at URLs
        /// into plain runs and new hyperlinks. Other inlines, such as Bold or Span, are kept as
        /// they are, so URLs nested inside them are not linked.
        /// </summary>
        private void ProcessParagraph(Paragraph para)
        {
            var newInlines = new List<Inline>();

            foreach (var inline in para.Inlines)
            {
                if (inline is Hyperlink hyperlink)
                {
                    hyperlink.RequestNavigate -= Hyperlink_RequestNavigate;
                    hyperlink.RequestNavigate += Hyperlink_RequestNavigate;
                    newInlines.Add(hyperlink);
                }
                else if (inline is Run run)
                {
                    string text = run.Text;
                    int lastIndex = 0;
                    // A run without URLs is still replaced by a new run with the same text. That
                    // run carries only the content foreground, so other formatting set on the
                    // original run is not copied.
                    var matches = LinkRegex.Matches(text);

                    foreach (Match match in matches)
                    {
                        if (match.Index > lastIndex)
                        {
                            newInlines.Add(new Run(text.Substring(lastIndex, match.Index - lastIndex))
                            {
                                Foreground = _contentBrush ?? Brushes.Black
                            });
                        }

                        string urlText = match.Value;
                        // A regex match that Uri.TryCreate cannot parse as absolute stays plain
                        // text, because a Hyperlink without a valid NavigateUri would not raise
                        // RequestNavigate.
                        if (!Uri.TryCreate(urlText, UriKind.Absolute, out Uri uri))
                        {
                            // 无法解析就当成普通文字添加
                            newInlines.Add(new Run(urlText)
                            {
                                Foreground = _contentBrush ?? Brushes.Black
                            });
                        }
                        else
                        {
                            var link = new Hyperlink(new Run(urlText))
                            {
                                NavigateUri = uri,
                                Foreground = Brushes.Blue,  // 链接颜色
                                TextDecorations = TextDecorations.Underline,
                                ToolTip = urlText,
                                Cursor = Cursors.Hand
                            };

                            // 添加点击事件（安全启动浏览器）
                            link.RequestNavigate += Hyperlink_RequestNavigate;

                            newInlines.Add(link);
                        }
                        lastIndex = match.Index + match.Length;
                    }
                    // An empty run produces no inline at all, because lastIndex 0 is not less than
                    // length 0.
                    if (lastIndex < text.Length)
                    {
                        newInlines.Add(new Run(text.Substring(lastIndex)) { Foreground = _contentBrush ?? Brushes.Black });
                    }
                }
                else
                {
                    newInlines.Add(inline);
                }
            }
            // Inlines belong to one parent at a time, so the collection is cleared before the kept
            // hyperlinks and inlines are added back.
            para.Inlines.Clear();
            foreach (var i in newInlines)
                para.Inlines.Add(i);
        }

        #endregion

        /// <summary>
        /// Hyperlink_RequestNavigate事件处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens only absolute http, https and ftp links with the shell. Any other link is
            // marked handled and dropped, so WPF does not try to navigate the hosting frame. A
            // failure to start the process is shown to the user in a message box.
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
                if (!IsWebLink(e.Uri))
                {
                    e.Handled = true;
                    return;
                }
                System.Diagnostics.Process.Start(new ProcessStartInfo(url));
                e.Handled = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("無法開啟連結：" + ex.Message);
            }
        }
        /// <summary>
        /// Adds the follow-up area under an in-depth AI answer. A non-null info object is stored on
        /// the message first. Outside CN, an unclear answer gets the issue and service entries, and
        /// any other answer gets the related list, feedback buttons and service link. In CN, the
        /// service link comes through kcMoreControl, and feedback and submit-issue are shown for
        /// real answers only.
        /// </summary>
        public void ShowIndepthAiRobotMore(IndepthAiInfo indepthAiInfo)
        {
            if (indepthAiInfo != null) { this._messageEntity.IndepthAiInfo = indepthAiInfo; }
            if ("CN" != _userChat.ServiceRegion)
            {

                if (!string.IsNullOrWhiteSpace(this._messageEntity.Content) && ((string)TryFindResource("NotClearAnswer")).Equals(this._messageEntity.Content))
                {
                    //回答不清晰
                    if (_messageEntity.isShowCreateIssue != null && "Y" == _messageEntity.isShowCreateIssue)
                    {
                        spIssue.Visibility = Visibility.Visible;//显示创建ISSUE
                    }

                    if (_messageEntity.isShowTurnChatSerivce != null && "Y" == _messageEntity.isShowTurnChatSerivce)
                    {
                        //人工客服
                        //显示转人工排队
                        spService.Visibility = Visibility.Visible;
                        if (_userChat.ChatStatus != 0)
                        {
                            //客服已经回复不显示
                            spService.Visibility = Visibility.Collapsed;
                        }
                    }
                }
                else
                {
                    //猜你问
                    this.kcMoreControl.InitialIndepthAi_TW(indepthAiInfo);
                    kcMoreControl.KcLinkClick += new EventHandler(KcMoreControl_KcLinkClick);
                    this.msgTextLeft.Visibility = Visibility.Visible;
                    kcControl.Visibility = Visibility.Collapsed;
                    if (IndepthAiRobotUtils.knowledgeListHasTitle(indepthAiInfo.aiKbList))
                    {
                        kcMoreControl.Visibility = Visibility.Visible;
                    }

                    if (ChatConst.isNewRobotService)
                    {
                        spHelpFeedback.Visibility = Visibility.Visible;
                        if (_messageEntity.isShowEndSmartChat)
                        {
                            borEndSmartChat.Visibility = Visibility.Visible;
                        }
                    }
                    if (_messageEntity.isShowTurnChatSerivce != null && "Y" == _messageEntity.isShowTurnChatSerivce)
                    {
                        //人工客服
                        kcMoreControl.showChatServiceInfo();
                        kcMoreControl.KcLinkChatServiceClick += new EventHandler(Robot_LinkOpenChatServiceClick);
                    }
                }
            }
            else if ("CN" == _userChat.ServiceRegion)
            {
                if (_messageEntity.isShowTurnChatSerivce != null && "Y" == _messageEntity.isShowTurnChatSerivce)
                {
                    //人工客服
                    kcMoreControl.InitialIndepthAi_CN();
                    kcMoreControl.showChatServiceInfo();
                    kcMoreControl.KcLinkChatServiceClick += new EventHandler(Robot_LinkOpenChatServiceClick);
                    kcMoreControl.Visibility = Visibility.Visible;
                }
                if (!string.IsNullOrWhiteSpace(this._messageEntity.Content) && !((string)TryFindResource("NotClearAnswer")).Equals(this._messageEntity.Content))
                {
                    if (ChatConst.isNewRobotService)
                    {
                        spHelpFeedback.Visibility = Visibility.Visible;
                        if (ChatConst.isMergeSmartIssue)
                        {
                            borSubmitIssue.Visibility = Visibility.Visible;
                        }
                    }
                }
            }
        }
        #endregion

        #region 设置WinForm控制器显示的大小
        /// <summary>
        /// 获取当前文档中的Run和Paragraph
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        private IEnumerable<TextElement> GetRunsAndParagraphs(FlowDocument doc)
        {
            // Walks the document symbol by symbol. An element is yielded when the pointer reaches
            // its closing position, so each Run and each Paragraph comes out once, in document
            // order. Runs inside hyperlinks are included, and other elements, such as
            // InlineUIContainer, are skipped.
            TextPointer pointer = doc.ContentStart;
            while (pointer != null && pointer.CompareTo(doc.ContentEnd) <= 0)
            {
                if (pointer.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.ElementEnd)
                {
                    var run = pointer.Parent as Run;
                    if (run != null)
                    {
                        yield return run;
                    }
                    else if (pointer.Parent is Paragraph)
                    {
                        yield return (Paragraph)pointer.Parent;
                    }
                }

                pointer = pointer.GetNextContextPosition(LogicalDirection.Forward);
            }
        }

        /// <summary>
        /// 设置格式化的文本
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public System.Windows.Media.FormattedText GetFormattedText(FlowDocument doc)
        {
            // Measures the document as one FormattedText. GetText builds the string, with a
            // newline at each paragraph end. The loop then applies each run's font, weight, size,
            // brush, stretch and decorations at the same offsets. Example: paragraph runs "ab" and
            // "c" get ranges 0–2 and 2–3, then pos moves past the newline.
            if (doc == null)
            {
                throw new ArgumentNullException("doc");
            }
            FormattedText result = new FormattedText(GetText(doc),
                                System.Globalization.CultureInfo.CurrentCulture,
                                doc.FlowDirection,
                                new Typeface(doc.FontFamily, doc.FontStyle, doc.FontWeight, doc.FontStretch),
                                doc.FontSize,
                                doc.Foreground);

            int pos = 0;
            foreach (TextElement te in GetRunsAndParagraphs(doc))
            {
                Run run = te as Run;
                if (run != null)
                {
                    int length = run.Text.Length;
                    result.SetFontFamily(run.FontFamily, pos, length);
                    result.SetFontStyle(run.FontStyle, pos, length);
                    result.SetFontWeight(run.FontWeight, pos, length);
                    result.SetFontSize(run.FontSize, pos, length);
                    result.SetForegroundBrush(run.Foreground, pos, length);
                    result.SetFontStretch(run.FontStretch, pos, length);
                    result.SetTextDecorations(run.TextDecorations, pos, length);
                    pos += length;
                }
                else
                {
                    // Must advance by the same amount that GetText appends for a paragraph, or
                    // every later run's formatting would be set at the wrong offsets.
                    pos += Environment.NewLine.Length;// each paragraph is separated by new line
                }
            }
            return result;
        }
        /// <summary>
        /// 获取文档的文本
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        private string GetText(FlowDocument doc)
        {
            // Concatenates run texts and inserts Environment.NewLine wherever GetRunsAndParagraphs
            // yields a paragraph end, so the offsets match GetFormattedText.
            StringBuilder result = new StringBuilder();
            foreach (TextElement te in GetRunsAndParagraphs(doc))
            {
                Run run = te as Run;
                result.Append(run == null ? Environment.NewLine : run.Text);
            }
            return result.ToString();
        }
        /// <summary>
        /// 是否包含图片
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        private bool IsContaintImage(FlowDocument doc)
        {
            // Looks only at inlines directly inside top-level paragraphs. An image nested in a
            // Span, list or section is not found and gives false.
            if (doc == null)
            {
                throw new ArgumentNullException("doc");
            }
            foreach (Block te in doc.Blocks)
            {
                if (te is Paragraph)
                {
                    foreach (var item in ((Paragraph)te).Inlines)
                    {
                        if (item is InlineUIContainer && ((InlineUIContainer)item).Child is Image)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        #endregion

        /// <summary>
        /// 创建Insdue，触发事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Robot_OpenCreateIssueClick(object sender, EventArgs e)
        {
            // Raised with this control as sender, not the clicked element, so subscribers can read
            // MessageEntity and UserChat from it.
            if (RobotOpenCreateIssueClick != null)
            {
                RobotOpenCreateIssueClick(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 打开转人工服务窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Robot_OpenChatServiceClick(object sender, EventArgs e)
        {
            // Also raised with this control as sender. It is the spService route to human service,
            // as opposed to the kcMoreControl link handled below.
            if (RobotOpenChatServiceClick != null)
            {
                RobotOpenChatServiceClick(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 打开转人工服务窗口的替代方式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Robot_LinkOpenChatServiceClick(object sender, EventArgs e)
        {
            // Reached from kcMoreControl's chat-service link, which several renderers subscribe,
            // and re-raised with this control as sender.
            if (RobotLinkOpenChatServiceClick != null)
            {
                RobotLinkOpenChatServiceClick(this, EventArgs.Empty);
            }
        }

        #region 点击反馈相关
        /// <summary>
        /// Raised with this control as sender.
        /// </summary>
        public event EventHandler RobotOpenCreateIssueClick;//创建ISSUE事件

        public event EventHandler RobotOpenChatServiceClick;//转人工排队事件

        /// <summary>
        /// Raised with this control as sender when the human-service link inside kcMoreControl is
        /// clicked.
        /// </summary>
        public event EventHandler RobotLinkOpenChatServiceClick;//现实转人工排队

        public event EventHandler RobotNoHelpClick;//没有帮助的问题
        /// <summary>
        /// Fills the "no help" button and outlines the "has help" button before raising the event.
        /// The two buttons always end up in opposite states, and clicking the other one swaps them
        /// back.
        /// </summary>
        private void spNoHelp_MouseLeftButtonDown(object sender, EventArgs e)
        {
            borHasHelp.Background = (Brush)new BrushConverter().ConvertFromString("#E1EDFF");
            borHasHelp.BorderBrush = (Brush)new BrushConverter().ConvertFromString("#488FFF");
            tbHasHelp.Foreground = (Brush)new BrushConverter().ConvertFromString("#488FFF");

            borNoHelp.Background = (Brush)new BrushConverter().ConvertFromString("#488FFF");
            borNoHelp.BorderBrush = (Brush)new BrushConverter().ConvertFromString("#488FFF");
            tbNoHelp.Foreground = (Brush)new BrushConverter().ConvertFromString("#FFFFFF");


            if (RobotNoHelpClick != null)
            {
                RobotNoHelpClick(this, EventArgs.Empty);
            }
        }

        public event EventHandler RobotHasHelpClick;//已经解决的问题

        /// <summary>
        /// Mirror of the "no help" handler: this button is filled, the other is outlined, then
        /// RobotHasHelpClick is raised with this control as sender.
        /// </summary>
        private void spHasHelp_MouseLeftButtonDown(object sender, EventArgs e)
        {

            borNoHelp.Background = (Brush)new BrushConverter().ConvertFromString("#E1EDFF");
            borNoHelp.BorderBrush = (Brush)new BrushConverter().ConvertFromString("#488FFF");
            tbNoHelp.Foreground = (Brush)new BrushConverter().ConvertFromString("#488FFF");

            borHasHelp.Background = (Brush)new BrushConverter().ConvertFromString("#488FFF");
            borHasHelp.BorderBrush = (Brush)new BrushConverter().ConvertFromString("#488FFF");
            tbHasHelp.Foreground = (Brush)new BrushConverter().ConvertFromString("#FFFFFF");


            if (RobotHasHelpClick != null)
            {
                RobotHasHelpClick(this, EventArgs.Empty);
            }
        }
        #endregion

        #region 猜你问
        /// <summary>
        /// Passes the child control's original sender through, unlike the feedback events, so
        /// subscribers see the clicked item rather than this control.
        /// </summary>
        private void SubQuideControl_RobotSubQuestionQuideTextClick(object sender, EventArgs e)
        {
            if (RobotSubQuestionQuideTextClick != null)
            {
                RobotSubQuestionQuideTextClick(sender, EventArgs.Empty);
            }
        }

        #region 推荐列表源点击数据处理
        /// <summary>
        /// Both events forward the child control's sender unchanged, so their payload is defined by
        /// subQuideControl and recommendControl.
        /// </summary>
        public event EventHandler RobotSubQuestionQuideTextClick;//猜你问的源点击事件
        public event EventHandler RobotRecommendTextClick;//知识库推荐的源点击事件
        private void RecommendControl_RobotRecommendTextClick(object sender, EventArgs e)
        {
            if (RobotRecommendTextClick != null)
            {
                RobotRecommendTextClick(sender, EventArgs.Empty);
            }
        }

        #endregion

        /// <summary>
        /// Collapses the whole text grid. Used by callers to hide a loading placeholder once the
        /// real reply arrives.
        /// </summary>
        public void RobotLoadingRemove()
        {
            textGrid.Visibility = Visibility.Collapsed;
        }
        #endregion

        /// <summary>
        /// Raised with this control as sender when the end-smart-chat border is clicked. That
        /// border is shown only when the message's isShowEndSmartChat flag is set.
        /// </summary>
        public event EventHandler EndSmartChatClick;//结束智能服务
        private void borEndSmartChat_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (EndSmartChatClick != null)
            {
                EndSmartChatClick(this, EventArgs.Empty);
            }
        }


        /// <summary>
        /// Expands the thinking text and swaps the toggle to its collapse image.
        /// imgUpdateClose_MouseLeftButtonDown does the reverse, so exactly one of the two images is
        /// visible.
        /// </summary>
        private void imgUpdateOpen_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.borThinkContext.Visibility = Visibility.Visible;
            this.imgUpdateOpen.Visibility = Visibility.Collapsed;
            this.imgUpdateClose.Visibility = Visibility.Visible;
        }

        private void imgUpdateClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.borThinkContext.Visibility = Visibility.Collapsed;
            this.imgUpdateClose.Visibility = Visibility.Collapsed;
            this.imgUpdateOpen.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Raised with this control as sender. The button appears only for CN chats under the new
        /// robot service with isMergeSmartIssue set.
        /// </summary>
        public event EventHandler SubmitIssueClick;//提交问题
        private void borSubmitIssue_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (SubmitIssueClick != null)
            {
                SubmitIssueClick(this, EventArgs.Empty);
            }
        }

        #endregion
    }
}
