/*
 * Declares asynchronous mall calls for orders and what they grant: submitting, listing, paying and
 * cancelling orders, checking payment, downloading contracts, applying for invoices, and listing
 * and counting a user's courses and services. Each call returns a RestSharp response and takes the
 * accessToken last.
 */
using RestSharp;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService.Mall
{
    public interface IOrderService
    {
        Task<IRestResponse<MallResponse>> SubmitOrder(Order order, string accessToken);

        /// <summary>
        /// size and pageIndex select one page of the user's orders.
        /// </summary>
        Task<IRestResponse<OrderListResponse>> GetOrderList(int size, int pageIndex, string userId, string accessToken);

        Task<IRestResponse<MallResponse>> PayOrderByCode(string orderCode, string accessToken);

        /// <summary>
        /// Takes an orderCode of the same kind that PayOrderByCode accepts, together with the
        /// userId.
        /// </summary>
        Task<IRestResponse<MallResponse>> CheckOrderIsPaySucceed(string orderCode, string userId, string accessToken);

        Task<IRestResponse<MallResponse>> DownloadContract(string contractId, string accessToken);

        /// <summary>
        /// Besides the Invoice, it takes the order, customer and delivery details as separate
        /// strings.
        /// </summary>
        Task<IRestResponse<MallResponse>> ApplyInvoice(Invoice invoice, string orderId, string customerCode, string recipient, string telphone, string deliveryAddress, string accessToken);

        Task<IRestResponse<CourseListResponse>> GetMyCourseByServiceCode(int size, int pageIndex, string customerServiceCode, string userId, string accessToken);

        Task<IRestResponse<MallResponse>> GetMyCourseCount(string customerServiceCode, string userId, string accessToken);

        Task<IRestResponse<MallResponse>> GetMyOrderCount(string userId, string accessToken);

        Task<IRestResponse<CustomerResponse>> GetCustomerInvoiceByServiceCode(string customerServiceCode, string accessToken);

        /// <summary>
        /// Cancellation takes both the numeric orderId and the orderCode.
        /// </summary>
        Task<IRestResponse<MallResponse>> CancelOrderById(int orderId, string orderCode, string accessToken);

        /// <summary>
        /// Courses can be added either from a whole CoursePackage or from a single course id, which
        /// is the next overload.
        /// </summary>
        Task<IRestResponse<MallResponse>> SubmitMyCourseByPackage(CoursePackage package,  string customerServiceCode, string userId, string accessToken);

        Task<IRestResponse<MallResponse>> SubmitMyCourseByCourse(int couseId, string customerServiceCode, string userId, string accessToken);

        /// <summary>
        /// Paged service list and its count, both keyed by customerServiceCode.
        /// </summary>
        Task<IRestResponse<ServiceListResponse>> GetMyServiceByServiceCode(int size, int pageIndex, string customerServiceCode, string accessToken);
        Task<IRestResponse<MallResponse>> GetMyServiceCount(string customerServiceCode, string accessToken);
    }
}
