/*
 * Carries the user name, cellphone and mail values to be checked, as virtual string properties
 * over private fields. This class does no checking itself and leaves unset values null.
 */
namespace LANTAVO.Desktop.RestfulService.Account
{
    public class UserInfoInputCheckRequest
    {       
        private string userName;
        public virtual string UserName
        {
            get { return userName; }
            set { userName = value; }
        }
    
        private string cellphone;
        public virtual string Cellphone
        {
            get { return cellphone; }
            set { cellphone = value; }
        }
           
        private string mail;
        public virtual string Mail
        {
            get { return mail; }
            set { mail = value; }
        }        
    }
}
