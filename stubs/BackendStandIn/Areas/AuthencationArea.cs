// Stand-in for the REST backend: roles and permissions (authencation service). A test seeds the roles
// a customer's users can have (AddRole, table "customerRoles": roleId, roleName, manager, superUser,
// and the permission tree the role grants, a list of platforms with apps, modules and actions); a
// user's role is UserRecord.Extra "roleId", set by the test or changed by the permission window. The
// customer's users are the users of its service code.
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BackendStandIn.Areas
{
    public class AuthencationArea : IArea
    {
        private const string Prefix = "/authencationservice";
        private const string Roles = "customerRoles";

        /// <summary>A role; platforms is the SinglePlatform list the role grants (platformId, platFromName, apps[...]).</summary>
        public static JObject AddRole(BackendStore store, string roleId, string roleName, bool manager = false, bool superUser = false, JArray platforms = null)
        {
            return store.Table(Roles).Add(new JObject
            {
                ["roleId"] = roleId, ["roleName"] = roleName, ["manager"] = manager, ["superUser"] = superUser, ["platforms"] = platforms ?? new JArray()
            });
        }

        public void Register(BackendServer server)
        {
            // GetCustomerUserInfoByUserId: query accessToken; the user with its role, as a one-row list.
            server.Get(Prefix + "/es/user/customer/id/{userId}", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var user = r.Store.FindUserById(r.Route("userId"));
                return BackendResponse.Json(new JArray(user == null ? new JObject[0] : new[] { UserInfo(r.Store, user) }));
            });

            // GetCustomerAllUserInfo: query accessToken; the users of the service code with their roles.
            server.Get(Prefix + "/es/user/customer/service/code/{serviceCode}", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                return BackendResponse.Json(new JArray(r.Store.Users.Where(u => u.ServiceCode == r.Route("serviceCode")).Select(u => UserInfo(r.Store, u))));
            });

            // GetCustomerAllRoleInfo (no token is sent): the roles.
            server.Get(Prefix + "/info/role/customer", r =>
                BackendResponse.Json(new JArray(r.Store.Table(Roles).All().Select(x => new JObject { ["roleId"] = x["roleId"], ["roleName"] = x["roleName"] }))));

            // SetUserRole: query accessToken; the number of users changed.
            server.Patch(Prefix + "/permission/auth/change/{userId}/{roleId}", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var user = r.Store.FindUserById(r.Route("userId"));
                if (user == null || r.Store.Table(Roles).Find(r.Route("roleId"), "roleId") == null) return BackendResponse.Json(0);
                user.Extra["roleId"] = r.Route("roleId");
                return BackendResponse.Json(1);
            });

            // GetUserAuthencationByUserId: query accessToken; the permission tree of the user's role.
            server.Get(Prefix + "/permission/user/own/app/{userId}", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var user = r.Store.FindUserById(r.Route("userId"));
                var role = user == null ? null : r.Store.Table(Roles).Find(RecordTable.Text(user.Extra, "roleId") ?? string.Empty, "roleId");
                return BackendResponse.Json(role == null ? new JArray() : role["platforms"]);
            });

            // CheckIamAuthorize: whether the user exists (the shell ignores the answer).
            server.Get(Prefix + "/iam/check/exist/{userId}", r => BackendResponse.Json(r.Store.FindUserById(r.Route("userId")) != null));
        }

        private static JObject UserInfo(BackendStore store, UserRecord user)
        {
            var role = store.Table(Roles).Find(RecordTable.Text(user.Extra, "roleId") ?? string.Empty, "roleId");
            return new JObject
            {
                ["userId"] = user.UserId,
                ["roleId"] = role == null ? null : role["roleId"],
                ["roleName"] = role == null ? null : role["roleName"],
                ["manager"] = role != null && RecordTable.Text(role, "manager") == "true",
                ["superUser"] = role != null && RecordTable.Text(role, "superUser") == "true"
            };
        }
    }
}
