// Stand-in for the REST backend: the shell's ERP sign-on and the user data it loads after a sign-on
// (user service). A test binds an ERP user of an ERP installation (its login.bin licence code, user
// and account set) to a user (Bind, table "erpUsers"), as the ERP registration does. The licence
// fields are only matched against those bindings, never checked as a licence:
// - ERPUser/Authorize: a bound ERP user gets a new token of its user; an ERP user the installation
//   has not bound gets User_Not_Found (10) with the customer code; a service code other than the
//   installation's gets SERVICECODE_ERROR (21).
// - api/CheckIdenticalUserByERP: whether that ERP user is bound to the signed-on user.
// - api/{userId}/CustomerInfo (service code and product of the user's customer, table "products"),
//   api/getAuthentication (the user's modules, Extra "modules"), api/UpdateUserSettingInfo (the
//   user's language and region), api/token/valid.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BackendStandIn.Areas
{
    public class ErpAuthArea : IArea
    {
        private const string ErpUsers = "erpUsers";

        /// <summary>Binds the ERP user of the installation with that licence code to user.</summary>
        public static JObject Bind(BackendStore store, UserRecord user, string licenseCode, string erpUserName, string accountSet)
        {
            return store.Table(ErpUsers).Add(new JObject
            {
                ["licenseCode"] = licenseCode,
                ["erpUserName"] = erpUserName,
                ["accountSet"] = accountSet ?? string.Empty,
                ["userId"] = user.UserId,
                ["serviceCode"] = user.ServiceCode,
                ["customerCode"] = user.CustomerCode
            });
        }

        public void Register(BackendServer server)
        {
            // Authorize: form accessToken, erpUserName, accountSet, licenseKeySeed, licenseCode, licenseKey, productType[, serviceCode].
            server.Post("/userservice/ERPUser/Authorize", r =>
            {
                var installation = r.Store.Table(ErpUsers).Where(b => Same(b, "licenseCode", r.Value("licenseCode")));
                var serviceCode = r.Value("serviceCode");
                if (installation.Count > 0 && !string.IsNullOrEmpty(serviceCode) && installation.All(b => !Same(b, "serviceCode", serviceCode)))
                    return Reply.Fail("21", "service code error");
                var binding = Binding(r);
                var user = binding == null ? null : r.Store.FindUserById(RecordTable.Text(binding, "userId"));
                if (user == null)
                {
                    return Reply.Fail("10", "user not found", new JObject
                    {
                        ["customerCode"] = installation.Select(b => RecordTable.Text(b, "customerCode")).FirstOrDefault(),
                        ["licenseDuplicated"] = false
                    });
                }
                return Reply.Ok(new JObject
                {
                    ["accessToken"] = r.Store.IssueToken(user),
                    ["userId"] = user.UserId,
                    ["userName"] = user.UserName,
                    ["customerCode"] = user.CustomerCode,
                    ["serviceCode"] = user.ServiceCode,
                    ["sid"] = user.Sid,
                    ["eid"] = user.Eid
                });
            });

            // CheckIdenticalUserByERP: query accessToken and userId, the login.bin fields as a form.
            server.Post("/userservice/api/CheckIdenticalUserByERP", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var binding = Binding(r);
                return Reply.Ok(new JObject { ["isIdenticalUser"] = binding != null && Same(binding, "userId", r.Q("userId")) });
            });

            // GetCustomerInfoByUserId: query product, accessToken, language.
            server.Get("/userservice/api/{userId}/CustomerInfo", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var user = r.Store.FindUserById(r.Route("userId"));
                if (user == null) return Reply.Fail("10", "user not found");
                var product = r.Store.Table("products").Where(p => RecordTable.Text(p, "serviceCode") == user.ServiceCode)
                    .FirstOrDefault(p => string.IsNullOrEmpty(r.Q("product")) || RecordTable.Text(p, "productCode") == r.Q("product"));
                return Reply.Ok(new JObject
                {
                    ["customerBasicInfo"] = new JObject
                    {
                        ["customerServiceCode"] = user.ServiceCode,
                        ["productInfo"] = product == null ? null : new JObject { ["productCode"] = product["productCode"], ["productCategory"] = product["productCategory"] }
                    }
                });
            });

            // GetModules: query accessToken and userId; a JSON list of module names.
            server.Get("/userservice/api/getAuthentication", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var user = r.Store.FindUserById(r.Q("userId"));
                return BackendResponse.Json(user == null ? new JArray() : user.Extra["modules"] as JArray ?? new JArray());
            });

            // UpdateUserSettingInfo: query userId, language, serviceRegion, timeZone, token.
            server.Get("/userservice/api/UpdateUserSettingInfo", r =>
            {
                var caller = Reply.Caller(r);
                if (caller == null || caller.UserId != r.Q("userId")) return Reply.Unauthorized();
                caller.Language = r.Q("language");
                caller.ServiceRegion = r.Q("serviceRegion");
                caller.Extra["timeZone"] = r.Q("timeZone");
                return Reply.Ok();
            });

            // CheckValidToken: query token; data "true" for a token the stand-in issued and has not revoked.
            server.Get("/userservice/api/token/valid", r => Reply.Ok(null, r.Store.UserByToken(r.Q("token")) == null ? "false" : "true"));
        }

        /// <summary>
        /// The binding of the ERP user (licenseCode, erpUserName, accountSet) the request names, or
        /// null; the client sends the account set empty for products that have none, which then
        /// matches any.
        /// </summary>
        private static JObject Binding(BackendRequest r)
        {
            var accountSet = r.Value("accountSet");
            return r.Store.Table(ErpUsers).Where(b => Same(b, "licenseCode", r.Value("licenseCode")) && Same(b, "erpUserName", r.Value("erpUserName"))
                && (string.IsNullOrEmpty(accountSet) || Same(b, "accountSet", accountSet))).FirstOrDefault();
        }

        private static bool Same(JObject row, string field, string value)
        {
            return string.Equals(RecordTable.Text(row, field) ?? string.Empty, value ?? string.Empty, StringComparison.OrdinalIgnoreCase);
        }
    }
}
