/*
 * Client for the sales service's order, invoice, contract, course-enrolment and service calls.
 * Each method builds a RestAsyncExecuter for SalesServiceApi plus an endpoint and returns its task
 * unawaited. Most put every argument into a concatenated query string, but the three paged list
 * calls hand a dictionary to ExecuteGetQueryParamTask instead. The verb varies: GET for most calls
 * including PayOrderByCode, JSON POST when an object is sent, a body-less POST for single-course
 * enrolment, and DELETE for cancelling. The token always goes in the token query parameter.
 */
using Newtonsoft.Json;
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Session;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService.Mall
{
    public class OrderService : IOrderService
    {
        /// <summary>
        /// Posts the Invoice as the JSON body, while the order, customer and delivery details
        /// travel in the query. Only recipient, telphone and deliveryAddress pass through
        /// WebUtility.UrlEncode, so an address with spaces or &amp; stays intact; orderId and
        /// customerCode are appended as given.
        /// </summary>
        public Task<IRestResponse<MallResponse>> ApplyInvoice(Invoice invoice,string orderId, string customerCode,string recipient,string telphone,string deliveryAddress, string accessToken)
        {
            var restExecuter = new RestAsyncExecuter<MallResponse>(ApplicationParameter.SalesServiceApi + "/api/sales/applyInvoice?orderId="+orderId+"&customerCode="+customerCode+"&recipient="+System.Net.WebUtility.UrlEncode(recipient)+"&telphone="+System.Net.WebUtility.UrlEncode(telphone)+"&deliveryAddress="+System.Net.WebUtility.UrlEncode(deliveryAddress)+"&token=" + accessToken);
            return restExecuter.ExecutePostJsonTask<Invoice>(invoice);
        }

        /// <summary>
        /// Requests a contract by contractId over GET; the answer is a MallResponse with no fields
        /// of its own.
        /// </summary>
        public Task<IRestResponse<MallResponse>> DownloadContract(string contractId, string accessToken)
        {
            var restExecuter = new RestAsyncExecuter<MallResponse>(ApplicationParameter.SalesServiceApi + "/api/sales/downloadContract?contractId=" + contractId + "&token=" + accessToken);
            return restExecuter.ExecuteGetTask();
        }

        /// <summary>
        /// Paged list of the user's courses. The parameters go in a dictionary handed to
        /// ExecuteGetQueryParamTask, with size and pageIndex converted by ToString.
        /// </summary>
        public  Task<IRestResponse<CourseListResponse>> GetMyCourseByServiceCode(int size,int pageIndex,string customerServiceCode, string userId, string accessToken)
        {

            string url = ApplicationParameter.SalesServiceApi + "/api/sales/myCourses";
            Dictionary<String, String> param = new Dictionary<string, string>() {
                {"token",accessToken},
                {"customerServiceCode",customerServiceCode},
                {"userId",userId},
                {"pageIndex",pageIndex.ToString()},
                {"size",size.ToString()}
            };
            var restExecuter = new RestAsyncExecuter<CourseListResponse>(url);
            return restExecuter.ExecuteGetQueryParamTask(param);
        }

        /// <summary>
        /// Unpaged course count for the same customerServiceCode and userId.
        /// </summary>
        public Task<IRestResponse<MallResponse>> GetMyCourseCount(string customerServiceCode, string userId, string accessToken)
        {
            var restExecuter = new RestAsyncExecuter<MallResponse>(ApplicationParameter.SalesServiceApi + "/api/sales/myCourseCount?customerServiceCode=" + customerServiceCode + "&userId=" + userId + "&token=" + accessToken);
            return restExecuter.ExecuteGetTask();
        }

        /// <summary>
        /// Unpaged order count for a user.
        /// </summary>
        public Task<IRestResponse<MallResponse>> GetMyOrderCount(string userId, string accessToken)
        {
            var restExecuter = new RestAsyncExecuter<MallResponse>(ApplicationParameter.SalesServiceApi + "/api/sales/orderCount?userId=" + userId + "&token=" + accessToken);
            return restExecuter.ExecuteGetTask();
        }

        /// <summary>
        /// Paged order list for a user, built the same dictionary way as GetMyCourseByServiceCode.
        /// </summary>
        public Task<IRestResponse<OrderListResponse>> GetOrderList(int size,int pageIndex,string userId, string accessToken)
        {
            string url =  ApplicationParameter.SalesServiceApi + "/api/sales/ordersList";
            Dictionary<String, String> param = new Dictionary<string, string>() {
                {"token",accessToken},
                {"pageIndex",pageIndex.ToString()},
                {"size",size.ToString()},
                {"userId",userId},
            };
            var restExecuter = new RestAsyncExecuter<OrderListResponse>(url);
            return restExecuter.ExecuteGetQueryParamTask(param);
        }

        /// <summary>
        /// Calls the orderPay endpoint for orderCode with a GET. CheckOrderIsPaySucceed queries the
        /// payment result separately, by orderCode and userId.
        /// </summary>
        public Task<IRestResponse<MallResponse>> PayOrderByCode(string orderCode, string accessToken)
        {
            var restExecuter = new RestAsyncExecuter<MallResponse>(ApplicationParameter.SalesServiceApi + "/api/sales/orderPay?orderCode=" + orderCode + "&token=" + accessToken);
            return restExecuter.ExecuteGetTask();
        }

        public Task<RestSharp.IRestResponse<MallResponse>> CheckOrderIsPaySucceed(string orderCode, string userId, string accessToken)
        {
            var restExecuter = new RestAsyncExecuter<MallResponse>(ApplicationParameter.SalesServiceApi + "/api/sales/checkOrderIsPaySucceed?orderCode=" + orderCode+"&userId=" + userId + "&token=" + accessToken);
            return restExecuter.ExecuteGetTask();
        }

        /// <summary>
        /// Posts the whole Order as the JSON body, such as one built by Order.GetOrderByGoods or
        /// Order.GetOrderByCart.
        /// </summary>
        public Task<IRestResponse<MallResponse>> SubmitOrder(Order order, string accessToken)
        {
           var restExecuter = new RestAsyncExecuter<MallResponse>(ApplicationParameter.SalesServiceApi + "/api/sales/submitOrder?token=" + accessToken);
           return restExecuter.ExecutePostJsonTask<Order>(order);
        }

        /// <summary>
        /// Loads the saved invoice details for a customer service code as a CustomerResponse.
        /// </summary>
        public Task<RestSharp.IRestResponse<CustomerResponse>> GetCustomerInvoiceByServiceCode(string customerServiceCode, string accessToken)
        {
            var restExecuter = new RestAsyncExecuter<CustomerResponse>(ApplicationParameter.SalesServiceApi + "/api/sales/customerInvoiceByCode?customerServiceCode=" + customerServiceCode + "&token=" + accessToken);
            return restExecuter.ExecuteGetTask();
        }

        /// <summary>
        /// Cancels with an HTTP DELETE that names the order by both orderId and orderCode in the
        /// query.
        /// </summary>
        public Task<RestSharp.IRestResponse<MallResponse>> CancelOrderById(int orderId, string orderCode, string accessToken)
        {
            var restExecuter = new RestAsyncExecuter<MallResponse>(ApplicationParameter.SalesServiceApi + "/api/sales/cancelOrder?orderId=" + orderId + "&orderCode=" + orderCode + "&token=" + accessToken);
            return restExecuter.ExecuteDeleteTask();
        }

        /// <summary>
        /// Enrols a user from a course package: the package goes in the JSON body, and the customer
        /// code and user go in the query.
        /// </summary>
        public Task<IRestResponse<MallResponse>> SubmitMyCourseByPackage(CoursePackage coursePackage, string customerServiceCode, string userId, string accessToken)
        {
            var restExecuter = new RestAsyncExecuter<MallResponse>(ApplicationParameter.SalesServiceApi + "/api/sales/addMyCourseByPackage?customerServiceCode=" + customerServiceCode+"&userId=" + userId + "&token=" + accessToken);
            return restExecuter.ExecutePostJsonTask<CoursePackage>(coursePackage);
        }

        /// <summary>
        /// Single-course enrolment puts everything in the query and posts with no body through
        /// ExecutePostTask.
        /// </summary>
        public Task<IRestResponse<MallResponse>> SubmitMyCourseByCourse(int courseId, string customerServiceCode, string userId, string accessToken)
        {
            var restExecuter = new RestAsyncExecuter<MallResponse>(ApplicationParameter.SalesServiceApi + "/api/sales/addMyCourseByCourse?customerServiceCode=" + customerServiceCode+ "&courseId=" + courseId + "&userId=" + userId + "&token=" + accessToken);
            return restExecuter.ExecutePostTask();
        }

        /// <summary>
        /// Paged list of services for a customer code, read into ServiceListResponse; unlike the
        /// course list, it takes no userId.
        /// </summary>
        public Task<IRestResponse<ServiceListResponse>> GetMyServiceByServiceCode(int size, int pageIndex, string customerServiceCode, string accessToken)
        {
            string url = ApplicationParameter.SalesServiceApi + "/api/sales/myServices";
            Dictionary<String, String> param = new Dictionary<string, string>() {
                {"token",accessToken},
                {"customerServiceCode",customerServiceCode},
                {"pageIndex",pageIndex.ToString()},
                {"size",size.ToString()}
            };
            var restExecuter = new RestAsyncExecuter<ServiceListResponse>(url);
            return restExecuter.ExecuteGetQueryParamTask(param);
        }

        /// <summary>
        /// Unpaged service count for the same customer code.
        /// </summary>
        public Task<IRestResponse<MallResponse>> GetMyServiceCount(string customerServiceCode, string accessToken)
        {
            var restExecuter = new RestAsyncExecuter<MallResponse>(ApplicationParameter.SalesServiceApi + "/api/sales/myServiceCount?customerServiceCode=" + customerServiceCode + "&token=" + accessToken);
            return restExecuter.ExecuteGetTask();
        }
    }
}
