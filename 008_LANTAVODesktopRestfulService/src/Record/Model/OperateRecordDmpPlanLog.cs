/*
 * Describes an operation-log upload in layers: a log with headers and a body, the header's two
 * host names, a body naming the data model and device, and the content of one operation. The log
 * holds body as a string and the body holds dataContent as a string, so these types are not tied
 * together by type.
 */
using LANTAVO.Desktop.Domain;

namespace LANTAVO.Desktop.RestfulService.Record.Model
{
    public class OperateRecordDmpPlanLog
    {
        public OperateRecordDmpPlanLog()
        {
            // headers is created here, so a new log never has a null headers.
            this.headers = new OperateRecordDmpPlanHeader();
        }

        public OperateRecordDmpPlanHeader headers { get; set; }
        public string body { get; set; }
    }

    public class OperateRecordDmpPlanHeader
    {
        public OperateRecordDmpPlanHeader()
        {
            // Each new header starts with these fixed host names; callers must overwrite them to
            // send elsewhere.
            this.namenode = "namenode.example.com";
            this.datanode = "random_datanode.example.com"; 
        }

        public string namenode { get; set; }
        public string datanode { get; set; }
    }

    public class OperateRecordDmpPlanBody
    {
        public OperateRecordDmpPlanBody()
        {
            // The model code defaults to "AiopsOperateLog" and eid to 0, while collectedTime and
            // dataContent are left null.
            this.uploadDataModelCode = "AiopsOperateLog";
            this.deviceId = "";
            this.eid = 0;
            this.collectConfigId = "";
        }

        public string dataContent { get; set; }
        public string uploadDataModelCode { get; set; }
        public string deviceId { get; set; }
        public long eid { get; set; }
        public string collectedTime { get; set; }
        public string collectConfigId { get; set; }
    }

    public class OperateRecordDmpPlanDataContent
    {
        public OperateRecordDmpPlanDataContent()
        {
            // Most fields start as empty strings or 0, but startTime and userName stay null until
            // set.
            this.operateResult = "";
            this.source_db_id = "";
            this.endTime = "";
            this.userSid = 0;
            this.operateId = 0;
            this.operateType = "";
            this.sid = 0;
            this.operateContent = "";
        }

        public string startTime { get; set; }
        public long userSid { get; set; }
        public string userName { get; set; }
        public long operateId { get; set; }
        public string operateType { get; set; }
        public string endTime { get; set; }
        public string operateContent { get; set; }
        public string operateResult { get; set; }
        public long sid { get; set; }
        public string source_db_id { get; set; }
    }
}
