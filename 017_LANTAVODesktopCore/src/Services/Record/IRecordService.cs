/*
 * Contract for sending the five kinds of log record; RecordService implements each method as a
 * POST it does not wait on.
 */
namespace LANTAVO.Desktop.Core.Services.Record
{
    public interface IRecordService
    {
        void RecordStartLog(StartLog startLog);
        void RecordRegisterLog(RegisterLog registerLog);
        void RecordLoginLog(LoginLog loginLog);//退出时修改记录
        void RecordOperateLog(OperateLog operateLog);
        void RecordErrorLog(ErrorLog errorLog);
    }
}
