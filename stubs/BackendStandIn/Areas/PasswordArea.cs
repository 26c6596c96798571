// Stand-in for the REST backend: the password change of a signed-in user (user service). The old
// password is checked when IsCheckOriPwd is "1"; a wrong one is refused with code "2", the code the
// announcements program's ChangePassword window reports as a wrong old password. A signed-out user
// (the shell's forgotten-password pages) sends a verify code instead of a token: a code UserVerifyArea
// sent to that user, which the user has verified.
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BackendStandIn.Areas
{
    public class PasswordArea : IArea
    {
        public void Register(BackendServer server)
        {
            // UpdateUserPassword: JSON body userId, email, oriPwd and newPwd (AES), IsCheckOriPwd, serviceRegion, accessToken.
            server.Post("/userservice/api/UpdateUserPassword/new", r =>
            {
                var caller = r.Store.UserByToken(r.Value("accessToken"));
                var user = r.Store.FindUserById(r.Value("userId"));
                // Signed out (forgotten password), the verify code sent to the user stands in for the token.
                if (caller == null && (r.Value("IsCheckOriPwd") != "0" || user == null || !r.Store.Table(UserVerifyArea.Codes).Where(c =>
                    RecordTable.Text(c, "userId") == user.UserId && RecordTable.Text(c, "code") == r.Value("verifyCode") && RecordTable.Text(c, "verified") == "true").Any()))
                    return Reply.Unauthorized();
                if (user == null || (caller != null && user != caller)) return Reply.Fail("10", "user not found");
                if (r.Value("IsCheckOriPwd") == "1" && !Reply.PasswordMatches(user, r.Value("oriPwd")))
                    return Reply.Fail("2", "original password error");
                var newPwd = Reply.TryDecrypt(r.Value("newPwd"));
                if (string.IsNullOrEmpty(newPwd)) return Reply.Fail("1", "new password missing");
                user.Password = newPwd;
                return Reply.Ok();
            });
        }
    }
}
