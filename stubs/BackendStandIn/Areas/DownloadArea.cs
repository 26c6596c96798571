// Stand-in for a download host that the downloader (023) is given a URL on: files a test
// publishes are served under /downloads/<name>, whole (200) or by byte range (Range:
// bytes=from-to or bytes=from-, answered 206 with Content-Range). A test can have the next ranged
// answer cut short: its headers promise the whole range, only the first bytes are sent, and the
// connection is closed, as when a download drops.
using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;

namespace BackendStandIn.Areas
{
    public class DownloadArea : IArea
    {
        private class Host
        {
            public readonly ConcurrentDictionary<string, byte[]> Files = new ConcurrentDictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
            public int CutAfter = -1;
        }

        private static readonly ConditionalWeakTable<BackendStore, Host> Hosts = new ConditionalWeakTable<BackendStore, Host>();

        private static Host Of(BackendStore store)
        {
            return Hosts.GetValue(store, s => new Host());
        }

        /// <summary>Serves data at /downloads/{name} from now on.</summary>
        public static void Publish(BackendStore store, string name, byte[] data)
        {
            Of(store).Files[name] = data;
        }

        /// <summary>The next ranged GET sends only this many bytes of its range, then drops the connection.</summary>
        public static void CutNextRange(BackendStore store, int bytes)
        {
            Of(store).CutAfter = bytes;
        }

        public void Register(BackendServer server)
        {
            server.Get("/downloads/{name}", Serve);
        }

        private static BackendResponse Serve(BackendRequest r)
        {
            var host = Of(r.Store);
            byte[] data;
            if (!host.Files.TryGetValue(r.Route("name"), out data)) return BackendResponse.Status(404, "No file " + r.Path);
            var range = r.Header("Range");
            if (range == null || !range.StartsWith("bytes=", StringComparison.OrdinalIgnoreCase)) return BackendResponse.Bytes(data);

            var bounds = range.Substring(6).Split('-');
            long from = long.Parse(bounds[0]);
            long to = bounds.Length > 1 && bounds[1].Length > 0 ? Math.Min(long.Parse(bounds[1]), data.Length - 1) : data.Length - 1;
            if (from >= data.Length || to < from)
            {
                var refused = BackendResponse.Status(416, "Range not satisfiable");
                refused.Headers["Content-Range"] = "bytes */" + data.Length;
                return refused;
            }
            var length = (int)(to - from + 1);
            var cut = host.CutAfter;
            host.CutAfter = -1;
            var response = new BackendResponse(206);
            response.Headers["Content-Type"] = "application/octet-stream";
            response.Headers["Content-Range"] = "bytes " + from + "-" + to + "/" + data.Length;
            if (cut < 0 || cut >= length)
            {
                response.Body = new byte[length];
                Array.Copy(data, from, response.Body, 0, length);
                return response;
            }
            // Headers only from the server; the body is written here and stops short.
            response.Headers["Content-Length"] = length.ToString();
            response.Headers["Connection"] = "close";
            response.TakeOver = tunnel =>
            {
                tunnel.Stream.Write(data, (int)from, cut);
                tunnel.Stream.Flush();
            };
            return response;
        }
    }
}
