/*
 * Builds an input box from a WPF RichTextBox, with a grey watermark text laid over it in the same
 * grid cell. Text, faces and pictures go in through InsertText and InsertImage. They come out
 * through GetText, which walks the paragraphs and turns faces into markers, and through
 * GetRtbImages, which collects the other pictures. Every text change checks again whether the
 * watermark should show. The paste command is caught before the box runs it, so the owner can
 * handle it through PasteClick. ClearText and the constructor both leave exactly one empty
 * paragraph, so the caret always has a place to go.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// The chat input box: a rich text box with a watermark that holds text, faces and pictures.
    /// GetText returns the text with each face as "[br]&lt;img&gt;:name[br]" (the form the message
    /// bubbles parse); GetRtbImages returns the pictures, whose Tag is their file path.
    /// </summary>
    public class ChatRichTextBox : UserControl
    {
        /// <summary>
        /// Marker at which GetText cuts a face's Location: everything after its last occurrence
        /// becomes the face name.
        /// </summary>
        private const string FACE_FOLDER = "/sysface/";

        private readonly TextBlock _watermark;

        private bool _pasting;

        public ChatRichTextBox()
        {
            RichTextBox = new RichTextBox
            {
                AcceptsReturn = false,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                BorderThickness = new Thickness(0)
            };
            // Resets the document to a single empty paragraph, so the caret and InsertImage have a
            // paragraph to work in from the start.
            RichTextBox.Document.Blocks.Clear();
            RichTextBox.Document.Blocks.Add(new Paragraph());
            // The watermark is not hit-testable, so clicks on it fall through to the box beneath
            // it in the grid.
            _watermark = new TextBlock
            {
                Foreground = Brushes.Gray,
                IsHitTestVisible = false,
                Margin = new Thickness(6, 2, 0, 0),
                TextWrapping = TextWrapping.Wrap
            };
            RichTextBox.TextChanged += (s, e) => UpdateWatermark();
            // A preview handler runs before the box's own command handling, which lets
            // OnPreviewExecuted take over Paste.
            CommandManager.AddPreviewExecutedHandler(RichTextBox, OnPreviewExecuted);
            var grid = new Grid();
            grid.Children.Add(RichTextBox);
            grid.Children.Add(_watermark);
            Content = grid;
        }

        /// <summary>
        /// Raised instead of the box's own paste, so the chat control can paste pictures and files.
        /// </summary>
        public event EventHandler<RoutedEventArgs> PasteClick;

        public RichTextBox RichTextBox { get; private set; }

        public string WatermarkText
        {
            get { return _watermark.Text; }
            set
            {
                _watermark.Text = value;
                UpdateWatermark();
            }
        }

        public void InsertText(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            TextPointer caret = RichTextBox.CaretPosition;
            caret.InsertTextInRun(text);
            // Moves the caret past the inserted text; if that offset lands outside the document,
            // the caret goes to the end instead.
            RichTextBox.CaretPosition = caret.GetPositionAtOffset(text.Length, LogicalDirection.Forward) ?? RichTextBox.Document.ContentEnd;
            RichTextBox.Focus();
        }

        /// <summary>
        /// Inserts the picture at the caret, 60 px high (smaller pictures at their size).
        /// </summary>
        public void InsertImage(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return;
            }
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            // OnLoad reads the whole picture at EndInit, so the file is not kept open after
            // loading.
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.UriSource = new Uri(path, UriKind.Absolute);
            bitmap.EndInit();
            // Location stays unset, so GetText writes no marker for this picture and GetRtbImages
            // returns it; callers find the file through the path in Tag.
            var image = new ImageExpender
            {
                Source = bitmap,
                Tag = path,
                ImageType = "Image",
                Stretch = Stretch.Uniform,
                Height = Math.Min(60, bitmap.Height)
            };
            // Constructing the container with a text position inserts it there; no further Add
            // call is needed.
            new InlineUIContainer(image, RichTextBox.CaretPosition);
            RichTextBox.Focus();
        }

        /// <summary>
        /// Joins paragraphs with Environment.NewLine and skips other block types. A paragraph "Hi"
        /// followed by a face whose Location ends in "/sysface/smile.gif" yields
        /// "Hi[br]&lt;img&gt;:smile.gif[br]".
        /// </summary>
        public string GetText()
        {
            var sb = new StringBuilder();
            bool first = true;
            foreach (Block block in RichTextBox.Document.Blocks)
            {
                Paragraph paragraph = block as Paragraph;
                if (paragraph == null)
                {
                    continue;
                }
                if (!first)
                {
                    sb.Append(Environment.NewLine);
                }
                first = false;
                foreach (Inline inline in paragraph.Inlines)
                {
                    AppendInline(sb, inline);
                }
            }
            return sb.ToString();
        }

        private static void AppendInline(StringBuilder sb, Inline inline)
        {
            if (inline is Run)
            {
                sb.Append(((Run)inline).Text);
            }
            else if (inline is LineBreak)
            {
                sb.Append(Environment.NewLine);
            }
            else if (inline is Span)
            {
                foreach (Inline child in ((Span)inline).Inlines)
                {
                    AppendInline(sb, child);
                }
            }
            else if (inline is InlineUIContainer)
            {
                ImageExpender face = ((InlineUIContainer)inline).Child as ImageExpender;
                // Only faces produce text: a container whose child is not an ImageExpender, or
                // whose ImageExpender has no Location, adds nothing.
                if (face != null && !string.IsNullOrEmpty(face.Location))
                {
                    string location = face.Location;
                    int index = location.LastIndexOf(FACE_FOLDER, StringComparison.OrdinalIgnoreCase);
                    sb.Append("[br]<img>:");
                    // The folder search ignores case; a Location without the folder is written in
                    // full.
                    sb.Append(index >= 0 ? location.Substring(index + FACE_FOLDER.Length) : location);
                    sb.Append("[br]");
                }
            }
        }

        /// <summary>
        /// Looks only at containers placed directly in a paragraph. Faces, recognised by their
        /// Location, are left out, and any other Image is returned.
        /// </summary>
        public List<Image> GetRtbImages()
        {
            var images = new List<Image>();
            foreach (Block block in RichTextBox.Document.Blocks)
            {
                Paragraph paragraph = block as Paragraph;
                if (paragraph == null)
                {
                    continue;
                }
                foreach (Inline inline in paragraph.Inlines)
                {
                    InlineUIContainer container = inline as InlineUIContainer;
                    Image image = container == null ? null : container.Child as Image;
                    ImageExpender expender = image as ImageExpender;
                    if (image != null && (expender == null || string.IsNullOrEmpty(expender.Location)))
                    {
                        images.Add(image);
                    }
                }
            }
            return images;
        }

        public void ClearText()
        {
            // Leaves one empty paragraph, as the constructor does, so later inserts have a place
            // to go.
            RichTextBox.Document.Blocks.Clear();
            RichTextBox.Document.Blocks.Add(new Paragraph());
        }

        private void UpdateWatermark()
        {
            var range = new TextRange(RichTextBox.Document.ContentStart, RichTextBox.Document.ContentEnd);
            // The box counts as empty only when its text is blank and it holds no pictures; the
            // watermark then shows if it has any text to show.
            bool empty = string.IsNullOrWhiteSpace(range.Text) && GetRtbImages().Count == 0;
            _watermark.Visibility = empty && !string.IsNullOrEmpty(_watermark.Text) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OnPreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The handler's own RichTextBox.Paste() for plain text comes back here: let it through.
            if (e.Command == ApplicationCommands.Paste && PasteClick != null && !_pasting)
            {
                // Marking the command handled stops the box's own paste. The finally block clears
                // the flag even if the handler throws, so later pastes are still caught.
                e.Handled = true;
                _pasting = true;
                try
                {
                    PasteClick(this, e);
                }
                finally
                {
                    _pasting = false;
                }
            }
        }
    }
}
