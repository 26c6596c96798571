namespace LANTAVO.Desktop.RestfulService.Account.Model
{
    /// <summary>
    /// A user's own settings and contact details as the user service keeps them.
    /// </summary>
    public class UserPersonalInfo
    {
        public string Name { get; set; }

        public string TelePhone { get; set; }

        public string CellPhone { get; set; }

        public string Email { get; set; }

        public string Language { get; set; }

        public string JobCompetencyId { get; set; }

        public string JobCompetencyOfInterestId { get; set; }

        public string JobSelectTime { get; set; }
    }
}
