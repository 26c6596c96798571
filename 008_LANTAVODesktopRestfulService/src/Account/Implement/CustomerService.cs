/*
 * Wraps the remote customer and user service calls for the desktop client. Each method builds a
 * URL from a base address held in ApplicationParameter plus a fixed path, attaches any inputs
 * either as a dictionary of query values or by pasting them into the path text, and hands the
 * result to a new RestAsyncExecuter typed for the expected response. No method awaits or inspects
 * the result; each returns the executer's task, so the caller decides when to wait and how to read
 * the IRestResponse. The class holds no state, so calls are independent and may run in any order.
 */
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.RestfulService.Account.Model;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService.Account.Implement
{
    public class CustomerService : ICustomerService
    {
        /// <summary>
        /// Sends customerCode, userId and accessToken as three query values through
        /// ExecuteGetQueryParamTask rather than placing them in the path.
        /// </summary>
        public Task<IRestResponse<CustomerInfoGetResponse>> GetCustomerInfoByCustomerCode(string customerCode, string userId, string accessToken)
        {
            string path = ApplicationParameter.UserServiceSApi + "/api/GetCustomerInfoByCustomerCode";
            Dictionary<string, string> querys = new Dictionary<string, string>();
            querys.Add("customerCode", customerCode);
            querys.Add("userId", userId);
            querys.Add("accessToken", accessToken);
            var executer = new RestAsyncExecuter<CustomerInfoGetResponse>(path);
            return executer.ExecuteGetQueryParamTask(querys);
        }

        /// <summary>
        /// Shorthand for the four-argument overload with productCode and language both empty. For
        /// userId u1 and token t, the path becomes base +
        /// /api/u1/CustomerInfo?product=&amp;accessToken=t&amp;language=.
        /// </summary>
        public Task<IRestResponse<CustomerInfoGetResponse>> GetCustomerInfoByUserId(string accessToken, string userId)
        {
            string language = "";
            string productCode = "";
            return GetCustomerInfoByUserId(accessToken, userId, productCode, language);
        }
        /// <summary>
        /// Builds the whole query string by concatenation and calls ExecuteGetTask, so the values
        /// enter the path string as passed. For example, userId u1, productCode P, token t and the
        /// default language give base +
        /// /api/u1/CustomerInfo?product=P&amp;accessToken=t&amp;language=.
        /// </summary>
        public Task<IRestResponse<CustomerInfoGetResponse>> GetCustomerInfoByUserId(string accessToken, string userId, string productCode ,string language = "")
        {
            string path = ApplicationParameter.UserServiceSApi + "/api/" + userId + "/CustomerInfo?product=" + productCode + "&accessToken=" + accessToken + "&language=" + language;
            var executer = new RestAsyncExecuter<CustomerInfoGetResponse>(path);
            return executer.ExecuteGetTask();
        }

        /// <summary>
        /// Lists customers from the ActiveCustomers path, which, unlike most paths here, has no
        /// /api prefix.
        /// </summary>
        public Task<IRestResponse<List<Customer>>> GetCustomers(string userId, string accessToken)
        {
            string path = ApplicationParameter.UserServiceSApi + "/ActiveCustomers";
            Dictionary<string, string> querys = new Dictionary<string, string>();
            querys.Add("userId", userId);
            querys.Add("accessToken", accessToken);
            var executer = new RestAsyncExecuter<List<Customer>>(path);
            return executer.ExecuteGetQueryParamTask(querys);
        }

        /// <summary>
        /// Looks up one customer by service code; the response type is a single Customer, not a
        /// list.
        /// </summary>
        public Task<IRestResponse<Customer>> GetCustomer(string serviceCode, string accessToken)
        {
            string path = ApplicationParameter.UserServiceSApi + "/api/customerByServiceCode";
            Dictionary<string, string> querys = new Dictionary<string, string>();
            querys.Add("serviceCode", serviceCode);
            querys.Add("accessToken", accessToken);
            var executer = new RestAsyncExecuter<Customer>(path);
            return executer.ExecuteGetQueryParamTask(querys);
        }

        /// <summary>
        /// userId goes into the path, and the token is sent under the query key token rather than
        /// accessToken, which most other methods here use.
        /// </summary>
        public Task<IRestResponse<StaffUserInfo>> GetStaffAgentByUserId(string accessToken, string userId)
        {
            string path = ApplicationParameter.UserServiceSApi + "/api/" + userId + "/staffAgent";
            Dictionary<string, string> querys = new Dictionary<string, string>();
            querys.Add("token", accessToken);
            var executer = new RestAsyncExecuter<StaffUserInfo>(path);
            return executer.ExecuteGetQueryParamTask(querys);
        }

        /// <summary>
        /// Uses the same query keys as GetCustomer, but the endpoint path differs and the result is
        /// a list of CustomerServiceInfo.
        /// </summary>
        public Task<IRestResponse<List<CustomerServiceInfo>>> GetCustomerServiceInfo(string serviceCode, string accessToken)
        {
            string path = ApplicationParameter.UserServiceSApi + "/api/getCustomerServiceInfo";
            Dictionary<string, string> querys = new Dictionary<string, string>();
            querys.Add("serviceCode", serviceCode);
            querys.Add("accessToken", accessToken);
            var executer = new RestAsyncExecuter<List<CustomerServiceInfo>>(path);
            return executer.ExecuteGetQueryParamTask(querys);
        }
        
        /// <summary>
        /// condition is sent as the query value condition, beside the token.
        /// </summary>
        public Task<IRestResponse<List<CustomerUserInfo>>> GetCustomerAllUserInfo(string serviceCode, string condition, string accessToken)
        {
            // This call goes to the authentication service base address, not the user service,
            // with serviceCode as the last path segment.
            string path = ApplicationParameter.AuthencationServiceApi + "/es/user/customer/service/code/" + serviceCode;
            Dictionary<string, string> querys = new Dictionary<string, string>();
            querys.Add("condition", condition);
            querys.Add("accessToken", accessToken);
            var executer = new RestAsyncExecuter<List<CustomerUserInfo>>(path);
            return executer.ExecuteGetQueryParamTask(querys);
        }

        public Task<IRestResponse<List<RoleBaseInfo>>> GetCustomerAllRoleInfo(string accessToken)
        {
            // Also uses the authentication service base address; the request URL is the fixed path
            // alone, sent with ExecuteGetTask.
            string path = ApplicationParameter.AuthencationServiceApi + "/info/role/customer";        
            var executer = new RestAsyncExecuter<List<RoleBaseInfo>>(path);
            return executer.ExecuteGetTask();
        }

        public Task<IRestResponse<CustomerServiceInfo>> CustomerServiceInfo(string serviceCode, string productCode, string accessToken)
        {
            // serviceCode and productCode both become path segments, in that order, and only the
            // token is a query value. For S1 and P1, the path ends /api/customerserviceinfo/S1/P1.
            string path = ApplicationParameter.UserServiceSApi + "/api/customerserviceinfo/" + serviceCode + "/" + productCode;
            Dictionary<string, string> querys = new Dictionary<string, string>();
            querys.Add("accessToken", accessToken);
            var executer = new RestAsyncExecuter<CustomerServiceInfo>(path);
            return executer.ExecuteGetQueryParamTask(querys);
        }

        public Task<IRestResponse<SimpleResponse>> GetWaitingTime(string serviceRegion, string serviceCode, string productCode)
        {
            // Appends the three values after their keys in a fixed order. For region R, service S
            // and product P, it yields base +
            // /customerService/settings/waitingTime/find?serviceRegion=R&serviceCode=S&productCode=P,
            // with no token.
            StringBuilder builder = new StringBuilder(ApplicationParameter.UserServiceSApi);
            builder.Append("/customerService/settings/waitingTime/find");
            builder.Append("?serviceRegion=");
            builder.Append(serviceRegion);
            builder.Append("&serviceCode=");
            builder.Append(serviceCode);
            builder.Append("&productCode=");
            builder.Append(productCode);
            var executer = new RestAsyncExecuter<SimpleResponse>(builder.ToString());
            return executer.ExecuteGetTask();
        }

        public Task<IRestResponse<ServiceStaffContactResponse>> CheckCustomerContactExpired(string serviceCode, string productCode)
        {
            // Follows the same pattern as GetWaitingTime, with serviceCode and then productCode
            // appended to /customerContact.
            StringBuilder builder = new StringBuilder(ApplicationParameter.UserServiceSApi);
            builder.Append("/customerContact");
            builder.Append("?serviceCode=");
            builder.Append(serviceCode);
            builder.Append("&productCode=");
            builder.Append(productCode);
            var executer = new RestAsyncExecuter<ServiceStaffContactResponse>(builder.ToString());
            return executer.ExecuteGetTask();
        }

        public Task<IRestResponse<CustomerLevelResponse>> GetCustomerLevel(string token)
        {
            StringBuilder builder = new StringBuilder(ApplicationParameter.UserServiceSApi);
            // The token is appended straight after token= in the same literal, so it is the only
            // query value.
            builder.Append("/customerService/settings/custlevel?token=");
            builder.Append(token);
            var executer = new RestAsyncExecuter<CustomerLevelResponse>(builder.ToString());
            return executer.ExecuteGetTask();
        }

     
    }
}
