/*
 * Request for binding an e-service user, carrying login, contact, product, service code and target
 * bind user values. Every property is virtual, so a subclass may override it. The base
 * implementations only pass values to and from private fields, without checks.
 */
using System;

namespace LANTAVO.Desktop.RestfulService.Account
{
    public class EServiceUserBindRequest
    {
        /// <summary>
        /// 登录ID
        /// </summary>
        private String eServiceUserName;
        public virtual String EServiceUserName
        {
            get { return eServiceUserName; }
            set { eServiceUserName = value; }
        }


        /// <summary>
        /// 账户昵称 account
        /// </summary>
        private String nickName;
        public virtual String NickName
        {
            get { return nickName; }
            set { nickName = value; }
        }

        /// <summary>
        /// 移动电话
        /// </summary>
        private String telephone;
        public virtual String Telephone
        {
            get { return telephone; }
            set { telephone = value; }
        }

        /// <summary>
        /// 电子邮箱
        /// </summary>
        private String mail;
        public virtual String Mail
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
        /// This request has no AccountSet or CustomerCode member. ServiceCode is its only
        /// service-side identifier.
        /// </summary>
        public virtual String ProductCode
        {
            get { return productCode; }
            set { productCode = value; }
        }

        /// <summary>
        /// 产品版本号
        /// </summary>
        private String productVersion;
        public virtual String ProductVersion
        {
            get { return productVersion; }
            set { productVersion = value; }
        }

        /// <summary>
        /// 服务企业代码 serviceCode
        ///  这个值也会根据不同的用户类型传不同的值，ERP时节点登入ID，EAM为账套，CloudACD和CloudCRM就传客户客服代码
        /// </summary>
        private String serviceCode;
        /// <summary>
        /// No check ties this value to ProductCode or to any user type here, so any string is
        /// accepted.
        /// </summary>
        public virtual String ServiceCode
        {
            get { return serviceCode; }
            set { serviceCode = value; }
        }

        /// <summary>
        /// targetBindUserId
        /// </summary>
        private String targetBindUserId;

        /// <summary>
        /// Like the other fields, it is null until assigned. Nothing links it to EServiceUserName.
        /// </summary>
        public virtual String TargetBindUserId
        {
            get { return targetBindUserId; }
            set { targetBindUserId = value; }
        }
    }
}
