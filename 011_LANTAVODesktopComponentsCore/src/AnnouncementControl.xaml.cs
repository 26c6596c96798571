/*
 * Turns HTML text into a WPF FlowDocument whose hyperlinks all report navigation to a handler
 * supplied by the caller, and turns HTML into plain text by stripping scripts, tags and line
 * breaks. It also defines two small EventArgs types: one carries an announcement id with a user
 * session, and the other carries a new time value as a string. GetFlowDocument converts the HTML
 * to XAML, parses it, and falls back to an empty document when the parsed root is not a
 * FlowDocument. It then walks the logical tree recursively to attach the handler to each
 * Hyperlink.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Documents;
using System.Windows.Navigation;

namespace LANTAVO.Desktop.Components.Core
{
    public class AnnouncementEventArgs : EventArgs
    {
        public AnnouncementEventArgs(string annId, LANTAVO.Desktop.Core.Session.UserSession userSession)
        {
            this.AnnId = annId;
            this.UserSession = userSession; 
        }

        public string AnnId { get; private set; }
        public LANTAVO.Desktop.Core.Session.UserSession UserSession { get; private set; }
    }

    public class TimeChangedEventArgs : EventArgs
    {
        public TimeChangedEventArgs(string newValue)
        {
            this.NewValue = newValue;
        }

        public string NewValue { get; private set; }
    }

    public static class HtmlConverterHelper
    {
        public static FlowDocument GetFlowDocument(string htmlContent, RequestNavigateEventHandler linkClickHandler)
        {
            // The `as` cast only covers XAML that parses into some other root type; a parse
            // failure inside XamlReader.Parse is not caught here.
            var retValue = XamlReader.Parse(HtmlToXamlConverter.ConvertHtmlToXaml(htmlContent, true)) as FlowDocument;

            if (retValue == null)
            {
                return new FlowDocument();
            }

            HyperlinksSubscriptions(retValue, linkClickHandler);

            return retValue;
        }

        private static void HyperlinksSubscriptions(FlowDocument flowDocument,
                                                    RequestNavigateEventHandler linkClickHandler)
        {
            if (flowDocument == null)
            {
                return;
            }
            // The walk reaches every depth, so hyperlinks nested inside paragraphs, spans or lists
            // are found. Calling this twice on the same document subscribes the handler twice.
            var hyperlinks = GetVisualChildren(flowDocument).OfType<Hyperlink>().ToList();
            hyperlinks.ForEach(i => i.RequestNavigate += linkClickHandler);
        }

        /// <summary>
        /// Despite its name, this follows the logical tree rather than the visual tree, in
        /// depth-first pre-order. OfType drops children that are not dependency objects, such as
        /// plain text strings.
        /// </summary>
        private static IEnumerable<DependencyObject> GetVisualChildren(DependencyObject root)
        {
            foreach (DependencyObject child in LogicalTreeHelper.GetChildren(root).OfType<DependencyObject>())
            {
                yield return child;

                foreach (var grandChild in GetVisualChildren(child))
                {
                    yield return grandChild;
                }
            }
        }

        /// <summary>
        /// 清除HTML标记
        /// </summary>
        /// <param name="Htmlstring"></param>
        /// <returns></returns>
        public static string NoHTML(string Htmlstring)
        {
            //删除脚本  
            Htmlstring = System.Text.RegularExpressions.Regex.Replace(Htmlstring, @"<script[^>]*?>.*?</script>", "",
            System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            //删除HTML  
            Htmlstring = System.Text.RegularExpressions.Regex.Replace(Htmlstring, @"<[a-zA-Z/].*?>", string.Empty);
            // Removes a CRLF together with the whitespace after it; for example "a\r\n   b"
            // becomes "ab". The next line then drops any bare CRLF left over, so "a\r\nb" also
            // becomes "ab".
            Htmlstring = System.Text.RegularExpressions.Regex.Replace(Htmlstring, @"([\r][\n])[\s]+", "",
            System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            Htmlstring = Htmlstring.Replace("\r\n", "");
            return Htmlstring;
        }
    }
}
