// Stand-in for the REST backend: the AIO IT service (/aiogateway/aioitms) the operation module asks
// with the IAM token (header token). A test seeds the devices of a customer in table "aiopsDevices"
// (serviceCode, deviceId, deviceName, platform, ipAddress, placementPoint, remark, online), their
// warnings in "aiopsWarnings" (deviceId, warningLevel FATAL or ERROR), and which user works at which
// device in "aiopsDeviceMappings" (serviceCode, eid, deviceId, machineName, userId, isNobody,
// scpLastLoginTime). Counts are over the caller's customer's devices.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BackendStandIn.Areas
{
    public class AioItmsArea : IArea
    {
        private const string Prefix = "/aiogateway/aioitms";

        public void Register(BackendServer server)
        {
            // GetDeviceOfflineTotal: data the number of the customer's devices that are not online.
            server.Get(Prefix + "/v2/device/offline/total", r =>
            {
                var caller = Reply.Caller(r);
                if (caller == null) return Reply.Unauthorized();
                var offline = Devices(r.Store, caller.ServiceCode).Count(d => RecordTable.Text(d, "online") != "true");
                return Reply.Ok(new JObject { ["data"] = offline });
            });

            // GetWarning4scp: deviceId (empty for all the customer's devices); data the sums of
            // fatal and error warnings, of the devices warned and of all warnings.
            server.Get(Prefix + "/warning/scp", r =>
            {
                var caller = Reply.Caller(r);
                if (caller == null) return Reply.Unauthorized();
                var deviceId = r.Q("deviceId");
                var devices = Devices(r.Store, caller.ServiceCode).Select(d => RecordTable.Text(d, "deviceId"))
                    .Where(d => string.IsNullOrEmpty(deviceId) || d == deviceId).ToList();
                var warnings = r.Store.Table("aiopsWarnings").Where(w => devices.Contains(RecordTable.Text(w, "deviceId")));
                Func<string, int> level = name => warnings.Count(w => string.Equals(RecordTable.Text(w, "warningLevel"), name, StringComparison.OrdinalIgnoreCase));
                return Reply.Ok(new JObject
                {
                    ["data"] = new JObject
                    {
                        ["fatalSum"] = level("FATAL"),
                        ["errorSum"] = level("ERROR"),
                        ["deviceSum"] = warnings.Select(w => RecordTable.Text(w, "deviceId")).Distinct().Count(),
                        ["total"] = warnings.Count
                    }
                });
            });

            // GetDeviceScpUserMappingList: serviceCode, needPaging (pageNum from 1, pageSize),
            // searchText (in the machine, device, user or account name). Each mapping with its
            // device's and user's details; a PageInfo when paged, else the list.
            server.Get(Prefix + "/v2/device/scp/user/mapping/list", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var serviceCode = r.Q("serviceCode");
                var search = r.Q("searchText") ?? string.Empty;
                var rows = r.Store.Table("aiopsDeviceMappings").Where(m => RecordTable.Text(m, "serviceCode") == serviceCode)
                    .Select(m => Mapping(r.Store, m))
                    .Where(m => search.Length == 0 || new[] { "machineName", "deviceName", "userName", "userAccount" }
                        .Any(f => (RecordTable.Text(m, f) ?? string.Empty).IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0))
                    .ToList();
                if (!string.Equals(r.Q("needPaging"), "true", StringComparison.OrdinalIgnoreCase))
                    return Reply.Ok(new JObject { ["data"] = new JArray(rows) });
                int size;
                int.TryParse(r.Q("pageSize"), out size);
                return Reply.Ok(new JObject
                {
                    ["data"] = new JObject
                    {
                        ["pageNum"] = r.Q("pageNum"),
                        ["pageSize"] = size,
                        ["total"] = rows.Count,
                        ["pages"] = size > 0 ? (rows.Count + size - 1) / size : 1,
                        ["list"] = new JArray(Reply.Page(rows, r.Q("pageNum"), r.Q("pageSize"), 1))
                    }
                });
            });
        }

        private static List<JObject> Devices(BackendStore store, string serviceCode)
        {
            return store.Table("aiopsDevices").Where(d => RecordTable.Text(d, "serviceCode") == serviceCode);
        }

        /// <summary>A mapping row with the device's and the user's details, as UserAiopsDeviceMapping reads it.</summary>
        private static JObject Mapping(BackendStore store, JObject mapping)
        {
            var row = (JObject)mapping.DeepClone();
            var device = store.Table("aiopsDevices").Find(RecordTable.Text(mapping, "deviceId") ?? string.Empty, "deviceId");
            if (device != null)
            {
                foreach (var field in new[] { "deviceName", "platform", "ipAddress", "placementPoint", "remark" }) row[field] = device[field];
            }
            var user = store.FindUserById(RecordTable.Text(mapping, "userId"));
            if (user != null)
            {
                row["userAccount"] = user.UserName;
                row["userName"] = user.NickName;
                row["phone"] = user.Cellphone;
                row["email"] = user.Mail;
            }
            return row;
        }
    }
}
