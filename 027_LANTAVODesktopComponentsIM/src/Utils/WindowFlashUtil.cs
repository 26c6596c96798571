/*
 * Wraps the Win32 FlashWindowEx call to start and stop flashing a window's taskbar button. Both go
 * through one helper that fills in the FLASHWINFO structure.
 */
using System;
using System.Runtime.InteropServices;

namespace LANTAVO.Desktop.Components.IM.Utils
{
    /// <summary>
    /// Flashes a window's taskbar button until the window is activated.
    /// </summary>
    public static class WindowFlashUtil
    {
        /// <summary>
        /// Sequential layout, so the fields reach FlashWindowEx in the order of the native
        /// structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct FLASHWINFO
        {
            public uint cbSize;
            public IntPtr hwnd;
            public uint dwFlags;
            public uint uCount;
            public uint dwTimeout;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool FlashWindowEx(ref FLASHWINFO pwfi);

        /// <summary>
        /// Set by the window when it is activated.
        /// </summary>
        public static bool IsActived { get; set; }

        public static bool FlashTaskBar(IntPtr hwnd)
        {
            return Flash(hwnd, falshType.FLASHW_TRAY | falshType.FLASHW_TIMERNOFG);
        }

        public static bool StopFlash(IntPtr hwnd)
        {
            return Flash(hwnd, falshType.FLASHW_STOP);
        }

        private static bool Flash(IntPtr hwnd, falshType type)
        {
            FLASHWINFO info = new FLASHWINFO();
            // The API requires cbSize to hold the structure's size in bytes.
            info.cbSize = (uint)Marshal.SizeOf(info);
            info.hwnd = hwnd;
            info.dwFlags = (uint)type;
            // The largest possible count; a timeout of 0 means the system's default cursor blink
            // rate.
            info.uCount = uint.MaxValue;
            info.dwTimeout = 0;
            return FlashWindowEx(ref info);
        }
    }
}
