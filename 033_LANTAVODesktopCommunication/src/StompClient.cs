/*
 * Runs a STOMP session over one WebSocket, in a fixed order: Init builds the socket and fresh wait
 * events, then Connect opens it, sends CONNECT and blocks until CONNECTED, ERROR or a close
 * releases it. Incoming socket messages are split into frames by OnMessageReceived and dispatched
 * by HandleFrame: CONNECTED starts the heart-beat timer and sets IsConnected, MESSAGE is routed
 * through the topic-keyed subscription table, and RECEIPT/ERROR go to the status callback.
 * Subscribe, UnSubscribeAll and Send work only after a successful Connect, and Close tears
 * everything down. Every socket handler compares the sender with the current _socket, so events
 * from a socket replaced by Init or cleared by Close are ignored.
 */
namespace LANTAVO.Desktop.Communication
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Threading;

    using LANTAVO.Common;
    using LANTAVO.Desktop.Core.Communication.Websocket;
    using SuperSocket.ClientEngine.Proxy;
    using WebSocket4Net;

    /// <summary>
    /// STOMP 1.1/1.2 client over a WebSocket (WebSocket4Net), written from what CommunicationCenter
    /// calls. The socket goes through WebRequest.DefaultWebProxy (the program's proxy setting) with
    /// an HTTP CONNECT tunnel. Status changes of the socket and STOMP ERROR/RECEIPT frames go to the
    /// callback given to the constructor; MESSAGE frames go to the callback of their subscription.
    /// </summary>
    public class StompClient
    {
        /// <summary>
        /// Used by both waits in Connect, so one Connect call can block for up to 30 seconds in
        /// total.
        /// </summary>
        private const int ConnectTimeout = 15000;

        private readonly string _url;
        private readonly Receive _statusCallback;
        private readonly object _sync = new object();
        /// <summary>
        /// Keyed by destination topic, with the subscription id and its callback as the value;
        /// subscribing to the same topic again replaces the entry, so each topic has one callback.
        /// </summary>
        private readonly Dictionary<string, KeyValuePair<string, Receive>> _subscriptions = new Dictionary<string, KeyValuePair<string, Receive>>();
        private WebSocket _socket;
        /// <summary>
        /// Init recreates both events for each socket; OnClosed and OnError also set them, so a
        /// failed socket releases a waiting Connect instead of running into the timeout.
        /// </summary>
        private ManualResetEvent _opened = new ManualResetEvent(false);
        private ManualResetEvent _connectAnswered = new ManualResetEvent(false);
        /// <summary>
        /// Taken and cleared by AnswerConnect, so only the first CONNECTED or ERROR answer reaches
        /// it.
        /// </summary>
        private Receive _connectCallback;
        private Timer _heartBeatTimer;
        /// <summary>
        /// Negotiated intervals in milliseconds; 0 switches that direction off.
        /// </summary>
        private int _sendInterval;
        private int _receiveInterval;
        private DateTime _lastSent;
        private DateTime _lastReceived;
        /// <summary>
        /// Counter behind the ids "sub-1", "sub-2" and so on, advanced with Interlocked.
        /// </summary>
        private int _subscriptionId;

        public StompClient(string url, Receive callback)
        {
            _url = url;
            _statusCallback = callback;
        }

        /// <summary>
        /// Milliseconds between heart-beats this client sends (the first value of the heart-beat header).
        /// </summary>
        public int HeartBeatOut { get; set; }

        /// <summary>
        /// Milliseconds between heart-beats this client wants from the server.
        /// </summary>
        public int HeartBeatIn { get; set; }

        public bool IsConnected { get; private set; }

        /// <summary>
        /// Makes a fresh socket for the next Connect.
        /// </summary>
        public void Init()
        {
            var uri = new Uri(_url);
            var socket = new WebSocket(_url, "", WebSocketVersion.Rfc6455);
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            // GetProxy returns the destination itself when no proxy applies, so the tunnel is used
            // only when a different proxy address comes back.
            if (proxy != null && !proxy.IsBypassed(uri))
            {
                Uri proxyUri = proxy.GetProxy(uri);
                if (proxyUri != null && proxyUri != uri)
                {
                    socket.Proxy = new HttpConnectProxy(new DnsEndPoint(proxyUri.Host, proxyUri.Port));
                }
            }
            // Handlers are attached before the socket is published, so none of its events can be
            // missed.
            socket.Opened += OnOpened;
            socket.Closed += OnClosed;
            socket.Error += OnError;
            socket.MessageReceived += OnMessageReceived;
            // The swap and the new events go under the lock, so a previous connection's
            // already-set events cannot satisfy the next waits.
            lock (_sync)
            {
                _socket = socket;
                _opened = new ManualResetEvent(false);
                _connectAnswered = new ManualResetEvent(false);
            }
        }

        /// <summary>
        /// Opens the socket and sends CONNECT; returns once CONNECTED or ERROR arrived, after handing
        /// it to the callback. Throws when the socket cannot be opened or the server does not answer.
        /// </summary>
        public void Connect(Dictionary<string, string> headers, Receive callback)
        {
            // Needs a prior Init; on a socket of its own, calling Connect again after Close finds
            // _socket null and throws.
            WebSocket socket = _socket;
            _connectCallback = callback;
            socket.Open();
            // _opened is also set on error or close, so the State check is what tells a real open
            // from a failed one.
            if (!_opened.WaitOne(ConnectTimeout) || socket.State != WebSocketState.Open)
            {
                throw new WebException("Cannot open " + _url);
            }

            var connectHeaders = new Dictionary<string, string>();
            // For example HeartBeatOut 10000 and HeartBeatIn 5000 give "heart-beat:10000,5000".
            connectHeaders["accept-version"] = "1.1,1.2";
            connectHeaders["host"] = new Uri(_url).Host;
            connectHeaders["heart-beat"] = HeartBeatOut + "," + HeartBeatIn;
            // Caller headers such as login credentials are applied last and can replace the
            // defaults.
            if (headers != null)
            {
                foreach (var kv in headers)
                {
                    connectHeaders[kv.Key] = kv.Value;
                }
            }
            SendFrame(socket, "CONNECT", connectHeaders, null);
            // A socket close also sets this event, so Connect then returns without an exception or
            // a callback while IsConnected stays false.
            if (!_connectAnswered.WaitOne(ConnectTimeout))
            {
                throw new TimeoutException("No answer to CONNECT from " + _url);
            }
        }

        public void Subscribe(string topic, Dictionary<string, string> headers, Receive callback)
        {
            // Unlike Send, this returns silently and records nothing when the session is not up.
            if (!IsConnected)
            {
                return;
            }
            string id = "sub-" + Interlocked.Increment(ref _subscriptionId);
            var subscribeHeaders = new Dictionary<string, string>();
            subscribeHeaders["id"] = id;
            subscribeHeaders["destination"] = topic;
            subscribeHeaders["ack"] = "auto";
            // Caller headers go after the defaults, so they can replace id, destination or ack.
            if (headers != null)
            {
                foreach (var kv in headers)
                {
                    subscribeHeaders[kv.Key] = kv.Value;
                }
            }
            lock (_sync)
            {
                // The entry is stored before SUBSCRIBE goes out, so a MESSAGE that arrives right
                // away finds its callback.
                _subscriptions[topic] = new KeyValuePair<string, Receive>(id, callback);
            }
            SendFrame(_socket, "SUBSCRIBE", subscribeHeaders, null);
        }

        public bool IsSubscribed(string topic)
        {
            lock (_sync)
            {
                return _subscriptions.ContainsKey(topic);
            }
        }

        public void UnSubscribeAll()
        {
            List<string> ids;
            lock (_sync)
            {
                // Ids are copied under the lock and sent outside it; the table is cleared even
                // when not connected, in which case no UNSUBSCRIBE is sent.
                ids = _subscriptions.Values.Select(v => v.Key).ToList();
                _subscriptions.Clear();
            }
            if (IsConnected)
            {
                foreach (string id in ids)
                {
                    SendFrame(_socket, "UNSUBSCRIBE", new Dictionary<string, string> { { "id", id } }, null);
                }
            }
        }

        /// <summary>
        /// Sends a SEND frame with the given headers to the destination.
        /// </summary>
        public void Send(string destination, Dictionary<string, string> headers, string message)
        {
            if (!IsConnected)
            {
                throw new InvalidOperationException("Not connected to " + _url);
            }
            var sendHeaders = new Dictionary<string, string>();
            if (headers != null)
            {
                foreach (var kv in headers)
                {
                    sendHeaders[kv.Key] = kv.Value;
                }
            }
            // destination and content-type are set after the caller headers, so they always win;
            // SendFrame adds content-length, which is 0 for a null message.
            sendHeaders["destination"] = destination;
            sendHeaders["content-type"] = "text/plain;charset=UTF-8";
            SendFrame(_socket, "SEND", sendHeaders, message ?? "");
        }

        /// <summary>
        /// Sends DISCONNECT when connected and closes the socket.
        /// </summary>
        public void Close()
        {
            WebSocket socket;
            lock (_sync)
            {
                // Clearing _socket first makes the handlers and the heart-beat tick ignore this
                // socket from here on.
                socket = _socket;
                _socket = null;
                _subscriptions.Clear();
            }
            StopHeartBeat();
            if (socket == null)
            {
                return;
            }
            try
            {
                if (IsConnected)
                {
                    // DISCONNECT is sent without a receipt request, and the socket is closed right
                    // after it.
                    SendFrame(socket, "DISCONNECT", new Dictionary<string, string>(), null);
                }
                if (socket.State == WebSocketState.Open || socket.State == WebSocketState.Connecting)
                {
                    socket.Close();
                }
            }
            catch (Exception ex)
            {
                LoggerUtils.Error("StompClient", "Close " + _url, ex);
            }
            finally
            {
                // Set even when sending or closing failed, so the client always ends up
                // disconnected.
                IsConnected = false;
            }
        }

        #region Socket events

        private void OnOpened(object sender, EventArgs e)
        {
            if (sender != _socket)
            {
                return;
            }
            // Counts as received traffic, so the silence check starts from the moment of opening.
            _lastReceived = DateTime.Now;
            _opened.Set();
            Report(new StompFrame(EnumStatusCode.OPENSERVER, _url));
        }

        private void OnClosed(object sender, EventArgs e)
        {
            if (sender != _socket)
            {
                return;
            }
            // WaitOne(0) tests without blocking whether the socket had opened, which separates a
            // dropped connection from a failed open.
            bool wasOpen = _opened.WaitOne(0);
            IsConnected = false;
            StopHeartBeat();
            lock (_sync)
            {
                _subscriptions.Clear();
            }
            // Releases a Connect that may still be waiting on either event.
            _opened.Set();
            _connectAnswered.Set();
            Report(new StompFrame(wasOpen ? EnumStatusCode.SERVERCLOSED : EnumStatusCode.CANNOTOPENSERVER, _url));
        }

        private void OnError(object sender, SuperSocket.ClientEngine.ErrorEventArgs e)
        {
            if (sender != _socket)
            {
                return;
            }
            bool wasOpen = _opened.WaitOne(0);
            // Releases Connect's open wait, whose State check then throws; _connectAnswered is
            // left to OnClosed.
            _opened.Set();
            Report(new StompFrame(wasOpen ? EnumStatusCode.SERVERERROR : EnumStatusCode.CANNOTOPENSERVER, e.Exception == null ? _url : e.Exception.Message));
        }

        private void OnMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            if (sender != _socket)
            {
                return;
            }
            _lastReceived = DateTime.Now;
            string data = e.Message ?? "";
            // One socket message may hold several frames, each ended by NUL; text after the last
            // NUL is handled as a frame too, e.g. "MESSAGE…\0\n" gives the frame "MESSAGE…" plus a
            // "\n" that trims to nothing and is skipped.
            int start = 0;
            while (start < data.Length)
            {
                int end = data.IndexOf('\0', start);
                string text = end < 0 ? data.Substring(start) : data.Substring(start, end - start);
                start = end < 0 ? data.Length : end + 1;
                // Heart-beats are bare end-of-lines between frames.
                text = text.TrimStart('\r', '\n');
                if (text.Length > 0)
                {
                    HandleFrame(text);
                }
            }
        }

        #endregion

        private void HandleFrame(string text)
        {
            // The headers end at the first empty line, "\n\n" or "\n\r\n".
            int headerEnd = text.IndexOf("\n\n", StringComparison.Ordinal);
            int crlfEnd = text.IndexOf("\n\r\n", StringComparison.Ordinal);
            // Example: "MESSAGE\nsubscription:sub-1\n\nhi" has "\n\n" at 21, so the body starts at
            // 23 and is "hi".
            int bodyStart = headerEnd + 2;
            if (crlfEnd >= 0 && (headerEnd < 0 || crlfEnd < headerEnd))
            {
                headerEnd = crlfEnd;
                bodyStart = crlfEnd + 3;
            }
            // A frame with no blank line is taken as headers only, with an empty body.
            if (headerEnd < 0)
            {
                headerEnd = text.Length;
                bodyStart = text.Length;
            }
            string[] lines = text.Substring(0, headerEnd).Split('\n');
            // Trimming '\r' lets frames with CRLF line ends give the same command and headers.
            string command = lines[0].TrimEnd('\r');
            var headers = new Dictionary<string, string>();
            for (int i = 1; i < lines.Length; i++)
            {
                string line = lines[i].TrimEnd('\r');
                int colon = line.IndexOf(':');
                // Lines without a colon, or with an empty key, are skipped.
                if (colon <= 0)
                {
                    continue;
                }
                string key = Unescape(line.Substring(0, colon));
                // The first occurrence of a repeated header is the one that counts.
                if (!headers.ContainsKey(key))
                {
                    // The split is at the first raw colon; colons inside a value arrive escaped as
                    // "\c" and are restored by Unescape.
                    headers.Add(key, Unescape(line.Substring(colon + 1)));
                }
            }
            string body = text.Substring(bodyStart);

            switch (command)
            {
                case "CONNECTED":
                    // Heart-beat is started, and IsConnected set, before Connect is released, so
                    // the caller sees a usable session when it returns.
                    StartHeartBeat(headers);
                    IsConnected = true;
                    AnswerConnect(new StompFrame(EnumStatusCode.CONNECTED, body, headers));
                    break;
                case "MESSAGE":
                    Receive callback = null;
                    lock (_sync)
                    {
                        string id;
                        headers.TryGetValue("subscription", out id);
                        foreach (var kv in _subscriptions)
                        {
                            // The subscription id decides; only a frame without that header falls
                            // back to matching the destination topic, and the first match wins.
                            if (kv.Value.Key == id || (id == null && headers.ContainsKey("destination") && kv.Key == headers["destination"]))
                            {
                                callback = kv.Value.Value;
                                break;
                            }
                        }
                    }
                    if (callback != null)
                    {
                        // Handler exceptions are logged so that the remaining frames of the
                        // message still get handled.
                        try
                        {
                            callback(new StompFrame(EnumStatusCode.MESSAGE, body, headers));
                        }
                        catch (Exception ex)
                        {
                            LoggerUtils.Error("StompClient", "Message handling failed", ex);
                        }
                    }
                    break;
                case "RECEIPT":
                    Report(new StompFrame(EnumStatusCode.RECEIPT, body, headers));
                    break;
                case "ERROR":
                    var error = new StompFrame(EnumStatusCode.ERROR, body, headers);
                    // An ERROR before CONNECTED is the answer to CONNECT, so Connect's callback
                    // gets it and the status callback gets it as well.
                    if (!IsConnected)
                    {
                        AnswerConnect(error);
                    }
                    Report(error);
                    break;
            }
        }

        private void AnswerConnect(StompFrame frame)
        {
            Receive callback = _connectCallback;
            _connectCallback = null;
            try
            {
                if (callback != null)
                {
                    callback(frame);
                }
            }
            finally
            {
                // Set in finally so that Connect is released even when the callback throws.
                _connectAnswered.Set();
            }
        }

        private void Report(StompFrame frame)
        {
            try
            {
                if (_statusCallback != null)
                {
                    _statusCallback(frame);
                }
            }
            catch (Exception ex)
            {
                // Status callback exceptions are logged and swallowed, so they never reach the
                // socket event.
                LoggerUtils.Error("StompClient", frame.Code.ToString(), ex);
            }
        }

        #region Heart-beat

        /// <summary>
        /// Negotiates as STOMP says: each side uses the larger of what one offers and the other wants,
        /// and 0 on either side switches that direction off.
        /// </summary>
        private void StartHeartBeat(Dictionary<string, string> headers)
        {
            int serverSends = 0;
            int serverWants = 0;
            string value;
            // A missing or malformed header, or unparsable numbers, leave both values 0, which
            // switches heart-beats off.
            if (headers.TryGetValue("heart-beat", out value))
            {
                string[] parts = value.Split(',');
                if (parts.Length == 2)
                {
                    int.TryParse(parts[0].Trim(), out serverSends);
                    int.TryParse(parts[1].Trim(), out serverWants);
                }
            }
            // Example: HeartBeatOut 10000 with server "0,20000" sends every 20000 ms; HeartBeatIn
            // 5000 against serverSends 0 gives receive 0, so silence is never checked.
            _sendInterval = HeartBeatOut > 0 && serverWants > 0 ? Math.Max(HeartBeatOut, serverWants) : 0;
            _receiveInterval = HeartBeatIn > 0 && serverSends > 0 ? Math.Max(HeartBeatIn, serverSends) : 0;
            _lastSent = DateTime.Now;
            _lastReceived = DateTime.Now;
            StopHeartBeat();
            if (_sendInterval > 0 || _receiveInterval > 0)
            {
                // The timer carries the current socket as its state and ticks once a second, so
                // intervals are honoured to about one second.
                _heartBeatTimer = new Timer(HeartBeatTick, _socket, 1000, 1000);
            }
        }

        private void HeartBeatTick(object state)
        {
            var socket = state as WebSocket;
            // A tick left over from an earlier socket does nothing.
            if (socket == null || socket != _socket)
            {
                return;
            }
            try
            {
                if (_sendInterval > 0 && (DateTime.Now - _lastSent).TotalMilliseconds >= _sendInterval)
                {
                    _lastSent = DateTime.Now;
                    // A heart-beat is a single end-of-line, which the receiving side drops between
                    // frames.
                    socket.Send("\n");
                }
                // A server silent for twice its interval is taken as gone: the socket is closed, so
                // IsConnected turns false and the owner reconnects.
                if (_receiveInterval > 0 && (DateTime.Now - _lastReceived).TotalMilliseconds > 2 * _receiveInterval)
                {
                    StopHeartBeat();
                    socket.Close();
                }
            }
            catch (Exception ex)
            {
                LoggerUtils.Error("StompClient", "Heart-beat", ex);
            }
        }

        private void StopHeartBeat()
        {
            // The field is cleared before disposing, so a second call finds null and does nothing.
            Timer timer = _heartBeatTimer;
            _heartBeatTimer = null;
            if (timer != null)
            {
                timer.Dispose();
            }
        }

        #endregion

        private void SendFrame(WebSocket socket, string command, Dictionary<string, string> headers, string body)
        {
            var builder = new StringBuilder();
            builder.Append(command).Append('\n');
            if (body != null)
            {
                // content-length counts UTF-8 bytes, e.g. "é" counts 2; it is written into the
                // caller's dictionary, and frames without a body get none.
                headers["content-length"] = Encoding.UTF8.GetByteCount(body).ToString();
            }
            foreach (var kv in headers)
            {
                // CONNECT headers are sent unescaped (STOMP 1.2).
                if (command == "CONNECT")
                {
                    builder.Append(kv.Key).Append(':').Append(kv.Value).Append('\n');
                }
                else
                {
                    builder.Append(Escape(kv.Key)).Append(':').Append(Escape(kv.Value)).Append('\n');
                }
            }
            // The empty line ends the headers and the NUL ends the frame.
            builder.Append('\n');
            builder.Append(body);
            builder.Append('\0');
            // Any frame counts as outgoing traffic, so the tick sends no heart-beat while other
            // frames keep going out.
            _lastSent = DateTime.Now;
            socket.Send(builder.ToString());
        }

        private static string Escape(string value)
        {
            // Backslashes are doubled first so the ones added by the later escapes are not doubled
            // again; e.g. "a:b" becomes "a\cb".
            return (value ?? "").Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n").Replace(":", "\\c");
        }

        private static string Unescape(string value)
        {
            var builder = new StringBuilder();
            for (int i = 0; i < value.Length; i++)
            {
                // A backslash at the very end is kept as it is; any other escaped character stands
                // for itself, so "\\" gives "\".
                if (value[i] == '\\' && i + 1 < value.Length)
                {
                    char next = value[++i];
                    builder.Append(next == 'n' ? '\n' : next == 'r' ? '\r' : next == 'c' ? ':' : next);
                }
                else
                {
                    builder.Append(value[i]);
                }
            }
            return builder.ToString();
        }
    }
}
