// Stand-in for the agsXMPP library: an XMPP client connection over TCP (RFC 6120/6121): stream, SASL PLAIN, resource
// bind, session, initial presence, message/presence/iq in and out, whitespace keep-alive, close.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using agsXMPP.Net;
using agsXMPP.protocol.client;
using agsXMPP.protocol.extensions.caps;
using agsXMPP.protocol.iq.agent;
using agsXMPP.protocol.iq.roster;
using agsXMPP.Sasl;
using agsXMPP.Xml;
using agsXMPP.Xml.Dom;

namespace agsXMPP
{
    public delegate void ObjectHandler(object sender);

    public delegate void XmlHandler(object sender, string xml);

    public delegate void ErrorHandler(object sender, Exception ex);

    public delegate void XmppElementHandler(object sender, Element e);

    public delegate void RosterHandler(object sender, RosterItem item);

    public delegate void AgentHandler(object sender, Agent agent);

    public delegate void XmppConnectionStateHandler(object sender, XmppConnectionState state);

    public enum XmppConnectionState
    {
        Disconnected,
        Connecting,
        Connected,
        Authenticating,
        Authenticated,
        Binding,
        Binded,
        StartSession,
        SessionStarted
    }

    public class XmppClientConnection
    {
        private const string StreamsNamespace = "http://etherx.jabber.org/streams";
        private const string SaslNamespace = "urn:ietf:params:xml:ns:xmpp-sasl";

        private static readonly Encoding Utf8 = new UTF8Encoding(false);

        /// <summary>The connection Open started last; an earlier one still closing raises its own OnClose.</summary>
        private Connection _current;

        public XmppClientConnection()
        {
            Port = 5222;
            KeepAliveInterval = 120;
            Capabilities = new Capabilities();
            ClientSocket = new BaseSocket();
        }

        #region settings
        public bool KeepAlive { get; set; }

        /// <summary>Seconds between whitespace keep-alives.</summary>
        public int KeepAliveInterval { get; set; }

        public bool UseSSL { get; set; }

        public bool AutoResolveConnectServer { get; set; }

        public bool UseCompression { get; set; }

        public bool EnableCapabilities { get; set; }

        public string ClientVersion { get; set; }

        public Capabilities Capabilities { get; private set; }

        public SocketConnectionType SocketConnectionType { get; set; }

        public BaseSocket ClientSocket { get; private set; }

        /// <summary>Host to connect to; when empty, Server is used.</summary>
        public string ConnectServer { get; set; }

        public int Port { get; set; }

        /// <summary>The XMPP domain (stream "to").</summary>
        public string Server { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string Resource { get; set; }

        public int Priority { get; set; }

        public ProxyInfo ProxyInfo { get; set; }
        #endregion

        #region events
        public event XmlHandler OnReadXml;
        public event XmlHandler OnWriteXml;
        public event ObjectHandler OnRosterStart;
        public event ObjectHandler OnRosterEnd;
        public event RosterHandler OnRosterItem;
        public event ObjectHandler OnAgentStart;
        public event ObjectHandler OnAgentEnd;
        public event AgentHandler OnAgentItem;
        public event EventHandler<ConnectSessionArgs> OnLogin;
        public event EventHandler<ConnectSessionArgs> OnClose;
        public event ErrorHandler OnError;
        public event ErrorHandler OnSocketError;
        public event PresenceHandler OnPresence;
        public event MessageHandler OnMessage;
        public event IqHandler OnIq;
        public event XmppElementHandler OnAuthError;
        public event XmppElementHandler OnStreamError;
        public event BaseSocket.OnSocketDataHandler OnReadSocketData;
        public event BaseSocket.OnSocketDataHandler OnWriteSocketData;
        public event XmppConnectionStateHandler OnXmppConnectionStateChanged;
        public event SaslEventHandler OnSaslStart;
        #endregion

        private class Connection
        {
            internal TcpClient Client;
            internal NetworkStream Stream;
            internal SocketDataStream ReadStream;
            internal string StreamId;
            internal string UserId;
            internal volatile bool Closing;
            internal Timer KeepAliveTimer;
            internal int NextId;
        }

        /// <summary>
        /// Starts connecting and logging in on a background thread and returns at once; OnLogin tells when the session
        /// is up, OnSocketError when the server cannot be reached. A connection still open is dropped first.
        /// </summary>
        public void Open()
        {
            Connection old = _current;
            if (old != null)
            {
                old.Closing = true;
                CloseSocket(old);
            }
            var connection = new Connection { UserId = Username };
            _current = connection;
            new Thread(() => Run(connection)) { IsBackground = true, Name = "XMPP " + Username }.Start();
        }

        /// <summary>Ends the stream; the connection closes when the server answers, or after 2 s.</summary>
        public void Close()
        {
            Connection connection = _current;
            if (connection == null || connection.Closing)
            {
                return;
            }
            connection.Closing = true;
            if (connection.Stream == null)
            {
                return;
            }
            try
            {
                Write(connection, "</stream:stream>");
            }
            catch (Exception)
            {
                CloseSocket(connection);
                return;
            }
            ThreadPool.QueueUserWorkItem(_ =>
            {
                Thread.Sleep(2000);
                CloseSocket(connection);
            });
        }

        public void Send(string xml)
        {
            Connection connection = _current;
            if (connection == null || connection.Stream == null || connection.Closing)
            {
                throw new InvalidOperationException("The XMPP connection is not open.");
            }
            Write(connection, xml);
        }

        public void Send(Element e)
        {
            Send(e.ToString());
        }

        private void Run(Connection connection)
        {
            ChangeState(XmppConnectionState.Connecting);
            try
            {
                string host = string.IsNullOrEmpty(ConnectServer) ? Server : ConnectServer;
                connection.Client = ClientSocket.Connect(host, Port, ProxyInfo);
            }
            catch (Exception ex)
            {
                ChangeState(XmppConnectionState.Disconnected);
                OnSocketError?.Invoke(this, ex);
                return;
            }
            connection.Stream = connection.Client.GetStream();
            connection.ReadStream = new SocketDataStream(connection.Stream, (data, count) => OnReadSocketData?.Invoke(this, data, count));
            ChangeState(XmppConnectionState.Connected);
            try
            {
                if (connection.Closing)
                {
                    return;
                }
                StreamParser parser = Login(connection);
                if (parser == null)
                {
                    return;
                }
                Element e;
                while ((e = parser.ReadElement()) != null)
                {
                    Dispatch(e);
                }
                // The server ended its stream: end ours too, unless Close already did.
                if (!connection.Closing)
                {
                    connection.Closing = true;
                    Write(connection, "</stream:stream>");
                }
            }
            catch (Exception ex)
            {
                if (!connection.Closing)
                {
                    OnError?.Invoke(this, ex);
                }
            }
            finally
            {
                CloseSocket(connection);
                ChangeState(XmppConnectionState.Disconnected);
                OnClose?.Invoke(this, new ConnectSessionArgs(connection.StreamId ?? string.Empty, connection.UserId));
            }
        }

        /// <summary>Authenticates, binds the resource and sends the initial presence; null when the server refused.</summary>
        private StreamParser Login(Connection connection)
        {
            StreamParser parser = OpenStream(connection);
            Element features = ReadFeatures(parser);
            if (features == null)
            {
                return null;
            }

            var sasl = new SaslEventArgs { Mechanism = "PLAIN" };
            OnSaslStart?.Invoke(this, sasl);
            ChangeState(XmppConnectionState.Authenticating);
            var auth = new Element("auth", SaslNamespace) { Value = Convert.ToBase64String(Utf8.GetBytes("\0" + Username + "\0" + Password)) };
            auth.SetAttribute("mechanism", sasl.Mechanism);
            Write(connection, auth.ToString());
            Element answer = parser.ReadElement();
            if (answer == null)
            {
                return null;
            }
            if (answer.TagName != "success")
            {
                if (answer.TagName == "failure")
                {
                    OnAuthError?.Invoke(this, answer);
                }
                else
                {
                    Dispatch(answer);
                }
                connection.Closing = true;
                Write(connection, "</stream:stream>");
                return null;
            }
            ChangeState(XmppConnectionState.Authenticated);

            // RFC 6120 6.4.6: after SASL success the client opens a new stream on the same socket.
            parser = OpenStream(connection);
            features = ReadFeatures(parser);
            if (features == null)
            {
                return null;
            }

            ChangeState(XmppConnectionState.Binding);
            var bind = new Element("bind", "urn:ietf:params:xml:ns:xmpp-bind");
            if (!string.IsNullOrEmpty(Resource))
            {
                bind.AddTag("resource", Resource);
            }
            if (Query(connection, parser, "set", bind) == null)
            {
                return null;
            }
            ChangeState(XmppConnectionState.Binded);

            if (features.HasTag("session"))
            {
                ChangeState(XmppConnectionState.StartSession);
                if (Query(connection, parser, "set", new Element("session", "urn:ietf:params:xml:ns:xmpp-session")) == null)
                {
                    return null;
                }
            }
            ChangeState(XmppConnectionState.SessionStarted);

            var presence = new Presence();
            presence.AddTag("priority", Priority.ToString());
            if (EnableCapabilities)
            {
                var caps = new Element("c", "http://jabber.org/protocol/caps");
                caps.SetAttribute("node", Capabilities.Node);
                caps.SetAttribute("ver", ClientVersion);
                presence.ChildNodes.Add(caps);
            }
            Write(connection, presence.ToString());

            if (KeepAlive && KeepAliveInterval > 0)
            {
                int period = KeepAliveInterval * 1000;
                connection.KeepAliveTimer = new Timer(_ =>
                {
                    try
                    {
                        Write(connection, " ");
                    }
                    catch (Exception)
                    {
                        CloseSocket(connection);
                    }
                }, null, period, period);
            }
            try
            {
                OnLogin?.Invoke(this, new ConnectSessionArgs(connection.StreamId, connection.UserId));
            }
            catch (Exception ex)
            {
                OnError?.Invoke(this, ex);
            }
            return parser;
        }

        private StreamParser OpenStream(Connection connection)
        {
            Write(connection, "<?xml version='1.0'?><stream:stream to='" + System.Security.SecurityElement.Escape(Server)
                + "' xmlns='jabber:client' xmlns:stream='" + StreamsNamespace + "' version='1.0'>");
            var parser = new StreamParser(connection.ReadStream);
            Element header = parser.ReadHeader();
            connection.StreamId = header.GetAttribute("id");
            return parser;
        }

        /// <summary>The stream's features, or null (after OnStreamError) when the server sent an error instead.</summary>
        private Element ReadFeatures(StreamParser parser)
        {
            Element e = parser.ReadElement();
            if (e != null && e.TagName == "features" && e.Namespace == StreamsNamespace)
            {
                return e;
            }
            if (e != null)
            {
                Dispatch(e);
            }
            return null;
        }

        /// <summary>Sends an iq and reads up to its answer; null after an error answer (raised through OnError).</summary>
        private IQ Query(Connection connection, StreamParser parser, string type, Element payload)
        {
            var iq = new IQ();
            string id = "agsXMPP_" + Interlocked.Increment(ref connection.NextId);
            iq.SetAttribute("type", type);
            iq.SetAttribute("id", id);
            iq.ChildNodes.Add(payload);
            Write(connection, iq.ToString());
            Element e;
            while ((e = parser.ReadElement()) != null)
            {
                var answer = e as IQ;
                if (answer != null && answer.GetAttribute("id") == id)
                {
                    if (answer.GetAttribute("type") == "result")
                    {
                        return answer;
                    }
                    OnError?.Invoke(this, new IOException("The server refused <" + payload.TagName + ">: " + answer));
                    connection.Closing = true;
                    Write(connection, "</stream:stream>");
                    return null;
                }
                Dispatch(e);
            }
            return null;
        }

        /// <summary>Raises the event for a received element; a handler's exception goes to OnError and the connection stays.</summary>
        private void Dispatch(Element e)
        {
            try
            {
                OnReadXml?.Invoke(this, e.ToString());
                if (e is Message)
                {
                    OnMessage?.Invoke(this, (Message)e);
                }
                else if (e is Presence)
                {
                    OnPresence?.Invoke(this, (Presence)e);
                }
                else if (e is IQ)
                {
                    OnIq?.Invoke(this, (IQ)e);
                }
                else if (e.TagName == "error" && e.Namespace == StreamsNamespace)
                {
                    OnStreamError?.Invoke(this, e);
                }
            }
            catch (Exception ex)
            {
                OnError?.Invoke(this, ex);
            }
        }

        private void Write(Connection connection, string xml)
        {
            byte[] data = Utf8.GetBytes(xml);
            lock (connection)
            {
                connection.Stream.Write(data, 0, data.Length);
            }
            OnWriteXml?.Invoke(this, xml);
            OnWriteSocketData?.Invoke(this, data, data.Length);
        }

        private static void CloseSocket(Connection connection)
        {
            Timer timer = connection.KeepAliveTimer;
            if (timer != null)
            {
                timer.Dispose();
            }
            TcpClient client = connection.Client;
            if (client != null)
            {
                client.Close();
            }
        }

        private void ChangeState(XmppConnectionState state)
        {
            OnXmppConnectionStateChanged?.Invoke(this, state);
        }
    }
}
