/*
 * Request for binding an ERP user, carrying login, contact, product, account set, customer and
 * target bind user values. Each property is non-virtual and only reads or writes its private
 * field. No property trims, validates or supplies a default.
 */
using System;
using LANTAVO.Desktop.Core;

namespace LANTAVO.Desktop.RestfulService.Account
{
    public class ERPUserBindRequest
    {
        /// <summary>
        /// 登录ID
        /// </summary>
        private String erpUserName;
        public String ERPUserName
        {
            get { return erpUserName; }
            set { erpUserName = value; }
        }


        /// <summary>
        /// 账户昵称 account
        /// </summary>
        private String nickName;
        public String NickName
        {
            get { return nickName; }
            set { nickName = value; }
        }

        /// <summary>
        /// 移动电话
        /// </summary>
        private String telephone;
        public String Telephone
        {
            get { return telephone; }
            set { telephone = value; }
        }

        /// <summary>
        /// 电子邮箱
        /// </summary>
        private String mail;
        public String Mail
        {
            get { return mail; }
            set { mail = value; }
        }

        /// <summary>
        ///  产品代码
        ///  这里会根据不同的用户类型传不同的值，如 CloudERP|CloudAPS 等其他值
        /// </summary>
        private String productCode;
        /// <summary>
        /// One field serves every user type. Nothing here limits it to a fixed set of codes, so any
        /// string is carried as given.
        /// </summary>
        public String ProductCode
        {
            get { return productCode; }
            set { productCode = value; }
        }

        /// <summary>
        /// 产品版本号
        /// </summary>
        private String productVersion;
        public String ProductVersion
        {
            get { return productVersion; }
            set { productVersion = value; }
        }

        /// <summary>
        /// ERP特有属性，此值为中间字段
        /// </summary>
        private String accountSet;
        /// <summary>
        /// A plain string like every other member. No link to CustomerCode or ProductCode is
        /// enforced here.
        /// </summary>
        public String AccountSet
        {
            get { return accountSet; }
            set { accountSet = value; }
        }
        /// <summary>
        /// 客户代号 customerCode
        /// </summary>
        private String customerCode;
        public String CustomerCode
        {
            get { return customerCode; }
            set { customerCode = value; }
        }

        /// <summary>
        /// targetBindUserId
        /// </summary>
        private String targetBindUserId;

        /// <summary>
        /// Set independently of ERPUserName. Nothing in this class checks that the two values refer
        /// to related accounts.
        /// </summary>
        public String TargetBindUserId
        {
            get { return targetBindUserId; }
            set { targetBindUserId = value; }
        }

    }
}
