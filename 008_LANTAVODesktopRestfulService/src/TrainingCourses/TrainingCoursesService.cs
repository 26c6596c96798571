/*
 * Builds two GET requests on the same gateway base, one for course attendance by service code and
 * product code and one for an aiops report over a date range. Each passes the token as a "token"
 * header and the other values as query parameters to RestAsyncExecuter, then returns its task
 * without awaiting it.
 */
using RestSharp;
using LANTAVO.Common;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService.TrainingCourses
{
    public class TrainingCoursesService : ITrainingCoursesService
    {
        /// <summary>
        /// 查询产品页课程信息
        /// </summary>
        /// <param name="serviceCode"></param>
        /// <param name="productCode"></param>
        /// <param name="iamToken"></param>
        /// <returns></returns>
        public Task<IRestResponse<ResponseBaseV2<List<TrainingCoursesInfo>>>> GetTrainingCoursesInfoByServcieCodeAndProductCode(string serviceCode, string productCode, string iamToken)
        {
            //只为兼容跑eai后获取报文转向的格式，为了不让地址栏出现token参数，所以用这种方式
            StringBuilder url = new StringBuilder(ApplicationParameter.EsCloudApi_V2 + "/aiogateway/userv2");
            // Appended to the gateway base from ApplicationParameter.EsCloudApi_V2, giving base +
            // "/aiogateway/userv2/customer/api/training/course/attends".
            url.Append("/customer/api/training/course/attends");
            Dictionary<string, string> headerList = new Dictionary<string, string>();
            // The token is sent as a header, not in the URL; a null iamToken is still added as an
            // entry.
            headerList.Add("token", iamToken);
            var executer = new RestAsyncExecuter<ResponseBaseV2<List<TrainingCoursesInfo>>>(url.ToString());

            // Both codes go in as query parameters, passed as given.
            Dictionary<string, string> queryParaList = new Dictionary<string, string>();
            queryParaList.Add("serviceCode", serviceCode);
            queryParaList.Add("productCode", productCode);

            return executer.ExecuteGetHeaderQueryParamTask(headerList, queryParaList);
        }
        /// <summary>
        /// 获取 权益使用记录
        /// </summary>
        /// <param name="serviceCode"></param>
        /// <param name="productCode"></param>
        /// <param name="startReportDate"></param>
        /// <param name="endReportDate"></param>
        /// <param name="iamToken"></param>
        /// <returns></returns>
        public Task<IRestResponse<ResponseBaseV2<ERPBenefitUsageRecordInfo>>> GetERPBenefitUsageRecordInfo(string serviceCode, string productCode, string startReportDate, string endReportDate, string iamToken)
        {
            StringBuilder url = new StringBuilder(ApplicationParameter.EsCloudApi_V2 + "/aiogateway/userv2");
            // Same gateway base as the course query, giving base +
            // "/aiogateway/userv2/customer/api/aiops/report".
            url.Append("/customer/api/aiops/report");
            Dictionary<string, string> headerList = new Dictionary<string, string>();
            headerList.Add("token", iamToken);
            var executer = new RestAsyncExecuter<ResponseBaseV2<ERPBenefitUsageRecordInfo>>(url.ToString());

            Dictionary<string, string> queryParaList = new Dictionary<string, string>();
            queryParaList.Add("serviceCode", serviceCode);
            queryParaList.Add("productCode", productCode);
            // The report dates are passed through as strings; their format is not checked here.
            queryParaList.Add("startReportDate", startReportDate);
            queryParaList.Add("endReportDate", endReportDate);

            return executer.ExecuteGetHeaderQueryParamTask(headerList, queryParaList);
        }
    }
}
