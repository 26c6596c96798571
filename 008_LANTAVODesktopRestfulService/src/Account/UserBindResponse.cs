/*
 * Bind response that adds no members to ResponseBase.
 */
namespace LANTAVO.Desktop.RestfulService.Account
{
    public class UserBindResponse : ResponseBase
    {
	
    }
}
