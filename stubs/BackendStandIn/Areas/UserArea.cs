// Stand-in for the REST backend: user information and the products of a customer (user service).
// Also the IM program's staff, service-group and user lookups, note names, the user's language,
// service region and maximum of chats, all products and the product settings, the user's profile,
// role names, job competency and default product, the customer's contracts and products by
// permission (see Register).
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

            // The IM program's staff and user lookups (issue desk and chat), over reference data a
            // test seeds: staff members (table "staff": userId, workNo, itCode, department,
            // departmentCode, productCode, productCategory, roleCode, roleName; one row per product),
            // the staff serving a customer's product (table "serviceStaff": serviceCode, productCode,
            // staffUserId, originalStaffUserId, hasOwnerService, hasTextService, hasRobotTextService,
            // eLearningName), service groups (table "serviceGroups": serviceGroupCode,
            // serviceGroupName, productCode, serviceGroupCategory, serviceRegion, maxConnection,
            // modifiable, staffUserIds comma-separated), their prompt settings (table
            // "promptSettings", the fields of ServiceGroup_PromptSetting) and product settings (table
            // "productSettings", the fields of ProductSettingInfo). What the client changes is kept:
            // note names (table "noteNames"), a staff member's maximum of chats (table "imStaff"), the
            // user's language and service region.

            // GetServiceStaffInfo: the staff serving the user's customer for the product (query
            // accessToken, serviceRegion); no service when none is set up.
            server.Get("/userservice/api/{userId}/{productCode}/staff", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var user = r.Store.FindUserById(r.Route("userId"));
                var service = user == null ? null : r.Store.Table("serviceStaff").Where(s => RecordTable.Text(s, "serviceCode") == user.ServiceCode
                    && RecordTable.Text(s, "productCode") == r.Route("productCode")).LastOrDefault();
                if (service == null) return Reply.Ok(new JObject { ["hasOwnerService"] = false, ["hasTextService"] = false, ["hasRobotTextService"] = false });
                return Reply.Ok(new JObject
                {
                    ["hasOwnerService"] = service["hasOwnerService"] ?? false,
                    ["hasTextService"] = service["hasTextService"] ?? false,
                    ["hasRobotTextService"] = service["hasRobotTextService"] ?? false,
                    ["eLearningName"] = service["eLearningName"],
                    ["staffUserInfo"] = StaffInfo(r.Store, RecordTable.Text(service, "staffUserId")),
                    ["originalStaffUserInfo"] = StaffInfo(r.Store, RecordTable.Text(service, "originalStaffUserId") ?? RecordTable.Text(service, "staffUserId"))
                });
            });

            // GetServiceStaffInfoByUserId: query token. The StaffUserInfo, or null for a user who is
            // not staff.
            server.Get("/userservice/api/{userId}/staff", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                return BackendResponse.Json(StaffInfo(r.Store, r.Route("userId")) ?? (JToken)JValue.CreateNull());
            });

            // GetServiceStaffsByProductCode: query token, productCode and employeeDesc (both may be
            // empty; employeeDesc matches a name or work number).
            server.Get("/userservice/api/user/getServiceStaffsByProductCode", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                string product = r.Q("productCode"), desc = r.Q("employeeDesc");
                var rows = r.Store.Table("staff").Where(s => string.IsNullOrEmpty(product) || RecordTable.Text(s, "productCode") == product)
                    .Select(s => new { Row = s, User = r.Store.FindUserById(RecordTable.Text(s, "userId")) })
                    .Where(s => s.User != null && (string.IsNullOrEmpty(desc) || Contains(s.User.NickName, desc) || Contains(RecordTable.Text(s.Row, "workNo"), desc)))
                    .Select(s => new JObject
                    {
                        ["userid"] = s.User.UserId,
                        ["itcode"] = s.Row["itCode"],
                        ["workno"] = s.Row["workNo"],
                        ["fullname"] = s.User.NickName,
                        ["departmentcode"] = s.Row["departmentCode"],
                        ["department"] = s.Row["department"],
                        ["productCategory"] = s.Row["productCategory"],
                        ["productCode"] = s.Row["productCode"],
                        ["roleCode"] = s.Row["roleCode"],
                        ["roleName"] = s.Row["roleName"]
                    });
                return Reply.Ok(new JObject { ["departmentUsers"] = new JArray(rows) });
            });

            // GetServiceGroupInfoByUserId: query productCode, serviceGroupCategory, serviceRegion.
            // GetUserGroupInfoByUserId: query serviceGroupCategory. The group of the product the user
            // is in (null when none); its maximum of chats is the user's own when set (UpdateImStaff).
            server.Get("/userservice/api/servicegroup/{userId}/staff", r => Group(r, r.Route("userId"), r.Q("productCode"), r.Q("serviceRegion")));
            server.Get("/userservice/api/servicegroup/{userId}/{productCode}", r => Group(r, r.Route("userId"), r.Route("productCode"), null));

            // SetUserTakeOverSum: query accessToken, takeOverSum. Answers the rows changed.
            server.Put("/userservice/api/{userId}/UpdateImStaff", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                int sum;
                if (!int.TryParse(r.Q("takeOverSum"), out sum)) return BackendResponse.Json(new JValue(0));
                var row = r.Store.Table("imStaff").Find(r.Route("userId"), "userId") ?? r.Store.Table("imStaff").Add(new JObject { ["userId"] = r.Route("userId") });
                row["takeOverSum"] = sum;
                return BackendResponse.Json(new JValue(1));
            });

            // GetPromptSetting: query productCode (empty: the products of the user's groups), token,
            // userId, role.
            server.Get("/userservice/api/servicegroup/prompt/setting", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var product = r.Q("productCode");
                var products = string.IsNullOrEmpty(product)
                    ? r.Store.Table("serviceGroups").Where(g => InGroup(g, r.Q("userId"))).Select(g => RecordTable.Text(g, "productCode")).ToList()
                    : new System.Collections.Generic.List<string> { product };
                var rows = r.Store.Table("promptSettings").Where(p => products.Contains(RecordTable.Text(p, "productCode")));
                return Reply.Ok(new JObject { ["serviceGroupPromptSetting"] = new JArray(rows.Select(p => p.DeepClone())) });
            });

            // GetUserInfo: query userId, accessToken, chatSource. The UserInfo with the note name the
            // caller gave the user, or null for an unknown user.
            server.Get("/userservice/api/userInfoById", r =>
            {
                var caller = Reply.Caller(r);
                if (caller == null) return Reply.Unauthorized();
                var user = r.Store.FindUserById(r.Q("userId"));
                if (user == null) return BackendResponse.Json(JValue.CreateNull());
                var note = r.Store.Table("noteNames").Where(n => RecordTable.Text(n, "ownerUserId") == caller.UserId && RecordTable.Text(n, "userId") == user.UserId).LastOrDefault();
                var customer = r.Store.Table("customers").Find(user.ServiceCode, "serviceCode");
                return BackendResponse.Json(new JObject
                {
                    ["userId"] = user.UserId,
                    ["userName"] = user.UserName,
                    ["name"] = user.NickName,
                    ["noteName"] = note == null ? null : note["noteName"],
                    ["email"] = user.Mail,
                    ["cellPhone"] = user.Cellphone,
                    ["customerName"] = customer == null ? null : customer["customerName"],
                    ["customerServiceCode"] = user.ServiceCode
                });
            });

            // UpdateNoteName: query accessToken, userId, noteName; the caller's name for the user.
            server.Post("/userservice/api/UpdateUserNoteName", r =>
            {
                var caller = Reply.Caller(r);
                if (caller == null) return Reply.Unauthorized();
                if (r.Store.FindUserById(r.Q("userId")) == null) return Reply.Fail("10", "user not found");
                var notes = r.Store.Table("noteNames");
                var note = notes.Where(n => RecordTable.Text(n, "ownerUserId") == caller.UserId && RecordTable.Text(n, "userId") == r.Q("userId")).LastOrDefault()
                    ?? notes.Add(new JObject { ["ownerUserId"] = caller.UserId, ["userId"] = r.Q("userId") });
                note["noteName"] = r.Q("noteName");
                return Reply.Ok();
            });

            // SetUserPersonalInfo: query accessToken, userId, Language. Answers the rows changed.
            server.Post("/userservice/api/updateUserInfoforLanguage", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var user = r.Store.FindUserById(r.Q("userId"));
                if (user == null) return BackendResponse.Json(new JValue(0));
                user.Language = r.Q("Language");
                return BackendResponse.Json(new JValue(1));
            });

            // UpdateUserServiceRegion: query userId, serviceRegion, token.
            server.Get("/userservice/api/UpdateUserServiceRegion", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var user = r.Store.FindUserById(r.Q("userId"));
                if (user == null) return Reply.Fail("10", "user not found");
                user.ServiceRegion = r.Q("serviceRegion");
                return Reply.Ok();
            });

            // CheckUserSCPVersion: query userId. Data = the client version recorded for the user
            // (its Extra "scpVersion"), none when unknown.
            server.Get("/chatservice/api/textService/check/version", r =>
            {
                var user = r.Store.FindUserById(r.Q("userId"));
                var version = user == null || user.Extra == null ? null : RecordTable.Text(user.Extra, "scpVersion");
                return Reply.Envelope("200", null, null, version);
            });

            // GetAllProductInfos: every product (ProductInfo) of the table "products", once each.
            server.Get("/userservice/api/User/AllProductInfos", r =>
                BackendResponse.Json(new JArray(r.Store.Table("products").All()
                    .GroupBy(p => RecordTable.Text(p, "productCode")).Select(g => new JObject { ["productCode"] = g.Key, ["productCategory"] = g.First()["productCategory"] }))));

            // GetProductSetting: query serviceRegion, optionally productCode, findChatfileConfig.
            server.Get("/userservice/api/{sid}/getProductSetting", r =>
            {
                string sid = r.Route("sid"), region = r.Q("serviceRegion"), product = r.Q("productCode");
                var rows = r.Store.Table("productSettings").Where(s => (RecordTable.Text(s, "sid") == null || RecordTable.Text(s, "sid") == sid)
                    && (string.IsNullOrEmpty(region) || RecordTable.Text(s, "serviceRegion") == region)
                    && (string.IsNullOrEmpty(product) || RecordTable.Text(s, "productCode") == product));
                return Reply.Ok(new JObject { ["productSettingInfoList"] = new JArray(rows.Select(s => s.DeepClone())) });
            });

            // The user's own profile, role names, job competency and default product, kept in the
            // UserRecord and its Extra (telephone, jobCompetencyId, jobCompetencyOfInterestId,
            // jobSelectTime, defaultProductCode), and the customer's products of table "products"
            // (serviceCode, productCode, productCategory, and optionally productName,
            // contractExprityDate "yyyy-MM-dd", permissionCodes comma-separated, salesmanContact
            // {name, phone}).

            // GetUserPersonalInfo: query accessToken, userId; the UserPersonalInfo.
            server.Get("/userservice/getUserPersonalInfo", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var user = r.Store.FindUserById(r.Q("userId"));
                if (user == null) return BackendResponse.Json(JValue.CreateNull());
                return BackendResponse.Json(new JObject
                {
                    ["name"] = user.NickName, ["telePhone"] = user.Extra["telephone"], ["cellPhone"] = user.Cellphone, ["email"] = user.Mail,
                    ["language"] = user.Language, ["jobCompetencyId"] = user.Extra["jobCompetencyId"],
                    ["jobCompetencyOfInterestId"] = user.Extra["jobCompetencyOfInterestId"], ["jobSelectTime"] = user.Extra["jobSelectTime"]
                });
            });

            // UpdateUserBaseInfo: query accessToken, userId, nickName, phone (the telephone), email,
            // language, jobCompetency, jobCompetencyOfInterest, optionally phone02 (the cellphone).
            // An empty name, mail or language leaves the stored one.
            server.Post("/userservice/api/UpdateUserBaseInfo", r =>
            {
                var caller = Reply.Caller(r);
                if (caller == null) return Reply.Unauthorized();
                var user = r.Store.FindUserById(r.Q("userId"));
                if (user == null || user != caller) return Reply.Fail("10", "user not found");
                if (!string.IsNullOrEmpty(r.Q("nickName"))) user.NickName = r.Q("nickName");
                if (!string.IsNullOrEmpty(r.Q("email"))) user.Mail = r.Q("email");
                if (!string.IsNullOrEmpty(r.Q("language"))) user.Language = r.Q("language");
                if (r.Q("phone") != null) user.Extra["telephone"] = r.Q("phone");
                if (r.Q("phone02") != null) user.Cellphone = r.Q("phone02");
                if (r.Q("jobCompetency") != null) user.Extra["jobCompetencyId"] = r.Q("jobCompetency");
                if (r.Q("jobCompetencyOfInterest") != null) user.Extra["jobCompetencyOfInterestId"] = r.Q("jobCompetencyOfInterest");
                return Reply.Ok();
            });

            // GetUserRoles: query userId, accessToken; the user's role names.
            server.Get("/userservice/api/getUserRoles", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var user = r.Store.FindUserById(r.Q("userId"));
                return BackendResponse.Json(new JArray(user == null ? new string[0] : user.Roles.ToArray()));
            });

            // SaveJobCompetency: query userId, jobCompetency, accessToken (a PUT).
            server.Put("/userservice/api/jobcompetency", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var user = r.Store.FindUserById(r.Q("userId"));
                if (user == null) return Reply.Fail("10", "user not found");
                user.Extra["jobCompetencyId"] = r.Q("jobCompetency");
                user.Extra["jobSelectTime"] = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                return Reply.Ok();
            });

            // GetUserDefaultProductInfo: query userId, language; the ProductInfo of the user's default
            // product (else the customer's first), null when the customer has none.
            server.Get("/userservice/api/DefaultProductInfoByUser", r =>
            {
                var user = r.Store.FindUserById(r.Q("userId"));
                var product = user == null ? null : DefaultProduct(r.Store, user);
                return BackendResponse.Json(product == null ? (JToken)JValue.CreateNull() : ProductInfo(product));
            });

            // SaveDefaultProductInfo: query userId, productCode (empty: the customer's first product).
            server.Post("/userservice/api/RegistryDefaultProduct", r =>
            {
                var user = r.Store.FindUserById(r.Q("userId"));
                if (user == null) return Reply.Fail("10", "user not found");
                var product = r.Store.Table("products").Where(p => RecordTable.Text(p, "serviceCode") == user.ServiceCode
                    && (string.IsNullOrEmpty(r.Q("productCode")) || RecordTable.Text(p, "productCode") == r.Q("productCode"))).FirstOrDefault();
                if (product == null && !string.IsNullOrEmpty(r.Q("productCode"))) return Reply.Fail("5", "product not found");
                user.Extra["defaultProductCode"] = product == null ? null : product["productCode"];
                return Reply.Ok();
            });

            // GetAllServiceCode: query mail; the service codes of the e-service accounts and users with that mail.
            server.Get("/userservice/api/getAllServiceCode", r =>
            {
                var mail = r.Q("mail");
                var codes = r.Store.Table(AuthArea.EServiceAccounts).Where(a => string.Equals(RecordTable.Text(a, "email"), mail, System.StringComparison.OrdinalIgnoreCase)).Select(a => RecordTable.Text(a, "customerId"))
                    .Concat(r.Store.Users.Where(u => string.Equals(u.Mail, mail, System.StringComparison.OrdinalIgnoreCase)).Select(u => u.ServiceCode));
                return BackendResponse.Json(new JArray(codes.Where(c => !string.IsNullOrEmpty(c)).Distinct().ToArray()));
            });

            // GetPurchaseInfos: query serviceCode, token; the contract of each product of the customer.
            server.Get("/userservice/api/contract/purchaseinfo", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var rows = r.Store.Table("products").Where(p => RecordTable.Text(p, "serviceCode") == r.Q("serviceCode")).Select(p => new JObject
                {
                    ["productCode"] = p["productCode"], ["contractExprityDate"] = p["contractExprityDate"], ["isOutOfDate"] = Expired(p), ["isPurchased"] = true
                });
                return Reply.Ok(new JObject { ["contractPurchaseInfos"] = new JArray(rows) });
            });

            // CheckCustomerContactExpired: query serviceCode, productCode; data "Contact" or "Expired"
            // (with the salesman to call), as the product's contract date says.
            server.Get("/userservice/customerContact", r =>
            {
                var product = r.Store.Table("products").Where(p => RecordTable.Text(p, "serviceCode") == r.Q("serviceCode") && RecordTable.Text(p, "productCode") == r.Q("productCode")).FirstOrDefault();
                if (product == null) return Reply.Fail("18", "customer product not found");
                return Expired(product) ? Reply.Ok(new JObject { ["salesmanContact"] = product["salesmanContact"] }, "Expired") : Reply.Ok(null, "Contact");
            });

            // GetProductInfosByPermission: query customerServiceCode, optionally permissionCodes
            // (comma-separated), language; data the JSON list of the customer's products granting one
            // of them (a product without permissionCodes grants every one).
            server.Get("/userservice/api/getProductsByPermission", r =>
            {
                var wanted = (r.Q("permissionCodes") ?? string.Empty).Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
                var rows = r.Store.Table("products").Where(p => RecordTable.Text(p, "serviceCode") == r.Q("customerServiceCode")
                    && (wanted.Length == 0 || RecordTable.Text(p, "permissionCodes") == null || RecordTable.Text(p, "permissionCodes").Split(',').Intersect(wanted).Any()));
                return Reply.Ok(null, new JArray(rows.Select(ProductInfo)).ToString(Newtonsoft.Json.Formatting.None));
            });

            // GetStaffProductInfos: query authUserId, token; the products of the user's customer.
            server.Get("/userservice/v2/api/User/getProductList", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var user = r.Store.FindUserById(r.Q("authUserId"));
                return BackendResponse.Json(new JArray(user == null ? new JObject[0] : r.Store.Table("products").Where(p => RecordTable.Text(p, "serviceCode") == user.ServiceCode).Select(ProductInfo).ToArray()));
            });
        }

        /// <summary>The user's default product (Extra "defaultProductCode"), else the customer's first, or null.</summary>
        private static JObject DefaultProduct(BackendStore store, UserRecord user)
        {
            var products = store.Table("products").Where(p => RecordTable.Text(p, "serviceCode") == user.ServiceCode);
            return products.FirstOrDefault(p => RecordTable.Text(p, "productCode") == RecordTable.Text(user.Extra, "defaultProductCode")) ?? products.FirstOrDefault();
        }

        /// <summary>A product row as the client's ProductInfo (without the table's own fields).</summary>
        private static JObject ProductInfo(JObject product)
        {
            var info = (JObject)product.DeepClone();
            foreach (var field in new[] { "id", "serviceCode", "permissionCodes", "salesmanContact" }) info.Remove(field);
            return info;
        }

        /// <summary>Whether the product's contract date (contractExprityDate) has passed.</summary>
        private static bool Expired(JObject product)
        {
            System.DateTime date;
            return System.DateTime.TryParse(RecordTable.Text(product, "contractExprityDate"), out date) && date.Date < System.DateTime.Today;
        }

        /// <summary>The StaffUserInfo of a staff member (a user with a row in table "staff"), else null.</summary>
        private static JObject StaffInfo(BackendStore store, string userId)
        {
            var user = store.FindUserById(userId);
            var staff = user == null ? null : store.Table("staff").Find(userId, "userId");
            if (staff == null) return null;
            return new JObject
            {
                ["userId"] = user.UserId,
                ["fullName"] = user.NickName,
                ["workNo"] = staff["workNo"],
                ["itCode"] = staff["itCode"],
                ["email"] = user.Mail,
                ["department"] = staff["department"]
            };
        }

        private static bool InGroup(JObject group, string userId)
        {
            return (RecordTable.Text(group, "staffUserIds") ?? string.Empty).Split(',').Contains(userId);
        }

        private static BackendResponse Group(BackendRequest r, string userId, string productCode, string serviceRegion)
        {
            var category = r.Q("serviceGroupCategory");
            var group = r.Store.Table("serviceGroups").Where(g => InGroup(g, userId) && RecordTable.Text(g, "productCode") == productCode
                && (string.IsNullOrEmpty(category) || RecordTable.Text(g, "serviceGroupCategory") == category)
                && (string.IsNullOrEmpty(serviceRegion) || RecordTable.Text(g, "serviceRegion") == null || RecordTable.Text(g, "serviceRegion") == serviceRegion)).FirstOrDefault();
            if (group == null) return BackendResponse.Json(JValue.CreateNull());
            var info = (JObject)group.DeepClone();
            info.Remove("id");
            info.Remove("staffUserIds");
            var own = r.Store.Table("imStaff").Find(userId, "userId");
            if (own != null) info["maxConnection"] = own["takeOverSum"];
            info["groupStaffUserInfos"] = new JArray((RecordTable.Text(group, "staffUserIds") ?? string.Empty).Split(',')
                .Select(id => StaffInfo(r.Store, id)).Where(s => s != null));
            return BackendResponse.Json(info);
        }

        private static bool Contains(string text, string part)
        {
            return text != null && text.IndexOf(part, System.StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}

