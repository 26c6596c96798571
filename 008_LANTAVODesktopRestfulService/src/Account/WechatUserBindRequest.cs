/*
 * Holds two strings for a bind request: the WeChat user info data as a single string and the id of
 * the target user, both null until set.
 */
namespace LANTAVO.Desktop.RestfulService.Account
{
    public class WechatUserBindRequest
    {
        private string wechatUserInfoData;

        public string WechatUserInfoData
        {
            get { return wechatUserInfoData; }
            set { wechatUserInfoData = value; }
        }
        private string targetBindUserId;

        public string TargetBindUserId
        {
            get { return targetBindUserId; }
            set { targetBindUserId = value; }
        }
    }
}
