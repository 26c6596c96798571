using LANTAVO.Common;
using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace LANTAVO.Desktop.Components.Core.Control
{
    /// <summary>
    /// One announcement in a notification list or pop-up: cover picture, title and theme.
    /// </summary>
    public partial class NotificationListItemControl : UserControl
    {
        private string _coverUrl;
        private string _theme;

        public NotificationListItemControl()
        {
            InitializeComponent();
        }

        public string Title
        {
            get { return txtTitle.Text; }
            set
            {
                txtTitle.Text = value;
                txtTitle.ToolTip = value;
            }
        }

        /// <summary>
        /// The announcement's theme, shown without its HTML tags.
        /// </summary>
        public string Theme
        {
            get { return _theme; }
            set
            {
                _theme = value;
                txtTheme.Text = HtmlConverterHelper.NoHTML(value ?? string.Empty);
            }
        }

        /// <summary>
        /// Address of the cover picture; one that cannot be loaded leaves the cover empty.
        /// </summary>
        public string CoverUrl
        {
            get { return _coverUrl; }
            set
            {
                _coverUrl = value;
                try
                {
                    imgCover.Source = string.IsNullOrWhiteSpace(value) ? null : new BitmapImage(new Uri(value, UriKind.RelativeOrAbsolute));
                }
                catch (Exception ex)
                {
                    imgCover.Source = null;
                    LogHelper.ExceptionLog("NotificationListItemControl", "Load cover fail:" + value, ex);
                }
            }
        }

        /// <summary>Service region of the announcement (F, W, C or D).</summary>
        public string ServiceRegion { get; set; }

        public double CoverImgHight
        {
            get { return imgCover.Height; }
            set { imgCover.Height = value; }
        }

        public double CoverImgWidth
        {
            get { return imgCover.Width; }
            set { imgCover.Width = value; }
        }

        /// <summary>Height of the title and theme text.</summary>
        public double ContentHeight
        {
            get { return spContent.Height; }
            set { spContent.Height = value; }
        }
    }
}
