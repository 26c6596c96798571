/*
 * Response model that extends ResponseBase with a single EServiceLoginResponse payload, held in a
 * private field behind a plain get/set property with no extra logic.
 */
namespace LANTAVO.Desktop.RestfulService.Authentication
{
    /// <summary>
    /// EService授权返回
    /// </summary>
    public class EServiceAuthorizeResponse : ResponseBase
    {
        private EServiceLoginResponse eServiceLoginResponse;

        public EServiceLoginResponse EServiceLoginResponse
        {
            get
            {
                return eServiceLoginResponse;
            }
            set
            {
                eServiceLoginResponse = value;
            }
        }
    }
}
