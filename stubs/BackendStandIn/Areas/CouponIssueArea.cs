// Stand-in for the REST backend: redeeming a coupon into an issue (issue service). A test gives a
// user a coupon in the table "coupons" (couponNo, userId); the coupon issue sent with it is kept in
// "issues" as IssueArea keeps an issue (so it is listed and read back), and the coupon is used up:
// it records the issue id. An unknown coupon, another user's, or one already used is refused.
using Newtonsoft.Json.Linq;

namespace BackendStandIn.Areas
{
    public class CouponIssueArea : IArea
    {
        public void Register(BackendServer server)
        {
            // SubmitCouponIssue: query way, userId, token; JSON body the client's Issue with
            // couponNo and couponRuleName. Data = issue id.
            server.Post("/issueservice/api/couponissues", r =>
            {
                var caller = Reply.Caller(r);
                if (caller == null) return Reply.Unauthorized();
                var issue = r.Json as JObject;
                if (issue == null) return Reply.Fail("-400", "issue body missing");
                var coupon = r.Store.Table("coupons").Find(RecordTable.Text(issue, "couponNo") ?? string.Empty, "couponNo");
                if (coupon == null || RecordTable.Text(coupon, "userId") != caller.UserId) return Reply.Fail("-300", "coupon not found");
                if (RecordTable.Text(coupon, "issueId") != null) return Reply.Fail("-1", "coupon already used");
                var id = IssueSubmitArea.Keep(r, caller, issue);
                coupon["issueId"] = id;
                return Reply.Ok(null, id.ToString());
            });
        }
    }
}
