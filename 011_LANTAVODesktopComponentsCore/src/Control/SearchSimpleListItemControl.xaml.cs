/*
 * Renders one search hit as a list row: a selection image, plus a shortened title in which every
 * keyword character is shown in red regardless of case. KeyWords must be set before Title, because
 * the Title setter passes on the character array that KeyWords builds, and the highlighter fails
 * on a null array. Selection images are read from resources embedded in the executing assembly.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Reflection;

namespace LANTAVO.Desktop.Components.Core.Control
{
    /// <summary>
    /// SearchSimpleListItemControl.xaml 的交互逻辑
    /// </summary>
    public partial class SearchSimpleListItemControl : System.Windows.Controls.UserControl
    {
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
                // Spaces are dropped and each remaining character becomes its own keyword, so "ab
                // c" yields "a", "b" and "c". A null value throws here.
                char[] t = _keyWords.Replace(" ",string.Empty).ToCharArray();
                int l = t.Length;
                _keyWordsArr = new string[l];
                for (int i = 0; i < t.Length; i++)
                {
                    _keyWordsArr[i] = t[i].ToString();
                }
            }
        }
        private bool _selected=false;
        public bool Selected
        {
            get
            {
                return _selected;
            }
            set
            {
                _selected = value;
                if (_selected)
                {
                    imgSelect.Source = EmbeddedResourceToBitmapImage("SCP.Desktop.Components.Core.Resources.searchselect.png");
                }
                else
                {
                    imgSelect.Source = EmbeddedResourceToBitmapImage("SCP.Desktop.Components.Core.Resources.searchuns.png");
                }
            }
        }
        private string _title="";
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
                // Line breaks become two spaces, then anything past 30 characters is cut. For
                // example, a 40-character title shows its first 30 characters followed by " ...
                // ...".
                string titleTemp = _title.ToString().Replace("\r\n", "  ");
                int maxCount = 30;
                if (titleTemp.Length > maxCount)
                {
                    titleTemp = titleTemp.Substring(0, maxCount) +" ... ...";
                }
                HighlighterKeyWords(_keyWordsArr, titleTemp, this.txtTitle);
            }
        }
        private long _knowledgeBaseId = 0;
        public long KnowledgeBaseId
        {
            get { return _knowledgeBaseId; }
            set { _knowledgeBaseId = value; }
        }

        public SearchSimpleListItemControl()
        {
            InitializeComponent();
        }

        #region 高亮显示关键字
        private void HighlighterKeyWords(string[] keyWordsArr, string text, TextBlock tb)
        {
            // With no keywords the method returns before clearing the TextBlock, so the new title
            // is never written into it.
            if (keyWordsArr.Length == 0) return;

            StringBuilder sb = new StringBuilder();
            foreach (string keyword in keyWordsArr)
            {

                // Builds an alternation such as "(a+)|(b+)", escaping each character so regex
                // metacharacters match literally.
                sb.AppendFormat("({0}+)|", Regex.Escape(keyword));
            }


            Regex r = new Regex(sb.ToString().TrimEnd('|'), RegexOptions.IgnoreCase);
            System.Threading.Thread.Sleep(10);
            // Because every alternative is a capturing group, Split keeps the matched runs as
            // their own elements. For text "cab" with keywords a and b, the matches "a" and "b"
            // come back between the unmatched pieces.
            string[] s = r.Split(text);



            tb.Inlines.Clear();
            foreach (string item in s)
            {
                // Each element is tested again with the same pattern. Only the captured runs can
                // match, since Split has already removed every match from the other pieces.
                if (r.Match(item).Success)
                {
                    Run run = new Run(item);
                    run.Foreground = Brushes.Red;
                    tb.Inlines.Add(run);
                }
                else
                {
                    tb.Inlines.Add(item);
                }
            }
        }
        #endregion

        #region 资源转图片流
        public System.Windows.Media.Imaging.BitmapImage EmbeddedResourceToBitmapImage(string embeddedResource)
        {
            System.Windows.Media.Imaging.BitmapImage rBitmap = null;
            try
            {
                rBitmap = new System.Windows.Media.Imaging.BitmapImage();
                rBitmap.BeginInit();
                // GetManifestResourceStream returns null for an unknown name, which makes EndInit
                // throw. The catch then returns null, so the image shows nothing.
                rBitmap.StreamSource = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(embeddedResource);
                rBitmap.EndInit();
            }
            catch
            {
                rBitmap = null;
            }
            return rBitmap;
        }
        #endregion
    }
}
