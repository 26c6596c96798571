/*
 * Carries a list of ERP program entries together with a separate total count.
 */
using System.Collections.Generic;
using LANTAVO.Desktop.RestfulService.Issue;

namespace LANTAVO.Desktop.RestfulService.KnowledgeBase.Model
{
    public class ErpProgramGetResponse
    {
        public List<ErpProgramData> ErpPrograms { get; set; }
        public int TotalCount { get; set; }
    }
}
