/*
 * Wraps Windows Terminal Services calls to find this process's session id, compare it with the
 * active console session, and read a session's user, domain and client names. Each query fills a
 * native buffer that is freed with WTSFreeMemory once its value is copied into managed memory. On
 * failure the methods fall back to fixed values: true for the locality check, -1 for the session
 * id and "SYSTEM" for the name lookups.
 */
using System;
using System.Runtime.InteropServices;


namespace LANTAVO.Common.NativeMethods
{
    public class WTSApi32
    {
        /// <summary>
        /// Passed as sessionId, it asks about the session the calling process runs in.
        /// </summary>
        public const int WTS_CURRENT_SESSION = -1;

        [DllImport("Wtsapi32.dll")]
        internal static extern bool WTSQuerySessionInformation(IntPtr hServer, int sessionId, WTS_INFO_CLASS wtsInfoClass, out IntPtr ppBuffer, out uint pBytesReturned);

        [DllImport("Kernel32.dll")]
        internal static extern int WTSGetActiveConsoleSessionId();

        [DllImport("wtsapi32.dll", ExactSpelling = true, SetLastError = false)]
        internal static extern void WTSFreeMemory(IntPtr memory);
        /// <summary>
        /// 是否在本機執行
        /// </summary>
        /// <returns></returns>
        public static bool GetIsRunningLocally()
        {
            var ptr = IntPtr.Zero;
            uint bytesReturned;
            int sessionId;

            try
            {
                WTSQuerySessionInformation(IntPtr.Zero, WTS_CURRENT_SESSION, WTS_INFO_CLASS.WTSSessionId, out ptr, out bytesReturned);
                // Copies the four-byte session id out of the native buffer before the finally
                // block frees it.
                sessionId = Marshal.ReadInt32(ptr);
            }
            catch
            {
                // If we couldn't check, assume we're running locally
                return true;
            }
            finally
            {
                // Runs on success and on failure, so the buffer is released even when the read
                // throws.
                WTSFreeMemory(ptr);
                ptr = IntPtr.Zero;
            }
            // Equal ids mean this process runs in the session attached to the physical console.
            return WTSGetActiveConsoleSessionId() == sessionId;
        }

        public static int GetSessionId()
        {
            var ptr = IntPtr.Zero;
            uint bytesReturned;
            int sessionId;

            try
            {
                WTSQuerySessionInformation(IntPtr.Zero, WTS_CURRENT_SESSION, WTS_INFO_CLASS.WTSSessionId, out ptr, out bytesReturned);
                sessionId = Marshal.ReadInt32(ptr);
            }
            catch
            {
                // Signals failure; it equals WTS_CURRENT_SESSION, so handing it back to a query
                // asks about the current session.
                return -1;
            }
            finally
            {
                WTSFreeMemory(ptr);
                ptr = IntPtr.Zero;
            }
            return sessionId;
        }

        /// <summary>
        /// 取得遠端連線
        /// </summary>
        /// <param name="sessionId"></param>
        /// <returns></returns>
        public static string GetUsernameBySessionId(int sessionId)
        {
            IntPtr ppBuffer;
            uint bytesReturned;
            string str = "SYSTEM";

            // A count above 1 requires more than a lone terminating byte, so a session with no
            // user name keeps "SYSTEM".
            if (WTSQuerySessionInformation(IntPtr.Zero, sessionId, WTS_INFO_CLASS.WTSUserName, out ppBuffer, out bytesReturned) && bytesReturned > 1)
            {
                str = Marshal.PtrToStringAnsi(ppBuffer);
                WTSFreeMemory(ppBuffer);

                if (WTSQuerySessionInformation(IntPtr.Zero, sessionId, WTS_INFO_CLASS.WTSDomainName, out ppBuffer, out bytesReturned) && bytesReturned > 1)
                {
                    // A found domain is prefixed, e.g. domain D and user U give D\U; without one
                    // the bare user name is returned.
                    str = Marshal.PtrToStringAnsi(ppBuffer) + "\\" + str;
                    WTSFreeMemory(ppBuffer);
                }
            }

            return str;
        }

        public static string GetClientNameBySessionId(int sessionId)
        {
            IntPtr ppBuffer;
            uint bytesReturned;
            string str = "SYSTEM";

            if (WTSQuerySessionInformation(IntPtr.Zero, sessionId, WTS_INFO_CLASS.WTSUserName, out ppBuffer, out bytesReturned) && bytesReturned > 1)
            {
                str = Marshal.PtrToStringAnsi(ppBuffer);
                WTSFreeMemory(ppBuffer);

                if (WTSQuerySessionInformation(IntPtr.Zero, sessionId, WTS_INFO_CLASS.WTSClientName, out ppBuffer, out bytesReturned) && bytesReturned > 1)
                {
                    // Mirrors the user lookup but prefixes the client machine name, e.g. client C
                    // and user U give C\U.
                    str = Marshal.PtrToStringAnsi(ppBuffer) + @"\" + str;
                    WTSFreeMemory(ppBuffer);
                }
            }

            return str;
        }
        /// <summary>
        /// 遠端連線屬性
        /// </summary>
        public enum WTS_INFO_CLASS
        {
            /// <summary>
            /// Members map to native info class numbers by position from 0, so their order must not
            /// change; WTSSessionId is 4, WTSUserName 5.
            /// </summary>
            WTSInitialProgram,
            WTSApplicationName,
            WTSWorkingDirectory,
            WTSOEMId,
            WTSSessionId,
            WTSUserName,
            WTSWinStationName,
            WTSDomainName,
            WTSConnectState,
            WTSClientBuildNumber,
            WTSClientName,
            WTSClientDirectory,
            WTSClientProductId,
            WTSClientHardwareId,
            WTSClientAddress,
            WTSClientDisplay,
            WTSClientProtocolType,
            WTSIdleTime,
            WTSLogonTime,
            WTSIncomingBytes,
            WTSOutgoingBytes,
            WTSIncomingFrames,
            WTSOutgoingFrames,
            WTSClientInfo,
            WTSSessionInfo,
            WTSSessionInfoEx,
            WTSConfigInfo,
            WTSValidationInfo,
            WTSSessionAddressV4,
            WTSIsRemoteSession
        }
    }
}
