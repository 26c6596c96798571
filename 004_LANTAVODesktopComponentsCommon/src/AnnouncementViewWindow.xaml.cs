/*
 * Loads the announcement whose id is in AnnId when the window loads, using the current session's
 * access token, fills in the title, time and content, raises the success event, and then sends a
 * read mark. Both requests only log their failures: the window stays blank and nothing is marked
 * read when the fetch fails. AnnId has to be set before the window is shown, because it is read
 * only in the Loaded handler.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Announcement;
using LANTAVO.Desktop.WPF.Utility;
using System;
using System.Diagnostics;
using System.Text;
using System.Windows;

namespace LANTAVO.Desktop.Components.Common
{
    /// <summary>
    /// Shows one announcement (title, time and HTML content) by its id, marks it read, and raises
    /// AnnouncementViewSuccessEvent once it is shown.
    /// </summary>
    public partial class AnnouncementViewWindow : WindowBase
    {
        private const string LOG_NAME = "AnnouncementViewWindow";

        private readonly IAnnouncementService _announcementSrv = new AnnouncementService();

        public long AnnId { get; set; }

        public event EventHandler AnnouncementViewSuccessEvent;

        public AnnouncementViewWindow()
        {
            InitializeComponent();
        }

        private void WindowBase_Loaded(object sender, RoutedEventArgs e)
        {
            // The id is formatted once and reused in both requests and in every log message. If
            // AnnId is never set, it is 0 and the request asks for "0".
            string annId = AnnId.ToString();
            new AsyncRequestExecuter<AnnouncementResponse>()
                .ConfigureRequest(_announcementSrv.GetCurrentAnnouncement(UserSession.Current.AccessToken, annId))
                .UseResponseHander(res =>
                {
                    // Only Code "0" with an AnnInfo counts as success. Any other case returns
                    // early, so no fields are filled, no event is raised and no read mark is sent.
                    if (res == null || res.Code != "0" || res.AnnInfo == null)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get announcement " + annId + " fail", res == null ? "response is empty." : res.ErrMsg);
                        return;
                    }
                    AnnouncementInfo info = res.AnnInfo;
                    // Dispatcher.Invoke runs the block on the window's thread and waits for it to
                    // finish. Because of this, SetRead below starts only after the fields are
                    // filled and the event has been raised.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.Title = info.Title;
                        this.txtTitle.Text = info.Title;
                        this.txtTime.Text = info.SenderTime;
                        // Null content becomes an empty document. Every link in it goes through
                        // LinkClickHandler.
                        this.rtbContent.Document = HtmlConverterHelper.GetFlowDocument(info.Content ?? string.Empty, LinkClickHandler);
                        if (AnnouncementViewSuccessEvent != null)
                        {
                            AnnouncementViewSuccessEvent(this, EventArgs.Empty);
                        }
                    }));
                    // The read mark uses the message type taken from the fetched announcement, not
                    // one kept by the window.
                    SetRead(annId, info.AnnMessageType);
                })
                .Error(response => LogHelper.ExceptionLog(LOG_NAME, "get announcement " + annId + " error", ErrorText(response)))
                .Execute();
        }

        /// <summary>
        /// The outcome is only logged. The caller is not told and there is no retry.
        /// </summary>
        private void SetRead(string annId, AnnMessageType annMessageType)
        {
            new AsyncRequestExecuter<SimpleResponse>()
                .ConfigureRequest(_announcementSrv.SetAnnouncementRead(annId, annMessageType, UserSession.Current))
                .UseResponseHander(res =>
                {
                    if (res == null || res.Code != "0")
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "set announcement read fail", res == null ? "response is empty." : res.ErrMsg);
                    }
                })
                .Error(response => LogHelper.ExceptionLog(LOG_NAME, "set announcement read error", ErrorText(response)))
                .Execute();
        }

        /// <summary>
        /// Puts the exception text (if any) on its own line, followed by the response body. With no
        /// exception and no body the result is "".
        /// </summary>
        private static string ErrorText(RestSharp.IRestResponse response)
        {
            StringBuilder builder = new StringBuilder();
            if (response.ErrorException != null)
            {
                builder.AppendLine(response.ErrorException.ToString());
            }
            builder.Append(response.Content);
            return builder.ToString();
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
            // Handled is set for every link, including ones that were not opened, so the
            // navigation goes no further.
            e.Handled = true;
        }
    }
}
