/*
 * Declares the P/Invoke entry points into the native libraries and user32, the callback delegate
 * and the numeric codes NNControl compares with callback arguments. Nothing here holds state;
 * every member is static or const.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace LANTAVO.Desktop.Remote
{
    public class NNHelpWrapper
    {
        [DllImport("NNScreen")]
        public static extern int NNSCreateWindow(IntPtr Int32Parent);
        [DllImport("NNScreen")]
        public static extern void NNSDestory();

        [DllImport("NNScreen")]
        public static extern int NNSLogin(string strIP, string strSerial);

        [System.Runtime.InteropServices.DllImport("user32", SetLastError = true)]
        public static extern int ShowWindow(int hWnd, uint nCmdShow);

        [DllImport("SCPDesktopRDH.dll")]
        public static extern void SCPrdhLogin();

        [DllImport("NNScreen")]
        public static extern int NNSConnect(string strUser, int bUserServer);

        [DllImport("NNScreen")]
        public static extern int NNSConnectName(string strUser, int bUserServer);

        [DllImport("NNScreen")]
        public static extern void NNSStopChat(); //disconnect

        /// <summary>
        /// Copies the string behind the returned pointer into a managed ANSI string; NNControl uses
        /// NNSGetStatusVB instead, where the caller owns the buffer.
        /// </summary>
        public static string NNSGetStatus(int nType)
        {
            return Marshal.PtrToStringAnsi(NNSGetStatusPtr(nType));
        }

        [DllImport("NNScreen", EntryPoint = "NNSGetStatus")]
        private static extern IntPtr NNSGetStatusPtr(int nType);

        /// <summary>
        /// pBuf needs its capacity set before the call since native code writes into it; getStatus
        /// uses 1024.
        /// </summary>
        [DllImport("NNScreen")]
        public static extern int NNSGetStatusVB(int nType, StringBuilder pBuf);

        [DllImport("NNScreen")]
        public static extern int NNSSetDevice(int nDevice);

        [DllImport("NNScreen")]
        public static extern int NNSIsFromServer();

        [DllImport("NNScreen")]
        public static extern int NNSInitVideoDevice(IntPtr Int32Show, int nDevice);

        [DllImport("NNScreen")]
        public static extern int NNSSendData(string strUser, string strText, int nLen, byte nType);

        /// <summary>
        /// This overload lets the native call write text back into strText.
        /// </summary>
        [DllImport("NNScreen")]
        public static extern int NNSSendData(string strUser, StringBuilder strText, int nLen, byte nType);

        [DllImport("NNScreen")]
        public static extern int NNSSendDataName(string strUser, string strText, int nLen, byte nType);

        [DllImport("NNScreen")]
        public static extern void NNSSetCallBack(pDataRec CallbackFunction, uint handle);

        [DllImport("user32")]
        public static extern int SetWindowText(int hwnd, [MarshalAs(UnmanagedType.LPStr)] string lpString);

        /// <summary>
        /// Signature shared by DataCallBack and FileTransCallback; pdata stays a raw pointer that
        /// handlers read through Marshal.
        /// </summary>
        public delegate int pDataRec(uint userData, string strUser, IntPtr pdata, int ilen, int idatatype);

        /// <summary>
        /// Compared with the length argument, not the type: a length of -1 marks a status report.
        /// </summary>
        public const int RECVLEN_STATUES = -1;

        /// <summary>
        /// Compared with the type argument in FileTransCallback.
        /// </summary>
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

        /// <summary>
        /// Typed as byte so it fits the byte nType parameter of NNSSendData; NNControl sends type
        /// 254, this same value, after login.
        /// </summary>
        public const byte SYSTEM_QUERY = 254;
        public const byte SYSTEM_SETNICK = 255;

    }
}
