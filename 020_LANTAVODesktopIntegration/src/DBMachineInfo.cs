/*
 * Describes a machine detected as a database server, adding connection details to the common role
 * info.
 */
using Zentelix.EsClient.Appilication;

namespace LANTAVO.Desktop.Integration
{
    public class DBMachineInfo : MachineRoleInfoBase
    {
        public DBMachineInfo(MachineRoleType machineRoleType, string programPath, string programVersion,string serverName)
            : base(machineRoleType, programPath, programVersion)
        {
            // When built by GeneralDBDetector, this comes from the ini MainServerName or, failing
            // that, the registry RegIP value.
            ServerName = serverName;
            // The constructor assumes Windows authentication on SQL Server. Account, Password and
            // the database and table names stay null until a caller sets them.
            IsIntegratedSecurity = true;
            DBType = DBType.SQLServer;
        }
        /// <summary>
        /// 数据库提供程序类型
        /// </summary>
        public DBType DBType { get; set; }
        /// <summary>
        /// 数据库服务器名称，通常是一个IP
        /// </summary>
        public string ServerName { get; set; }
        /// <summary>
        /// Windows身份验证
        /// </summary>
        public bool IsIntegratedSecurity { get; set; }
        /// <summary>
        /// 数据库用户名
        /// </summary>
        public string Account { get; set; }
        /// <summary>
        /// 数据库密码
        /// </summary>
        public string Password { get; set; }
        
        /// <summary>
        /// 基准库数据库名称
        /// </summary>
        public string CommonDBName { get; set; }
        /// <summary>
        /// 新版流程定义数据库名称
        /// </summary>
        public string NewEsProcDefDbName { get; set; }
        /// <summary>
        /// 基准库表名称
        /// </summary>
        public string CommonTableName { get; set; }

    }
}
