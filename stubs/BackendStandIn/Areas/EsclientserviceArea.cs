// Stand-in for the REST backend: the IT-monitoring dashboard of the ES client service
// (/esclientservice) the operation module reads for a service code (the client sends no token).
// A test seeds what the monitoring has gathered: the customer's monitored products in table
// "itmsProducts" (serviceCode, productCode, productCategory, productName, productVersions), its
// servers in "itmsServers" (serviceCode, serverName, online) and their warnings in "itmsWarnings"
// (serviceCode, productCode, serverName, warningLevel Fatal/Error/Warning/Info, status unsolved or
// solved, warningTime and the other WarningNotificationSimpleData fields). Summaries count the
// unsolved warnings. The feedback a customer sends when refusing the agent is kept too.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BackendStandIn.Areas
{
    public class EsclientserviceArea : IArea
    {
        private const string Prefix = "/esclientservice";

        public void Register(BackendServer server)
        {
            // GetActivatedProduct: the customer's monitored products.
            server.Get(Prefix + "/Customer/{serviceCode}/productListBysnmp", r =>
            {
                var products = r.Store.Table("itmsProducts").Where(p => RecordTable.Text(p, "serviceCode") == r.Route("serviceCode"))
                    .Select(p => { var c = (JObject)p.DeepClone(); c.Remove("id"); c.Remove("serviceCode"); return c; });
                return Reply.Ok(new JObject { ["productList"] = new JArray(products) });
            });

            // GetWarningSummaryTotal: optional productCode; the unsolved warnings by level.
            server.Get(Prefix + "/summary/data/{serviceCode}/warningTotalNew", r =>
            {
                var warnings = Unsolved(r.Store, r.Route("serviceCode")).Where(w => string.IsNullOrEmpty(r.Q("productCode")) || RecordTable.Text(w, "productCode") == r.Q("productCode")).ToList();
                Func<string, int> level = name => warnings.Count(w => string.Equals(RecordTable.Text(w, "warningLevel"), name, StringComparison.OrdinalIgnoreCase));
                return Reply.Ok(new JObject
                {
                    ["warningSummaryTotal"] = new JObject
                    {
                        ["fatalCount"] = level("Fatal"),
                        ["errorCount"] = level("Error"),
                        ["warningCount"] = level("Warning"),
                        ["infoCount"] = level("Info")
                    }
                });
            });

            // GetEarlyWarningByProductCode: productCode, page (from 1), size, warningLevel, status;
            // the newest matching warnings and how many match.
            server.Get(Prefix + "/warning/customer/{serviceCode}/serversnew", r =>
            {
                var rows = r.Store.Table("itmsWarnings").Where(w => RecordTable.Text(w, "serviceCode") == r.Route("serviceCode")
                        && (string.IsNullOrEmpty(r.Q("productCode")) || RecordTable.Text(w, "productCode") == r.Q("productCode"))
                        && (string.IsNullOrEmpty(r.Q("warningLevel")) || string.Equals(RecordTable.Text(w, "warningLevel"), r.Q("warningLevel"), StringComparison.OrdinalIgnoreCase))
                        && (string.IsNullOrEmpty(r.Q("status")) || string.Equals(RecordTable.Text(w, "status"), r.Q("status"), StringComparison.OrdinalIgnoreCase)))
                    .OrderByDescending(w => RecordTable.Text(w, "warningTime"), StringComparer.Ordinal).ToList();
                return Reply.Ok(new JObject
                {
                    ["totalRows"] = rows.Count,
                    ["serverWarningNotificationList"] = new JArray(Reply.Page(rows, r.Q("page"), r.Q("size"), 1))
                });
            });

            // GetCountOnlineServers / GetCountAbnormalServers: data the number of the customer's
            // servers online, and of its servers with an unsolved warning.
            server.Get(Prefix + "/warning/machine/notice/count/online/server/{serviceCode}", r =>
                Reply.Ok(null, r.Store.Table("itmsServers").Where(s => RecordTable.Text(s, "serviceCode") == r.Route("serviceCode") && RecordTable.Text(s, "online") == "true").Count.ToString()));
            server.Get(Prefix + "/warning/machine/notice/count/warning/server/{serviceCode}", r =>
                Reply.Ok(null, Unsolved(r.Store, r.Route("serviceCode")).Select(w => RecordTable.Text(w, "serverName")).Distinct().Count().ToString()));

            // postFeedback: JSON CustomerCode (the service code), LogonName (the user id), Content;
            // the customer's refusal of the agent's install offer, kept in "esclientFeedbacks".
            server.Post(Prefix + "/Feedback/v2", r =>
            {
                var feedback = r.Json as JObject;
                if (feedback == null || string.IsNullOrWhiteSpace(RecordTable.Text(feedback, "Content"))) return Reply.Fail("5", "feedback missing");
                feedback.Remove("id");
                r.Store.Table("esclientFeedbacks").Add(feedback);
                return Reply.Ok();
            });
        }

        private static List<JObject> Unsolved(BackendStore store, string serviceCode)
        {
            return store.Table("itmsWarnings").Where(w => RecordTable.Text(w, "serviceCode") == serviceCode && !string.Equals(RecordTable.Text(w, "status"), "solved", StringComparison.OrdinalIgnoreCase));
        }
    }
}
