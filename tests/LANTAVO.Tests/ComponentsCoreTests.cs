/*
 * Checks two core helpers without a backend. HtmlToXamlConverter turns announcement HTML into XAML
 * that XElement can parse, and KnowledgeSearchCore builds the space-separated key=value argument
 * string for the knowledge search tool. The XAML assertions look up elements in the WPF
 * presentation namespace, so the converter has to place the elements they query there.
 */
using System.Linq;
using System.Xml.Linq;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core;
using Xunit;

namespace LANTAVO.Tests
{
    public class ComponentsCoreTests
    {
        /// <summary>
        /// Every element lookup is qualified with this namespace; a bare name would match nothing
        /// in the converter's output.
        /// </summary>
        private static readonly XNamespace Xaml = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        [Fact]
        public void HtmlToXamlConverter_TurnsAnAnnouncementIntoAFlowDocument()
        {
            // The &amp; inside the href must come out as a plain & in NavigateUri, and the &lt;
            // and &gt; in the list item as < and >.
            const string html = "<p>Dear <b>customer</b>,</p>\r\n<p style=\"text-align:center\">See <a href=\"https://portal.example/ann?id=1&amp;x=2\">the notice</a>"
                + "<img src=\"https://img.example/a.png\" width=\"120\"></p><ul><li>first</li><li>second &lt;2&gt;</li></ul>";

            // Passing true yields a FlowDocument root, while the malformed-HTML test passes false
            // and gets a Section.
            var doc = XElement.Parse(HtmlToXamlConverter.ConvertHtmlToXaml(html, true));

            Assert.Equal(Xaml + "FlowDocument", doc.Name);
            var paragraphs = doc.Elements(Xaml + "Paragraph").ToList();
            Assert.Equal(2, paragraphs.Count);
            // Value joins the text of all inline children, so the Bold run still reads as part of
            // "Dear customer,".
            Assert.Equal("Dear customer,", paragraphs[0].Value);
            Assert.Equal("customer", paragraphs[0].Element(Xaml + "Bold").Value);
            // The inline text-align:center style becomes the XAML attribute
            // TextAlignment="Center".
            Assert.Equal("Center", (string)paragraphs[1].Attribute("TextAlignment"));
            var link = paragraphs[1].Element(Xaml + "Hyperlink");
            Assert.Equal("https://portal.example/ann?id=1&x=2", (string)link.Attribute("NavigateUri"));
            Assert.Equal("the notice", link.Value);
            var image = paragraphs[1].Element(Xaml + "InlineUIContainer").Element(Xaml + "Image");
            Assert.Equal("https://img.example/a.png", (string)image.Attribute("Source"));
            Assert.Equal("120", (string)image.Attribute("Width"));
            var items = doc.Element(Xaml + "List").Elements(Xaml + "ListItem").Select(i => i.Value).ToArray();
            Assert.Equal(new[] { "first", "second <2>" }, items);
        }

        [Fact]
        public void HtmlToXamlConverter_KeepsTheTextOfMalformedHtml_InWellFormedXaml()
        {
            // The input mixes several problems: misnested and stray closing tags, a bare < and &,
            // paragraphs that are never closed, a script block, an image with a javascript source
            // and an href beginning with '{'.
            const string html = "<div>open <b>bold <i>both</div></b> tail</span><p>5 < 6 & 7<p>next"
                + "<script>alert('x')</script><img src=\"javascript:alert(1)\"><a href=\"{bad}\">link";

            var section = XElement.Parse(HtmlToXamlConverter.ConvertHtmlToXaml(html, false));

            Assert.Equal(Xaml + "Section", section.Name);
            // The div becomes a nested Section, and its unclosed b and i end at </div>, so the
            // Section's text is "open bold both".
            Assert.Equal("open bold both", section.Element(Xaml + "Section").Value);
            var paragraphs = section.Elements(Xaml + "Paragraph").Select(p => p.Value).ToArray();
            // "tail" lands in a paragraph of its own after the stray closers, and each unclosed
            // <p> ends where the next begins. The script text is dropped, so "next" and "link" run
            // together.
            Assert.Equal(new[] { "tail", "5 < 6 & 7", "nextlink" }, paragraphs);
            Assert.Empty(section.Descendants(Xaml + "Image"));
            // XAML would read a value starting with '{' as a markup extension.
            Assert.Equal("{}{bad}", (string)section.Descendants(Xaml + "Hyperlink").Single().Attribute("NavigateUri"));
        }

        [Fact]
        public void KnowledgeSearchParam_BuildsTheToolArguments_DroppingValuesThatWouldSplit()
        {
            // The escloud argument comes from ApplicationParameter, so the application context is
            // prepared before the string is built.
            BackendFixture.EnsureApplicationContext();
            var ui = new UserInfoParameter { userId = "u1", accessToken = "tok" };

            string param = new KnowledgeSearchCore().KnowledgeSearchParam(KnowledgeSourceType.PAD, Desktop.Components.Core.KnowledgeSearch.ModuleType.SCP, "tok",
                Desktop.Components.Core.KnowledgeSearch.OpenType.kbshare, "12 3", "kb9", "", "a?b c", ui, "Y");

            // Splitting on spaces works only because no value sent holds a raw space. The limit of
            // 2 on the '=' split keeps any '=' padding at the end of a Base64 value.
            var pairs = param.Split(' ').Where(s => s.Length > 0).Select(s => s.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => p[1]);
            Assert.StartsWith("source=PAD module=SCP token=tok op=kbshare kbid=kb9 kbcategory= ", param);
            // The opid value "12 3" contains a space that would split it into two arguments, so it
            // is left out entirely.
            Assert.False(pairs.ContainsKey("opid"));
            // The keyword "a?b c" loses its '?' and is sent Base64-encoded, which keeps its space
            // from splitting the argument list.
            Assert.Equal("ab c", Base64Helper.DecodeBase64(pairs["kbkeyword"]));
            Assert.Equal("Y", pairs["dataSource"]);
            Assert.Contains("\"u1\"", Base64Helper.DecodeBase64(pairs["ui"]));
            Assert.Equal(ApplicationParameter.EsCloudApi_V2, Base64Helper.DecodeBase64(pairs["escloud"]));
        }
    }
}
