/*
 * Wraps advapi32 service control manager calls through P/Invoke. ChangeStartMode opens the local
 * manager with only Connect rights, then opens the named service with query and change-config
 * rights, then calls ChangeServiceConfigW. It passes SERVICE_NO_CHANGE for the service type and
 * error control, so only the start type and, when given, the binary path change. Handles are
 * released in nested finally blocks, in reverse order of opening, on every return path. The enums
 * give the Win32 numeric values for start types, error control and manager access rights.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;

namespace LANTAVO.Desktop.Remote
{
    #region Enumerations

    /// <summary>
    /// Values 0 to 4 follow the Win32 start-type codes, where 0 is the boot start used by drivers.
    /// </summary>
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
    /// Composite members are ORs of the single-bit rights: ReadAccess is 0x0004 | 0x0010 = 0x0014,
    /// and AllAccess is 0xF0000 | 0x3F = 0xF003F.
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
        AllAccess = (StandardRightsRequired | Connect | CreateService |
        EnumerateService | Lock | QueryLockStatus | ModifyBootConfig),
        ReadAccess = (EnumerateService |
        QueryLockStatus),
        WriteAccess = (CreateService |
        ModifyBootConfig),
        ExecuteAccess = (Connect | Lock)
    }

    #endregion

    /// <summary>
    /// Service control manager calls of the VNC engine: whether this process may open the manager
    /// (to install, start or stop the winvnc service) and changing a service's start mode and
    /// binary path.
    /// </summary>
    public static class ServiceInstaller
    {
        /// <summary>
        /// ChangeServiceConfig keeps a numeric setting passed as 0xFFFFFFFF, and keeps string
        /// settings passed as null.
        /// </summary>
        private const uint SERVICE_NO_CHANGE = 0xFFFFFFFF;
        private const int SERVICE_QUERY_CONFIG = 0x0001;
        private const int SERVICE_CHANGE_CONFIG = 0x0002;

        /// <summary>
        /// ExactSpelling with the W entry points binds straight to the Unicode exports, and
        /// SetLastError lets Marshal.GetLastWin32Error report the call's own error code.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "OpenSCManagerW", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr OpenSCManager(string machineName, string databaseName, ScmAccessRights dwDesiredAccess);

        [DllImport("advapi32.dll", EntryPoint = "OpenServiceW", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr OpenService(IntPtr hSCManager, string lpServiceName, int dwDesiredAccess);

        [DllImport("advapi32.dll", EntryPoint = "ChangeServiceConfigW", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool ChangeServiceConfig(IntPtr hService, uint dwServiceType, uint dwStartType, uint dwErrorControl,
            string lpBinaryPathName, string lpLoadOrderGroup, IntPtr lpdwTagId, string lpDependencies, string lpServiceStartName,
            string lpPassword, string lpDisplayName);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool CloseServiceHandle(IntPtr hSCObject);

        /// <summary>
        /// Opens the local service control manager with the given rights. A refusal gives
        /// IntPtr.Zero, or an exception when throwOnFail is set.
        /// </summary>
        public static IntPtr OpenSCManager(ScmAccessRights rights, bool throwOnFail)
        {
            // Null machine and database names select the active service database of the local
            // machine.
            IntPtr scm = OpenSCManager(null, null, rights);
            if (scm == IntPtr.Zero && throwOnFail)
            {
                // The error code is read at once, before another native call can overwrite it.
                throw new Win32Exception(Marshal.GetLastWin32Error(), "Could not connect to service control manager.");
            }
            return scm;
        }

        /// <summary>
        /// Sets the start mode of an installed service and, when binaryPath is given, its command
        /// line. message tells why it failed.
        /// </summary>
        public static bool ChangeStartMode(string serviceName, ServiceStartMode mode, string binaryPath, out string message)
        {
            message = null;
            // Rights on the service itself are requested later by OpenService, so the manager
            // handle needs only Connect.
            IntPtr scm = OpenSCManager(ScmAccessRights.Connect, false);
            if (scm == IntPtr.Zero)
            {
                message = "Open service control manager error: " + new Win32Exception(Marshal.GetLastWin32Error()).Message;
                return false;
            }
            try
            {
                IntPtr service = OpenService(scm, serviceName, SERVICE_QUERY_CONFIG | SERVICE_CHANGE_CONFIG);
                if (service == IntPtr.Zero)
                {
                    message = "Open service " + serviceName + " error: " + new Win32Exception(Marshal.GetLastWin32Error()).Message;
                    return false;
                }
                try
                {
                    // The cast works because ServiceStartMode uses the Win32 codes, e.g. Automatic
                    // 2, Manual 3, Disabled 4; a null binaryPath leaves the current command line
                    // unchanged.
                    if (!ChangeServiceConfig(service, SERVICE_NO_CHANGE, (uint)mode, SERVICE_NO_CHANGE, binaryPath, null, IntPtr.Zero, null, null, null, null))
                    {
                        message = "Change service " + serviceName + " config error: " + new Win32Exception(Marshal.GetLastWin32Error()).Message;
                        return false;
                    }
                    return true;
                }
                finally
                {
                    // The service handle is closed before the manager handle in the outer finally,
                    // including when ChangeServiceConfig fails.
                    CloseServiceHandle(service);
                }
            }
            finally
            {
                CloseServiceHandle(scm);
            }
        }
    }
}
