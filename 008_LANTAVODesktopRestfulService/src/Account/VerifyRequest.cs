/*
 * Carries a verify code, a request id, a verify mode and an account as virtual string properties
 * over private fields, with no checks.
 */
namespace LANTAVO.Desktop.RestfulService.Account
{
    public class VerifyRequest
    {       
        private string verifyCode;
        public virtual string VerifyCode
        {
            get { return verifyCode; }
            set { verifyCode = value; }
        } 
     
        /// <summary>
        /// RequestId is a plain string here, and this class does not link it to any earlier
        /// response.
        /// </summary>
        private string requestId;
        public virtual string RequestId
        {
            get { return requestId; }
            set { requestId = value; }
        }
              
        private string verifyMode;
        public virtual string VerifyMode
        {
            get { return verifyMode; }
            set { verifyMode = value; }
        }
              
        private string account;
        public virtual string Account
        {
            get { return account; }
            set { account = value; }
        }      
    }
}
