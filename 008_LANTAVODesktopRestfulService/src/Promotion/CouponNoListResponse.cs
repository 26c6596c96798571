/*
 * Response for the coupon claim calls: only the list of coupon numbers granted, which is null if
 * not set.
 */
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.Promotion
{
    /// <summary>
    /// 获取优惠券编号列表结果值
    /// </summary>
    public class CouponNoListResponse : ResponseBase
    {
        /// <summary>
        /// 优惠券编号列表
        /// </summary>
        public List<string> Coupons
        {
            get;
            set;
        }
    }
}
