/*
 * ResponseBase subclass adding a single IsIdenticalUser flag, held in a private field behind a
 * virtual property.
 */
namespace LANTAVO.Desktop.RestfulService.Account
{
    public class UserCheckResponse : ResponseBase
    {

        private bool isIdenticalUser;

        public virtual bool IsIdenticalUser
        {
            get
            {
                return this.isIdenticalUser;
            }
            set
            {
                this.isIdenticalUser = value;
            }
        }
    }
}
