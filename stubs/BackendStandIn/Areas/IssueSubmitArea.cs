// Stand-in for the REST backend: the trial submit limit of the issue service and the issue program's
// other submit paths. A test sets a trial customer's limit for a product in the table
// "trialIssueLimits" (serviceCode, productCode, limitIssueCount); the trial issues submitted for
// them (isTrial true, kept by IssueArea or by the call-me and domestic paths here) use it up. A
// call-me issue (/api/callmeissues) and a domestic-market issue (/api/issuesForDNYT) are kept in
// "issues" as IssueArea keeps an issue. The customer's AP server address (the old cloud API,
// /c10kapi/scp/User/GetCustomerApServer) is read from its row in table "customers" (serviceCode,
// apServerIp), as a test seeds it.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BackendStandIn.Areas
{
    public class IssueSubmitArea : IArea
    {
        public void Register(BackendServer server)
        {
            // TrialSubmitIssueLimit: serviceCode, productCode, token. Without a limit the product
            // is no trial ("N") and nothing is counted.
            server.Get("/issueservice/api/issues/trialSubmitIssueLimit", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                string serviceCode = r.Q("serviceCode"), productCode = r.Q("productCode");
                var limit = TrialLimit(r.Store, serviceCode, productCode);
                int submitted = TrialSubmitted(r.Store, serviceCode, productCode);
                return Reply.Ok(new JObject
                {
                    ["submitedIssueCount"] = submitted,
                    ["limitIssueCount"] = limit ?? 0,
                    ["remaindIssueCount"] = limit.HasValue ? limit.Value - submitted : 0,
                    ["trialStatus"] = limit.HasValue ? "Y" : "N"
                });
            });

            // SubmitCallMeIssue / SubmitIssueForDNYT: query way, userId, token; JSON body the
            // client's Issue. Data = issue id.
            server.Post("/issueservice/api/callmeissues", Submit);
            server.Post("/issueservice/api/issuesForDNYT", Submit);

            // GetCustomerVersion: userId, accessToken; data the AP server of the user's customer.
            server.Get("/c10kapi/scp/User/GetCustomerApServer", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var user = r.Store.FindUserById(r.Q("userId"));
                var customer = user == null ? null : r.Store.Table("customers").Find(user.ServiceCode ?? string.Empty, "serviceCode");
                var apServer = customer == null ? null : RecordTable.Text(customer, "apServerIp");
                return string.IsNullOrEmpty(apServer) ? Reply.Fail("-300", "no AP server") : Reply.Ok(null, apServer);
            });
        }

        /// <summary>Keeps the issue in "issues"; a trial issue past the customer's limit is refused with code "2".</summary>
        internal static BackendResponse Submit(BackendRequest r)
        {
            var caller = Reply.Caller(r);
            if (caller == null) return Reply.Unauthorized();
            var issue = r.Json as JObject;
            if (issue == null) return Reply.Fail("-400", "issue body missing");
            if (RecordTable.Text(issue, "isTrial") == "true" && TrialRemaining(r.Store, RecordTable.Text(issue, "serviceCode"), RecordTable.Text(issue, "productCode")) <= 0) return Reply.Fail("2", "trial issue limit reached");
            if (string.IsNullOrEmpty(RecordTable.Text(issue, "issueStatus"))) issue["issueStatus"] = "I";
            return Reply.Ok(null, Keep(r, caller, issue).ToString());
        }

        /// <summary>Keeps a submitted issue in "issues" (query way, userId) and answers its new id.</summary>
        internal static long Keep(BackendRequest r, UserRecord caller, JObject issue)
        {
            var id = r.Store.NextId();
            issue["id"] = id;
            issue["issueId"] = id;
            issue["userId"] = string.IsNullOrEmpty(r.Q("userId")) ? caller.UserId : r.Q("userId");
            issue["submitWay"] = r.Q("way") ?? RecordTable.Text(issue, "submitWay");
            issue["submitTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            if (string.IsNullOrEmpty(RecordTable.Text(issue, "serviceCode"))) issue["serviceCode"] = caller.ServiceCode;
            r.Store.Table("issues").Add(issue);
            return id;
        }

        /// <summary>The trial issues a customer may still submit for a product; null when it has no trial limit.</summary>
        public static int? TrialRemaining(BackendStore store, string serviceCode, string productCode)
        {
            var limit = TrialLimit(store, serviceCode, productCode);
            return limit.HasValue ? limit.Value - TrialSubmitted(store, serviceCode, productCode) : (int?)null;
        }

        private static int? TrialLimit(BackendStore store, string serviceCode, string productCode)
        {
            var row = store.Table("trialIssueLimits").Where(l => RecordTable.Text(l, "serviceCode") == serviceCode && RecordTable.Text(l, "productCode") == productCode).FirstOrDefault();
            return row == null ? (int?)null : (int)row["limitIssueCount"];
        }

        private static int TrialSubmitted(BackendStore store, string serviceCode, string productCode)
        {
            return store.Table("issues").Where(i => RecordTable.Text(i, "serviceCode") == serviceCode && RecordTable.Text(i, "productCode") == productCode
                && string.Equals(RecordTable.Text(i, "isTrial"), "true", StringComparison.OrdinalIgnoreCase)).Count;
        }
    }
}
