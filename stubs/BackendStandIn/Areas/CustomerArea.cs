// Stand-in for the REST backend: customers (user service, CustomerService), from the reference data
// a test seeds: the customer (table "customers": serviceCode, customerName, and optionally
// customerCode), its products and contracts (table "products": serviceCode, productCode,
// productCategory, and optionally productVersion, serviceStaff, startDate, endDate,
// contractExprityDate, contractState, contractStateDesc, specialNote, hasOwnerService,
// hasTextService) and the customer levels (table "customerLevels": code, value). A customer whose
// product's contractExprityDate is not today or later is out of date.
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BackendStandIn.Areas
{
    public class CustomerArea : IArea
    {
        private static readonly string[] ContractFields =
        {
            "productVersion", "serviceStaff", "startDate", "endDate", "contractExprityDate", "contractState",
            "contractStateDesc", "specialNote", "hasOwnerService", "hasTextService"
        };

        public void Register(BackendServer server)
        {
            // GetCustomer: query serviceCode, accessToken. The Customer, or null when unknown.
            server.Get("/userservice/api/customerByServiceCode", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var serviceCode = r.Q("serviceCode");
                var customer = r.Store.Table("customers").Find(serviceCode, "serviceCode");
                if (customer == null) return BackendResponse.Json(JValue.CreateNull());
                var product = Products(r.Store, serviceCode).FirstOrDefault();
                return BackendResponse.Json(new JObject
                {
                    ["productCode"] = product == null ? null : product["productCode"],
                    ["customerCode"] = RecordTable.Text(customer, "customerCode") ?? serviceCode,
                    ["customerServiceCode"] = serviceCode,
                    ["customerName"] = customer["customerName"]
                });
            });

            // GetCustomerServiceInfo: query serviceCode, accessToken. One CustomerServiceInfo per
            // product of the customer.
            server.Get("/userservice/api/getCustomerServiceInfo", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var serviceCode = r.Q("serviceCode");
                var customer = r.Store.Table("customers").Find(serviceCode, "serviceCode");
                return BackendResponse.Json(new JArray(Products(r.Store, serviceCode).Select(p =>
                {
                    var info = new JObject
                    {
                        ["customerServiceCode"] = serviceCode,
                        ["customerName"] = customer == null ? null : customer["customerName"],
                        ["productCode"] = p["productCode"],
                        ["productName"] = p["productCategory"]
                    };
                    foreach (var field in ContractFields)
                    {
                        if (p[field] != null) info[field] = RecordTable.Text(p, field);
                    }
                    return info;
                })));
            });

            // GetCustomerInfoByCustomerCode: query customerCode, userId, accessToken. The customer's
            // CustomerBasicInfo with its product and the contract's expiry.
            server.Get("/userservice/api/GetCustomerInfoByCustomerCode", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var code = r.Q("customerCode") ?? string.Empty;
                var customer = r.Store.Table("customers").Find(code, "customerCode") ?? r.Store.Table("customers").Find(code, "serviceCode");
                if (customer == null) return Reply.Fail("-300", "customer not found");
                var serviceCode = RecordTable.Text(customer, "serviceCode");
                var product = Products(r.Store, serviceCode).FirstOrDefault();
                System.DateTime expiry;
                var current = product != null && System.DateTime.TryParse(RecordTable.Text(product, "contractExprityDate"), out expiry) && expiry.Date >= System.DateTime.Today;
                return Reply.Ok(new JObject
                {
                    ["customerBasicInfo"] = new JObject
                    {
                        ["customerServiceCode"] = serviceCode,
                        ["productInfo"] = product == null ? null : new JObject { ["productCode"] = product["productCode"], ["productCategory"] = product["productCategory"] },
                        ["exprityDate"] = product == null ? null : product["contractExprityDate"],
                        ["contractState"] = product == null ? null : product["contractState"],
                        ["isOutOfDate"] = !current
                    }
                });
            });

            // GetCustomerLevel: query token. CustLevelVOList = the seeded levels.
            server.Get("/userservice/customerService/settings/custlevel", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var levels = r.Store.Table("customerLevels").All().Select(l => new JObject { ["code"] = l["code"], ["value"] = l["value"] });
                return Reply.Ok(new JObject { ["custLevelVOList"] = new JArray(levels) });
            });
        }

        private static System.Collections.Generic.List<JObject> Products(BackendStore store, string serviceCode)
        {
            return store.Table("products").Where(p => RecordTable.Text(p, "serviceCode") == serviceCode);
        }
    }
}
