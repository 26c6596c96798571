/*
 * One popup button, linked to its popup by popupId, with a label, a style string, a click event,
 * and a web URL with its parameter string.
 */
namespace LANTAVO.Desktop.RestfulService.DmpPlan
{
    public class DmpPlanTriggerPopupBtn
    {
        public long id { get; set; }
        public long popupId { get; set; }
        public string btn { get; set; }
        public string btnStyle { get; set; }
        public string clickEvent { get; set; }
        public string webUrl { get; set; }
        public string webParam { get; set; }
        public string createTime { get; set; }
        public string updateTime { get; set; }
    }
}
