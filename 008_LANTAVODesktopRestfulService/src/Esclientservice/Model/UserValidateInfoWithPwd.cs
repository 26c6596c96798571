namespace LANTAVO.Desktop.RestfulService.Esclientservice.Model
{
    /// <summary>
    /// 注册码验证结果
    /// </summary>
    public class UserValidateInfoWithPwd
    {
        /// <summary>
        /// 是否激活
        /// </summary>
        public bool Activated { get; set; }

        /// <summary>
        /// 注册成功时返回客户ID
        /// </summary>
        public string CustomerID { get; set; }

        /// <summary>
        /// 服务代号
        /// </summary>
        public string ServiceCode { get; set; }

        /// <summary>
        /// 注册码
        /// </summary>
        public string RegisterCode { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// 客户名称
        /// </summary>
        public string CustomerName { get; set; }
    }
}
