// The window the detail window's "print log" button opens (no file held it): the issue's
// description and process records as a document, printed through the system print dialog.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.RestfulService.Issue;

namespace LANTAVO.Desktop.Client.IssueView
{
    /// <summary>
    /// Builds its whole content in code: a flow document in a reader, with a print button docked
    /// below it.
    /// </summary>
    public class IssueDetailPrintWindow : WindowBase
    {
        /// <summary>
        /// Kept as a field so the button's handler prints the same document the window shows.
        /// </summary>
        private readonly FlowDocumentReader _reader = new FlowDocumentReader();

        public IssueDetailPrintWindow(Issue issue)
        {
            // The window title is the issue's crmId, which the first paragraph also shows in bold.
            Title = issue.crmId;
            Width = 700;
            Height = 600;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            var document = new FlowDocument();
            document.Blocks.Add(new Paragraph(new Run(issue.crmId)) { FontWeight = FontWeights.Bold });
            // NoHTML turns the HTML description into plain text, and a null description becomes an
            // empty paragraph.
            document.Blocks.Add(new Paragraph(new Run(HtmlConverterHelper.NoHTML(issue.issueDescription ?? string.Empty))));
            // With no progress records, the document holds only the id and the description.
            if (issue.issueProgresses != null)
            {
                foreach (IssueProgress progress in issue.issueProgresses)
                {
                    // Each record becomes a heading line such as its process time, a space and its
                    // type, with its description indented below it.
                    document.Blocks.Add(new Paragraph(new Run(progress.processTime + " " + progress.processType)));
                    document.Blocks.Add(new Paragraph(new Run(HtmlConverterHelper.NoHTML(progress.description ?? string.Empty))) { Margin = new Thickness(15, 0, 0, 10) });
                }
            }
            _reader.Document = document;

            // Falls back to "Print" when the language pack has no PrintLog text.
            var print = new Button { Content = TryFindResource("PrintLog") ?? "Print", HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(5), Padding = new Thickness(10, 2, 10, 2) };
            // FlowDocumentReader.Print opens the system print dialog and prints the document.
            print.Click += (s, e) => _reader.Print();
            var panel = new DockPanel();
            // The button is added first and docked at the bottom, so the reader, added last, fills
            // the rest of the panel.
            DockPanel.SetDock(print, Dock.Bottom);
            panel.Children.Add(print);
            panel.Children.Add(_reader);
            Content = panel;
        }
    }
}
