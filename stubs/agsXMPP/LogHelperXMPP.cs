// Stand-in for the agsXMPP library's log helper: writes operation and exception entries to the trace listeners.
using System;
using System.Diagnostics;

namespace agsXMPP
{
    /// <summary>
    /// Writes timestamped Operation or Exception trace entries; a null exception gives empty
    /// detail.
    /// </summary>
    public static class LogHelperXMPP
    {
        public static void OperationLog(string head, string content)
        {
            Trace.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss ffff} [{1}] {2}", DateTime.Now, head, content), "Operation");
        }

        public static void ExceptionLog(string head, string content, Exception ex)
        {
            ExceptionLog(head, content, ex == null ? string.Empty : ex.ToString());
        }

        public static void ExceptionLog(string head, string content, string detail)
        {
            Trace.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss ffff} [{1}] {2}{3}{4}", DateTime.Now, head, content, Environment.NewLine, detail), "Exception");
        }
    }
}
