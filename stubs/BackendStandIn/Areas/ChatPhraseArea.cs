// Stand-in for the REST backend: quick phrases and greetings (IM consume service,
// ChatPhraseService). A user's own phrases are added, updated and deleted by the client (table
// "quickPhrases": id, content, common, userId); common phrases (common true) are reference data a
// test seeds there and reach every user. Each user's order of the phrases is what the client last
// sent (table "quickPhraseSorts": userId, quickphraseid, sortNO); the list is read in that order, a
// phrase not yet ordered (sortNO 0) first. The greetings are seeded in table "greetings"
// (category, content, language).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BackendStandIn.Areas
{
    public class ChatPhraseArea : IArea
    {
        private const string Phrases = "quickPhrases";
        private const string Sorts = "quickPhraseSorts";

        public void Register(BackendServer server)
        {
            // GetQuickPhraseList: query token, userId. GetQuickPhraseListByContent: also content.
            server.Get("/imconsume/api/quickPhrase/list", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                return List(r, Visible(r.Store, r.Q("userId")));
            });
            server.Get("/imconsume/api/quickPhrase/search", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var content = r.Q("content") ?? string.Empty;
                return List(r, Visible(r.Store, r.Q("userId")).Where(p => (RecordTable.Text(p, "content") ?? string.Empty).IndexOf(content, StringComparison.OrdinalIgnoreCase) >= 0));
            });

            // addQuickPhrase: query token; JSON body the QuickPhrase. The phrase is the caller's own;
            // the kept phrase (with its new id) is the answer.
            server.Post("/imconsume/api/quickPhrase/add", r =>
            {
                var caller = Reply.Caller(r);
                if (caller == null) return Reply.Unauthorized();
                var body = r.Json as JObject;
                if (body == null || string.IsNullOrWhiteSpace(RecordTable.Text(body, "content"))) return Reply.Envelope("400", "content missing", null, null);
                var phrase = r.Store.Table(Phrases).Add(new JObject
                {
                    ["id"] = r.Store.NextId(),
                    ["content"] = RecordTable.Text(body, "content"),
                    ["common"] = false,
                    ["userId"] = caller.UserId
                });
                return BackendResponse.Json(phrase);
            });

            // addQuickPhraseSortList: query token; JSON body { phraseSortList: [QuickPhraseSort] }.
            server.Post("/imconsume/api/quickPhrase/sort/list", r =>
            {
                var caller = Reply.Caller(r);
                if (caller == null) return Reply.Unauthorized();
                var body = r.Json as JObject;
                var list = body == null ? null : body.GetValue("phraseSortList", StringComparison.OrdinalIgnoreCase) as JArray;
                if (list == null) return Reply.Envelope("400", "phraseSortList missing", null, null);
                foreach (var sort in list.OfType<JObject>())
                {
                    string userId = RecordTable.Text(sort, "userId") ?? caller.UserId, phraseId = RecordTable.Text(sort, "quickphraseid");
                    var row = r.Store.Table(Sorts).Where(s => RecordTable.Text(s, "userId") == userId && RecordTable.Text(s, "quickphraseid") == phraseId).FirstOrDefault()
                        ?? r.Store.Table(Sorts).Add(new JObject { ["userId"] = userId, ["quickphraseid"] = phraseId });
                    row["sortNO"] = sort.GetValue("sortNO", StringComparison.OrdinalIgnoreCase);
                }
                return Reply.Envelope("200", null, null, null);
            });

            // deleteById: query token, id. updateById: query token; JSON body id and content. Only the
            // caller's own phrases change.
            server.Post("/imconsume/api/quickPhrase/delete", r =>
            {
                var caller = Reply.Caller(r);
                if (caller == null) return Reply.Unauthorized();
                var phrase = Own(r.Store, caller, r.Q("id"));
                if (phrase == null) return Reply.Envelope("404", "no such phrase", null, null);
                r.Store.Table(Phrases).Remove(phrase);
                foreach (var sort in r.Store.Table(Sorts).Where(s => RecordTable.Text(s, "quickphraseid") == r.Q("id"))) r.Store.Table(Sorts).Remove(sort);
                return BackendResponse.Json(phrase);
            });
            server.Post("/imconsume/api/quickPhrase/update", r =>
            {
                var caller = Reply.Caller(r);
                if (caller == null) return Reply.Unauthorized();
                var body = r.Json as JObject;
                var phrase = body == null ? null : Own(r.Store, caller, RecordTable.Text(body, "id"));
                if (phrase == null) return Reply.Envelope("404", "no such phrase", null, null);
                phrase["content"] = RecordTable.Text(body, "content");
                return BackendResponse.Json(phrase);
            });

            // GetGreetingList: query token, language. The greetings in that language.
            server.Get("/imconsume/api/greeting/list", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var rows = r.Store.Table("greetings").Where(g => string.IsNullOrEmpty(r.Q("language")) || RecordTable.Text(g, "language") == r.Q("language"));
                return Reply.Envelope("200", null, new JObject { ["greetingList"] = new JArray(rows.Select(g => g.DeepClone())) }, null);
            });
        }

        /// <summary>The user's own phrases and the common ones, each with the user's sortNO.</summary>
        private static IEnumerable<JObject> Visible(BackendStore store, string userId)
        {
            var sorts = store.Table(Sorts).Where(s => RecordTable.Text(s, "userId") == userId)
                .GroupBy(s => RecordTable.Text(s, "quickphraseid")).ToDictionary(g => g.Key, g => g.Last());
            return store.Table(Phrases).Where(p => (bool?)p["common"] == true || RecordTable.Text(p, "userId") == userId)
                .Select(p =>
                {
                    var copy = (JObject)p.DeepClone();
                    JObject sort;
                    copy["sortNO"] = sorts.TryGetValue(RecordTable.Text(p, "id"), out sort) ? sort["sortNO"] : 0;
                    return copy;
                })
                .OrderBy(p => (long)p["sortNO"]).ThenByDescending(p => (long)p["id"]);
        }

        private static JObject Own(BackendStore store, UserRecord caller, string id)
        {
            var phrase = string.IsNullOrEmpty(id) ? null : store.Table(Phrases).Find(id);
            return phrase != null && (bool?)phrase["common"] != true && RecordTable.Text(phrase, "userId") == caller.UserId ? phrase : null;
        }

        private static BackendResponse List(BackendRequest r, IEnumerable<JObject> phrases)
        {
            return Reply.Envelope("200", null, new JObject { ["phraseList"] = new JArray(phrases) }, null);
        }
    }
}
