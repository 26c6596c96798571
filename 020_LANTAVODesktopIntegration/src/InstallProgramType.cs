namespace LANTAVO.Desktop.Integration
{
    /// <summary>安装程序的类型
    /// </summary>
    public enum InstallProgramType
    {
        /// <summary>未知
        /// </summary>
        Unknown = 0,
        /// <summary>Client整体安装
        /// </summary>
        EsClient = 1
    }
}
