// Stand-in for the REST backend: the issue counters (issue service) the login pop-up shows,
// counted by status over the issues IssueArea keeps (status letters of the client's IssueStatus:
// I submitted, C waiting for service, T to approve, N processing, Y closed awaiting evaluation,
// D returned, P evaluated, V invalid), of the issues that meet the viewer's condition_TW
// (IssueViewArea.Meets). The issues with leave messages, update files, licence files and the
// caller's collected issues are counted over all the issues selected without that condition.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BackendStandIn.Areas
{
    public class IssueCountArea : IArea
    {
        public void Register(BackendServer server)
        {
            // GetIssueCount: userId, product, token, issueType, serviceRegion, serviceCode,
            // condition_TW, condition_check_TW; with a service code the company's issues, else the
            // caller's own (as GetIssues lists them).
            server.Get("/issueservice/api/issues/count", r =>
            {
                var caller = Reply.Caller(r);
                if (caller == null) return Reply.Unauthorized();
                string serviceCode = r.Q("serviceCode"), product = r.Q("product"), issueType = r.Q("issueType");
                var issues = r.Store.Table("issues").Where(i =>
                    (string.IsNullOrEmpty(serviceCode) ? RecordTable.Text(i, "userId") == caller.UserId : RecordTable.Text(i, "serviceCode") == serviceCode)
                    && (string.IsNullOrEmpty(product) || RecordTable.Text(i, "productCode") == product)
                    && (string.IsNullOrEmpty(issueType) || RecordTable.Text(i, "issueType") == issueType));
                var statuses = issues.Where(i => IssueViewArea.Meets(r.Store, i, r.Q("condition_TW"), r.Q("condition_check_TW") == "1"))
                    .Select(i => RecordTable.Text(i, "issueStatus")).ToList();
                Func<string, int> count = letters => statuses.Count(s => s != null && s.Length == 1 && letters.Contains(s));
                var counts = new JObject
                {
                    ["issuesCount"] = count("ICTND"),
                    ["closedIssuesCount"] = count("Y"),
                    ["processingIssuesCount"] = count("N"),
                    ["returnedIssuesCount"] = count("D"),
                    ["waitingIssuesCount"] = count("IC"),
                    ["approvingIssuesCount"] = count("T"),
                    ["evaluatedIssuesCount"] = count("P"),
                    ["invalidIssuesCount"] = count("V"),
                    ["waitingEvaluatedIssuesCount"] = count("Y")
                };
                IssueViewArea.AddConditionCounts(counts, r.Store, issues, caller.UserId);
                return Reply.Ok(new JObject { ["issueCount"] = counts });
            });
        }
    }
}
