/*
 * Request for a verification message, holding a user name, verify mode, customer code and a free
 * Data string, each a virtual property over its own field.
 */
namespace LANTAVO.Desktop.RestfulService.Account
{
    public class VerifyMessageRequest
    {
        private string userName;
        public virtual string UserName
        {
            get { return userName; }
            set { userName = value; }
        }  
      
        /// <summary>
        /// VerifyMode is a string, so the allowed modes are not fixed here.
        /// </summary>
        private string verifyMode;
        public virtual string VerifyMode
        {
            get { return verifyMode; }
            set { verifyMode = value; }
        }      
        private string customerCode;
        public virtual string CustomerCode
        {
            get { return customerCode; }
            set { customerCode = value; }
        }
        private string data;
        public virtual string Data
        {
            get { return data; }
            set { data = value; }
        }
 
    }
}
