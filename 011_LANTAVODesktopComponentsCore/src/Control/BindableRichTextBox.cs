/*
 * RichTextBox that exposes its document as a bindable dependency property and can widen or narrow
 * itself to fit its text. When Document changes, the callback copies the new document into the
 * base RichTextBox, resets Width to automatic and, if SizeByContent is 1, measures the text.
 * Measuring walks the document once to build a plain string with one newline per paragraph or line
 * break. It then walks the document again to apply each run's font settings to the matching
 * character ranges of a FormattedText, whose width becomes the control's width.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Documents;
using System.Text;
using System.Windows.Media;
using System.Collections;
using System.Collections.Generic;

namespace LANTAVO.Desktop.Components.Core.Control
{
    /// <summary>
    /// 可动态设定RichTextBox之Sizebycontent 
    /// </summary>
    public class BindableRichTextBox : RichTextBox
    {   
        /// <summary>
        /// 可绑定的RichTextBox文档
        /// </summary>
        public static readonly DependencyProperty DocumentProperty =
            DependencyProperty.Register("Document",
                typeof(FlowDocument), typeof(BindableRichTextBox),
                new FrameworkPropertyMetadata(null, OnDocumentChanged));

        /// <summary>
        /// 调整RichTextBox的宽度
        /// </summary>
        public static readonly DependencyProperty SizeByContentProperty =
            DependencyProperty.Register("SizeByContent",
                typeof(int), typeof(BindableRichTextBox), new PropertyMetadata(1));

        /// <summary>
        /// Hides the base Document property; bindings target this dependency property, and the
        /// change callback passes each value on to the base one.
        /// </summary>
        public FlowDocument Document
        {
            get
            {
                return (FlowDocument)GetValue(DocumentProperty);
            }
            set
            {
                SetValue(DocumentProperty, value);
            }
        }

        /// <summary>
        /// Only the value 1 turns on sizing, and it is read only when Document changes, so changing
        /// it alone does not resize the control.
        /// </summary>
        public int SizeByContent
        {
            get
            {
                return (int)GetValue(SizeByContentProperty);
            }
            set
            {
                SetValue(SizeByContentProperty, value);
            }
        }

        private static void OnDocumentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RichTextBox rtb = (RichTextBox)d;
            // Assigning through the RichTextBox-typed variable sets the base document, not this
            // class's property, so the callback does not run again. A null value is replaced with
            // an empty document.
            rtb.Document = (FlowDocument)e.NewValue ?? new FlowDocument();
            // NaN means automatic width, so an earlier fitted width does not remain when sizing is
            // off.
            rtb.Width = Double.NaN;
            { 
                if (rtb is BindableRichTextBox && (rtb as BindableRichTextBox).SizeByContent == 1)
                {
                    AdjustSizeByContent(rtb);
                }
            }
        }

        public static void AdjustSizeByContent(RichTextBox rtb)
        {
            FormattedText formattedText = GetFormattedText(rtb.Document);
            int controlMargin = 20; // arbitrary. works for this TypeFace, but should probably check the TypeFace values to come up with a number here
            // Clamps the measured width plus a fixed margin of 20 between MinWidth and MaxWidth;
            // for example, text 180 wide with MinWidth 0 and MaxWidth 150 gives min(150, max(0,
            // 200)) = 150.
            rtb.Width = Math.Min(rtb.MaxWidth, Math.Max(rtb.MinWidth, formattedText.WidthIncludingTrailingWhitespace + controlMargin));
        }

        private static FormattedText GetFormattedText(FlowDocument doc)
        {
            FormattedText formattedText = new FormattedText(
                            GetText(doc),
                            System.Globalization.CultureInfo.CurrentCulture,
                            doc.FlowDirection,
                            new Typeface(doc.FontFamily, doc.FontStyle, doc.FontWeight, doc.FontStretch),                             
                            doc.FontSize,
                            doc.Foreground);

            // measure individual runs/paragraphs
            int currPos = 0;
            // currPos must follow the same order and lengths as GetText, which uses the same walk.
            // For two paragraphs holding runs "ab" and "cd" the text is "ab", newline, "cd",
            // newline, so with a two-character newline "cd" is formatted at offset 4 for length 2.
            foreach (TextElement te in GetRunsAndParagraphs(doc))
            {
                Run run = te as Run;
                if (run != null)
                {
                    int currLen = run.Text.Length;
                    formattedText.SetFontFamily(run.FontFamily, currPos, currLen);
                    formattedText.SetFontSize(run.FontSize, currPos, currLen);
                    formattedText.SetFontStretch(run.FontStretch, currPos, currLen);
                    formattedText.SetFontStyle(run.FontStyle, currPos, currLen);
                    formattedText.SetFontWeight(run.FontWeight, currPos, currLen);
                    formattedText.SetForegroundBrush(run.Foreground, currPos, currLen);
                    formattedText.SetTextDecorations(run.TextDecorations, currPos, currLen);

                    currPos += currLen;
                }
                else
                {
                    currPos += Environment.NewLine.Length;
                }
            }

            return formattedText;
        }

        private static IEnumerable<TextElement> GetRunsAndParagraphs(FlowDocument doc)
        {
            TextPointer navigator = doc.ContentStart;
            // Visits each context position from the start to the end of the content;
            // GetNextContextPosition returns null past the last one, which ends the loop.
            while (navigator != null && navigator.CompareTo(doc.ContentEnd) <= 0)
            {
                // Elements are reported where they end, so a run comes before the paragraph that
                // holds it and each element appears once. Other element types, such as spans, are
                // passed over.
                if (navigator.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.ElementEnd)
                {
                    Run run = navigator.Parent as Run;
                    if (run != null)
                    {
                        yield return run;
                    }
                    else
                    {
                        Paragraph paragraph = navigator.Parent as Paragraph;
                        if (paragraph != null)
                        {
                            yield return paragraph;
                        }
                        else
                        {
                            LineBreak br = navigator.Parent as LineBreak;
                            if (br != null)
                            {
                                yield return br;
                            }
                        }
                    }
                }
                navigator = navigator.GetNextContextPosition(LogicalDirection.Forward);
            }
            navigator = null;
            yield break;
        }

        private static string GetText(FlowDocument doc)
        {
            StringBuilder sb = new StringBuilder();

            foreach (TextElement te in GetRunsAndParagraphs(doc))
            {
                Run run = te as Run;
                // Paragraphs and line breaks each become one newline, matching the offset steps in
                // GetFormattedText.
                sb.Append(run == null ? Environment.NewLine : run.Text);
            }

            return sb.ToString();
        }
    }
}
