using System.Security;

namespace LANTAVO.Desktop.Core.Enums
{
    /// <summary>
    /// 用户角色
    /// </summary>
    public enum EnumUserRole
    {
        /// <summary>
        /// 系统管理员
        /// </summary>
        mis,

        /// <summary>
        /// 门市人员
        /// </summary>
        endUser,

        /// <summary>
        /// 帮助管理员
        /// </summary>
        cosultant,

        /// <summary>
        /// 客服主管
        /// </summary>
        customerService,

        /// <summary>
        /// 客服助理
        /// </summary>
        customerServiceAgent,

        /// <summary>
        /// 客服坐席管理员
        /// </summary>
        customerServiceSupervisor,

        /// <summary>
        /// 测试账号对应该角色
        /// </summary>
        endERP,

        /// <summary>
        /// UBOS 
        /// </summary>
        rdService,

        /// <summary>
        /// 最高管理员
        /// </summary>
        superManager
    }
}
