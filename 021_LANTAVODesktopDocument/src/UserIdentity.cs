/*
 * Login identity used by TokenProvider: a user name that also serves as the token cache key, a
 * password and a password hash.
 */
namespace LANTAVO.Desktop.Document
{
    public class UserIdentity
    {
        private string _pwdHash;
        private string _userName;
        private string _password;

        /// <summary>
        /// Internal, so only code in this assembly creates identities; user name and password are
        /// fixed here while the hash can be replaced through its setter.
        /// </summary>
        internal UserIdentity(string userName, string password, string pwdHash)
        {
            this._userName = userName;
            this._password = password;
            this._pwdHash = pwdHash;
        }

        /// <summary>
        /// TokenProvider sends this value as "pwdhash" in the login body.
        /// </summary>
        public string PwdHash
        {
            get
            {
                return this._pwdHash;
            }
            set
            {
                this._pwdHash = value;
            }
        }

        public string UserName
        {
            get
            {
                return this._userName;
            }
        }

        public string Password
        {
            get
            {
                return this._password;
            }
        }
    }
}
