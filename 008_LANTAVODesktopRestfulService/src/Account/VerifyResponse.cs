/*
 * Verify response that adds no members to ResponseBase.
 */
namespace LANTAVO.Desktop.RestfulService.Account
{
    public class VerifyResponse:ResponseBase
    {
	
    }
}
