// Stand-in for the REST backend: knowledge-base articles (knowledge service), as the search
// program finds and reads them. Articles are reference data a test seeds in table "knowledge"
// (knowledgeBaseId, title, content, knowledgeBaseCategory, productCode; productCode "all" or none
// reaches every product).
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
