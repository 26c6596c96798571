/*
 * Recursive folder helpers that copy, move, delete and clear out update folders, plus a routine
 * that prunes zip backups. CopyDir and MoveDir create the target tree as needed and overwrite
 * files of the same name. MoveDir copies subfolders through CopyDir and then deletes the whole
 * source. DeleteOrMoveDir tries to delete each file and moves the ones that remain, recursing with
 * the same flag, while DeleteOldBackupFile deletes zip files until only the reserved count is
 * left. A missing source makes CopyDir and MoveDir return silently; elsewhere file-system
 * exceptions propagate unless a method catches and logs them.
 */
using System;
using System.IO;
using LANTAVO.Common;

namespace LANTAVO.Desktop.Update.V2
{
    /// <summary>
    /// 输入输出工具类
    /// </summary>
    class IOUtils
    {
        /// <summary>
        /// 拷贝文件夹
        /// </summary>
        /// <param name="fromDir">来源文件夹</param>
        /// <param name="toDir">目标文件夹</param>
        public static void CopyDir(string fromDir, string toDir)
        {
            // Returning here means a missing source copies nothing and raises no error.
            if (!Directory.Exists(fromDir))
                return;

            if (!Directory.Exists(toDir))
                Directory.CreateDirectory(toDir);

            string[] files = Directory.GetFiles(fromDir);
            foreach (var formFileName in files)
            {
                string fileName = Path.GetFileName(formFileName);
                string toFileName = Path.Combine(toDir, fileName);
                // The true argument overwrites a file of the same name already in the target.
                File.Copy(formFileName, toFileName, true);
            }

            string[] fromDirs = Directory.GetDirectories(fromDir);
            foreach (var formSubDir in fromDirs)
            {
                string subDir = Path.GetFileName(formSubDir);
                string toSubDir = Path.Combine(toDir, subDir);

                // Each subfolder is copied by recursion into a subfolder of the same name, e.g.
                // fromDir\a\b.dll lands in toDir\a\b.dll.
                CopyDir(formSubDir, toSubDir);
            }
        }

        /// <summary>
        /// 移动文件夹
        /// </summary>
        /// <param name="fromDir">来源文件夹</param>
        /// <param name="toDir">目标文件夹</param>
        public static void MoveDir(string fromDir, string toDir)
        {
            if (!Directory.Exists(fromDir))
                return;

            if (!Directory.Exists(toDir))
                Directory.CreateDirectory(toDir);

            string[] files = Directory.GetFiles(fromDir);
            string verFromFile = null;
            string verToFile = null;
            foreach (var formFileName in files)
            {
                string fileName = Path.GetFileName(formFileName);
                string toFileName = Path.Combine(toDir, fileName);
                //配置文件最后拷贝，确保文件全部更新完成
                if (Path.GetFileNameWithoutExtension(fileName) == "VersionManifest")
                {
                    verFromFile = formFileName;
                    verToFile = toFileName;
                }
                else
                {
                    // Copy followed by delete, instead of File.Move, lets an existing target file
                    // be overwritten.
                    File.Copy(formFileName, toFileName, true);
                    File.Delete(formFileName);
                }
            }

            string[] fromDirs = Directory.GetDirectories(fromDir);
            foreach (var formSubDir in fromDirs)
            {
                string subDir = Path.GetFileName(formSubDir);
                string toSubDir = Path.Combine(toDir, subDir);

                // Subfolders are copied, not moved; their source files disappear only with the
                // final recursive delete of fromDir.
                CopyDir(formSubDir, toSubDir);
            }

            if (verFromFile != null)
            {
                // Only the manifest at this top level is held back; a manifest inside a subfolder
                // has already been copied by CopyDir in its normal order.
                File.Copy(verFromFile, verToFile, true);
                File.Delete(verFromFile);
            }
            //通过删除文件夹的方式Copy目录为避免文件占用
            Directory.Delete(fromDir, true);
        }

        /// <summary>
        /// 删除文件夹
        /// </summary>
        /// <param name="dir">文件夹名</param>
        /// <param name="recursive">递归</param>
        public static void DeleteDir(string dir,bool recursive=true)
        {
            // Files at this level are deleted first, then each subfolder by recursion, and finally
            // the folder itself. A missing folder or a read-only file makes a call throw and stops
            // the whole delete.
            DirectoryInfo baseDir = new DirectoryInfo(dir);
            FileInfo[] fileInfos = baseDir.GetFiles();
            foreach (var fileInfo in fileInfos)
            {
                fileInfo.Delete();
            }
            DirectoryInfo[] dirInfos = baseDir.GetDirectories();
            foreach (var dirInfo in dirInfos)
            {
                DeleteDir(dirInfo.FullName, true);
                // The recursion has normally already removed the subfolder, so this check usually
                // finds nothing left.
                if (Directory.Exists(dirInfo.FullName))
                    dirInfo.Delete(true);
            }

            baseDir.Delete(true);
        }

        /// <summary>
        /// 移动文件或文件夹
        /// </summary>
        /// <param name="sourceDir">原文件夹</param>
        /// <param name="destDir">目标文件夹</param>
        /// <param name="removeSourceDir">是否删除原文件夹</param>
        public static void DeleteOrMoveDir(string sourceDir, string destDir, bool removeSourceDir = false)
        {
            // destDir is created even when nothing ends up in it. Each file is deleted with its
            // attributes cleared; a file still present afterwards is moved into destDir under the
            // same name and relative folder. UnauthorizedAccessException and IOException are caught on delete,
            // while move failures are logged and skipped.
            if (!Directory.Exists(destDir))
            {
                Directory.CreateDirectory(destDir);
            }
            DirectoryInfo dir = new DirectoryInfo(sourceDir);
            foreach (var file in dir.GetFiles())
            {
                try
                {
                    // Clearing attributes first lets read-only or hidden files be deleted.
                    file.Attributes = FileAttributes.Normal;
                    file.Delete();
                }
                catch (UnauthorizedAccessException ex)
                {
                    LogHelper.ExceptionLog("IOUtils", "Can't delete file: " + file.FullName, ex);
                }
                catch (IOException ex)
                {
                    LogHelper.ExceptionLog("IOUtils", "Can't delete file: " + file.FullName, ex);
                }
                if (file.Exists)
                {
                    try
                    {
                        //早先是拷贝文件，只是不进行拷贝，move月对磁盘要求比较高。
                        file.MoveTo(Path.Combine(destDir, file.Name));
                    }
                    catch (Exception ex)
                    {
                        LogHelper.ExceptionLog("IOUtils", "Can't move file: " + file.FullName, ex);
                    }

                }
            }
            foreach (var folder in dir.GetDirectories())
            {
                // Subfolders recurse with destDir extended by the folder name, e.g. a locked
                // sourceDir\x\f.dll ends up at destDir\x\f.dll.
                DeleteOrMoveDir(folder.FullName, Path.Combine(destDir, folder.Name), removeSourceDir);
            }
            // When the flag is false, the emptied folder tree stays in place. When it is true,
            // only IOException is caught here, so an UnauthorizedAccessException on the folder
            // delete propagates.
            if (removeSourceDir)
            {
                try
                {
                    dir.Attributes = FileAttributes.Normal;
                    dir.Delete(true);
                }
                catch (System.IO.IOException ex)
                {
                    LogHelper.ExceptionLog("IOUtils", "Can't delete folder: " + dir.FullName, ex);
                }
            }
        }


        /// <summary>
        /// 删除备份数据
        /// </summary>
        /// <param name="dir">备份目录</param>
        /// <param name="ReservedQuantity">保存备份数</param>
        public static void DeleteOldBackupFile(string dir, int ReservedQuantity)
        {
            DirectoryInfo folder = new DirectoryInfo(dir);
            // The pattern matches names ending in zip. The count is taken once up front and
            // lowered only after each successful delete.
            int fileNum = folder.GetFiles("*zip").Length;
            foreach (var file in folder.GetFiles("*zip"))
            {
                try
                {
                    // Example: with 7 zips and ReservedQuantity 5, the first two in GetFiles order
                    // are deleted and the loop stops. A failed delete leaves the count unchanged,
                    // so the next file is tried instead. A value of zero or less deletes every
                    // zip.
                    if (fileNum <= ReservedQuantity) break;

                    file.Delete();
                    fileNum--;
                }
                catch (Exception ex)
                {
                    LogHelper.ExceptionLog("IOUtils", "Can't remove backupfile: " + file.FullName, ex);
                }
            }
        }
    }
}
