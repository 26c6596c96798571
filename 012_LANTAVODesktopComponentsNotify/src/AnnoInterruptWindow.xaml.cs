using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Core.Session;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Navigation;

namespace LANTAVO.Desktop.Components.Notify
{
    /// <summary>
    /// 中断式公告: shows the announcements that must be read one after another, in the order they
    /// arrive. Each "OK" raises ReadedAnnouncement for the one shown and moves to the next; after the
    /// last the window hides, to be shown again by the next AddAndShowAnnouncement.
    /// </summary>
    public partial class AnnoInterruptWindow : WindowBase
    {
        private const string LOG_NAME = "AnnoInterruptWindow";

        private class AnnItem
        {
            public string AnnId;
            public string Title;
            public string Content;
            public UserSession UserSession;
        }

        /// <summary>
        /// 待阅读的公告, 第一条为当前显示的
        /// </summary>
        private readonly List<AnnItem> _annQueue = new List<AnnItem>();

        /// <summary>
        /// 公告已读
        /// </summary>
        public event EventHandler<AnnouncementEventArgs> ReadedAnnouncement;

        /// <summary>
        /// The window centres on the screen, as the parent window may not be shown yet; the session
        /// of each announcement comes with it in AddAndShowAnnouncement.
        /// </summary>
        public AnnoInterruptWindow(string sessionKey, Window parentWindow)
        {
            InitializeComponent();
        }

        /// <summary>
        /// May be called from a request thread.
        /// </summary>
        public void AddAndShowAnnouncement(string annId, string title, string content, UserSession userSession)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                _annQueue.Add(new AnnItem { AnnId = annId, Title = title, Content = content ?? string.Empty, UserSession = userSession });
                if (_annQueue.Count == 1)
                {
                    ShowCurrent();
                }
                this.Show();
                this.Activate();
            }));
        }

        private void ShowCurrent()
        {
            AnnItem item = _annQueue[0];
            tblTitle.Text = item.Title;
            try
            {
                fdsvContent.Document = HtmlConverterHelper.GetFlowDocument(item.Content, LinkClickHandler);
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, "convert announcement content error", ex);
                fdsvContent.Document = new FlowDocument(new Paragraph(new Run(HtmlConverterHelper.NoHTML(item.Content))));
            }
        }

        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            AnnItem item = _annQueue[0];
            _annQueue.RemoveAt(0);
            if (ReadedAnnouncement != null)
                ReadedAnnouncement(this, new AnnouncementEventArgs(item.AnnId, item.UserSession));

            if (_annQueue.Count > 0)
            {
                ShowCurrent();
            }
            else
            {
                this.Hide();
            }
        }

        private void LinkClickHandler(object sender, RequestNavigateEventArgs e)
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
