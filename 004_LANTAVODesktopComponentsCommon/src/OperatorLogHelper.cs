/*
 * Records an operator action: AddOperationLog builds an OperateLog and passes it to a lazily
 * created record service. Any exception is written to the exception log instead of reaching the
 * caller.
 */
using System;
using System.Text;
using LANTAVO.Desktop.Core.Services.Record;
using LANTAVO.Common;

namespace LANTAVO.Desktop.Components.Common
{
    internal static class OperatorLogHelper
    {
        private static IRecordService _recordSrv;

        /// <summary>
        /// Creates the service on first use and reuses that instance for later calls.
        /// </summary>
        private static IRecordService RecordSrv
        {
            get
            {
                if (_recordSrv== null)
                {
                    _recordSrv= new RecordService();
                }
                return _recordSrv;
            }
        }

        public static void AddOperationLog(string userId, string content, string type)
        {
            try
            {
                // The id is a 32-digit hex GUID without hyphens, and the time is the local clock
                // formatted by the current culture.
                OperateLog log = new OperateLog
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
            catch (System.Exception ex)
            {
                // The failure message repeats all three inputs, so the entry that was not recorded
                // can still be identified.
                StringBuilder builder = new StringBuilder("add operation content:");
                builder.Append(content);
                builder.Append(" UserId:");
                builder.Append(userId);
                builder.Append(" Type:");
                builder.Append(type);
                LogHelper.ExceptionLog("OperatorLogHelper", builder.ToString(), ex);
            }
        }
    }
}
