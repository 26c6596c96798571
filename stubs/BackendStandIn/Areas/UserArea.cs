// Stand-in for the REST backend: user information and the products of a customer (user service).
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BackendStandIn.Areas
{
    public class UserArea : IArea
    {
        public void Register(BackendServer server)
        {
            server.Get("/userservice/api/User/GetUserInfoByUserId", r =>
            {
                var user = r.Store.FindUserById(r.Q("userId"));
                if (user == null) return Reply.Fail("10", "user not found");
                return Reply.Ok(new JObject
                {
                    ["userBasicInfo"] = new JObject
                    {
                        ["userId"] = user.UserId,
                        ["userName"] = user.UserName,
                        ["nickName"] = user.NickName,
                        ["cellphone"] = user.Cellphone,
                        ["mail"] = user.Mail,
                        ["roles"] = new JArray(user.Roles.ToArray())
                    }
                });
            });

            // List<ProductInfo> of the customer with that service code.
            server.Get("/userservice/api/ProductInfosByCustomerServiceCode", r =>
            {
                var code = r.Q("customerServiceCode");
                var rows = r.Store.Table("products").Where(p => RecordTable.Text(p, "serviceCode") == code);
                return BackendResponse.Json(new JArray(rows.Select(p => { var c = (JObject)p.DeepClone(); c.Remove("serviceCode"); c.Remove("id"); return c; })));
            });
        }
    }
}
