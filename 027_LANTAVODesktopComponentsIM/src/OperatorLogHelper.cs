/*
 * Builds an operation-log record from a user id, content and type and hands it to a record service
 * created on first use. Any exception is caught and written to the exception log together with the
 * inputs, so the caller never sees a failure.
 */
using LANTAVO.Desktop.Core.Services.Record;
using LANTAVO.Common;
using System;
using System.Text;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// 操作记录上传
    /// </summary>

    internal static class OperatorLogHelper
    {
        private static IRecordService _recordSrv;
        private static IRecordService RecordSrv
        {
            get
            {
                // The service is created on the first access and the same instance is reused
                // afterwards.
                return _recordSrv ?? (_recordSrv = new RecordService());
            }
        }
        public static void AddOperationLog(string userId, string content, string type)
        {
            try
            {
                var log = new OperateLog
                    {
                        UserId = userId,
                        OperateContent = content,
                        OperateId = Guid.NewGuid().ToString("N"),
                        OperateTime = DateTime.Now.ToString(),
                        OperateType = type,
                        LoginId = null
                    };
                RecordSrv.RecordOperateLog(log);
            }
            catch (Exception ex)
            {
                var error = new StringBuilder("add operation content:");
                error.Append(content) ;
                error.Append(" UserId:") ;
                error.Append(userId) ;
                error.Append(" Type:") ;
                error.Append(type);
                // Records the failure only; it is not rethrown.
                LogHelper.ExceptionLog("OperatorLogHelper", error.ToString(), ex);
            }
        }
    }
}
