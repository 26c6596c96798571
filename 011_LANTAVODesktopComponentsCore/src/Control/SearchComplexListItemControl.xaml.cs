/*
 * Shows one search result: a title and body text with keyword matches painted red, category icons,
 * and, for category "3", a clickable preview image read from disk. Setting KeyWords splits it on
 * "||" into a length-sorted array. The Title and Context setters and the Loaded handler use that
 * array to rebuild the text blocks' inlines, and show the raw strings when there are no keywords.
 * The Loaded handler renders again and sets visibility from KnowledgeBaseCategory, so values set
 * before loading still take effect. Clicks on the text or the preview are passed on through two
 * events that carry this control as sender.
 */
using LANTAVO.Common;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LANTAVO.Desktop.Components.Core.Control
{
    /// <summary>
    /// SearchComplexListItemControl.xaml 的交互逻辑
    /// </summary>
    public partial class SearchComplexListItemControl : UserControl
    {
        /// <summary>
        /// Keywords sorted longest first; null until KeyWords is set, but only read when KeyWords
        /// is not blank, which means it was set.
        /// </summary>
        private string[] _keyWordsArr;

        private string _keyWords;
        public string KeyWords
        {
            get
            {
                return _keyWords;
            }
            set
            {
                _keyWords = value;

                // Empty pieces are dropped, so "a||||b" gives ["a","b"]; a string of only
                // separators gives an empty array, and HighlighterKeyWords then leaves the text
                // block unchanged.
                string[] kws = (_keyWords ?? string.Empty).Split(new[] { "||" }, StringSplitOptions.RemoveEmptyEntries);

                // Longest first because the pattern tries alternatives in this order: "a||ab"
                // sorts to ["ab","a"], so in "abc" the whole "ab" is highlighted, not just "a".
                Array.Sort(kws, (x, y) => y.Length.CompareTo(x.Length));

                _keyWordsArr = kws;
            }
        }
        private string _title;
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
                // KeyWords should be set before Title and Context, because this check and the
                // highlighting use the keyword state at the time of the call; the Loaded handler
                // renders again either way.
                if (string.IsNullOrWhiteSpace(KeyWords))
                {
                    this.txtTitle.Text = _title;
                    return;
                }

                HighlighterKeyWords(_keyWordsArr, _title, this.txtTitle);
            }
        }
        private string _context;
        public string Context
        {
            get
            {
                return _context;
            }
            set
            {
                _context = value;
                if (string.IsNullOrWhiteSpace(KeyWords))
                {
                    this.txtContext.Text = _context;
                    return;
                }

                HighlighterKeyWords(_keyWordsArr, _context, this.txtContext);
            }
        }
        private string _applicableVersion;
        public string ApplicableVersion
        {
            get
            {
                return _applicableVersion;
            }
            set
            {
                _applicableVersion = value;
            }
        }
        private long _knowledgeBaseId;
        public long KnowledgeBaseId
        {
            get
            {
                return _knowledgeBaseId;
            }
            set
            {
                _knowledgeBaseId = value;
            }
        }
        private string _knowledgeBaseCategory;
        public string KnowledgeBaseCategory
        {
            get
            {
                return _knowledgeBaseCategory;
            }
            set
            {
                _knowledgeBaseCategory = value;
            }
        }
        
        private string _md5Str;
        public string MD5Str
        {
            get
            {
                return _md5Str;
            }
            set
            {
                _md5Str = value;
            }
        }
        public string FileName
        {
            get;
            set;
        }

        private string _previewImageFile;
        public string PreviewImageFile
        {
            get
            {
                return _previewImageFile;
            }
            set
            {
                _previewImageFile = value;
            }
        }
        private string _videoFile;
        public string VideoFile
        {
            get
            {
                return _videoFile;
            }
            set
            {
                _videoFile = value;
            }
        }

        public SearchComplexListItemControl()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Only category "3" shows both the video icon and the preview grid, and only then is
            // the preview image read.
            imgQA.Visibility = _knowledgeBaseCategory == "0" ? Visibility.Visible : Visibility.Collapsed;
            imgTW.Visibility = _knowledgeBaseCategory == "1" ? Visibility.Visible : Visibility.Collapsed;
            imgVideo.Visibility = _knowledgeBaseCategory == "3" ? Visibility.Visible : Visibility.Collapsed;
            previewGrid.Visibility = _knowledgeBaseCategory == "3" ? Visibility.Visible : Visibility.Collapsed;

            if (string.IsNullOrWhiteSpace(KeyWords))
            {
                this.txtTitle.Text = _title;
                this.txtContext.Text = _context;
            }
            else
            {
                HighlighterKeyWords(_keyWordsArr, _title, this.txtTitle);
                HighlighterKeyWords(_keyWordsArr, _context, this.txtContext);
            }
            // A missing or unreadable preview file is logged under "Search" and leaves the preview
            // empty instead of failing the load.
            try {
                if (_knowledgeBaseCategory == "3" && !string.IsNullOrWhiteSpace(_previewImageFile))
                {

                    preImg.Source = ReadImageFromFile(_previewImageFile);
                }
            } catch(Exception ex)
            {
                LogHelper.ExceptionLog("Search", "read image from file error.", ex);
            }
        }

        /// <summary>
        /// Builds one case-insensitive pattern with a capturing group per keyword, splits the text
        /// on it, and adds each piece to the block's inlines, red if it matches. Example: keywords
        /// ["ab","a"] give "((?:ab)+)|((?:a)+)", and "xababy" yields "x", "abab", "y", with only
        /// "abab" red. text must not be null here, since Regex.Split rejects null.
        /// </summary>
        private void HighlighterKeyWords(string[] keyWordsArr, string text, TextBlock tb)
        {
            if (keyWordsArr.Length == 0)
            {
                return;
            }

            StringBuilder sb = new StringBuilder();

            foreach (var keyWord in keyWordsArr)
            {
                // Escape keeps characters such as "." or "+" literal; the (?:...)+ joins
                // back-to-back repeats of a keyword into one piece.
                sb.AppendFormat("((?:{0})+)|", Regex.Escape(keyWord));
            }
            Regex reg = new Regex(sb.ToString().TrimEnd('|'), RegexOptions.IgnoreCase);
            Thread.Sleep(10);
            // Because every alternative is a capturing group, the matched text stays in the result
            // array between the surrounding pieces instead of being dropped.
            string[] strs = reg.Split(text);
            tb.Inlines.Clear();
            foreach (var str in strs)
            {
                // Each piece is tested again with the same pattern to tell matched runs from the
                // text between them.
                if (reg.Match(str).Success)
                {
                    Run run = new Run(str);
                    run.Foreground = Brushes.Red;
                    tb.Inlines.Add(run);

                }
                else
                {
                    tb.Inlines.Add(str);
                }
            }
        }

        /// <summary>
        /// Copies the whole file into memory and builds the image from a MemoryStream, so the file
        /// is closed when the using block ends; FileShare.ReadWrite allows opening a file that
        /// another process still has open for writing.
        /// </summary>
        private static BitmapImage ReadImageFromFile(string filePath)
        {
            BitmapImage bmp = null;
            using (BinaryReader reader = new BinaryReader(File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                var file = new FileInfo(filePath);
                Byte[] bytes = reader.ReadBytes((int)file.Length);
                reader.Close();

                bmp = new BitmapImage();
                bmp.BeginInit();
                bmp.StreamSource = new MemoryStream(bytes);
                bmp.EndInit();
                bmp.CacheOption = BitmapCacheOption.OnLoad;
            }
            return bmp;
        }

        public event EventHandler TextMouseLeftButtonDownEvent;
        public event EventHandler VideoPlayClickedEvent;

        /// <summary>
        /// Hovering over the text underlines the title and the context together; leaving clears
        /// both.
        /// </summary>
        private void txtTitle_MouseMove(object sender, MouseEventArgs e)
        {
            txtTitle.TextDecorations = TextDecorations.Underline;
            txtContext.TextDecorations = TextDecorations.Underline;

        }

        private void txtTitle_MouseLeave(object sender, MouseEventArgs e)
        {
            txtTitle.TextDecorations = null;
            txtContext.TextDecorations = null;
        }

        /// <summary>
        /// The control itself is the sender, so handlers can read its properties such as
        /// KnowledgeBaseId or FileName.
        /// </summary>
        private void txtTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (TextMouseLeftButtonDownEvent != null)
            {
                TextMouseLeftButtonDownEvent(this, e);
            }
        }

        private void previewGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (VideoPlayClickedEvent != null)
            {
                VideoPlayClickedEvent(this, e);
            }
        }
    }
}
