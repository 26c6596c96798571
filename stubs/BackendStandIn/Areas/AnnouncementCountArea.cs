// Stand-in for the REST backend: the number of announcements of one kind (announcement service),
// as the announcements program asks it before listing them page by page. It counts the rows the
// list (AnnouncementArea, GET /api/ann/es) returns for the same product, message type and region.
using System;
using System.Linq;

namespace BackendStandIn.Areas
{
    public class AnnouncementCountArea : IArea
    {
        private static readonly string[] TypeNames = { "None", "System", "Product", "TopPush", "Internal", "RobotGreeting", "Ad", "Security", "ProdInfo", "Ann",
            "Normal", "Notify", "NotifyListReadAgain", "PopupInterruption", "StartUpNoRead", "PopupBlockingListReadAgain", "GoogleAnalytics", "External", "Client" };

        public void Register(BackendServer server)
        {
            // GetAnnCount: query accessToken, productCode, annMessageType (name), serviceRegion, userId, serviceCode; Data = the count.
            server.Get("/announcementservice/api/ann/escount", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                string product = r.Q("productCode"), type = r.Q("annMessageType"), region = r.Q("serviceRegion");
                var count = r.Store.Table("announcements").Where(a =>
                    (string.IsNullOrEmpty(product) || RecordTable.Text(a, "productCode") == "all" || RecordTable.Text(a, "productCode") == product)
                    && (string.IsNullOrEmpty(type) || type == "None" || string.Equals(TypeName(RecordTable.Text(a, "annMessageType")), type, StringComparison.OrdinalIgnoreCase))
                    && (string.IsNullOrEmpty(region) || string.IsNullOrEmpty(RecordTable.Text(a, "serviceRegion")) || RecordTable.Text(a, "serviceRegion") == region)).Count();
                return Reply.Ok(null, count.ToString());
            });
        }

        private static string TypeName(string stored)
        {
            int n;
            return int.TryParse(stored, out n) && n >= 0 && n < TypeNames.Length ? TypeNames[n] : stored;
        }
    }
}
