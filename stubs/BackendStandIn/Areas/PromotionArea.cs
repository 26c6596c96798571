// Stand-in for the REST backend: coupons and promotion activities (promotion service). A test seeds
// the activities the promotion staff would run (AddActivate, table "promotionActivates"): occasionType
// LOGIN or REGISTER hand out a coupon of the activity's rule to each user once when the client claims
// it after a sign-in or a registration; LOTTERY and CHALLENGE are listed as the customer's draws.
// Coupons are kept in "coupons" (couponNo, userId, the rule's fields), the table CouponIssueArea
// redeems from: a coupon is effective while unused (no issueId) and not past its useEndDate. The
// service answers code "200"; lists are paged from page 1, 10 to a page.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BackendStandIn.Areas
{
    public class PromotionArea : IArea
    {
        private const string Activates = "promotionActivates";
        private const string Coupons = "coupons";
        private const int PageSize = 10;

        /// <summary>
        /// An activity; customerServiceCode null reaches every customer. rule holds the coupon's
        /// fields (couponRuleName, couponType CASH_MINUS|DISCOUNT, productLine, productCode, subject,
        /// substandard, useStartDate, useEndDate as "yyyy-MM-dd HH:mm:ss").
        /// </summary>
        public static JObject AddActivate(BackendStore store, string occasionType, string customerServiceCode = null, JObject rule = null, string useSystem = "ES_CLOUD")
        {
            var activate = store.Table(Activates).Add(new JObject
            {
                ["occasionType"] = occasionType, ["customerServiceCode"] = customerServiceCode, ["useSystem"] = useSystem, ["rule"] = rule ?? new JObject()
            });
            activate["promotionActivateId"] = activate["id"].ToString();
            return activate;
        }

        public void Register(BackendServer server)
        {
            // GetLoginCouponNoList / GetRegisterCouponNoList: query accessToken, useApp; Coupons = the new coupon numbers.
            server.Post("/promotionservice/join/activate/get/coupon/login/{userId}/{customerServiceCode}", r => Claim(r, "LOGIN"));
            server.Post("/promotionservice/join/activate/get/coupon/register/{userId}/{customerServiceCode}", r => Claim(r, "REGISTER"));

            // GetActivateList: query accessToken, useApp; the customer's lottery and challenge activities.
            server.Get("/promotionservice/reward/rule/get/lottery/challenge/{customerServiceCode}/{userId}", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var details = Of(r, new[] { "LOTTERY", "CHALLENGE" }).Select(a => new JObject
                {
                    ["occasionType"] = a["occasionType"], ["promotionActivateId"] = a["promotionActivateId"], ["useSystem"] = a["useSystem"]
                });
                return Reply.Envelope("200", null, new JObject { ["userId"] = r.Route("userId"), ["activateDetails"] = new JArray(details) }, null);
            });

            // GetCouponList: query accessToken, pageNum; isEffective 1 the user's effective coupons, 0 the used or expired ones.
            server.Get("/promotionservice/account/coupon/effective/{userId}/{isEffective}", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var effective = r.Route("isEffective") != "0";
                return List(r, r.Store.Table(Coupons).Where(c => RecordTable.Text(c, "userId") == r.Route("userId") && Effective(c) == effective));
            });

            // GetOtherCouponList: query accessToken, pageNum; the effective coupons of the customer's other users.
            server.Get("/promotionservice/account/coupon/all/effective/{customerServiceCode}/{userId}", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                return List(r, r.Store.Table(Coupons).Where(c => RecordTable.Text(c, "customerServiceCode") == r.Route("customerServiceCode")
                    && RecordTable.Text(c, "userId") != r.Route("userId") && Effective(c)));
            });
        }

        private static BackendResponse Claim(BackendRequest r, string occasionType)
        {
            if (Reply.Caller(r) == null) return Reply.Unauthorized();
            var user = r.Store.FindUserById(r.Route("userId"));
            if (user == null) return Reply.Fail("10", "user not found");
            var coupons = r.Store.Table(Coupons);
            var issued = new List<string>();
            foreach (var activate in Of(r, new[] { occasionType }))
            {
                if (coupons.Where(c => RecordTable.Text(c, "userId") == user.UserId && RecordTable.Text(c, "promotionActivateId") == RecordTable.Text(activate, "promotionActivateId")).Any()) continue;
                var coupon = (JObject)activate["rule"].DeepClone();
                coupon["couponNo"] = "C" + r.Store.NextId();
                coupon["userId"] = user.UserId;
                coupon["userFullName"] = user.NickName;
                coupon["customerServiceCode"] = r.Route("customerServiceCode");
                coupon["promotionActivateId"] = activate["promotionActivateId"];
                coupons.Add(coupon);
                issued.Add((string)coupon["couponNo"]);
            }
            return Reply.Envelope("200", null, new JObject { ["coupons"] = new JArray(issued) }, null);
        }

        /// <summary>The activities of those occasions for the path's customer and the query's useApp.</summary>
        private static List<JObject> Of(BackendRequest r, string[] occasionTypes)
        {
            string customer = r.Route("customerServiceCode"), useApp = r.Q("useApp");
            return r.Store.Table(Activates).Where(a => occasionTypes.Contains((RecordTable.Text(a, "occasionType") ?? string.Empty).ToUpperInvariant())
                && (string.IsNullOrEmpty(RecordTable.Text(a, "customerServiceCode")) || RecordTable.Text(a, "customerServiceCode") == customer)
                && (string.IsNullOrEmpty(useApp) || string.IsNullOrEmpty(RecordTable.Text(a, "useSystem")) || RecordTable.Text(a, "useSystem") == useApp));
        }

        private static bool Effective(JObject coupon)
        {
            var end = RecordTable.Text(coupon, "useEndDate");
            return RecordTable.Text(coupon, "issueId") == null && (end == null || string.CompareOrdinal(end, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")) >= 0);
        }

        private static BackendResponse List(BackendRequest r, List<JObject> coupons)
        {
            int page;
            if (!int.TryParse(r.Q("pageNum"), out page) || page < 1) page = 1;
            return Reply.Envelope("200", null, new JObject
            {
                ["nowPage"] = page,
                ["totalPage"] = (coupons.Count + PageSize - 1) / PageSize,
                ["totalRows"] = coupons.Count,
                ["coupons"] = new JArray(Reply.Page(coupons, page.ToString(), PageSize.ToString(), 1).Select(c => { var row = (JObject)c.DeepClone(); row.Remove("id"); return row; }))
            }, null);
        }
    }
}
