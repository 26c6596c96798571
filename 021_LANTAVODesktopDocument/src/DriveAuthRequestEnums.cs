namespace LANTAVO.Desktop.Document
{
    /// <summary>
    /// 网盘权限请求.
    /// </summary>
    public enum DriveAuthRequestAction
    {
        /// <summary>
        /// 读取
        /// </summary>
        Read = 0,
        /// <summary>
        /// 写入
        /// </summary>
        Write,
        /// <summary>
        /// 读取授权权限.
        /// </summary>
        Auth
    }

    /// <summary>
    /// Kind of object a DriveAuthItem grants access to.
    /// </summary>
    public enum DriveAuthRequestObjectType
    {
        Directory = 0,
        File
    }
}
