using System.Windows;
using System.Windows.Controls;

namespace LANTAVO.Desktop.Components.Core
{
    /// <summary>
    /// Shows an HTML fragment (a goods description) in an embedded browser. Setting ContentHtml
    /// loads it; DocumentReady is raised each time the browser has finished loading a document.
    /// </summary>
    public class HtmlEditor : UserControl
    {
        public static readonly RoutedEvent DocumentReadyEvent = EventManager.RegisterRoutedEvent(
            "DocumentReady", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(HtmlEditor));

        private readonly WebBrowser _browser = new WebBrowser();
        private string _contentHtml = string.Empty;

        public HtmlEditor()
        {
            _browser.LoadCompleted += (s, e) => RaiseEvent(new RoutedEventArgs(DocumentReadyEvent, this));
            Content = _browser;
        }

        public event RoutedEventHandler DocumentReady
        {
            add { AddHandler(DocumentReadyEvent, value); }
            remove { RemoveHandler(DocumentReadyEvent, value); }
        }

        /// <summary>
        /// The HTML shown; null shows an empty page.
        /// </summary>
        public string ContentHtml
        {
            get { return _contentHtml; }
            set
            {
                _contentHtml = value ?? string.Empty;
                // The charset tag keeps non-ASCII text readable in the browser.
                _browser.NavigateToString("<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\"/></head><body>"
                    + _contentHtml + "</body></html>");
            }
        }
    }
}
