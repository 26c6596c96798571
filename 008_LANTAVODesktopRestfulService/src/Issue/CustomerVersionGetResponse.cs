/*
 * Empty response type that derives everything from ResponseBase.
 */
namespace LANTAVO.Desktop.RestfulService.Issue
{
    public class CustomerVersionGetResponse : ResponseBase
    {
    }
}
