/*
 * Holds the Chinese labels for the customer tree, customer filtering and MIS help request
 * features.
 */
namespace LANTAVO.Desktop.Module.RemoteAssist
{
    internal class ModuleAuthentication
    {
        public const string CustomerTree = "客户目录树";
        public const string CustomerSelect = "筛选客户";
        public const string MisHelpRequest = "请求MIS帮助";

    }

   
}
