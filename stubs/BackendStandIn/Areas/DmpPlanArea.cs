// Stand-in for the REST backend: the marketing plans the push channel announces (DMP service,
// /aiogateway/dmp). The plans are reference data a test seeds as the marketing staff would (table
// "dmpPlans": the DmpPlan fields, its id the plan's id; an optional eid limits a plan to one
// customer); the client reads a plan by its id.
using Newtonsoft.Json.Linq;

namespace BackendStandIn.Areas
{
    public class DmpPlanArea : IArea
    {
        public void Register(BackendServer server)
        {
            // GetDmpPlanInfo: headers sid, eid, token; data the plan.
            server.Get("/aiogateway/dmp/api/plan/info/{planId}", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var plan = r.Store.Table("dmpPlans").Find(r.Route("planId"));
                if (plan == null || (RecordTable.Text(plan, "eid") != null && RecordTable.Text(plan, "eid") != r.Header("eid"))) return Reply.Fail("-300", "plan not found");
                return Reply.Ok(new JObject { ["data"] = plan });
            });
        }
    }
}
