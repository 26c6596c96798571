/*
 * Builds a collapsible panel of numbered, clickable recommendation links under a robot chat
 * message and passes link clicks on to the host as events. Each Initial variant reads one response
 * shape and does one of two things: it fills msgText with a fresh paragraph and shows the expanded
 * panel, or it hides both the panel and its toggle when there is nothing to list. Each link stores
 * a KnowledgeCenterInfo or KnowledgeInfo in its Tag holding the query and the chosen item, so a
 * KcLinkClick subscriber reads the selection from the sender. The isShowMore flag is shared by the
 * Initial methods and the toggle handler, which flips it to expand or collapse the panel.
 * showChatServiceInfo appends one extra link that raises its own event.
 */
using LANTAVO.Desktop.Components.IM.Utils;
using LANTAVO.Desktop.RestfulService.ChatFile.Model;
using LANTAVO.Desktop.RestfulService.IndepthAi.Model;
using LANTAVO.Desktop.RestfulService.KnowledgeBase.Model;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// 带详细信息的消息展示
    /// </summary>
    public partial class RobotMoreMessageControl : UserControl
    {
        /// <summary>
        /// True while borMore is shown. Each Initial method sets it, and the toggle handler flips
        /// it, so the icon state and panel visibility stay in step with it.
        /// </summary>
        private bool isShowMore;

        public RobotMoreMessageControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 初始化信息
        /// </summary>
        /// <param name="kcContent"></param>
        public void Initial(KnowledgeCenterRobotReponse kcContent)
        {
            // A null or empty recommend list takes the else branch, which also hides the
            // OpeningAdvancedQuery toggle, so the user cannot open an empty panel.
            if (kcContent.recommend != null && kcContent.recommend.Count() > 0)
            {
                this.isShowMore = true;
                this.imgOpen.Visibility = Visibility.Collapsed;
                this.imgClose.Visibility = Visibility.Visible;
                this.borMore.Visibility = Visibility.Visible;

                RichTextBox rtb = this.msgText;
                Paragraph paragraph = new Paragraph() { LineHeight = 25, LineStackingStrategy = LineStackingStrategy.BlockLineHeight };
                paragraph.Margin = new Thickness(0);
                // The last item is special in three ways: it is numbered "0", its link is built
                // from title/answer rather than original_knowledge_subject/response_content, and
                // no line break follows it. Each test compares an item to it with Equals.
                var lastItem = kcContent.recommend.Last();
                var index = 1;
                foreach (var item in kcContent.recommend)
                {
                    paragraph.Inlines.Add(new Run(this.TryFindResource("Entered2") as string) { Foreground = new SolidColorBrush(Colors.Black) });
                    // The "0" label replaces index for the last item, but index still advances, so
                    // the earlier items keep their numbers starting from 1.
                    if (item.Equals(lastItem))
                    {
                        paragraph.Inlines.Add(new Run("0") { Foreground = new SolidColorBrush(Colors.Black) });
                    }
                    else
                    {
                        paragraph.Inlines.Add(new Run(index.ToString()) { Foreground = new SolidColorBrush(Colors.Black) });
                    }
                    
                    paragraph.Inlines.Add(new Run("：") { Foreground = new SolidColorBrush(Colors.Black) });

                    Hyperlink hyper = new Hyperlink();
                    hyper.IsEnabled = true;
                    // A new info object is built per link, so each Tag carries its own subject and
                    // content together with the shared query and feedback data for the click
                    // handler.
                    KnowledgeCenterInfo kci = new KnowledgeCenterInfo();
                    kci.query_content = kcContent.query_content;
                    kci.feedback_data = kcContent.feedback_data;
                    if (item.Equals(lastItem))
                    {
                        kci.original_knowledge_subject = item.title;
                        kci.response_content = item.answer;
                        hyper.Inlines.Add(item.title.ToString());
                        hyper.Tag = kci;
                        hyper.DataContext = item.title.ToString();
                    }
                    else
                    {
                        kci.original_knowledge_subject = item.original_knowledge_subject;
                        kci.knowledge_type = item.knowledge_type;
                        kci.knowledge_no = item.knowledge_no;
                        kci.response_content = item.response_content;
                        hyper.Inlines.Add(item.original_knowledge_subject.ToString());
                        hyper.Tag = kci;
                        hyper.DataContext = item.original_knowledge_subject.ToString();
                    }
                    hyper.Click += KcLink_Click;
                    paragraph.Inlines.Add(hyper);

                    // A line break is placed only between entries, so the paragraph does not end
                    // with an empty line.
                    if (!item.Equals(lastItem))
                    {
                        paragraph.Inlines.Add(Environment.NewLine);
                    }
                    index++;
                }
                // Clearing before adding replaces any earlier content, so calling Initial again
                // does not stack lists.
                BlockCollection blocks = rtb.Document.Blocks;
                blocks.Clear();
                blocks.Add(paragraph);
            }
            else
            {
                this.OpeningAdvancedQuery.Visibility = Visibility.Collapsed;
                this.isShowMore = false;
                this.borMore.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Lists only entries whose original_knowledge_subject is non-empty and numbers them from 1
        /// without gaps. After them comes a fixed "0" entry with the NoAnswer text. Whether the
        /// panel is shown at all depends on ChatFileRobotUtils.knowledgeListHasTitle.
        /// </summary>
        public void Initial(ChatFileReponse cfContent)
        {
            if (ChatFileRobotUtils.knowledgeListHasTitle(cfContent.knowledgeList))
            {
                this.isShowMore = true;
                this.imgOpen.Visibility = Visibility.Collapsed;
                this.imgClose.Visibility = Visibility.Visible;
                this.borMore.Visibility = Visibility.Visible;
                RichTextBox rtb = this.msgText;
                Paragraph paragraph = new Paragraph() { LineHeight = 25, LineStackingStrategy = LineStackingStrategy.BlockLineHeight };
                paragraph.Margin = new Thickness(0);
                var index = 1;
                foreach (var item in cfContent.knowledgeList)
                {
                    // Skipped entries do not use up a number. For subjects "A", "", "B" the list
                    // reads 1: A, 2: B, then 0: NoAnswer.
                    if (item.original_knowledge_subject != null && !string.IsNullOrEmpty(item.original_knowledge_subject))
                    {
                        paragraph.Inlines.Add(new Run(this.TryFindResource("Entered2") as string) { Foreground = new SolidColorBrush(Colors.Black) });
                        paragraph.Inlines.Add(new Run(index.ToString()) { Foreground = new SolidColorBrush(Colors.Black) });
                        paragraph.Inlines.Add(new Run("：") { Foreground = new SolidColorBrush(Colors.Black) });
                        Hyperlink hyper = new Hyperlink();
                        hyper.IsEnabled = true;
                        KnowledgeInfo kci = new KnowledgeInfo();
                        kci.original_knowledge_subject = item.original_knowledge_subject;
                        kci.query_content = cfContent.query_content;
                        kci.knowledge_type = item.knowledge_type;
                        kci.knowledge_no = item.knowledge_no;
                        hyper.Inlines.Add(item.original_knowledge_subject.ToString());
                        hyper.Tag = kci;
                        hyper.DataContext = item.original_knowledge_subject.ToString();
                        hyper.Click += KcLink_Click;
                        paragraph.Inlines.Add(hyper);
                        paragraph.Inlines.Add(Environment.NewLine);
                        index++;
                    }
                }
                // index above 1 means at least one link was added, so the trailing "0" entry
                // appears only below real entries.
                if (index > 1)
                {
                    // The prefix text and the "0：" label are joined into a single Run here, unlike
                    // the separate Runs used for numbered items.
                    paragraph.Inlines.Add(new Run((this.TryFindResource("Entered2") as string) + "0：") { Foreground = new SolidColorBrush(Colors.Black) });

                    Hyperlink hyper = new Hyperlink();
                    hyper.IsEnabled = true;
                    KnowledgeInfo kci = new KnowledgeInfo();
                    // An empty query is replaced by the NoAnswer resource text, so the click
                    // handler always receives some query text. response_content carries the
                    // Feedback resource text.
                    kci.query_content = string.IsNullOrEmpty(cfContent.query_content) == false ? cfContent.query_content : this.TryFindResource("NoAnswer") as string;
                    kci.response_content = this.TryFindResource("Feedback") as string;
                    hyper.Inlines.Add(this.TryFindResource("NoAnswer") as string);
                    hyper.Tag = kci;
                    hyper.DataContext = this.TryFindResource("NoAnswer") as string;
                    hyper.Click += KcLink_Click;
                    paragraph.Inlines.Add(hyper);
                }
                BlockCollection blocks = rtb.Document.Blocks;
                blocks.Clear();
                blocks.Add(paragraph);
            }
            else
            {
                this.OpeningAdvancedQuery.Visibility = Visibility.Collapsed;
                this.isShowMore = false;
                this.borMore.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Works like the ChatFileReponse overload but reads aiKbList, whose items use title,
        /// category and a numeric id. Titles that are only whitespace are also skipped, because
        /// IsNullOrWhiteSpace is used.
        /// </summary>
        public void InitialIndepthAi_TW(IndepthAiInfo indepthAiInfo)
        {
            if (IndepthAiRobotUtils.knowledgeListHasTitle(indepthAiInfo.aiKbList))
            {
                this.isShowMore = true;
                this.imgOpen.Visibility = Visibility.Collapsed;
                this.imgClose.Visibility = Visibility.Visible;
                this.borMore.Visibility = Visibility.Visible;
                RichTextBox rtb = this.msgText;
                Paragraph paragraph = new Paragraph() { LineHeight = 25, LineStackingStrategy = LineStackingStrategy.BlockLineHeight };
                paragraph.Margin = new Thickness(0);
                var index = 1;
                foreach (var item in indepthAiInfo.aiKbList)
                {
                    if (item.title != null && !string.IsNullOrWhiteSpace(item.title))
                    {
                        paragraph.Inlines.Add(new Run(this.TryFindResource("Entered2") as string) { Foreground = new SolidColorBrush(Colors.Black) });
                        paragraph.Inlines.Add(new Run(index.ToString()) { Foreground = new SolidColorBrush(Colors.Black) });
                        paragraph.Inlines.Add(new Run("：") { Foreground = new SolidColorBrush(Colors.Black) });
                        Hyperlink hyper = new Hyperlink();
                        hyper.IsEnabled = true;
                        KnowledgeInfo kci = new KnowledgeInfo();
                        kci.original_knowledge_subject = item.title;
                        kci.query_content = indepthAiInfo.query_content;
                        kci.knowledge_type = item.category;
                        // id is turned into a string to fill the text-typed knowledge_no field.
                        kci.knowledge_no = item.id.ToString();
                        hyper.Inlines.Add(item.title.ToString());
                        hyper.Tag = kci;
                        hyper.DataContext = item.title.ToString();
                        hyper.Click += KcLink_Click;
                        paragraph.Inlines.Add(hyper);
                        paragraph.Inlines.Add(Environment.NewLine);
                        index++;
                    }
                }
                if (index > 1)
                {
                    paragraph.Inlines.Add(new Run((this.TryFindResource("Entered2") as string) + "0：") { Foreground = new SolidColorBrush(Colors.Black) });

                    Hyperlink hyper = new Hyperlink();
                    hyper.IsEnabled = true;
                    KnowledgeInfo kci = new KnowledgeInfo();
                    kci.query_content = string.IsNullOrEmpty(indepthAiInfo.query_content) == false ? indepthAiInfo.query_content : this.TryFindResource("NoAnswer") as string;
                    kci.response_content = this.TryFindResource("Feedback") as string;
                    hyper.Inlines.Add(this.TryFindResource("NoAnswer") as string);
                    hyper.Tag = kci;
                    hyper.DataContext = this.TryFindResource("NoAnswer") as string;
                    hyper.Click += KcLink_Click;
                    paragraph.Inlines.Add(hyper);
                }
                BlockCollection blocks = rtb.Document.Blocks;
                blocks.Clear();
                blocks.Add(paragraph);
            }
            else
            {
                this.OpeningAdvancedQuery.Visibility = Visibility.Collapsed;
                this.isShowMore = false;
                this.borMore.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Shows a reference-only panel with no links: the toggle is hidden, row0 is collapsed to
        /// zero height, the text block shows the Reference2 resource and msgText is emptied.
        /// </summary>
        public void InitialIndepthAi_CN()
        {
            this.OpeningAdvancedQuery.Visibility = Visibility.Collapsed;
            this.row0.Height = new GridLength(0);
            this.isShowMore = true;
            this.borMore.Visibility = Visibility.Visible;
            this.txbContent.Text = this.TryFindResource("Reference2") as string;
            this.msgText.Document.Blocks.Clear();
        }

        /// <summary>
        /// Raised for every knowledge link built by the Initial methods, with the clicked Hyperlink
        /// as sender.
        /// </summary>
        public event EventHandler KcLinkClick;

        /// <summary>
        /// Passes the Hyperlink on as sender so subscribers can read its Tag and DataContext. The
        /// routed arguments are replaced with EventArgs.Empty.
        /// </summary>
        private void KcLink_Click(object sender, RoutedEventArgs e)
        {
            if (KcLinkClick != null)
            {
                KcLinkClick(sender, EventArgs.Empty);
            }
        }

        private void OpeningAdvancedQuery_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Flipping the flag first and then branching on it gives a simple toggle: imgClose
            // shows while the panel is expanded and imgOpen shows while it is collapsed.
            this.isShowMore = !this.isShowMore;
            if (this.isShowMore)
            {
                this.borMore.Visibility = Visibility.Visible;
                this.imgOpen.Visibility = Visibility.Collapsed;
                this.imgClose.Visibility = Visibility.Visible;
            }
            else
            {
                this.borMore.Visibility = Visibility.Collapsed;
                this.imgOpen.Visibility = Visibility.Visible;
                this.imgClose.Visibility = Visibility.Collapsed;
            }
        }
        private Brush _contentBrush = new SolidColorBrush(Color.FromRgb(51, 51, 51));
        private Brush _titleBrush = new SolidColorBrush(Color.FromRgb(219, 78, 9));
        private void msgText_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// When the laid-out width changes, the new width is written back to Width, which pins the
        /// control at that explicit width.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Size s = e.NewSize;
            if (e.WidthChanged)
            {
                double width = s.Width;
                this.Width = width;
            }
        }
        /// <summary>
        /// Called by the host on window resize. It sets the control width and keeps msgText 16
        /// narrower.
        /// </summary>
        public void WindowsSizeChanged(double newWidth)
        {
            this.Width = newWidth;

            // Widths of 16 or less give 0, so MaxWidth is never negative. For example, a width of
            // 300 gives a MaxWidth of 284.
            this.msgText.MaxWidth = newWidth > 16 ? newWidth - 16 : 0;
        }

        /// <summary>
        /// Appends a "Q" entry without clearing, so when called after an Initial method it lands
        /// below the existing list. A later Initial call that fills the list clears it again. The
        /// link's text, Tag and DataContext are all the ClickChatStaffService resource string.
        /// </summary>
        public void showChatServiceInfo()
        {
            RichTextBox rtb = this.msgText;
            Paragraph paragraph = new Paragraph() { LineHeight = 25, LineStackingStrategy = LineStackingStrategy.BlockLineHeight };
            paragraph.Margin = new Thickness(0);
            paragraph.Inlines.Add(new Run(this.TryFindResource("Entered2") as string) { Foreground = new SolidColorBrush(Colors.Black) });
            paragraph.Inlines.Add(new Run("Q") { Foreground = new SolidColorBrush(Colors.Black) });
            paragraph.Inlines.Add(new Run("：") { Foreground = new SolidColorBrush(Colors.Black) });
            Hyperlink hyper = new Hyperlink();
            hyper.IsEnabled = true;
            hyper.Inlines.Add(this.TryFindResource("ClickChatStaffService") as string);
            hyper.Tag = this.TryFindResource("ClickChatStaffService") as string;
            hyper.DataContext = this.TryFindResource("ClickChatStaffService") as string;
            hyper.Click += KcLinkChatService_Click;
            paragraph.Inlines.Add(hyper);
            rtb.Document.Blocks.Add(paragraph);
        }

        /// <summary>
        /// Separate from KcLinkClick, so the host can tell a staff-service request apart from a
        /// knowledge link.
        /// </summary>
        public event EventHandler KcLinkChatServiceClick;
        /// <summary>
        /// Forwards the click with the Hyperlink as sender and EventArgs.Empty. Nothing is raised
        /// when there are no subscribers.
        /// </summary>
        private void KcLinkChatService_Click(object sender, RoutedEventArgs e)
        {
            if (KcLinkChatServiceClick != null)
            {
                KcLinkChatServiceClick(sender, EventArgs.Empty);
            }
        }
    }
}
