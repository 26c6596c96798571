/*
 * Shows message text as a flow document in which each URL matched by the regex becomes a clickable
 * hyperlink, while the text between matches goes into dark grey runs. On Loaded it splits the
 * content at the matches, replaces the document's blocks with a single paragraph and sizes the
 * text box. The width is the measured text width plus 20, limited to the parent's width minus 100
 * when the text is wider than the parent. Width changes on the parent repeat the sizing. Measuring
 * builds a FormattedText from the document and copies each run's formatting by character offset.
 * HasLink lets callers check content before creating the control.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using LANTAVO.Common;


namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// LinkMessageControl.xaml 的交互逻辑
    /// </summary>
    public partial class LinkMessageControl : UserControl
    {
        /// <summary>
        /// If this is null or empty, Loaded leaves the document as it is.
        /// </summary>
        private String _content;
        private const string LINKREGEXSTRING = @"(http|ftp|https)://([\w+?\.\w+])+([a-zA-Z0-9\u4E00-\u9FA5\~\!\@\#\$\%\^\&\*\(\)_\-\=\+\\\/\?\.\:\;\'\,]*)?";
        /// <summary>
        /// Built on first access and then shared by all instances.
        /// </summary>
        private static Regex _linkRegex;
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
        /// RGB 51,51,51, used for non-link text only; hyperlinks keep their default styling.
        /// </summary>
        private Brush _contentBrush = new SolidColorBrush(Color.FromRgb(51, 51, 51));

        private UserControl _parentUserControl;

        private LinkMessageControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The parent is optional. When it is null there is no resize subscription and no width
        /// cap.
        /// </summary>
        public LinkMessageControl(String content, UserControl parentUserControl)
            : this()
        {
            _content = content;
            _parentUserControl = parentUserControl;
            if (parentUserControl != null)
            {
                parentUserControl.SizeChanged += ParentUserControl_SizeChanged;
            }

            this.Loaded += LinkMessageControl_Loaded;
        }

        /// <summary>
        /// Only width changes matter, because the sizing depends on width alone.
        /// </summary>
        private void ParentUserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SizeChangedEventArgs ae = e;
            Size newSize = ae.NewSize;

            if (ae.WidthChanged)
            {
                CalculationContentWidth();
            }
        }


        private void LinkMessageControl_Loaded(object sender, RoutedEventArgs e)
        {
            Match[] links;
            if (!this.AnalysisLink(out links))
            {
                return;
            }
            String text = _content;
            Paragraph paragraphInstance = new Paragraph();
            paragraphInstance.Margin = new Thickness(0);
            int lastIndex = 0;
            int tempIndex = -1;
            int tempLength = -1;
            int textLength = text.Length;
            foreach (Match match in links)
            {
                tempIndex = match.Index;
                tempLength = match.Length;
                // When two matches are adjacent, no run is inserted between them.
                if (tempIndex > lastIndex)
                {
                    paragraphInstance.Inlines.Add(new Run(text.Substring(lastIndex, tempIndex - lastIndex)){Foreground = _contentBrush});
                    lastIndex = tempIndex;
                }
                Hyperlink linkInstance = new Hyperlink();
                linkInstance.IsEnabled = true;
                linkInstance.Inlines.Add(text.Substring(tempIndex, tempLength));
                // The Tag keeps the matched URL text, which the click handler opens.
                linkInstance.Tag = match.Value;
                linkInstance.Click += Hyperlink_Click;
                paragraphInstance.Inlines.Add(linkInstance);
                lastIndex += tempLength;
            }
            if (textLength > lastIndex)
            {
                paragraphInstance.Inlines.Add(new Run(text.Substring(lastIndex)) {Foreground = _contentBrush});
                lastIndex = textLength;
            }
            var blocks = this.msgTextContent.Document.Blocks;
            // Clearing first means the built paragraph replaces whatever the document held before.
            blocks.Clear();
            blocks.Add(paragraphInstance);

            CalculationContentWidth();
        }

        private void CalculationContentWidth()
        {
            // Example: a measured width of 180 gives 200. A parent 150 wide caps this at 50, and a
            // parent 80 wide gives -20, which is clamped to 0.
            double contentWidth = GetFormattedText(this.msgTextContent.Document).WidthIncludingTrailingWhitespace + 20;

            if (_parentUserControl != null)
            {
                double parentWidth = _parentUserControl.ActualWidth;
                if(contentWidth > parentWidth)
                {
                    double twoMesasgeMargin = 100;
                    double maxwidth = parentWidth - twoMesasgeMargin;
                    this.msgTextContent.Width = maxwidth > 0 ? maxwidth : 0;
                    return;
                }
            }
            this.msgTextContent.Width = contentWidth > 0 ? contentWidth : 0;
        }

        /// <summary>
        /// Process.Start opens the URL through the shell. The finally block marks the event handled
        /// on every early return and also when Process.Start throws, although the exception still
        /// propagates.
        /// </summary>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Hyperlink hyperlink = sender as Hyperlink;
                if (hyperlink == null)
                {
                    return;
                }
                object tag = hyperlink.Tag;
                if (tag == null)
                {
                    return;
                }
                string url = tag.ToString();
                if (string.IsNullOrWhiteSpace(url))
                {
                    return;
                }
                Process.Start(url);
            }
            finally
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Null or whitespace content returns false, and any regex exception is swallowed and also
        /// treated as no link.
        /// </summary>
        internal static bool HasLink(string content)
        {
            if (string.IsNullOrWhiteSpace(content))
            {
                return false;
            }
            try
            {
                Match match = LinkRegex.Match(content);
                if (match.Success)
                {
                    return true;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Returns false for empty content, for no matches or for an exception, which is logged.
        /// links is non-null only when the method returns true.
        /// </summary>
        private bool AnalysisLink(out Match[] links)
        {
            string text = _content;
            links = null;
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            try
            {
                var matchCollection = LinkRegex.Matches(text);
                int matchCount = 0;
                matchCount = matchCollection.Count;
                if (matchCount == 0)
                {
                    return false;
                }
                links = new Match[matchCount];
                matchCollection.CopyTo(links, 0);
                return true;
            }
            catch (Exception ex)
            {
                string messageError = TryFindResource("WindowBase_Activated_ERROR") as string;
                LogHelper.ExceptionLog("LinkMessageControl", messageError, ex);
            }
            return false;
        }

        private void msgTextContent_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// Walks the content positions forward and yields a Run or Paragraph at its closing
        /// position, so elements come in document order with each paragraph after its runs.
        /// Hyperlinks are not yielded, but the Run created for their added string is.
        /// </summary>
        IEnumerable<TextElement> GetRunsAndParagraphs(FlowDocument doc)
        {
            for (var pointer = doc.ContentStart; pointer != null && pointer.CompareTo(doc.ContentEnd) <= 0; pointer = pointer.GetNextContextPosition(LogicalDirection.Forward))
            {
                if (pointer.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.ElementEnd)
                {
                    if (pointer.Parent is Run) yield return ((Run)pointer.Parent);
                    else if (pointer.Parent is Paragraph) yield return ((Paragraph)pointer.Parent);
                }
            }
        }

        /// <summary>
        /// Return a FormattedText that can be used to measure the size of a FlowDocument.
        /// http://stackoverflow.com/questions/1915154/measure-height-of-a-flowdocument
        /// </summary>
        /// <param name="doc">Document from which to find formatting info</param>
        /// <returns>FormattedText instance whose formatting matches the given document</returns>
        public FormattedText GetFormattedText(FlowDocument doc)
        {
            // The base formatting comes from the document's font settings; the loop below
            // overrides it per run.
            if (doc == null) throw new ArgumentNullException("doc");
            var result = new FormattedText(
                GetText(doc),
                System.Globalization.CultureInfo.CurrentCulture,
                doc.FlowDirection,
                new Typeface(doc.FontFamily, doc.FontStyle, doc.FontWeight, doc.FontStretch),
                doc.FontSize,
                doc.Foreground
            );

            // offset stays in step with GetText because both walk the same sequence: each run adds
            // its length and each paragraph end adds the newline length.
            int offset = 0;
            foreach (var run in GetRunsAndParagraphs(doc))
            {
                if (run is Run)
                {
                    var length = ((Run)run).Text.Length;
                    result.SetFontFamily(((Run)run).FontFamily, offset, length);
                    result.SetFontStyle(((Run)run).FontStyle, offset, length);
                    result.SetFontWeight(((Run)run).FontWeight, offset, length);
                    result.SetFontSize(((Run)run).FontSize, offset, length);
                    result.SetForegroundBrush(((Run)run).Foreground, offset, length);
                    result.SetFontStretch(((Run)run).FontStretch, offset, length);
                    result.SetTextDecorations(((Run)run).TextDecorations, offset, length);
                    offset += length;
                }
                else offset += Environment.NewLine.Length;
            }
            return result;
        }

        /// <summary>
        /// Example: one paragraph holding runs "ab" and "cd" gives "abcd" followed by
        /// Environment.NewLine.
        /// </summary>
        private string GetText(FlowDocument doc)
        {
            var result = new StringBuilder();
            foreach (var run in GetRunsAndParagraphs(doc))
            {
                result.Append(run is Run ? ((Run)run).Text : Environment.NewLine);
            }
            return result.ToString();
        }

    }
}
