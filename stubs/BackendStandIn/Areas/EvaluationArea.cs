// Stand-in for the REST backend: ratings (evaluation service). The items of a category are seeded
// by the test (table "evaluationItems": categoryId, itemId, itemName); the grades a user submits
// are kept (table "evaluationGrades") and read back in place of an ungraded one.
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
        }

        private static JObject Find(BackendStore store, string category, string objectId, string userId)
        {
            return store.Table("evaluationGrades").Where(g => RecordTable.Text(g, "evaluation_category_id") == category
                && RecordTable.Text(g, "evaluation_object_id") == objectId
                && string.Equals(RecordTable.Text(g, "evaluation_grade_user_id") ?? string.Empty, userId ?? string.Empty, StringComparison.Ordinal)).FirstOrDefault();
        }
    }
}
