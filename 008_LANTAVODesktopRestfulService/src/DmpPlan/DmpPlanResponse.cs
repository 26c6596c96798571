/*
 * Response holding one plan. DmpPlanInfo creates an empty DmpPlan on first read, so reading it
 * never gives null, even after null is assigned.
 */
namespace LANTAVO.Desktop.RestfulService.DmpPlan
{
    public class DmpPlanResponse : ResponseBase
    {
        private DmpPlan _dmpPlanInfo;
        public DmpPlan DmpPlanInfo
        {
            get
            { 
                if (_dmpPlanInfo == null)
                {
                    _dmpPlanInfo = new DmpPlan();
                }
                return _dmpPlanInfo; 
            }
            set { _dmpPlanInfo = value; }
        }
    }
}
