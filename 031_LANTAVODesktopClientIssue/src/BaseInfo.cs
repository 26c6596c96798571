using System.Collections.Generic;

namespace LANTAVO.Desktop.Client.Issue
{
    /// <summary>
    /// 基础类
    /// </summary>
    public class BaseInfo
    {
        /// <summary>
        /// 附件文件名列表
        /// </summary>
        public List<string> AttachmentFileNames;

        /// <summary>
        /// 构造附件文件名列表
        /// </summary>
        public BaseInfo() 
        {
            // The list is created here so callers can add file names without a null check. As a
            // public field, it can still be replaced, including with null. Every other member is a
            // plain string property that starts as null and is not checked here.
            AttachmentFileNames = new List<string>();
        }
        /// <summary>
        /// 客户代号
        /// </summary>
        public string CustomerCode { get; set; }
        /// <summary>
        /// AccessToken
        /// </summary>
        public string AccessToken { get; set; }
        /// <summary>
        /// AP服务器Ip
        /// </summary>
        public string ApServerIp { get; set; }
        /// <summary>
        /// 代理服务器Ip
        /// </summary>
        public string ProxyAddress { get; set; }
        /// <summary>
        /// 许可证号
        /// </summary>
        public string LicenseCode { get; set; }
        /// <summary>
        /// 许可服务代号
        /// </summary>
        public string ServiceCode { get; set; }
        /// <summary>
        /// Api地址
        /// </summary>
        public string RemoteUrl { get; set; }
        /// <summary>
        /// 当前客户端的版本
        /// </summary>
        public string CurrentVersion { get; set; }
        /// <summary>
        /// 制单人
        /// </summary>
        public string Issuer { get; set; }
        /// <summary>
        /// 制单人电子邮件
        /// </summary>
        public string IssuerMail { get; set; }
        /// <summary>
        /// 制单人座机
        /// </summary>
        public string IssuerTelephone { get; set; }
        /// <summary>
        /// 制单人手机
        /// </summary>
        public string IssuerCellphone { get; set; }
        /// <summary>
        /// 制单人QQ
        /// </summary>
        public string IssuerQQ { get; set; }
        /// <summary>
        /// 问题描述
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// 错误信息
        /// </summary>
        public string StackTrace { get; set; }
        /// <summary>
        /// 错误发生的程序名
        /// </summary>
        public string Programe { get; set; }
        /// <summary>
        /// 错误操作
        /// </summary>
        public string Operation { get; set; }
        /// <summary>
        /// 产品编号
        /// </summary>
        public string ProductCode { get; set; }
        /// <summary>
        /// 产品分类
        /// </summary>
        public string ProductCategory { get; set; }
        /// <summary>
        /// 产品版本
        /// </summary>
        public string ProductVersion { get; set; }
    }
}
