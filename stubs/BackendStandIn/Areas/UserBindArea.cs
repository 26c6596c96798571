// Stand-in for the REST backend: registration and binding of users (user service /userbind,
// /ERPUser|EServiceUser|WechatUser|EsCloudUser/userregiste|userbind). A registration creates the user
// (BackendStore.AddUser, the password as the client sends it decoded) with the profile it is sent
// and binds the account it came from, so the sign-in that follows finds it: the ERP user of the
// installation (ErpAuthArea.Bind), the e-service account (AuthArea's "eserviceAccounts", created when
// the e-service system has none yet) or the WeChat openId (AuthArea's "wechatUsers"). A binding does
// the same for an existing user (TargetBindUserId). A user name, mail or cellphone already in use is
// refused with USERNAME_DUPLICATED (7), MAIL_DUPLICATED (8) or CELLPHONE_DUPLICATED (9); an unknown
// user with User_Not_Found (10); a service code with no products with CustomerService_Not_Found (18).
using System;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace BackendStandIn.Areas
{
    public class UserBindArea : IArea
    {
        public void Register(BackendServer server)
        {
            // CheckUserInfoInput: JSON UserName, Cellphone, Mail.
            server.Post("/userservice/userbind/CheckUserInfoInput", r => Duplicate(r, r.Value("UserName"), r.Value("Mail"), r.Value("Cellphone")) ?? Reply.Ok());

            // RegisterByERPUser: query encrypt=true; form ERPUserRegisterRequest (PasswordNew = AES over Base64).
            server.Post("/userservice/ERPUser/userregiste", r =>
            {
                var user = NewUser(r, Decoded(r.Value("PasswordNew"), true), r.Value("CustomerCode"), out var refused);
                if (user == null) return refused;
                ErpAuthArea.Bind(r.Store, user, LicenseCode(r, r.Value("LicenseCode")), r.Value("ERPUserName"), r.Value("AccountSet"));
                return Reply.Ok(null, user.UserId);
            });

            // RegisterByEsCloudUser: query encrypt=true; JSON EsCloudUserRegisterRequest.
            server.Post("/userservice/EsCloudUser/userbind", r =>
            {
                var user = NewUser(r, Decoded(r.Value("PasswordNew"), true), r.Value("ServiceCode"), out var refused);
                return user == null ? refused : Reply.Ok(null, user.UserId);
            });

            // RegisterByWechatUser: query encrypt=true; form WechatUserRegisterRequest (OpenId, WechatUserInfoData).
            server.Post("/userservice/WechatUser/userregiste", r =>
            {
                var user = NewUser(r, Decoded(r.Value("PasswordNew"), true), r.Value("ServiceCode"), out var refused);
                if (user == null) return refused;
                BindWechat(r, user, r.Value("OpenId"), r.Value("WechatUserInfoData"));
                return Reply.Ok(null, user.UserId);
            });

            // RegisterByEServiceUser: JSON EServiceUserRegisterRequest, the password Base64; the /new
            // form (query isLoginRegister, encrypt=True) has it AES over Base64.
            server.Post("/userservice/EServiceUser/userregiste", r => RegisterEService(r, Decoded(r.Value("Password"), false)));
            server.Post("/userservice/EServiceUser/userregiste/new", r => RegisterEService(r, Decoded(r.Value("Password"), true)));

            // BindERPUser: form ERPUserBindRequest (CustomerCode is the licence code, or the customer
            // code for products whose installation the customer code names).
            server.Post("/userservice/ERPUser/userbind", r =>
            {
                var user = r.Store.FindUserById(r.Value("TargetBindUserId"));
                if (user == null) return Reply.Fail("10", "user not found");
                ErpAuthArea.Bind(r.Store, user, LicenseCode(r, r.Value("CustomerCode")), r.Value("ERPUserName"), r.Value("AccountSet"));
                return Reply.Ok(null, user.UserId);
            });

            // BindEServiceUser: JSON EServiceUserBindRequest.
            server.Post("/userservice/EServiceUser/userbind", r =>
            {
                var user = r.Store.FindUserById(r.Value("TargetBindUserId"));
                if (user == null) return Reply.Fail("10", "user not found");
                BindEService(r, user, null);
                return Reply.Ok(null, user.UserId);
            });

            // BindWechatUser: form WechatUserInfoData (the WeChat user as JSON), TargetBindUserId.
            server.Post("/userservice/WechatUser/userbind", r =>
            {
                var user = r.Store.FindUserById(r.Value("TargetBindUserId"));
                if (user == null) return Reply.Fail("10", "user not found");
                BindWechat(r, user, null, r.Value("WechatUserInfoData"));
                return Reply.Ok(null, user.UserId);
            });

            // RebindUser: form serviceCode, userId; data = the customer code.
            server.Post("/userservice/userbind/RebindUser", r =>
            {
                var user = r.Store.FindUserById(r.Value("userId"));
                if (user == null) return Reply.Fail("10", "user not found");
                var serviceCode = r.Value("serviceCode");
                if (string.IsNullOrEmpty(serviceCode) || r.Store.Table("products").Find(serviceCode, "serviceCode") == null) return Reply.Fail("18", "customer not found");
                user.ServiceCode = user.CustomerCode = serviceCode;
                return Reply.Ok(null, user.CustomerCode);
            });
        }

        /// <summary>The refusal for a user name, mail or cellphone another user has, or null.</summary>
        private static BackendResponse Duplicate(BackendRequest r, string userName, string mail, string cellphone)
        {
            var users = r.Store.Users;
            if (!string.IsNullOrEmpty(userName) && users.Any(u => Same(u.UserName, userName))) return Reply.Fail("7", "user name duplicated");
            if (!string.IsNullOrEmpty(mail) && users.Any(u => Same(u.Mail, mail) || Same(u.UserName, mail))) return Reply.Fail("8", "mail duplicated");
            if (!string.IsNullOrEmpty(cellphone) && users.Any(u => Same(u.Cellphone, cellphone))) return Reply.Fail("9", "cellphone duplicated");
            return null;
        }

        /// <summary>A new user from the request's profile fields, or null with the refusal.</summary>
        private static UserRecord NewUser(BackendRequest r, string password, string serviceCode, out BackendResponse refused)
        {
            string userName = r.Value("UserName"), mail = r.Value("Mail"), cellphone = r.Value("Cellphone");
            refused = string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password) ? Reply.Fail("5", "user name or password missing") : Duplicate(r, userName, mail, cellphone);
            if (refused != null) return null;
            var user = r.Store.AddUser(userName, password, serviceCode);
            user.NickName = r.Value("NickName") ?? userName;
            user.Mail = mail;
            user.Cellphone = cellphone;
            user.Language = r.Value("Language");
            user.ServiceRegion = r.Value("ServiceRegion") ?? user.ServiceRegion;
            foreach (var field in new[] { "Telephone", "ProductCode", "ProductCategory", "ProductVersion", "TimeZone", "JobCompetencyId", "JobCompetencyOfInterestId" })
                user.Extra[char.ToLowerInvariant(field[0]) + field.Substring(1)] = r.Value(field);
            user.Extra["defaultProductCode"] = r.Value("ProductCode");
            if (!string.IsNullOrEmpty(r.Value("JobCompetencyId"))) user.Extra["jobSelectTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            return user;
        }

        private static BackendResponse RegisterEService(BackendRequest r, string password)
        {
            var user = NewUser(r, password, r.Value("ServiceCode"), out var refused);
            if (user == null) return refused;
            BindEService(r, user, password);
            return Reply.Ok(null, user.UserId);
        }

        /// <summary>
        /// Binds the request's e-service account (by account name, or by mail as the completed
        /// registration after an e-service sign-in sends it) to the user, creating it when the
        /// e-service system has none.
        /// </summary>
        private static void BindEService(BackendRequest r, UserRecord user, string password)
        {
            var name = r.Value("EServiceUserName");
            var accounts = r.Store.Table(AuthArea.EServiceAccounts);
            var account = accounts.Find(name ?? string.Empty, "eserviceUserName") ?? accounts.Find(name ?? string.Empty, "email")
                ?? AuthArea.AddEServiceAccount(r.Store, name, password, r.Value("ServiceCode"), r.Value("NickName"), r.Value("Mail"), r.Value("Cellphone") ?? r.Value("Telephone"), r.Value("Language"));
            account["userId"] = user.UserId;
        }

        /// <summary>Binds the WeChat user (openId, or the openid of the WeChat user JSON) to the user.</summary>
        private static void BindWechat(BackendRequest r, UserRecord user, string openId, string wechatUserInfoData)
        {
            var info = string.IsNullOrEmpty(wechatUserInfoData) ? null : BackendRequest.ParseJson(wechatUserInfoData) as JObject;
            openId = openId ?? (info == null ? null : RecordTable.Text(info, "openid"));
            var table = r.Store.Table(AuthArea.WechatUsers);
            var binding = table.Find(openId ?? string.Empty, "openId") ?? table.Add(new JObject { ["openId"] = openId });
            binding["userId"] = user.UserId;
            binding["wechatUserInfoData"] = wechatUserInfoData;
        }

        /// <summary>The licence code of the ERP installation a customer code names, else the code itself.</summary>
        private static string LicenseCode(BackendRequest r, string code)
        {
            var installation = r.Store.Table("erpUsers").Find(code ?? string.Empty, "customerCode");
            return installation == null ? code : RecordTable.Text(installation, "licenseCode");
        }

        /// <summary>A password sent Base64-encoded, AES-encrypted first when aes is set; null when it does not decode.</summary>
        private static string Decoded(string sent, bool aes)
        {
            var base64 = aes ? Reply.TryDecrypt(sent) : sent;
            try { return base64 == null ? null : Encoding.UTF8.GetString(Convert.FromBase64String(base64)); }
            catch (FormatException) { return null; }
        }

        private static bool Same(string a, string b)
        {
            return a != null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }
}
