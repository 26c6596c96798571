// Stand-in for the REST backend: the text service's chat lifecycle (IM consume and chat service,
// TextCustomerService). A staff member's service state (applyStartService/applyStopService, table
// "textServiceStaff") answers whether the staff member is online. Each chat is a chat record (table
// "imRecords", the client's ImOperationRecord: id, applyId, userId, staffId, productCode,
// serviceRegion, machineRegion, status, applyDate, startDate, endDate, relatedIssue, issueId, and
// kind exclusive/robot/text): an exclusive chat is applied for (E_APPLY), taken over
// (E_TAKING_OVER) and stopped (E_DONE); a robot chat is started and stopped; a text or web chat
// (records a test seeds, as the backend's dispatcher makes them) is taken over, ignored, stopped,
// cancelled or released. Issues are tied to a chat by its applyId; a staff member's held customers
// are listed from the records. The messages the client saves go to MessageRecordArea's table; the
// marked messages are kept in "markedMessages", the messages an issue used in "issueMessageIds".
// The robot greeting is the newest RobotGreeting announcement (table "announcements"). Also the
// message centre's look-up of an application's chat, the check that the account's chat is not in
// use on another machine, and its connection-error reports (table "chatConnectionErrors").
using System;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BackendStandIn.Areas
{
    public class TextCustomerArea : IArea
    {
        public const string ImRecords = "imRecords";
        public const string Marks = "markedMessages";
        private const string Staff = "textServiceStaff";

        public void Register(BackendServer server)
        {
            // ApplyStartService / ApplyStopService: query userId, token.
            server.Post("/imconsume/api/textService/applyStartService", r => SetInService(r, true));
            server.Post("/imconsume/api/textService/applyStopService", r => SetInService(r, false));

            // GetUserState: the staff member is online while in service ("200"), else "404".
            server.Get("/imconsume/api/textService/{userId}/online", r =>
            {
                var state = r.Store.Table(Staff).Find(r.Route("userId"), "userId");
                return state != null && (bool)state["inService"] ? Code("200") : Code("404", "offline");
            });

            // ApplyExclusiveService: query userId (the customer), applyId, productCode, staffId,
            // token, machineName, programVersion, changeChatFrom, serviceRegion, machineRegion,
            // relatedIssue. Data = the chat record's id.
            server.Post("/chatservice/api/textService/exclusive/apply", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var chat = NewChat(r, "exclusive", "E_APPLY");
                chat["staffId"] = r.Q("staffId");
                chat["relatedIssue"] = r.Q("relatedIssue");
                return Code("200", null, RecordTable.Text(chat, "id"));
            });

            // StartExclusiveService: query applyId, token. The chat of that application is taken over
            // by the caller (a chat applied for through the chat server alone is recorded here).
            server.Put("/imconsume/api/textService/exclusive/startChat", r =>
            {
                var caller = Reply.Caller(r);
                if (caller == null) return Reply.Unauthorized();
                var chat = ByApplyId(r) ?? r.Store.Table(ImRecords).Add(new JObject { ["applyId"] = r.Q("applyId"), ["kind"] = "exclusive", ["applyDate"] = Now() });
                if (string.IsNullOrEmpty(RecordTable.Text(chat, "staffId"))) chat["staffId"] = caller.UserId;
                chat["status"] = "E_TAKING_OVER";
                chat["startDate"] = Now();
                return Code("200", null, RecordTable.Text(chat, "id"));
            });

            // StopExclusiveService: query applyId, token.
            server.Put("/imconsume/api/textService/exclusive/stopChat", r => End(r, ByApplyId(r), "E_DONE"));

            // GetExclusiveHoldCustomer: query staffId, token, optionally currentDate (yyyy-MM-dd,
            // the day whose finished chats are listed; today without it). Data = HoldCustomersDetail.
            server.Get("/imconsume/api/textService/exclusive/get/hold/customer/info", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var day = string.IsNullOrWhiteSpace(r.Q("currentDate")) ? DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : r.Q("currentDate");
                var chats = r.Store.Table(ImRecords).Where(c => RecordTable.Text(c, "kind") == "exclusive" && RecordTable.Text(c, "staffId") == r.Q("staffId"));
                Func<Func<JObject, bool>, JArray> list = which => new JArray(chats.Where(which).Select(c => c.DeepClone()));
                var detail = new JObject
                {
                    ["takingOverList"] = list(c => RecordTable.Text(c, "status") == "E_TAKING_OVER"),
                    ["waitOfTakeOverQtyList"] = list(c => RecordTable.Text(c, "status") == "E_APPLY"),
                    ["takeOverDoneList"] = list(c => RecordTable.Text(c, "status") == "E_DONE" && (RecordTable.Text(c, "endDate") ?? string.Empty).StartsWith(day, StringComparison.Ordinal))
                };
                return Code("200", null, detail.ToString(Newtonsoft.Json.Formatting.None));
            });

            // ApplyRobotService: query userId, applyId (the robot session), productCode, token,
            // serviceRegion, machineRegion. StopRobotService: query applyId, token, changeChatType.
            server.Post("/imconsume/api/textService/robot/start", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var chat = NewChat(r, "robot", "R_CHATTING");
                chat["startDate"] = Now();
                return Code("200", null, RecordTable.Text(chat, "id"));
            });
            server.Put("/chatservice/api/textService/robot/stop", r =>
            {
                var chat = ByApplyId(r);
                if (chat != null) chat["changeChatType"] = r.Q("changeChatType");
                return End(r, chat, "R_DONE");
            });

            // CancelChat: query virtualId, applyId, token. The waiting application (RobotArea's table
            // "textServiceApplies") and its chat are cancelled.
            server.Put("/imconsume/api/textService/customer/cancel", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var apply = r.Store.Table("textServiceApplies").Find(r.Q("applyId"), "applyId");
                var chat = ByApplyId(r);
                if (apply == null && chat == null) return Code("404", "no such application");
                if (apply != null) apply["status"] = "cancelled";
                if (chat != null && string.IsNullOrEmpty(RecordTable.Text(chat, "endDate")))
                {
                    chat["status"] = "CANCELLED";
                    chat["endDate"] = Now();
                }
                return Code("200");
            });

            // ReleaseOldVirtualChat: query token; JSON body virtualId, imRecordId, applyId. A chat the
            // client left behind (it crashed) is ended.
            server.Post("/imconsume/api/textService/customer/crash", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var chat = ById(r, r.Value("imRecordId")) ?? r.Store.Table(ImRecords).Find(r.Value("applyId"), "applyId");
                return End(r, chat, "RELEASED");
            });

            // IgnoreChat: query userId (the customer), productCode, virtualId, imRecordId, newApplyId,
            // token. A chat still waiting is passed on under the new application id; one that is no
            // longer waiting answers "404".
            server.Post("/imconsume/api/textService/ignoreChat", r =>
            {
                var caller = Reply.Caller(r);
                if (caller == null) return Reply.Unauthorized();
                var chat = ById(r, r.Q("imRecordId"));
                if (chat == null || !string.IsNullOrEmpty(RecordTable.Text(chat, "startDate")) || !string.IsNullOrEmpty(RecordTable.Text(chat, "endDate")))
                {
                    return Code("404", "the chat is not waiting");
                }
                var ignoredBy = chat["ignoredBy"] as JArray ?? new JArray();
                ignoredBy.Add(caller.UserId);
                chat["ignoredBy"] = ignoredBy;
                chat["applyId"] = r.Q("newApplyId");
                return Code("200");
            });

            // StartWebChat: query virtualId, imRecordId, token. The caller takes the waiting chat over;
            // "201" when the customer has left it.
            server.Post("/imconsume/api/textService/web/startChat", r =>
            {
                var caller = Reply.Caller(r);
                if (caller == null) return Reply.Unauthorized();
                var chat = ById(r, r.Q("imRecordId"));
                if (chat == null) return Code("404", "no such chat");
                if (!string.IsNullOrEmpty(RecordTable.Text(chat, "endDate"))) return Code("201", "the chat has ended");
                chat["staffId"] = caller.UserId;
                chat["virtualAccountId"] = r.Q("virtualId");
                chat["status"] = "TAKING_OVER";
                chat["startDate"] = Now();
                return Code("200");
            });

            // StopChat / StopWebChat: query token; JSON body virtualId, imRecordId, fromId,
            // isSendStopMsgSuccess.
            server.Post("/imconsume/api/textService/stopChat/new", r => StopChat(r));
            server.Post("/imconsume/api/textService/web/stopChat/new", r => StopChat(r));

            // SaveChatRecord: query token; JSON body the client's MessageRecord.
            server.Post("/imconsume/api/textService/saveChatRecord", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var record = r.Json as JObject;
                if (record == null) return Code("400", "message record missing");
                MessageRecordArea.Save(r.Store, record);
                return Code("200");
            });

            // SaveMarkRecord: query messageId, imId. RemoveMarkRecord: query messageId.
            server.Post("/chatservice/api/textService/mark/message", r =>
            {
                if (string.IsNullOrEmpty(r.Q("messageId"))) return Code("400", "messageId missing");
                if (r.Store.Table(Marks).Find(r.Q("messageId"), "messageId") == null)
                {
                    r.Store.Table(Marks).Add(new JObject { ["messageId"] = r.Q("messageId"), ["imId"] = r.Q("imId") });
                }
                return Code("200");
            });
            server.Delete("/chatservice/api/textService/remove/marked/message", r =>
            {
                var mark = r.Store.Table(Marks).Find(r.Q("messageId"), "messageId");
                if (mark == null) return Code("404", "the message is not marked");
                r.Store.Table(Marks).Remove(mark);
                return Code("200");
            });

            // SaveIssueUseMessageId: query userId; JSON body the ids of the messages an issue used.
            server.Post("/chatservice/api/textService/saveIssueUseMessageId", r =>
            {
                var ids = r.Json as JArray;
                if (ids == null) return Code("400", "message ids missing");
                foreach (var id in ids)
                {
                    r.Store.Table("issueMessageIds").Add(new JObject { ["userId"] = r.Q("userId"), ["messageId"] = (string)id });
                }
                return Code("200");
            });

            // UpdateIssueId: query applyId, issueId, token, imId. The chats of the application (and
            // the chat record imId) have the issue.
            server.Put("/chatservice/api/textService/issue/update", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var chats = r.Store.Table(ImRecords).Where(c => RecordTable.Text(c, "applyId") == r.Q("applyId")
                    || (!string.IsNullOrEmpty(r.Q("imId")) && RecordTable.Text(c, "id") == r.Q("imId")));
                if (chats.Count == 0) return Code("404", "no such chat");
                foreach (var chat in chats) chat["issueId"] = r.Q("issueId");
                return Code("200");
            });

            // CheckHasIssue: query applyId. Data "TRUE" when a chat of the application has an issue.
            server.Get("/chatservice/api/textService/check/has/issue", r =>
            {
                var has = r.Store.Table(ImRecords).Where(c => RecordTable.Text(c, "applyId") == r.Q("applyId") && !string.IsNullOrEmpty(RecordTable.Text(c, "issueId"))).Any();
                return Code("200", null, has ? "TRUE" : "FALSE");
            });

            // GetSmartGreetings: query token, productCode, serviceRegion. The newest robot greeting
            // (AnnMessageType RobotGreeting 5) for the product ("all" reaches every product) and region.
            server.Get("/announcementservice/api/ann/newest", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                string product = r.Q("productCode"), region = r.Q("serviceRegion");
                var greeting = r.Store.Table("announcements").Where(a => RecordTable.Text(a, "annMessageType") == "5"
                        && (RecordTable.Text(a, "productCode") == "all" || RecordTable.Text(a, "productCode") == product)
                        && (string.IsNullOrEmpty(RecordTable.Text(a, "serviceRegion")) || RecordTable.Text(a, "serviceRegion") == region))
                    .OrderByDescending(a => (long)a["id"]).FirstOrDefault();
                return Reply.Ok(greeting == null ? null : new JObject { ["annInfo"] = greeting });
            });

            // GetApplyInfoExclusiveService: query applyId (no token); Data = the application's chat record as JSON.
            server.Get("/chatservice/api/textService/exclusive/get/apply/info", r =>
            {
                var chat = ByApplyId(r);
                return Code("200", null, chat == null ? null : chat.ToString(Newtonsoft.Json.Formatting.None));
            });

            // CheckIMChatUsing: query userId, productCode, token, staffId, machineName, group. The
            // account's chat of that group is held by the machine that checked it until the user's
            // chat connection logs out (OpenfireArea's "chatConnectLogs"); another machine meanwhile
            // gets "503" with the holder's name (table "imChatUsers").
            server.Get("/chatservice/check/is/login", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var users = r.Store.Table("imChatUsers");
                var held = users.Where(u => RecordTable.Text(u, "userId") == r.Q("userId") && RecordTable.Text(u, "group") == r.Q("group")).LastOrDefault();
                if (held != null && RecordTable.Text(held, "machineName") != r.Q("machineName") && !r.Store.Table("chatConnectLogs").Where(x =>
                        RecordTable.Text(x, "kind") == "logout" && RecordTable.Text(x, "userId") == r.Q("userId") && (long)x["id"] > (long)held["id"]).Any())
                    return Code("503", "account in use", RecordTable.Text(held, "machineName"));
                users.Add(new JObject { ["userId"] = r.Q("userId"), ["group"] = r.Q("group"), ["machineName"] = r.Q("machineName"), ["productCode"] = r.Q("productCode") });
                return Code("200");
            });

            // SaveConnectionError: JSON ConnectionErrorInfo (the reason Base64), kept in "chatConnectionErrors".
            server.Post("/chatservice/api/textService/abnormal", r =>
            {
                var info = r.Json as JObject;
                if (info == null) return BackendResponse.Status(400, "connection error missing");
                info.Remove("id");
                r.Store.Table("chatConnectionErrors").Add(info);
                return BackendResponse.Json("ok");
            });
        }

        private static BackendResponse SetInService(BackendRequest r, bool inService)
        {
            var caller = Reply.Caller(r);
            if (caller == null) return Reply.Unauthorized();
            var userId = r.Q("userId") ?? caller.UserId;
            var state = r.Store.Table(Staff).Find(userId, "userId") ?? r.Store.Table(Staff).Add(new JObject { ["userId"] = userId });
            state["inService"] = inService;
            state["since"] = Now();
            return Code("200");
        }

        private static JObject NewChat(BackendRequest r, string kind, string status)
        {
            var chat = new JObject { ["kind"] = kind, ["status"] = status, ["applyDate"] = Now() };
            foreach (var name in new[] { "userId", "applyId", "productCode", "serviceRegion", "machineRegion" })
            {
                chat[name] = r.Q(name);
            }
            var user = r.Store.FindUserById(r.Q("userId"));
            chat["customerServiceCode"] = user == null ? null : user.ServiceCode;
            return r.Store.Table(ImRecords).Add(chat);
        }

        private static BackendResponse StopChat(BackendRequest r)
        {
            var chat = ById(r, r.Value("imRecordId"));
            if (chat != null) chat["isSendStopMsgSuccess"] = r.Value("isSendStopMsgSuccess");
            return End(r, chat, "DONE");
        }

        /// <summary>Ends the chat (once) with the given status; "404" for an unknown chat.</summary>
        private static BackendResponse End(BackendRequest r, JObject chat, string status)
        {
            if (Reply.Caller(r) == null) return Reply.Unauthorized();
            if (chat == null) return Code("404", "no such chat");
            if (string.IsNullOrEmpty(RecordTable.Text(chat, "endDate")))
            {
                chat["status"] = status;
                chat["endDate"] = Now();
            }
            return Code("200");
        }

        private static JObject ByApplyId(BackendRequest r)
        {
            return string.IsNullOrEmpty(r.Q("applyId")) ? null : r.Store.Table(ImRecords).Where(c => RecordTable.Text(c, "applyId") == r.Q("applyId")).LastOrDefault();
        }

        private static JObject ById(BackendRequest r, string id)
        {
            return string.IsNullOrEmpty(id) ? null : r.Store.Table(ImRecords).Find(id);
        }

        private static BackendResponse Code(string code, string errMsg = null, string data = null)
        {
            return Reply.Envelope(code, errMsg, null, data);
        }

        private static string Now()
        {
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }
}
