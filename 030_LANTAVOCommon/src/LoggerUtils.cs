/*
 * Forwards messages to log4net loggers looked up by title, one method per level. Error expands an
 * exception chain into message and stack-trace lines before logging. ExceptionLog builds the same
 * text and an hour-stamped file name under a Logs folder, then hands both to InnerWrite.
 */
using System;
using System.Text;
using System.IO;
using System.Diagnostics;
using log4net;

namespace LANTAVO.Common
{
    public class LoggerUtils
    {
        #region 文件內容

        public static void Error(string title, string content, Exception ex)
        {
            // The content comes first, then a blank line, then a Message and StackTrace pair for
            // each exception in the InnerException chain, outermost first.
            StringBuilder builder = new StringBuilder();
            builder.AppendLine(content);
            builder.AppendLine();
            while (ex != null)
            {
                builder.AppendLine(string.Format("{0} : {1}", "Message", ex.Message));
                builder.AppendLine(string.Format("{0} : {1}", "StackTrace ", ex.StackTrace));
                ex = ex.InnerException;
            }

            // The title is the log4net logger name. The same title gives the same logger, and
            // configuration routes output by that name.
            ILog logger = LogManager.GetLogger(title);
            // The StringBuilder itself is passed, and log4net renders it through ToString when the
            // event is written.
            logger.Error(builder);
        }

        public static void Info(string title, string content)
        {
            ILog logger = LogManager.GetLogger(title);
            logger.Info(content);
        }

        public static void Warn(string title, string content)
        {
            ILog logger = LogManager.GetLogger(title);
            logger.Warn(content);
        }

        public static void Debug(string title, string content)
        {
          ILog logger = LogManager.GetLogger(title);
            logger.Debug(content);
        }

        public static void Fatal(string title, string content)
        {
            ILog logger = LogManager.GetLogger(title);
            logger.Fatal(content);
        }


        #endregion



        public static void ExceptionLog(string title, string content, Exception ex)
        {
            {
                #region 判斷目錄是否存在

                // Logs is resolved against the current working directory.
                if (!Directory.Exists("Logs"))
                {
                    Directory.CreateDirectory("Logs");
                }

                #endregion 判斷目錄是否存在

                //檔名:Logs\Title_Exception_yyyyMMddHH.log
                string fileName = Path.Combine("Logs", string.Format("{0}_{1}_{2}.log", title, "Exception", DateTime.Now.ToString("yyyyMMddHH")));
                StringBuilder builder = new StringBuilder();
                builder.AppendLine(content);
                builder.AppendLine();
                while (ex != null)
                {
                    builder.AppendLine(string.Format("{0} : {1}", "Message", ex.Message));
                    builder.AppendLine(string.Format("{0} : {1}", "StackTrace ", ex.StackTrace));
                    ex = ex.InnerException;
                }
                InnerWrite(fileName, builder.ToString());
            }
        }

        private static void InnerWrite(string fileName, string content)
        {
        }

        /// <summary>
        /// 判斷filePath所在目錄是否存在，不存在則建立該目錄
        /// </summary>
        /// <param name="filePath">檔案路徑</param>
        private static void FilePathExist(string filePath)
        {
            // Checks outside the lock for the common case where the directory exists, then again
            // inside it, so racing threads create the directory only once.
            FileInfo fileInfo = new FileInfo(filePath);
            //判斷目錄是否存在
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
        /// Static readonly and set by its initializer, so it exists before any method can take the
        /// lock.
        /// </summary>
        private static readonly object writeLock = new object();
    }
}
