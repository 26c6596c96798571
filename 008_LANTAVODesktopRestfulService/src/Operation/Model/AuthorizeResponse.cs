/*
 * Holds four strings (access token, customer code, user id and service code) behind get/set method
 * pairs instead of C# properties. The setters store the value as given with no checks. Unlike the
 * other response models here, this class does not derive from ResponseBase.
 */
namespace LANTAVO.Desktop.RestfulService.Operation.Model {
    public class AuthorizeResponse {
        private string accessToken;
        private string customerCode;
        private string userId;
        private string serviceCode;

        public string getAccessToken() {
            return accessToken;
        }

        public void setAccessToken(string accessToken) {
            this.accessToken = accessToken;
        }

        public string getCustomerCode() {
            return customerCode;
        }

        public void setCustomerCode(string customerCode) {
            this.customerCode = customerCode;
        }

        public string getUserId() {
            return userId;
        }

        public void setUserId(string userId) {
            this.userId = userId;
        }
        public string getServiceCode() {
            return serviceCode;
        }

        public void setServiceCode(string serviceCode) {
            this.serviceCode = serviceCode;
        }

    }
}
