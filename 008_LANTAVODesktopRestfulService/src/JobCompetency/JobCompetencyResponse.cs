/*
 * Extends ResponseBase with a competency list that the constructor creates empty, so the list is
 * non-null until it is replaced.
 */
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.JobCompetency
{
    public class JobCompetencyResponse : ResponseBase
    {
        public JobCompetencyResponse()
        { 
            JobCompetencyInfoList = new List<JobCompetencyInfo>();
        }
        public List<JobCompetencyInfo> JobCompetencyInfoList { get; set; }
    }
}
