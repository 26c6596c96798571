/*
 * Checks how the search window reads its command line into SearchArgs and makes its two
 * knowledge-base calls against the backend fixture. The constructor seeds a user, a token and
 * three articles, and Start builds and parses the command line. Each test then calls Search or
 * GetDetail through TestRuns.Run and checks the articles that come back.
 */
using System.Text;
using LANTAVO.Common;
using LANTAVO.Common.Command;
using LANTAVO.Desktop.Client.Search;
using LANTAVO.Desktop.RestfulService.KnowledgeBase.Model;
using LANTAVO.Desktop.WPF.Utility;
using Newtonsoft.Json.Linq;
using Xunit;
using static LANTAVO.Tests.TestRuns;

namespace LANTAVO.Tests
{
    /// <summary>
    /// 015's window (WPF, not made under Mono) reads its command line into SearchArgs and makes
    /// its two knowledge-base calls through it; these tests do the same against the stand-in.
    /// </summary>
    [Collection(BackendFixture.Collection)]
    public class SearchTests
    {
        /// <summary>
        /// Not read by the tests; the constructor uses the fixture's server and store through its
        /// parameter.
        /// </summary>
        private readonly BackendFixture _backend;
        private readonly string _userId;
        private readonly string _token;

        /// <summary>
        /// xUnit builds a new instance for every test, so each test resets the server and seeds its
        /// own user and articles.
        /// </summary>
        public SearchTests(BackendFixture backend)
        {
            _backend = backend;
            backend.Server.Reset();
            var user = backend.Store.AddUser("search.user", "pw", "SC300");
            _userId = user.UserId;
            _token = backend.Store.IssueToken(user);
            var articles = backend.Store.Table("knowledge");
            // Article 501 matches "vpn" and the user's product P300, 502 matches "vpn" on P999,
            // and 503 is on P300 without "vpn"; a "vpn" search for P300 should therefore return
            // 501 alone.
            articles.Add(new JObject { ["knowledgeBaseId"] = 501, ["title"] = "Reset the VPN client", ["content"] = "Open the settings and reset.", ["knowledgeBaseCategory"] = "0", ["productCode"] = "P300" });
            articles.Add(new JObject { ["knowledgeBaseId"] = 502, ["title"] = "VPN on another product", ["content"] = "Other.", ["knowledgeBaseCategory"] = "0", ["productCode"] = "P999" });
            articles.Add(new JObject { ["knowledgeBaseId"] = 503, ["title"] = "Printing invoices", ["content"] = "Use the print menu.", ["knowledgeBaseCategory"] = "1", ["productCode"] = "P300" });
        }

        /// <summary>The command line as the shell's SearchCommand and the IM controls build it.</summary>
        private SearchArgs Start(string showDetail, string extra)
        {
            // The line is split on every single space, so the user name "Search User" is sent as
            // Base64 to keep it in one token; extra goes at the end.
            var line = "-showdetail " + showDetail + " -u " + _userId + " -username " + Base64Helper.EncodeBase64(Encoding.UTF8, "Search User")
                + " -at " + _token + " -product P300 " + extra;
            return SearchArgs.Parse(CommandLine.Parse(line.Split(' ')));
        }

        [Fact]
        public void TheQuestionOfTheCommandLine_FindsTheArticlesOfTheUsersProduct()
        {
            // The search text also goes as Base64, and the assert shows that SearchArgs hands it
            // back decoded as "vpn".
            var args = Start("N", "-st " + Base64Helper.EncodeBase64(Encoding.UTF8, "vpn"));
            Assert.Equal("vpn", args.SearchText);

            // Run fails the test when the request reports an error; code "0" is the success code
            // this test expects.
            var found = Run(args.Search(args.SearchText));
            Assert.Equal("0", found.Code);
            // Single passes only when article 502 is left out, since it has the same word on
            // another product.
            var article = Assert.Single(found.KnowledgeBaseInfos);
            Assert.Equal(501, article.KnowledgeBaseId);
            Assert.Equal("Reset the VPN client", article.Title);
        }

        [Fact]
        public void ShowDetail_ReadsTheArticleOfKi()
        {
            // "Y" turns ShowDetail on, and -ki carries the article id that GetDetail is asked for.
            var args = Start("Y", "-ki 503");
            Assert.True(args.ShowDetail);

            var detail = Run(args.GetDetail(args.KnowledgeBaseId));
            Assert.Equal("Use the print menu.", Assert.Single(detail.KnowledgeBaseInfos).Content);
        }
    }
}
