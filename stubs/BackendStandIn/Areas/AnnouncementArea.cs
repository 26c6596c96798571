// Stand-in for the REST backend: announcements (announcement service). Announcements are seeded by
// the test (BackendStore.AddAnnouncement); the client lists them with the caller's read state ("Y"
// read, "N" not), marks them read (kept in the table "annReads") and counts those it has not read.
// The sign-in list is the caller's unread ones, the start-up list the StartUpNoRead ones not read on
// the device, the scrolling list those still in effect. Also the ads and the home-page image a test
// seeds (table "ads": the Ad fields, adLaunchArea by name, effectiveTime and lostEffectiveTime
// "yyyy-MM-dd HH:mm:ss"; table "imageSettings": serviceRegion, imageArea, imgUrl), the ads read
// (table "adReads") and the minutes a notification of a type stays up (table "annShowLimitTimes":
// type, minutes; "0", the client's default, when none is set).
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
                    ["annInfo"] = new JArray(WithState(r, Reply.Page(rows, r.Q("page"), r.Q("size"), 1))),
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

            // GetLoginAnnList: query userId, deviceId, productCode, accessToken, serviceRegion,
            // serviceCode; the visible announcements the user has not read.
            server.Get("/announcementservice/api/ann/login", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var rows = WithState(r, Visible(r).OrderByDescending(a => (long)a["id"])).Where(a => RecordTable.Text(a, "state") == "N").ToList();
                return Reply.Ok(new JObject { ["annInfo"] = new JArray(rows), ["allCount"] = rows.Count, ["sumPage"] = 1 });
            });

            // GetStartupAnnList: query deviceId, serviceRegion (no token); the region's StartUpNoRead
            // announcements not yet read on the device.
            server.Get("/announcementservice/api/ann/startup", r =>
            {
                var deviceId = r.Q("deviceId");
                var read = new HashSet<string>(r.Store.Table("annReads").Where(x => RecordTable.Text(x, "deviceId") == deviceId).Select(x => RecordTable.Text(x, "annId")));
                var rows = Visible(r).Where(a => TypeMatches(RecordTable.Text(a, "annMessageType"), "StartUpNoRead") && !read.Contains(RecordTable.Text(a, "id")));
                return Reply.Ok(new JObject { ["annInfo"] = new JArray(rows.OrderByDescending(a => (long)a["id"])) });
            });

            // GetHorseRaceLampAnnList: accessToken, userId, deviceId, productCode, serviceRegion,
            // serviceCode; the visible announcements still in effect, newest first.
            server.Get("/announcementservice/api/ann/loop", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                var rows = Visible(r).Where(a => string.CompareOrdinal(RecordTable.Text(a, "loseEffectTime") ?? now, now) >= 0).OrderByDescending(a => (long)a["id"]);
                return Reply.Ok(new JObject { ["annInfo"] = new JArray(rows) });
            });

            // GetAnnShowLimitTime / ShowLimitTime: query type (AnnoNotification, ShowIssueOverTime,
            // AgreeDate, ...); Data = minutes.
            server.Get("/announcementservice/api/ann/showlimittime", r =>
            {
                var row = r.Store.Table("annShowLimitTimes").Find(r.Q("type") ?? string.Empty, "type");
                return Reply.Ok(null, row == null ? "0" : RecordTable.Text(row, "minutes"));
            });

            // GetEscloudAds: query serviceRegion, adLaunchArea, accessToken, userId, serviceCode; the
            // ads of that area and region in effect now.
            server.Get("/announcementservice/api/ads/escloud", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                string region = r.Q("serviceRegion"), area = r.Q("adLaunchArea"), now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                var ads = r.Store.Table("ads").Where(a => string.Equals(RecordTable.Text(a, "adLaunchArea"), area, StringComparison.OrdinalIgnoreCase)
                    && (string.IsNullOrEmpty(RecordTable.Text(a, "serviceRegion")) || RecordTable.Text(a, "serviceRegion") == region)
                    && string.CompareOrdinal(RecordTable.Text(a, "effectiveTime") ?? now, now) <= 0 && string.CompareOrdinal(RecordTable.Text(a, "lostEffectiveTime") ?? now, now) >= 0);
                return Reply.Ok(new JObject { ["ads"] = new JArray(ads) });
            });

            // ReadAd: query accessToken; JSON body AdReadLog (adId, customerServiceCode, userId).
            server.Post("/announcementservice/api/ads/read", r =>
            {
                var caller = Reply.Caller(r);
                if (caller == null) return Reply.Unauthorized();
                var log = r.Json as JObject;
                if (log == null || r.Store.Table("ads").Find(RecordTable.Text(log, "adId") ?? string.Empty) == null) return Reply.Fail("-300", "ad not found");
                log["userId"] = RecordTable.Text(log, "userId") ?? caller.UserId;
                log.Remove("id");
                r.Store.Table("adReads").Add(log);
                return Reply.Ok();
            });

            // GetEscloudAd: no token; the ad (table "ads") a shared message names, as ad.
            server.Get("/announcementservice/api/ads/{adId}/detail", r =>
            {
                var ad = r.Store.Table("ads").Find(r.Route("adId"));
                if (ad == null) return Reply.Fail("-300", "ad not found");
                return Reply.Ok(new JObject { ["ad"] = ad });
            });

            // GetEscloudImage: query serviceRegion, imageArea; the image setting, none when not set.
            server.Get("/announcementservice/api/escloud/image", r =>
            {
                var image = r.Store.Table("imageSettings").Where(i => RecordTable.Text(i, "imageArea") == r.Q("imageArea")
                    && (string.IsNullOrEmpty(RecordTable.Text(i, "serviceRegion")) || RecordTable.Text(i, "serviceRegion") == r.Q("serviceRegion"))).LastOrDefault();
                return Reply.Ok(image == null ? null : new JObject { ["imageSetting"] = image });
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

        /// <summary>Rows as the client's AnnouncementInfo with State "Y" when the caller (query userId) read them, else "N".</summary>
        private static IEnumerable<JObject> WithState(BackendRequest r, IEnumerable<JObject> rows)
        {
            var userId = r.Q("userId") ?? Reply.Caller(r).UserId;
            var read = new HashSet<string>(r.Store.Table("annReads").Where(x => RecordTable.Text(x, "userId") == userId).Select(x => RecordTable.Text(x, "annId")));
            return rows.Select(a =>
            {
                var row = (JObject)a.DeepClone();
                row["state"] = read.Contains(RecordTable.Text(a, "id")) ? "Y" : "N";
                return row;
            });
        }

        private static readonly string[] TypeNames = { "None", "System", "Product", "TopPush", "Internal", "RobotGreeting", "Ad", "Security", "ProdInfo", "Ann",
            "Normal", "Notify", "NotifyListReadAgain", "PopupInterruption", "StartUpNoRead", "PopupBlockingListReadAgain", "GoogleAnalytics", "External", "Client" };

        private static bool TypeMatches(string stored, string requested)
        {
            int n;
            var name = int.TryParse(stored, out n) && n >= 0 && n < TypeNames.Length ? TypeNames[n] : stored;
            return requested == stored || string.Equals(requested, name, StringComparison.OrdinalIgnoreCase);
        }
    }
}
