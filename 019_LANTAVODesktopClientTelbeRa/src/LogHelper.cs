/*
 * Writes plain-text logs under a Logs folder relative to the working directory, and sends
 * operation records to a record service. ExceptionLog and OperationLog build a message body,
 * choose a file name stamped to the hour, and pass both to InnerWrite. InnerWrite adds a timestamp
 * header and appends to the file under one static lock, and it swallows any failure.
 * AddOperationLog builds an OperateLog from the current user session and from any login record
 * kept in the WPF application's Properties, then starts the service task; its own errors go to the
 * log4net logger named Shell.
 */
using LANTAVO.Desktop.Core.Services.Record;
using LANTAVO.Desktop.Core.Session;
using System;
using System.IO;
using System.Text;

namespace LANTAVO.Desktop.Client.TelbeRa
{
    public class LogHelper
    {
        /// <summary>
        /// One lock shared by every write in this process, so that appends from different threads
        /// do not interleave in a file.
        /// </summary>
        static readonly object writeLock = new object();

        /// <summary>
        ///     用于记录异常
        /// </summary>
        /// <param name="content"></param>
        /// <param name="ex"></param>
        public static void ExceptionLog(string content, Exception ex)
        {
            if (!Directory.Exists("Logs"))
            {
                Directory.CreateDirectory("Logs");
            }

            // The file name carries the date and hour, so calls made within the same hour append
            // to one file and a new file starts when the hour changes.
            string destinationFile = Path.Combine("Logs",
                string.Format("{0}_{1}_{2}.log", "Mall", "Exception", DateTime.Now.ToString("yyyyMMddHH")));

            StringBuilder log = new StringBuilder();
            log.AppendLine(content);
            log.AppendLine();

            // Walks the InnerException chain from the outermost exception inward and writes a
            // message and stack trace pair for each level; a null ex writes only the content.
            while (ex != null)
            {
                log.AppendLine(string.Format("{0} : {1}", "Message", ex.Message));
                log.AppendLine(string.Format("{0} : {1}", "StackTrace ", ex.StackTrace));

                ex = ex.InnerException;
            }

            InnerWrite(destinationFile, log.ToString());
        }

        /// <summary>
        /// The wrapping Exception is never thrown, so its StackTrace is null and only the Message
        /// line carries text.
        /// </summary>
        public static void ExceptionLog(string content, string ex)
        {
            ExceptionLog(content, new Exception(ex));
        }

        /// <summary>
        ///     用于记录操作
        /// </summary>
        /// <param name="content"></param>
        public static void OperationLog(string content)
        {
            if (!Directory.Exists("Logs"))
            {
                Directory.CreateDirectory("Logs");
            }

            string destinationFile = Path.Combine("Logs",
                string.Format("{0}_{1}_{2}.log", "Mall", "Operation", DateTime.Now.ToString("yyyyMMddHH")));

            StringBuilder operation = new StringBuilder();
            operation.AppendLine(content);
            operation.AppendLine();

            InnerWrite(destinationFile, operation.ToString());
        }

        private static void InnerWrite(string fileName, string content)
        {
            // Any IO failure is swallowed, so logging never throws to the caller and a failed
            // write is silently lost.
            try
            {
                StringBuilder log = new StringBuilder();
                // The ffff specifier gives ten-thousandths of a second; the header and content are
                // separated by a bare \n.
                log.AppendLine(string.Format("{0:yyyy-MM-dd HH:mm:ss ffff}:\n{1}", DateTime.Now, content));

                lock (writeLock)
                {
                    // Creates the folder again inside the lock in case it was removed after the
                    // caller's check.
                    FilePathIsExist(fileName);
                    File.AppendAllText(fileName, log.ToString());
                }
            }
            catch { }
        }

        /// <summary>
        /// Creates the file's folder if it is absent, checking again under the lock; Monitor locks
        /// are re-entrant, so taking writeLock here while InnerWrite already holds it does not
        /// deadlock.
        /// </summary>
        private static void FilePathIsExist(string filePath)
        {
            FileInfo fileInfo = new FileInfo(filePath);
            if (!Directory.Exists(fileInfo.DirectoryName))
            {
                lock (writeLock)
                {
                    if (!Directory.Exists(fileInfo.DirectoryName))
                    {
                        Directory.CreateDirectory(fileInfo.DirectoryName);
                    }
                }
            }
        }

        /// <summary>
        ///     用来添加操作记录
        /// </summary>
        /// <param name="content"></param>
        /// <param name="type"></param>
        public static void AddOperationLog(string content, string type)
        {
            try
            {
                IRecordService recordService = new RecordService();
                LoginLog loginLog = null;
                // When a login record is present, its ExitTime is overwritten on every call, so
                // that object always holds the time of the latest operation.
                if (System.Windows.Application.Current.Properties.Contains("loginLog"))
                {
                    loginLog = System.Windows.Application.Current.Properties["loginLog"] as LoginLog;
                    loginLog.ExitTime = DateTime.Now.ToString();
                }
                OperateLog operateLog = new OperateLog()
                {
                    UserId = UserSession.Current.UserId,
                    OperateContent = content,
                    OperateId = Guid.NewGuid().ToString("N"),
                    OperateTime = DateTime.Now.ToString(),
                    OperateType = type,
                    LoginId = loginLog == null ? null : loginLog.LoginId
                };
                var task = recordService.RecordOperateLog(operateLog);
                // Start runs the task without awaiting it, so this method returns before the
                // record is saved, and exceptions raised inside the task never reach the catch
                // below.
                task.Start();
            }
            catch (Exception ex)
            {
                log4net.ILog logger = log4net.LogManager.GetLogger("Shell");
                logger.Error(ex.Message + ex.StackTrace);
            }
        }
    }
}
