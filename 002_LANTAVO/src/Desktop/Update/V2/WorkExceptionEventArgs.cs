/*
 * Error data: the worker fills Message, and the window's handler sets Operation to Abort.
 */
using System;

namespace LANTAVO.Desktop.Update.V2
{
    class WorkExceptionEventArgs :EventArgs
    {
        public EnumExceptionOperation Operation { get; set; }
        public string Message { get; set; }
        public string StackTrace { get; set; }
    }
}
