/*
 * Restores the updater's folder beside the running application's folder. It locates or creates the
 * folder named by UPDATEFOLDERNAME and returns true if the updater executable already sits
 * anywhere beneath it. Otherwise it searches the sibling Downloads folder and then the Installers
 * folder for the updater, and moves the folder that holds it into the update folder. Two recursive
 * searches support this. One walks down through child folders; the other, when outward, climbs
 * through parent folders until it meets a folder named MINIUMFOLDERNAME or runs out of parents.
 */
using System;
using System.IO;

namespace LANTAVO.Common
{
    public class FixApplicationHelper
    {
        private const string MINIUMFOLDERNAME = "ZentelixSCP";
        private const string UPDATEAPPLICATIONNAME = "LANTAVO.Desktop.Update.exe";

        private const string UPDATEFOLDERNAME = "Update";
        private const string DONWLOADSFOLDERNAME = "Downloads";
        private const string INSTALLERSFOLDERNAME = "Installers";


        public static bool TryFixUpdateFolder()
        {
            string appcurrentDir = AppDomain.CurrentDomain.BaseDirectory;
            // BaseDirectory normally ends with a separator, and DirectoryInfo still resolves the
            // parent. For example, C:\Root\App\ gives C:\Root, so the fallback update folder is
            // C:\Root\Update.
            string parentDir = new DirectoryInfo(appcurrentDir).Parent?.FullName;
            if (string.IsNullOrWhiteSpace(parentDir))
            {
                return false;
            }

            string updateFolderFullName;
            // The outward search checks whether the app folder itself is named Update, then its
            // siblings, then climbs upward. From C:\Root\App it finds C:\Root\Update, and only
            // when nothing is found does it create the folder under the parent.
            if (!TryFindCurrentFolder(appcurrentDir, UPDATEFOLDERNAME, out updateFolderFullName))
            {
                updateFolderFullName = Path.Combine(parentDir, UPDATEFOLDERNAME);
                Directory.CreateDirectory(updateFolderFullName);
            }

            string updatefolderFullname;
            // Downward search through every subfolder of the update folder, depth-first.
            if (TryFindCurrentApp(updateFolderFullName, UPDATEAPPLICATIONNAME, out updatefolderFullname, false))
            {
                return true;
            }

            //检查downloads 文件夹是否存在
            var downloads = Path.Combine(parentDir, DONWLOADSFOLDERNAME);
            if (Directory.Exists(downloads))
            {
                if (TryFindCurrentApp(downloads, UPDATEAPPLICATIONNAME, out updatefolderFullname, false))
                {
                    // The folder that directly contains the updater, which may be nested inside
                    // Downloads, is moved so its contents land directly in the update folder.
                    // Downloads is checked before Installers.
                    return FileIOHelper.TryMoveDirectory(updatefolderFullname, updateFolderFullName, true);
                }
            }
            //检查installers 文件夹是否存在
            var installers = Path.Combine(parentDir, INSTALLERSFOLDERNAME);
            if (Directory.Exists(installers))
            {
                if (TryFindCurrentApp(installers, UPDATEAPPLICATIONNAME, out updatefolderFullname, false))
                {
                    return FileIOHelper.TryMoveDirectory(updatefolderFullname, updateFolderFullName, true);
                }
            }
            return false;
        }

        /// <summary>
        /// 从指定目录查询
        /// </summary>
        /// <param name="basicDir"></param>
        /// <param name="applicationName"></param>
        /// <param name="appFolderName"></param>
        /// <param name="isOutward">是否向外部查询</param>
        /// <returns></returns>
        private static bool TryFindCurrentApp(string basicDir, string applicationName, out string appFolderName, bool isOutward = true)
        {
            // The application name is used as a GetFiles search pattern, and the output is the
            // folder containing the match, not the file path. Exceptions from reading a folder are
            // not caught and reach the caller.
            appFolderName = null;

            if (string.IsNullOrWhiteSpace(basicDir) || string.IsNullOrWhiteSpace(applicationName))
            {
                return false;
            }

            var di = new DirectoryInfo(basicDir);
            var fileInfos = di.GetFiles(applicationName);
            foreach (var fileInfo in fileInfos)
            {
                appFolderName = di.FullName;
                return true;
            }

            if (isOutward)
            {
                // The upward climb stops at a folder named MINIUMFOLDERNAME or when there is no
                // parent, and returns false in either case.
                if (di.Name == MINIUMFOLDERNAME || di == di.Root)
                {
                    return false;
                }
                DirectoryInfo parent = di.Parent;
                if (parent == null)
                {
                    return false;
                }
                return TryFindCurrentApp(parent.FullName, applicationName, out appFolderName, isOutward);
            }

            bool result = false;
            var children = di.GetDirectories();
            // Depth-first search: the first subfolder whose subtree contains the application ends
            // the loop.
            foreach (var childrenItem in children)
            {
                result = TryFindCurrentApp(childrenItem.FullName, applicationName, out appFolderName, isOutward);
                if (result) { break; }
            }
            return result;
        }
        /// <summary>
        /// 从指定目录查询
        /// </summary>
        /// <param name="basicDir"></param>
        /// <param name="folderName"></param>
        /// <param name="folderFullName"></param>
        /// <param name="isOutward">isOutward 是否向外部查询</param>
        /// <returns></returns>
        private static bool TryFindCurrentFolder(string basicDir, string folderName, out string folderFullName, bool isOutward = true)
        {
            folderFullName = null;

            if (string.IsNullOrWhiteSpace(basicDir) || string.IsNullOrWhiteSpace(folderName))
            {
                return false;
            }

            var di = new DirectoryInfo(basicDir);

            // Names are compared ordinally and case-sensitively, so a folder named "update" does
            // not match.
            if (di.Name == folderName)
            {
                folderFullName = di.FullName;
                return true;
            }

            if (isOutward)
            {
                if (di.Name == MINIUMFOLDERNAME || di == di.Root)
                {
                    return false;
                }

                DirectoryInfo parent = di.Parent;
                if (parent == null)
                {
                    return false;
                }
                // Siblings of the current folder are checked before climbing to the next level.
                var children = parent.GetDirectories();
                foreach (var childrenItem in children)
                {
                    if (childrenItem.Name == folderName)
                    {
                        folderFullName = childrenItem.FullName;
                        return true;
                    }
                }

                return TryFindCurrentFolder(parent.FullName, folderName, out folderFullName, isOutward);
            }

            // Downward mode is a depth-first search that returns the first folder with the wanted
            // name.
            bool result = false;
            var childDirectories = di.GetDirectories();
            foreach (var childrenItem in childDirectories)
            {
                result = TryFindCurrentFolder(childrenItem.FullName, folderName, out folderFullName, isOutward);
                if (result) { break; }
            }
            return result;

        }
    }
}
