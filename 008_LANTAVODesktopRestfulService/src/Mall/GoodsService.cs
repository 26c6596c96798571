/*
 * Client for the sales service's course and goods queries. Every method appends an endpoint path
 * and query string to ApplicationParameter.SalesServiceApi. It then builds a RestAsyncExecuter
 * typed to the expected response class and returns the GET task unawaited, so callers await it and
 * inspect the IRestResponse themselves. The access token always travels as the token query
 * parameter, and all values are concatenated as given, without URL encoding.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.Core;
using System;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService.Mall
{
    public class GoodsService : IGoodsService
    {
        #region Courese

        /// <summary>
        /// Fetches one course by id as a CourseResponse; courseId becomes the courseId query
        /// parameter.
        /// </summary>
        public Task<RestSharp.IRestResponse<CourseResponse>> GetCourseById(int courseId, string accessToken)
        {
            var restExecuter = new RestAsyncExecuter<CourseResponse>(ApplicationParameter.SalesServiceApi + "/api/sales/courseById?courseId=" + courseId + "&token=" + accessToken);
            return restExecuter.ExecuteGetTask();
        }

        /// <summary>
        /// Same pattern for a course package: the id is sent as coursePackageId and the reply is
        /// read into CoursePackageResponse.
        /// </summary>
        public Task<RestSharp.IRestResponse<CoursePackageResponse>> GetCoursePackageById(int packageId, string accessToken)
        {
            var restExecuter = new RestAsyncExecuter<CoursePackageResponse>(ApplicationParameter.SalesServiceApi + "/api/sales/coursePackage?coursePackageId=" + packageId + "&token=" + accessToken);
            return restExecuter.ExecuteGetTask();
        }


        #endregion


        #region Course && Goods

        /// <summary>
        /// Purchase check by goodsId and customerServiceCode. MallResponse adds no fields to
        /// ResponseBase, so the answer must be read from the base members.
        /// </summary>
        public Task<RestSharp.IRestResponse<MallResponse>> CheckIsPurchaseGoods(int goodsId,string customerServiceCode, string accessToken)
        {
            var restExecuter = new RestAsyncExecuter<MallResponse>(ApplicationParameter.SalesServiceApi + "/api/sales/checkIsPurchaseGoods?goodsId=" + goodsId + "&customerServiceCode=" + customerServiceCode + "&token=" + accessToken);
            return restExecuter.ExecuteGetTask();
        }

        /// <summary>
        /// Course membership check by courseId and userId. Like the purchase check, it returns a
        /// MallResponse with nothing beyond ResponseBase.
        /// </summary>
        public Task<RestSharp.IRestResponse<MallResponse>> checkCourseIsJoin(int courseId,string userId,string accessToken)
        {
            var restExecuter = new RestAsyncExecuter<MallResponse>(ApplicationParameter.SalesServiceApi + "/api/sales/checkCourseIsJoin?courseId=" + courseId + "&userId=" + userId + "&token=" + accessToken);
            return restExecuter.ExecuteGetTask();
        }
        #endregion

        #region Goods

        
        /// <summary>
        /// Paged goods list filtered by productCode. String.Format places size, pageIndex, token
        /// and productCode at {0} to {3}, so size 20 and pageIndex 2 yield
        /// ?size=20&amp;pageIndex=2&amp;token=...&amp;productCode=.... pageIndex is sent unchanged,
        /// so the server decides its base.
        /// </summary>
        public Task<RestSharp.IRestResponse<GooodsListResponse>> GetGoodsList(int size, int pageIndex,string productCode, string accessToken)
        {
            var restExecuter = new RestAsyncExecuter<GooodsListResponse>(ApplicationParameter.SalesServiceApi + String.Format("/api/sales/goodslistByProductCode?size={0}&pageIndex={1}&token={2}&productCode={3}", size, pageIndex, accessToken,productCode));
            return restExecuter.ExecuteGetTask();
        }

        /// <summary>
        /// Variant that also filters by rtk, which shifts the placeholders by one: rtk is {0} and
        /// productCode is {4}.
        /// </summary>
        public Task<RestSharp.IRestResponse<GooodsListResponse>> GetGoodsListByRtk(string rtk, int size, int pageIndex, string productCode, string accessToken)
        {
            var restExecuter = new RestAsyncExecuter<GooodsListResponse>(ApplicationParameter.SalesServiceApi + String.Format("/api/sales/goodslistByRtkAndProductCode?rtk={0}&size={1}&pageIndex={2}&token={3}&productCode={4}", rtk, size, pageIndex, accessToken, productCode));
            return restExecuter.ExecuteGetTask();
        }

        /// <summary>
        /// Count for the productCode filter, with no paging parameters; the result arrives in a
        /// MallResponse.
        /// </summary>
        public Task<RestSharp.IRestResponse<MallResponse>> GetGoodsCount(string productCode, string accessToken)
        {
            var restExecuter = new RestAsyncExecuter<MallResponse>(ApplicationParameter.SalesServiceApi + "/api/sales/goodsCountByProductCode?token=" + accessToken + "&productCode=" + productCode);
            return restExecuter.ExecuteGetTask();
        }

        /// <summary>
        /// Count for the combined rtk and productCode filter, again without paging.
        /// </summary>
        public Task<RestSharp.IRestResponse<MallResponse>> GetGoodsCountByRtk(string rtk, string productCode, string accessToken)
        {
            var restExecuter = new RestAsyncExecuter<MallResponse>(ApplicationParameter.SalesServiceApi + "/api/sales/goodsCountByRtkAndProductCode?rtk=" + rtk + "&token=" + accessToken + "&productCode=" + productCode);
            return restExecuter.ExecuteGetTask();
        }

        /// <summary>
        /// Overload without productCode; it targets the goodslist endpoint instead of
        /// goodslistByProductCode.
        /// </summary>
        public Task<RestSharp.IRestResponse<GooodsListResponse>> GetGoodsList(int size, int pageIndex, string accessToken)
        {
            var restExecuter = new RestAsyncExecuter<GooodsListResponse>(ApplicationParameter.SalesServiceApi + String.Format("/api/sales/goodslist?size={0}&pageIndex={1}&token={2}", size, pageIndex, accessToken));
            return restExecuter.ExecuteGetTask();
        }

        /// <summary>
        /// rtk-only list, which differs from the rtk overload above only by dropping productCode
        /// and using the goodslistByRtk endpoint.
        /// </summary>
        public Task<RestSharp.IRestResponse<GooodsListResponse>> GetGoodsListByRtk(string rtk, int size, int pageIndex, string accessToken)
        {
            var restExecuter = new RestAsyncExecuter<GooodsListResponse>(ApplicationParameter.SalesServiceApi + String.Format("/api/sales/goodslistByRtk?rtk={0}&size={1}&pageIndex={2}&token={3}", rtk, size, pageIndex, accessToken));
            return restExecuter.ExecuteGetTask();
        }

        /// <summary>
        /// Unfiltered goods count that takes only the token.
        /// </summary>
        public Task<RestSharp.IRestResponse<MallResponse>> GetGoodsCount(string accessToken)
        {
            var restExecuter = new RestAsyncExecuter<MallResponse>(ApplicationParameter.SalesServiceApi + "/api/sales/goodsCount?token=" + accessToken);
            return restExecuter.ExecuteGetTask();
        }

        /// <summary>
        /// Goods count filtered by rtk alone.
        /// </summary>
        public Task<RestSharp.IRestResponse<MallResponse>> GetGoodsCountByRtk(string rtk, string accessToken)
        {
            var restExecuter = new RestAsyncExecuter<MallResponse>(ApplicationParameter.SalesServiceApi + "/api/sales/goodsCountByRtk?rtk=" + rtk + "&token=" + accessToken);
            return restExecuter.ExecuteGetTask();
        }


        /// <summary>
        /// Looks up one goods item by roidId and rtk and reads the reply as a GoodsResponse.
        /// </summary>
        public Task<RestSharp.IRestResponse<GoodsResponse>> GetGoodsByRoidId(string roidId,string rtk, string accessToken)
        {
            var restExecuter = new RestAsyncExecuter<GoodsResponse>(ApplicationParameter.SalesServiceApi + "/api/sales/goodsByRoid?roidId=" + roidId + "&rtk=" + rtk + "&token=" + accessToken);
            return restExecuter.ExecuteGetTask();
        }
        #endregion

        #region CheckIsJoin

        /// <summary>
        /// Requests the course package for a given courseId from the coursePackageByCourse
        /// endpoint.
        /// </summary>
        public Task<RestSharp.IRestResponse<CoursePackageResponse>> GetCoursePackageByCourseId(int courseId, string accessToken)
        {
            var restExecuter = new RestAsyncExecuter<CoursePackageResponse>(ApplicationParameter.SalesServiceApi + "/api/sales/coursePackageByCourse?courseId=" + courseId + "&token=" + accessToken);
            return restExecuter.ExecuteGetTask();
        }
        #endregion
    }
}
