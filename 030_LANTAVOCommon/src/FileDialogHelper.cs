/*
 * Shows an open-file dialog and splits the chosen files by extension against a fixed deny list.
 * The list covers executables, scripts, macro-enabled office files and web pages. The result holds
 * the kept files, the rejected files and a comma-separated list of the distinct rejected
 * extensions, or only Cancelled when the dialog was not confirmed. IsSafeExtension applies the
 * same lowercase lookup to a single path.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace LANTAVO.Common
{
    public class FileDialogResult
    {
        public bool Cancelled { get; set; }
        public string[] ValidFiles { get; set; } = new string[0];
        public string[] BlockedFiles { get; set; } = new string[0];
        public string BlockedExtensionsString { get; set; } = string.Empty;
    }

    public static class FileDialogHelper
    {
        /// <summary>
        /// Entries are lowercase with a leading dot, matching what Path.GetExtension returns after
        /// ToLower. A file without an extension yields "" and is never blocked.
        /// </summary>
        private static readonly string[] BlockedExtensions =
        {
        ".js", ".jar", ".bat", ".cpl", ".scr", ".com", ".pif", ".vbs", ".exe", ".cmd", ".reg", ".lnk", ".hta", ".asp", ".aspx", ".jsp",
        ".msi", ".wsf", ".ps1", ".sh", ".bin", ".docm", ".xlsm", ".pptm", ".php", ".php3", ".php4", ".php5", ".phtml",
        ".jse", ".cgi", ".chm", ".cfm", ".html", ".htm"
        };

        public static FileDialogResult OpenSafeFiles(OpenFileDialog dialog)
        {
            // The dialog is disposed when this method returns, so the caller cannot show it again
            // afterwards.
            using (dialog)
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return new FileDialogResult { Cancelled = true };
                }
                var all = dialog.FileNames;
                // Two passes with opposite predicates partition the selection. For example, a.exe,
                // b.txt and c.EXE give blocked [a.exe, c.EXE], valid [b.txt] and the extension
                // string ".exe".
                var blockedFiles = all
                    .Where(f => BlockedExtensions.Contains(Path.GetExtension(f).ToLower()))
                    .ToArray();

                var validFiles = all
                    .Where(f => !BlockedExtensions.Contains(Path.GetExtension(f).ToLower()))
                    .ToArray();

                var blockedExtensionsString = string.Join(", ", blockedFiles
                    .Select(f => Path.GetExtension(f).ToLower())
                    .Distinct());

                return new FileDialogResult
                {
                    ValidFiles = validFiles,
                    BlockedFiles = blockedFiles,
                    BlockedExtensionsString = blockedExtensionsString,
                    Cancelled = false
                };
            }
        }

        /// <summary>
        /// 确认文件是否安全
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static bool IsSafeExtension(string filePath)
        {
            var extension = Path.GetExtension(filePath).ToLower();

            return !BlockedExtensions.Contains(extension);
        }
    }
}
