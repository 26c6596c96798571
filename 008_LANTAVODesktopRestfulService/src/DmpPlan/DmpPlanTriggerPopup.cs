/*
 * Popup settings of a plan, linked by planId: background picture URL, title and content with their
 * style strings, position, and the popup's buttons.
 */
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.DmpPlan
{
    public class DmpPlanTriggerPopup
    {
        public long id { get; set; }
        public long planId { get; set; }
        public string bgPicUrl { get; set; }
        public string title { get; set; }
        public string titleStyle { get; set; }
        public string content { get; set; }
        public string contentStyle { get; set; }
        public string position { get; set; }
        public string createTime { get; set; }
        public string updateTime { get; set; }
        /// <summary>
        /// The button list is not pre-created and stays null when the payload omits it.
        /// </summary>
        public List<DmpPlanTriggerPopupBtn> dmpPlanTriggerPopupBtns { get; set; }
    }
}
