/*
 * Choices for handling a worker exception; the window's handler sets Abort.
 */
namespace LANTAVO.Desktop.Update.V2
{
    enum EnumExceptionOperation
    {
        Omit,
        Retry,
        Abort,
    }
}
