/*
 * Result of a database settings check: Unknown by default, NotNeeded, Fail or Success.
 */
namespace LANTAVO.Desktop.Components.Core
{
    enum DBSettingCheckStatus
    {
        Unknown = 0,
        NotNeeded = 1,
        Fail = 2,
        Success = 3
    }
}
