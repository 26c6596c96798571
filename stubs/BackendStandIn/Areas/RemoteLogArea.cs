// Stand-in for the REST backend: the remote-assistance session log of the IM consume service
// (RemoteLogService, /imconsume/api/remote). The message centre reports, by the chat's remote session
// id, when the controlled and the master side are ready (user and remote id) and when the session is
// left (connectionType "0" peer to peer, "1" through the repeater); each session is one row of the
// table "remoteSessions" that these reports fill in.
using System;
using Newtonsoft.Json.Linq;

namespace BackendStandIn.Areas
{
    public class RemoteLogArea : IArea
    {
        private const string Sessions = "remoteSessions";

        public void Register(BackendServer server)
        {
            // SaveControlledRemoteLog / SaveMasterRemoteLog: query accessToken, sessionId,
            // controlledUserId|masterUserId, remoteId.
            server.Post("/imconsume/api/remote/controlleduser", r => Save(r, "controlled"));
            server.Post("/imconsume/api/remote/masteruser", r => Save(r, "master"));

            // SaveRemoteLeaveLog: query accessToken, sessionId, connectionType.
            server.Post("/imconsume/api/remote/userleave", r =>
            {
                var session = Session(r);
                if (session == null) return Reply.Unauthorized();
                session["connectionType"] = r.Q("connectionType");
                session["leaveTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                return Reply.Ok();
            });
        }

        private static BackendResponse Save(BackendRequest r, string side)
        {
            var session = Session(r);
            if (session == null) return Reply.Unauthorized();
            session[side + "UserId"] = r.Q(side + "UserId");
            session[side + "RemoteId"] = r.Q("remoteId");
            session[side + "ReadyTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            return Reply.Ok();
        }

        /// <summary>The row of the query's sessionId, made on its first report; null for an unknown token.</summary>
        private static JObject Session(BackendRequest r)
        {
            if (Reply.Caller(r) == null) return null;
            var sessions = r.Store.Table(Sessions);
            return sessions.Find(r.Q("sessionId") ?? string.Empty, "sessionId") ?? sessions.Add(new JObject { ["sessionId"] = r.Q("sessionId") });
        }
    }
}
