// Stand-in for the push broker (STOMP over WebSocket at ApplicationParameter.WebSocketURL). The
// client reaches it through the program's proxy setting: a CONNECT to the broker's fixed host is
// answered here and the tunnelled connection is served in-process (WebSocket handshake, then STOMP).
// A plain upgrade request for /websocket (absolute-form through a proxy, or straight) is served too.
// StompBrokerArea.Of(server) gives a test the broker of a BackendServer.
using System;
using System.Runtime.CompilerServices;
using System.Text;
using BackendStandIn.Stomp;

namespace BackendStandIn
{
    public class StompBrokerArea : IArea
    {
        /// <summary>The hosts of ApplicationParameter.WebSocketURL (CN area and the other areas), port 80 for ws://.</summary>
        public static readonly string[] BrokerAuthorities = { "es-api.cloud-cn.example:80", "es.vendor-tw.example:80" };

        private static readonly ConditionalWeakTable<BackendServer, StompBroker> Brokers = new ConditionalWeakTable<BackendServer, StompBroker>();

        public static StompBroker Of(BackendServer server)
        {
            return Brokers.GetValue(server, s => new StompBroker());
        }

        public void Register(BackendServer server)
        {
            var broker = Of(server);
            foreach (var authority in BrokerAuthorities)
            {
                server.RegisterTunnel(authority, tunnel => ServeTunnel(broker, tunnel));
            }
            server.Get("/websocket", request =>
            {
                var headers = WebSocketStream.HandshakeHeaders(request.Headers);
                if (headers == null) return BackendResponse.Status(400, "WebSocket upgrade expected");
                var response = new BackendResponse(101) { TakeOver = tunnel => broker.Serve(new WebSocketStream(tunnel.Stream)) };
                foreach (var h in headers) response.Headers[h.Key] = h.Value;
                return response;
            });
        }

        /// <summary>Reads the upgrade request inside the tunnel, answers 101 and serves the broker.</summary>
        private static void ServeTunnel(StompBroker broker, BackendTunnel tunnel)
        {
            var reader = new HttpReader(tunnel.Stream);
            var requestLine = reader.ReadLine();
            var headers = requestLine == null ? null : reader.ReadHeaders();
            if (headers == null) return;
            var answer = WebSocketStream.HandshakeHeaders(headers);
            if (!requestLine.StartsWith("GET ", StringComparison.Ordinal)) answer = null;
            var sb = new StringBuilder();
            if (answer == null)
            {
                sb.Append("HTTP/1.1 400 Bad Request\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
            }
            else
            {
                sb.Append("HTTP/1.1 101 Switching Protocols\r\n");
                foreach (var h in answer) sb.Append(h.Key).Append(": ").Append(h.Value).Append("\r\n");
                sb.Append("\r\n");
            }
            var bytes = Encoding.ASCII.GetBytes(sb.ToString());
            reader.Stream.Write(bytes, 0, bytes.Length);
            reader.Stream.Flush();
            if (answer == null) return;
            broker.Serve(new WebSocketStream(reader.AsStream()));
        }
    }
}
