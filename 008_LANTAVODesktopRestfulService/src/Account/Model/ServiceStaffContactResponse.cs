/*
 * Response with two public contact fields: one for the salesman contact and one for the customer
 * service contact.
 */
namespace LANTAVO.Desktop.RestfulService.Account.Model
{
    public class ServiceStaffContactResponse : ResponseBase
    {
        public ServiceStaffContactInfo salesmanContact;

        public ServiceStaffContactInfo customerServiceContact;
    }
}
