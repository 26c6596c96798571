using System;
using System.IO;
using System.Windows.Interop;
using System.Windows;
using IWshRuntimeLibrary;

namespace LANTAVO.Desktop.Update.V2.Utils
{
    /// <summary>
    /// Shortcut helpers built on the Windows Script Host COM library, so the IWshRuntimeLibrary
    /// interop has to be present at run time.
    /// </summary>
    internal class SystemUtils
    {
        /// <summary>
        /// Creates the shortcut.
        /// Applicable OS: Win7 or later.
        /// </summary>
        /// <param name="directory">The directory.</param>
        /// <param name="shortcutName">Name of the shortcut.</param>
        /// <param name="targetPath">The target path.</param>
        /// <param name="arguments">The arguments.</param>
        /// <param name="description">The description.</param>
        /// <param name="iconLocation">The icon location.</param>
        public static void CreateShortcut(string directory, string shortcutName, string targetPath, string arguments = null, string description = null, string iconLocation = null)
        {
            // CreateDirectory also creates any missing parent folders, so Save always has a folder
            // to write into.
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            // ".lnk" is appended here, so pass the name without an extension: "Client" becomes
            // "Client.lnk".
            var shortcutFilePath = Path.Combine(directory, string.Format("{0}.lnk", shortcutName));
            // An existing shortcut with the same name is kept as it is, even if its target or
            // arguments differ. Delete it first to replace it.
            if (System.IO.File.Exists(shortcutFilePath))
            {
                return;
            }

            var wsh = new WshShell();
            IWshShortcut shortcut = (IWshShortcut)wsh.CreateShortcut(shortcutFilePath);
            shortcut.TargetPath = targetPath;
            shortcut.WorkingDirectory = Path.GetDirectoryName(targetPath);
            // In Windows Script Host, 1 is the normal window style.
            shortcut.WindowStyle = 1;
            shortcut.Arguments = arguments;
            shortcut.Description = description;
            // A blank icon location falls back to the target's own icon.
            shortcut.IconLocation = string.IsNullOrWhiteSpace(iconLocation) ? targetPath : iconLocation;
            shortcut.Save();
        }

        /// <summary>
        /// Creates the shortcut on desktop.
        /// Applicable OS: Win7 or later.
        /// </summary>
        /// <param name="shortcutName">Name of the shortcut.</param>
        /// <param name="targetPath">The target path.</param>
        /// <param name="arguments">The arguments.</param>
        /// <param name="description">The description.</param>
        /// <param name="iconLocation">The icon location.</param>
        public static void CreateShortcutOnDesktop(string shortcutName, string targetPath, string arguments = null, string description = null, string iconLocation = null)
        {
            CreateShortcut(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), shortcutName, targetPath, arguments, description, iconLocation);
        }
    }
}
