/*
 * Groups public string constants whose values are short Chinese text labels.
 */
namespace LANTAVO.Common
{
    public class ModuleConst
    {
        /// <summary>
        /// Const values are copied into calling assemblies at compile time, so changing one means
        /// rebuilding those callers.
        /// </summary>
        public const string CustomerDirectoryTree = "客户目录树";
        public const string FilterCustomer = "筛选客户";
        public const string AskMisHelp = "请求MIS帮助";
        public const string AskTobeController = "请求控制对方";

    }
}
