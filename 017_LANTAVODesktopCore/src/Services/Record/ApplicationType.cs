/*
 * Lists the application kinds with explicit values 0 to 4, so reordering the members keeps each
 * number.
 */
namespace LANTAVO.Desktop.Core.Services.Record
{//应用类型：虚拟机桌面、客服专员、问题管理、问题管理-查看模式、商品搜索
    public enum ApplicationType
    {
        SCP = 0,
        CustomerService = 1,
        Issue = 2,
        IssueView = 3,
        Search = 4
    }
}
