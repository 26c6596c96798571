// Stand-in for the REST backend: the chat history (chat service and IM consume service message
// records, MessageRecordService). The messages are those the clients save (the text service's
// saveChatRecord, TextCustomerArea) and the web chat's messages sent through the chat service's
// redis/send/message; they are kept in the table "chatMessages" (the client's MessageRecord:
// messageId, sessionId, messageType, sender, receiver, createDate, content, state, ...) and read
// back as exclusive histories (between two users), text-service histories (of one customer), by time
// range, as the latest of each chat partner and as the unread ones of a receiver. The marks of
// TextCustomerArea (table "markedMessages") come back as each record's mark. The days and sessions
// of a customer's chats with a staff member are those of the chat records TextCustomerArea keeps
// (table "imRecords").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BackendStandIn.Areas
{
    public class MessageRecordArea : IArea
    {
        public const string Messages = "chatMessages";
        private const string TextService = "TextService";

        public void Register(BackendServer server)
        {
            // GetRecords / GetRecordCount: fromUserId, toUserId, size, pageIndex (from 1), token,
            // productCode. The messages between the two users, oldest first.
            server.Get("/chatservice/api/message/getRecords", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                return Records(r, Page(Between(r.Store, r.Q("fromUserId"), r.Q("toUserId")), r));
            });
            server.Get("/chatservice/api/message/getRecordCount", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                return Reply.Envelope("200", null, null, Between(r.Store, r.Q("fromUserId"), r.Q("toUserId")).Count().ToString(CultureInfo.InvariantCulture));
            });

            // GetTextServiceRecords / GetTextServiceRecordCount: fromUserId (the customer), size,
            // pageIndex, token, isCustomer, productCode. The customer's text-service messages.
            server.Get("/chatservice/api/message/getTextServiceRecords", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                return Records(r, Page(OfCustomer(r.Store, r.Q("fromUserId")), r));
            });
            server.Get("/chatservice/api/message/getTextServiceRecordCount", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                return Reply.Envelope("200", null, null, OfCustomer(r.Store, r.Q("fromUserId")).Count().ToString(CultureInfo.InvariantCulture));
            });

            // GetChatRecords: fromUserId, toUserId, isStaff, startDate, endDate (exclusive), token,
            // productCode. The messages between the two users in that time.
            server.Get("/chatservice/api/message/getCharRecords", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                return Records(r, InTime(Between(r.Store, r.Q("fromUserId"), r.Q("toUserId")), r.Q("startDate"), r.Q("endDate")));
            });

            // GetRecordsByTime: fromUserId, toUserId, staffId, startTime, endTime, token and
            // optionally imId (a chat record of TextCustomerArea: its messages are those of its
            // session).
            server.Get("/chatservice/api/message/getRecordsByTime", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var rows = InTime(Between(r.Store, r.Q("fromUserId"), r.Q("toUserId")), r.Q("startTime"), r.Q("endTime"));
                var chat = string.IsNullOrEmpty(r.Q("imId")) ? null : r.Store.Table(TextCustomerArea.ImRecords).Find(r.Q("imId"));
                if (chat != null && !string.IsNullOrEmpty(RecordTable.Text(chat, "applyId")))
                {
                    rows = rows.Where(m => RecordTable.Text(m, "sessionId") == RecordTable.Text(chat, "applyId"));
                }
                return Records(r, rows);
            });

            // GetExclusiveRecordsDate / GetRecordsDate: userId (the customer), staffID, token,
            // serviceRegion. The days of their exclusive (or text-service) chats, one per row.
            server.Get("/chatservice/api/message/exclusive/date/of/chat", r => ChatDays(r, true));
            server.Get("/chatservice/api/message/group/date/of/chat", r => ChatDays(r, false));

            // GetExclusiveRecordIncomingTime / GetRecordIncomingTime: userId, staffID, token,
            // currentDate (yyyy-MM-dd), serviceRegion. The chats of that day, one row each: id,
            // start, end, filed (Y/N), issue id, issue CRM id, issue status, related issue, its CRM id.
            server.Get("/chatservice/api/message/exclusive/come/in/time", r => ChatSessions(r, true));
            server.Get("/chatservice/api/message/group/come/in/time", r => ChatSessions(r, false));

            // GetTextServiceTopMessageRecords: fromUserId (the customer), token. Its latest
            // text-service messages, newest first.
            server.Get("/imconsume/api/message/getTextServiceTopMessageRecords", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                return Records(r, OfCustomer(r.Store, r.Q("fromUserId")).Reverse().Take(20));
            });

            // GetTopUserRecords: userId, token. The latest message with each chat partner (no
            // text-service messages), newest first.
            server.Get("/imconsume/api/message/getTopUserRecords", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var userId = r.Q("userId");
                var latest = Sorted(r.Store.Table(Messages).Where(m => RecordTable.Text(m, "messageType") != TextService
                        && (RecordTable.Text(m, "sender") == userId || RecordTable.Text(m, "receiver") == userId)))
                    .GroupBy(m => RecordTable.Text(m, "sender") == userId ? RecordTable.Text(m, "receiver") : RecordTable.Text(m, "sender"))
                    .Select(g => g.Last())
                    .OrderByDescending(When);
                return Records(r, latest);
            });

            // GetUnreadMessage: fromUserId (the receiver), token. The messages sent to it that are
            // unread or were not delivered (MessageStatus Unread 0, Unarrive 3).
            server.Get("/imconsume/api/message/getUnreadMessage", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var userId = r.Q("fromUserId");
                return Records(r, Sorted(r.Store.Table(Messages).Where(m => RecordTable.Text(m, "receiver") == userId
                    && (RecordTable.Text(m, "state") == "0" || RecordTable.Text(m, "state") == "3"))));
            });

            // SendWebMessage: JSON body the message (MessageBase) for the web customer; kept as an
            // unread text-service record from the sender's to the receiver's user (the JIDs' user part).
            server.Post("/chatservice/chat/redis/send/message", r =>
            {
                var message = r.Json as JObject;
                if (message == null) return Reply.Fail("400", "message body missing");
                var sendTime = RecordTable.Text(message, "sendTime") ?? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                r.Store.Table(Messages).Add(new JObject
                {
                    ["id"] = r.Store.NextId(),
                    ["messageId"] = RecordTable.Text(message, "messageId"),
                    ["sessionId"] = RecordTable.Text(message, "sessionId"),
                    ["messageType"] = TextService,
                    ["sessionJid"] = RecordTable.Text(message, "fromUserJid"),
                    ["sender"] = JidUser(RecordTable.Text(message, "fromUserJid")),
                    ["receiver"] = JidUser(RecordTable.Text(message, "toUserJid")),
                    ["createDate"] = sendTime,
                    ["content"] = message.ToString(Newtonsoft.Json.Formatting.None),
                    ["length"] = message.ToString(Newtonsoft.Json.Formatting.None).Length,
                    ["state"] = 0
                });
                return Reply.Envelope("200", null, null, null);
            });
        }

        /// <summary>Keeps a message record a client saves (MessageRecord JSON), under a new id.</summary>
        public static JObject Save(BackendStore store, JObject record)
        {
            record["id"] = store.NextId();
            if (string.IsNullOrEmpty(RecordTable.Text(record, "createDate")))
            {
                record["createDate"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            }
            return store.Table(Messages).Add(record);
        }

        private static IEnumerable<JObject> Between(BackendStore store, string a, string b)
        {
            return Sorted(store.Table(Messages).Where(m =>
                (RecordTable.Text(m, "sender") == a && RecordTable.Text(m, "receiver") == b)
                || (RecordTable.Text(m, "sender") == b && RecordTable.Text(m, "receiver") == a)));
        }

        private static IEnumerable<JObject> OfCustomer(BackendStore store, string customerId)
        {
            return Sorted(store.Table(Messages).Where(m => RecordTable.Text(m, "messageType") == TextService
                && (RecordTable.Text(m, "sender") == customerId || RecordTable.Text(m, "receiver") == customerId)));
        }

        private static IEnumerable<JObject> InTime(IEnumerable<JObject> rows, string start, string end)
        {
            DateTime from, to;
            bool hasFrom = DateTime.TryParse(start, CultureInfo.InvariantCulture, DateTimeStyles.None, out from);
            bool hasTo = DateTime.TryParse(end, CultureInfo.InvariantCulture, DateTimeStyles.None, out to);
            return rows.Where(m => (!hasFrom || When(m) >= from) && (!hasTo || When(m) < to));
        }

        private static IEnumerable<JObject> Sorted(IEnumerable<JObject> rows)
        {
            return rows.OrderBy(When).ThenBy(m => (long)m["id"]);
        }

        private static DateTime When(JObject message)
        {
            DateTime date;
            return DateTime.TryParse(RecordTable.Text(message, "createDate"), CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? date : DateTime.MinValue;
        }

        private static IEnumerable<JObject> Page(IEnumerable<JObject> rows, BackendRequest r)
        {
            return Reply.Page(rows, r.Q("pageIndex"), r.Q("size"), 1);
        }

        /// <summary>The records with their marks, in a code "200" reply.</summary>
        private static BackendResponse Records(BackendRequest r, IEnumerable<JObject> rows)
        {
            var marks = new HashSet<string>(r.Store.Table(TextCustomerArea.Marks).All().Select(m => RecordTable.Text(m, "messageId")));
            var list = new JArray(rows.Select(m =>
            {
                var copy = (JObject)m.DeepClone();
                copy["mark"] = marks.Contains(RecordTable.Text(m, "messageId") ?? string.Empty);
                return copy;
            }));
            return Reply.Envelope("200", null, new JObject { ["recordList"] = list }, null);
        }

        private static IEnumerable<JObject> Chats(BackendRequest r, bool exclusive)
        {
            string userId = r.Q("userId"), staffId = r.Q("staffID");
            return r.Store.Table(TextCustomerArea.ImRecords).Where(c => RecordTable.Text(c, "userId") == userId
                && RecordTable.Text(c, "staffId") == staffId
                && (RecordTable.Text(c, "kind") == "exclusive") == exclusive
                && !string.IsNullOrEmpty(RecordTable.Text(c, "startDate")));
        }

        private static BackendResponse ChatDays(BackendRequest r, bool exclusive)
        {
            if (Reply.Caller(r) == null) return Reply.Unauthorized();
            var days = Chats(r, exclusive).Select(c => Day(RecordTable.Text(c, "startDate"))).Distinct().OrderBy(d => d, StringComparer.Ordinal);
            return Reply.Envelope("200", null, new JObject { ["data"] = new JArray(days.Select(d => new JArray(d))) }, null);
        }

        private static BackendResponse ChatSessions(BackendRequest r, bool exclusive)
        {
            if (Reply.Caller(r) == null) return Reply.Unauthorized();
            var issues = r.Store.Table("issues");
            var rows = Chats(r, exclusive).Where(c => Day(RecordTable.Text(c, "startDate")) == r.Q("currentDate"))
                .OrderBy(c => RecordTable.Text(c, "startDate"), StringComparer.Ordinal)
                .Select(c =>
                {
                    string issueId = RecordTable.Text(c, "issueId"), related = RecordTable.Text(c, "relatedIssue");
                    var issue = string.IsNullOrEmpty(issueId) ? null : issues.Find(issueId, "issueId");
                    var relatedIssue = string.IsNullOrEmpty(related) ? null : issues.Find(related, "issueId");
                    return new JArray(
                        RecordTable.Text(c, "id"),
                        RecordTable.Text(c, "startDate"),
                        RecordTable.Text(c, "endDate") ?? string.Empty,
                        string.IsNullOrEmpty(issueId) ? "N" : "Y",
                        issueId ?? string.Empty,
                        issue == null ? string.Empty : RecordTable.Text(issue, "crmId") ?? string.Empty,
                        issue == null ? string.Empty : RecordTable.Text(issue, "issueStatus") ?? string.Empty,
                        related ?? string.Empty,
                        relatedIssue == null ? string.Empty : RecordTable.Text(relatedIssue, "crmId") ?? string.Empty);
                });
            return Reply.Envelope("200", null, new JObject { ["data"] = new JArray(rows) }, null);
        }

        private static string Day(string dateTime)
        {
            DateTime date;
            return DateTime.TryParse(dateTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : dateTime;
        }

        private static string JidUser(string jid)
        {
            if (string.IsNullOrEmpty(jid)) return jid;
            int at = jid.IndexOf('@');
            return at < 0 ? jid : jid.Substring(0, at);
        }
    }
}
