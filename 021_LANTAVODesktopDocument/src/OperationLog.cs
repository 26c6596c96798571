/*
 * Records a user action through the core record service by building a timestamped entry with a
 * fresh identifier, and routes any exception from that to the exception log instead of to the
 * caller.
 */
using System;

namespace LANTAVO.Desktop.Document
{
    public class OperationLog
    {
        public static void Add(string content, string type, string userId)
        {
            try
            {
                LANTAVO.Desktop.Core.Services.Record.IRecordService recordService = new LANTAVO.Desktop.Core.Services.Record.RecordService();
                // OperateId is a 32-digit hex GUID with no hyphens, and OperateTime is local time
                // in the current culture's format.
                LANTAVO.Desktop.Core.Services.Record.OperateLog operateLog = new LANTAVO.Desktop.Core.Services.Record.OperateLog()
                {
                    UserId = userId,
                    OperateContent = content,
                    OperateId = System.Guid.NewGuid().ToString("N"),
                    OperateTime = System.DateTime.Now.ToString(),
                    OperateType = type,
                    LoginId = null,
                };

                recordService.RecordOperateLog(operateLog);
            }
            catch (System.Exception ex)
            {
                LANTAVO.Common.LogHelper.ExceptionLog("Document", "Write operation log error", ex);
            }
        }
    }
}
