// Stand-in for the REST backend: ratings (evaluation service). The items of a category are seeded
// by the test (table "evaluationItems": categoryId, itemId, itemName); the grades a user submits
// are kept (table "evaluationGrades") and read back in place of an ungraded one. The star grades
// and comments of an object (a toolbox app, a mall goods item; categoryId and objectId) are kept
// in "evaluationRatings" (one per user, a new one replacing the old) and "evaluationComments", and
// summed up from them. The satisfaction-survey link of an issue is reference data a test seeds in
// "satisfyEvaluations" (crmId, serviceCode, rendnum, mainkey, isEvaluated). The vote activities
// of the home page are reference data a test seeds too (see VoteInfo below).
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BackendStandIn.Areas
{
    public class EvaluationArea : IArea
    {
        public void Register(BackendServer server)
        {
            // GetEvaluationGrade: query userId, token. The user's grade of the object, or an
            // ungraded one (every value 0) listing the category's items.
            server.Get("/evaservice/evaluationitems/{categoryId}/{objectId}", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                string category = r.Route("categoryId"), objectId = r.Route("objectId"), userId = r.Q("userId");
                var grade = Find(r.Store, category, objectId, userId);
                if (grade != null)
                {
                    grade = (JObject)grade.DeepClone();
                    grade.Remove("id");
                }
                else
                {
                    var items = r.Store.Table("evaluationItems").Where(i => RecordTable.Text(i, "categoryId") == category)
                        .Select(i => new JObject
                        {
                            ["evaluation_item_id"] = i["itemId"],
                            ["evaluation_item_name"] = i["itemName"],
                            ["evaluation_grade_value"] = 0
                        });
                    grade = new JObject
                    {
                        ["evaluation_category_id"] = int.Parse(category),
                        ["evaluation_object_id"] = objectId,
                        ["evaluation_grade_user_id"] = userId,
                        ["evaluation_grade_value"] = 0,
                        ["evaluationGradeItems"] = new JArray(items),
                        ["evaluateComments"] = new JArray()
                    };
                }
                return Reply.Ok(new JObject { ["evaluationGrade"] = grade });
            });

            // SubmitEvaluationGradeList: query token; JSON body an array of grades, each replacing
            // the same user's earlier grade of that object.
            server.Post("/evaservice/evaluationgrade/list", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var grades = r.Json as JArray;
                if (grades == null) return Reply.Fail("-1", "a list of grades is expected");
                var table = r.Store.Table("evaluationGrades");
                foreach (var grade in grades.OfType<JObject>())
                {
                    var old = Find(r.Store, RecordTable.Text(grade, "evaluation_category_id"), RecordTable.Text(grade, "evaluation_object_id"), RecordTable.Text(grade, "evaluation_grade_user_id"));
                    if (old != null) table.Remove(old);
                    table.Add((JObject)grade.DeepClone());
                }
                return Reply.Ok();
            });

            // GetEvaluationSummary: accessToken, categoryId, objectId; the grade average and counts.
            server.Get("/evaservice/summarys", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var grades = Ratings(r, null).Select(g => (double)g["grade"]).ToList();
                return BackendResponse.Json(new JObject
                {
                    ["categoryId"] = int.Parse(r.Q("categoryId") ?? "0"),
                    ["objectId"] = r.Q("objectId"),
                    ["gradeAvg"] = grades.Count == 0 ? 0 : Math.Round(grades.Average(), 1),
                    ["gradeTotalCount"] = grades.Count,
                    ["upvoteTotalCount"] = 0,
                    ["commentTotalCount"] = Comments(r).Count
                });
            });

            // GetPrivateStatus: accessToken, userId, categoryId, objectId; the user's own grade.
            server.Get("/evaservice/privatestatus", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var own = Ratings(r, r.Q("userId")).FirstOrDefault();
                return BackendResponse.Json(new JObject
                {
                    ["upvoted"] = false,
                    ["graded"] = own != null,
                    ["grade"] = own == null ? 0 : own["grade"],
                    ["haveComment"] = Comments(r).Any(c => RecordTable.Text(c, "commentUserId") == r.Q("userId"))
                });
            });

            // PostGrade: query accessToken, userId, categoryId, objectId, grade.
            server.Post("/evaservice/grades", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                double grade;
                if (!double.TryParse(r.Q("grade"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out grade)) return Reply.Fail("-400", "grade missing");
                foreach (var old in Ratings(r, r.Q("userId"))) r.Store.Table("evaluationRatings").Remove(old);
                r.Store.Table("evaluationRatings").Add(new JObject { ["categoryId"] = r.Q("categoryId"), ["objectId"] = r.Q("objectId"), ["userId"] = r.Q("userId"), ["grade"] = grade });
                return Reply.Ok();
            });

            // PostComment: query accessToken, userId, categoryId, objectId; JSON body commentContent, parentId.
            server.Post("/evaservice/comments", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var body = r.Json as JObject ?? new JObject();
                var comment = r.Store.Table("evaluationComments").Add(new JObject
                {
                    ["categoryId"] = int.Parse(r.Q("categoryId") ?? "0"),
                    ["objectId"] = r.Q("objectId"),
                    ["commentUserId"] = r.Q("userId"),
                    ["commentTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                    ["commentContent"] = RecordTable.Text(body, "commentContent"),
                    ["parentId"] = RecordTable.Text(body, "parentId"),
                    ["isHidden"] = false
                });
                comment["commentId"] = comment["id"];
                return Reply.Ok();
            });
            // GetAllComments: accessToken, userId, categoryId, objectId; each with the commenter's nickname.
            server.Get("/evaservice/comments", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                return BackendResponse.Json(new JArray(Comments(r).Select(c =>
                {
                    var row = (JObject)c.DeepClone();
                    row.Remove("id");
                    var user = r.Store.FindUserById(RecordTable.Text(c, "commentUserId"));
                    row["commentUserNickName"] = user == null ? null : user.NickName;
                    return row;
                })));
            });

            // GetEvaluationLinkInfo: token, crmId, serviceCode, userId; the survey link data.
            server.Get("/evaservice/evaluation/getEvaluationLinkInfo", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var link = r.Store.Table("satisfyEvaluations").Where(e => RecordTable.Text(e, "crmId") == r.Q("crmId") && RecordTable.Text(e, "serviceCode") == r.Q("serviceCode")).FirstOrDefault();
                if (link == null) return Reply.Fail("-300", "no survey for the issue");
                var data = (JObject)link.DeepClone();
                data.Remove("id");
                data["userId"] = r.Q("userId");
                return Reply.Ok(new JObject { ["satisfyEvaluateData"] = data });
            });

            // VoteInfo: query token, serviceRegion, productCode, status ("effective": in effect now);
            // the votes a test seeds (table "votes": the VoteInfo fields, effectiveDate and
            // expirationDate "yyyy-MM-dd HH:mm:ss"; no region or product reaches every one).
            server.Get("/evaservice/api/vote/info", r => Reply.Caller(r) == null ? Reply.Unauthorized() : Reply.Ok(new JObject { ["data"] = new JArray(Votes(r)) }));

            // VoteDetailInfo: the same with voteId and userId; the vote with the user's records
            // (table "voteRecords": vbId, userId and the VoteRecordInfo fields), none when it is not in effect.
            server.Get("/evaservice/api/vote/detail", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var votes = Votes(r).Where(v => RecordTable.Text(v, "id") == r.Q("voteId")).Select(v =>
                {
                    var vote = (JObject)v.DeepClone();
                    vote["voteRecordInfo"] = new JArray(r.Store.Table("voteRecords").Where(x => RecordTable.Text(x, "vbId") == r.Q("voteId") && RecordTable.Text(x, "userId") == r.Q("userId")));
                    return vote;
                });
                return Reply.Ok(new JObject { ["data"] = new JArray(votes) });
            });
        }

        /// <summary>The votes of the request's region and product; status "effective" keeps those in effect now.</summary>
        private static System.Collections.Generic.List<JObject> Votes(BackendRequest r)
        {
            string region = r.Q("serviceRegion"), product = r.Q("productCode"), now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            return r.Store.Table("votes").Where(v => (string.IsNullOrEmpty(RecordTable.Text(v, "serviceRegion")) || RecordTable.Text(v, "serviceRegion") == region)
                && (string.IsNullOrEmpty(RecordTable.Text(v, "productCode")) || RecordTable.Text(v, "productCode") == product)
                && (r.Q("status") != "effective" || (RecordTable.Text(v, "deleteVote") != "true"
                    && string.CompareOrdinal(RecordTable.Text(v, "effectiveDate") ?? now, now) <= 0 && string.CompareOrdinal(RecordTable.Text(v, "expirationDate") ?? now, now) >= 0)));
        }

        /// <summary>The star grades of the request's object (categoryId, objectId), of one user when userId is given.</summary>
        private static System.Collections.Generic.List<JObject> Ratings(BackendRequest r, string userId)
        {
            return r.Store.Table("evaluationRatings").Where(g => RecordTable.Text(g, "categoryId") == r.Q("categoryId") && RecordTable.Text(g, "objectId") == r.Q("objectId")
                && (userId == null || RecordTable.Text(g, "userId") == userId));
        }

        private static System.Collections.Generic.List<JObject> Comments(BackendRequest r)
        {
            return r.Store.Table("evaluationComments").Where(c => RecordTable.Text(c, "categoryId") == r.Q("categoryId") && RecordTable.Text(c, "objectId") == r.Q("objectId"));
        }

        private static JObject Find(BackendStore store, string category, string objectId, string userId)
        {
            return store.Table("evaluationGrades").Where(g => RecordTable.Text(g, "evaluation_category_id") == category
                && RecordTable.Text(g, "evaluation_object_id") == objectId
                && string.Equals(RecordTable.Text(g, "evaluation_grade_user_id") ?? string.Empty, userId ?? string.Empty, StringComparison.Ordinal)).FirstOrDefault();
        }
    }
}
