using RestSharp;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService.TrainingCourses
{
    
    /**
     * 培训课程
     */
    public interface ITrainingCoursesService
    {

        /**
         * 获取产品用户配置的课程列表
         */ 
        Task<IRestResponse<ResponseBaseV2<System.Collections.Generic.List<TrainingCoursesInfo>>>> GetTrainingCoursesInfoByServcieCodeAndProductCode(string serviceCode, string productCode, string iamToken);


        /**
         * 获取用户服务云数据
         */
        Task<IRestResponse<ResponseBaseV2<ERPBenefitUsageRecordInfo>>> GetERPBenefitUsageRecordInfo(string serviceCode, string productCode, string startReportDate, string endReportDate, string iamToken);
    

    }
}
