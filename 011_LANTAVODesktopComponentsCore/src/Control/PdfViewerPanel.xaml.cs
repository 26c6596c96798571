/*
 * Previews a PDF file with a MoonPdfPanel placed inside pdfContent and offers zoom-in and zoom-out
 * buttons. Each LoadFile call discards the previous panel, builds a fresh single-page panel with
 * continuous rows, opens the file and zooms to 1.5. _isLoaded records whether that succeeded and
 * gates the zoom buttons. Load failures are logged with the file path rather than thrown.
 */
using MoonPdfLib;
using LANTAVO.Common;
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace LANTAVO.Desktop.Components.Core.Control
{
    /// <summary>
    /// PDF文件预览的用户控件
    /// </summary>
    public partial class PdfViewerPanel : UserControl
    {
        #region field

        private MoonPdfPanel moonPdfPanel;

        private string _loadFileName;

        /// <summary>
        /// True only after the last LoadFile call completed without an exception.
        /// </summary>
        private bool _isLoaded = false;

        #endregion

        #region constructroes

        public PdfViewerPanel()
        {
            InitializeComponent();
        }

        #endregion

        #region properties

        internal MoonPdfPanel MoonPdfPanel { get { return moonPdfPanel; } }

        internal string LoadFileName { get { return _loadFileName; } }

        #endregion

        #region method

        public void LoadFile(string filePath)
        {
            try
            {
                // The old viewer is detached first, so a new MoonPdfPanel is created per file
                // rather than reused.
                pdfContent.Child = null;
                moonPdfPanel = new MoonPdfPanel()
                {
                    Name = "moonPdfPanel",
                    Background = null,
                    ViewType = ViewType.SinglePage,
                    PageRowDisplay = PageRowDisplayType.ContinuousPageRows,
                    PageMargin = new Thickness(0, 2, 4, 2),
                    AllowDrop = true,
                };

                pdfContent.Child = moonPdfPanel;

                moonPdfPanel.OpenFile(filePath, null);

                // Recorded only after OpenFile succeeds; on failure LoadFileName keeps the
                // previously loaded path.
                _loadFileName = filePath;
                moonPdfPanel.Zoom(1.5);
                _isLoaded = true;
            }
            catch (Exception ex)
            {
                // The new panel stays in pdfContent even after a failure, but the zoom buttons
                // ignore it.
                _isLoaded = false;
                StringBuilder strb = new StringBuilder();
                strb.Append("Load pdf file : ");
                strb.Append(filePath);
                strb.Append(" fail!");
                LogHelper.ExceptionLog("PdfViewerPanel", strb.ToString(), ex);
            }
        }

        #endregion

        #region event handlers

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (!_isLoaded) return;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Window parentWindow = Window.GetWindow(this);
        }

        private void btnZoomOut_Click(object sender, RoutedEventArgs e)
        {
            if (!_isLoaded) return;
            moonPdfPanel.ZoomOut();
        }

        private void btnZoomIn_Click(object sender, RoutedEventArgs e)
        {
            if (!_isLoaded) return;
            moonPdfPanel.ZoomIn();
        }

        #endregion

    }
}
