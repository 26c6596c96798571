/*
 * Two enums: the ready states an HTML document moves through, and the token kinds used in HTML
 * parsing, such as tag starts, names, text, comments and EOF.
 */
namespace LANTAVO.Desktop.Components.Core
{
    public enum HtmlDocumentState
    {
        Uninitialized,
        Loading,
        Loaded,
        Interactive,
        Complete,
    }

    enum HtmlTokenType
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
        EOF,
    } 
}
