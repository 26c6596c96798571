// Stand-in for the REST backend: the log service (escloudlog). Every record posted to
// /escloudlog/<kind> (operationLogMessage, loginLogMessage, ...) is kept in the table "logs" with
// its kind, and the service answers true.
using Newtonsoft.Json.Linq;

namespace BackendStandIn.Areas
{
    public class LogArea : IArea
    {
        public void Register(BackendServer server)
        {
            server.Post("/escloudlog/{kind}", r =>
            {
                var body = r.Json;
                var row = body as JObject ?? new JObject { ["records"] = body };
                row = (JObject)row.DeepClone();
                row["kind"] = r.Route("kind");
                r.Store.Table("logs").Add(row);
                return BackendResponse.Json(true);
            });
        }
    }
}
