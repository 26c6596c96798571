/*
 * Internal event data describing a raised exception: an EnumExceptionOperation value, plus the
 * message and stack trace as plain strings.
 */
using System;

namespace LANTAVO.Desktop.Core.Events
{
    internal class ExceptionRaiseEventArgs : EventArgs
    {
        public EnumExceptionOperation Operation
        {
            get;
            set;
        }

        public string Message
        {
            get;
            set;
        }

        public string StackTrace
        {
            get;
            set;
        }
    }
}
