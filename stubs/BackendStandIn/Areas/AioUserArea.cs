// Stand-in for the REST backend: the AIO user service (/aiogateway/aiouser). The IAM sign-on of the
// operation module gets a new token of the user its AES ciphertext names (userId and the service
// code the user belongs to); the AIO IT routes (AioItmsArea) accept it. The issue program's apps of
// a tenant are reference data a test seeds in table "tenantApps" (tenantId, productCode, optional
// serviceRegion, and the IssueApp fields code, displayName, authOpen, expired, itemId, categoryId,
// erpSystemCode, erpSystemName), and whether a product shows them in table "erpSystemCodeSources"
// (productCode, source: 1 shows, 0 not). The shell counts a tenant's AIOps modules (table
// "tenantModules").
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BackendStandIn.Areas
{
    public class AioUserArea : IArea
    {
        private const string Prefix = "/aiogateway/aiouser";

        public void Register(BackendServer server)
        {
            // DoEsIamUserLogin: JSON body {"ciphertext"}, the AES-encrypted JSON of aioPlatformEnum,
            // userId and serviceCode. AuthoredUser carries the new token.
            server.Post(Prefix + "/api/iamuser/es/identity/login/v2", r =>
            {
                var body = r.Json as JObject ?? new JObject();
                var plain = Reply.TryDecrypt(RecordTable.Text(body, "ciphertext") ?? string.Empty);
                var login = plain == null ? null : BackendRequest.ParseJson(plain) as JObject;
                var user = login == null ? null : r.Store.FindUserById(RecordTable.Text(login, "userId"));
                if (user == null || !string.Equals(user.ServiceCode, RecordTable.Text(login, "serviceCode"), StringComparison.OrdinalIgnoreCase))
                    return Reply.Fail("-400", "user not found");
                return Reply.Ok(new JObject
                {
                    ["authoredUser"] = new JObject
                    {
                        ["sid"] = user.Sid,
                        ["userId"] = user.UserId,
                        ["userName"] = user.UserName,
                        ["tenantSid"] = user.Eid,
                        ["tenantId"] = user.ServiceCode,
                        ["eid"] = user.Eid,
                        ["serviceCode"] = user.ServiceCode,
                        ["token"] = r.Store.IssueToken(user)
                    }
                });
            });

            // GetIssueAppNew: token, esUserId, tenantId, productCode, serviceRegion (the client
            // sends some as headers and some in the query; either is read). A row without a region
            // serves every region.
            server.Get(Prefix + "/api/tenant/v2/app", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                string tenantId = Value(r, "tenantId"), productCode = Value(r, "productCode"), region = Value(r, "serviceRegion");
                var apps = r.Store.Table("tenantApps").Where(a => RecordTable.Text(a, "tenantId") == tenantId && RecordTable.Text(a, "productCode") == productCode
                    && (string.IsNullOrEmpty(region) || string.IsNullOrEmpty(RecordTable.Text(a, "serviceRegion")) || RecordTable.Text(a, "serviceRegion") == region));
                return Reply.Ok(new JObject { ["data"] = new JArray(apps.Select(a => { var c = (JObject)a.DeepClone(); c.Remove("id"); return c; })) });
            });

            // ShowIssueApp: token, productCode; data the product's source, none for a product not set up.
            server.Get(Prefix + "/api/tenant/erpsystemcode/source", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var row = r.Store.Table("erpSystemCodeSources").Find(Value(r, "productCode") ?? string.Empty, "productCode");
                return Reply.Ok(row == null ? null : new JObject { ["data"] = row["source"] });
            });

            // GetTenantModuleCountByServiceCode (no token is sent): data the number of AIOps modules
            // the tenant has, reference data a test seeds (table "tenantModules": serviceCode, moduleCode).
            server.Get(Prefix + "/api/tenant/{serviceCode}/module/exist", r =>
                Reply.Ok(new JObject { ["data"] = r.Store.Table("tenantModules").Where(m => RecordTable.Text(m, "serviceCode") == r.Route("serviceCode")).Count }));
        }

        private static string Value(BackendRequest r, string name)
        {
            return r.Q(name) ?? r.Header(name);
        }
    }
}
