/*
 * Data model pairing a user ID with one role name, each stored in a private field behind a virtual
 * get/set property.
 */
namespace LANTAVO.Desktop.RestfulService.Authentication.Model
{
    public class UserRole
    {
        private string userId;

        public virtual string UserId
        {
            get { return userId; }
            set { userId = value; }
        }

        private string role;

        public virtual string Role
        {
            get { return role; }
            set { role = value; }
        }
    }
}
