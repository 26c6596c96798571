/*
 * Lists the operation kinds, numbered implicitly upward from Open at 0.
 */
namespace LANTAVO.Desktop.Core.Services.Record
{//操作类型：模块导航、应用启动、应用关闭、知识阅读、工具查看&下载、商品浏览
    public enum OperateType
    {
        //启动模块、关闭模块、隐藏模块均统一为“模块导航”打开
        Open = 0,
        Close,
        Hide,

        /// <summary>
        /// ModuleNavigation is 3 and GoodsPurchase is 10, so inserting a member above any of them
        /// shifts every later value.
        /// </summary>
        ModuleNavigation,

        //应用通过启动模块启动，也属于模块导航
        AppLaunch,
        AppShutDown,

        KnowledgeRead,
        ToolBrowse,
        ToolDownload,

        GoodsClicked,
        GoodsPurchase
    }
}
