namespace LANTAVO.Desktop.RestfulService.Account.Model
{
    /// <summary>
    /// A contact person (salesman or customer service) of the customer.
    /// </summary>
    public class ServiceStaffContactInfo
    {
        public string Name { get; set; }

        public string Phone { get; set; }
    }
}
