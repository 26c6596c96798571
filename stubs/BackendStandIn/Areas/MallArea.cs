// Stand-in for the REST backend: the mall's sales service ({EsCloudApi_V2}/salesorder/api/sales).
// The goods on sale are seeded by the test (AddGoods, table "mallGoods"), as the shop's staff
// would list them; carts and orders are made by the calls: a goods item added to a user's cart
// again raises its quantity, an order is kept as sent and gets its id and code, and an order
// placed from the cart takes its goods out of that cart. Lists are paged from page 1. Failures
// answer code "404", which the mall's pages read as the service's error.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BackendStandIn.Areas
{
    public class MallArea : IArea
    {
        private const string Prefix = "/salesorder/api/sales/";
        private const string Goods = "mallGoods";
        private const string Carts = "mallCarts";
        private const string Orders = "mallOrders";

        /// <summary>A goods item on sale. rtk is its kind (mall_course, mall_coursepackage, mall_service); status 1 is on the shelf.</summary>
        public static JObject AddGoods(BackendStore store, string goodsName, string rtk, string productCode, decimal price, int status = 1)
        {
            var goods = store.Table(Goods).Add(new JObject
            {
                ["goodsName"] = goodsName, ["org_RTK"] = rtk, ["productCode"] = productCode, ["price"] = price,
                ["status"] = status, ["isCharge"] = price > 0
            });
            goods["goodsId"] = goods["id"];
            goods["goodsCode"] = "G" + goods["id"];
            return goods;
        }

        public void Register(BackendServer server)
        {
            // GetGoodsListByRtk / GetGoodsCountByRtk: the product's goods whose kind contains rtk
            // (the list's tab: "course" takes courses and course packages, "service" services).
            server.Get(Prefix + "goodslistByRtkAndProductCode", r => Reply.Caller(r) == null ? Reply.Unauthorized()
                : Reply.Ok(new JObject { ["goodsList"] = new JArray(Reply.Page(GoodsOf(r), r.Q("pageIndex"), r.Q("size"), 1)) }));
            server.Get(Prefix + "goodsCountByRtkAndProductCode", r => Reply.Caller(r) == null ? Reply.Unauthorized()
                : Reply.Ok(null, GoodsOf(r).Count.ToString()));

            // SubmitCart: query token; JSON body the cart line (userId, goodsId, quantity).
            server.Post(Prefix + "submitCart", r =>
            {
                var caller = Reply.Caller(r);
                if (caller == null) return Reply.Unauthorized();
                var line = Camel(r.Json as JObject);
                if (line == null) return Reply.Fail("404", "cart line missing");
                var goodsId = RecordTable.Text(line, "goodsId");
                if (r.Store.Table(Goods).Find(goodsId, "goodsId") == null) return Reply.Fail("404", "goods " + goodsId + " not found");
                var userId = RecordTable.Text(line, "userId") ?? caller.UserId;
                var quantity = (int?)line["quantity"] ?? 1;
                var same = r.Store.Table(Carts).Where(c => RecordTable.Text(c, "userId") == userId && RecordTable.Text(c, "goodsId") == goodsId).FirstOrDefault();
                if (same != null)
                {
                    same["quantity"] = (int)same["quantity"] + quantity;
                    return Reply.Ok();
                }
                r.Store.Table(Carts).Add(new JObject
                {
                    ["userId"] = userId, ["goodsId"] = int.Parse(goodsId), ["quantity"] = quantity,
                    ["createTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                });
                return Reply.Ok();
            });

            // GetCartList / GetCartCount: the user's cart lines, each with its goods.
            server.Get(Prefix + "cartList", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var lines = Reply.Page(CartOf(r), r.Q("pageIndex"), r.Q("size"), 1).Select(c =>
                {
                    c = (JObject)c.DeepClone();
                    c["goods"] = r.Store.Table(Goods).Find(RecordTable.Text(c, "goodsId"), "goodsId");
                    return c;
                });
                return Reply.Ok(new JObject { ["cartList"] = new JArray(lines) });
            });
            server.Get(Prefix + "cartCount", r => Reply.Caller(r) == null ? Reply.Unauthorized() : Reply.Ok(null, CartOf(r).Count.ToString()));

            // SubmitOrder: query token; JSON body the order. Data = "<orderCode>;<id>".
            server.Post(Prefix + "submitOrder", r =>
            {
                var caller = Reply.Caller(r);
                if (caller == null) return Reply.Unauthorized();
                var order = Camel(r.Json as JObject);
                var details = order == null ? null : order["orderDetailList"] as JArray;
                if (details == null || details.Count == 0) return Reply.Fail("404", "an order needs goods");
                order.Remove("id");
                order = r.Store.Table(Orders).Add(order);
                order["orderCode"] = "SO" + order["id"];
                order["createTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                if (string.IsNullOrEmpty(RecordTable.Text(order, "userId"))) order["userId"] = caller.UserId;
                if ((bool?)order["isShoppingCart"] == true)
                {
                    var bought = details.Select(d => RecordTable.Text((JObject)d, "goodsId")).ToList();
                    foreach (var line in r.Store.Table(Carts).Where(c => RecordTable.Text(c, "userId") == RecordTable.Text(order, "userId") && bought.Contains(RecordTable.Text(c, "goodsId"))))
                        r.Store.Table(Carts).Remove(line);
                }
                return Reply.Ok(null, order["orderCode"] + ";" + order["id"]);
            });

            // GetOrderList / GetMyOrderCount: the user's orders, newest first.
            server.Get(Prefix + "ordersList", r => Reply.Caller(r) == null ? Reply.Unauthorized()
                : Reply.Ok(new JObject { ["orderList"] = new JArray(Reply.Page(OrdersOf(r), r.Q("pageIndex"), r.Q("size"), 1)) }));
            server.Get(Prefix + "orderCount", r => Reply.Caller(r) == null ? Reply.Unauthorized() : Reply.Ok(null, OrdersOf(r).Count.ToString()));
        }

        private static System.Collections.Generic.List<JObject> GoodsOf(BackendRequest r)
        {
            var rtk = r.Q("rtk") ?? string.Empty;
            return r.Store.Table(Goods).Where(g => RecordTable.Text(g, "productCode") == r.Q("productCode")
                && (RecordTable.Text(g, "org_RTK") ?? string.Empty).IndexOf(rtk, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        private static System.Collections.Generic.List<JObject> CartOf(BackendRequest r)
        {
            var userId = r.Q("userId") ?? Reply.Caller(r).UserId;
            return r.Store.Table(Carts).Where(c => RecordTable.Text(c, "userId") == userId);
        }

        private static System.Collections.Generic.List<JObject> OrdersOf(BackendRequest r)
        {
            var userId = r.Q("userId") ?? Reply.Caller(r).UserId;
            return r.Store.Table(Orders).Where(o => RecordTable.Text(o, "userId") == userId).OrderByDescending(o => (long)o["id"]).ToList();
        }

        /// <summary>The client's body (PascalCase) in the backend's own camelCase names, at every level.</summary>
        private static JObject Camel(JObject source)
        {
            if (source == null) return null;
            var result = new JObject();
            foreach (var p in source.Properties())
            {
                var name = char.ToLowerInvariant(p.Name[0]) + p.Name.Substring(1);
                var value = p.Value;
                if (value is JObject) value = Camel((JObject)value);
                else if (value is JArray) value = new JArray(((JArray)value).Select(v => v is JObject ? Camel((JObject)v) : v));
                result[name] = value;
            }
            return result;
        }
    }
}
