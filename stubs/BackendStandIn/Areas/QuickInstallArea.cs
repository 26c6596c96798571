// Stand-in for the REST backend: the quick-install offer of the local client agent (user service)
// and the client agent's own customer calls (esclient service): customer lookup by service code,
// the agent's access token, activation. A test seeds what the backend's administrators set up (the
// customer's agent password, the promote whitelist, the customer's products); activation records
// what it is sent and the customer lookup then returns it.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BackendStandIn.Areas
{
    public class QuickInstallArea : IArea
    {
        private const string Customers = "esclientCustomers";
        private const string Tokens = "esclientTokens";
        private const string Whitelist = "quickInstallWhitelist";

        /// <summary>A customer of the client agent, with the password the agent account is derived from.</summary>
        public static JObject AddEsClientCustomer(BackendStore store, string serviceCode, string customerName, string password)
        {
            return store.Table(Customers).Add(new JObject { ["serviceCode"] = serviceCode, ["customerName"] = customerName, ["password"] = password, ["activated"] = false });
        }

        /// <summary>Puts the customer on the quick-install whitelist from that date.</summary>
        public static JObject Promote(BackendStore store, string serviceCode, DateTime promoteTimestamp)
        {
            return store.Table(Whitelist).Add(new JObject { ["serviceCode"] = serviceCode, ["promoteTimestamp"] = promoteTimestamp.ToString("yyyy-MM-dd HH:mm:ss") });
        }

        public void Register(BackendServer server)
        {
            // GetQuickInstallInfo: query token and serviceCode, JSON body [{machineRoleType, programVersion}].
            // The customer's products (table "products") are offered; a product row with an
            // "erpVersion" only when a sent role's program version starts with it.
            server.Post("/userservice/quick/install/products", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var serviceCode = r.Q("serviceCode");
                var roles = r.Json as JArray ?? new JArray();
                var versions = roles.OfType<JObject>().Select(o => RecordTable.Text(o, "programVersion") ?? string.Empty).ToList();
                if (versions.Count == 0) return Reply.Fail("1", "no machine role");

                var products = r.Store.Table("products").Where(p => RecordTable.Text(p, "serviceCode") == serviceCode)
                    .Where(p => string.IsNullOrEmpty(RecordTable.Text(p, "erpVersion")) || versions.Any(v => v.StartsWith(RecordTable.Text(p, "erpVersion"), StringComparison.OrdinalIgnoreCase)))
                    .Select(p => new JObject { ["productCode"] = p["productCode"], ["productCategory"] = p["productCategory"] });
                var fields = new JObject { ["productInfoList"] = new JArray(products) };
                var promoted = r.Store.Table(Whitelist).Find(serviceCode, "serviceCode");
                if (promoted != null) fields["promoteTimestamp"] = promoted["promoteTimestamp"];
                return Reply.Ok(fields);
            });

            // GetCustomerIdByServiceCode: form serviceCode; UserValidateInfoWithPwd, or null for an unknown code.
            server.Post("/esclientservice/EsCloudUser/GetCustomerIdByServiceCode", r =>
            {
                var customer = r.Store.Table(Customers).Find(r.Value("serviceCode"), "serviceCode");
                if (customer == null) return BackendResponse.Json(JValue.CreateNull());
                return BackendResponse.Json(new JObject
                {
                    ["activated"] = customer["activated"],
                    ["customerID"] = customer["customerId"],
                    ["serviceCode"] = customer["serviceCode"],
                    ["registerCode"] = customer["registerCode"],
                    ["password"] = customer["password"],
                    ["customerName"] = customer["customerName"]
                });
            });

            // GetAccessToken: form customerCode, esAccount (MD5 of service code, "__EsClient__" and
            // the password) and the old accessToken, which a new token replaces.
            server.Post("/esclientservice/EsClientAuthorizev2", r =>
            {
                var customer = r.Store.Table(Customers).Find(r.Value("customerCode"), "serviceCode");
                var expected = customer == null ? null : Reply.Md5Hex(RecordTable.Text(customer, "serviceCode") + "__EsClient__" + RecordTable.Text(customer, "password"));
                if (expected == null || !string.Equals(expected, r.Value("esAccount"), StringComparison.OrdinalIgnoreCase))
                    return BackendResponse.Json(new JObject { ["status"] = false });
                var old = r.Store.Table(Tokens).Find(r.Value("accessToken"), "token");
                if (old != null) r.Store.Table(Tokens).Remove(old);
                var token = Guid.NewGuid().ToString("N");
                r.Store.Table(Tokens).Add(new JObject { ["token"] = token, ["serviceCode"] = customer["serviceCode"] });
                return BackendResponse.Json(new JObject { ["status"] = true, ["accessToken"] = token });
            });

            // ActivateEsCloudUser: query customerId and token; form serviceCode, registerCode, the
            // agreement flags, settingCenteraddress, language, placementPoint. An unknown token is
            // refused with HTTP 401.
            server.Post("/esclientservice/EsCloudUser/Activate", r =>
            {
                var serviceCode = r.Value("serviceCode");
                var token = r.Store.Table(Tokens).Find(r.Q("token"), "token");
                if (token == null || RecordTable.Text(token, "serviceCode") != serviceCode) return BackendResponse.Status(401, "token invalid");
                var customer = r.Store.Table(Customers).Find(serviceCode, "serviceCode");
                if (customer == null) return Reply.Fail("1", "customer not found");
                customer["customerId"] = r.Q("customerId");
                customer["activated"] = string.Equals(r.Value("isActivated"), "true", StringComparison.OrdinalIgnoreCase);
                foreach (var field in new[] { "registerCode", "isAgreeToUxImproving", "isAgreeToE10Examination", "isAgreeToTMS", "settingCenteraddress", "language", "placementPoint" })
                    customer[field] = r.Value(field);
                return Reply.Ok();
            });
        }
    }
}
