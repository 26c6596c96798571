/*
 * Declares the ProcessUtils class, which holds no members.
 */
namespace LANTAVO.Desktop.Update.V2.Utils
{
    class ProcessUtils
    {
    }
}
