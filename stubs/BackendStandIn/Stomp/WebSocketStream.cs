// Stand-in for the push broker: the server side of RFC 6455 over a raw connection (opening
// handshake answer, unmasking of client frames, ping/pong, close), carrying text messages.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace BackendStandIn.Stomp
{
    public class WebSocketStream
    {
        private readonly Stream _stream;
        private readonly object _writeLock = new object();

        public WebSocketStream(Stream stream)
        {
            _stream = stream;
        }

        /// <summary>The "101 Switching Protocols" headers for an upgrade request, or null when it is none.</summary>
        public static IDictionary<string, string> HandshakeHeaders(IDictionary<string, string> requestHeaders)
        {
            string upgrade, key;
            // Only the Upgrade and Sec-WebSocket-Key headers are checked here. RFC 6455 also has
            // the server check for Connection: Upgrade and Sec-WebSocket-Version 13 and refuse the
            // handshake without them, which this stub does not do.
            if (!requestHeaders.TryGetValue("Upgrade", out upgrade) || upgrade.IndexOf("websocket", StringComparison.OrdinalIgnoreCase) < 0
                || !requestHeaders.TryGetValue("Sec-WebSocket-Key", out key))
            {
                return null;
            }
            string accept;
            using (var sha1 = SHA1.Create())
            {
                accept = Convert.ToBase64String(sha1.ComputeHash(Encoding.ASCII.GetBytes(key.Trim() + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
            }
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "Upgrade", "websocket" },
                { "Connection", "Upgrade" },
                { "Sec-WebSocket-Accept", accept }
            };
            string protocol;
            if (requestHeaders.TryGetValue("Sec-WebSocket-Protocol", out protocol) && protocol.Length > 0)
            {
                headers["Sec-WebSocket-Protocol"] = protocol.Split(',')[0].Trim();
            }
            return headers;
        }

        /// <summary>The next text message; pings are answered on the way. Null when the peer closed.</summary>
        public string ReadText()
        {
            var message = new MemoryStream();
            while (true)
            {
                var head = ReadExact(2);
                if (head == null) return null;
                bool fin = (head[0] & 0x80) != 0;
                int opcode = head[0] & 0x0F;
                bool masked = (head[1] & 0x80) != 0;
                long length = head[1] & 0x7F;
                if (length == 126)
                {
                    var ext = ReadExact(2);
                    if (ext == null) return null;
                    length = (ext[0] << 8) | ext[1];
                }
                else if (length == 127)
                {
                    var ext = ReadExact(8);
                    if (ext == null) return null;
                    length = 0;
                    for (int i = 0; i < 8; i++) length = (length << 8) | ext[i];
                }
                // A client frame without the mask bit is read as it is. RFC 6455 has a server
                // close the connection when a client frame is unmasked, which this stub does not
                // do.
                var mask = masked ? ReadExact(4) : null;
                if (masked && mask == null) return null;
                var payload = ReadExact(length);
                if (payload == null) return null;
                if (masked)
                {
                    for (int i = 0; i < payload.Length; i++) payload[i] ^= mask[i % 4];
                }
                switch (opcode)
                {
                    case 0x8:
                        WriteFrame(0x8, payload);
                        return null;
                    case 0x9:
                        WriteFrame(0xA, payload);
                        continue;
                    case 0xA:
                        continue;
                }
                message.Write(payload, 0, payload.Length);
                if (fin)
                {
                    return Encoding.UTF8.GetString(message.ToArray());
                }
            }
        }

        public void WriteText(string text)
        {
            WriteFrame(0x1, Encoding.UTF8.GetBytes(text));
        }

        private void WriteFrame(int opcode, byte[] payload)
        {
            var frame = new MemoryStream();
            frame.WriteByte((byte)(0x80 | opcode));
            if (payload.Length < 126)
            {
                frame.WriteByte((byte)payload.Length);
            }
            else if (payload.Length <= ushort.MaxValue)
            {
                frame.WriteByte(126);
                frame.WriteByte((byte)(payload.Length >> 8));
                frame.WriteByte((byte)payload.Length);
            }
            else
            {
                frame.WriteByte(127);
                for (int i = 7; i >= 0; i--) frame.WriteByte((byte)((long)payload.Length >> (8 * i)));
            }
            frame.Write(payload, 0, payload.Length);
            lock (_writeLock)
            {
                _stream.Write(frame.GetBuffer(), 0, (int)frame.Length);
                _stream.Flush();
            }
        }

        private byte[] ReadExact(long count)
        {
            var result = new byte[count];
            int done = 0;
            while (done < count)
            {
                int n = _stream.Read(result, done, (int)Math.Min(count - done, 65536));
                if (n <= 0) return null;
                done += n;
            }
            return result;
        }
    }
}
