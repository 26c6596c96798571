namespace LANTAVO.Desktop.Common.Helpers
{
    /// <summary>
    /// Win32 constants that VNCControlService uses when it reads the image path of a running winvnc.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Longest path the ANSI/Unicode file APIs accept, terminating null included.
        /// </summary>
        internal const int MAX_PATH = 260;
    }
}
