/*
 * Install detection outcomes: Unknown means an unsupported program type, and Matched means every
 * check passed.
 */
namespace LANTAVO.Desktop.Integration
{
    public enum InstallDetectStatus
    {
        Unknown = 0,
        Matched=1,
        Installed = 2,  // 已经安装
        RoleNotMatch = 3, // 角色不匹配
        RequestFail = 4, // API调用失败
        WhileListNotMatch = 5, // 升级日期未运行白名单
        ProductNotMatch = 6   // 服务器无匹配产品
    }
}
