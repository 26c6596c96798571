/*
 * Defines ShellConfig, the document under a Config root that holds the shell's login, account,
 * license, product, VNC and UI settings, which ShellConfigService saves per user. Most members are
 * plain serialized properties. The logic sits in the unattended-VNC pair: ChangeIsVNCNobody sets
 * or clears VNCNobodyExpireTime, and CheckHasVNCNobody compares it with the local clock. The
 * constructor seeds IsAutoStart, DownloadPath and an empty MutiServiceCodeList, and CreateDefault
 * adds the two port numbers on top.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using LANTAVO.Desktop.Core.Services.File;

namespace LANTAVO.Desktop.Core.Configuration
{
    /// <summary>
    /// 重构前的
    /// </summary>
    [XmlRoot("Config")]
    public class ShellConfig : ConfigFile<ShellConfig>
    {
        public int CommunicationPort { get; set; }

        public int IssuePort { get; set; }

        public bool IsAutoLogin { get; set; }

        /// <summary>
        /// 是否记住密码
        /// </summary>
        public bool? IsRemember { get; set; }

        /// <summary>
        /// 关闭到任务栏
        /// </summary>
        public bool? IsHideWhenClosed { get; set; }

        public string AccessToken { get; set; }

        public string UserType { get; set; }

        /// <summary>
        /// eCloud账号
        /// </summary>
        public string UserName { get; set; }

        public string EsCloudUserPwd { get; set; }

        /// <summary>
        /// 云服务平台账号
        /// </summary>
        public string EServiceUserName { get; set; }

        public string EServiceUserPwd { get; set; }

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
        /// 语言
        /// </summary>
        public string Language { get; set; }
        public string ConnectArea { get; set; }

        /// <summary>
        /// 服务区域
        /// </summary>
        public string ServiceRegion { get; set; }

        /// <summary>
        /// A TimeSpan, unlike the long ExprityTime in ZentelixShellConfig.
        /// </summary>
        public TimeSpan ExprityTime { get; set; }

        public string RemoteAcceptDeadline { get; set; }

        public int RepeaterArea { get; set; }

        public bool? IsNoBody { get; set; }

        public string RemoteCode { get; set; }
        /// <summary>
        /// 无人值守模式
        /// </summary>
        public bool? IsVNCNobody { get; set; }


        /// <summary>
        /// Only a real change does anything. Passing the current value returns early, so calling
        /// with true again does not push the expiry forward, while a null flag counts as a change
        /// either way. Turning the flag on sets the expiry to the next 03:00 local time. Turning it
        /// off resets the expiry to default(DateTime), the minimum value, which CheckHasVNCNobody
        /// always treats as already passed.
        /// </summary>
        public void ChangeIsVNCNobody(bool value)
        {
            if (IsVNCNobody == value)
                return;
            IsVNCNobody = value;
            if (value)
            {
                VNCNobodyExpireTime = GetRecentExpireTime();
            }
            else
            {
                VNCNobodyExpireTime = new DateTime();
            }
        }
        /// <summary>
        /// Picks the next 03:00 after now. At 01:30 it returns today's 03:00; at exactly 03:00, or
        /// at 10:00, the elapsed time is not under 3 hours, so it returns tomorrow's 03:00.
        /// </summary>
        private DateTime GetRecentExpireTime() {
            var now = DateTime.Now;
            var today = now.Date;

            if (now - today < TimeSpan.FromHours(3))
            {
                return today.AddHours(3);
            }
            else
            {
                return today.AddDays(1).AddHours(3);
            }
        }

        /// <summary>
        /// True only while the flag is true (null counts as off) and the local clock has not passed
        /// VNCNobodyExpireTime; at exactly the expiry time it still returns true.
        /// </summary>
        public bool CheckHasVNCNobody()
        {
            if (IsVNCNobody == true && DateTime.Now <= VNCNobodyExpireTime)
                return true;
            else
                return false;
        }

        /// <summary>
        /// 无人值守模式的过期时间
        /// </summary>
        public DateTime VNCNobodyExpireTime { get; set; }

        /// <summary>
        /// The constructor sets C:\ZentelixDownload; a saved value replaces it on read.
        /// </summary>
        public string DownloadPath { get; set; }
        /// <summary>
        /// Returns the fixed default folder that the constructor assigns to DownloadPath.
        /// </summary>
        public string GetDefaultPath()
        {
            return @"C:\ZentelixDownload";
        }
        public string LastLoginUserId { get; set; }


        /// <summary>
        /// 另一个远程协助软件的服务名
        /// </summary>
        public string OtherWinVNCServiceName { get; set; }

        /// <summary>
        /// 多异步启动VNC模式，默认单例启动
        /// </summary>
        public bool VNCStartByMultiMode { get; set; }
        /// <summary>
        ///VNC密码设置采用Ini方式开关
        /// </summary>
        public bool VNCSetPwdByIniMode { get; set; }
        /// <summary>
        /// 未主动升级禁用转场广告开关
        /// </summary>
        public bool CloseAdTransition { get; set; }
        /// <summary>
        /// 异步加载图片模式,默认同时加载图片信息
        /// </summary>
        public bool AsyncLoadImageMode { get; set; }

        /// <summary>
        /// 企业ID
        /// </summary>
        public long Eid { get; set; }

        /// <summary>
        /// 组织ID
        /// </summary>
        public long Sid { get; set; }

        /// <summary>
        /// 二零二零使用参数--工单查看搜索类型
        /// </summary>
        public string CaldatroViewSearchType { get; set; }

        /// <summary>
        /// 二零二零使用参数--工单查看搜索开始时间
        /// </summary>
        public string CaldatroViewStartDate { get; set; }

        /// <summary>
        /// 二零二零使用参数--工单查看搜索结束时间
        /// </summary>
        public string CaldatroViewEndDate { get; set; }

        /// <summary>
        /// Object initializers such as the one in CreateDefault run after this constructor, so
        /// these three values hold in every instance created in code.
        /// </summary>
        public ShellConfig()
        {
            IsAutoStart = true;
            DownloadPath = GetDefaultPath();
            MutiServiceCodeList = new List<MutiServiceCodeInfo>();
        }

        /// <summary>
        /// Builds on the constructor defaults and adds the local ports 34865 and 34866; a plain new
        /// ShellConfig() leaves both ports at 0.
        /// </summary>
        public override ShellConfig CreateDefault()
        {
            return new ShellConfig
            {
                CommunicationPort = 34865,
                IssuePort = 34866,
            };
        }

        /// <summary>
        /// Created empty by the constructor, so it is non-null for configs made in code.
        /// </summary>
        public List<MutiServiceCodeInfo> MutiServiceCodeList { get; set; }



        /// <summary>
        /// 标记用户是否注册。完成了手机号验证
        /// </summary>
        public bool IsRegisterOf { get; set; }

    }

    public class MutiServiceCodeInfo
    {
        /// <summary>
        /// 服务编号
        /// </summary>
        public string MutiServiceCode { get; set; }
    }
}
