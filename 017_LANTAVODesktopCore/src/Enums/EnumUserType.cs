namespace LANTAVO.Desktop.Core.Enums
{
    /// <summary>
    /// 用户类型
    /// </summary>
    public enum EnumUserType
    {
        /// <summary>
        /// 基本用户，未签署服务协议
        /// </summary>
        Base,

        /// <summary>
        /// 企业用户(ERP)
        /// </summary>
        ERP,

        /// <summary>
        /// 微客户(微客服系统)
        /// </summary>
        WechatMP,

        /// <summary>
        /// 测试管理
        /// </summary>
        Zentelix,

        /// <summary>
        /// 获取公有云接入的token
        /// </summary>
        ESCloud,

        /// <summary>
        /// 企业服务用户
        /// </summary>
        EService
    }
}
