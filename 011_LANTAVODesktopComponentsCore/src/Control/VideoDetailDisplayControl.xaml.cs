/*
 * Shows the detail of one video item: a title, a text body and an applicable-version box next to
 * an embedded VideoPlayer. Most setters store the value and push it straight into a named child
 * element. The setters that reach the player ignore any exception it throws. The outer version
 * elements are shown or hidden once in the constructor from the current user session, while
 * IsShowVersion separately toggles the inner grid.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace LANTAVO.Desktop.Components.Core.Control
{
    /// <summary>
    /// VideoDetailDisplayControl.xaml 的交互逻辑
    /// </summary>
    public partial class VideoDetailDisplayControl : UserControl
    {
        /// <summary>
        /// Exposes the named player element so callers can control playback directly.
        /// </summary>
        public VideoPlayer VideoPlayer
        {
            get
            {
                return this.videoPlayer;
            }
        }
        public Grid VideoPlayerBorder
        {
            get
            {
                return this.borderVideo;
            }
        }
        private Window _parentWindow;
        public Window ParentWindow
        {
            get
            {
                return _parentWindow;
            }
            set
            {
                _parentWindow = value;

                // Any exception from the player is ignored; the value stays stored in
                // _parentWindow regardless.
                try
                {
                    videoPlayer.ParentWindow = _parentWindow;
                }
                catch
                {
                }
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
                this.txtVideoTitle.Text = _title;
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

                // Replaces the whole document with a single paragraph holding the text as one run,
                // so earlier content never piles up.
                this.txtContext.Document.Blocks.Clear();
                Paragraph para = new Paragraph();
                Run r = new Run(_context);
                para.Inlines.Add(r);
                this.txtContext.Document.Blocks.Add(para);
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

                this.txtApplicableVersion.Document.Blocks.Clear();
                Paragraph para = new Paragraph();
                Run r = new Run(_applicableVersion);
                para.Inlines.Add(r);
                this.txtApplicableVersion.Document.Blocks.Add(para);
            }
        }
        private string _videoSource;
        public string VideoSource
        {
            get
            {
                return _videoSource;
            }
            set
            {
                _videoSource = value;

                try
                {
                    videoPlayer.VideoSource = _videoSource ;
                    // The stored preview is pushed again after the source, so a preview set before
                    // the video source is still applied after it.
                    videoPlayer.PreviewImageSource = _previewImageSource;
                }
                catch
                {
                }
            }
        }
        private string _previewImageSource;
        public string PreviewImageSource
        {
            get
            {
                return _previewImageSource;
            }
            set
            {
                _previewImageSource = value;
                try
                {
                    videoPlayer.PreviewImageSource = _previewImageSource;
                }
                catch
                {

                }
            }
        }
        private bool _autoPlay;
        public bool AutoPlay
        {
            get
            {
                return _autoPlay;
            }
            set
            {
                _autoPlay = value;
                try
                {
                    videoPlayer.AutoPlay = _autoPlay;
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Only stored; nothing in this control reads it.
        /// </summary>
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
                // Only gridVersion follows this flag; brVersion and spVersion are set in the
                // constructor, independently of it.
                this.gridVersion.Visibility = _isShowVersion ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        
        public VideoDetailDisplayControl()
        {
            InitializeComponent();
            // The area flag is read once at construction; a later change in the session does not
            // update these two elements.
            if (LANTAVO.Desktop.Core.Session.UserSession.Current.IsCNArea)
            {
                this.brVersion.Visibility = this.spVersion.Visibility = Visibility.Visible;
            }
            else
            {
                this.brVersion.Visibility = this.spVersion.Visibility = Visibility.Collapsed;
            }
        }
    }
}
