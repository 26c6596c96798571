/*
 * Holds a signed-in user's profile as plain mutable properties, each a virtual pass-through to a
 * private field with no validation. Unlike the customer and product classes it carries no
 * [Serializable] attribute.
 */
using System.Collections.Generic;

namespace LANTAVO.Desktop.Domain.Model
{
    public class UserBasicInfo
    {
        public virtual string UserName
        {
            set { userName = value; }
            get { return userName; }
        }

        public virtual string NickName
        {
            set { nickName = value; }
            get { return nickName; }
        }

        public virtual string Cellphone
        {
            set { cellphone = value; }
            get { return cellphone; }
        }

        public virtual string CellphoneTw
        {
            set { cellphoneTw = value; }
            get { return cellphoneTw; }
        }

        public virtual string Mail
        {
            set { mail = value; }
            get { return mail; }
        }

        public virtual string UserId
        {
            set { userId = value; }
            get { return userId; }
        }

        /// <summary>
        /// Returns the stored list itself, so adding to it changes this object's roles; it is null
        /// until assigned.
        /// </summary>
        public virtual List<string> Roles
        {
            set { roles = value; }
            get { return roles; }
        }

        public virtual string HeadImage
        {
            set
            {
                headImage = value;
            }
            get
            {
                return headImage;
            }
        }

        public virtual string Workno
        {
            set
            {
                workno = value;
            }
            get
            {
                return workno;
            }
        }

        /// <summary>
        /// Kept as text with no parsing; the format is whatever the caller stores.
        /// </summary>
        public virtual string JobSelectTime
        {
            set
            {
                jobSelectTime = value;
            }
            get
            {
                return jobSelectTime;
            }
}
#region

        /// <summary>
        /// Backing fields; all start as null, so readers must handle an unset value, including a
        /// null Roles list.
        /// </summary>
        private string userId;
        private string userName;
        private string nickName;
        private string cellphone;
        private string cellphoneTw;
        private string mail;
        private List<string> roles;
        private string headImage;
        private string workno;
        private string jobSelectTime;

        #endregion
    }
}
