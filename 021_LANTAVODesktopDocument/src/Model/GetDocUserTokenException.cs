/*
 * Exception raised by TokenProvider.GetDriveToken when the login call yields no user token for a
 * user.
 */
using System;

namespace LANTAVO.Desktop.Document.Model
{
    internal class GetDocUserTokenException : Exception
    {
        public GetDocUserTokenException()
        {
        }

        public GetDocUserTokenException(string message) : base(message)
        {
        }
    }
}
