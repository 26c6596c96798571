namespace LANTAVO.Desktop.RestfulService.Account
{
    /// <summary>
    /// A user of the customer with the role the user holds there; Manager and SuperUser are the
    /// two permission flags read with RoleId.
    /// </summary>
    public class CustomerUserInfo
    {
        public string UserId { get; set; }

        public string RoleId { get; set; }

        public string RoleName { get; set; }

        public bool Manager { get; set; }

        public bool SuperUser { get; set; }
    }
}
