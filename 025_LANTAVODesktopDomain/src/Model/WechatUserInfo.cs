/*
 * Holds a WeChat user's profile as plain mutable properties, each a virtual pass-through to a
 * private field with no conversion or checks. Numeric fields start at 0 and strings at null, so an
 * unset number cannot be told apart from an explicit zero.
 */
namespace LANTAVO.Desktop.Domain.Model
{
    public class WechatUserInfo
    {
        /// <summary>
        /// An int flag rather than a bool; any value is accepted as stored.
        /// </summary>
        public virtual int Subscribe
        {
            set { subscribe = value; }
            get { return subscribe; }
        }

        public virtual string Openid
        {
            set { openid = value; }
            get { return openid; }
        }

        public virtual string Nickname
        {
            set { nickname = value; }
            get { return nickname; }
        }

        /// <summary>
        /// Sex is a string here, while Subscribe and Groupid are ints; no mapping between forms is
        /// done.
        /// </summary>
        public virtual string Sex
        {
            set { sex = value; }
            get { return sex; }
        }

        public virtual string Language
        {
            set { language = value; }
            get { return language; }
        }

        public virtual string City
        {
            set { city = value; }
            get { return city; }
        }

        public virtual string Province
        {
            set { province = value; }
            get { return province; }
        }

        public virtual string Country
        {
            set { country = value; }
            get { return country; }
        }

        public virtual string Headimgurl
        {
            set { headimgurl = value; }
            get { return headimgurl; }
        }

        /// <summary>
        /// A long stored as given; no unit or time-zone conversion takes place in this class.
        /// </summary>
        public virtual long Subscribe_time
        {
            set { subscribe_time = value; }
            get { return subscribe_time; }
        }

        public virtual string Remark
        {
            set { remark = value; }
            get { return remark; }
        }

        /// <summary>
        /// Defaults to 0 until assigned.
        /// </summary>
        public virtual int Groupid
        {
            set { groupid = value; }
            get { return groupid; }
        }

        #region

        private int subscribe;
        private string openid;
        private string nickname;
        private string sex;
        private string language;
        private string city;
        private string province;
        private string country;
        private string headimgurl;
        private long subscribe_time;
        private string remark;
        private int groupid;

        #endregion
    }
}
