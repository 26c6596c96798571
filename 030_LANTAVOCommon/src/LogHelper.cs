/*
 * Writes plain-text exception and operation logs into a Logs folder relative to the current
 * directory, one file per name, kind and hour, and can delete log folders beside the executable.
 * Writing is off until NeedLogs(true) is called. The static constructor creates the folder and
 * adjusts its access. Every write goes through InnerWrite, which serialises appends on one lock
 * and swallows all errors.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics;

namespace LANTAVO.Common
{
    public class LogHelper
    {
        public delegate void NeedLogsDelegate(bool needLogs);
        
        private static bool _needLogs;
        /// <summary>
        /// Runs once before first use: logging starts disabled, the lock is created, and the Logs
        /// folder is created relative to the working directory.
        /// </summary>
        static LogHelper()
        {
            _needLogs = false;
            writeLock = new object();
            if (!Directory.Exists("Logs"))
            {
                Directory.CreateDirectory("Logs");
            }
            // The outcome message is discarded.
            DirFileAccessHelper.TryChangeDirAccessToUsers("Logs", out string message);
        }
        public static void NeedLogs(bool needLogs)
        {
            _needLogs = needLogs;
        }
        /// <summary>
        /// 異常記錄
        /// </summary>
        /// <param name="fileName">檔名</param>
        /// <param name="content">文件第一行會記錄下傳入的內容</param>
        /// <param name="ex"></param>
        public static void ExceptionLog(string fileName, string content, Exception ex)
        {
            //檔名:Logs\Title_Exception_yyyyMMddHH.log
            string logfile = Path.Combine("Logs", string.Format("{0}_{1}_{2}.log", fileName, "Exception", DateTime.Now.ToString("yyyyMMddHH")));
            StringBuilder builder = new StringBuilder();
            // The caller's content comes first, then a blank line. Each exception in the
            // InnerException chain then adds a Message and StackTrace pair, outermost first.
            builder.AppendLine(content);
            builder.AppendLine();
            while (ex != null)
            {
                builder.AppendLine(string.Format("{0} : {1}", "Message", ex.Message));
                builder.AppendLine(string.Format("{0} : {1}", "StackTrace ", ex.StackTrace));
                ex = ex.InnerException;
            }
            InnerWrite(logfile, builder.ToString());
        }
        /// <summary>
        /// 異常記錄
        /// </summary>
        /// <param name="fileName">檔名</param>
        /// <param name="content">文件第一行會記錄下傳入的內容</param>
        /// <param name="ex"></param>
        public static void ExceptionLog(string fileName, string content, string ex)
        {
            // The text is wrapped in a new, never-thrown Exception whose StackTrace is empty, so
            // only the Message line carries content.
            ExceptionLog(fileName, content, new Exception(ex));
        }

        /// <summary>
        /// 操作記錄
        /// </summary>
        /// <param name="fileName">檔名</param>
        /// <param name="content">文件第一行會記錄下傳入的內容</param>
        public static void OperationLog(string fileName, string content)
        {
                // For fileName "Main" this is Logs\Main_Operation_ followed by a
                // year-month-day-hour stamp, so entries roll to a new file each hour.
                string filePath = Path.Combine("Logs", string.Format("{0}_{1}_{2}.log", fileName, "Operation", DateTime.Now.ToString("yyyyMMddHH")));
                StringBuilder builder = new StringBuilder();
                builder.AppendLine(content);
                builder.AppendLine();
                InnerWrite(filePath, builder.ToString());
        }
        private static readonly object writeLock;
        /// <summary>
        /// 文件寫入，加鎖等待其他執行緒寫入完成
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="content"></param>
        private static void InnerWrite(string fileName, string content)
        {
            try
            {
                // With logging off, the content built by the callers is dropped here, and no file
                // or directory is touched.
                if (_needLogs)
                {
                    StringBuilder message = new StringBuilder();
                    message.AppendLine(string.Format("{0:yyyy-MM-dd HH:mm:ss ffff}:\n{1}", DateTime.Now, content));
                    // The directory check and the append share one lock so concurrent callers do
                    // not interleave text. FilePathIsExist takes the same lock again, which C#
                    // lock allows on the same thread without blocking.
                    lock (writeLock)
                    {
                        FilePathIsExist(fileName);
                        File.AppendAllText(fileName, message.ToString());
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 判斷filePath所在目錄是否存在，不存在則建立該目錄
        /// </summary>
        /// <param name="filePath">檔案路徑</param>
        private static void FilePathIsExist(string filePath)
        {
            FileInfo filepath = new FileInfo(filePath);
            //判斷目錄是否存在
            if (!Directory.Exists(filepath.DirectoryName))
            {
                // Checks again inside the lock so two threads racing to create the same directory
                // create it once.
                lock (writeLock)
                {
                    if (!Directory.Exists(filepath.DirectoryName))
                    {
                        Directory.CreateDirectory(filepath.DirectoryName);
                    }
                }
            }
        }

        /// <summary>
        /// 刪除log、Shared及Backups 下面的Log文件
        /// </summary>
        public static void DeleteAllFiles()
        {

            // Paths resolve from the executable's folder: Logs, Shared\Logs, and Backups in the
            // parent folder. This is unlike the writers, which use the working directory.
            string rootDir = new FileInfo(Process.GetCurrentProcess().MainModule.FileName).DirectoryName;
            if (Directory.Exists(Path.Combine(rootDir,"Logs")))
            {
                DeleteAllLogFile(Path.Combine(rootDir, "Logs"));
            }
            if (Directory.Exists(Path.Combine(rootDir, "Shared","Logs")))
            {
                DeleteAllLogFile(Path.Combine(rootDir, "Shared", "Logs"));
            }
            if (Directory.Exists(Path.Combine(rootDir,"..", "Backups")))
            {
                DeleteAllLogFile(Path.Combine(rootDir, "..", "Backups"));
            }
            
        }
        private static void DeleteAllLogFile(string diPath)
        {
            try
            {
                if (!Directory.Exists(diPath))
                {
                    return;
                }
                // Access is changed before deleting. Each file and subdirectory is deleted in its
                // own try, so one locked item does not stop the rest, and every error is ignored.
                DirFileAccessHelper.TryChangeDirAccessToUsers(diPath, out string msg);
                DirectoryInfo di = new DirectoryInfo(diPath);
                foreach (FileInfo fi in di.EnumerateFiles())
                {
                    try
                    {
                        fi.Delete();
                    }
                    catch
                    {
                    }
                }
                foreach (DirectoryInfo d in di.EnumerateDirectories())
                {
                    try
                    {
                        d.Delete(true);
                    }
                    catch
                    {

                    }
                }
            }
            catch
            {
            }
        }
    }
}
