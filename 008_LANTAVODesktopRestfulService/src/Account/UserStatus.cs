namespace LANTAVO.Desktop.RestfulService.Account
{
    /// <summary>
    /// The status of one user as the user status query returns it.
    /// </summary>
    public class UserStatus
    {
        public string UserId { get; set; }

        public int Status { get; set; }
    }
}
