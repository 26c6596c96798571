using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace LANTAVO.Tests
{
    /// <summary>
    /// The chat server for the tests: Debian's prosody with the project's config (stubs/prosody), on 127.0.0.1.
    /// Reuses the one .ci/run started (LANTAVO_XMPP_DATA and LANTAVO_XMPP_PORT set, still running); otherwise starts
    /// its own through stubs/prosody/start.sh on a free port in a temp folder, and stops and deletes it on Dispose.
    /// </summary>
    public sealed class XmppFixture : IDisposable
    {
        public const string Domain = "lantavo.test";

        private readonly string _script;
        private readonly bool _owned;

        public XmppFixture()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "stubs", "prosody", "start.sh")))
            {
                dir = dir.Parent;
            }
            if (dir == null)
            {
                throw new InvalidOperationException("stubs/prosody/start.sh not found above " + AppDomain.CurrentDomain.BaseDirectory);
            }
            _script = Path.Combine(dir.FullName, "stubs", "prosody", "start.sh");

            string data = Environment.GetEnvironmentVariable("LANTAVO_XMPP_DATA");
            int port;
            if (!string.IsNullOrEmpty(data) && int.TryParse(Environment.GetEnvironmentVariable("LANTAVO_XMPP_PORT"), out port) && Bash("kill -0 \"$(cat '" + data + "/prosody.pid')\"", false) != null)
            {
                DataDir = data;
                Port = port;
                return;
            }
            DataDir = Path.Combine(Path.GetTempPath(), "lantavo-xmpp-" + Guid.NewGuid().ToString("N"));
            Port = int.Parse(Bash("'" + _script + "' '" + DataDir + "' 0", true).Trim());
            _owned = true;
        }

        public string Host { get { return "127.0.0.1"; } }

        public int Port { get; private set; }

        /// <summary>prosody's data folder (accounts, prosody.log).</summary>
        public string DataDir { get; private set; }

        /// <summary>Creates the account user@lantavo.test; the password defaults to the user id, as the client logs in.</summary>
        public void CreateUser(string user, string password = null)
        {
            Bash("'" + _script + "' '" + DataDir + "' " + Port + " '" + user + ":" + (password ?? user) + "'", true);
        }

        /// <summary>Closes every session of user@lantavo.test from the server side.</summary>
        public void Kick(string user)
        {
            Bash("LANTAVO_XMPP_DATA='" + DataDir + "' LANTAVO_XMPP_PORT=" + Port + " prosodyctl --config '"
                + Path.Combine(Path.GetDirectoryName(_script), "prosody.cfg.lua") + "' shell \"c2s:close('" + user + "@" + Domain + "')\"", true);
        }

        /// <summary>
        /// Joins a client stream to prosody until either side closes (for a proxy stand-in's CONNECT tunnel).
        /// </summary>
        public void Tunnel(Stream client)
        {
            using (var server = new TcpClient(Host, Port))
            {
                NetworkStream stream = server.GetStream();
                Task up = client.CopyToAsync(stream).ContinueWith(_ => server.Client.Shutdown(SocketShutdown.Send));
                try { stream.CopyTo(client); } catch (IOException) { }
                try { up.Wait(5000); } catch (AggregateException) { }
            }
        }

        public void Dispose()
        {
            if (!_owned)
            {
                return;
            }
            Bash("kill \"$(cat '" + DataDir + "/prosody.pid')\"; for i in $(seq 50); do [ -f '" + DataDir + "/prosody.pid' ] || break; sleep 0.1; done", false);
            try { Directory.Delete(DataDir, true); } catch (IOException) { }
        }

        /// <summary>Runs a bash command; its output, or null (or an exception when <paramref name="check"/>) on failure.</summary>
        private static string Bash(string command, bool check)
        {
            var psi = new ProcessStartInfo("bash", "-c \"" + command.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (var p = Process.Start(psi))
            {
                Task<string> error = p.StandardError.ReadToEndAsync();
                string output = p.StandardOutput.ReadToEndAsync().Result;
                p.WaitForExit();
                if (p.ExitCode == 0)
                {
                    return output;
                }
                if (check)
                {
                    throw new InvalidOperationException("Failed (" + p.ExitCode + "): " + command + Environment.NewLine + output + error.Result);
                }
                return null;
            }
        }
    }
}
