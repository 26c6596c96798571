// Stand-in for the REST backend: the text-service robot and the turn to a person. A test seeds
// which robots a customer has (table "robotAw": serviceCode, productCode, serviceRegion,
// applicationCode, data), the robot's knowledge (table "robotKnowledge": productCode, keywords
// comma-separated, subject, answer, knowledgeNo, knowledgeType, kbTitles comma-separated), the
// keywords that turn to a person (table "robotKeywords", the fields of RobotTurnServiceKeywordInfo)
// and the answers before a person is offered (table "robotTurnCount": productCode, serviceRegion,
// count). Questions are answered from the knowledge whose keyword they contain; the applications
// for a person are kept (table "textServiceApplies") and marked when the service is required.
// Also the robot's greetings (table "robotWelcomes", the fields of RobotWelcomeInfo), its guide list
// (table "robotNavs", the fields of RobotInstructionDetail), the chat-file robot's image (table
// "chatFileImages": productCode, serviceRegion, smallImgUrl, bigImgUrl), the chat-file search and
// the input suggestions over the robot's knowledge, the answers' feedback (kept in table
// "robotFeedback") and the suggested questions (table "robotBusinesses").
using System;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace BackendStandIn.Areas
{
    public class RobotArea : IArea
    {
        public void Register(BackendServer server)
        {
            // GetAwList: headers sid, eid; query customerServiceCode, productCode, serviceRegion.
            server.Get("/knowledge/api/kb/check/list", r =>
            {
                var rows = r.Store.Table("robotAw").Where(a => RecordTable.Text(a, "serviceCode") == r.Q("customerServiceCode")
                    && RecordTable.Text(a, "productCode") == r.Q("productCode") && RecordTable.Text(a, "serviceRegion") == r.Q("serviceRegion"));
                var list = new JArray(rows.Select(a => new JObject { ["data"] = a["data"], ["serviceRegion"] = a["serviceRegion"], ["applicationCode"] = a["applicationCode"] }));
                return BackendResponse.Json(new JObject { ["status"] = 200, ["statusDescription"] = "OK", ["response"] = list });
            });

            // GetKnowledgeCenterRobotChat: query text, productCode, lang, targetArea, type. The
            // first knowledge whose keyword the text contains answers; all of them are recommended.
            server.Get("/knowledge/api/kb/robot/search", r => RobotAnswer(r));

            // GetCNKnowledgeCenterRobotChat: query text, productCode, lang, targetArea; answered as
            // GetKnowledgeCenterRobotChat is.
            server.Get("/knowledge/api/kb/robot/search/chatfile", r => RobotAnswer(r));

            // ChatfileSearch: header sid; query searchContent, productCode, lang, serviceRegion,
            // targetArea, filterInvalidAnswer, getKbInfo, source. The first knowledge whose keyword
            // the text contains answers; the knowledge list holds all of them.
            server.Get("/knowledge/api/kb/chatfile/search", r =>
            {
                var question = r.Q("searchContent");
                var hits = Matches(r.Store, r.Q("productCode"), question);
                var first = hits.FirstOrDefault();
                var data = new JObject
                {
                    ["query_content"] = question,
                    ["answer"] = first == null ? "" : RecordTable.Text(first, "answer"),
                    ["original_answer"] = first == null ? "" : RecordTable.Text(first, "answer"),
                    ["knowledge_no"] = first == null ? 0 : (long)first["knowledgeNo"],
                    ["knowledge_type"] = first == null ? null : RecordTable.Text(first, "knowledgeType"),
                    ["original_knowledge_subject"] = first == null ? null : RecordTable.Text(first, "subject"),
                    ["knowledgeList"] = new JArray(hits.Select(k => new JObject
                    {
                        ["knowledge_no"] = RecordTable.Text(k, "knowledgeNo"),
                        ["knowledge_type"] = k["knowledgeType"],
                        ["original_knowledge_subject"] = k["subject"],
                        ["title"] = k["subject"],
                        ["answer"] = k["answer"],
                        ["response_content"] = k["answer"]
                    }))
                };
                return Reply.Ok(new JObject { ["data"] = data });
            });

            // GetMsgSuggest: header sid; query text, productCode, lang. The subjects of the product's
            // knowledge that hold the text.
            server.Get("/knowledge/api/kb/search/associative/word", r =>
            {
                var text = r.Q("text") ?? string.Empty;
                var subjects = r.Store.Table("robotKnowledge").Where(k => RecordTable.Text(k, "productCode") == r.Q("productCode")
                        && text.Length > 0 && (RecordTable.Text(k, "subject") ?? string.Empty).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                    .Select(k => RecordTable.Text(k, "subject")).Distinct();
                return Reply.Ok(new JObject { ["suggestPrefix"] = new JArray(subjects), ["userInput"] = text });
            });

            // FeedbackKnowledgeCenter: JSON body FeedbackRequest (query_content, feedback_data,
            // product_no, userId); kept. Answers true.
            server.Post("/knowledge/restful/standard/kmo/kgapp/ai/faq/feedback", r =>
            {
                var feedback = r.Json as JObject;
                if (feedback == null) return BackendResponse.Json(new JValue(false));
                feedback.Remove("id");
                r.Store.Table("robotFeedback").Add(feedback);
                return BackendResponse.Json(new JValue(true));
            });

            // GetSmartGreetingsV2: headers sid, token; query lang, serviceRegion, productCode. The
            // product's greetings in the region (and language, when one is set on the greeting).
            server.Get("/aiogateway/userv2/api/robot/welcome", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var rows = r.Store.Table("robotWelcomes").Where(w => RecordTable.Text(w, "productCode") == r.Q("productCode")
                    && RecordTable.Text(w, "serviceRegion") == r.Q("serviceRegion")
                    && (string.IsNullOrEmpty(RecordTable.Text(w, "lang")) || RecordTable.Text(w, "lang") == r.Q("lang")));
                return Reply.Ok(new JObject { ["data"] = new JArray(rows.Select(w => w.DeepClone())) });
            });

            // GetChatFileImageMsg: header token; query productCode, serviceRegion. The robot's image,
            // none when not set up.
            server.Get("/aiogateway/userv2/api/robot/chatfile/img", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var image = r.Store.Table("chatFileImages").Where(i => RecordTable.Text(i, "productCode") == r.Q("productCode")
                    && RecordTable.Text(i, "serviceRegion") == r.Q("serviceRegion")).LastOrDefault();
                return Reply.Ok(image == null ? null : new JObject { ["data"] = image });
            });

            // GetSmartInstruction: query productCode, pageNum (from 1), pageSize. The product's
            // guide list, a page of it.
            server.Get("/userservice/api/getRobotNavlist", r =>
            {
                var rows = r.Store.Table("robotNavs").Where(n => RecordTable.Text(n, "productCode") == r.Q("productCode"));
                int pageNum, pageSize;
                if (!int.TryParse(r.Q("pageNum"), out pageNum) || pageNum < 1) pageNum = 1;
                if (!int.TryParse(r.Q("pageSize"), out pageSize) || pageSize < 1) pageSize = rows.Count;
                var page = Reply.Page(rows, r.Q("pageNum"), r.Q("pageSize"), 1);
                return BackendResponse.Json(new JObject
                {
                    ["status"] = 200,
                    ["statusDescription"] = "OK",
                    ["response"] = new JObject
                    {
                        ["pageNum"] = pageNum,
                        ["pageSize"] = pageSize,
                        ["total"] = rows.Count,
                        ["page"] = pageSize == 0 ? 0 : (rows.Count + pageSize - 1) / pageSize,
                        ["list"] = new JArray(page.Select(n => n.DeepClone())),
                        ["firstPage"] = pageNum == 1,
                        ["lastPage"] = pageNum * pageSize >= rows.Count
                    }
                });
            });

            // GetTurnChatServiceKeyWords / GetTurnChatServiceCount: headers sid, token; query
            // serviceRegion, productCode.
            server.Get("/aiogateway/userv2/api/robot/keyword/list", r => ByProduct(r, "robotKeywords"));
            server.Get("/aiogateway/userv2/api/turn/real/person", r => ByProduct(r, "robotTurnCount"));

            // GetSmartQuestionQuide: headers sid, token; query lang, serviceRegion, productCode,
            // status, date, userId, serviceCode, source. The suggested questions a test seeds (table
            // "robotBusinesses", the fields of RobotQuestionQuideInfo) of the product and region
            // with that status.
            server.Get("/aiogateway/userv2/api/robot/businesses", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var rows = r.Store.Table("robotBusinesses").Where(b => RecordTable.Text(b, "productCode") == r.Q("productCode") && RecordTable.Text(b, "serviceRegion") == r.Q("serviceRegion")
                    && (string.IsNullOrEmpty(r.Q("status")) || RecordTable.Text(b, "status") == null || RecordTable.Text(b, "status") == r.Q("status")));
                return Reply.Ok(new JObject { ["data"] = new JArray(rows.Select(b => b.DeepClone())) });
            });

            // ApplyCustomerServiceTicket: query userId, applyId, productCode, token, ...,
            // classificationNo, keyword, imSource. The application waits for the requirement.
            server.Post("/imconsume/api/textService/produce/apply/ticket", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var apply = new JObject { ["status"] = "ticket" };
                foreach (var name in new[] { "userId", "applyId", "productCode", "serviceRegion", "serviceLanguage", "classificationNo", "keyword", "imSource" })
                {
                    apply[name] = r.Q(name);
                }
                r.Store.Table("textServiceApplies").Add(apply);
                return Reply.Envelope("200", null, null, null);
            });

            // RequireCustomerService: query applyId, token.
            server.Post("/imconsume/api/textService/require/service", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var apply = r.Store.Table("textServiceApplies").Find(r.Q("applyId"), "applyId");
                if (apply == null) return Reply.Fail("404", "no such application");
                apply["status"] = "required";
                return Reply.Envelope("200", null, null, null);
            });

            // IndepthAiSearch: query token, askSessionId; JSON body IndepthAiRequest. The answer
            // streams in two parts, then the titles of its knowledge as a text reply; a question
            // without knowledge fails.
            server.Post("/issueservice/api/ai/text/stream", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var request = r.Json as JObject;
                var question = request == null ? null : (string)request["searchContent"];
                var hit = Matches(r.Store, request == null ? null : (string)request["productCode"], question).FirstOrDefault();
                var session = string.IsNullOrEmpty(r.Q("askSessionId")) ? Guid.NewGuid().ToString("N") : r.Q("askSessionId");
                var sse = new StringBuilder();
                Action<string, string, string> send = (action, message, source) => sse.Append("data:")
                    .Append(new JObject { ["action"] = action, ["message"] = message, ["messageSource"] = source, ["sessionId"] = session }.ToString(Newtonsoft.Json.Formatting.None))
                    .Append("\n\n");
                if (hit == null)
                {
                    send("failed", "no answer", null);
                    return BackendResponse.Text(sse.ToString(), "text/event-stream; charset=utf-8");
                }
                var answer = RecordTable.Text(hit, "answer");
                int half = answer.Length / 2;
                send("answer", answer.Substring(0, half), "ai");
                send("answer", answer.Substring(half), "ai");
                var titles = (RecordTable.Text(hit, "kbTitles") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (titles.Length > 0)
                {
                    var kb = new JArray(titles.Select((t, i) => new JObject { ["id"] = i + 1, ["title"] = t }));
                    send("answer", kb.ToString(Newtonsoft.Json.Formatting.None), "text_reply");
                }
                send("done", null, null);
                return BackendResponse.Text(sse.ToString(), "text/event-stream; charset=utf-8");
            });
        }

        /// <summary>
        /// The first knowledge whose keyword the text contains answers; all of them are recommended.
        /// </summary>
        private static BackendResponse RobotAnswer(BackendRequest r)
        {
            var hits = Matches(r.Store, r.Q("productCode"), r.Q("text"));
            var first = hits.FirstOrDefault();
            var data = new JObject
            {
                ["query_content"] = r.Q("text"),
                ["answer"] = first == null ? "" : RecordTable.Text(first, "answer"),
                ["knowledge_no"] = first == null ? 0 : (long)first["knowledgeNo"],
                ["knowledge_type"] = first == null ? null : RecordTable.Text(first, "knowledgeType"),
                ["original_knowledge_subject"] = first == null ? null : RecordTable.Text(first, "subject"),
                ["recommend"] = new JArray(hits.Select(k => new JObject
                {
                    ["knowledge_no"] = k["knowledgeNo"],
                    ["knowledge_type"] = k["knowledgeType"],
                    ["original_knowledge_subject"] = k["subject"],
                    ["response_content"] = k["answer"]
                }))
            };
            return Reply.Ok(new JObject { ["data"] = data });
        }

        private static JObject[] Matches(BackendStore store, string productCode, string text)
        {
            return store.Table("robotKnowledge").Where(k => RecordTable.Text(k, "productCode") == productCode && !string.IsNullOrEmpty(text)
                && (RecordTable.Text(k, "keywords") ?? "").Split(',').Any(w => w.Length > 0 && text.Contains(w))).ToArray();
        }

        private static BackendResponse ByProduct(BackendRequest r, string table)
        {
            if (Reply.Caller(r) == null) return Reply.Unauthorized();
            var rows = r.Store.Table(table).Where(k => RecordTable.Text(k, "productCode") == r.Q("productCode") && RecordTable.Text(k, "serviceRegion") == r.Q("serviceRegion"));
            return Reply.Ok(new JObject { ["data"] = new JArray(rows.Select(k => k.DeepClone())) });
        }
    }
}
