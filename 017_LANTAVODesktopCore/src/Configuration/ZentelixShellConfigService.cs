/*
 * Stores the ZentelixShellConfig document in SCP.desktop.shell.zentelix.xml, in a per-user folder
 * chosen from the user id saved in lastZentelixLogin.xml. GetCurrentFilePath reads that record to
 * build the path. WriteLocal and WriteRemote first record base.UserId there, and WriteSpecificFile
 * records it after writing. ZentelixShellConfig is the serialized shape under a Config root; it is
 * close to ShellConfig but has a long ExprityTime, a single UserPwd and extra window-size and
 * token fields.
 */
using System;
using System.Xml.Serialization;
using LANTAVO.Desktop.Core.Services.File;

namespace LANTAVO.Desktop.Core.Configuration
{
    /// <summary>
    /// 存储数字E通（快贸台）配置
    /// </summary>
    public sealed class ZentelixShellConfigService : UserConfigFileService<ZentelixShellConfig>, IZentelixShellConfigService
    {
        /// <summary>
        /// This class sets no user id; the folder is chosen from lastZentelixLogin.xml in
        /// GetCurrentFilePath.
        /// </summary>
        public override string FileName
        {
            get { return @"SCP.desktop.shell.zentelix.xml"; }
        }

        /// <summary>
        /// 上次登录的配置。为了读取上一个用户的配置文件
        /// </summary>
        private ILastZentelixLoginConfigService _lastZentelixLoginConfigSrv;

        /// <summary>
        /// 最后登录
        /// </summary>
        private ILastZentelixLoginConfigService LastZentelixLoginConfigSrv
        {
            get
            {
                if (_lastZentelixLoginConfigSrv == null)
                {
                    // Created on first access and kept, so each service instance reuses one record
                    // service.
                    _lastZentelixLoginConfigSrv = new LastZentelixLoginConfigService();
                }
                return _lastZentelixLoginConfigSrv;
            }
        }

        /// <summary>
        /// 重写一下，检测lastZentelixLogin文件。找到它的userId，然后找上一个用户的文件夹
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="otherPath"></param>
        /// <returns></returns>
        protected override string GetCurrentFilePath(string fileName, string otherPath = null)
        {
            // Each path lookup reads lastZentelixLogin.xml again, so a user change written there
            // takes effect on the next lookup.
            var userId = this.LastZentelixLoginConfigSrv.Read().LastZentelixLoginUserId;

            // With no saved user, the base decides the path.
            if (string.IsNullOrEmpty(userId))
            {
                return base.GetCurrentFilePath(fileName, otherPath);
            }
            var rootFolderLocation = GetConfigFolder();

            if (string.IsNullOrWhiteSpace(otherPath))
            {
                var currentUserFolder = System.IO.Path.Combine(rootFolderLocation, userId);

                CheckAndCreateDirectory(currentUserFolder);

                return System.IO.Path.Combine(currentUserFolder, fileName);
            }
            // With otherPath the file goes to root/otherPath/userId/fileName, and that folder is
            // created first.
            otherPath = System.IO.Path.Combine(rootFolderLocation, otherPath, userId);
            CheckAndCreateDirectory(otherPath);
           return System.IO.Path.Combine(otherPath, fileName);
        }
        /// <summary>
        /// 重写一下，写入数据的时候。会把userId写入。存储到lastZentelixLogin.xml
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="t"></param>
        protected override void WriteSpecificFile(string fileName, ZentelixShellConfig t)
        {
            // The user is recorded only after the base write, the reverse order of WriteLocal and
            // WriteRemote.
            base.WriteSpecificFile(fileName, t);
            UpdateLastLogin();
        }

        // Write(t) works its path out from lastZentelixLogin.xml, so the user id is stored there
        // first and the file goes to that user's folder.
        public override void WriteLocal(ZentelixShellConfig t)
        {
            UpdateLastLogin();
            base.WriteLocal(t);
        }

        public override void WriteRemote(ZentelixShellConfig t)
        {
            UpdateLastLogin();
            base.WriteRemote(t);
        }

        private void UpdateLastLogin()
        {
            // This class does not override UserId, so this value is the one the base holds and
            // never comes from lastZentelixLogin.xml.
            var userId = base.UserId;

            // Without a user id there is nothing to record, and the saved record is kept.
            if (string.IsNullOrEmpty(userId))
            {
                return;
            }

            //将此userId存储于最新登录路径下。
            var lastZentelixLoginConfigSrv = LastZentelixLoginConfigSrv;
            var login = lastZentelixLoginConfigSrv.Read();

            // Ordinal case-insensitive comparison: a saved U1 and a current u1 count as the same
            // user, so no write happens and the file keeps its old casing.
            if (userId.Equals(login.LastZentelixLoginUserId, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            login.LastZentelixLoginUserId = userId;
            lastZentelixLoginConfigSrv.Write(login);
        }
    }

    /// <summary>
    /// Uses the same Config root name as ShellConfig; the two documents are told apart only by
    /// their file names.
    /// </summary>
    [XmlRoot("Config")]
    public class ZentelixShellConfig : ConfigFile<ZentelixShellConfig>
    {
        public int CommunicationPort { get; set; }

        public int IssuePort { get; set; }

        public bool IsAutoLogin { get; set; }

        /// <summary>
        /// 是否记住密码
        /// </summary>
        public bool? IsRemember { get; set; }

        public string AccessToken { get; set; }

        public string UserType { get; set; }
        /// <summary>
        /// eCloud账号
        /// </summary>
        public string UserName { get; set; }

        public string UserPwd { get; set; }

        public string OpenId { get; set; }

        public string ERPUserName { get; set; }

        public string AccountSet { get; set; }

        public string LicenseKeySeed { get; set; }

        public string LicenseCode { get; set; }

        public string LicenseKey { get; set; }

        public string ProductType { get; set; }

        public string ProductFolder { get; set; }

        public string ProductVersion { get; set; }

        public string NickName { get; set; }

        public string Telephone { get; set; }

        public string Email { get; set; }

        public string ServiceCode { get; set; }

        public bool IsAutoStart { get; set; }

        public string ItCode { get; set; }

        /// <summary>
        /// Held as a long, with no unit fixed in this code.
        /// </summary>
        public long ExprityTime { get; set; }

        /// <summary>
        /// 语言
        /// </summary>
        public string Language { get; set; }

        public string ConnectArea { get; set; }

        /// <summary>
        /// 服务区域
        /// </summary>
        public string ServiceRegion { get; set; }

        /// <summary>
        /// 企业ID
        /// </summary>
        public long Eid { get; set; }

        /// <summary>
        /// 组织ID
        /// </summary>
        public long Sid { get; set; }

        public string Token { get; set; }

        /// <summary>
        /// Sets IsAutoStart true for every instance made in code, including the one CreateDefault
        /// builds.
        /// </summary>
        public ZentelixShellConfig()
        {
            IsAutoStart = true;
        }

        /// <summary>
        /// Adds the ports 34865 and 34866 on top of the constructor default; new
        /// ZentelixShellConfig() alone leaves both ports at 0.
        /// </summary>
        public override ZentelixShellConfig CreateDefault()
        {
            return new ZentelixShellConfig
            {
                CommunicationPort = 34865,
                IssuePort = 34866,
            };
        }

        //添加发起工单窗口大小
        public string AddIssueWidth { get; set; }
        /// <summary>
        /// Window sizes are kept as strings, so parsing and units are left to the code that reads
        /// them.
        /// </summary>
        public string AddIssueHeight { get; set; }
        public string AddIssueSecondWidth { get; set; }
        
        public bool IsRegisterOf { get; set; }

        /// <summary>
        /// Stored as strings like the window sizes; nothing here checks that they are numeric.
        /// </summary>
        public string TeamChatNotifyTop { get; set; }

        public string TeamChatNotifyRight { get; set; }
    }
}
