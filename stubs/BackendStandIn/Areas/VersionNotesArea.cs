// Stand-in for the REST backend: release notes (user service, /release/version). The versions are
// seeded by the test (table "versionNotes": the fields of a version with its "items"); the client
// lists the released ones of a platform and reads one with its items.
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BackendStandIn.Areas
{
    public class VersionNotesArea : IArea
    {
        public void Register(BackendServer server)
        {
            // GetVersionNotesList: header sid; query platformId, page, size, versionStatus,
            // accessToken. Newest release first, without the items.
            server.Get("/userservice/release/version/list", r =>
            {
                if (Reply.Caller(r) == null) return Status(401, null);
                string platformId = r.Q("platformId"), versionStatus = r.Q("versionStatus");
                var rows = r.Store.Table("versionNotes").Where(v => RecordTable.Text(v, "platformId") == platformId
                        && (string.IsNullOrEmpty(versionStatus) || RecordTable.Text(v, "versionStatus") == versionStatus))
                    .OrderByDescending(v => RecordTable.Text(v, "releaseTime")).ToList();
                var list = Reply.Page(rows, r.Q("page"), r.Q("size"), 1).Select(v =>
                {
                    var row = (JObject)v.DeepClone();
                    row.Remove("items");
                    return row;
                });
                return Status(200, new JObject { ["list"] = new JArray(list), ["total"] = rows.Count, ["pageNum"] = r.Q("page"), ["pageSize"] = r.Q("size") });
            });

            // GetVersionNotesDetail: header sid; query accessToken.
            server.Get("/userservice/release/version/{id}/detail", r =>
            {
                if (Reply.Caller(r) == null) return Status(401, null);
                var version = r.Store.Table("versionNotes").Find(r.Route("id"));
                return version == null ? Status(404, null) : Status(200, version.DeepClone());
            });
        }

        /// <summary>The BaseResponse envelope of this service: status, statusDescription, response.</summary>
        private static BackendResponse Status(int status, JToken response)
        {
            return BackendResponse.Json(new JObject
            {
                ["status"] = status,
                ["statusDescription"] = status == 200 ? "OK" : status == 401 ? "Unauthorized" : "Not Found",
                ["response"] = response
            });
        }
    }
}
