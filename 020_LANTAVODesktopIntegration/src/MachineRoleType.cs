namespace LANTAVO.Desktop.Integration
{

    /// <summary>机器角色，一个机器支持多种角色的情况
    /// </summary>
    public enum MachineRoleType
    {
        /// <summary>未知
        /// </summary>
        Unknown = 0,
        /// <summary>DB服务
        /// </summary>
        DBServer = 1,
        /// <summary>AP服务
        /// </summary>
        APServer = 2
    }
}
