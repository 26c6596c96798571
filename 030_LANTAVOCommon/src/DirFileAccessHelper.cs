/*
 * Grants a full-control Allow rule on an existing file or directory to either the built-in Users
 * group or the World (Everyone) SID. Each public method checks that the path exists and returns
 * false with a short message if it does not. Otherwise it passes one of four prebuilt static rules
 * to a shared core method, which reads the current ACL, adds the rule and writes the ACL back.
 * Directory rules carry inheritance flags so children receive the grant, while file rules carry
 * none. No exception leaves this class; failures come back as false plus text in the errorMsg out
 * parameter.
 */
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace LANTAVO.Common
{
    public static class DirFileAccessHelper
    {
        /// <summary>
        /// Built from well-known SID types rather than account names, so the lookup does not depend
        /// on the localized name of the group.
        /// </summary>
        private static readonly IdentityReference _usersIdentifier = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
        private static readonly IdentityReference _everyOneIdentifier = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
        /// <summary>
        /// File-level rule with no inheritance flags, because a file has no child objects to pass
        /// the grant on to.
        /// </summary>
        private static readonly FileSystemAccessRule
        _usersFileSystemAccessRule = new FileSystemAccessRule(
                _usersIdentifier,
                FileSystemRights.FullControl,
                AccessControlType.Allow
                );

        /// <summary>
        /// ContainerInherit and ObjectInherit let subfolders and files inherit the grant.
        /// NoPropagateInherit stops it after one level, so only immediate children of the directory
        /// get inherited entries and grandchildren do not.
        /// </summary>
        private static readonly FileSystemAccessRule
        _usersFileSystemAccessRuleByDir = new FileSystemAccessRule(
                _usersIdentifier,
                FileSystemRights.FullControl,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                PropagationFlags.NoPropagateInherit,
                AccessControlType.Allow
                );

        /// <summary>
        /// 为指定文件添加 Users 组完全控制权限；针对文件
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static bool TryChangeFileAccessToUsers(string fileName, out string errorMsg)
        {
            // A missing path becomes an ordinary false result with "file not exist" instead of an
            // exception from the ACL read.
            if (!File.Exists(fileName))
            {
                errorMsg = "file not exist";
                return false;
            }
            return TryChangeFileAccessCore(fileName, _usersFileSystemAccessRule, out errorMsg);
        }

        /// <summary>
        /// Read-modify-write on the file ACL: AddAccessRule merges the rule into the existing
        /// entries, and nothing changes on disk until SetAccessControl runs. Any exception, such as
        /// access denied, turns into false with the full exception text including the stack trace.
        /// </summary>
        private static bool TryChangeFileAccessCore(string fileName, FileSystemAccessRule rule, out string errorMsg)
        {
            try
            {
                var fileSecurity = File.GetAccessControl(fileName);
                fileSecurity.AddAccessRule(rule);
                File.SetAccessControl(fileName, fileSecurity);
            }
            catch (System.Exception e)
            {
                errorMsg = e.ToString();
                return false;
            }
            errorMsg = null;
            return true;
        }
        /// <summary>
        /// Everyone counterpart of the Users file rule, with the same rights and no inheritance.
        /// </summary>
        private static readonly FileSystemAccessRule 
            _everyOneFileSystemAccessRule = new FileSystemAccessRule(
                _everyOneIdentifier,
                FileSystemRights.FullControl,
                AccessControlType.Allow
                );
        public static bool TryChangeFileAccessToEveryOne(string fileName, out string errorMsg)
        {
            if (!File.Exists(fileName))
            {
                errorMsg = "file not exist";
                return false;
            }
            return TryChangeFileAccessCore(fileName, _everyOneFileSystemAccessRule, out errorMsg);
        }

        /// <summary>
        /// 为指定文件夹添加 access ，针对文件夹
        /// </summary>
        /// <param name="dirName"></param>
        /// <param name="errorMsg"></param>
        /// <returns></returns>
        public static bool TryChangeDirAccessToUsers(string dirName, out string errorMsg)
        {
            if (!Directory.Exists(dirName))
            {
                errorMsg = "dir not exist";
                return false;
            }
            return TryChangeDirAccessCore(dirName, _usersFileSystemAccessRuleByDir, out errorMsg);
        }
        /// <summary>
        /// Same read-modify-write sequence as the file core, but on the directory's ACL. The
        /// inheritance flags of the passed rule decide how far the grant reaches below the folder.
        /// </summary>
        private static bool TryChangeDirAccessCore(string dirName, FileSystemAccessRule rule, out string errorMsg)
        {
            try
            {
                var directoryInfo = Directory.GetAccessControl(dirName);
                directoryInfo.AddAccessRule(rule);
                Directory.SetAccessControl(dirName, directoryInfo);
            }
            catch (System.Exception e)
            {
                errorMsg = e.ToString();
                return false;
            }
            errorMsg = null;
            return true;
        }
        /// <summary>
        /// Everyone counterpart of the Users directory rule, with the same one-level inheritance.
        /// </summary>
        private static readonly FileSystemAccessRule
            _everyOneFileSystemAccessRuleByDir = new FileSystemAccessRule(
                _everyOneIdentifier,
                FileSystemRights.FullControl,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                PropagationFlags.NoPropagateInherit,
                AccessControlType.Allow
                );
        public static bool TryChangeDirAccessToEveryOne(string dirName, out string errorMsg)
        {
            if (!Directory.Exists(dirName))
            {
                errorMsg = "dir not exist";
                return false;
            }
            return TryChangeDirAccessCore(dirName, _everyOneFileSystemAccessRuleByDir, out errorMsg);
        }
    }
}
