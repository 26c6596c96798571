// Stand-in for the REST backend: the chat server's side of the message centre (016). A test names the
// chat server (UseChatServer: host, domain, ports, and how an account is created in it); the client
// asks for that server (imconsume getOpenfireServer), checks and registers its chat account (the
// account is created in the chat server and kept in the table "openfireAccounts"), records its chat
// connections (chat/log/login|logout, table "chatConnectLogs") and its login/logout audit
// (userservice userLoginRecord|userLogoutRecord, table "loginLogoutRecords"), asks whether a chat user
// is online (from those connection records; one user or a batch), reads a user's newest chat record
// (TextCustomerArea) and reads an announcement's detail (table "announcements").
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;
using SCP.Encryption;

namespace BackendStandIn.Areas
{
    public class OpenfireArea : IArea
    {
        private const string Server = "openfireServer";
        private const string Accounts = "openfireAccounts";
        private const string ConnectLogs = "chatConnectLogs";
        private const string LoginLogoutRecords = "loginLogoutRecords";

        private static readonly ConditionalWeakTable<BackendStore, Action<string, string>> CreateAccount = new ConditionalWeakTable<BackendStore, Action<string, string>>();

        /// <summary>
        /// The chat server getOpenfireServer answers with; createAccount(user, password) makes the
        /// account in it when the client registers one.
        /// </summary>
        public static JObject UseChatServer(BackendStore store, string host, string domain, int port, int subPort, Action<string, string> createAccount)
        {
            CreateAccount.Remove(store);
            CreateAccount.Add(store, createAccount);
            return store.Table(Server).Add(new JObject { ["host"] = host, ["domain"] = domain, ["port"] = port, ["subPort"] = subPort });
        }

        public void Register(BackendServer server)
        {
            // GetOpenfireServer: query token, encrypt=true (the system password comes AES-encrypted).
            server.Get("/imconsume/api/openfireServer/getOpenfireServer", r =>
            {
                var info = r.Store.Table(Server).All().LastOrDefault();
                if (info == null) return Reply.Fail("-1", "no chat server");
                info = (JObject)info.DeepClone();
                info["systemUser"] = "admin";
                info["systemPassword"] = AESHelper.Encryption_AES("admin");
                return Reply.Envelope("200", null, new JObject { ["openfireServerInfo"] = info }, null);
            });

            // CheckUserIsExist: the account's username when registered, none otherwise.
            server.Get("/chatservice/api/openfire/check/account/is/register/{userId}", r =>
            {
                var account = r.Store.Table(Accounts).Find(r.Route("userId"), "username");
                return Reply.Envelope("200", null, account == null ? null : new JObject { ["username"] = account["username"], ["name"] = account["name"], ["email"] = account["email"] }, null);
            });

            // RegeisterChatUser: JSON UserEntity with the password AES-encrypted; 201 Created with no body.
            server.Post("/chatservice/api/openfire/add/account/register", r =>
            {
                var entity = r.Json as JObject;
                var username = entity == null ? null : RecordTable.Text(entity, "username");
                if (string.IsNullOrEmpty(username)) return BackendResponse.Status(400, "username missing");
                if (r.Store.Table(Accounts).Find(username, "username") != null) return BackendResponse.Status(409, "account exists");
                var password = RecordTable.Text(entity, "password");
                if (r.Q("encrypt") == "true") password = AESHelper.Decryption_AES(password);
                Action<string, string> create;
                if (CreateAccount.TryGetValue(r.Store, out create)) create(username, password);
                r.Store.Table(Accounts).Add(new JObject { ["username"] = username, ["name"] = entity["name"], ["email"] = entity["email"] });
                return new BackendResponse(201);
            });

            // SaveConnectLog: query userId, resourceKey, virtualId, imRecordId, isCustomer.
            Func<string, Func<BackendRequest, BackendResponse>> connectLog = kind => r =>
            {
                r.Store.Table(ConnectLogs).Add(new JObject
                {
                    ["kind"] = kind,
                    ["userId"] = r.Q("userId"),
                    ["resourceKey"] = r.Q("resourceKey"),
                    ["virtualId"] = r.Q("virtualId"),
                    ["imRecordId"] = r.Q("imRecordId"),
                    ["isCustomer"] = r.Q("isCustomer")
                });
                return Reply.Envelope("200", null, null, null);
            };
            server.Post("/chatservice/chat/log/login", connectLog("login"));
            server.Post("/chatservice/chat/log/logout", connectLog("logout"));

            // ChatUserIsOnline(V2): an empty answer when the user's last connection record (of that
            // resource, when one is given) is a login; otherwise the reason.
            Func<BackendRequest, BackendResponse> online = r =>
            {
                string userId = r.Q("userId"), resourceKey = r.Q("resourceKey");
                var last = r.Store.Table(ConnectLogs).Where(x => RecordTable.Text(x, "userId") == userId
                    && (string.IsNullOrEmpty(resourceKey) || RecordTable.Text(x, "resourceKey") == resourceKey)).LastOrDefault();
                return BackendResponse.Text(last != null && RecordTable.Text(last, "kind") == "login" ? string.Empty : "offline");
            };
            server.Get("/chatservice/api/openfire/check/chat/user/online", online);
            server.Get("/chatservice/api/openfire/check/chat/user/onlineV2", online);

            // BatchCheackChatUserIsOnline: query forceCheckResourceKey; JSON body [{userId, resourceKey}].
            // Data maps "userId_resourceKey" to "" (online) or "Unavailable", as the single check decides.
            server.Post("/chatservice/api/openfire/batch/check/chat/user/online", r =>
            {
                var result = new JObject();
                foreach (var check in (r.Json as JArray ?? new JArray()).OfType<JObject>())
                {
                    string userId = RecordTable.Text(check, "userId"), resourceKey = RecordTable.Text(check, "resourceKey");
                    var last = r.Store.Table(ConnectLogs).Where(x => RecordTable.Text(x, "userId") == userId
                        && (string.IsNullOrEmpty(resourceKey) || RecordTable.Text(x, "resourceKey") == resourceKey)).LastOrDefault();
                    result[userId + "_" + resourceKey] = last != null && RecordTable.Text(last, "kind") == "login" ? string.Empty : "Unavailable";
                }
                return Reply.Ok(new JObject { ["data"] = result });
            });

            // FindLastChatStatusByUserId: query userId; Data = the user's newest chat record
            // (TextCustomerArea's "imRecords") as JSON, none when the user has had no chat.
            server.Get("/chatservice/api/textService/find/lastChatStatusByUserId", r =>
            {
                var chat = r.Store.Table(TextCustomerArea.ImRecords).Where(c => RecordTable.Text(c, "userId") == r.Q("userId")).OrderBy(c => (long)c["id"]).LastOrDefault();
                return Reply.Envelope("200", null, null, chat == null ? null : chat.ToString(Newtonsoft.Json.Formatting.None));
            });

            // UserLoginRecord / UserLogoutRecord: query userId, deviceId, loginTime|logoutTime, token.
            Func<string, Func<BackendRequest, BackendResponse>> loginLogout = kind => r =>
            {
                r.Store.Table(LoginLogoutRecords).Add(new JObject
                {
                    ["kind"] = kind,
                    ["userId"] = r.Q("userId"),
                    ["deviceId"] = r.Q("deviceId"),
                    ["time"] = r.Q(kind + "Time")
                });
                return Reply.Ok();
            };
            server.Post("/userservice/api/userLoginRecord", loginLogout("login"));
            server.Post("/userservice/api/userLogoutRecord", loginLogout("logout"));

            // GetCurrentAnnouncement: the announcement as annInfo (query accessToken, tag).
            server.Get("/announcementservice/api/ann/{annId}", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var ann = r.Store.Table("announcements").Find(r.Route("annId"));
                if (ann == null) return Reply.Fail("-300", "announcement not found");
                return Reply.Ok(new JObject { ["annInfo"] = ann });
            });
        }
    }
}
