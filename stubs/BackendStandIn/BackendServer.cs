// Stand-in for the REST backend: an in-process HTTP/1.1 server bound to 127.0.0.1 on a free port.
// Clients reach it through the program's own proxy setting, so it reads the absolute-form request
// line a proxy gets (GET http://host/path HTTP/1.1) as well as origin-form (GET /path). It routes
// by the URL's path (the host is ignored) and method, answers CONNECT through a registered tunnel
// handler, and keeps its data in a BackendStore. Routes come from the IArea classes of this assembly.
// A CONNECT to port 443 without such a handler is served as the https server: TLS with the
// certificate of the file LANTAVO_TLS_PFX names (made and trusted per run by tls/start.sh), then the
// same routes as a plain request.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace BackendStandIn
{
    public class BackendServer : IDisposable
    {
        private readonly List<RouteEntry> _routes = new List<RouteEntry>();
        private readonly List<KeyValuePair<string, Action<BackendTunnel>>> _tunnels = new List<KeyValuePair<string, Action<BackendTunnel>>>();
        private readonly ConcurrentDictionary<TcpClient, bool> _clients = new ConcurrentDictionary<TcpClient, bool>();
        private TcpListener _listener;
        private Thread _acceptThread;
        private volatile bool _stopped;

        public BackendStore Store { get; private set; }

        /// <summary>Replaces the store with an empty one (routes and tunnel handlers stay), so a test starts from nothing.</summary>
        public void Reset()
        {
            Store = new BackendStore();
        }

        /// <summary>Every request seen, as "METHOD target -> status", for diagnosing a test.</summary>
        public ConcurrentQueue<string> RequestLog { get; private set; }

        public int Port { get; private set; }

        /// <summary>The https server's certificate (from LANTAVO_TLS_PFX); null: CONNECT to 443 is refused.</summary>
        public X509Certificate2 Certificate { get; private set; }

        /// <summary>http://127.0.0.1:port, for calls made straight to the stand-in (no proxy).</summary>
        public string BaseAddress { get { return "http://127.0.0.1:" + Port; } }

        /// <summary>Creates the server and registers every IArea of this assembly; call Start to listen.</summary>
        public BackendServer()
        {
            Store = new BackendStore();
            RequestLog = new ConcurrentQueue<string>();
            var pfx = Environment.GetEnvironmentVariable("LANTAVO_TLS_PFX");
            if (!string.IsNullOrEmpty(pfx) && File.Exists(pfx)) Certificate = new X509Certificate2(pfx, string.Empty);
            var areas = typeof(BackendServer).Assembly.GetTypes()
                .Where(t => typeof(IArea).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface && t.GetConstructor(Type.EmptyTypes) != null)
                .OrderBy(t => t.FullName, StringComparer.Ordinal);
            foreach (var type in areas)
            {
                ((IArea)Activator.CreateInstance(type)).Register(this);
            }
        }

        /// <summary>Creates and starts a server on a free loopback port.</summary>
        public static BackendServer StartNew()
        {
            var server = new BackendServer();
            server.Start();
            return server;
        }

        public void Start()
        {
            _listener = new TcpListener(IPAddress.Loopback, 0);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            _acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "BackendStandIn accept" };
            _acceptThread.Start();
        }

        #region registration
        /// <summary>
        /// Adds a route. method: GET/POST/PUT/DELETE/PATCH/... or "*" for any. template: the path
        /// as the client sends it after the host, including the service prefix, e.g.
        /// "/userservice/api/userInfoById" or "/issueservice/api/issues/{issueId}"; "{name}"
        /// matches one segment, "{*name}" the rest. Matching ignores case, empty segments and a
        /// trailing slash; the most literal template wins, ties go to the first registered.
        /// </summary>
        public void Map(string method, string template, Func<BackendRequest, BackendResponse> handler)
        {
            lock (_routes) _routes.Add(new RouteEntry(method, template, handler));
        }

        public void Get(string template, Func<BackendRequest, BackendResponse> handler) { Map("GET", template, handler); }
        public void Post(string template, Func<BackendRequest, BackendResponse> handler) { Map("POST", template, handler); }
        public void Put(string template, Func<BackendRequest, BackendResponse> handler) { Map("PUT", template, handler); }
        public void Delete(string template, Func<BackendRequest, BackendResponse> handler) { Map("DELETE", template, handler); }
        public void Patch(string template, Func<BackendRequest, BackendResponse> handler) { Map("PATCH", template, handler); }

        /// <summary>
        /// Registers the handler for "CONNECT authority" (host:port, or null for any). The client
        /// gets "200 Connection Established" and the handler the raw stream; without a matching
        /// handler CONNECT is refused (403).
        /// </summary>
        public void RegisterTunnel(string authority, Action<BackendTunnel> handler)
        {
            lock (_tunnels) _tunnels.Add(new KeyValuePair<string, Action<BackendTunnel>>(authority, handler));
        }
        #endregion

        private void AcceptLoop()
        {
            while (!_stopped)
            {
                TcpClient client;
                try { client = _listener.AcceptTcpClient(); }
                catch (Exception) { if (_stopped) return; continue; }
                _clients[client] = true;
                new Thread(() => Serve(client)) { IsBackground = true, Name = "BackendStandIn connection" }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                client.NoDelay = true;
                Serve(client.GetStream(), ((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString());
            }
            catch (Exception ex) when (IsClosedConnection(ex)) { }
            finally
            {
                bool ignored;
                _clients.TryRemove(client, out ignored);
                try { client.Close(); } catch (Exception) { }
            }
        }

        /// <summary>
        /// A connection that the client or Dispose closed, or whose TLS handshake failed. Mono's
        /// SslStream reports a closed connection wrapped in an AggregateException.
        /// </summary>
        private static bool IsClosedConnection(Exception ex)
        {
            var aggregate = ex as AggregateException;
            if (aggregate != null) return aggregate.Flatten().InnerExceptions.All(IsClosedConnection);
            return ex is IOException || ex is ObjectDisposedException || ex is SocketException || ex is AuthenticationException;
        }

        private void Serve(Stream stream, string remoteAddress)
        {
            var reader = new HttpReader(stream);
            while (!_stopped)
            {
                var requestLine = reader.ReadLine();
                if (requestLine == null) return;
                if (requestLine.Length == 0) continue;
                var parts = requestLine.Split(' ');
                if (parts.Length < 3) { Write(reader.Stream, BackendResponse.Status(400, "Bad request line"), false, false); return; }
                var method = parts[0].ToUpperInvariant();
                var target = parts[1];
                var version = parts[2];
                var headers = reader.ReadHeaders();
                if (headers == null) return;

                if (method == "CONNECT")
                {
                    HandleConnect(reader, target, headers, remoteAddress);
                    return;
                }

                var request = new BackendRequest { Method = method, RawTarget = target, Headers = headers, Server = this, RemoteAddress = remoteAddress };
                SplitTarget(request);
                string expect;
                if (headers.TryGetValue("Expect", out expect) && expect.IndexOf("100-continue", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    var cont = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                    reader.Stream.Write(cont, 0, cont.Length);
                    reader.Stream.Flush();
                }
                request.Body = reader.ReadBody(headers);

                var keepAlive = KeepAlive(version, headers);
                var response = Dispatch(request);
                RequestLog.Enqueue(request + " -> " + response.StatusCode);
                if (response.TakeOver != null)
                {
                    Write(reader.Stream, response, false, true);
                    response.TakeOver(new BackendTunnel { Authority = request.Host, Request = request, Headers = headers, Stream = reader.AsStream(), Server = this });
                    return;
                }
                Write(reader.Stream, response, keepAlive, method == "HEAD");
                if (!keepAlive) return;
            }
        }

        private void HandleConnect(HttpReader reader, string authority, IDictionary<string, string> headers, string remoteAddress)
        {
            Action<BackendTunnel> handler;
            lock (_tunnels)
            {
                handler = _tunnels.Where(t => t.Key == null || string.Equals(t.Key, authority, StringComparison.OrdinalIgnoreCase))
                    .Select(t => t.Value).LastOrDefault();
            }
            if (handler == null && Certificate != null && authority.EndsWith(":443", StringComparison.Ordinal))
            {
                handler = tunnel =>
                {
                    using (var tls = new SslStream(tunnel.Stream, false))
                    {
                        tls.AuthenticateAsServer(Certificate, false, SslProtocols.Tls12, false);
                        Serve(tls, remoteAddress);
                    }
                };
            }
            RequestLog.Enqueue("CONNECT " + authority + " -> " + (handler == null ? 403 : 200));
            if (handler == null)
            {
                Write(reader.Stream, BackendResponse.Status(403, "No tunnel handler for " + authority), false, false);
                return;
            }
            var ok = Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection Established\r\n\r\n");
            reader.Stream.Write(ok, 0, ok.Length);
            reader.Stream.Flush();
            handler(new BackendTunnel { Authority = authority, Headers = headers, Stream = reader.AsStream(), Server = this });
        }

        private BackendResponse Dispatch(BackendRequest request)
        {
            var segments = SplitPath(request.Path);
            RouteEntry best = null;
            IDictionary<string, string> bestValues = null;
            lock (_routes)
            {
                foreach (var route in _routes)
                {
                    if (route.Method != "*" && route.Method != request.Method) continue;
                    var values = route.Match(segments);
                    if (values == null) continue;
                    if (best == null || route.Literals > best.Literals) { best = route; bestValues = values; }
                }
            }
            if (best == null)
            {
                return BackendResponse.Status(404, "No route for " + request.Method + " " + request.Path);
            }
            request.RouteValues = bestValues;
            try
            {
                return best.Handler(request) ?? new BackendResponse(204);
            }
            catch (Exception ex)
            {
                return BackendResponse.Status(500, ex.ToString());
            }
        }

        private static void SplitTarget(BackendRequest request)
        {
            var target = request.RawTarget;
            string host = null;
            int schemeEnd = target.IndexOf("://", StringComparison.Ordinal);
            if (schemeEnd > 0 && !target.StartsWith("/", StringComparison.Ordinal))
            {
                var rest = target.Substring(schemeEnd + 3);
                int slash = rest.IndexOfAny(new[] { '/', '?' });
                host = slash < 0 ? rest : rest.Substring(0, slash);
                target = slash < 0 ? "/" : rest.Substring(slash);
                if (target.StartsWith("?", StringComparison.Ordinal)) target = "/" + target;
            }
            if (host == null) request.Headers.TryGetValue("Host", out host);
            request.Host = host;
            int q = target.IndexOf('?');
            request.Path = q < 0 ? target : target.Substring(0, q);
            request.QueryString = q < 0 ? string.Empty : target.Substring(q + 1);
            request.Query = BackendRequest.ParseQuery(request.QueryString);
            request.RouteValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        internal static string[] SplitPath(string path)
        {
            return (path ?? string.Empty).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(Uri.UnescapeDataString).ToArray();
        }

        private static bool KeepAlive(string version, IDictionary<string, string> headers)
        {
            string connection;
            if (!headers.TryGetValue("Connection", out connection)) headers.TryGetValue("Proxy-Connection", out connection);
            connection = connection ?? string.Empty;
            if (connection.IndexOf("close", StringComparison.OrdinalIgnoreCase) >= 0) return false;
            if (version == "HTTP/1.0") return connection.IndexOf("keep-alive", StringComparison.OrdinalIgnoreCase) >= 0;
            return true;
        }

        private static void Write(Stream stream, BackendResponse response, bool keepAlive, bool headOnly)
        {
            var body = response.Body ?? new byte[0];
            var sb = new StringBuilder();
            sb.Append("HTTP/1.1 ").Append(response.StatusCode).Append(' ').Append(response.Reason ?? ReasonPhrase(response.StatusCode)).Append("\r\n");
            foreach (var h in response.Headers) sb.Append(h.Key).Append(": ").Append(h.Value).Append("\r\n");
            if (response.TakeOver == null)
            {
                sb.Append("Content-Length: ").Append(body.Length).Append("\r\n");
                sb.Append("Connection: ").Append(keepAlive ? "keep-alive" : "close").Append("\r\n");
            }
            sb.Append("\r\n");
            var head = Encoding.UTF8.GetBytes(sb.ToString());
            stream.Write(head, 0, head.Length);
            if (!headOnly && response.TakeOver == null && body.Length > 0) stream.Write(body, 0, body.Length);
            stream.Flush();
        }

        private static string ReasonPhrase(int code)
        {
            switch (code)
            {
                case 100: return "Continue";
                case 101: return "Switching Protocols";
                case 200: return "OK";
                case 201: return "Created";
                case 204: return "No Content";
                case 400: return "Bad Request";
                case 401: return "Unauthorized";
                case 403: return "Forbidden";
                case 404: return "Not Found";
                case 500: return "Internal Server Error";
                default: return ((HttpStatusCode)code).ToString();
            }
        }

        public void Dispose()
        {
            _stopped = true;
            try { if (_listener != null) _listener.Stop(); } catch (Exception) { }
            foreach (var c in _clients.Keys.ToList())
            {
                try { c.Close(); } catch (Exception) { }
            }
        }

        private class RouteEntry
        {
            private readonly string[] _segments;
            public string Method { get; private set; }
            public int Literals { get; private set; }
            public Func<BackendRequest, BackendResponse> Handler { get; private set; }

            public RouteEntry(string method, string template, Func<BackendRequest, BackendResponse> handler)
            {
                Method = method.ToUpperInvariant();
                _segments = SplitPath(template);
                Literals = _segments.Count(s => !s.StartsWith("{", StringComparison.Ordinal));
                Handler = handler;
            }

            public IDictionary<string, string> Match(string[] path)
            {
                var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                for (int i = 0; i < _segments.Length; i++)
                {
                    var s = _segments[i];
                    if (s.StartsWith("{*", StringComparison.Ordinal))
                    {
                        values[s.Substring(2, s.Length - 3)] = string.Join("/", path.Skip(i));
                        return values;
                    }
                    if (i >= path.Length) return null;
                    if (s.StartsWith("{", StringComparison.Ordinal)) values[s.Substring(1, s.Length - 2)] = path[i];
                    else if (!string.Equals(s, path[i], StringComparison.OrdinalIgnoreCase)) return null;
                }
                return path.Length == _segments.Length ? values : null;
            }
        }
    }
}
