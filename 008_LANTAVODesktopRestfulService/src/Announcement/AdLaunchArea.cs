/*
 * Lists the ad placement areas, numbered explicitly from 0 to 5.
 */
namespace LANTAVO.Desktop.RestfulService.Announcement
{
    public enum AdLaunchArea
    {
        ScpMain = 0,
        IssueLamp = 1,
        KbSearch = 2,
        SimCustomer = 3,
        SimService = 4,
        MainFunctionAreaAllianceBanner = 5,
    }
}
