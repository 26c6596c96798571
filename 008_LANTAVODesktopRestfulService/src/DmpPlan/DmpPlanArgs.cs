/*
 * Event arguments carrying a popup button and a plan id, both set by the constructor and still
 * settable afterwards.
 */
using System;

namespace LANTAVO.Desktop.RestfulService.DmpPlan
{
    public class DmpPlanArgs : EventArgs
    {
        public DmpPlanArgs(DmpPlanTriggerPopupBtn dmpPlan, long dmpPlanId)
        {
            DmpPlanTriggerInfo = dmpPlan;
            DmpPlanId = dmpPlanId;
        }
        public DmpPlanTriggerPopupBtn DmpPlanTriggerInfo { get; set; }
        public long DmpPlanId { get; set; }
    }
}
