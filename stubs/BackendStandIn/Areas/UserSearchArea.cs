// Stand-in for the REST backend: the user search of the staff's user list (user service,
// UserSearchService): the users of a customer (the store's users with that service code), each
// with the note name the caller gave it (table "noteNames", kept by UserArea's UpdateUserNoteName).
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BackendStandIn.Areas
{
    public class UserSearchArea : IArea
    {
        public void Register(BackendServer server)
        {
            // SearchUserByCustomer: query accessToken, userId, servicecode. List<UserSearchInfo>.
            server.Get("/userservice/api/getCompanyRoleUsers", r =>
            {
                var caller = Reply.Caller(r);
                if (caller == null) return Reply.Unauthorized();
                var serviceCode = r.Q("servicecode");
                var notes = r.Store.Table("noteNames").Where(n => RecordTable.Text(n, "ownerUserId") == caller.UserId);
                return BackendResponse.Json(new JArray(r.Store.Users
                    .Where(u => !string.IsNullOrEmpty(serviceCode) && u.ServiceCode == serviceCode)
                    .Select(u =>
                    {
                        var note = notes.LastOrDefault(n => RecordTable.Text(n, "userId") == u.UserId);
                        return new JObject
                        {
                            ["id"] = u.UserId,
                            ["name"] = u.UserName,
                            ["nickName"] = u.NickName,
                            ["noteName"] = note == null ? null : note["noteName"],
                            ["email"] = u.Mail,
                            ["cellPhone"] = u.Cellphone,
                            ["company"] = u.ServiceCode
                        };
                    })));
            });
        }
    }
}
