/*
 * Request model for a WeChat login, pairing the WechatUserInfo profile with a token seed string,
 * each in a private field behind a virtual property.
 */
using LANTAVO.Desktop.Domain.Model;

namespace LANTAVO.Desktop.RestfulService.Authentication
{
    public class WechatAuthorizeRequest
    {
        private WechatUserInfo wechatUserInfo;

        public virtual WechatUserInfo WechatUserInfo
        {
            get { return wechatUserInfo; }
            set { wechatUserInfo = value; }
        }

        private string tokenSeed;

        public virtual string TokenSeed
        {
            get { return tokenSeed; }
            set { tokenSeed = value; }
        }
    }
}
