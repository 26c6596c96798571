// Stand-in for the REST backend: the mall's sales service ({EsCloudApi_V2}/salesorder/api/sales).
// The goods on sale are seeded by the test (AddGoods, table "mallGoods"), as the shop's staff
// would list them; a goods item sells what its org_RTK and org_Roid name: a course (mall_course,
// table "mallCourses": courseId and the Course fields), a course package (mall_coursepackage,
// "mallCoursePackages": id, packageName, startTime, courseIds) or a service (mall_service,
// "mallServices": id, serviceName). Carts and orders are made by the calls: a goods item added to a
// user's cart again raises its quantity, cart lines are removed by id, an order is kept as sent
// with its id, code and the state Unpaid the service gives it, an order placed from the cart takes
// its goods out of that cart, and an unpaid order can be cancelled. The pay call only hands out a
// pay link: an order is paid only when a test pays it (Pay, as the payment provider would confirm
// it), which gives it a contract and the customer what it bought (my courses, table
// "mallMyCourses"; my services, "mallMyServices"). A free course or package is joined without an
// order; a charged one only once bought. An invoice is applied for on a paid order, and the
// customer's invoice details (table "mallCustomerInvoices") are kept for the next one. Lists are
// paged from page 1. Failures answer code "404", which the mall's pages read as the service's error.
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
        private const string Courses = "mallCourses";
        private const string Packages = "mallCoursePackages";
        private const string MyCourses = "mallMyCourses";
        private const string MyServices = "mallMyServices";
        private const string CustomerInvoices = "mallCustomerInvoices";
        private static readonly string[] OrderStatuses = { "Unpaid", "Modify", "Paid" };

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

        /// <summary>
        /// Pays the unpaid order with that code, as the payment provider's confirmation would: the
        /// order is Paid, gets its contract, and its customer gets the courses and services bought.
        /// </summary>
        public static JObject Pay(BackendStore store, string orderCode)
        {
            var order = store.Table(Orders).Find(orderCode, "orderCode");
            if (order == null || IsPaid(order)) return null;
            order["orderState"] = State(RecordTable.Text(order, "userId"), "Paid", "Pay Order");
            order["contractInfo"] = new JObject { ["id"] = store.NextId(), ["contractCode"] = "CT" + order["id"], ["filePath"] = "/contract/CT" + order["id"] + ".pdf", ["isReceive"] = false };
            var serviceCode = RecordTable.Text(order, "customerServiceCode");
            foreach (var detail in (order["orderDetailList"] as JArray ?? new JArray()).OfType<JObject>())
            {
                var goods = store.Table(Goods).Find(RecordTable.Text(detail, "goodsId") ?? string.Empty, "goodsId");
                if (goods == null) continue;
                var roid = RecordTable.Text(goods, "org_Roid");
                switch (RecordTable.Text(goods, "org_RTK"))
                {
                    case "mall_course":
                        Join(store, serviceCode, roid, RecordTable.Text(order, "userId"), false);
                        break;
                    case "mall_coursepackage":
                        foreach (var courseId in PackageCourseIds(store, roid)) Join(store, serviceCode, courseId, RecordTable.Text(order, "userId"), false);
                        break;
                    case "mall_service":
                        var service = store.Table("mallServices").Find(roid ?? string.Empty);
                        store.Table(MyServices).Add(new JObject
                        {
                            ["customerServiceCode"] = serviceCode, ["serviceId"] = roid,
                            ["gService"] = new JObject { ["id"] = roid, ["serviceName"] = service == null ? goods["goodsName"] : service["serviceName"] },
                            ["userId"] = order["userId"], ["createTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ["serviceStatus"] = 0
                        });
                        break;
                }
            }
            return order;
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
                order["orderState"] = State(RecordTable.Text(order, "userId"), "Unpaid", "Create Order");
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

            // DelCartById: query token; JSON body the ids of the caller's cart lines to remove.
            server.Delete(Prefix + "delCart", r =>
            {
                var caller = Reply.Caller(r);
                if (caller == null) return Reply.Unauthorized();
                var ids = (r.Json as JArray ?? new JArray()).Select(t => t.ToString()).ToList();
                var lines = r.Store.Table(Carts).Where(c => RecordTable.Text(c, "userId") == caller.UserId && ids.Contains(RecordTable.Text(c, "id")));
                if (lines.Count == 0) return Reply.Fail("404", "no such cart line");
                foreach (var line in lines) r.Store.Table(Carts).Remove(line);
                return Reply.Ok();
            });

            // GetCourseById / GetCoursePackageById / GetCoursePackageByCourseId / GetGoodsByRoidId.
            server.Get(Prefix + "courseById", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var course = Course(r.Store, r.Q("courseId"));
                return course == null ? Reply.Fail("404", "course not found") : Reply.Ok(new JObject { ["course"] = course });
            });
            server.Get(Prefix + "coursePackage", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var package = Package(r.Store, r.Store.Table(Packages).Find(r.Q("coursePackageId") ?? string.Empty));
                return package == null ? Reply.Fail("404", "course package not found") : Reply.Ok(new JObject { ["coursePackage"] = package });
            });
            server.Get(Prefix + "coursePackageByCourse", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var row = r.Store.Table(Packages).All().FirstOrDefault(p => PackageCourseIds(r.Store, RecordTable.Text(p, "id")).Contains(r.Q("courseId")));
                return row == null ? Reply.Fail("404", "no package holds the course") : Reply.Ok(new JObject { ["coursePackage"] = Package(r.Store, row) });
            });
            server.Get(Prefix + "goodsByRoid", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var goods = r.Store.Table(Goods).Where(g => RecordTable.Text(g, "org_Roid") == r.Q("roidId") && RecordTable.Text(g, "org_RTK") == r.Q("rtk")).FirstOrDefault();
                return goods == null ? Reply.Fail("404", "goods not found") : Reply.Ok(new JObject { ["goods"] = goods });
            });

            // CheckIsPurchaseGoods: goodsId, customerServiceCode; data the OrderStatus number of the
            // customer's order of the goods (Paid when one is paid), none without an order.
            server.Get(Prefix + "checkIsPurchaseGoods", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var orders = OrdersWith(r.Store, r.Q("customerServiceCode"), r.Q("goodsId"));
                if (orders.Count == 0) return Reply.Ok();
                return Reply.Ok(null, orders.Max(o => Array.IndexOf(OrderStatuses, Status(o))).ToString());
            });

            // checkCourseIsJoin: courseId, userId; data whether the user's customer has the course.
            server.Get(Prefix + "checkCourseIsJoin", r =>
            {
                var caller = Reply.Caller(r);
                if (caller == null) return Reply.Unauthorized();
                var user = r.Store.FindUserById(r.Q("userId")) ?? caller;
                return Reply.Ok(null, (MyCourse(r.Store, user.ServiceCode, r.Q("courseId")) != null).ToString().ToLowerInvariant());
            });

            // SubmitMyCourseByCourse: query customerServiceCode, courseId, userId. SubmitMyCourseByPackage:
            // the same without courseId, JSON body the package. A charged course or package is
            // joined only once the customer has bought it.
            server.Post(Prefix + "addMyCourseByCourse", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                if (Course(r.Store, r.Q("courseId")) == null) return Reply.Fail("404", "course not found");
                if (!Obtainable(r.Store, r.Q("customerServiceCode"), "mall_course", r.Q("courseId"))) return Reply.Fail("404", "the course is not bought");
                Join(r.Store, r.Q("customerServiceCode"), r.Q("courseId"), r.Q("userId"), true);
                return Reply.Ok();
            });
            server.Post(Prefix + "addMyCourseByPackage", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var packageId = RecordTable.Text(Camel(r.Json as JObject) ?? new JObject(), "id");
                if (packageId == null || r.Store.Table(Packages).Find(packageId) == null) return Reply.Fail("404", "course package not found");
                if (!Obtainable(r.Store, r.Q("customerServiceCode"), "mall_coursepackage", packageId)) return Reply.Fail("404", "the course package is not bought");
                foreach (var courseId in PackageCourseIds(r.Store, packageId)) Join(r.Store, r.Q("customerServiceCode"), courseId, r.Q("userId"), true);
                return Reply.Ok();
            });

            // GetMyCourseByServiceCode / GetMyCourseCount: the customer's courses, newest first.
            server.Get(Prefix + "myCourses", r => Reply.Caller(r) == null ? Reply.Unauthorized()
                : Reply.Ok(new JObject { ["courseList"] = new JArray(Reply.Page(MyCoursesOf(r), r.Q("pageIndex"), r.Q("size"), 1).Select(m => Course(r.Store, RecordTable.Text(m, "courseId"))).Where(c => c != null)) }));
            server.Get(Prefix + "myCourseCount", r => Reply.Caller(r) == null ? Reply.Unauthorized() : Reply.Ok(null, MyCoursesOf(r).Count.ToString()));

            // GetMyServiceByServiceCode / GetMyServiceCount: the customer's services, newest first.
            server.Get(Prefix + "myServices", r => Reply.Caller(r) == null ? Reply.Unauthorized()
                : Reply.Ok(new JObject { ["myServiceList"] = new JArray(Reply.Page(MyServicesOf(r), r.Q("pageIndex"), r.Q("size"), 1)) }));
            server.Get(Prefix + "myServiceCount", r => Reply.Caller(r) == null ? Reply.Unauthorized() : Reply.Ok(null, MyServicesOf(r).Count.ToString()));

            // PayOrderByCode: orderCode; data the pay link of the caller's unpaid order.
            server.Get(Prefix + "orderPay", r =>
            {
                var caller = Reply.Caller(r);
                if (caller == null) return Reply.Unauthorized();
                var order = CallerOrder(r, caller);
                if (order == null) return Reply.Fail("404", "order not found");
                if (IsPaid(order)) return Reply.Fail("404", "order already paid");
                return Reply.Ok(null, "http://" + r.Host + "/salesorder/pay/" + order["orderCode"]);
            });

            // CheckOrderIsPaySucceed: orderCode, userId; data "true" once the order is paid.
            server.Get(Prefix + "checkOrderIsPaySucceed", r =>
            {
                var caller = Reply.Caller(r);
                if (caller == null) return Reply.Unauthorized();
                var order = CallerOrder(r, caller);
                return order == null ? Reply.Fail("404", "order not found") : Reply.Ok(null, IsPaid(order) ? "true" : "false");
            });

            // CancelOrderById: orderId, orderCode; only the caller's unpaid order.
            server.Delete(Prefix + "cancelOrder", r =>
            {
                var caller = Reply.Caller(r);
                if (caller == null) return Reply.Unauthorized();
                var order = CallerOrder(r, caller);
                if (order == null || RecordTable.Text(order, "id") != r.Q("orderId")) return Reply.Fail("404", "order not found");
                if (IsPaid(order)) return Reply.Fail("404", "a paid order cannot be cancelled");
                r.Store.Table(Orders).Remove(order);
                return Reply.Ok();
            });

            // GetCustomerInvoiceByServiceCode: the customer's last invoice details, "404" for none.
            server.Get(Prefix + "customerInvoiceByCode", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var invoice = r.Store.Table(CustomerInvoices).Find(r.Q("customerServiceCode") ?? string.Empty, "customerServiceCode");
                return invoice == null ? Reply.Fail("404", "no invoice details") : Reply.Ok(new JObject { ["customerInvoice"] = invoice });
            });

            // ApplyInvoice: query orderId, customerCode, recipient, telphone, deliveryAddress; JSON
            // body the invoice. Only for the caller's paid order; the details are kept for the customer.
            server.Post(Prefix + "applyInvoice", r =>
            {
                var caller = Reply.Caller(r);
                if (caller == null) return Reply.Unauthorized();
                var order = OrdersOf(r).FirstOrDefault(o => RecordTable.Text(o, "id") == r.Q("orderId"));
                if (order == null) return Reply.Fail("404", "order not found");
                if (!IsPaid(order)) return Reply.Fail("404", "the order is not paid");
                var invoice = Camel(r.Json as JObject) ?? new JObject();
                invoice["invoiceId"] = r.Store.NextId();
                invoice["invoiceStatus"] = "Applying";
                invoice["createTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                order["invoiceInfo"] = invoice;
                var details = r.Store.Table(CustomerInvoices).Find(r.Q("customerCode") ?? string.Empty, "customerServiceCode")
                    ?? r.Store.Table(CustomerInvoices).Add(new JObject { ["customerServiceCode"] = r.Q("customerCode") });
                foreach (var field in new[] { "taxNo", "companyName", "companyAddress", "bankName", "bankNo", "bankAccount" }) details[field] = invoice[field];
                details["recipient"] = r.Q("recipient");
                details["telphone"] = r.Q("telphone");
                details["deliveryAddress"] = r.Q("deliveryAddress");
                details["createTime"] = invoice["createTime"];
                return Reply.Ok();
            });

            // DownloadContract: contractId; data the contract file's path under the download base.
            server.Get(Prefix + "downloadContract", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var order = OrdersOf(r).FirstOrDefault(o => o["contractInfo"] is JObject && RecordTable.Text((JObject)o["contractInfo"], "id") == r.Q("contractId"));
                return order == null ? Reply.Fail("404", "contract not found") : Reply.Ok(null, RecordTable.Text((JObject)order["contractInfo"], "filePath"));
            });
        }

        private static JObject State(string userId, string status, string operate)
        {
            return new JObject { ["userId"] = userId, ["orderStatus"] = status, ["operate"] = operate, ["createTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") };
        }

        private static string Status(JObject order)
        {
            var state = order["orderState"] as JObject;
            return state == null ? null : RecordTable.Text(state, "orderStatus");
        }

        private static bool IsPaid(JObject order)
        {
            return Status(order) == "Paid";
        }

        /// <summary>The orders of the customer that hold the goods.</summary>
        private static System.Collections.Generic.List<JObject> OrdersWith(BackendStore store, string serviceCode, string goodsId)
        {
            return store.Table(Orders).Where(o => RecordTable.Text(o, "customerServiceCode") == serviceCode
                && (o["orderDetailList"] as JArray ?? new JArray()).OfType<JObject>().Any(d => RecordTable.Text(d, "goodsId") == goodsId));
        }

        /// <summary>Whether the customer may join what the goods of that kind and id sell: it is free, or bought.</summary>
        private static bool Obtainable(BackendStore store, string serviceCode, string rtk, string roid)
        {
            var goods = store.Table(Goods).Where(g => RecordTable.Text(g, "org_RTK") == rtk && RecordTable.Text(g, "org_Roid") == roid).FirstOrDefault();
            if (goods == null) return false;
            return RecordTable.Text(goods, "isCharge") != "true" || OrdersWith(store, serviceCode, RecordTable.Text(goods, "goodsId")).Any(IsPaid);
        }

        private static void Join(BackendStore store, string serviceCode, string courseId, string userId, bool isFree)
        {
            if (courseId == null || MyCourse(store, serviceCode, courseId) != null) return;
            store.Table(MyCourses).Add(new JObject
            {
                ["customerServiceCode"] = serviceCode, ["courseId"] = int.Parse(courseId), ["createUserId"] = userId,
                ["isFree"] = isFree, ["createTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
            });
        }

        private static JObject MyCourse(BackendStore store, string serviceCode, string courseId)
        {
            return store.Table(MyCourses).Where(m => RecordTable.Text(m, "customerServiceCode") == serviceCode && RecordTable.Text(m, "courseId") == courseId).FirstOrDefault();
        }

        private static JObject Course(BackendStore store, string courseId)
        {
            var course = store.Table(Courses).Find(courseId ?? string.Empty, "courseId");
            if (course == null) return null;
            course = (JObject)course.DeepClone();
            course.Remove("id");
            return course;
        }

        private static System.Collections.Generic.List<string> PackageCourseIds(BackendStore store, string packageId)
        {
            var package = store.Table(Packages).Find(packageId ?? string.Empty);
            return package == null ? new System.Collections.Generic.List<string>() : (package["courseIds"] as JArray ?? new JArray()).Select(t => t.ToString()).ToList();
        }

        /// <summary>A package row as CoursePackage: its courses in coursePackageDetailList.</summary>
        private static JObject Package(BackendStore store, JObject row)
        {
            if (row == null) return null;
            var package = (JObject)row.DeepClone();
            package.Remove("courseIds");
            package["coursePackageDetailList"] = new JArray(PackageCourseIds(store, RecordTable.Text(row, "id")).Select((c, n) => new JObject { ["id"] = n + 1, ["course"] = Course(store, c) }));
            return package;
        }

        private static System.Collections.Generic.List<JObject> MyCoursesOf(BackendRequest r)
        {
            return r.Store.Table(MyCourses).Where(m => RecordTable.Text(m, "customerServiceCode") == r.Q("customerServiceCode")).OrderByDescending(m => (long)m["id"]).ToList();
        }

        private static System.Collections.Generic.List<JObject> MyServicesOf(BackendRequest r)
        {
            return r.Store.Table(MyServices).Where(m => RecordTable.Text(m, "customerServiceCode") == r.Q("customerServiceCode")).OrderByDescending(m => (long)m["id"]).ToList();
        }

        /// <summary>The caller's order with the code the request names.</summary>
        private static JObject CallerOrder(BackendRequest r, UserRecord caller)
        {
            var order = r.Store.Table(Orders).Find(r.Q("orderCode") ?? string.Empty, "orderCode");
            return order != null && RecordTable.Text(order, "userId") == caller.UserId ? order : null;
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
