/*
 * Stores ShellConfig in SCP.desktop.shell.xml inside a per-user folder whose name comes from
 * lastLogin.xml, not from this service's own user id. Every path lookup reads that record.
 * WriteLocal and WriteRemote first point the record at the current UserId, and WriteSpecificFile
 * updates it after writing. With no recorded user, the base path rules apply.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using LANTAVO.Desktop.Core.Services.File;

namespace LANTAVO.Desktop.Core.Configuration
{
    /// <summary>
    /// 外壳配置服务
    /// </summary>
    public sealed class ShellConfigService : UserConfigFileService<ShellConfig>, IShellConfigService
    {
        private ILastLoginConfigService _lastLoginConfigSrv;

        /// <summary>
        /// 获取配置文件名称
        /// </summary>
        public override string FileName { get { return "SCP.desktop.shell.xml"; } }

        /// <summary>
        /// 上次用户登录信息服务
        /// </summary>
        private ILastLoginConfigService LastLoginConfigSrv
        {
            get
            {
                if(_lastLoginConfigSrv == null)
                {
                    _lastLoginConfigSrv = new LastLoginConfigService();
                }
                return _lastLoginConfigSrv;
            }
        }

        /// <summary>
        /// 按上次登录用户返回配置文件路径
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="otherPath"></param>
        /// <returns></returns>
        protected override string GetCurrentFilePath(string fileName, string otherPath = null)
        {
            var lastUserId = LastLoginConfigSrv.Read().LastLoginUserId;
            // A null or empty id falls back to the base path; only otherPath gets the whitespace
            // test.
            if (string.IsNullOrEmpty(lastUserId))
                return base.GetCurrentFilePath(fileName, otherPath);

            var folderPath = GetConfigFolder();
            if (string.IsNullOrWhiteSpace(otherPath))
            {
                var userDic = Path.Combine(folderPath, lastUserId);
                CheckAndCreateDirectory(userDic);
                return Path.Combine(userDic, fileName);
            }
            else
            {
                var userDic = Path.Combine(folderPath, otherPath, lastUserId);
                CheckAndCreateDirectory(userDic);
                return Path.Combine(userDic, fileName);
            }
        }

        protected override void WriteSpecificFile(string fileName, ShellConfig t)
        {
            // Here the record is updated after the base write, the reverse order of WriteLocal and
            // WriteRemote.
            base.WriteSpecificFile(fileName, t);
            UpdateLastLogin();
        }

        // Write(t) works its path out from the last-login record, so the record is moved to the
        // current user first and the file goes to that user's folder.
        public override void WriteLocal(ShellConfig t)
        {
            UpdateLastLogin();
            base.WriteLocal(t);
        }

        public override void WriteRemote(ShellConfig t)
        {
            UpdateLastLogin();
            base.WriteRemote(t);
        }

        private void UpdateLastLogin()
        {
            var lastConfigSrv = LastLoginConfigSrv;
            var userId = UserId;
            // Without a user id there is nothing to record, so lastLogin.xml is left as it is.
            if (string.IsNullOrEmpty(userId))
                return;
            var lastConfig = lastConfigSrv.Read();
            // A case-insensitive match skips the write, so U1 and u1 count as the same user and
            // repeated saves do not rewrite lastLogin.xml.
            if (userId.Equals(lastConfig.LastLoginUserId, StringComparison.OrdinalIgnoreCase))
                return;
            lastConfig.LastLoginUserId = userId;
            lastConfigSrv.Write(lastConfig);
        }
    }
}
