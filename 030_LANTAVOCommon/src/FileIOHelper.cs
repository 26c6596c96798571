/*
 * Moves a directory tree by copying each file to the target and deleting the source copy. It
 * recurses into subfolders and removes each source folder once it is emptied. It returns true when
 * there is no source to move. It returns false on a blank target, on an existing target file when
 * overwriting is off, or on any exception, and both failure cases are logged.
 */
using System;
using System.IO;
using System.Text;

namespace LANTAVO.Common
{
    public class FileIOHelper
    {
        private const string LOGFILENAME = "FileIOHelper";

        public static bool TryMoveDirectory(string source, string target, bool isOverrideFiles = true)
        {
            // A missing source is treated as already moved, so the result is true.
            if (string.IsNullOrWhiteSpace(source) || !Directory.Exists(source))
            {
                return true;
            }
            if (string.IsNullOrWhiteSpace(target))
            {
                return false;
            }
            if (!Directory.Exists(target))
            {
                Directory.CreateDirectory(target);
            }
            DirectoryInfo info = new DirectoryInfo(source);
            bool flag = true;
            try
            {
                // Only top-level files are handled here; subfolders are handled afterwards through
                // recursion. Files moved before a conflict stop the loop stay at the target, so a
                // false result can leave the tree split between both places.
                foreach (FileInfo file in info.GetFiles("*", SearchOption.TopDirectoryOnly))
                {
                    string str = Path.Combine(target, file.Name);
                    if (File.Exists(str))
                    {
                        if (!isOverrideFiles)
                        {
                            flag = false;
                            StringBuilder builder = new StringBuilder("move directory:");
                            builder.Append(source);
                            builder.Append(" to ");
                            builder.Append(target);
                            builder.Append(" stop, target file exist!");
                            builder.Append(isOverrideFiles);
                            LogHelper.OperationLog(LOGFILENAME, builder.ToString());
                            break;
                        }
                        // Clearing attributes first lets a read-only target file be deleted before
                        // the copy replaces it.
                        File.SetAttributes(str, FileAttributes.Normal);
                        File.Delete(str);
                    }
                    File.Copy(file.FullName, str);
                    // Source attributes are reset to Normal so a read-only source file can be
                    // deleted after copying.
                    file.Attributes = FileAttributes.Normal;
                    file.Delete();
                }
                if (!flag)
                {
                    return false;
                }
                foreach (DirectoryInfo subDirectory in info.GetDirectories("*", SearchOption.TopDirectoryOnly))
                {
                    // Each subfolder is moved into the matching target subfolder, and the first
                    // failure stops the loop.
                    flag &= TryMoveDirectory(subDirectory.FullName, Path.Combine(target, subDirectory.Name), isOverrideFiles);
                    if (!flag)
                    {
                        break;
                    }
                }
                if (!flag)
                {
                    return false;
                }
                // The source folder is deleted non-recursively, only after its contents have
                // moved. If anything is left inside, Delete throws and the catch turns the result
                // into false.
                info.Attributes = FileAttributes.Normal;
                info.Delete();
            }
            catch (Exception exception)
            {
                flag = false;
                StringBuilder errorBuilder = new StringBuilder("move directory:");
                errorBuilder.Append(source);
                errorBuilder.Append(" to ");
                errorBuilder.Append(target);
                errorBuilder.Append(" fail!");
                errorBuilder.Append(isOverrideFiles);
                LogHelper.ExceptionLog(LOGFILENAME, errorBuilder.ToString(), exception);
            }
            return flag;
        }
    }
}
