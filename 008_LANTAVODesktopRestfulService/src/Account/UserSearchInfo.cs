namespace LANTAVO.Desktop.RestfulService.Account
{
    /// <summary>
    /// One user found by the company user search.
    /// </summary>
    public class UserSearchInfo
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string NickName { get; set; }

        public string NoteName { get; set; }

        public string Email { get; set; }

        public string Phone { get; set; }

        public string CellPhone { get; set; }

        public string Company { get; set; }
    }
}
