/*
 * Plain pair of key and value strings, both defaulting to null.
 */
using Newtonsoft.Json;


namespace LANTAVO.Desktop.RestfulService.DmpPlan
{
    public class DmpPlanTriggerPopupBtnParam
    {
        public string key { get; set; }
        public string value { get; set; }
    }
}
