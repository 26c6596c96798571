/*
 * Declares user32 imports for finding a window and sending or posting messages to it, plus two
 * application-defined message IDs, 0x0401 and 0x0402, just above WM_USER.
 */
using System;
using System.Runtime.InteropServices;

namespace LANTAVO.Desktop.Client.Downloader
{
    class WinUesr32
    {
        public const int WM_USER = 0X0400;
        public const int WM_First = WM_USER + 1;
        public const int WM_Sencond = WM_USER + 2;

        [DllImport("User32.dll ")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("User32.dll")]

        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

        [DllImport("User32.dll")]

        public static extern int PostMessage(IntPtr hWnd, int Msg, int wParam, int lParam);
    }
}
