// Stand-in for the REST backend: the toolbox's small apps (/toolboxservice). The apps are reference
// data a test seeds, as the toolbox's publishers would: categories in table "tinyappCategorys"
// (tinyappCategoryId, tinyappCategoryName, optional language), apps in "tinyapps" (the Tinyapp
// fields with tinyappId and tinyappCategoryId; optional productCode, serviceRegion and language
// limit whom an app is listed for), their labels in "tinyappLabels" (tinyappId, tinyappLabelId,
// tinyappLabelName) and the customers an app is granted to in "tinyappAuthentications" (tinyappId,
// customerServiceCode). The e-learning visits the toolbox logs are kept in "tinyappElearnLogs".
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BackendStandIn.Areas
{
    public class TinyappArea : IArea
    {
        private const string Prefix = "/toolboxservice";

        public void Register(BackendServer server)
        {
            // GetAllTinyAppCategorys: accessToken, userId, language.
            server.Get(Prefix + "/categorys", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                return BackendResponse.Json(new JArray(r.Store.Table("tinyappCategorys").Where(c => For(c, "language", r.Q("language"))).Select(Clean)));
            });

            // GetAllTinyApps: accessToken, userId, productCode, serviceRegion, language.
            server.Get(Prefix, r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var apps = r.Store.Table("tinyapps").Where(a => For(a, "productCode", r.Q("productCode")) && For(a, "serviceRegion", r.Q("serviceRegion")) && For(a, "language", r.Q("language")));
                return BackendResponse.Json(new JArray(apps.Select(Clean)));
            });

            // GetTinyApp: accessToken, userId; the app, with its category.
            server.Get(Prefix + "/{tinyappId}", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var app = r.Store.Table("tinyapps").Find(r.Route("tinyappId"), "tinyappId");
                if (app == null) return BackendResponse.Json(JValue.CreateNull());
                var result = Clean(app);
                var category = r.Store.Table("tinyappCategorys").Find(RecordTable.Text(app, "tinyappCategoryId") ?? string.Empty, "tinyappCategoryId");
                if (category != null) result["tinyappCategory"] = Clean(category);
                return BackendResponse.Json(result);
            });

            // GetTinyAppLabels: accessToken, userId.
            server.Get(Prefix + "/{tinyappId}/labels", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var labels = r.Store.Table("tinyappLabels").Where(l => RecordTable.Text(l, "tinyappId") == r.Route("tinyappId"))
                    .Select(l => { var c = Clean(l); c.Remove("tinyappId"); return c; });
                return BackendResponse.Json(new JArray(labels));
            });

            // GetTinyAppAuthenticationStatus: field, accessToken, userId, customerServiceCode;
            // true when the app is granted to that customer.
            server.Get(Prefix + "/{tinyappId}/authentications", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var granted = r.Store.Table("tinyappAuthentications").Where(a => RecordTable.Text(a, "tinyappId") == r.Route("tinyappId")
                    && RecordTable.Text(a, "customerServiceCode") == r.Q("customerServiceCode")).Count > 0;
                return BackendResponse.Json(new JValue(granted));
            });

            // SaveElearnLog: query accessToken, elearnId, customerServiceCode, userId.
            server.Post(Prefix + "/api/tinyapp/elearn", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                r.Store.Table("tinyappElearnLogs").Add(new JObject
                {
                    ["elearnId"] = r.Q("elearnId"),
                    ["customerServiceCode"] = r.Q("customerServiceCode"),
                    ["userId"] = r.Q("userId"),
                    ["logTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                });
                return Reply.Ok();
            });
        }

        /// <summary>Whether a row is for that value: a row without the field, or the same value, or no value asked.</summary>
        private static bool For(JObject row, string field, string value)
        {
            var own = RecordTable.Text(row, field);
            return string.IsNullOrEmpty(value) || string.IsNullOrEmpty(own) || string.Equals(own, value, StringComparison.OrdinalIgnoreCase);
        }

        private static JObject Clean(JObject row)
        {
            var c = (JObject)row.DeepClone();
            c.Remove("id");
            return c;
        }
    }
}
