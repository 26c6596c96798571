// Stand-in for the REST backend: announcements (announcement service). Announcements are seeded by
// the test (BackendStore.AddAnnouncement); the client lists them, marks them read (kept in the
// table "annReads") and counts those it has not read.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BackendStandIn.Areas
{
    public class AnnouncementArea : IArea
    {
        public void Register(BackendServer server)
        {
            // GetAnnList: accessToken, userId, deviceId, productCode, annMessageType, page (from 1),
            // size, serviceRegion, serviceCode.
            server.Get("/announcementservice/api/ann/es", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var rows = Visible(r).OrderByDescending(a => (long)a["id"]).ToList();
                int size;
                int.TryParse(r.Q("size"), out size);
                return Reply.Ok(new JObject
                {
                    ["annInfo"] = new JArray(Reply.Page(rows, r.Q("page"), r.Q("size"), 1)),
                    ["allCount"] = rows.Count,
                    ["sumPage"] = size > 0 ? (rows.Count + size - 1) / size : 1
                });
            });

            // SetAnnouncementRead: query annMessageType, accessToken; JSON body the read log.
            server.Post("/announcementservice/api/ann/{annId}/read", r =>
            {
                var caller = Reply.Caller(r);
                if (caller == null) return Reply.Unauthorized();
                var annId = r.Route("annId");
                if (r.Store.Table("announcements").Find(annId) == null) return Reply.Fail("-300", "announcement not found");
                var userId = r.Value("userId") ?? caller.UserId;
                var reads = r.Store.Table("annReads");
                if (!reads.Where(x => RecordTable.Text(x, "annId") == annId && RecordTable.Text(x, "userId") == userId).Any())
                {
                    var log = (r.Json as JObject) ?? new JObject();
                    log["annId"] = annId;
                    log["userId"] = userId;
                    log["annMessageType"] = r.Q("annMessageType");
                    log.Remove("id");
                    reads.Add(log);
                }
                return Reply.Ok();
            });

            // GetAnnUnReadCount: Data = how many visible announcements the user has not read.
            server.Get("/announcementservice/api/ann/unreadcount", r =>
            {
                var caller = Reply.Caller(r);
                if (caller == null) return Reply.Unauthorized();
                var userId = r.Q("userId") ?? caller.UserId;
                var read = new HashSet<string>(r.Store.Table("annReads").Where(x => RecordTable.Text(x, "userId") == userId).Select(x => RecordTable.Text(x, "annId")));
                return Reply.Ok(null, Visible(r).Count(a => !read.Contains(RecordTable.Text(a, "id"))).ToString());
            });
        }

        /// <summary>Announcements for the request's product ("all" reaches every product), message type and region.</summary>
        private static IEnumerable<JObject> Visible(BackendRequest r)
        {
            string product = r.Q("productCode"), type = r.Q("annMessageType"), region = r.Q("serviceRegion");
            return r.Store.Table("announcements").Where(a =>
                (string.IsNullOrEmpty(product) || RecordTable.Text(a, "productCode") == "all" || RecordTable.Text(a, "productCode") == product)
                && (string.IsNullOrEmpty(type) || type == "0" || type.Equals("None", StringComparison.OrdinalIgnoreCase) || TypeMatches(RecordTable.Text(a, "annMessageType"), type))
                && (string.IsNullOrEmpty(region) || string.IsNullOrEmpty(RecordTable.Text(a, "serviceRegion")) || RecordTable.Text(a, "serviceRegion") == region));
        }

        private static readonly string[] TypeNames = { "None", "System", "Product", "TopPush", "Internal", "RobotGreeting", "Ad", "Security" };

        private static bool TypeMatches(string stored, string requested)
        {
            int n;
            var name = int.TryParse(stored, out n) && n >= 0 && n < TypeNames.Length ? TypeNames[n] : stored;
            return requested == stored || string.Equals(requested, name, StringComparison.OrdinalIgnoreCase);
        }
    }
}
