/*
 * Defines five option enums and a service interface with one asynchronous call, which takes three
 * long ids and a token.
 */
using System.Threading.Tasks;
using RestSharp;

namespace LANTAVO.Desktop.RestfulService.DmpPlan
{
    public enum DmpPlanBtnClickEventType
    {
        CLOSE_POPUP,
        SPECIFY_PAGE,
        CUSTOM_LINK
    }

    public enum JoinLimitType
    {
        ONCE,
        MORE
    }

    public enum PopupPosition
    {
        CENTER_BLOCK,
        TOP_RIGHT
    }

    public enum TimingType
    {
        SINGLE,
        REPEAT,
        COMPLETION
    }

    /// <summary>
    /// Members run from the largest unit to the smallest, so their implicit values rise from YEAR
    /// at 0 to SECOND at 7.
    /// </summary>
    public enum UnitType
    {
        YEAR,
        QUARTER,
        MONTH,
        WEEK,
        DAY,
        HOUR,
        MINUTE,
        SECOND
    }

    public interface IDmpPlanService
    {
        //获取dmp的活动详情
        Task<IRestResponse<ResponseBaseV2>> GetDmpPlanInfo(long planId, long eid, long sid, string token);
    }
}
