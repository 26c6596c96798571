// Stand-in for the REST backend: ERP patches (erppatch service) and update requests (issue
// service, /api/updaterequestissues). A test seeds what the backend's publishers set up (a
// product's modules and the patches released for its programs); ignoring a patch is recorded for
// the caller's service code and takes it out of the released list. An update request is kept with
// the issues (table "issues", so the issue routes list and read it back); confirming or sending
// one back moves it on from review ("T") to in process ("N") or returned ("D").
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BackendStandIn.Areas
{
    public class ErpPatchArea : IArea
    {
        private const string Modules = "erpModules";
        private const string Patches = "erpPatches";
        private const string Ignores = "erpPatchIgnores";

        public static JObject AddModule(BackendStore store, string productCode, string category, string moduleCode, string moduleName)
        {
            return store.Table(Modules).Add(new JObject { ["productCode"] = productCode, ["moduleCategaroy"] = category, ["moduleCode"] = moduleCode, ["moduleName"] = moduleName });
        }

        /// <summary>A released patch of a program; issueSort 4 fatal, 3 class A, else normal. Its "id" is the patch id.</summary>
        public static JObject ReleasePatch(BackendStore store, string productCode, string moduleCode, string programCode, string programName, string programVersion, int issueSort, string releaseDesc)
        {
            var patch = store.Table(Patches).Add(new JObject
            {
                ["productCode"] = productCode, ["moduleCode"] = moduleCode, ["programCode"] = programCode, ["programName"] = programName,
                ["programVersion"] = programVersion, ["issueSort"] = issueSort, ["latestReleaseDesc"] = releaseDesc,
                ["releaseTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
            });
            patch["patchId"] = patch["id"];
            return patch;
        }

        public void Register(BackendServer server)
        {
            // GetErpModules: the product's modules grouped by category, in the order they were added.
            server.Get("/erppatch/api/erppatch/{product}/module", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var groups = r.Store.Table(Modules).Where(m => RecordTable.Text(m, "productCode") == r.Route("product"))
                    .GroupBy(m => RecordTable.Text(m, "moduleCategaroy"))
                    .Select(g => new JObject { ["moduleCategaroy"] = g.Key, ["moduleList"] = new JArray(g.Select(m => new JObject { ["moduleCode"] = m["moduleCode"], ["moduleName"] = m["moduleName"] })) });
                return Reply.Ok(new JObject { ["modules"] = new JArray(groups) });
            });

            // GetReleasedPatchs: the newest patch of each program of the module, unless the
            // caller's service code ignored it.
            server.Get("/erppatch/api/erppatch/{product}/{productVersion}/{module}/releasedPatch", r =>
            {
                var caller = Reply.Caller(r);
                if (caller == null) return Reply.Unauthorized();
                var newest = r.Store.Table(Patches).Where(p => RecordTable.Text(p, "productCode") == r.Route("product") && RecordTable.Text(p, "moduleCode") == r.Route("module"))
                    .GroupBy(p => RecordTable.Text(p, "programCode"))
                    .Select(g => g.OrderByDescending(p => RecordTable.Text(p, "programVersion"), VersionComparer).First())
                    .Where(p => !r.Store.Table(Ignores).Where(i => RecordTable.Text(i, "patchId") == RecordTable.Text(p, "patchId") && RecordTable.Text(i, "serviceCode") == caller.ServiceCode).Any());
                return Reply.Ok(new JObject { ["moduleCode"] = r.Route("module"), ["releasedPatchs"] = new JArray(newest) });
            });

            // GetLatestPatch: ptv product version, pmv the program's version at the customer. Code
            // "0" with the releases newer than pmv (newest first), "2" when none is newer, "3" for
            // a program with no release.
            server.Get("/erppatch/api/erppatch/{product}/{programCode}/latestPatch", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var releases = r.Store.Table(Patches).Where(p => RecordTable.Text(p, "productCode") == r.Route("product") && RecordTable.Text(p, "programCode") == r.Route("programCode"))
                    .OrderByDescending(p => RecordTable.Text(p, "programVersion"), VersionComparer).ToList();
                if (releases.Count == 0) return Reply.Fail("3", "no release of " + r.Route("programCode"));
                var newer = releases.Where(p => VersionComparer.Compare(RecordTable.Text(p, "programVersion"), r.Q("pmv")) > 0).ToList();
                return Reply.Envelope(newer.Count > 0 ? "0" : "2", null, new JObject
                {
                    ["programCode"] = r.Route("programCode"), ["programName"] = releases[0]["programName"], ["latestPatchId"] = releases[0]["patchId"],
                    ["baseVersion"] = r.Q("pmv"), ["updateNum"] = newer.Count,
                    ["releaseRecords"] = new JArray(newer.Select(p => new JObject
                    {
                        ["patchId"] = p["patchId"], ["issueSort"] = p["issueSort"], ["releaseVersion"] = p["programVersion"],
                        ["releaseDescription"] = p["latestReleaseDesc"], ["releaseTime"] = p["releaseTime"]
                    }))
                }, null);
            });

            // IgnorePatchs: query authuserid, serviceCode, authuserdept, token.
            server.Post("/erppatch/api/erppatch/{patchId}/ignore", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                if (r.Store.Table(Patches).Find(r.Route("patchId"), "patchId") == null) return Reply.Fail("-300", "patch not found");
                r.Store.Table(Ignores).Add(new JObject { ["patchId"] = r.Route("patchId"), ["userId"] = r.Q("authuserid"), ["serviceCode"] = r.Q("serviceCode") });
                return Reply.Ok();
            });

            // SubmitUpdateRequestIssue: query userId, token; JSON body the client's Issue (type "U"). Data = issue id.
            server.Post("/issueservice/api/updaterequestissues", r =>
            {
                var caller = Reply.Caller(r);
                if (caller == null) return Reply.Unauthorized();
                var issue = r.Json as JObject;
                if (issue == null) return Reply.Fail("-400", "issue body missing");
                var id = r.Store.NextId();
                issue["id"] = id;
                issue["issueId"] = id;
                issue["userId"] = string.IsNullOrEmpty(r.Q("userId")) ? caller.UserId : r.Q("userId");
                issue["submitTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                if (string.IsNullOrEmpty(RecordTable.Text(issue, "serviceCode"))) issue["serviceCode"] = caller.ServiceCode;
                r.Store.Table("issues").Add(issue);
                return Reply.Ok(null, id.ToString());
            });

            // ConfirmUpdateRequestIssue / SendBackUpdateRequestIssue: query desc, token; only an update request under review.
            server.Put("/issueservice/api/updaterequestissues/{issueId}/confirm", r => Review(r, "N"));
            server.Put("/issueservice/api/updaterequestissues/{issueId}/sendback", r => Review(r, "D"));
        }

        private static BackendResponse Review(BackendRequest r, string status)
        {
            if (Reply.Caller(r) == null) return Reply.Unauthorized();
            var issue = r.Store.Table("issues").Find(r.Route("issueId"), "issueId");
            if (issue == null || RecordTable.Text(issue, "issueType") != "U") return Reply.Fail("-300", "update request not found");
            if (RecordTable.Text(issue, "issueStatus") != "T") return Reply.Fail("-1", "update request is not under review");
            issue["issueStatus"] = status;
            issue["reviewDesc"] = r.Q("desc");
            return Reply.Ok();
        }

        /// <summary>Orders versions of dot-separated numbers by number, a missing or non-numeric part counting 0.</summary>
        private static readonly Comparer<string> VersionComparer = Comparer<string>.Create((a, b) =>
        {
            var x = (a ?? string.Empty).Split('.');
            var y = (b ?? string.Empty).Split('.');
            for (int i = 0; i < Math.Max(x.Length, y.Length); i++)
            {
                int m, n;
                int.TryParse(i < x.Length ? x[i] : "0", out m);
                int.TryParse(i < y.Length ? y[i] : "0", out n);
                if (m != n) return m.CompareTo(n);
            }
            return 0;
        });
    }
}
