/*
 * Models monthly warning statistics. A ResponseBase wrapper carries a list of WarningSummary rows,
 * and each row names a customer and a server and counts warnings per severity level in public
 * fields, not properties.
 */
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.Operation.Model {
    public class OperationGetServerMonthlySummary : ResponseBase {
        public List<WarningSummary> WarningSummaryList { get; set; }
    }

    public class WarningSummary {
        public string CustomerCode;
        public string CustomerName;
        public string SummaryTitle;
        public string ServerName;
        public string ServerRole;
        public int Fatal;
        public int Error;
        public int Warning;
        public int Info;
        public int Debug;
        public int None;
        public int Remark;
        public int Average;
    }
}
