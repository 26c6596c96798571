/*
 * Exception type deriving from ArgumentNullException; the one-argument constructor passes its text
 * on as the parameter name.
 */
using System;

namespace LANTAVO.Desktop.Document
{
    public class DriveException: ArgumentNullException
    {
        public DriveException()
        {
        }

        public DriveException(string paramName) : base(paramName)
        {
        }
    }
}
