/*
 * Check response that declares nothing beyond ResponseBase.
 */
namespace LANTAVO.Desktop.RestfulService.Account
{
    public class UserInfoInputCheckResponse:ResponseBase
    {
	
    }
}
