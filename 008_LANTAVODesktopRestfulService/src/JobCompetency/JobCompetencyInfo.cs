/*
 * Carries one job competency with a name per language, a chosen display name and two selection
 * flags, one for the competency itself and one for interest.
 */
namespace LANTAVO.Desktop.RestfulService.JobCompetency
{
    public class JobCompetencyInfo
    {
        public string CompetencyId { get; set; }
        public string Name_CN { get; set; }
        public string Name_TW { get; set; }
        public string Name_VN { get; set; }
        public string Name_TH { get; set; }
        public string Name_US { get; set; }

        public string DisplayName { get; set; }

        public bool IsCheck { get; set; }

        public bool JobCompetencyOfInterestIsCheck { get; set; }
    }
}
