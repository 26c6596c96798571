// Stand-in for the REST backend: the service codes a user belongs to (user service /my/service/code).
// The client sends no token on these calls; they act on the user of the path. A test seeds the
// customers a user may join with their password (AddCustomer, table "serviceCodeCustomers"); a
// customer without a password takes its own service code, as the client sends when none is typed.
// The user's service codes are kept in "userServiceCodes" (userId, customerServiceCode, joinTime,
// approved, effective, displayTenant); the user's own code is one of them. Switching makes the code
// the user's service code; the current code cannot be deleted. The products offered for a code are
// the customer's products (table "products").
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BackendStandIn.Areas
{
    public class MutiServiceCodeArea : IArea
    {
        private const string Prefix = "/userservice/my/service/code/";
        private const string Customers = "serviceCodeCustomers";
        private const string UserCodes = "userServiceCodes";

        /// <summary>A customer users may join with its service code and password (null: the service code itself).</summary>
        public static JObject AddCustomer(BackendStore store, string serviceCode, string password = null)
        {
            return store.Table(Customers).Add(new JObject { ["serviceCode"] = serviceCode, ["password"] = password });
        }

        public void Register(BackendServer server)
        {
            // GetUserServiceCodeList: the user's codes and the current one.
            server.Get(Prefix + "{userId}", r =>
            {
                var user = r.Store.FindUserById(r.Route("userId"));
                if (user == null) return Reply.Fail("10", "user not found");
                var codes = Codes(r.Store, user).Select(c =>
                {
                    var row = (JObject)c.DeepClone();
                    row["currentCustomerServiceCode"] = RecordTable.Text(c, "customerServiceCode") == user.ServiceCode;
                    return row;
                });
                return Reply.Ok(new JObject { ["myServiceCodes"] = new JArray(codes), ["currentCustomerServiceCode"] = user.ServiceCode });
            });

            // UserAddServiceCode: query productCode, encrypt=True; the body is the password (AES over Base64).
            server.Post(Prefix + "{userId}/{newServiceCode}", r =>
            {
                var user = r.Store.FindUserById(r.Route("userId"));
                if (user == null) return Reply.Fail("10", "user not found");
                var code = r.Route("newServiceCode");
                var customer = r.Store.Table(Customers).Find(code, "serviceCode");
                if (customer == null) return Reply.Fail("18", "customer not found");
                if (!Reply.PasswordMatches(new UserRecord { Password = RecordTable.Text(customer, "password") ?? code }, r.BodyText.Trim('"')))
                    return Reply.Fail("23", "service code password error");
                if (Codes(r.Store, user).Any(c => RecordTable.Text(c, "customerServiceCode") == code)) return Reply.Fail("-400", "service code already bound");
                r.Store.Table(UserCodes).Add(Row(user, code, r.Q("productCode")));
                return Reply.Ok();
            });

            server.Delete(Prefix + "{userId}/{deleteServiceCode}", r =>
            {
                var user = r.Store.FindUserById(r.Route("userId"));
                if (user == null) return Reply.Fail("10", "user not found");
                var row = Codes(r.Store, user).FirstOrDefault(c => RecordTable.Text(c, "customerServiceCode") == r.Route("deleteServiceCode"));
                if (row == null || r.Route("deleteServiceCode") == user.ServiceCode) return Reply.Fail("-400", "service code cannot be deleted");
                r.Store.Table(UserCodes).Remove(row);
                return Reply.Ok();
            });

            server.Patch(Prefix + "switch/{userId}/{switchServiceCode}", r =>
            {
                var user = r.Store.FindUserById(r.Route("userId"));
                if (user == null) return Reply.Fail("10", "user not found");
                var code = r.Route("switchServiceCode");
                if (!Codes(r.Store, user).Any(c => RecordTable.Text(c, "customerServiceCode") == code && RecordTable.Text(c, "approved") == "true"))
                    return Reply.Fail("-400", "service code not bound");
                user.ServiceCode = user.CustomerCode = code;
                return Reply.Ok();
            });

            // GetUserProductCodeByServiceCode: query language; the products offered with that code.
            server.Get(Prefix + "get/approve/{newServiceCode}", r => Reply.Ok(new JObject
            {
                ["productCodes"] = new JArray(r.Store.Table("products").Where(p => RecordTable.Text(p, "serviceCode") == r.Route("newServiceCode"))
                    .Select(p => new JObject { ["productCode"] = p["productCode"], ["productName"] = p["productName"] ?? p["productCategory"] }))
            }));
        }

        /// <summary>The user's service codes, the user's own code first added when missing.</summary>
        private static List<JObject> Codes(BackendStore store, UserRecord user)
        {
            var table = store.Table(UserCodes);
            if (!string.IsNullOrEmpty(user.ServiceCode) && !table.Where(c => RecordTable.Text(c, "userId") == user.UserId && RecordTable.Text(c, "customerServiceCode") == user.ServiceCode).Any())
                table.Add(Row(user, user.ServiceCode, null));
            return table.Where(c => RecordTable.Text(c, "userId") == user.UserId);
        }

        private static JObject Row(UserRecord user, string code, string productCode)
        {
            return new JObject
            {
                ["userId"] = user.UserId, ["customerServiceCode"] = code, ["productCode"] = productCode,
                ["joinTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ["approved"] = true, ["effective"] = true, ["displayTenant"] = true
            };
        }
    }
}
