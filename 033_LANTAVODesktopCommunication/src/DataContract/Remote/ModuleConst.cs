using System;

namespace LANTAVO.Desktop.Communication.DataContract.Remote
{
    /// <summary>
    /// The values are the display strings themselves, so any comparison against them is an exact
    /// text match.
    /// </summary>
    public class ModuleConst
    {
        /// <summary>
        /// 客户目录树
        /// </summary>
        public const String CustomerDirectoryTree="客户目录树";
        /// <summary>
        /// 筛选客户
        /// </summary>
        public const String FilterCustomer="筛选客户";
        /// <summary>
        /// 请求MIS帮助
        /// </summary>
        public const String AskMisHelp="请求MIS帮助";
        /// <summary>
        /// 请求远程控制
        /// </summary>
        public const String AskTobeController="请求控制对方";
    }
}
