namespace LANTAVO.Desktop.Integration
{
    /// <summary>功能点接口
    /// </summary>
    public interface ISupportDetectRole
    {
        /// <summary>尝试认定机器角色
        /// </summary>
        /// <param name="machineRoleInfo"></param>
        /// <returns></returns>
        bool TryDetectRole(out MachineRoleInfoBase machineRoleInfo);
    }
}
