/*
 * Shows one knowledge-base entry in a WPF user control: the title, the body text and the
 * applicable version each go into their own rich text box as a single plain paragraph. Setting
 * FileName switches the body to a file. A PDF goes to the PDF viewer panel, and any other file is
 * loaded as RTF into the body box. It also reveals a button that moves the current content into a
 * modal KnowledgeBaseAloneWindow and puts it back when that window closes. Setting IsHaveFile to
 * false restores the plain-text layout, so the order in which FileName and IsHaveFile are set
 * decides what stays visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.IO;

namespace LANTAVO.Desktop.Components.Core.Control
{
    /// <summary>
    /// QADetailDisplayControl.xaml 的交互逻辑
    /// </summary>
    public partial class QADetailDisplayControl : UserControl
    {
        //是否文件类型
        private bool _isHaveFile;
        /// <summary>
        /// Only false changes the layout: it hides the PDF area and the alone-window button and
        /// shows the text area. Setting true changes no visibility.
        /// </summary>
        public bool IsHaveFile
        {
            get
            {
                return _isHaveFile;
            }
            set
            {
                _isHaveFile = value;
                if (!value)
                {
                    borderPdfContext.Visibility = System.Windows.Visibility.Collapsed;
                    btnAloneWindow.Visibility = System.Windows.Visibility.Collapsed;
                    borderContext.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }

        //标题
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
                // Clearing before adding keeps the box at exactly one paragraph, so each set
                // replaces the earlier title instead of appending to it.
                txtTitle.Document.Blocks.Clear();
                Paragraph paragraph = new Paragraph();
                Run run = new Run(_title);
                paragraph.Inlines.Add(run);
                txtTitle.Document.Blocks.Add(paragraph);
            }
        }

        //内容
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
                // This writes into the same txtContext box that FileName fills with RTF, so
                // whichever of the two is set last decides the body content.
                txtContext.Document.Blocks.Clear();
                Paragraph paragraph = new Paragraph();
                Run run = new Run(_context);
                paragraph.Inlines.Add(run);
                txtContext.Document.Blocks.Add(paragraph);
            }
        }

        //适用版本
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
                txtApplicableVersion.Document.Blocks.Clear();
                Paragraph paragraph = new Paragraph();
                Run run = new Run(_applicableVersion);
                paragraph.Inlines.Add(run);
                txtApplicableVersion.Document.Blocks.Add(paragraph);
            }
        }

        //文件名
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
                    // Both areas are collapsed first. With a null or whitespace name, both stay
                    // hidden, yet the alone-window button is still shown; clicking it then takes
                    // the branch that only restores the button.
                    txtContext.Document.Blocks.Clear();
                    borderPdfContext.Visibility = Visibility.Collapsed;
                    borderContext.Visibility = Visibility.Collapsed;

                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        // The comparison ignores case, so "a.PDF" goes to the PDF viewer. Any
                        // other extension, including none, is read as RTF.
                        if (Path.GetExtension(value).Equals(".pdf", StringComparison.InvariantCultureIgnoreCase))
                        {
                            borderPdfContext.Visibility = Visibility.Visible;
                            pdfViewerPanel.LoadFile(value);
                        }
                        else
                        {
                            using (FileStream stream = new FileStream(value, FileMode.Open, FileAccess.Read))
                            {
                                // Selection.Load replaces the current selection. Because the
                                // document was cleared just above, the loaded RTF becomes the
                                // whole body.
                                txtContext.Selection.Load(stream, System.Windows.DataFormats.Rtf);
                            }
                            borderContext.Visibility = Visibility.Visible;
                        }
                    }

                    // This is reached only when loading succeeds. On an exception, the error is
                    // logged, the button keeps its earlier visibility, and the PDF area may
                    // already be visible if LoadFile threw.
                    btnAloneWindow.Visibility = System.Windows.Visibility.Visible;
                }
                catch (Exception ex)
                {
                    LANTAVO.Common.LogHelper.ExceptionLog("QADetailDisplayControl", "Load file fail:" + value, ex);
                }
            }
        }

        //知识库id
        private long _knowledgeBaseId;
        /// <summary>
        /// Only stored; setting it has no effect on the display here.
        /// </summary>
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

        //是否显示适用版本
        private bool _isShowVersion;
        public bool IsShowVersion
        {
            get
            {
                return _isShowVersion;
            }
            set
            {
                _isShowVersion = value;
                gridVersion.Visibility = _isShowVersion ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        
        /// <summary>
        /// 知识库详细内容显示
        /// </summary>
        public QADetailDisplayControl()
        {
            InitializeComponent();
        }

        private void MainScrollViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var newSize = e.NewSize;
            // Leaves a 10-unit strip on the right and clamps at zero. For example, a width of 8
            // gives -2, so the panel width becomes 0.
            var width = newSize.Width - 10;
            pdfViewerPanel.Width = width > 0 ? width : 0;
            pdfViewerPanel.Height = newSize.Height;
        }

        private void btnAloneWindow_Click(object sender, RoutedEventArgs e)
        {
            btnAloneWindow.Visibility = System.Windows.Visibility.Collapsed;
            if (borderPdfContext.Visibility == System.Windows.Visibility.Visible)
            {
                #region pdf
                // The sizes are saved so the panel can be restored afterwards. The panel is
                // detached because a WPF element can have only one parent, and NaN lets it size
                // itself to the new window.
                double height = pdfViewerPanel.Height;
                double width = pdfViewerPanel.Width;
                borderPdfContext.Child = null;
                pdfViewerPanel.Height = pdfViewerPanel.Width = double.NaN;

                KnowledgeBaseAloneWindow win = new KnowledgeBaseAloneWindow(pdfViewerPanel);
                // ShowDialog blocks until the window closes, so the restore steps below run only
                // after the user closes it.
                win.ShowDialog();

                pdfViewerPanel.Height = height;
                pdfViewerPanel.Width = width;
                borderPdfContext.Child = pdfViewerPanel;
                #endregion
            }
            else if (borderContext.Visibility == Visibility.Visible)
            {
                #region context
                borderContext.Child = null;
                // The text box is wrapped in a new ScrollViewer so it scrolls in the separate
                // window. It is detached again before being returned to its border.
                ScrollViewer sv = new ScrollViewer { Content = txtContext };
                KnowledgeBaseAloneWindow win = new KnowledgeBaseAloneWindow(sv);
                win.ShowDialog();
                sv.Content = null;
                borderContext.Child = txtContext;
                #endregion
            }
            else
            {
                // Neither area is visible, so nothing is moved out; the button is shown again and
                // the method returns.
                btnAloneWindow.Visibility = System.Windows.Visibility.Visible;
                return;
            }

            btnAloneWindow.Visibility = System.Windows.Visibility.Visible;
        }
    }
}
