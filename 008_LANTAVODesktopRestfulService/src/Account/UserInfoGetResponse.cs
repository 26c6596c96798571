/*
 * Response model that adds one virtual UserBasicInfo property, null until set, to ResponseBase.
 */
using LANTAVO.Desktop.Domain.Model; 

namespace LANTAVO.Desktop.RestfulService.Account
{
    public class UserInfoGetResponse : ResponseBase
    {       
        private UserBasicInfo userBasicInfo;
        public virtual UserBasicInfo UserBasicInfo
        {
            get { return userBasicInfo; }
            set { userBasicInfo = value; }
        }
    }
}
