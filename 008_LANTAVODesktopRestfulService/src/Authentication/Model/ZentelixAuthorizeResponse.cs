/*
 * Response model carrying an error flag, an error code and text, a token and a StaffAccount
 * result.
 */
namespace LANTAVO.Desktop.RestfulService.Authentication.Model
{
    public class ZentelixAuthorizeResponse
    {
        private bool error;

        public virtual bool Error
        {
            get { return error; }
            set { error = value; }
        }

        private string errCode;

        public virtual string ErrCode
        {
            get { return errCode; }
            set { errCode = value; }
        }

        private string errInfo;

        public virtual string ErrInfo
        {
            get { return errInfo; }
            set { errInfo = value; }
        }

        private StaffAccount result;

        public virtual StaffAccount Result
        {
            get { return result; }
            set { result = value; }
        }

        private string token;

        public virtual string Token
        {
            get { return token; }
            set { token = value; }
        }

        /// <summary>
        /// StaffAccount is a second name for Result: both read and write the same result field, so
        /// setting either one replaces what the other returns.
        /// </summary>
        public virtual StaffAccount StaffAccount
        {
            get { return result; }
            set { result = value; }
        }
    }
}
