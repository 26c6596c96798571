/*
 * Exception with no message, thrown to signal an unauthorized condition to callers.
 */
using System;

namespace LANTAVO.Desktop.Core.Exceptions
{
    public class UnauthorizedException : Exception
    {
        public UnauthorizedException() : base()
        {
        }
    }
}
