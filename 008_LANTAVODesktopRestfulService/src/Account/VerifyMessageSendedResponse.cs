/*
 * Adds to ResponseBase a RequestId backed by an internal field and a UserId auto-property.
 */
namespace LANTAVO.Desktop.RestfulService.Account
{
    public class VerifyMessageSendedResponse:ResponseBase
    {
        internal string requestId;

        public virtual string RequestId
        {
            get { return requestId; }
            set { requestId = value; }
        }
        public string UserId { get; set; }
    }
}
