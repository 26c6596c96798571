/*
 * Declares two enumerations: the kinds of token an HTML scanner can produce, ending with EOF, and
 * five document loading states from Uninitialized to Complete.
 */
using mshtml;
using System.Resources;

namespace LANTAVO.Desktop.Client.TelbeRa
{
    internal enum HtmlTokenType
    {
        OpeningTagStart,
        ClosingTagStart,
        TagEnd,
        EmptyTagEnd,
        EqualSign,
        Name,
        Atom,
        Text,
        Comment,
        EOF
    }

    public enum HtmlDocumentState
    {
        Uninitialized,
        Loading,
        Loaded,
        Interactive,
        Complete,
    }
}
