// Stand-in for the REST backend: the VNC part of the remote service (/remote/api/remote/...). A test
// seeds the repeaters the real backend's administrators run (AddRepeater). CreateVNCConnectInfo
// gives the controlled machine a new 9-digit id at a repeater of its area and keeps what it was
// sent (the password AES-encrypted as the client sends it) in "vncServerWaits";
// SelectViewerConnectionInfo gives the master that repeater's address for the id and password;
// InsertOrUpdateConnectInfo records sessions in "vncConnections"; DeleteVNCServerWait drops an id.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using SCP.Encryption;

namespace BackendStandIn.Areas
{
    public class RemoteArea : IArea
    {
        public const string Repeaters = "vncRepeaters";
        public const string ServerWaits = "vncServerWaits";
        public const string Connections = "vncConnections";
        private const string Prefix = "/remote/api/remote/";

        private static readonly Random Random = new Random();

        /// <summary>A VNC repeater serving one repeater area.</summary>
        public static JObject AddRepeater(BackendStore store, string repeaterId, string ip, int port, int repeaterArea = 0)
        {
            return store.Table(Repeaters).Add(new JObject { ["repeaterId"] = repeaterId, ["ip"] = ip, ["port"] = port, ["repeaterArea"] = repeaterArea });
        }

        public void Register(BackendServer server)
        {
            // Body VNCServerWaitInfo. A repeater of the sent RepeaterArea (else any) and a new id.
            server.Post(Prefix + "CreateVNCConnectInfo", r =>
            {
                var body = r.Json as JObject ?? new JObject();
                var area = Field(body, "RepeaterArea") ?? "0";
                var repeaters = r.Store.Table(Repeaters);
                var repeater = repeaters.Where(x => RecordTable.Text(x, "repeaterArea") == area).FirstOrDefault() ?? repeaters.All().FirstOrDefault();
                if (repeater == null) return Reply.Fail("-400", "no repeater");

                var waits = r.Store.Table(ServerWaits);
                string id;
                lock (Random)
                {
                    do id = Random.Next(100000000, 1000000000).ToString(); while (waits.Find(id, "vncId") != null);
                }
                var wait = new JObject
                {
                    ["vncId"] = id,
                    ["repeaterId"] = repeater["repeaterId"],
                    ["serverLoginTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                };
                foreach (var name in new[] { "VNCPw", "ESId", "ServerUser", "ServerUserType", "Mode", "RepeaterArea", "ServiceRegion",
                    "ControlledEndDeviceName", "ControlledEndIP", "ControlledEndVNCVersion" })
                {
                    wait[char.ToLowerInvariant(name[0]) + name.Substring(1)] = Field(body, name);
                }
                waits.Add(wait);

                var connected = (body.GetValue("ConnectedRepeaterIds", StringComparison.OrdinalIgnoreCase) as JArray ?? new JArray())
                    .Select(t => (string)t).Concat(new[] { (string)repeater["repeaterId"] }).Distinct();
                return Reply.Ok(new JObject
                {
                    ["id"] = id,
                    ["ip"] = repeater["ip"],
                    ["port"] = repeater["port"],
                    ["repeaterId"] = repeater["repeaterId"],
                    ["serviceRegion"] = wait["serviceRegion"],
                    ["connectedRepeaterIds"] = new JArray(connected)
                });
            });

            // Body {"vncId","vncPwd"} (the query keys are sent empty). The password must be the one
            // the controlled machine registered.
            server.Post(Prefix + "SelectViewerConnectionInfo", r =>
            {
                var body = r.Json as JObject ?? new JObject();
                var vncId = Field(body, "vncId") ?? r.Q("vncId");
                var vncPwd = Field(body, "vncPwd") ?? r.Q("vncPwd");
                var wait = string.IsNullOrEmpty(vncId) ? null : r.Store.Table(ServerWaits).Find(vncId, "vncId");
                if (wait == null || Decrypt(RecordTable.Text(wait, "vncPw")) != vncPwd) return Reply.Fail("-400", "id or password incorrect");
                var repeater = r.Store.Table(Repeaters).Find(RecordTable.Text(wait, "repeaterId"), "repeaterId");
                if (repeater == null) return Reply.Fail("-400", "repeater gone");

                var serverUser = RecordTable.Text(wait, "serverUser");
                var user = serverUser == null ? null : r.Store.FindUser(serverUser);
                return Reply.Ok(new JObject
                {
                    ["id"] = vncId,
                    ["ip"] = repeater["ip"],
                    ["port"] = repeater["port"],
                    ["repeaterId"] = repeater["repeaterId"],
                    ["esId"] = wait["esId"],
                    ["nickname"] = user != null ? user.NickName : serverUser,
                    ["serverLoginTime"] = wait["serverLoginTime"],
                    ["serverUser"] = serverUser,
                    ["serverUserType"] = wait["serverUserType"],
                    ["serviceRegion"] = wait["serviceRegion"],
                    ["controlledEndDeviceName"] = wait["controlledEndDeviceName"],
                    ["controlledEndIP"] = wait["controlledEndIP"],
                    ["controlledEndVNCVersion"] = wait["controlledEndVNCVersion"]
                });
            });

            // Body VNCConnectionInfo: a new SeqId starts a session (VNCId AES-encrypted), a known
            // one is closed (EndTime; NeedDeleteServerWait drops the id).
            server.Post(Prefix + "InsertOrUpdateConnectInfo", r =>
            {
                var body = r.Json as JObject ?? new JObject();
                var seqId = Field(body, "SeqId");
                if (string.IsNullOrEmpty(seqId)) return Reply.Fail("-400", "no seqId");
                var connections = r.Store.Table(Connections);
                var session = connections.Find(seqId, "seqId");
                if (session == null)
                {
                    session = new JObject { ["seqId"] = seqId, ["vncId"] = Decrypt(Field(body, "VNCId")) };
                    foreach (var name in new[] { "ESId", "ServerUserType", "ServerUser", "Viewer", "StartTime", "RepeaterId", "ServiceRegion",
                        "ControlledEndDeviceName", "ControlledEndIP", "ControlledEndVNCVersion", "MainControlDeviceName", "MainControlIP", "MainControlVNCVersion" })
                    {
                        session[char.ToLowerInvariant(name[0]) + name.Substring(1)] = Field(body, name);
                    }
                    connections.Add(session);
                    return Reply.Ok();
                }
                session["endTime"] = Field(body, "EndTime");
                if (Field(body, "NeedDeleteServerWait") == "true")
                {
                    var wait = r.Store.Table(ServerWaits).Find(RecordTable.Text(session, "vncId"), "vncId");
                    if (wait != null) r.Store.Table(ServerWaits).Remove(wait);
                }
                return Reply.Ok();
            });

            server.Post(Prefix + "DeleteVNCServerWait", r =>
            {
                var waits = r.Store.Table(ServerWaits);
                var wait = waits.Where(x => RecordTable.Text(x, "vncId") == r.Q("vncId") && RecordTable.Text(x, "repeaterId") == r.Q("repeaterId")).FirstOrDefault();
                if (wait == null) return Reply.Fail("-400", "no such id");
                waits.Remove(wait);
                return Reply.Ok();
            });
        }

        private static string Field(JObject body, string name)
        {
            var t = body.GetValue(name, StringComparison.OrdinalIgnoreCase);
            if (t == null || t.Type == JTokenType.Null) return null;
            return t.Type == JTokenType.String ? (string)t : t.Type == JTokenType.Boolean ? ((bool)t ? "true" : "false") : t.ToString(Newtonsoft.Json.Formatting.None);
        }

        private static string Decrypt(string text)
        {
            try
            {
                return AESHelper.Decryption_AES(text);
            }
            catch (Exception)
            {
                return text;
            }
        }
    }
}
