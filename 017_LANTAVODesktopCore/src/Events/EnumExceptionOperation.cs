/*
 * Internal choices after an exception: skip it, try again, or stop.
 */
namespace LANTAVO.Desktop.Core.Events
{
    internal enum EnumExceptionOperation
    {
        Omit,
        Retry,
        Abort
    }
}
