// Stand-in for the REST backend: knowledge-base articles (knowledge service), as the search
// program finds and reads them. Articles are reference data a test seeds in table "knowledge"
// (knowledgeBaseId, title, content, knowledgeBaseCategory, productCode; productCode "all" or none
// reaches every product). The issue program's searches read the same articles (as KbInfo: id,
// title, content, category, productCode); its ERP program and error-message suggestions come from
// tables a test seeds, "erpPrograms" (productCode, programCode, programName, erpSystemCode) and
// "erpMessages" (productCode, message); a shared article's share is kept in "knowledgeShares" and
// read back by its id, who opened it in "knowledgeShareReads". The robot's recommended articles are read by their ids as KbInfo.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BackendStandIn.Areas
{
    public class KnowledgeArea : IArea
    {
        public void Register(BackendServer server)
        {
            // GetKnowledgeBaseByText: accessToken, userId, text, product, way, page (from 1), count,
            // and optionally isPrecision, category, classification. Articles whose title or content
            // holds the text (isPrecision False: any of its words).
            server.Get("/knowledge/api/search", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                string text = r.Q("text") ?? string.Empty, product = r.Q("product"), category = r.Q("category");
                var precise = string.Equals(r.Q("isPrecision"), "True", StringComparison.OrdinalIgnoreCase);
                var words = precise ? new[] { text } : text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                var rows = r.Store.Table("knowledge").Where(k =>
                    ForProduct(k, product)
                    && (string.IsNullOrEmpty(category) || RecordTable.Text(k, "knowledgeBaseCategory") == category)
                    && words.Length > 0 && words.Any(w => Holds(k, "title", w) || Holds(k, "content", w)));
                int count;
                var pages = int.TryParse(r.Q("count"), out count) && count > 0 ? (rows.Count + count - 1) / count : 1;
                return Reply.Ok(new JObject
                {
                    ["knowledgeBaseInfos"] = new JArray(Reply.Page(rows, r.Q("page"), r.Q("count"), 1)),
                    ["allCount"] = rows.Count,
                    ["sumPage"] = pages,
                    ["qaCount"] = rows.Count(k => RecordTable.Text(k, "knowledgeBaseCategory") == "0"),
                    ["twCount"] = rows.Count(k => RecordTable.Text(k, "knowledgeBaseCategory") == "1"),
                    ["videoCount"] = rows.Count(k => RecordTable.Text(k, "knowledgeBaseCategory") == "3")
                });
            });

            // GetKnowledgeBaseByID: accessToken, userId, knowledgeBaseId; the article as the only list entry.
            server.Get("/knowledge/api/getKnowledgeBaseByID", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var article = r.Store.Table("knowledge").Find(r.Q("knowledgeBaseId"), "knowledgeBaseId");
                if (article == null) return Reply.Fail("-300", "knowledge not found");
                return Reply.Ok(new JObject { ["knowledgeBaseInfos"] = new JArray(article) });
            });

            // GetKbIdInfo: query lang, kbids (comma-separated article ids). The articles as KbInfo.
            server.Get("/knowledge/api/kb/robot/business/search", r =>
            {
                var ids = (r.Q("kbids") ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToList();
                var kbs = ids.Select(id => r.Store.Table("knowledge").Find(id, "knowledgeBaseId")).Where(k => k != null).Select(k => new JObject
                {
                    ["id"] = k["knowledgeBaseId"],
                    ["title"] = k["title"],
                    ["content"] = k["content"],
                    ["productCode"] = k["productCode"],
                    ["lang"] = r.Q("lang")
                }).ToList();
                return Reply.Ok(new JObject { ["kbs"] = new JArray(kbs), ["totalCount"] = kbs.Count });
            });

            // GetKnowledgeBaseCountByText: accessToken, userId, text, product, way; data how many
            // articles hold any word of the text.
            server.Get("/knowledge/api/searchCount", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                return Reply.Ok(null, Found(r.Store, r.Q("text"), r.Q("product"), false).Count.ToString());
            });

            // GetKnowledgeBaseByTextNew: headers sid, eid; query accessToken, text, productCode,
            // page (from 1), count and the caller's details. The articles holding any word of the text.
            server.Get("/knowledge/api/kb/search", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var rows = Found(r.Store, r.Q("text"), r.Q("productCode"), false);
                return Reply.Ok(new JObject { ["kbs"] = new JArray(Reply.Page(rows, r.Q("page"), r.Q("count"), 1).Select(KbInfo)), ["totalCount"] = rows.Count });
            });

            // GetIssueSearchKnowlege: header sid; JSON body KbSearch (happenedEvent, msg, programName,
            // productCode, page from 1, size). Without any text, the product's articles.
            server.Post("/knowledge/api/kb/issue/search", r =>
            {
                var search = r.Json as JObject ?? new JObject();
                var text = string.Join(" ", new[] { "happenedEvent", "msg", "programName" }.Select(f => RecordTable.Text(search, f)).Where(t => !string.IsNullOrWhiteSpace(t)));
                var rows = Found(r.Store, text, RecordTable.Text(search, "productCode"), true);
                return Reply.Ok(new JObject { ["kbs"] = new JArray(Reply.Page(rows, RecordTable.Text(search, "page"), RecordTable.Text(search, "size"), 1).Select(KbInfo)), ["totalCount"] = rows.Count });
            });

            // GetErpProgram: content, productCode, page (from 1), size; the product's programs whose
            // code or name holds the content.
            server.Get("/knowledge/api/kb/erp/program", r =>
            {
                var content = r.Q("content") ?? string.Empty;
                var rows = r.Store.Table("erpPrograms").Where(p => RecordTable.Text(p, "productCode") == r.Q("productCode")
                    && (Holds(p, "programCode", content) || Holds(p, "programName", content)))
                    .Select(p => new JObject { ["programCode"] = p["programCode"], ["programName"] = p["programName"], ["productCode"] = p["productCode"], ["erpSystemCode"] = p["erpSystemCode"] }).ToList();
                return Reply.Ok(new JObject { ["data"] = new JObject { ["erpPrograms"] = new JArray(Reply.Page(rows, r.Q("page"), r.Q("size"), 1)), ["totalCount"] = rows.Count } });
            });

            // GetErpMsgSuggest: header sid; query text, productCode, lang; the product's error
            // messages holding the text.
            server.Post("/knowledge/api/kb/erp/msg/search", r =>
            {
                var text = r.Q("text") ?? string.Empty;
                var messages = r.Store.Table("erpMessages").Where(m => RecordTable.Text(m, "productCode") == r.Q("productCode") && Holds(m, "message", text))
                    .Select(m => RecordTable.Text(m, "message"));
                return Reply.Ok(new JObject { ["suggestPrefix"] = new JArray(messages), ["userInput"] = text });
            });

            // ShareKnowledgeBaseUrl: query platform; JSON body dataSource, sourceId (the article),
            // userId, ... The share is kept; its id and address are returned.
            server.Post("/knowledge/api/share/new", r =>
            {
                var body = r.Json as JObject ?? new JObject();
                if (r.Store.Table("knowledge").Find(RecordTable.Text(body, "sourceId") ?? string.Empty, "knowledgeBaseId") == null) return Reply.Fail("-300", "knowledge not found");
                var share = (JObject)body.DeepClone();
                share["platform"] = r.Q("platform");
                share["shareId"] = r.Store.NextId();
                share["address"] = "http://" + r.Host + "/knowledge/api/share/new/" + share["shareId"];
                r.Store.Table("knowledgeShares").Add(share);
                return Reply.Ok(new JObject { ["shareId"] = share["shareId"], ["address"] = share["address"] });
            });

            // GetKnowledgeBaseNew: query accessToken (a share opens signed out too); the shared
            // article as the one KnowledgeBaseInfo of the list, none for an unknown share.
            server.Get("/knowledge/api/share/new/{shareId}", r =>
            {
                var share = r.Store.Table("knowledgeShares").Find(r.Route("shareId"), "shareId");
                var article = share == null ? null : r.Store.Table("knowledge").Find(RecordTable.Text(share, "sourceId") ?? string.Empty, "knowledgeBaseId");
                if (article == null) return Reply.Fail("-300", "share not found");
                var info = (JObject)article.DeepClone();
                info.Remove("id");
                return Reply.Ok(new JObject { ["knowledgeBaseInfos"] = new JArray(info), ["allCount"] = 1, ["sumPage"] = 1 });
            });

            // SaveShareReadLog: query accessToken, userId; who opened the share (table "knowledgeShareReads").
            server.Post("/knowledge/api/share/{shareId}/read", r =>
            {
                if (r.Store.Table("knowledgeShares").Find(r.Route("shareId"), "shareId") == null) return Reply.Fail("-300", "share not found");
                r.Store.Table("knowledgeShareReads").Add(new JObject { ["shareId"] = r.Route("shareId"), ["userId"] = r.Q("userId"), ["readTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") });
                return Reply.Ok();
            });

            // GetKcDynamicEntranceShow: header sid; Data "true" for a customer a test gave the
            // dynamic knowledge entrance (table "kcDynamicEntrances": sid), else "false".
            server.Get("/knowledge/api/kc/customer/dynamic/entrance/show", r =>
                Reply.Ok(null, r.Store.Table("kcDynamicEntrances").Find(r.Header("sid") ?? string.Empty, "sid") != null ? "true" : "false"));
        }

        /// <summary>The product's articles whose title or content holds any word of the text; all of them for no text when allowEmpty.</summary>
        private static System.Collections.Generic.List<JObject> Found(BackendStore store, string text, string product, bool allowEmpty)
        {
            var words = (text ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return store.Table("knowledge").Where(k => ForProduct(k, product)
                && (words.Length == 0 ? allowEmpty : words.Any(w => Holds(k, "title", w) || Holds(k, "content", w))));
        }

        /// <summary>An article as the KbInfo of the issue program's searches.</summary>
        private static JObject KbInfo(JObject article)
        {
            var kb = (JObject)article.DeepClone();
            kb["id"] = article["knowledgeBaseId"];
            kb["category"] = article["knowledgeBaseCategory"];
            return kb;
        }

        private static bool ForProduct(JObject article, string product)
        {
            var code = RecordTable.Text(article, "productCode");
            return string.IsNullOrEmpty(product) || string.IsNullOrEmpty(code) || code == "all" || code == product;
        }

        private static bool Holds(JObject article, string field, string word)
        {
            var value = RecordTable.Text(article, field);
            return value != null && value.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
