/*
 * Declares the user32 calls and the WM_COPYDATA message number used to find a window by its title,
 * send it a string in a CopyDataStruc, and then restore it and bring it to the front. Every alias
 * of the message reuses the one constant, so all of them share its value.
 */
using System;
using System.Runtime.InteropServices;

namespace LANTAVO.Common.NativeMethods
{
    /// <summary>
    /// P/Invoke wrappers over user32 used by every program to find a running instance and hand it
    /// its command line with WM_COPYDATA.
    /// </summary>
    public class User32
    {
        public const int WM_COPYDATA = 0x004A;

        public static class WindowMessage
        {
            public const int WM_COPYDATA = User32.WM_COPYDATA;
        }

        public enum WindowsMessages : uint
        {
            WM_COPYDATA = User32.WM_COPYDATA
        }

        public enum UserMessages
        {
            WM_COPYDATA = User32.WM_COPYDATA
        }

        /// <summary>
        /// Sequential layout keeps the fields in the order the receiver of WM_COPYDATA reads them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct CopyDataStruc
        {
            public IntPtr dwData;
            public int cbData;
            /// <summary>
            /// LPStr marshals lpData as a null-terminated ANSI string, so cbData must count bytes
            /// in the ANSI code page, including the terminator.
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpData;
        }

        /// <summary>
        /// Passing null for the class name matches a window of any class.
        /// </summary>
        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("User32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int msg, int wParam, ref CopyDataStruc lParam);

        /// <summary>
        /// This overload takes the message number as uint.
        /// </summary>
        [DllImport("User32.dll")]
        public static extern int SendMessage(IntPtr hWnd, uint msg, int wParam, ref CopyDataStruc lParam);

        [DllImport("User32.dll")]
        public static extern bool PostMessage(IntPtr hWnd, int msg, int wParam, int lParam);

        [DllImport("User32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("User32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
    }

    /// <summary>
    /// Window messages as the message centre names them.
    /// </summary>
    public enum WM
    {
        COPYDATA = User32.WM_COPYDATA
    }
}
