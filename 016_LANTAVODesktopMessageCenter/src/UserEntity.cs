/*
 * Chat account data posted when registering a user and read back when checking that one exists;
 * deriving from ResponseBase lets it serve as the check call's response type. Registration
 * replaces Password with AES ciphertext before sending.
 */
using System;
using System.Collections.Generic;
using LANTAVO.Desktop.RestfulService;

namespace LANTAVO.Desktop.MessageCenter
{
    public class UserEntity : ResponseBase
    {
        /// <summary>
        /// 用户名
        /// </summary>
        public String Username { get; set; }

        /// <summary>
        /// 昵称
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// 邮箱
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        public String Password { get; set; }

        public List<UserProperty> Properties { get; set; }
    }

    /// <summary>
    /// Key/value pair attached to a user through Properties.
    /// </summary>
    public class UserProperty
    {
        public String key { get; set; }

        public String value { get; set; }
    }
}
