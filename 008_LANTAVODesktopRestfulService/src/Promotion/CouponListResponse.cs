/*
 * Paged coupon list response: page counters sit beside the Coupons list for one page.
 */
using LANTAVO.Desktop.RestfulService.Promotion;
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.Promotion
{
    /// <summary>
    /// 优惠券列表结果值
    /// </summary>
    public class CouponListResponse : ResponseBase
    {
        /// <summary>
        /// 目前页数
        /// </summary>
        public int NowPage
        {
            // NowPage, TotalPage and TotalRows are plain ints with no cross-checks, so a NowPage
            // above TotalPage is not rejected here.
            get;
            set;
        }

        /// <summary>
        /// 总页数
        /// </summary>
        public int TotalPage
        {
            get;
            set;
        }

        /// <summary>
        /// 总个数
        /// </summary>
        public int TotalRows
        {
            get;
            set;
        }

        /// <summary>
        /// 优惠券列表资讯
        /// </summary>
        public List<CouponInfo> Coupons
        {
            get;
            set;
        }
    }
}
