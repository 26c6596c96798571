using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.RestfulService.Issue.Model;
using Newtonsoft.Json.Linq;
using Xunit;
using static LANTAVO.Tests.TestRuns;

namespace LANTAVO.Tests
{
    /// <summary>
    /// 014's pop-up (a WPF window, not made under Mono) fetches the issue counters on load; this
    /// makes its call, with its arguments, against the stand-in.
    /// </summary>
    [Collection(BackendFixture.Collection)]
    public class AnnTopPushTests
    {
        private readonly BackendFixture _backend;

        public AnnTopPushTests(BackendFixture backend)
        {
            _backend = backend;
            backend.Server.Reset();
        }

        [Fact]
        public void TheCounters_AreCountedOverTheCompanysIssuesByStatus()
        {
            var user = _backend.Store.AddUser("toppush.user", "pw", "SC400");
            var token = _backend.Store.IssueToken(user);
            var issues = _backend.Store.Table("issues");
            foreach (var status in new[] { "N", "N", "C", "T", "Y", "P" })
            {
                issues.Add(new JObject { ["userId"] = user.UserId, ["serviceCode"] = "SC400", ["issueType"] = "P", ["issueStatus"] = status });
            }
            issues.Add(new JObject { ["userId"] = "other", ["serviceCode"] = "SC999", ["issueType"] = "P", ["issueStatus"] = "N" });

            // TopPushWindow.GetIssueCount: user, token, no product, type "P", no region, the session's service code.
            var data = Run(new IssueService().GetIssueCount(user.UserId, token, string.Empty, "P", string.Empty, "SC400", "", false));

            Assert.Equal("0", data.Code);
            var count = data.IssueCount;
            Assert.Equal(2, count.ProcessingIssuesCount);
            Assert.Equal(1, count.WaitingIssuesCount);
            Assert.Equal(1, count.ApprovingIssuesCount);
            Assert.Equal(1, count.ClosedIssuesCount);
            Assert.Equal(1, count.WaitingEvaluatedIssuesCount);
            Assert.Equal(1, count.EvaluatedIssuesCount);
        }
    }
}
