/*
 * Holds one role detected on this machine. Role type and version are fixed at construction.
 * ProductCode and ProductName stay null until DetectInstallBase fills them, which happens only
 * when exactly one product matches.
 */
namespace LANTAVO.Desktop.Integration
{
    /// <summary>机器认定角色信息
    /// </summary>
    public class MachineRoleInfoBase
    {
        public MachineRoleInfoBase(MachineRoleType machineRoleType, string programPath, string programVersion)
        {
            this.MachineRoleType = machineRoleType;
            this.ProgramPath = programPath;
            this.ProgramVersion = programVersion;
        }
        /// <summary>机器角色类型
        /// </summary>
        public MachineRoleType MachineRoleType { get;private set; }
        /// <summary>机器角色程序路径，可以从注册表中数据
        /// </summary>
        public string ProgramPath { get; set; }
        /// <summary>机器角色程序版本，可以从其他配置得到
        /// </summary>
        public string ProgramVersion { get; private set; }
        /// <summary>产品代码
        /// </summary>
        public string ProductCode { get; set; }
        /// <summary>产品名称
        /// </summary>
        public string ProductName { get; set; }
    }
}
