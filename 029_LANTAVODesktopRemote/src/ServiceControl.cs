using System;
using System.Threading;

namespace LANTAVO.Desktop.Remote
{
    #region Enumerations

    public enum ServiceBootFlag
    {
        Start = 0x00000000,
        SystemStart = 0x00000001,
        AutoStart = 0x00000002,
        DemandStart = 0x00000003,
        Disabled = 0x00000004
    }

    public enum ServiceError
    {
        Ignore = 0x00000000,
        Normal = 0x00000001,
        Severe = 0x00000002,
        Critical = 0x00000003
    }

    /// <summary>
    /// Flags, so rights are combined with bitwise OR.
    /// </summary>
    [FlagsAttribute]
    public enum ScmAccessRights
    {
        Connect = 0x0001,
        CreateService = 0x0002,
        EnumerateService = 0x0004,
        Lock = 0x0008,
        QueryLockStatus = 0x0010,
        ModifyBootConfig = 0x0020,
        StandardRightsRequired = 0xF0000,
        /// <summary>
        /// Standard rights plus all six manager rights: 0xF0000 | 0x3F = 0xF003F.
        /// </summary>
        AllAccess = (StandardRightsRequired | Connect | CreateService |
        EnumerateService | Lock | QueryLockStatus | ModifyBootConfig),
        /// <summary>
        /// Composite masks: Read 0x14, Write 0x22, Execute 0x09.
        /// </summary>
        ReadAccess = (EnumerateService |
        QueryLockStatus),
        WriteAccess = (CreateService |
        ModifyBootConfig),
        ExecuteAccess = (Connect | Lock)
    }

    #endregion
}
