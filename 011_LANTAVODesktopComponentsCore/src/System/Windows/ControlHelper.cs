/*
 * Returns the WPF Window behind the current foreground window handle. It falls back to the
 * application's main window when there is no foreground window or that handle has no HwndSource
 * whose root visual is a Window.
 */
using System;
using System.Windows.Interop;

namespace System.Windows
{
    public static class ControlHelper
    {
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        private static Window GetWindowFromHwnd(IntPtr hwnd)
        {
            HwndSource source = HwndSource.FromHwnd(hwnd);
            return source == null ? null : source.RootVisual as Window;
        }

        public static Window GetTopWindow()
        {
            IntPtr topHwnd = GetForegroundWindow();
            if (topHwnd == IntPtr.Zero)
            {
                return Application.Current.MainWindow;
            }

            Window window = GetWindowFromHwnd(topHwnd);
            return window ?? Application.Current.MainWindow;
        }
    }
}
