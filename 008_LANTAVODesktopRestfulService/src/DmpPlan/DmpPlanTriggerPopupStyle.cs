/*
 * Style values as strings for font size, color, text alignment, weight and decoration, background
 * and border colors, plus an optional border radius that stays null when absent.
 */
using Newtonsoft.Json;

namespace LANTAVO.Desktop.RestfulService.DmpPlan
{
    public class DmpPlanTriggerPopupStyle
    {
        public string fontSize { get; set; }
        public string color { get; set; }
        public string textAlign { get; set; }
        public string fontWeight { get; set; }
        public string textDecoration { get; set; }
        public string backgroundColor { get; set; }
        public string borderColor { get; set; }
        public int? borderRadius { get; set; }
    }
}
