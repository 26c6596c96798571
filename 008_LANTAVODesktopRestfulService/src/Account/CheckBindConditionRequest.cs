/*
 * Request for a bind condition check that carries a user name and a numeric source user type. Both
 * are virtual properties that store exactly what they are given.
 */
namespace LANTAVO.Desktop.RestfulService.Account
{
    public class CheckBindConditionRequest
    {


        private string userName;
        public virtual string UserName
        {
            get
            {
                return this.userName;
            }
            set
            {
                this.userName = value;
            }
        }

        /// <summary>
        /// This is a raw int, so 0 or any code outside the documented set passes through unchecked.
        /// </summary>
        private int sourceUserType;
        /// <summary>
        /// 1-AD   2-ERP  3-EAM
        /// </summary>
        public virtual int SourceUserType
        {
            get
            {
                return this.sourceUserType;
            }
            set
            {
                this.sourceUserType = value;
            }
        }
    }
}
