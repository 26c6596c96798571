namespace LANTAVO.Desktop.RestfulService.Issue
{
    /// <summary>
    /// Issue自助更新
    /// </summary>
    public enum IssueSelfUpdateSystemUpdateType
    {
        /// <summary>
        /// 直接更新
        /// </summary>
        UPDATESERVICE = 0,

        /// <summary>
        /// 需授权
        /// </summary>
        AUTHINSTALL = 1,

        /// <summary>
        /// 发送授权资料至客服部SFT邮箱
        /// </summary>
        SFT_AUTHINSTALL = 2,

        /// <summary>
        /// SFT回来就更新
        /// </summary>
        SFT_RE_AUTHINSTALL = 3
    }
}
