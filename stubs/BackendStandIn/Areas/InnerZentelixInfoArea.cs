// Stand-in for the REST backend: the vendor's own staff data the client asks the user service for
// (InnerZentelixInfoService): the inner IP addresses remote assistance treats as the vendor's
// network (table "innerIps": sid, serviceRegion, ip) and its inner service codes (table
// "innerServiceCodes": sid, serviceRegion, serviceCode), reference data a test seeds; a row
// without sid or region serves every one. The answers use the BaseResponse envelope (status 200).
// The directory (AD) check of a staff mail and password is against the staff accounts a test seeds
// (table "adAccounts": mail, password): "0" when they match, "30" otherwise.
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BackendStandIn.Areas
{
    public class InnerZentelixInfoArea : IArea
    {
        public void Register(BackendServer server)
        {
            // GetInnerZentelixIP / GetInnerZentelixServiceCode: header token, query serviceRegion.
            server.Get("/userservice/{sid}/zentelix/innerips", r => Rows(r, "innerIps"));
            server.Get("/userservice/{sid}/zentelix/servicecodes", r => Rows(r, "innerServiceCodes"));

            // AdCheck: query mail; JSON body password_encrypt (AES).
            server.Post("/userservice/ad/check", r =>
            {
                var account = r.Store.Table("adAccounts").Find(r.Q("mail") ?? string.Empty, "mail");
                if (account == null || !Reply.PasswordMatches(new UserRecord { Password = RecordTable.Text(account, "password") }, r.Value("password_encrypt")))
                    return Reply.Fail("30", "AD account or password error");
                return Reply.Ok();
            });
        }

        private static BackendResponse Rows(BackendRequest r, string table)
        {
            if (Reply.Caller(r) == null) return BackendResponse.Json(new JObject { ["status"] = 401, ["statusDescription"] = "token invalid" });
            string sid = r.Route("sid"), region = r.Q("serviceRegion");
            var rows = r.Store.Table(table).Where(x => (RecordTable.Text(x, "sid") == null || RecordTable.Text(x, "sid") == sid)
                && (string.IsNullOrEmpty(region) || RecordTable.Text(x, "serviceRegion") == null || RecordTable.Text(x, "serviceRegion") == region));
            return BackendResponse.Json(new JObject { ["status"] = 200, ["statusDescription"] = "OK", ["response"] = new JArray(rows.Select(x => x.DeepClone())) });
        }
    }
}
