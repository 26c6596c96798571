using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.RestfulService.Announcement;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace LANTAVO.Desktop.Client.Announcement
{
    /// <summary>
    /// One row of the announcement list: unread mark, cover, title, time and theme. A click on the
    /// title or theme unfolds the content and raises DetailMouseLeftButtonDownEvent, on which the
    /// main window marks the announcement read.
    /// </summary>
    public partial class AnnouncementListItemControl : UserControl
    {
        private const string LOG_NAME = "AnnouncementListItemControl";

        private string _title;
        private string _annContent;
        private string _theme;
        private string _senderTime;
        private string _state;
        private string _coverUrl;

        public event EventHandler DetailMouseLeftButtonDownEvent;

        public AnnouncementListItemControl()
        {
            InitializeComponent();
        }

        public long Id { get; set; }

        public AnnMessageType AnnMessageType { get; set; }

        public bool IsTWArea { get; set; }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                txtTitle.Text = value;
                txtTitle.ToolTip = value;
            }
        }

        /// <summary>
        /// The announcement's HTML content, shown when the row is unfolded.
        /// </summary>
        public string AnnContent
        {
            get { return _annContent; }
            set
            {
                _annContent = value;
                rtbContent.Document = HtmlConverterHelper.GetFlowDocument(value ?? string.Empty, LinkClickHandler);
            }
        }

        /// <summary>
        /// The theme line under the title, without HTML tags.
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

        public string SenderTime
        {
            get { return _senderTime; }
            set
            {
                _senderTime = value;
                txtSenderTime.Text = value;
            }
        }

        /// <summary>
        /// Read state: "Y" is read and hides the unread mark.
        /// </summary>
        public string State
        {
            get { return _state; }
            set
            {
                _state = value;
                ellUnread.Visibility = "Y".Equals(value) ? Visibility.Hidden : Visibility.Visible;
            }
        }

        /// <summary>
        /// Address of the cover picture; none, or one that cannot be loaded, leaves the cover out.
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
                    LogHelper.ExceptionLog(LOG_NAME, "Load cover fail:" + value, ex);
                }
                imgCover.Visibility = imgCover.Source == null ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        private void Detail_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            rtbContent.Visibility = rtbContent.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
            if (DetailMouseLeftButtonDownEvent != null)
            {
                DetailMouseLeftButtonDownEvent(this, e);
            }
        }

        /// <summary>
        /// Only absolute http or https links are opened, in the default browser.
        /// </summary>
        private void LinkClickHandler(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            if (e.Uri != null && e.Uri.IsAbsoluteUri
                && (string.Equals(e.Uri.Scheme, Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(e.Uri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase)))
            {
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            }
            e.Handled = true;
        }
    }
}
