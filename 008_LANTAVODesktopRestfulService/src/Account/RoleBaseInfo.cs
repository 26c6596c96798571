namespace LANTAVO.Desktop.RestfulService.Account
{
    /// <summary>
    /// One role a customer's user can be given.
    /// </summary>
    public class RoleBaseInfo
    {
        public string RoleId { get; set; }

        public string RoleName { get; set; }
    }
}
