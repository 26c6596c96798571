// Stand-in for the REST backend: the customer's training courses and ERP service benefits
// (/aiogateway/userv2/customer/api, TrainingCoursesService), reference data a test seeds: the courses
// the customer's users attended (table "trainingCourseAttends": serviceCode, productCode and the
// TrainingCoursesInfo fields), the benefits of its contract (table "erpBenefits": serviceCode,
// productCode, serviceReportTotal, safeExaminationTotal, healthExaminationTotal) and the benefits
// used (table "erpBenefitUsages": serviceCode, productCode, kind serviceReport, safeExamination or
// healthExamination, reportDate "yyyy-MM-dd"), counted within the report dates asked for.
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BackendStandIn.Areas
{
    public class TrainingCoursesArea : IArea
    {
        private const string Prefix = "/aiogateway/userv2/customer/api";

        public void Register(BackendServer server)
        {
            // GetTrainingCoursesInfoByServcieCodeAndProductCode: header token; query serviceCode, productCode.
            server.Get(Prefix + "/training/course/attends", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var courses = Of(r, "trainingCourseAttends").Select(c => { var row = (JObject)c.DeepClone(); row.Remove("id"); return row; });
                return Reply.Ok(new JObject { ["data"] = new JArray(courses) });
            });

            // GetERPBenefitUsageRecordInfo: header token; query serviceCode, productCode, startReportDate, endReportDate.
            server.Get(Prefix + "/aiops/report", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var benefit = Of(r, "erpBenefits").FirstOrDefault() ?? new JObject();
                string start = r.Q("startReportDate"), end = r.Q("endReportDate");
                var used = Of(r, "erpBenefitUsages").Where(u => (string.IsNullOrEmpty(start) || string.CompareOrdinal(RecordTable.Text(u, "reportDate"), start) >= 0)
                    && (string.IsNullOrEmpty(end) || string.CompareOrdinal(RecordTable.Text(u, "reportDate"), end) <= 0)).ToList();
                var data = new JObject();
                foreach (var kind in new[] { "serviceReport", "safeExamination", "healthExamination" })
                {
                    data[kind + "Count"] = used.Count(u => RecordTable.Text(u, "kind") == kind);
                    data[kind + "Total"] = benefit[kind + "Total"] ?? 0;
                }
                return Reply.Ok(new JObject { ["data"] = data });
            });
        }

        private static System.Collections.Generic.List<JObject> Of(BackendRequest r, string table)
        {
            return r.Store.Table(table).Where(x => RecordTable.Text(x, "serviceCode") == r.Q("serviceCode") && RecordTable.Text(x, "productCode") == r.Q("productCode"));
        }
    }
}
