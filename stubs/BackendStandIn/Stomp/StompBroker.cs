// Stand-in for the push broker: a small STOMP 1.2 broker over WebSocket. It answers CONNECT,
// keeps SUBSCRIBE/UNSUBSCRIBE per connection, relays each SEND as MESSAGE to the subscribers of
// that exact destination, and records every frame clients send. A test publishes to a topic with
// Publish, reads what clients sent with WaitForFrame, and drops all connections with DropConnections.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace BackendStandIn.Stomp
{
    /// <summary>A frame a client sent: command, headers (unescaped) and body.</summary>
    public class StompRecord
    {
        public string Command { get; set; }
        public IDictionary<string, string> Headers { get; set; }
        public string Body { get; set; }

        public string Header(string name)
        {
            string value;
            return Headers.TryGetValue(name, out value) ? value : null;
        }
    }

    public class StompBroker
    {
        private readonly List<StompSession> _sessions = new List<StompSession>();
        private int _messageId;

        /// <summary>Every frame clients sent (CONNECT, SUBSCRIBE, SEND, ...), in order, each after the broker acted on it.</summary>
        public ConcurrentQueue<StompRecord> Received { get; private set; }

        /// <summary>Forgets the frames received so far (a test starts from a clean record).</summary>
        public void ClearReceived()
        {
            Received = new ConcurrentQueue<StompRecord>();
        }

        public StompBroker()
        {
            Received = new ConcurrentQueue<StompRecord>();
        }

        /// <summary>Sends a MESSAGE to every subscriber of the destination; returns how many got it.</summary>
        public int Publish(string destination, string body, IDictionary<string, string> headers = null)
        {
            int count = 0;
            foreach (var session in Sessions())
            {
                count += session.Deliver(destination, body, headers, Interlocked.Increment(ref _messageId));
            }
            return count;
        }

        public bool HasSubscriber(string destination)
        {
            return Sessions().Any(s => s.IsSubscribed(destination));
        }

        /// <summary>Waits (bounded) for a frame a client sent; null when none came in time.</summary>
        public StompRecord WaitForFrame(string command, Func<StompRecord, bool> match, int timeoutMs)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            do
            {
                var found = Received.FirstOrDefault(r => r.Command == command && (match == null || match(r)));
                if (found != null) return found;
                Thread.Sleep(50);
            }
            while (DateTime.UtcNow < end);
            return null;
        }

        /// <summary>Waits (bounded) until some connection subscribes to the destination.</summary>
        public bool WaitForSubscriber(string destination, int timeoutMs)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (!HasSubscriber(destination))
            {
                if (DateTime.UtcNow > end) return false;
                Thread.Sleep(50);
            }
            return true;
        }

        /// <summary>Closes every client connection abruptly, as a broker restart or a network break would.</summary>
        public void DropConnections()
        {
            foreach (var session in Sessions()) session.Drop();
        }

        /// <summary>Serves one WebSocket connection (after the 101 answer) until the client leaves or it is dropped.</summary>
        public void Serve(WebSocketStream socket)
        {
            var session = new StompSession(this, socket);
            lock (_sessions) _sessions.Add(session);
            try
            {
                session.Run();
            }
            finally
            {
                lock (_sessions) _sessions.Remove(session);
            }
        }

        private List<StompSession> Sessions()
        {
            lock (_sessions) return _sessions.ToList();
        }

        internal void Relay(StompRecord send)
        {
            var headers = send.Headers.Where(h => h.Key != "destination" && h.Key != "content-length" && h.Key != "receipt")
                .ToDictionary(h => h.Key, h => h.Value);
            Publish(send.Header("destination"), send.Body, headers);
        }

        #region frame text
        internal static string Format(string command, IEnumerable<KeyValuePair<string, string>> headers, string body)
        {
            var sb = new StringBuilder(command).Append('\n');
            foreach (var h in headers)
            {
                if (command == "CONNECTED") sb.Append(h.Key).Append(':').Append(h.Value).Append('\n');
                else sb.Append(Escape(h.Key)).Append(':').Append(Escape(h.Value)).Append('\n');
            }
            return sb.Append('\n').Append(body ?? string.Empty).Append('\0').ToString();
        }

        /// <summary>The frames of one WebSocket text message; heart-beats (bare EOLs) are skipped.</summary>
        internal static IEnumerable<StompRecord> Parse(string text)
        {
            foreach (var part in text.Split('\0'))
            {
                var frame = part.TrimStart('\r', '\n');
                if (frame.Length == 0) continue;
                // The headers end at the first empty line ("\n\n" or "\n\r\n"); the body follows as sent.
                int lf = frame.IndexOf("\n\n", StringComparison.Ordinal), crlf = frame.IndexOf("\n\r\n", StringComparison.Ordinal);
                int end = crlf >= 0 && (lf < 0 || crlf < lf) ? crlf : lf;
                int bodyStart = end < 0 ? frame.Length : end + (end == crlf ? 3 : 2);
                var lines = (end < 0 ? frame : frame.Substring(0, end)).Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
                var record = new StompRecord { Command = lines[0], Headers = new Dictionary<string, string>(), Body = frame.Substring(bodyStart) };
                foreach (var line in lines.Skip(1))
                {
                    int colon = line.IndexOf(':');
                    if (colon <= 0) continue;
                    bool raw = record.Command == "CONNECT" || record.Command == "STOMP";
                    var key = raw ? line.Substring(0, colon) : Unescape(line.Substring(0, colon));
                    var value = raw ? line.Substring(colon + 1) : Unescape(line.Substring(colon + 1));
                    if (!record.Headers.ContainsKey(key)) record.Headers[key] = value;
                }
                yield return record;
            }
        }

        private static string Escape(string value)
        {
            return (value ?? string.Empty).Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n").Replace(":", "\\c");
        }

        private static string Unescape(string value)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] == '\\' && i + 1 < value.Length)
                {
                    char c = value[++i];
                    sb.Append(c == 'n' ? '\n' : c == 'r' ? '\r' : c == 'c' ? ':' : c);
                }
                else sb.Append(value[i]);
            }
            return sb.ToString();
        }
        #endregion
    }

    /// <summary>One client connection: its subscriptions (id -> destination) and its reader thread.</summary>
    internal class StompSession
    {
        private readonly StompBroker _broker;
        private readonly WebSocketStream _socket;
        private readonly Dictionary<string, string> _subscriptions = new Dictionary<string, string>();
        private readonly ManualResetEvent _done = new ManualResetEvent(false);

        public StompSession(StompBroker broker, WebSocketStream socket)
        {
            _broker = broker;
            _socket = socket;
        }

        /// <summary>
        /// Reads on its own thread and returns when the client leaves or Drop is called; the
        /// caller's connection is then closed by the server, which also ends the reader.
        /// </summary>
        public void Run()
        {
            new Thread(ReadLoop) { IsBackground = true, Name = "StompBroker session" }.Start();
            _done.WaitOne();
            lock (_subscriptions) _subscriptions.Clear();
        }

        public void Drop()
        {
            lock (_subscriptions) _subscriptions.Clear();
            _done.Set();
        }

        public bool IsSubscribed(string destination)
        {
            lock (_subscriptions) return _subscriptions.ContainsValue(destination);
        }

        public int Deliver(string destination, string body, IDictionary<string, string> headers, int messageId)
        {
            List<string> ids;
            lock (_subscriptions) ids = _subscriptions.Where(s => s.Value == destination).Select(s => s.Key).ToList();
            foreach (var id in ids)
            {
                var all = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("destination", destination),
                    new KeyValuePair<string, string>("subscription", id),
                    new KeyValuePair<string, string>("message-id", messageId.ToString()),
                    new KeyValuePair<string, string>("content-length", Encoding.UTF8.GetByteCount(body ?? string.Empty).ToString())
                };
                if (headers != null) all.AddRange(headers.Where(h => all.All(a => a.Key != h.Key)));
                try { _socket.WriteText(StompBroker.Format("MESSAGE", all, body)); }
                catch (Exception) { Drop(); return 0; }
            }
            return ids.Count;
        }

        private void ReadLoop()
        {
            try
            {
                string text;
                while (!_done.WaitOne(0) && (text = _socket.ReadText()) != null)
                {
                    foreach (var frame in StompBroker.Parse(text))
                    {
                        if (_done.WaitOne(0)) return;
                        Handle(frame);
                        _broker.Received.Enqueue(frame);
                    }
                }
            }
            catch (Exception) { }
            finally { _done.Set(); }
        }

        private void Handle(StompRecord frame)
        {
            switch (frame.Command)
            {
                case "CONNECT":
                case "STOMP":
                    _socket.WriteText(StompBroker.Format("CONNECTED", new Dictionary<string, string>
                    {
                        { "version", "1.2" }, { "heart-beat", "0,0" }, { "server", "StompBrokerStandIn" }
                    }, null));
                    break;
                case "SUBSCRIBE":
                    lock (_subscriptions) _subscriptions[frame.Header("id") ?? string.Empty] = frame.Header("destination");
                    break;
                case "UNSUBSCRIBE":
                    lock (_subscriptions) _subscriptions.Remove(frame.Header("id") ?? string.Empty);
                    break;
                case "SEND":
                    _broker.Relay(frame);
                    break;
                case "DISCONNECT":
                    var receipt = frame.Header("receipt");
                    if (receipt != null) _socket.WriteText(StompBroker.Format("RECEIPT", new Dictionary<string, string> { { "receipt-id", receipt } }, null));
                    _done.Set();
                    return;
            }
            var asked = frame.Header("receipt");
            if (asked != null && frame.Command != "CONNECT")
            {
                _socket.WriteText(StompBroker.Format("RECEIPT", new Dictionary<string, string> { { "receipt-id", asked } }, null));
            }
        }
    }
}
