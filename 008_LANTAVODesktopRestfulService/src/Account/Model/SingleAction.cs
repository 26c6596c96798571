/*
 * Forms the lowest level of a tree in which SinglePlatform holds SingleApp items, each app holds
 * SingleModule items and each module holds these actions. An action carries ids, a name, URI and
 * URN strings and an IsAllow flag.
 */
namespace LANTAVO.Desktop.RestfulService.Account.Model
{
    public class SingleAction
    {
        private string sid;
        public string Sid
        {
            get { return sid; }
            set { sid = value; }
        }

        private string actionId;
        public string ActionId
        {
            get { return actionId; }
            set { actionId = value; }
        }

        private string actionName;
        public string ActionName
        {
            get { return actionName; }
            set { actionName = value; }
        }

        private string actionUri;
        public string ActionUri
        {
            get { return actionUri; }
            set { actionUri = value; }
        }

        private string actionUrn;
        public string ActionUrn
        {
            get { return actionUrn; }
            set { actionUrn = value; }
        }

        /// <summary>
        /// IsAllow defaults to false; this class does not combine it with the flag on the module or
        /// app above it.
        /// </summary>
        private bool isAllow;
        public bool IsAllow
        {
            get { return isAllow; }
            set { isAllow = value; }
        }

    }
}
