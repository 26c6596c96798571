namespace LANTAVO.Desktop.Core.Configuration.VNC
{
    /// <summary>
    /// None is 0, so an unset field of this type reads as None until a mode is chosen.
    /// </summary>
    public enum VNCStartedMode
    {
        /// <summary>
        /// 初始值
        /// </summary>
        None,

        /// <summary>
        /// 使用服务启动
        /// </summary>
        Service,

        /// <summary>
        /// 使用程序启动
        /// </summary>
        Multi,

        /// <summary>
        /// 展示
        /// </summary>
        Viewer
    }
}
