/*
 * Declares asynchronous mall calls for goods and courses: paged goods lists, goods counts,
 * purchase and course-join checks, and lookups of a course, a course package or a goods item. Each
 * call takes an accessToken last and returns a RestSharp response wrapping a typed result.
 */
using RestSharp;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService.Mall
{
    public interface IGoodsService
    {
        /// <summary>
        /// size and pageIndex select one page. This overload narrows the list by productCode; the
        /// overload below omits it.
        /// </summary>
        Task<IRestResponse<GooodsListResponse>> GetGoodsList(int size, int pageIndex, string productCode, string accessToken);

        /// <summary>
        /// Each ByRtk variant matches its plain twin but adds a leading rtk argument.
        /// </summary>
        Task<IRestResponse<GooodsListResponse>> GetGoodsListByRtk(string rtk, int size, int pageIndex, string productCode, string accessToken);

        Task<IRestResponse<GooodsListResponse>> GetGoodsList(int size, int pageIndex, string accessToken);

        Task<IRestResponse<GooodsListResponse>> GetGoodsListByRtk(string rtk, int size, int pageIndex, string accessToken);

        Task<IRestResponse<MallResponse>> CheckIsPurchaseGoods(int goodsId, string customerServiceCode, string accessToken);

        Task<IRestResponse<MallResponse>> checkCourseIsJoin(int courseId, string userId, string accessToken);

        /// <summary>
        /// The count calls mirror the list overloads, so a count can be paired with the matching
        /// paged list.
        /// </summary>
        Task<IRestResponse<MallResponse>> GetGoodsCount(string productCode, string accessToken);

        Task<IRestResponse<MallResponse>> GetGoodsCountByRtk(string rtk, string productCode, string accessToken);

        Task<IRestResponse<MallResponse>> GetGoodsCount(string accessToken);

        Task<IRestResponse<MallResponse>> GetGoodsCountByRtk(string rtk, string accessToken);

        Task<IRestResponse<CourseResponse>> GetCourseById(int courseId, string accessToken);

        Task<IRestResponse<CoursePackageResponse>> GetCoursePackageById(int packageId, string accessToken);

        /// <summary>
        /// Looks up goods by roidId, with rtk also required.
        /// </summary>
        Task<IRestResponse<GoodsResponse>> GetGoodsByRoidId(string roidId, string rtk, string accessToken);

        Task<IRestResponse<CoursePackageResponse>> GetCoursePackageByCourseId(int courseId,string accessToken);

    }
}
