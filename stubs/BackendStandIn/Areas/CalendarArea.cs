// Stand-in for the REST backend: the service calendar (calendar service): whether a product's
// service is at work now. A test seeds the working hours as the service desk would (table
// "workingTimes": productCode, optional serviceRegion, days as comma-separated DayOfWeek numbers
// 0-6, start and end "HH:mm"); a product with no hours set is not at work.
using System;
using System.Linq;

namespace BackendStandIn.Areas
{
    public class CalendarArea : IArea
    {
        public void Register(BackendServer server)
        {
            // CheckWorkTime: query productCode, token, serviceRegion; a bare true or false (a POST).
            server.Post("/calendarservice/isOnLine", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var now = DateTime.Now;
                var day = ((int)now.DayOfWeek).ToString();
                var time = now.ToString("HH:mm");
                var atWork = r.Store.Table("workingTimes").Where(w => RecordTable.Text(w, "productCode") == r.Q("productCode")
                    && (string.IsNullOrEmpty(RecordTable.Text(w, "serviceRegion")) || RecordTable.Text(w, "serviceRegion") == r.Q("serviceRegion"))
                    && (RecordTable.Text(w, "days") ?? string.Empty).Split(',').Contains(day)
                    && string.CompareOrdinal(RecordTable.Text(w, "start") ?? "00:00", time) <= 0 && string.CompareOrdinal(time, RecordTable.Text(w, "end") ?? "24:00") < 0).Any();
                return BackendResponse.Json(atWork);
            });
        }
    }
}
