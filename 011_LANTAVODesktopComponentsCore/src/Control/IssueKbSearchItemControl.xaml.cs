/*
 * Renders one knowledge-base search hit and paints each occurrence of the search keywords red
 * inside its title and content text blocks. KeyWords splits its "||"-separated input into an array
 * sorted longest first. HighlighterKeyWords turns that array into one case-insensitive regex and
 * uses it to rebuild a TextBlock's inlines. The Title and Context setters highlight as soon as
 * they are assigned, and the Loaded handler renders both again after choosing a category icon or
 * the hot-item mark. Hover handlers underline text, and a title click is forwarded as
 * TextMouseLeftButtonDownEvent.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using LANTAVO.Desktop.RestfulService;

namespace LANTAVO.Desktop.Components.Core.Control
{
    /// <summary>
    /// IssueKbSearchItemControl.xaml 的交互逻辑
    /// </summary>
    public partial class IssueKbSearchItemControl : UserControl
    {
        private const string LOG_NAME = "IssueKbSearchItemControl";

        private long _id;
        private string _title;
        private string _context;
        private string[] _keyWordsArr;
        private string _keyWords;
        private string _applicableVersion;
        private long _knowledgeBaseId;
        private string _knowledgeBaseCategory;
        private string _md5Str;
        private string _previewImageFile;
        private string _videoFile;
        private bool _isHot;

        #region 共用属性

        public string KeyWords
        {
            get
            {
                return _keyWords;
            }
            set
            {
                _keyWords = value;
                // Empty pieces, such as those left by a doubled or trailing "||", are dropped.
                // Sorting by descending length puts longer keywords first in the regex
                // alternation. For "ab||abc" the pattern tries "abc" before "ab", so "abc" in the
                // text is matched as one keyword instead of "ab" followed by a plain "c".
                var arr = _keyWords.Split(new string[] { "||" },
                    StringSplitOptions.RemoveEmptyEntries);
                Array.Sort(arr, new Comparison<string>(delegate(string x, string y)
                    {
                        return y.Length.CompareTo(x.Length);
                    }));
                _keyWordsArr = arr;
            }
        }

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
                // The plain text is written first so the block is filled even when highlighting is
                // skipped. With keywords, the inlines are then rebuilt from _keyWordsArr, which
                // reflects KeyWords only if KeyWords was assigned before this property.
                this.txtTitle.Text = _title;
                if (string.IsNullOrWhiteSpace(KeyWords))
                {
                    this.txtTitle.Text = _title;
                    return;
                }
                HighlighterKeyWords(_keyWordsArr, _title, txtTitle);
            }
        }

        public string Context
        {
            get
            {
                return _context;
            }
            set
            {
                _context = value;
                // Without keywords the content is shown as plain text; otherwise it is highlighted
                // using whatever keyword array is current at this moment.
                if (string.IsNullOrWhiteSpace(KeyWords))
                {
                    this.txtContext.Text = _context;
                    return;
                }

                HighlighterKeyWords(_keyWordsArr, _context, txtContext);
            }
        }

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

        public string FileName { get; set; }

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

        public long Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        public bool IsHot
        {
            get
            {
                return _isHot;
            }
            set
            {
                _isHot = value;
            }
        }

        #endregion

        public IssueKbSearchItemControl()
        {
            InitializeComponent();

        }

        /// <summary>
        /// Renders both texts again when the control loads, so the result reflects KeyWords even if
        /// it was assigned after Title or Context.
        /// </summary>
        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // A hot item hides all three category icons and the content panel and shows only the
            // mark. Otherwise exactly one icon is shown for category "0", "1" or "3", and no icon
            // for any other value.
            if (_isHot)
            {
                imgQA.Visibility = Visibility.Collapsed;
                imgTW.Visibility = Visibility.Collapsed;
                imgVideo.Visibility = Visibility.Collapsed;

                txtMark.Visibility = Visibility.Visible;
                spContent.Visibility = Visibility.Collapsed;
            }
            else
            {
                imgQA.Visibility = _knowledgeBaseCategory == "0" ? Visibility.Visible : Visibility.Collapsed;
                imgTW.Visibility = _knowledgeBaseCategory == "1" ? Visibility.Visible : Visibility.Collapsed;
                imgVideo.Visibility = _knowledgeBaseCategory == "3" ? Visibility.Visible : Visibility.Collapsed;
                spContent.Visibility = Visibility.Visible;
                txtMark.Visibility = Visibility.Collapsed;
            }
            // With no keywords, both texts are shown plain, each with its full text as the
            // tooltip; the highlighter sets the same tooltip itself.
            if (string.IsNullOrWhiteSpace(KeyWords))
            {
                this.txtTitle.Text = _title;
                this.txtTitle.ToolTip = _title;

                this.txtContext.Text = _context;
                this.txtContext.ToolTip = _context;
                return;
            }

            HighlighterKeyWords(_keyWordsArr, _title, txtTitle);
            HighlighterKeyWords(_keyWordsArr, _context, txtContext);
        }

        public event System.EventHandler TextMouseLeftButtonDownEvent;

        private void txtTitle_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (TextMouseLeftButtonDownEvent != null)
                TextMouseLeftButtonDownEvent(this, e);
        }

        /// <summary>
        /// The underline appears while the pointer moves over a text block and is removed when the
        /// pointer leaves it.
        /// </summary>
        private void txtTitle_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            txtTitle.TextDecorations = null;
        }

        private void txtTitle_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            txtTitle.TextDecorations = System.Windows.TextDecorations.Underline;
        }

        private void txtContext_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            txtContext.TextDecorations = null;
        }

        private void txtContext_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            txtContext.TextDecorations = System.Windows.TextDecorations.Underline;
        }

        /// <summary>
        /// Builds a pattern such as "(abc)+|(ab)+" from the escaped keywords, so characters like
        /// "." or "+" in a keyword match literally. Because each keyword sits in a capture group,
        /// Regex.Split keeps the matched keyword text in its output next to the pieces between
        /// matches. Each piece that matches the pattern becomes a red Run, and the rest are added
        /// as plain text. An empty keyword array returns at once and leaves the block untouched.
        /// </summary>
        private void HighlighterKeyWords(string[] keyWordsArr, string text, TextBlock tb)
        {
            if (keyWordsArr.Length == 0) return;
            var sb = new StringBuilder();
            foreach (var it in keyWordsArr)
            {
                sb.AppendFormat("({0})+|", Regex.Escape(it));
            }
            // TrimEnd drops the "|" left after the last keyword; an empty final alternative would
            // otherwise match at every position.
            var reg = new Regex(sb.ToString().TrimEnd(new char[] { '|' }), RegexOptions.IgnoreCase);
            Thread.Sleep(10);
            var arr = reg.Split(text);
            // Existing inlines are cleared so that repeated calls, first from a setter and then
            // from Loaded, replace the rendered text instead of appending to it.
            tb.Inlines.Clear();
            foreach (var it in arr)
            {
                if (reg.Match(it).Success)
                {
                    var run = new Run(it);
                    run.Foreground = Brushes.Red;
                    tb.Inlines.Add(run);
                }
                else
                {
                    tb.Inlines.Add(it);
                }
            }
            tb.ToolTip = text;
        }
    }
}
