/*
 * Wraps a list of CustomerUserInfo in one property; the list is null until assigned, because
 * nothing here creates it.
 */
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.Account.Model
{
    public class CustomerUserResponse
    {
        private List<CustomerUserInfo> customerUserInfo;

        public List<CustomerUserInfo> CustomerUserInfo
        {
            get { return customerUserInfo; }
            set { customerUserInfo = value; }
        }
    }
}
