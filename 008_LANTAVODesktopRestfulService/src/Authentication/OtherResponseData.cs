/*
 * Extra payload on a WeChat login reply: a list of account IDs that are already logged in, which
 * the constructor starts as an empty list.
 */
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.Authentication
{
    /// <summary>
    /// 微信授权登录返回附带返回内容
    /// </summary>
    public class OtherResponseData
    {
        public OtherResponseData()
        {
            AlreadyLoginUsers = new List<string>();
        }
        /// <summary>
        /// 已经登录的账户ID集合
        /// </summary>
        public List<string> AlreadyLoginUsers { get; set; }
    }
}
