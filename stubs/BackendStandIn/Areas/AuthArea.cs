// Stand-in for the REST backend: sign-in (user service) and the marketplace sign-on token (auth
// service). It issues its own tokens to the users a test seeds or the registration routes create,
// and accepts no licence.
// - ES Cloud users: a known user with the right password gets a new token; so does a saved-login
//   sign-in with an empty password when the access token it sends is one issued to that user. A
//   wrong password or an unknown user gets the backend's error code (ResponseCode
//   USERNAMEPASSWORD_ERROR 23, User_Not_Found 10).
// - e-service accounts: the accounts of the e-service system a test seeds (AddEServiceAccount, table
//   "eserviceAccounts"); EServiceAuthorize checks the account's password (code "1" unknown account,
//   "2" wrong password) and answers its profile; AutoAuthorize signs in the user the account is bound
//   to (by registration or binding, UserBindArea), User_Not_Found (10) while it is bound to none; its
//   /new/encrypt form checks the password too, or the saved token as above (23 when neither holds).
// - WeChat: the openIds bound to users (table "wechatUsers", UserBindArea); the QR sign-in polls
//   Authorize/Result with its token seed until a test plays the phone (ScanWechat, table
//   "wechatScans"); a user without a service code is sent to bind one (User_Not_Bind 17). A saved
//   token that is not the openId's user's is refused as EXPIRED (4).
// - logout revokes the token; login/check answers 32 with the user's mail when the user's last
//   recorded login (the shell's userLoginRecord, table "loginLogoutRecords") is over 90 days old.
// - marketplace sign-on (/authservice/account/token/{userId}, the home page's mall link): a new token
//   of that user (MarketSSOTokenResult's token). The call sends only the user id, no token, so an
//   unknown user id is all it refuses (User_Not_Found 10, no token).
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BackendStandIn.Areas
{
    public class AuthArea : IArea
    {
        public const string EServiceAccounts = "eserviceAccounts";
        public const string WechatUsers = "wechatUsers";
        private const string WechatScans = "wechatScans";

        /// <summary>An account of the e-service system; customerId is its service code.</summary>
        public static JObject AddEServiceAccount(BackendStore store, string eserviceUserName, string password, string customerId, string name = null, string email = null, string phone = null, string language = null)
        {
            return store.Table(EServiceAccounts).Add(new JObject
            {
                ["eserviceUserName"] = eserviceUserName, ["password"] = password, ["customerId"] = customerId,
                ["name"] = name ?? eserviceUserName, ["email"] = email, ["phone"] = phone, ["language"] = language
            });
        }

        /// <summary>
        /// The phone's side of the WeChat QR sign-in: the WeChat user (openid, nickname, headimgurl,
        /// ...) scanned the code of that token seed, and confirmed the sign-in or not yet.
        /// </summary>
        public static JObject ScanWechat(BackendStore store, string tokenSeed, JObject wechatUserInfo, bool confirmed)
        {
            var scan = store.Table(WechatScans).Find(tokenSeed, "tokenSeed") ?? store.Table(WechatScans).Add(new JObject { ["tokenSeed"] = tokenSeed });
            scan["wechatUserInfo"] = wechatUserInfo;
            scan["confirmed"] = confirmed;
            return scan;
        }

        public void Register(BackendServer server)
        {
            // AuthorizeLock: query accessToken, tryLock, serviceCode; JSON body esCloudUserName and
            // esCloudPassword (AES over the MD5 hash).
            server.Post("/userservice/EsCluodUser/AutoAuthorize/encrypt", r => Authorize(r, r.Value("esCloudUserName"), r.Value("esCloudPassword"), r.Value("serviceCode")));
            // Authorize: the same fields as a form, the password as the MD5 hash.
            server.Post("/userservice/EsCluodUser/AutoAuthorize", r => Authorize(r, r.Value("esCloudUserName"), r.Value("esCloudPassword"), r.Value("serviceCode")));

            // EServiceAuthorize: form eserviceUserName, eservicePassword, oldAccessToken; the /encrypt
            // form takes them as query oldAccessToken and a JSON body with the password AES-encrypted.
            Func<BackendRequest, BackendResponse> eserviceAuthorize = r =>
            {
                var account = r.Store.Table(EServiceAccounts).Find(r.Value("eserviceUserName") ?? string.Empty, "eserviceUserName");
                if (account == null) return Reply.Fail("1", "e-service account not found");
                if (!Reply.PasswordMatches(new UserRecord { Password = RecordTable.Text(account, "password") }, r.Value("eservicePassword"))) return Reply.Fail("2", "e-service password error");
                return Reply.Ok(new JObject
                {
                    ["eServiceLoginResponse"] = new JObject
                    {
                        ["name"] = account["name"], ["email"] = account["email"], ["language"] = account["language"],
                        ["customer_id"] = account["customerId"], ["phone"] = account["phone"]
                    }
                });
            };
            server.Post("/userservice/EServiceUser/EServiceAuthorize", eserviceAuthorize);
            server.Post("/userservice/EServiceUser/EServiceAuthorize/encrypt", eserviceAuthorize);

            // Authorize: form accessToken, eserviceUserName, serviceCode (after EServiceAuthorize; no password).
            server.Post("/userservice/EServiceUser/AutoAuthorize", r => EServiceSignIn(r, null));
            // AuthorizeNewLock: query accessToken, tryLock, ADCheck, serviceCode; JSON body
            // eserviceUserName and eservicePassword (AES over Base64), empty for a saved login.
            server.Post("/userservice/EServiceUser/AutoAuthorize/new/encrypt", r => EServiceSignIn(r, r.Value("eservicePassword")));

            // AutoAuthorize: form accessToken and openId (a saved WeChat login).
            server.Post("/userservice/WechatUser/AutoAuthorize", r =>
            {
                var user = WechatUser(r);
                if (user == null) return Reply.Fail("10", "user not found");
                if (r.Store.UserByToken(Reply.Token(r)) != user) return Reply.Fail("4", "token expired");
                return Authorized(r, user);
            });
            // ManualAuthorize: form openId.
            server.Post("/userservice/WechatUser/ManualAuthorize", r =>
            {
                var user = WechatUser(r);
                return user == null ? Reply.Fail("10", "user not found") : Authorized(r, user);
            });
            // GetAuthorizeResult: query tokenSeed. Data (the WeChat user) stays empty until the code
            // is scanned; once the sign-in is confirmed the bound user gets a token, an unbound
            // openId User_Not_Found (10).
            server.Get("/userservice/WechatUser/Authorize/Result", r =>
            {
                var scan = r.Store.Table(WechatScans).Find(r.Q("tokenSeed") ?? string.Empty, "tokenSeed");
                if (scan == null) return Reply.Ok(new JObject { ["confirmed"] = false });
                var info = (JObject)scan["wechatUserInfo"];
                var data = info.ToString(Newtonsoft.Json.Formatting.None);
                if (RecordTable.Text(scan, "confirmed") != "true") return Reply.Ok(new JObject { ["confirmed"] = false }, data);
                var binding = r.Store.Table(WechatUsers).Find(RecordTable.Text(info, "openid") ?? string.Empty, "openId");
                var user = binding == null ? null : r.Store.FindUserById(RecordTable.Text(binding, "userId"));
                if (user == null) return Reply.Fail("10", "user not found", new JObject { ["confirmed"] = true }, data);
                // A user without a service code is sent to bind one (User_Not_Bind 17, data the user).
                if (string.IsNullOrEmpty(user.ServiceCode))
                    return Reply.Fail("17", "user not bound", new JObject { ["confirmed"] = true }, new JObject { ["userId"] = user.UserId, ["userName"] = user.UserName, ["nickName"] = user.NickName, ["cellphone"] = user.Cellphone, ["mail"] = user.Mail }.ToString(Newtonsoft.Json.Formatting.None));
                var answer = (JObject)BackendRequest.ParseJson(Authorized(r, user).BodyText);
                answer["confirmed"] = true;
                answer["data"] = data;
                return BackendResponse.Json(answer);
            });

            // TryGetSignOnToken: path userId only (the product code is not sent, nor the session's token).
            server.Get("/authservice/account/token/{userId}", r =>
            {
                var user = r.Store.FindUserById(r.Route("userId"));
                return user == null ? Reply.Fail("10", "user not found") : Reply.Ok(new JObject { ["token"] = r.Store.IssueToken(user) });
            });

            // Logout: query token, userId.
            server.Post("/userservice/api/logout", r =>
            {
                var caller = Reply.Caller(r);
                if (caller == null || caller.UserId != r.Q("userId")) return Reply.Fail("14", "logout error");
                r.Store.RevokeToken(Reply.Token(r));
                return Reply.Ok();
            });

            // LongTimeNotLoginCheck: JSON body account.
            server.Post("/userservice/login/check", r =>
            {
                var user = r.Store.FindUser(r.Value("account"));
                if (user == null) return Reply.Fail("10", "user not found");
                DateTime last;
                var login = r.Store.Table("loginLogoutRecords").Where(x => RecordTable.Text(x, "kind") == "login" && RecordTable.Text(x, "userId") == user.UserId).LastOrDefault();
                if (login != null && DateTime.TryParse(RecordTable.Text(login, "time"), out last) && last < DateTime.Now.AddDays(-90))
                    return Reply.Fail("32", "long time not login", null, user.Mail);
                return Reply.Ok();
            });
        }

        private static BackendResponse Authorize(BackendRequest request, string userName, string password, string serviceCode)
        {
            var user = request.Store.FindUser(userName);
            if (user == null) return Reply.Fail("10", "user not found");
            if (!Reply.PasswordMatches(user, password) && request.Store.UserByToken(Reply.Token(request)) != user) return Reply.Fail("23", "user name or password error");
            if (!string.IsNullOrEmpty(serviceCode) && !string.IsNullOrEmpty(user.ServiceCode) && serviceCode != user.ServiceCode)
                return Reply.Fail("21", "service code error");
            return Authorized(request, user);
        }

        /// <summary>Signs in the user an e-service account is bound to; password null: none is sent.</summary>
        private static BackendResponse EServiceSignIn(BackendRequest request, string password)
        {
            var account = request.Store.Table(EServiceAccounts).Find(request.Value("eserviceUserName") ?? string.Empty, "eserviceUserName");
            if (account == null) return Reply.Fail("10", "user not found");
            var user = request.Store.FindUserById(RecordTable.Text(account, "userId"));
            if (password != null && !Reply.PasswordMatches(new UserRecord { Password = RecordTable.Text(account, "password") }, password)
                && (user == null || request.Store.UserByToken(Reply.Token(request)) != user))
                return Reply.Fail("23", "user name or password error");
            if (user == null) return Reply.Fail("10", "user not found");
            var serviceCode = request.Value("serviceCode");
            if (!string.IsNullOrEmpty(serviceCode) && serviceCode != RecordTable.Text(account, "customerId") && serviceCode != user.ServiceCode)
                return Reply.Fail("21", "service code error");
            return Authorized(request, user);
        }

        private static UserRecord WechatUser(BackendRequest request)
        {
            var binding = request.Store.Table(WechatUsers).Find(request.Value("openId") ?? string.Empty, "openId");
            return binding == null ? null : request.Store.FindUserById(RecordTable.Text(binding, "userId"));
        }

        /// <summary>A new token of the user with the fields the clients' AuthorizeResponse reads.</summary>
        private static BackendResponse Authorized(BackendRequest request, UserRecord user)
        {
            var token = request.Store.IssueToken(user);
            return Reply.Ok(new JObject
            {
                ["accessToken"] = token,
                ["userId"] = user.UserId,
                ["userName"] = user.UserName,
                ["customerCode"] = user.CustomerCode,
                ["serviceCode"] = user.ServiceCode,
                ["sid"] = user.Sid,
                ["eid"] = user.Eid
            });
        }
    }
}
