// Stand-in for the REST backend: what the issue viewer reads besides IssueArea's routes, over the
// issues IssueArea and ErpPatchArea keep (table "issues"): the issue search (filters, the search
// items LIKE / date comparisons, sorting, pages from 1) and its counts, the update requests
// (issueType "U") and their counts, an issue's process records for the customer (its progress
// records), the leave messages of an issue (table "leaveMessages": posted, listed, marked read) and
// a customer's service information (its product from table "products", its name from table
// "customers": serviceCode, customerName).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BackendStandIn.Areas
{
    public class IssueViewArea : IArea
    {
        public void Register(BackendServer server)
        {
            // GetIssuesbydescription: query token, serviceCode; body IssuesGetRequest.
            server.Post("/issueservice/api/GetIssuesbyDescription/new", r =>
            {
                var caller = Reply.Caller(r);
                if (caller == null) return Reply.Unauthorized();
                var body = r.Json as JObject ?? new JObject();
                var rows = Search(r, caller, body, true);
                var order = body.GetValue("OrderByItems", StringComparison.OrdinalIgnoreCase) as JArray;
                var by = order == null ? null : order.OfType<JObject>().FirstOrDefault();
                IEnumerable<JObject> sorted = by == null ? rows.OrderByDescending(i => (long)i["id"])
                    : (bool)by.GetValue("IsAsc", StringComparison.OrdinalIgnoreCase) ? rows.OrderBy(i => RecordTable.Text(i, Text(by, "ColumnName")), StringComparer.Ordinal)
                    : rows.OrderByDescending(i => RecordTable.Text(i, Text(by, "ColumnName")), StringComparer.Ordinal);
                return Reply.Ok(new JObject { ["issues"] = new JArray(Reply.Page(sorted, Text(body, "Page"), Text(body, "Size"), 1)) });
            });

            // GetIssueCountbySearch: query token, serviceCode; body IssuesGetRequest without status or page.
            server.Post("/issueservice/api/issues/countbydescription/new", r =>
            {
                var caller = Reply.Caller(r);
                if (caller == null) return Reply.Unauthorized();
                return Reply.Ok(new JObject { ["issueCount"] = Counts(Search(r, caller, r.Json as JObject ?? new JObject(), false)) });
            });

            // GetUpdateRequestIssues / GetUpdateRequestIssueCount: product, status, page, size, token, issueType, serviceCode.
            server.Get("/issueservice/api/updaterequestissues", r =>
            {
                var caller = Reply.Caller(r);
                if (caller == null) return Reply.Unauthorized();
                var rows = UpdateRequests(r, caller).Where(i => string.IsNullOrEmpty(r.Q("status")) || RecordTable.Text(i, "issueStatus") == r.Q("status"));
                return Reply.Ok(new JObject { ["issues"] = new JArray(Reply.Page(rows.OrderByDescending(i => (long)i["id"]), r.Q("page"), r.Q("size"), 1)) });
            });
            server.Get("/issueservice/api/updaterequestissues/count", r =>
            {
                var caller = Reply.Caller(r);
                if (caller == null) return Reply.Unauthorized();
                return Reply.Ok(new JObject { ["issueCount"] = Counts(UpdateRequests(r, caller)) });
            });

            // GetProcessRecordForCustomer: issueId, userId, language, token; the issue's progress records.
            server.Post("/issueservice/ICaseDetailService/processRecordsForCustomer", r =>
            {
                if (Reply.Caller(r) == null) return Unauthorized();
                var issue = r.Store.Table("issues").Find(r.Q("issueId"), "issueId");
                if (issue == null) return V2(404, "issue not found");
                var progresses = (issue.GetValue("issueProgresses", StringComparison.OrdinalIgnoreCase) as JArray ?? new JArray()).OfType<JObject>();
                return V2(200, "OK", new JArray(progresses.Select((p, n) => new JObject
                {
                    ["sequenceNum"] = n + 1,
                    ["time"] = RecordTable.Text(p, "processTime"),
                    ["processorUserId"] = RecordTable.Text(p, "processor"),
                    ["processorName"] = RecordTable.Text(p, "processor"),
                    ["type"] = RecordTable.Text(p, "processType"),
                    ["message"] = RecordTable.Text(p, "description")
                })));
            });

            // SubmitIssueLeaveMessage: query userId, token; body IssueLeaveMessageInfo.
            server.Post("/issueservice/api/issues/service/contact/{issueId}", r =>
            {
                var caller = Reply.Caller(r);
                if (caller == null) return Unauthorized();
                var message = r.Json as JObject ?? new JObject();
                message["issueId"] = r.Route("issueId");
                message["submiter"] = string.IsNullOrEmpty(r.Q("userId")) ? caller.UserId : r.Q("userId");
                message["submitTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                r.Store.Table("leaveMessages").Add(message);
                return V2(200, "OK");
            });
            // GetIssueLeaveMessage: query accessToken.
            server.Get("/issueservice/api/issues/{issueId}/service/contacts", r =>
            {
                if (Reply.Caller(r) == null) return Unauthorized();
                return V2(200, "OK", new JArray(r.Store.Table("leaveMessages").Where(m => RecordTable.Text(m, "issueId") == r.Route("issueId"))));
            });
            // IssueLeaveMessageRead: query userId, accessToken; the issue's unread messages are read by the user.
            server.Put("/issueservice/api/issues/{issueId}/service/contact/read", r =>
            {
                if (Reply.Caller(r) == null) return Unauthorized();
                foreach (var m in r.Store.Table("leaveMessages").Where(m => RecordTable.Text(m, "issueId") == r.Route("issueId") && RecordTable.Text(m, "readTime") == null))
                {
                    m["readTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    m["readUser"] = r.Q("userId");
                }
                return V2(200, "OK");
            });

            // CustomerServiceInfo: the customer's product and name.
            server.Get("/userservice/api/customerserviceinfo/{serviceCode}/{productCode}", r =>
            {
                string serviceCode = r.Route("serviceCode"), productCode = r.Route("productCode");
                var product = r.Store.Table("products").Where(p => RecordTable.Text(p, "serviceCode") == serviceCode && RecordTable.Text(p, "productCode") == productCode).FirstOrDefault();
                var customer = r.Store.Table("customers").Find(serviceCode, "serviceCode");
                if (product == null) return BackendResponse.Json(JValue.CreateNull());
                return BackendResponse.Json(new JObject
                {
                    ["customerServiceCode"] = serviceCode,
                    ["customerName"] = customer == null ? null : RecordTable.Text(customer, "customerName"),
                    ["productCode"] = productCode,
                    ["productName"] = RecordTable.Text(product, "productCategory")
                });
            });
        }

        /// <summary>The issues of the service code (else the caller's own) matching the request's filters and search items.</summary>
        private static List<JObject> Search(BackendRequest r, UserRecord caller, JObject body, bool byStatus)
        {
            string serviceCode = r.Q("serviceCode"), product = Text(body, "Product"), issueType = Text(body, "IssueType"),
                region = Text(body, "ServiceRegion"), status = byStatus ? Text(body, "Status") : null;
            var items = (body.GetValue("SearchByItems", StringComparison.OrdinalIgnoreCase) as JArray ?? new JArray()).OfType<JObject>().ToList();
            return r.Store.Table("issues").Where(i =>
                (string.IsNullOrEmpty(serviceCode) ? RecordTable.Text(i, "userId") == caller.UserId : RecordTable.Text(i, "serviceCode") == serviceCode)
                && (string.IsNullOrEmpty(product) || RecordTable.Text(i, "productCode") == product)
                && (string.IsNullOrEmpty(issueType) || RecordTable.Text(i, "issueType") == issueType)
                && (string.IsNullOrEmpty(region) || RecordTable.Text(i, "serviceRegion") == region)
                && (string.IsNullOrEmpty(status) || status.Split(',').Contains(RecordTable.Text(i, "issueStatus")))
                && (!byStatus || Text(body, "WaitingEvaluatedIssue_TW") != "Y" || RecordTable.Text(i, "waitingEvaluatedIssue") == "true")
                && items.All(s => Matches(RecordTable.Text(i, Text(s, "ColumnsName") ?? string.Empty) ?? string.Empty, Text(s, "SearchType"), Text(s, "Description") ?? string.Empty)));
        }

        /// <summary>LIKE is a case-insensitive "contains"; the comparisons and BETWEEN 'a' AND 'b' compare dates as yyyy-MM-dd.</summary>
        private static bool Matches(string value, string searchType, string description)
        {
            if (string.Equals(searchType, "LIKE", StringComparison.OrdinalIgnoreCase))
                return value.IndexOf(description, StringComparison.OrdinalIgnoreCase) >= 0;
            Func<string, string> day = t => { t = t.Trim().Trim('\'').Replace('/', '-'); return t.Length > 10 ? t.Substring(0, 10) : t; };
            int c = string.CompareOrdinal(day(value), day(description));
            switch ((searchType ?? string.Empty).ToUpperInvariant())
            {
                case ">=": return c >= 0;
                case "<=": return c <= 0;
                case ">": return c > 0;
                case "<": return c < 0;
                case "=": return c == 0;
                case "BETWEEN":
                    var range = description.Split(new[] { " AND " }, StringSplitOptions.None);
                    return range.Length == 2 && string.CompareOrdinal(day(value), day(range[0])) >= 0 && string.CompareOrdinal(day(value), day(range[1])) <= 0;
                default: return false;
            }
        }

        private static IEnumerable<JObject> UpdateRequests(BackendRequest r, UserRecord caller)
        {
            string serviceCode = r.Q("serviceCode"), product = r.Q("product");
            return r.Store.Table("issues").Where(i => RecordTable.Text(i, "issueType") == "U"
                && (string.IsNullOrEmpty(serviceCode) ? RecordTable.Text(i, "userId") == caller.UserId : RecordTable.Text(i, "serviceCode") == serviceCode)
                && (string.IsNullOrEmpty(product) || RecordTable.Text(i, "productCode") == product));
        }

        /// <summary>The counters by status letter, as IssueCountArea counts them.</summary>
        private static JObject Counts(IEnumerable<JObject> issues)
        {
            var statuses = issues.Select(i => RecordTable.Text(i, "issueStatus") ?? string.Empty).ToList();
            Func<string, int> count = letters => statuses.Count(s => s.Length == 1 && letters.Contains(s));
            return new JObject
            {
                ["issuesCount"] = count("ICTND"), ["closedIssuesCount"] = count("Y"), ["processingIssuesCount"] = count("N"),
                ["returnedIssuesCount"] = count("D"), ["waitingIssuesCount"] = count("IC"), ["approvingIssuesCount"] = count("T"),
                ["evaluatedIssuesCount"] = count("P"), ["invalidIssuesCount"] = count("V"), ["waitingEvaluatedIssuesCount"] = count("Y")
            };
        }

        private static string Text(JObject row, string field)
        {
            return RecordTable.Text(row, field);
        }

        /// <summary>The { status, statusDescription, response } reply (BaseResponseV2 and its kin).</summary>
        private static BackendResponse V2(int status, string description, JToken response = null)
        {
            return BackendResponse.Json(new JObject { ["status"] = status, ["statusDescription"] = description, ["response"] = response });
        }

        private static BackendResponse Unauthorized()
        {
            return V2(401, "Unauthorized");
        }
    }
}
