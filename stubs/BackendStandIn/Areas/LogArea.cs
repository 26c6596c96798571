// Stand-in for the REST backend: the log service (escloudlog). Every record posted to
// /escloudlog/<kind> (operationLogMessage, loginLogMessage, ...) is kept in the table "logs" with
// its kind, and the service answers true. So does the big-data collector, whose records are kept
// in the table "bigDataLogs".
using System.Linq;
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

            // OperateRecord_BigDataLog / DmpPlanOperateRecord_BigDataLog: the operation records of the
            // big-data collector (OperateRecordURL, its root path); a JSON list of {body}, each kept
            // in "bigDataLogs".
            server.Post("/", r =>
            {
                var records = r.Json as JArray;
                if (records == null) return BackendResponse.Status(400, "a list of records is expected");
                foreach (var record in records.OfType<JObject>()) r.Store.Table("bigDataLogs").Add((JObject)record.DeepClone());
                return BackendResponse.Json(true);
            });
        }
    }
}
