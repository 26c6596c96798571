/*
 * Displays a search result's title and body in two rich text boxes. The body comes either from a
 * plain string or from an RTF file. Context and FileName both rewrite the same box, so whichever
 * is set last is what shows. The constructor swaps in an application-wide language dictionary
 * before the control's XAML loads.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace LANTAVO.Desktop.Components.Core.Control
{
    /// <summary>
    /// SearchItemDetailControl.xaml 的交互逻辑
    /// </summary>
    public partial class SearchItemDetailControl : System.Windows.Controls.UserControl
    {
        private bool _isHaveFile = false;
        public bool IsHaveFile
        {
            get
            {
                return _isHaveFile;
            }
            set
            {
                _isHaveFile = value;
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

                // Replaces any earlier content with a single paragraph holding the title as one
                // run.
                this.txtTitle.Document.Blocks.Clear();
                var paragraph = new Paragraph();
                var run = new Run(_title);
                paragraph.Inlines.Add(run);
                this.txtTitle.Document.Blocks.Add(paragraph);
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
                this.txtContext.Document.Blocks.Clear();
                var paragraph = new Paragraph();
                // The four leading spaces indent the first line of the body.
                var run = new Run("    " + _context);
                paragraph.Inlines.Add(run);
                this.txtContext.Document.Blocks.Add(paragraph);
            }
        }

        private string _fileName;
        public string FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                _fileName = value;
                try
                {
                    this.txtContext.Document.Blocks.Clear();
                    // A null name passes this check, and opening it throws. That exception, like
                    // one from a missing file or unreadable RTF, is swallowed, leaving the box
                    // empty.
                    if (_fileName != "")
                    {
                        using (var stream = new System.IO.FileStream(_fileName
                            , System.IO.FileMode.Open, System.IO.FileAccess.Read))
                        {
                            txtContext.Selection.Load(stream, System.Windows.DataFormats.Rtf);
                        }
                    }
                }
                catch { }
            }
        }

        public SearchItemDetailControl()
        {
            System.Windows.ResourceDictionary language = new ResourceDictionary();
            language.Source = new Uri(@"..\Resources\Language\zh_CN.xaml", UriKind.Relative);

            // Overwrites the first merged dictionary of the whole application. At least one
            // dictionary must already exist, and the change affects resource lookups everywhere,
            // not just in this control.
            Application.Current.Resources.MergedDictionaries[0] = language;

            InitializeComponent();
        }
    }
}
