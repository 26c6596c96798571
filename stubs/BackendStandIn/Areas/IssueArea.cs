// Stand-in for the REST backend: issues (issue service). A submitted issue is kept as sent, with
// the issue id, submitter, submit time and status the backend assigns; it is then listed and read
// back by id.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BackendStandIn.Areas
{
    public class IssueArea : IArea
    {
        public void Register(BackendServer server)
        {
            // SubmitIssue: query way, userId, token; JSON body the client's Issue. Data = issue id.
            server.Post("/issueservice/api/issues", r =>
            {
                var caller = Reply.Caller(r);
                if (caller == null) return Reply.Unauthorized();
                var issue = r.Json as JObject;
                if (issue == null) return Reply.Fail("-400", "issue body missing");
                // A trial issue past the customer's trial limit (IssueSubmitArea) is refused with code "2".
                if (RecordTable.Text(issue, "isTrial") == "true" && IssueSubmitArea.TrialRemaining(r.Store, RecordTable.Text(issue, "serviceCode"), RecordTable.Text(issue, "productCode")) <= 0) return Reply.Fail("2", "trial issue limit reached");
                var id = r.Store.NextId();
                issue["id"] = id;
                issue["issueId"] = id;
                issue["userId"] = string.IsNullOrEmpty(r.Q("userId")) ? caller.UserId : r.Q("userId");
                issue["submitWay"] = r.Q("way") ?? RecordTable.Text(issue, "submitWay");
                issue["submitTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                if (string.IsNullOrEmpty(RecordTable.Text(issue, "issueStatus"))) issue["issueStatus"] = "I";
                if (string.IsNullOrEmpty(RecordTable.Text(issue, "serviceCode"))) issue["serviceCode"] = caller.ServiceCode;
                r.Store.Table("issues").Add(issue);
                return Reply.Ok(null, id.ToString());
            });

            // GetIssues: product, status ("" = all), page (from 1), size, token, issueType,
            // serviceCode; without a service code the caller's own issues.
            server.Get("/issueservice/api/issues", r =>
            {
                var caller = Reply.Caller(r);
                if (caller == null) return Reply.Unauthorized();
                string serviceCode = r.Q("serviceCode"), product = r.Q("product"), status = r.Q("status"), issueType = r.Q("issueType");
                var rows = r.Store.Table("issues").Where(i =>
                    (string.IsNullOrEmpty(serviceCode) ? RecordTable.Text(i, "userId") == caller.UserId : RecordTable.Text(i, "serviceCode") == serviceCode)
                    && (string.IsNullOrEmpty(product) || RecordTable.Text(i, "productCode") == product)
                    && (string.IsNullOrEmpty(issueType) || RecordTable.Text(i, "issueType") == issueType)
                    && (string.IsNullOrEmpty(status) || status.Equals("all", StringComparison.OrdinalIgnoreCase)
                        || status.Split(',').Contains(RecordTable.Text(i, "issueStatus"))))
                    .OrderByDescending(i => (long)i["id"]);
                return Reply.Ok(new JObject { ["issues"] = new JArray(Reply.Page(rows, r.Q("page"), r.Q("size"), 1)) });
            });

            // GetIssueProgress: the issue with its progress records.
            server.Get("/issueservice/api/issues/{issueId}/progress", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var issue = r.Store.Table("issues").Find(r.Route("issueId"), "issueId");
                if (issue == null) return Reply.Fail("-300", "issue not found");
                return Reply.Ok(new JObject { ["issue"] = issue });
            });
        }
    }
}
