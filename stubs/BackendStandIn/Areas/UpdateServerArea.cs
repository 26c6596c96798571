// Stand-in for the update server of the updater (002) and the auto-update library: a file area.
// The server holds {base}/{product}/VersionManifest.xml and, per version, {base}/{product}/{version}/
// with FileManifest.xml, the files and Dependency.xml; the client reads them by GET and checks the
// server is up with a HEAD. A test lays those files out in a folder and names it with Serve; a GET
// or HEAD that no other route takes is answered with the file at the request's path under that
// folder (the host is ignored), anything else is 404.
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BackendStandIn.Areas
{
    public class UpdateServerArea : IArea
    {
        private const string Roots = "updateServerRoots";

        /// <summary>Serves the files under folder from now on (in place of a folder served before).</summary>
        public static void Serve(BackendStore store, string folder)
        {
            var table = store.Table(Roots);
            foreach (var row in table.All()) table.Remove(row);
            table.Add(new JObject { ["folder"] = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar });
        }

        public void Register(BackendServer server)
        {
            server.Get("/{*path}", ServeFile);
            server.Map("HEAD", "/{*path}", ServeFile);
        }

        private static BackendResponse ServeFile(BackendRequest r)
        {
            var root = r.Store.Table(Roots).All().Select(row => RecordTable.Text(row, "folder")).FirstOrDefault();
            if (root != null)
            {
                var file = Path.GetFullPath(Path.Combine(root, r.Route("path").Replace('/', Path.DirectorySeparatorChar)));
                if (file.StartsWith(root, StringComparison.Ordinal) && File.Exists(file))
                    return BackendResponse.Bytes(File.ReadAllBytes(file));
            }
            return BackendResponse.Status(404, "No route for " + r.Method + " " + r.Path);
        }
    }
}
