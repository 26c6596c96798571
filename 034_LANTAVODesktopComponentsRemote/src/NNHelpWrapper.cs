/*
 * Exposes native functions from NNScreen.dll, one from LANTAVODesktopRDH.dll and user32's
 * SetWindowText as static P/Invoke methods. It also holds numeric type codes and the delegate
 * signature for received data. Callers register a pDataRec through NNSSetCallBack. Status text is
 * read either through a returned native pointer or into a caller-supplied buffer.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace LANTAVO.Desktop.Components.Remote
{
    public class NNHelpWrapper
    {
        /// <summary>
        /// The 5xx codes are ints. The SYSTEM_QUERY and SYSTEM_SETNICK codes are bytes, so they fit
        /// the byte nType argument of NNSSendData without a cast.
        /// </summary>
        public const int RECVLEN_STATUES = -1;
        public const int RECVTYPE_FILE_MORE = 516;
        public const int RECVTYPE_FILE_ERR = 517;
        public const int RECVTYPE_FILE_NO = 518;
        public const int RECVTYPE_FILE_START = 519;
        public const int RECVTYPE_FILE_END = 520;
        public const int RECVTYPE_FILE_PROG = 521;
        public const int RECVTYPE_FILE_PROGALL = 522;
        public const int RECVTYPE_FILE_NOT = 524;
        public const int RECVTYPE_FILE_CHECK = 525;
        public const int SYSTEM_SERVERMSG = 250;
        public const byte SYSTEM_QUERY = 254;
        public const byte SYSTEM_SETNICK = 255;

        [DllImport("NNScreen.dll")]
        public static extern int NNSCreateWindow(IntPtr Int32Parent);

        [DllImport("NNScreen.dll")]
        public static extern void NNSDestory();

        [DllImport("NNScreen.dll")]
        public static extern int NNSLogin(string strIP, string strSerial);

        [DllImport("LANTAVODesktopRDH.dll")]
        public static extern void SCPrdhLogin();

        [DllImport("NNScreen.dll")]
        public static extern int NNSConnect(string strUser, int bUserServer);

        [DllImport("NNScreen.dll")]
        public static extern int NNSConnectName(string strUser, int bUserServer);

        [DllImport("NNScreen.dll")]
        public static extern void NNSStopChat();

        public static string NNSGetStatus(int nType)
        {
            // The returned native memory is read as ANSI text up to its first null character and
            // is never freed here, so the native side keeps ownership. A zero pointer gives null.
            return Marshal.PtrToStringAnsi(NNSGetStatusPtr(nType));
        }

        [DllImport("NNScreen.dll", EntryPoint = "NNSGetStatus")]
        private static extern IntPtr NNSGetStatusPtr(int nType);

        /// <summary>
        /// The caller must size the StringBuilder's capacity beforehand, since native code writes
        /// into that buffer.
        /// </summary>
        [DllImport("NNScreen.dll")]
        public static extern int NNSGetStatusVB(int nType, StringBuilder pBuf);

        [DllImport("NNScreen.dll")]
        public static extern int NNSSetDevice(int nDevice);

        [DllImport("NNScreen.dll")]
        public static extern int NNSIsFromServer();

        [DllImport("NNScreen.dll")]
        public static extern int NNSInitVideoDevice(IntPtr Int32Show, int nDevice);

        /// <summary>
        /// nLen is passed on separately rather than taken from the string.
        /// </summary>
        [DllImport("NNScreen.dll")]
        public static extern int NNSSendData(string strUser, string strText, int nLen, byte nType);

        [DllImport("NNScreen.dll")]
        public static extern int NNSSendData(string strUser, StringBuilder strText, int nLen, byte nType);

        [DllImport("NNScreen.dll")]
        public static extern int NNSSendDataName(string strUser, string strText, int nLen, byte nType);

        /// <summary>
        /// Native code keeps only the function pointer, so the caller must keep the delegate
        /// referenced for as long as callbacks may arrive.
        /// </summary>
        [DllImport("NNScreen.dll")]
        public static extern void NNSSetCallBack(NNHelpWrapper.pDataRec CallbackFunction, uint handle);

        /// <summary>
        /// With CharSet.Ansi and ExactSpelling false, this binds to SetWindowTextA.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Ansi, SetLastError = false, ExactSpelling = false)]
        public static extern int SetWindowText(int hwnd, string lpString);

        public delegate int pDataRec(uint userData, string strUser, IntPtr pdata, int ilen, int idatatype);
    }
}
