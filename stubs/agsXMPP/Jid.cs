// Stand-in for the agsXMPP library: a JID "user@server/resource" split into its parts.
namespace agsXMPP
{
    public class Jid
    {
        public Jid(string jid)
        {
            // A null or empty text gives a Jid whose parts are all null.
            if (string.IsNullOrEmpty(jid))
            {
                return;
            }
            int slash = jid.IndexOf('/');
            string bare = slash >= 0 ? jid.Substring(0, slash) : jid;
            if (slash >= 0)
            {
                Resource = jid.Substring(slash + 1);
            }
            int at = bare.IndexOf('@');
            if (at >= 0)
            {
                User = bare.Substring(0, at);
                Server = bare.Substring(at + 1);
            }
            else
            {
                Server = bare;
            }
        }

        public Jid(string user, string server, string resource)
        {
            User = user;
            Server = server;
            Resource = resource;
        }

        public string User { get; private set; }

        public string Server { get; private set; }

        public string Resource { get; private set; }

        public static implicit operator Jid(string jid)
        {
            return jid == null ? null : new Jid(jid);
        }

        public override string ToString()
        {
            string s = Server ?? string.Empty;
            if (!string.IsNullOrEmpty(User))
            {
                s = User + "@" + s;
            }
            if (!string.IsNullOrEmpty(Resource))
            {
                s = s + "/" + Resource;
            }
            return s;
        }
    }
}
