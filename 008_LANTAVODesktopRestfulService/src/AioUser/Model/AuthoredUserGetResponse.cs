/*
 * Response envelope for the IAM login, adding the AuthoredUser payload to the inherited Code and
 * ErrMsg.
 */
namespace LANTAVO.Desktop.RestfulService.AioUser.Model
{
    public class AuthoredUserGetResponse : ResponseBase
    {
        #region Constructor

        #endregion Constructor

        #region Property

        public AuthoredUser AuthoredUser { get; set; }

        #endregion Property
    }
}
