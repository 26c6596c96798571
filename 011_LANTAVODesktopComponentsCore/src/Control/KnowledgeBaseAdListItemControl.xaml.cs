/*
 * Shows one knowledge-base advertisement with a title, a content line and an image, and reports
 * title clicks to its owner. The Title and Context setters copy their value into the matching text
 * block and tooltip at once. AdImageSource hands the image source to LoadUIImageHelper together
 * with this control's Dispatcher. AdUrlLink and Id are only stored so the owner can read them
 * back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.Core;
using System.Windows.Threading;

namespace LANTAVO.Desktop.Components.Core.Control
{
    /// <summary>
    /// KnowledgeBaseAdListItemControl.xaml 的交互逻辑
    /// </summary>
    public partial class KnowledgeBaseAdListItemControl : UserControl
    {
        private const string LOG_NAME = "KnowledgeBaseAdListItemControl";

        private long _id;
        private string _title;
        private string _context;
        private string _adImgSource;
        private string _adLink;

        #region 共用属性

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

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
                this.txtTitle.Text = _title;
                this.txtTitle.ToolTip = _title;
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
                this.txtContext.Text = _context;
                this.txtContext.ToolTip = _context;
            }
        }

        public string AdImageSource
        {
            get
            {
                return _adImgSource;
            }
            set
            {
                _adImgSource = value;
                // A null or empty source is stored but starts no load, so any image already shown
                // stays in place.
                if (!string.IsNullOrEmpty(value))
                {
                    LoadUIImageHelper.LoadImageByMemory(this.imgAd, value, Dispatcher, LOG_NAME);
                }
            }
        }

        public string AdUrlLink
        {
            get
            {
                return _adLink;
            }
            set
            {
                _adLink = value;
            }
        }

        #endregion

        public KnowledgeBaseAdListItemControl()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        public event System.EventHandler TextMouseLeftButtonDownEvent;

        /// <summary>
        /// The control itself is passed as sender, so the owner can read Id and AdUrlLink from it.
        /// </summary>
        private void txtTitle_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (TextMouseLeftButtonDownEvent != null)
                TextMouseLeftButtonDownEvent(this, e);
        }

        /// <summary>
        /// These hover handlers change the title and the content together, so both lines are
        /// underlined or cleared as one.
        /// </summary>
        private void txtTitle_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            txtTitle.TextDecorations = null;
            txtContext.TextDecorations = null;
        }

        private void txtTitle_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            txtTitle.TextDecorations = System.Windows.TextDecorations.Underline;
            txtContext.TextDecorations = System.Windows.TextDecorations.Underline;
        }
    }
}
