// Stand-in for the REST backend: the user service v2's record of which user works at which AIOps
// device (/aiogateway/userv2/user/aiops/device/mapping, UserV2Service). The shell saves it after a
// sign-on; it is kept in the table "aiopsDeviceMappings" (serviceCode, eid, deviceId, machineName,
// userId, isNobody, scpLastLoginTime) that AioItmsArea lists, one row per device and user.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BackendStandIn.Areas
{
    public class UserV2Area : IArea
    {
        public void Register(BackendServer server)
        {
            // SaveUserAiopsDeviceMapping: query isChangeNobody (True: only the unattended flag
            // changes); JSON body UserAiopsDeviceMapping (a PUT; no token is sent).
            server.Put("/aiogateway/userv2/user/aiops/device/mapping", r =>
            {
                var sent = r.Json as JObject;
                string deviceId = sent == null ? null : RecordTable.Text(sent, "deviceId"), userId = sent == null ? null : RecordTable.Text(sent, "userId");
                if (string.IsNullOrEmpty(deviceId) || string.IsNullOrEmpty(userId)) return Reply.Fail("-400", "device or user missing");
                var mappings = r.Store.Table("aiopsDeviceMappings");
                var mapping = mappings.Where(m => RecordTable.Text(m, "deviceId") == deviceId && RecordTable.Text(m, "userId") == userId).FirstOrDefault()
                    ?? mappings.Add(new JObject { ["deviceId"] = deviceId, ["userId"] = userId });
                mapping["isNobody"] = sent["isNobody"];
                if (!string.Equals(r.Q("isChangeNobody"), "True", StringComparison.OrdinalIgnoreCase))
                {
                    mapping["serviceCode"] = sent["serviceCode"];
                    mapping["eid"] = sent["eid"];
                    mapping["machineName"] = sent["machineName"];
                    mapping["scpLastLoginTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                }
                return Reply.Ok();
            });
        }
    }
}
