/*
 * Response model that adds one virtual CustomerBasicInfo property to what ResponseBase carries;
 * the property stays null until set.
 */
using LANTAVO.Desktop.Domain.Model;

namespace LANTAVO.Desktop.RestfulService.Account.Model
{
    public class CustomerInfoGetResponse : ResponseBase
    {       
        private CustomerBasicInfo customerBasicInfo;
        public virtual CustomerBasicInfo CustomerBasicInfo
        {
            get { return customerBasicInfo; }
            set { customerBasicInfo = value; }
        }
    }
}
