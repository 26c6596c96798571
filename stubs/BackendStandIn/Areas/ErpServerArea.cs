// Stand-in for the customer's ERP AP server: the version-check service of the client agent that
// runs there, as the client-agent library stand-in (NetworkUtils) asks it:
// POST /ERPVersionCheckService/{function}, form fields arg0, arg1, ... The operation program finds
// the server's host in the ERP's Default.dcc; the proxy setting brings the call here. A test sets
// up what is installed on the server (the product's version, each program's version per server
// role); the answers are read from that.
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BackendStandIn.Areas
{
    public class ErpServerArea : IArea
    {
        private const string Products = "erpServerProducts";
        private const string Programs = "erpServerPrograms";

        /// <summary>The installed version of a product (five numbers, e.g. 5.2.0.0.0).</summary>
        public static JObject InstallProduct(BackendStore store, string productCode, string productVersion)
        {
            return store.Table(Products).Add(new JObject { ["productCode"] = productCode, ["productVersion"] = productVersion });
        }

        /// <summary>The installed version of a program on one server role (APSERVER, DEPLOYSERVER, WEBSERVER).</summary>
        public static JObject InstallProgram(BackendStore store, string serverRole, string programCode, string programVersion)
        {
            return store.Table(Programs).Add(new JObject { ["serverRole"] = serverRole, ["programCode"] = programCode, ["programVersion"] = programVersion });
        }

        public void Register(BackendServer server)
        {
            // GetProductVersion: arg0 the product code; the installed version, empty when not installed.
            server.Post("/ERPVersionCheckService/GetProductVersion", r =>
            {
                var product = r.Store.Table(Products).Find(r.Value("arg0"), "productCode");
                return BackendResponse.Text(product == null ? string.Empty : RecordTable.Text(product, "productVersion"));
            });

            // GetFileVersionByMoudle: arg0 the server role, arg1 the released patches (JSON list
            // with programCode); the installed [{programCode, programVersion}] of those programs
            // on that role. A program not installed there is left out.
            server.Post("/ERPVersionCheckService/GetFileVersionByMoudle", r =>
            {
                var role = r.Value("arg0");
                var codes = (BackendRequest.ParseJson(r.Value("arg1") ?? "[]") as JArray ?? new JArray()).OfType<JObject>()
                    .Select(p => RecordTable.Text(p, "programCode")).ToList();
                var installed = r.Store.Table(Programs).Where(p => RecordTable.Text(p, "serverRole") == role && codes.Contains(RecordTable.Text(p, "programCode")))
                    .Select(p => new JObject { ["programCode"] = p["programCode"], ["programVersion"] = p["programVersion"] });
                return BackendResponse.Text(new JArray(installed).ToString(Newtonsoft.Json.Formatting.None));
            });
        }
    }
}
