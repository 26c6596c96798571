/*
 * Plain data holder for a staff user, with five settable string properties and no logic.
 */
namespace LANTAVO.Desktop.RestfulService.Issue
{
    public class StaffUserInfo
    {
        public string userId { get; set; }
        public string fullName { get; set; }
        public string workNo { get; set; }
        public string itCode { get; set; }
        public string email { get; set; }
    }
}
