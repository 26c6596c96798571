// Stand-in for the REST backend: reads HTTP/1.1 request lines, headers and bodies
// (Content-Length or chunked) from a connection, keeping what it has read ahead.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace BackendStandIn
{
    internal class HttpReader
    {
        private readonly byte[] _buffer = new byte[16384];
        private int _pos;
        private int _len;

        public Stream Stream { get; private set; }

        public HttpReader(Stream stream)
        {
            Stream = stream;
        }

        private bool Fill()
        {
            if (_pos < _len) return true;
            _pos = 0;
            _len = Stream.Read(_buffer, 0, _buffer.Length);
            return _len > 0;
        }

        /// <summary>A line without its CRLF; null at end of stream.</summary>
        public string ReadLine()
        {
            var line = new MemoryStream();
            while (true)
            {
                if (!Fill()) return line.Length == 0 ? null : Encoding.UTF8.GetString(line.ToArray());
                byte b = _buffer[_pos++];
                if (b == '\n')
                {
                    var bytes = line.ToArray();
                    int n = bytes.Length > 0 && bytes[bytes.Length - 1] == '\r' ? bytes.Length - 1 : bytes.Length;
                    return Encoding.UTF8.GetString(bytes, 0, n);
                }
                line.WriteByte(b);
            }
        }

        public IDictionary<string, string> ReadHeaders()
        {
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            while (true)
            {
                var line = ReadLine();
                if (line == null) return null;
                if (line.Length == 0) return headers;
                int colon = line.IndexOf(':');
                if (colon <= 0) continue;
                var name = line.Substring(0, colon).Trim();
                var value = line.Substring(colon + 1).Trim();
                headers[name] = headers.ContainsKey(name) ? headers[name] + ", " + value : value;
            }
        }

        public byte[] ReadExact(long count)
        {
            var result = new byte[count];
            int done = 0;
            while (done < count)
            {
                if (!Fill()) throw new EndOfStreamException();
                int n = (int)Math.Min(count - done, _len - _pos);
                Buffer.BlockCopy(_buffer, _pos, result, done, n);
                _pos += n;
                done += n;
            }
            return result;
        }

        public byte[] ReadBody(IDictionary<string, string> headers)
        {
            string te, cl;
            if (headers.TryGetValue("Transfer-Encoding", out te) && te.IndexOf("chunked", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                var body = new MemoryStream();
                while (true)
                {
                    var sizeLine = ReadLine();
                    if (sizeLine == null) throw new EndOfStreamException();
                    int semi = sizeLine.IndexOf(';');
                    var size = long.Parse((semi < 0 ? sizeLine : sizeLine.Substring(0, semi)).Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                    if (size == 0)
                    {
                        while (!string.IsNullOrEmpty(ReadLine())) { }
                        return body.ToArray();
                    }
                    var chunk = ReadExact(size);
                    body.Write(chunk, 0, chunk.Length);
                    ReadLine();
                }
            }
            if (headers.TryGetValue("Content-Length", out cl))
            {
                long length;
                if (long.TryParse(cl.Trim(), out length) && length > 0) return ReadExact(length);
            }
            return new byte[0];
        }

        /// <summary>The connection as a raw stream, starting with any bytes already read ahead.</summary>
        public Stream AsStream()
        {
            return new PrefixedStream(this);
        }

        private class PrefixedStream : Stream
        {
            private readonly HttpReader _reader;
            public PrefixedStream(HttpReader reader) { _reader = reader; }
            public override bool CanRead { get { return true; } }
            public override bool CanSeek { get { return false; } }
            public override bool CanWrite { get { return true; } }
            public override long Length { get { throw new NotSupportedException(); } }
            public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
            public override void Flush() { _reader.Stream.Flush(); }
            public override int Read(byte[] buffer, int offset, int count)
            {
                if (_reader._pos < _reader._len)
                {
                    int n = Math.Min(count, _reader._len - _reader._pos);
                    Buffer.BlockCopy(_reader._buffer, _reader._pos, buffer, offset, n);
                    _reader._pos += n;
                    return n;
                }
                return _reader.Stream.Read(buffer, offset, count);
            }
            public override void Write(byte[] buffer, int offset, int count) { _reader.Stream.Write(buffer, offset, count); }
            public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
            public override void SetLength(long value) { throw new NotSupportedException(); }
        }
    }
}
