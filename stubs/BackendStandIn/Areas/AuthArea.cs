// Stand-in for the REST backend: sign-in of ES Cloud users (user service). A known user with the
// right password gets a new token; a wrong password or an unknown user gets the backend's error
// code (ResponseCode USERNAMEPASSWORD_ERROR 23, User_Not_Found 10).
using Newtonsoft.Json.Linq;

namespace BackendStandIn.Areas
{
    public class AuthArea : IArea
    {
        public void Register(BackendServer server)
        {
            // AuthorizeLock: query accessToken, tryLock, serviceCode; JSON body esCloudUserName and
            // esCloudPassword (AES over the MD5 hash).
            server.Post("/userservice/EsCluodUser/AutoAuthorize/encrypt", r => Authorize(r, r.Value("esCloudUserName"), r.Value("esCloudPassword"), r.Value("serviceCode")));
            // Authorize: the same fields as a form, the password as the MD5 hash.
            server.Post("/userservice/EsCluodUser/AutoAuthorize", r => Authorize(r, r.Value("esCloudUserName"), r.Value("esCloudPassword"), r.Value("serviceCode")));
        }

        private static BackendResponse Authorize(BackendRequest request, string userName, string password, string serviceCode)
        {
            var user = request.Store.FindUser(userName);
            if (user == null) return Reply.Fail("10", "user not found");
            if (!Reply.PasswordMatches(user, password)) return Reply.Fail("23", "user name or password error");
            if (!string.IsNullOrEmpty(serviceCode) && !string.IsNullOrEmpty(user.ServiceCode) && serviceCode != user.ServiceCode)
                return Reply.Fail("21", "service code error");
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
