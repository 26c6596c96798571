/*
 * Holds one image verification challenge: a nullable serial number, the image as a string, an
 * expiry and the code. The properties only pass values to and from their fields.
 */
using System;

namespace LANTAVO.Desktop.RestfulService.Account
{
    public class ImageVerifyInfo
    {

        /// <summary>
        /// 图片流水号
        /// </summary>
        private Nullable<long> sid;

        /// <summary>
        /// Nullable, so a missing serial number stays null instead of turning into 0.
        /// </summary>
        public Nullable<long> Sid
        {
            get
            {
                return this.sid;
            }
            set
            {
                this.sid = value;
            }
        }

        /// <summary>
        /// 图片Base64字符串
        /// </summary>
        private string image;

        public string Image
        {
            get
            {
                return this.image;
            }
            set
            {
                this.image = value;
            }
        }

        /// <summary>
        /// 验证码有效时间
        /// </summary>
        private string expireTime;

        /// <summary>
        /// Kept as text. Nothing here parses it or compares it with the current time, so this class
        /// cannot tell whether the code has expired.
        /// </summary>
        public string ExpireTime
        {
            get
            {
                return this.expireTime;
            }
            set
            {
                this.expireTime = value;
            }
        }

        /// <summary>
        /// 验证码
        /// </summary>
        private string code;

        public string Code
        {
            get
            {
                return this.code;
            }
            set
            {
                this.code = value;
            }
        }
    }
}
