// Stand-in for the REST backend: the trial submit limit of the issue service. A test sets a trial
// customer's limit for a product in the table "trialIssueLimits" (serviceCode, productCode,
// limitIssueCount); the trial issues submitted for them (isTrial true, kept by IssueArea) use it up.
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
