// Stand-in for the REST backend: the service region and language lists (user service), as seeded
// by the test with BackendStore.AddServiceRegion / AddLanguage, the job competencies and the
// languages of the customer's products (user service), and the public-address lookups, which answer
// the address the request came from: the CN one (http) and api.ipify.org (https, GET / for that host only).
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BackendStandIn.Areas
{
    public class LookupArea : IArea
    {
        public void Register(BackendServer server)
        {
            server.Get("/userservice/api/GetServiceRegionList", r =>
                Reply.Ok(new JObject { ["serviceRegionInfoList"] = Rows(r, "serviceRegions") }));
            server.Get("/userservice/api/GetLanguageList", r =>
                Reply.Ok(new JObject { ["languageInfoList"] = Rows(r, "languages") }));

            // GetJobCompetencyList: query token (empty while registering), language; the job
            // competencies a test seeds (table "jobCompetencies": competencyId, name_CN, name_TW,
            // name_VN, name_TH, name_US), each with the displayName of the language.
            server.Get("/userservice/api/GetJobCompetencyList", r =>
            {
                var suffix = (r.Q("language") ?? string.Empty).Split('-').Last().ToUpperInvariant();
                if (suffix != "CN" && suffix != "TW" && suffix != "VN" && suffix != "TH") suffix = "US";
                var rows = Rows(r, "jobCompetencies");
                foreach (JObject row in rows) row["displayName"] = row["name_" + suffix];
                return Reply.Ok(new JObject { ["jobCompetencyInfoList"] = rows });
            });

            // GetServiceLanguageList: query token, serviceRegion, customerServiceCode, productCode
            // (empty: all the customer's products); the languages (table "languages") each product
            // is served in, all of them unless its row in "products" names some ("languages", comma-separated).
            server.Get("/userservice/api/getProductLanguages", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                string region = r.Q("serviceRegion"), product = r.Q("productCode");
                var languages = Rows(r, "languages");
                var products = r.Store.Table("products").Where(p => RecordTable.Text(p, "serviceCode") == r.Q("customerServiceCode")
                    && (string.IsNullOrEmpty(product) || RecordTable.Text(p, "productCode") == product)).Select(p => new JObject
                    {
                        ["serviceRegion"] = region, ["productCode"] = p["productCode"], ["productCategory"] = p["productCategory"],
                        ["languageList"] = new JArray(languages.Where(l => RecordTable.Text(p, "languages") == null
                            || RecordTable.Text(p, "languages").Split(',').Contains(RecordTable.Text((JObject)l, "language"))))
                    });
                return Reply.Ok(new JObject { ["serviceLanguageInfoList"] = new JArray(new JObject { ["serviceRegion"] = region, ["productList"] = new JArray(products) }) });
            });

            // The CN public-address lookup of IPAddressHelper (http): the address the request came from.
            server.Get("/test/getNameByOtherIp", r => BackendResponse.Text(r.RemoteAddress));

            // The public-address lookup of IPAddressHelper.GetExtenalIpAddress (https://api.ipify.org): the
            // same, for that host only; "/" of any other host is an unknown route.
            server.Get("/", r => (r.Host ?? string.Empty).Split(':')[0].Equals("api.ipify.org", System.StringComparison.OrdinalIgnoreCase)
                ? BackendResponse.Text(r.RemoteAddress) : BackendResponse.Status(404, "No route for " + r.Method + " " + r.Path));
        }

        private static JArray Rows(BackendRequest request, string table)
        {
            return new JArray(request.Store.Table(table).All().Select(p => { var c = (JObject)p.DeepClone(); c.Remove("id"); return c; }));
        }
    }
}
