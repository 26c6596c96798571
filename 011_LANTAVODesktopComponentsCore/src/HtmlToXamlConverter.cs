/*
 * Converts an HTML string into a FlowDocument or Section XAML string in two passes. HtmlParser
 * scans the input with a cursor and a stack of open elements, building an HtmlNode tree under a
 * "#root" node that is never popped; tag names are lower-cased and text is entity-decoded there.
 * XamlBuilder then walks the tree: block elements become Paragraph, Section, List and Table, loose
 * inline content is gathered into paragraphs, and one _lastWasSpace flag carries whitespace
 * collapsing across sibling and nested inlines. Escaping is left to LINQ to XML; text is filtered
 * only for characters XML cannot hold.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace LANTAVO.Desktop.Components.Core
{
    /// <summary>
    /// Turns HTML (announcement bodies, chat and robot answers, Markdown rendered to HTML) into
    /// FlowDocument XAML for XamlReader.Parse. Paragraphs, headings, line breaks, bold/italic/
    /// underline/strike, font colour and size, links, images, lists, tables, quotes and
    /// preformatted text are kept; scripts, styles and unknown markup drop out, leaving their
    /// text. Malformed HTML (unclosed or stray tags, bare '&lt;' and '&amp;') still gives
    /// well-formed XAML. Touches no WPF type, so it runs anywhere.
    /// </summary>
    public static class HtmlToXamlConverter
    {
        /// <summary>
        /// Every element is created in the WPF presentation namespace, so the result parses with
        /// XamlReader without further mappings.
        /// </summary>
        private static readonly XNamespace Xaml = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        /// <summary>
        /// Returns a FlowDocument (asFlowDocument) or a Section holding the converted blocks.
        /// </summary>
        public static string ConvertHtmlToXaml(string htmlString, bool asFlowDocument)
        {
            // Null is treated as empty input, which yields a root element with no children.
            HtmlNode root = HtmlParser.Parse(htmlString ?? string.Empty);
            // xml:space="preserve" makes the XAML reader keep the single spaces that AddText
            // leaves between words. DisableFormatting below keeps indentation out of the text for
            // the same reason.
            var xamlRoot = new XElement(Xaml + (asFlowDocument ? "FlowDocument" : "Section"),
                new XAttribute(XNamespace.Xml + "space", "preserve"));
            new XamlBuilder().AddBlocks(xamlRoot, root.Children);
            return xamlRoot.ToString(SaveOptions.DisableFormatting);
        }

        #region HTML tree

        /// <summary>
        /// A text node has a null Name and its decoded text in Text. An element has a lower-cased
        /// Name, attributes matched without regard to case, and ordered children.
        /// </summary>
        private class HtmlNode
        {
            public string Name;
            public string Text;
            public readonly Dictionary<string, string> Attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public readonly List<HtmlNode> Children = new List<HtmlNode>();

            public bool IsText { get { return Name == null; } }

            /// <summary>
            /// Returns null for an absent attribute; an attribute written without a value reads as
            /// an empty string.
            /// </summary>
            public string Attr(string name)
            {
                string value;
                return Attributes.TryGetValue(name, out value) ? value : null;
            }
        }

        /// <summary>
        /// Elements that never take children: OpenElement does not push them on the open stack,
        /// even when they are written without "/&gt;".
        /// </summary>
        private static readonly HashSet<string> VoidTags = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "br", "img", "hr", "meta", "link", "input", "col", "area", "base", "wbr", "param", "source", "embed"
        };

        /// <summary>
        /// Elements whose body is read as plain text up to the matching closing tag instead of
        /// being tokenized.
        /// </summary>
        private static readonly HashSet<string> RawTextTags = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "script", "style", "textarea", "title"
        };

        /// <summary>
        /// The builder skips these together with their content; for the raw-text tags among them
        /// the parser does not keep the body at all.
        /// </summary>
        private static readonly HashSet<string> DroppedTags = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "head", "script", "style", "title", "meta", "link", "iframe", "object", "embed", "template", "select", "noscript"
        };

        /// <summary>
        /// Opening any of these closes an open p (see CloseImplied); in the builder they start a
        /// block instead of adding inline content.
        /// </summary>
        private static readonly HashSet<string> BlockTags = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "p", "div", "h1", "h2", "h3", "h4", "h5", "h6", "ul", "ol", "li", "table", "thead", "tbody", "tfoot", "tr",
            "td", "th", "blockquote", "pre", "hr", "dl", "dt", "dd", "section", "article", "header", "footer", "nav",
            "center", "form", "html", "body", "figure", "figcaption", "address", "main", "aside", "caption"
        };

        /// <summary>Elements that a new block does not reach past when it closes an open paragraph.</summary>
        private static readonly HashSet<string> BlockContainers = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "div", "li", "td", "th", "blockquote", "body", "html", "section", "article", "dd", "table", "ul", "ol"
        };

        /// <summary>
        /// Scans HTML into the token kinds of HtmlTokenType and builds a tree from them the way
        /// browsers do for the common faults: void elements never open, a block closes an open
        /// paragraph, li/tr/td close their open siblings, a closing tag without an open element is
        /// ignored, and whatever is still open at the end is closed.
        /// </summary>
        private class HtmlParser
        {
            /// <summary>
            /// _pos is the scan cursor into _html. _open is the stack of elements that new nodes
            /// are appended to, with the root always at index 0.
            /// </summary>
            private readonly string _html;
            private int _pos;
            private readonly List<HtmlNode> _open = new List<HtmlNode>();

            private HtmlParser(string html)
            {
                _html = html;
            }

            /// <summary>
            /// Example: for "&lt;p&gt;a&lt;b&gt;b" the stack becomes root, p, b, and the text "b"
            /// goes under b. Elements still open at the end simply stay in the tree, which is how
            /// unclosed tags get closed.
            /// </summary>
            public static HtmlNode Parse(string html)
            {
                var parser = new HtmlParser(html);
                var root = new HtmlNode { Name = "#root" };
                parser._open.Add(root);
                parser.Run();
                return root;
            }

            private HtmlNode Current { get { return _open[_open.Count - 1]; } }

            private void Run()
            {
                HtmlTokenType type;
                string value;
                // Comment tokens match no case and are dropped. For a closing tag, the rest of the
                // tag, such as stray attributes, is skipped before the element is closed.
                while ((type = Next(out value)) != HtmlTokenType.EOF)
                {
                    switch (type)
                    {
                        case HtmlTokenType.Text:
                            Current.Children.Add(new HtmlNode { Text = WebUtility.HtmlDecode(value) });
                            break;
                        case HtmlTokenType.OpeningTagStart:
                            OpenElement(value.ToLowerInvariant());
                            break;
                        case HtmlTokenType.ClosingTagStart:
                            SkipToTagEnd();
                            CloseElement(value.ToLowerInvariant());
                            break;
                    }
                }
            }

            private void OpenElement(string name)
            {
                var element = new HtmlNode { Name = name };
                // Attributes are read first, but the element is attached only after CloseImplied
                // so that it lands under the right parent.
                bool selfClosed = ReadAttributes(element);
                CloseImplied(name);
                Current.Children.Add(element);
                if (RawTextTags.Contains(name))
                {
                    // Script and style bodies are not markup; their text is kept only for the
                    // tags whose text shows.
                    string raw = ReadRawText(name);
                    // The body is consumed even when it is thrown away. The closing tag after it
                    // is then read by Run; it matches no open element and is ignored.
                    if (!selfClosed && !DroppedTags.Contains(name) && raw.Length > 0)
                    {
                        element.Children.Add(new HtmlNode { Text = WebUtility.HtmlDecode(raw) });
                    }
                    return;
                }
                // Only an element that is neither void nor self-closed becomes the new Current;
                // e.g. "<br>" and "<span/>" are added as empty children.
                if (!selfClosed && !VoidTags.Contains(name))
                {
                    _open.Add(element);
                }
            }

            /// <summary>Reads the attributes up to the tag's end; true for "/&gt;".</summary>
            private bool ReadAttributes(HtmlNode element)
            {
                // attrName remembers the last name so that the Atom after '=' is stored under it;
                // a name followed by another name keeps its empty value.
                string attrName = null;
                while (true)
                {
                    string value;
                    HtmlTokenType type = NextInTag(out value);
                    switch (type)
                    {
                        case HtmlTokenType.Name:
                            attrName = value;
                            element.Attributes[attrName] = string.Empty;
                            break;
                        case HtmlTokenType.Atom:
                            if (attrName != null)
                            {
                                element.Attributes[attrName] = WebUtility.HtmlDecode(value);
                            }
                            attrName = null;
                            break;
                        case HtmlTokenType.EqualSign:
                            break;
                        case HtmlTokenType.EmptyTagEnd:
                            return true;
                        // TagEnd or EOF: the tag ended without "/>".
                        default:
                            return false;
                    }
                }
            }

            private void CloseImplied(string name)
            {
                // Example: in "<ul><li>a<li>b</ul>" the second li closes the first. An li inside
                // an inner ul stops at that ul and closes nothing outside it.
                if (name == "li")
                {
                    CloseOpen("li", "ul", "ol");
                }
                else if (name == "tr")
                {
                    CloseOpen("tr", "table");
                }
                else if (name == "td" || name == "th")
                {
                    // A new cell closes an open td or th of the same row, without reaching past
                    // its tr or table.
                    CloseOpen("td", "tr", "table");
                    CloseOpen("th", "tr", "table");
                }
                else if (name == "dt" || name == "dd")
                {
                    CloseOpen("dt", "dl");
                    CloseOpen("dd", "dl");
                }
                if (BlockTags.Contains(name))
                {
                    // Example: "<p>a<div>b" closes the p, so the div becomes its sibling rather
                    // than its child.
                    CloseOpen("p", BlockContainers.ToArray());
                }
            }

            /// <summary>Closes the nearest open element named name unless a boundary comes first.</summary>
            private void CloseOpen(string name, params string[] boundaries)
            {
                // Stops before index 0 so the root is never removed. Removing from i pops the
                // matched element and everything opened inside it.
                for (int i = _open.Count - 1; i > 0; i--)
                {
                    if (_open[i].Name == name)
                    {
                        _open.RemoveRange(i, _open.Count - i);
                        return;
                    }
                    if (boundaries.Contains(_open[i].Name))
                    {
                        return;
                    }
                }
            }

            private void CloseElement(string name)
            {
                // A closing tag with no open match is ignored. One with a match also closes
                // whatever is still open inside it, e.g. "<b><i>x</b>" closes both.
                for (int i = _open.Count - 1; i > 0; i--)
                {
                    if (_open[i].Name == name)
                    {
                        _open.RemoveRange(i, _open.Count - i);
                        return;
                    }
                }
            }

            #region lexical analysis

            private bool AtEnd { get { return _pos >= _html.Length; } }

            private bool StartsWith(string text)
            {
                // Compares the text at the cursor without regard to case; near the end of the
                // input a remainder shorter than text does not match.
                return string.Compare(_html, _pos, text, 0, text.Length, StringComparison.OrdinalIgnoreCase) == 0;
            }

            /// <summary>Next token outside a tag: text, a tag start or a comment.</summary>
            private HtmlTokenType Next(out string value)
            {
                value = null;
                if (AtEnd)
                {
                    return HtmlTokenType.EOF;
                }
                if (_html[_pos] == '<')
                {
                    // A comment runs to "-->", or to the end of the input if it is never closed.
                    // Doctype and processing instructions run to the next '>'.
                    if (StartsWith("<!--"))
                    {
                        int end = _html.IndexOf("-->", _pos + 4, StringComparison.Ordinal);
                        _pos = end < 0 ? _html.Length : end + 3;
                        return HtmlTokenType.Comment;
                    }
                    if (StartsWith("<!") || StartsWith("<?"))
                    {
                        int end = _html.IndexOf('>', _pos);
                        _pos = end < 0 ? _html.Length : end + 1;
                        return HtmlTokenType.Comment;
                    }
                    // A tag needs a letter right after "<" or "</", so "a < b" and "</>" stay
                    // text.
                    bool closing = _pos + 1 < _html.Length && _html[_pos + 1] == '/';
                    int nameStart = _pos + (closing ? 2 : 1);
                    if (nameStart < _html.Length && char.IsLetter(_html[nameStart]))
                    {
                        _pos = nameStart;
                        value = ReadName();
                        return closing ? HtmlTokenType.ClosingTagStart : HtmlTokenType.OpeningTagStart;
                    }
                }
                // A '<' that starts no tag is text.
                int next = _html.IndexOf('<', _pos + 1);
                if (next < 0)
                {
                    next = _html.Length;
                }
                value = _html.Substring(_pos, next - _pos);
                _pos = next;
                return HtmlTokenType.Text;
            }

            /// <summary>Next token inside a tag: attribute name, '=', value, or the tag's end.</summary>
            private HtmlTokenType NextInTag(out string value)
            {
                value = null;
                // Lone slashes, as in "<a / href=x>", are skipped; only "/>" ends the tag as
                // self-closing.
                while (!AtEnd && (char.IsWhiteSpace(_html[_pos]) || (_html[_pos] == '/' && !StartsWith("/>"))))
                {
                    _pos++;
                }
                if (AtEnd)
                {
                    return HtmlTokenType.EOF;
                }
                char c = _html[_pos];
                if (c == '>')
                {
                    _pos++;
                    return HtmlTokenType.TagEnd;
                }
                if (StartsWith("/>"))
                {
                    _pos += 2;
                    return HtmlTokenType.EmptyTagEnd;
                }
                // The '=' and the value after it come back together as a single Atom token.
                if (c == '=')
                {
                    _pos++;
                    while (!AtEnd && char.IsWhiteSpace(_html[_pos]))
                    {
                        _pos++;
                    }
                    value = ReadAttributeValue();
                    return HtmlTokenType.Atom;
                }
                int start = _pos;
                // An attribute name runs to whitespace, '=', '>' or "/>"; e.g. "disabled>" gives
                // the Name "disabled".
                while (!AtEnd && !char.IsWhiteSpace(_html[_pos]) && _html[_pos] != '=' && _html[_pos] != '>' && !StartsWith("/>"))
                {
                    _pos++;
                }
                value = _html.Substring(start, _pos - start);
                return HtmlTokenType.Name;
            }

            private string ReadName()
            {
                int start = _pos;
                // Tag names may contain letters, digits, '-', ':' and '_', e.g. "o:p" or "my-tag".
                while (!AtEnd && (char.IsLetterOrDigit(_html[_pos]) || _html[_pos] == '-' || _html[_pos] == ':' || _html[_pos] == '_'))
                {
                    _pos++;
                }
                return _html.Substring(start, _pos - start);
            }

            private string ReadAttributeValue()
            {
                if (AtEnd)
                {
                    return string.Empty;
                }
                char quote = _html[_pos];
                if (quote == '"' || quote == '\'')
                {
                    // An unterminated quote takes the rest of the input as the value; Math.Min
                    // then leaves the cursor at the end.
                    int end = _html.IndexOf(quote, _pos + 1);
                    if (end < 0)
                    {
                        end = _html.Length;
                    }
                    string quoted = _html.Substring(_pos + 1, end - _pos - 1);
                    _pos = Math.Min(end + 1, _html.Length);
                    return quoted;
                }
                int start = _pos;
                // An unquoted value ends at whitespace or '>'.
                while (!AtEnd && !char.IsWhiteSpace(_html[_pos]) && _html[_pos] != '>')
                {
                    _pos++;
                }
                return _html.Substring(start, _pos - start);
            }

            private void SkipToTagEnd()
            {
                int end = _html.IndexOf('>', _pos);
                _pos = end < 0 ? _html.Length : end + 1;
            }

            private string ReadRawText(string name)
            {
                // Looks for "</name" in any case and leaves the cursor before it, so Run reads
                // that closing tag next.
                int end = _html.IndexOf("</" + name, _pos, StringComparison.OrdinalIgnoreCase);
                if (end < 0)
                {
                    end = _html.Length;
                }
                string raw = _html.Substring(_pos, end - _pos);
                _pos = end;
                return raw;
            }

            #endregion
        }

        #endregion

        #region XAML

        /// <summary>
        /// Holds whitespace state for one conversion; ConvertHtmlToXaml creates a new builder on
        /// each call.
        /// </summary>
        private class XamlBuilder
        {
            /// <summary>
            /// Matches the HTML whitespace characters that AddText collapses into one space.
            /// </summary>
            private static readonly Regex Spaces = new Regex("[ \t\r\n\f]+");
            /// <summary>
            /// True when the last output ended in a space or at a line start, so the next leading
            /// space is dropped. It starts true, so a paragraph never opens with a space.
            /// </summary>
            private bool _lastWasSpace = true;

            public void AddBlocks(XElement container, IEnumerable<HtmlNode> nodes)
            {
                // Consecutive text and inline nodes collect in one paragraph until the next block
                // node flushes it.
                XElement paragraph = null;
                foreach (var node in nodes)
                {
                    if (!node.IsText && DroppedTags.Contains(node.Name))
                    {
                        continue;
                    }
                    if (node.IsText || !BlockTags.Contains(node.Name))
                    {
                        if (paragraph == null)
                        {
                            // Whitespace-only text does not open a paragraph, so indentation
                            // between blocks makes no empty paragraphs. Once a paragraph is open,
                            // such text becomes a space.
                            if (node.IsText && Spaces.Replace(node.Text, string.Empty).Length == 0)
                            {
                                continue;
                            }
                            paragraph = new XElement(Xaml + "Paragraph");
                            // Reset for each new paragraph, because the output before it ended a
                            // block.
                            _lastWasSpace = true;
                        }
                        AddInline(paragraph, node, false, false);
                        continue;
                    }
                    FinishLooseParagraph(container, paragraph);
                    paragraph = null;
                    AddBlock(container, node);
                }
                FinishLooseParagraph(container, paragraph);
            }

            /// <summary>Text between blocks gets a paragraph unless it is only white space.</summary>
            private static void FinishLooseParagraph(XElement container, XElement paragraph)
            {
                // Trim(' ') is enough because AddText has already collapsed whitespace to spaces.
                // A paragraph holding only elements, such as a LineBreak or an image, is still
                // kept.
                if (paragraph != null && (paragraph.HasElements || paragraph.Value.Trim(' ').Length > 0))
                {
                    container.Add(paragraph);
                }
            }

            private void AddBlock(XElement container, HtmlNode node)
            {
                switch (node.Name)
                {
                    // Wrappers, and table parts reached outside AddTable, add their children
                    // straight to the container without an element of their own.
                    case "html":
                    case "body":
                    case "thead":
                    case "tbody":
                    case "tfoot":
                    case "tr":
                    case "td":
                    case "th":
                        AddBlocks(container, node.Children);
                        break;
                    case "ul":
                    case "ol":
                    case "li":
                        AddList(container, node);
                        break;
                    case "table":
                        AddTable(container, node);
                        break;
                    case "hr":
                        // A horizontal rule becomes an empty paragraph with only a bottom border.
                        container.Add(new XElement(Xaml + "Paragraph",
                            new XAttribute("BorderBrush", "Gray"), new XAttribute("BorderThickness", "0,0,0,1")));
                        break;
                    case "div":
                    case "section":
                    case "article":
                    case "header":
                    case "footer":
                    case "nav":
                    case "form":
                    case "main":
                    case "aside":
                    case "figure":
                    case "center":
                    case "blockquote":
                    case "dl":
                        // Grouping elements become a Section that carries their style; a Section
                        // that ends up with no blocks is left out.
                        var section = new XElement(Xaml + "Section");
                        ApplyStyle(section, node, true);
                        if (node.Name == "center")
                        {
                            section.SetAttributeValue("TextAlignment", "Center");
                        }
                        if (node.Name == "blockquote")
                        {
                            section.SetAttributeValue("Margin", "20,0,0,0");
                        }
                        AddBlocks(section, node.Children);
                        if (section.HasElements)
                        {
                            container.Add(section);
                        }
                        break;
                    default:
                        // p, h1..h6, pre, dt, dd, address, figcaption, caption.
                        var paragraph = new XElement(Xaml + "Paragraph");
                        ApplyStyle(paragraph, node, true);
                        int level;
                        // Only h1 to h6 reach this branch; e.g. "h3" gives level 3 and FontSize
                        // 18.
                        if (node.Name.Length == 2 && node.Name[0] == 'h' && int.TryParse(node.Name.Substring(1), out level))
                        {
                            paragraph.SetAttributeValue("FontWeight", "Bold");
                            paragraph.SetAttributeValue("FontSize", new[] { 24, 20, 18, 16, 14, 12 }[level - 1]);
                        }
                        bool pre = node.Name == "pre";
                        if (pre)
                        {
                            // Line breaks inside pre come from AddText's pre mode, which is passed
                            // down to every inline descendant.
                            paragraph.SetAttributeValue("FontFamily", "Consolas");
                        }
                        // Each block paragraph starts with no pending space, so leading whitespace
                        // inside it is dropped.
                        _lastWasSpace = true;
                        foreach (var child in node.Children)
                        {
                            AddInline(paragraph, child, pre, false);
                        }
                        container.Add(paragraph);
                        break;
                }
            }

            private void AddList(XElement container, HtmlNode node)
            {
                // A stray li outside any list is handled as a one-item list with Disc markers.
                var list = new XElement(Xaml + "List",
                    new XAttribute("MarkerStyle", node.Name == "ol" ? "Decimal" : "Disc"));
                IEnumerable<HtmlNode> items = node.Name == "li" ? new[] { node } : node.Children;
                foreach (var item in items)
                {
                    if (item.IsText && Spaces.Replace(item.Text, string.Empty).Length == 0)
                    {
                        continue;
                    }
                    var listItem = new XElement(Xaml + "ListItem");
                    // A non-li child of a list gets a ListItem of its own; an item that stays
                    // empty receives an empty Paragraph.
                    AddBlocks(listItem, item.Name == "li" ? item.Children : new List<HtmlNode> { item });
                    if (!listItem.HasElements)
                    {
                        listItem.Add(new XElement(Xaml + "Paragraph"));
                    }
                    list.Add(listItem);
                }
                if (list.HasElements)
                {
                    container.Add(list);
                }
            }

            private void AddTable(XElement container, HtmlNode node)
            {
                var rowGroup = new XElement(Xaml + "TableRowGroup");
                // Rows placed directly in the table come first, followed by the rows of each
                // thead, tbody and tfoot in the order they appear.
                var rows = node.Children.Where(c => c.Name == "tr")
                    .Concat(node.Children.Where(c => c.Name == "thead" || c.Name == "tbody" || c.Name == "tfoot")
                        .SelectMany(g => g.Children.Where(c => c.Name == "tr")));
                foreach (var row in rows)
                {
                    var tableRow = new XElement(Xaml + "TableRow");
                    // Only td and th become cells; any other child of a row is not shown.
                    foreach (var cell in row.Children.Where(c => c.Name == "td" || c.Name == "th"))
                    {
                        var tableCell = new XElement(Xaml + "TableCell",
                            new XAttribute("BorderBrush", "#FFC0C0C0"), new XAttribute("BorderThickness", "0.5"), new XAttribute("Padding", "4,2"));
                        if (cell.Name == "th")
                        {
                            tableCell.SetAttributeValue("FontWeight", "Bold");
                        }
                        AddBlocks(tableCell, cell.Children);
                        if (!tableCell.HasElements)
                        {
                            tableCell.Add(new XElement(Xaml + "Paragraph"));
                        }
                        tableRow.Add(tableCell);
                    }
                    if (tableRow.HasElements)
                    {
                        rowGroup.Add(tableRow);
                    }
                }
                if (rowGroup.HasElements)
                {
                    // CellSpacing 0 lets the borders of neighbouring cells meet.
                    container.Add(new XElement(Xaml + "Table", new XAttribute("CellSpacing", "0"), rowGroup));
                }
                // A caption or stray text inside the table is kept below it.
                AddBlocks(container, node.Children.Where(c => c.Name != "tr" && c.Name != "thead" && c.Name != "tbody" && c.Name != "tfoot"));
            }

            private void AddInline(XElement parent, HtmlNode node, bool pre, bool inLink)
            {
                if (node.IsText)
                {
                    AddText(parent, node.Text, pre);
                    return;
                }
                if (DroppedTags.Contains(node.Name))
                {
                    return;
                }
                XElement inline;
                switch (node.Name)
                {
                    case "br":
                        parent.Add(new XElement(Xaml + "LineBreak"));
                        _lastWasSpace = true;
                        return;
                    case "img":
                        AddImage(parent, node);
                        return;
                    case "b":
                    case "strong":
                        inline = new XElement(Xaml + "Bold");
                        break;
                    case "i":
                    case "em":
                    case "cite":
                    case "var":
                    case "dfn":
                        inline = new XElement(Xaml + "Italic");
                        break;
                    case "u":
                    case "ins":
                        inline = new XElement(Xaml + "Underline");
                        break;
                    case "a":
                        Uri uri;
                        string href = node.Attr("href");
                        // Only the outermost link becomes a Hyperlink. An a inside it, or one
                        // whose href is missing or not a URI, becomes a plain Span that still
                        // shows its text.
                        if (!inLink && href != null && Uri.TryCreate(href.Trim(), UriKind.RelativeOrAbsolute, out uri))
                        {
                            inline = new XElement(Xaml + "Hyperlink");
                            SetAttribute(inline, "NavigateUri", href.Trim());
                            inLink = true;
                        }
                        else
                        {
                            inline = new XElement(Xaml + "Span");
                        }
                        break;
                    default:
                        inline = new XElement(Xaml + "Span");
                        switch (node.Name)
                        {
                            case "s":
                            case "strike":
                            case "del":
                                inline.SetAttributeValue("TextDecorations", "Strikethrough");
                                break;
                            case "sub":
                                inline.SetAttributeValue("BaselineAlignment", "Subscript");
                                break;
                            case "sup":
                                inline.SetAttributeValue("BaselineAlignment", "Superscript");
                                break;
                            case "code":
                            case "kbd":
                            case "tt":
                            case "samp":
                                inline.SetAttributeValue("FontFamily", "Consolas");
                                break;
                            case "mark":
                                inline.SetAttributeValue("Background", "Yellow");
                                break;
                        }
                        break;
                }
                // Inline styles go on the wrapper element; alignment is not applied because
                // isBlock is false here.
                ApplyStyle(inline, node, false);
                parent.Add(inline);
                foreach (var child in node.Children)
                {
                    // A pre nested inside inline content switches all of its descendants to pre
                    // mode.
                    AddInline(inline, child, pre || node.Name == "pre", inLink);
                }
                // A block that turns up inside a paragraph ends its line.
                if (BlockTags.Contains(node.Name) && !_lastWasSpace)
                {
                    parent.Add(new XElement(Xaml + "LineBreak"));
                    _lastWasSpace = true;
                }
            }

            private void AddText(XElement parent, string text, bool pre)
            {
                // Characters XML cannot hold are removed before any other step.
                text = XmlSafe(text);
                if (pre)
                {
                    // In pre mode spaces are kept and each newline becomes a LineBreak; e.g.
                    // "a\n\nb" gives a, LineBreak, LineBreak, b.
                    string[] lines = text.Replace("\r\n", "\n").Split('\n');
                    for (int i = 0; i < lines.Length; i++)
                    {
                        if (i > 0)
                        {
                            parent.Add(new XElement(Xaml + "LineBreak"));
                        }
                        if (lines[i].Length > 0)
                        {
                            parent.Add(lines[i]);
                        }
                    }
                    _lastWasSpace = false;
                    return;
                }
                // Example: after text ending in a space, "  Hello \n world " becomes " Hello world
                // ", then loses its leading space, and _lastWasSpace stays true.
                text = Spaces.Replace(text, " ");
                if (_lastWasSpace && text.StartsWith(" "))
                {
                    text = text.Substring(1);
                }
                if (text.Length == 0)
                {
                    return;
                }
                parent.Add(text);
                _lastWasSpace = text.EndsWith(" ");
            }

            private void AddImage(XElement parent, HtmlNode node)
            {
                Uri uri;
                string src = (node.Attr("src") ?? string.Empty).Trim();
                // Only images that can be loaded from an absolute address; others would make the
                // whole document fail to load.
                if (!Uri.TryCreate(src, UriKind.Absolute, out uri)
                    || !(uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeFile))
                {
                    return;
                }
                var image = new XElement(Xaml + "Image", new XAttribute("Stretch", "Uniform"));
                SetAttribute(image, "Source", uri.AbsoluteUri);
                var style = ParseStyle(node.Attr("style"));
                // Pixel sizes only: the attribute wins over the style, width="120px" gives 120,
                // and "50%" gives no Width.
                string width = Length(node.Attr("width")) ?? Length(Get(style, "width"));
                string height = Length(node.Attr("height")) ?? Length(Get(style, "height"));
                if (width != null)
                {
                    image.SetAttributeValue("Width", width);
                }
                if (height != null)
                {
                    image.SetAttributeValue("Height", height);
                }
                // An Image is a UIElement, so it can enter inline content only through an
                // InlineUIContainer.
                parent.Add(new XElement(Xaml + "InlineUIContainer", image));
                _lastWasSpace = false;
            }

            /// <summary>The align attribute and the inline CSS that FlowDocument elements can show.</summary>
            private static void ApplyStyle(XElement element, HtmlNode node, bool isBlock)
            {
                var style = ParseStyle(node.Attr("style"));
                // A font element's color attribute counts only when the style sets no color;
                // values that Color cannot read are skipped.
                string color = Color(Get(style, "color") ?? (node.Name == "font" ? node.Attr("color") : null));
                if (color != null)
                {
                    element.SetAttributeValue("Foreground", color);
                }
                string background = Color(Get(style, "background-color"));
                if (background != null)
                {
                    element.SetAttributeValue("Background", background);
                }
                string weight = Get(style, "font-weight");
                // Only the bold keywords and weights 700 to 900 give bold; the values arrive
                // lower-cased from ParseStyle.
                if (weight == "bold" || weight == "bolder" || weight == "700" || weight == "800" || weight == "900")
                {
                    element.SetAttributeValue("FontWeight", "Bold");
                }
                if (Get(style, "font-style") == "italic")
                {
                    element.SetAttributeValue("FontStyle", "Italic");
                }
                // A Section has no text decorations of its own.
                string decoration = element.Name.LocalName == "Section" ? string.Empty : Get(style, "text-decoration") ?? string.Empty;
                if (decoration.Contains("underline"))
                {
                    element.SetAttributeValue("TextDecorations", "Underline");
                }
                else if (decoration.Contains("line-through"))
                {
                    element.SetAttributeValue("TextDecorations", "Strikethrough");
                }
                // A CSS font-size wins over a font element's size attribute.
                string size = FontSize(Get(style, "font-size"), node.Name == "font" ? node.Attr("size") : null);
                if (size != null)
                {
                    element.SetAttributeValue("FontSize", size);
                }
                if (isBlock)
                {
                    // text-align from the style wins over the align attribute. E.g. align="CENTER"
                    // gives TextAlignment Center, while an unknown value such as "start" sets
                    // nothing.
                    string align = Get(style, "text-align") ?? (node.Attr("align") ?? string.Empty).Trim().ToLowerInvariant();
                    switch (align)
                    {
                        case "left":
                        case "right":
                        case "center":
                        case "justify":
                            element.SetAttributeValue("TextAlignment", char.ToUpperInvariant(align[0]) + align.Substring(1));
                            break;
                    }
                }
            }

            private static Dictionary<string, string> ParseStyle(string style)
            {
                var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                if (string.IsNullOrEmpty(style))
                {
                    return result;
                }
                foreach (string declaration in style.Split(';'))
                {
                    int colon = declaration.IndexOf(':');
                    if (colon > 0)
                    {
                        // Example: "COLOR: Red !important" stores the key "COLOR", looked up
                        // without regard to case, with the value "red". A later duplicate
                        // overwrites an earlier one, and a declaration with nothing before its
                        // colon is skipped.
                        result[declaration.Substring(0, colon).Trim()] = declaration.Substring(colon + 1).Replace("!important", string.Empty).Trim().ToLowerInvariant();
                    }
                }
                return result;
            }

            private static string Get(Dictionary<string, string> style, string name)
            {
                string value;
                // An empty declaration value reads as absent.
                return style.TryGetValue(name, out value) && value.Length > 0 ? value : null;
            }

            private static readonly string[] NamedColors =
            {
                "Black", "White", "Red", "Green", "Blue", "Yellow", "Gray", "Orange", "Purple", "Silver",
                "Maroon", "Navy", "Olive", "Teal", "Lime", "Aqua", "Fuchsia", "Pink", "Brown"
            };

            /// <summary>A CSS colour as a XAML brush value, or null when it cannot be read.</summary>
            private static string Color(string value)
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    return null;
                }
                value = value.Trim();
                // Three-digit hex is doubled digit by digit, e.g. "#0f8" gives "#00FF88".
                var hex = Regex.Match(value, "^#([0-9a-fA-F]{3}|[0-9a-fA-F]{6})$");
                if (hex.Success)
                {
                    string digits = hex.Groups[1].Value;
                    if (digits.Length == 3)
                    {
                        digits = new string(new[] { digits[0], digits[0], digits[1], digits[1], digits[2], digits[2] });
                    }
                    return "#" + digits.ToUpperInvariant();
                }
                // rgb() and rgba() become hex with each channel capped at 255, e.g. "rgb(300, 0,
                // 16)" gives "#FF0010". An alpha part is accepted but does not appear in the
                // result.
                var rgb = Regex.Match(value, @"^rgba?\(\s*(\d{1,3})\s*,\s*(\d{1,3})\s*,\s*(\d{1,3})\s*(,[^)]*)?\)$", RegexOptions.IgnoreCase);
                if (rgb.Success)
                {
                    var sb = new StringBuilder("#");
                    for (int i = 1; i <= 3; i++)
                    {
                        sb.Append(Math.Min(255, int.Parse(rgb.Groups[i].Value, CultureInfo.InvariantCulture)).ToString("X2"));
                    }
                    return sb.ToString();
                }
                if (string.Equals(value, "grey", StringComparison.OrdinalIgnoreCase))
                {
                    return "Gray";
                }
                // Colour names outside this list return null, so the attribute is left out.
                return NamedColors.FirstOrDefault(n => string.Equals(n, value, StringComparison.OrdinalIgnoreCase));
            }

            /// <summary>A CSS size in px or pt, or an HTML font size 1..7, in device-independent pixels.</summary>
            private static string FontSize(string cssSize, string htmlSize)
            {
                if (cssSize != null)
                {
                    // cssSize is already lower-case from ParseStyle. E.g. "12pt" converts to
                    // 12*96/72 = 16, "13.5px" stays 13.5, a bare number counts as pixels, and
                    // "1.2em" falls through to the HTML size.
                    var match = Regex.Match(cssSize, @"^(\d+(\.\d+)?)\s*(px|pt)?$");
                    if (match.Success)
                    {
                        double size = double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
                        if (match.Groups[3].Value == "pt")
                        {
                            size = size * 96 / 72;
                        }
                        // A zero size returns null at once, without trying the HTML size.
                        return size > 0 ? size.ToString("0.##", CultureInfo.InvariantCulture) : null;
                    }
                }
                int htmlLevel;
                if (htmlSize != null && int.TryParse(htmlSize.Trim(), out htmlLevel) && htmlLevel >= 1 && htmlLevel <= 7)
                {
                    // HTML sizes 1 to 7 map to fixed pixel sizes, e.g. size="3" gives 16.
                    return new[] { "10", "13", "16", "18", "24", "32", "48" }[htmlLevel - 1];
                }
                return null;
            }

            /// <summary>A width or height given in pixels, or null.</summary>
            private static string Length(string value)
            {
                if (value == null)
                {
                    return null;
                }
                var match = Regex.Match(value.Trim(), @"^(\d+(\.\d+)?)(px)?$");
                // The number comes back as written, e.g. "120px" gives "120"; zero gives null.
                return match.Success && double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture) > 0 ? match.Groups[1].Value : null;
            }

            /// <summary>XAML reads an attribute value that starts with '{' as a markup extension.</summary>
            private static void SetAttribute(XElement element, string name, string value)
            {
                value = XmlSafe(value);
                // Example: a value "{x}" is written as "{}{x}", the escape that keeps it literal.
                element.SetAttributeValue(name, value.StartsWith("{") ? "{}" + value : value);
            }

            private static string XmlSafe(string text)
            {
                var sb = new StringBuilder(text.Length);
                for (int i = 0; i < text.Length; i++)
                {
                    // Keeps valid XML characters and well-formed surrogate pairs (high then low).
                    // Anything else, such as a control code or a lone surrogate, is dropped so
                    // that XElement can write the text.
                    if (XmlConvert.IsXmlChar(text[i]))
                    {
                        sb.Append(text[i]);
                    }
                    else if (i + 1 < text.Length && XmlConvert.IsXmlSurrogatePair(text[i + 1], text[i]))
                    {
                        sb.Append(text, i, 2);
                        i++;
                    }
                }
                return sb.ToString();
            }
        }

        #endregion
    }
}
